/*
 * Shows one item's details: a header image, an optional video thumbnail that opens the video on
 * YouTube, and a web view whose URL carries the user's stored key/value pairs as query parameters.
 * The web view stays hidden behind a progress indicator until an app-wide progress message reports
 * 100. At that point the item is marked as viewed and saved. Toolbar items for sharing and
 * toggling the favorite state are rebuilt after every toggle, and each toggle persists the item
 * and messages the favorites list to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BririDor.Models;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Net;
using BririDor.DataAccess;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesPage : ContentPage
    {
        #region Construtor
        public DetalhesPage(Item item)
        {
            InitializeComponent();

            this.Appearing += (sender, e) =>
            {
                // Registered on Appearing rather than called once, so tracking repeats each time
                // the page comes back into view.
                Models.GASConnect.Track_App_Page("Detalhes: " + item.title);
            };
           
            Title = item.Tag;
            imItem.IsVisible = !string.IsNullOrWhiteSpace(item.image_larger);
            imItem.Source = item.URLImagemMaior;
            // The image and the video area each take a third of the screen height.
            imItem.HeightRequest = App.SCREEN_SIZE.Height / 3;
            cvVideo.HeightRequest = App.SCREEN_SIZE.Height / 3;
            imItem.DownsampleWidth = App.SCREEN_SIZE.Width;
           
            string url = item.LinkTexto;
            List<ChaveValor> chaves = DBContract.NewInstance().ObterChavesUsuario();
          
            if (!url.Contains("?"))
            {
                url += "?";
            }
            else
            {
                url += "&";
            }

            foreach (var chave in chaves)
            {
                // Keys and values are URL-encoded so spaces or & inside them can't split the
                // query.
                url += WebUtility.UrlEncode(chave.Chave) + "=" + WebUtility.UrlEncode(chave.Valor);
                url += "&";
            }

            wvDetalhes.Source = url;

            #region Video
            if (item.hasVideo)
            {
                // Uses the video already on the item, otherwise looks it up by item Id. With no
                // result, the video area is not made visible or given a tap handler here.
                Models.Video video = item.Video ?? DBContract.NewInstance().BuscarVideo(item.Id);

                if (video != null)
                {
                    // Stored on the item because the tap handler reads the video id from it.
                    item.video = video;
                    imPlay.Source = "ic_play.png";
                    imPlay.HeightRequest = App.SCREEN_SIZE.Height / 8;
                    cvVideo.IsVisible = true;
                   
                    TapGestureRecognizer cvVideoTap = new TapGestureRecognizer();
                    cvVideoTap.Tapped += (s, e) =>
                    {
                        Device.OpenUri(new Uri("https://www.youtube.com/watch?v=" + item.video.id));
                    };
                  
                    cvVideo.GestureRecognizers.Add(cvVideoTap);
                }
            }
            #endregion
            #region WebView
            // Progress updates arrive by message, and only the value 100 reveals the web view.
            MessagingCenter.Subscribe<App, int>(this, "ATUALIZAR_PROGRESSO_WEBVIEW", (s, e) =>
            {
                if (e == 100)
                {
                    // Unsubscribing at 100 means marking as viewed and saving happen once per
                    // page.
                    MessagingCenter.Unsubscribe<App, int>(this, "ATUALIZAR_PROGRESSO_WEBVIEW");
                   
                    progress.IsVisible = false;
                    wvDetalhes.IsVisible = true;
                   
                    item.Visualizado = true;
                    DBContract.NewInstance().InserirOuSubstituirModeloIndividual(item);
                }
            });
            #endregion
            #region ToolbarItens

            ConfigurarToolbar(item);

            #endregion
        }
        #endregion
        #region Metodos
        private void ConfigurarToolbar(Item item)
        {
            // Clearing first lets the favorite handlers call this method again to swap the toggle
            // button without duplicating toolbar items.
            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("Compartilhar", "share.png", async () =>
            {
                await CrossShare.Current.Share(new ShareMessage()
                {
                    Text = item.Titulo,
                    Url = item.UrlSite
                }, new ShareOptions()
                {
                    ChooserTitle = "Selecione"
                });
            }));

            if (!item.Favoritado)
            {
                ToolbarItems.Add(new ToolbarItem("Favoritar", "icone_favoritos_off.png", () =>
                {
                    item.Favoritado = true;

                    DBContract.NewInstance().InserirOuSubstituirModeloIndividual(item);

                    // Links the video to its item before it is saved alongside it.
                    if (item.Video != null)
                    {
                        item.Video.IdItem = item.Id;
                    }

                    DBContract.NewInstance().InserirOuSubstituirModeloIndividual(item.Video);

                    // Rebuilds the toolbar so the toggle now offers removal instead of favoriting.
                    ConfigurarToolbar(item);

                    // Notificar a tela de Favoritos para atualizar a lista
                    MessagingCenter.Send<App>(App.CurrentApp, AppConstants.MENSAGEM_ATUALIZAR_LISTAGEM_FAVORITOS);
                }));
            }
            else
            {
                ToolbarItems.Add(new ToolbarItem("Remover Favorito", "icone_favoritos_on.png", () =>
                {
                    item.Favoritado = false;

                    DBContract.NewInstance().InserirOuSubstituirModeloIndividual(item);

                    ConfigurarToolbar(item);

                    // Notificar a tela de Favoritos para atualizar a lista
                    MessagingCenter.Send<App>(App.CurrentApp, AppConstants.MENSAGEM_ATUALIZAR_LISTAGEM_FAVORITOS);
                    
                }));
            }
        }
        #endregion
    }
}

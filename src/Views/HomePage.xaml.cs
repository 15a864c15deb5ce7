/*
 * Builds the app's tabbed home screen from a list of tabs fetched as JSON from a remote address.
 * The constructor checks connectivity: when offline it only shows an alert, otherwise it starts
 * CarregarAbas on a background thread. CarregarAbas turns each fetched tab into a
 * ListagemItensPage. On iOS it first stores each tab's icon files in local storage, and on Android
 * it creates the pages directly. Every change to Children and ToolbarItems is posted to the main
 * thread, and one more tab plus a search button are appended after the platform tabs.
 */
using BririDor.Models;
using Newtonsoft.Json;
using PCLStorage;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : TabbedPage
    {
        public HomePage()
        {
            InitializeComponent();
            Title = "Cozinha Fácil";
            NavigationPage.SetBackButtonTitle(this, AppConstants.TEXTO_VOLTAR); // Fonte: http://stackoverflow.com/questions/26507760/hide-the-title-of-the-previous-page
            // When offline, nothing is fetched, so no tabs and no search button are added, and
            // nothing here tries again later.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Internet não disponível", "Verifique sua conexão e tente novamente.", "OK");
                });
            }
            else
            {
                // The request runs off the UI thread, so the constructor returns before any tab
                // exists and tabs appear as CarregarAbas posts them.
                Task.Run(() => CarregarAbas());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not only the first, and does not block the page from
            // showing.
            Task.Run(async () => await App.VerificarEAbrirItemNotificacao());
        }

        private async Task CarregarAbas()
        {
            List<AbaApp> abas = await NetUtils.GetModel<List<AbaApp>>("http://www.cozinhafacil.example/?altTemplate=AbasDoApp");
            // A response that is not valid JSON or deserializes to null shows the connection error
            // page instead of any tabs, favourites or search.
            if (abas == null)
            {
                Device.BeginInvokeOnMainThread(() => Children.Add(new ErroConexaoPage()));
                return;
            }

            // Only the iOS branch assigns this, so Android tabs and the final tab get a null icon
            // on every platform except iOS.
            string iconeFavoritos = null;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    {
                        iconeFavoritos = "icone_aba_favoritos.png";
                        // ReplaceExisting recreates the folder on each load, so the @1x check
                        // below usually finds nothing and the icons are downloaded again.
                        IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("icones_tabbar", CreationCollisionOption.ReplaceExisting);
                        foreach (AbaApp aba in abas)
                        {
                            // A name with directory parts, such as "a/b" (whose file name is "b"),
                            // is skipped, so that tab gets no page at all.
                            if (Path.GetFileName(aba.iconName) != aba.iconName)
                            {
                                continue;
                            }
                            {
                                string nomeArquivo = aba.iconName + ".png";
                                string nomeArquivo1x = aba.iconName + "@1x.png";
                                string nomeArquivo2x = aba.iconName + "@2x.png";
                                string nomeArquivo3x = aba.iconName + "@3x.png";
                                try
                                {
                                    // The @1x file stands in for all three sizes. GetFileAsync
                                    // throws when it is missing, and the catch then downloads @1x,
                                    // @2x and @3x together.
                                    await folder.GetFileAsync(nomeArquivo1x);
                                }
                                catch (Exception)
                                {
                                    using (Stream fileHandler = await (await folder.CreateFileAsync(nomeArquivo1x, CreationCollisionOption.OpenIfExists)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                    {
                                        // Each response body is written whole into the file just
                                        // opened. A failed download here ends CarregarAbas and is
                                        // not caught.
                                        byte[] arquivoBytes = await (await NetUtils.GetAsync(aba.icon1x)).Content.ReadAsByteArrayAsync();
                                        await fileHandler.WriteAsync(arquivoBytes, 0, arquivoBytes.Length);
                                    }
                                    using (Stream fileHandler = await (await folder.CreateFileAsync(nomeArquivo2x, CreationCollisionOption.OpenIfExists)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                    {
                                        byte[] arquivoBytes = await (await NetUtils.GetAsync(aba.icon2x)).Content.ReadAsByteArrayAsync();
                                        await fileHandler.WriteAsync(arquivoBytes, 0, arquivoBytes.Length);
                                    }
                                    using (Stream fileHandler = await (await folder.CreateFileAsync(nomeArquivo3x, CreationCollisionOption.OpenIfExists)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                    {
                                        byte[] arquivoBytes = await (await NetUtils.GetAsync(aba.icon3x)).Content.ReadAsByteArrayAsync();
                                        await fileHandler.WriteAsync(arquivoBytes, 0, arquivoBytes.Length);
                                    }
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The page is given the base name without a scale suffix,
                                    // while only the @1x, @2x and @3x files are written to the
                                    // folder.
                                    string pathImagem = folder.Path + "/" + nomeArquivo;

                                    ListagemItensPage paginaAba = new ListagemItensPage(aba.url, aba.title)
                                    {
                                        Icon = pathImagem
                                    };

                                    Children.Add(paginaAba);
                                });
                            }
                        }
                    }
                    break;
                case Device.Android:
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // All tabs are added in list order within a single main-thread post.
                            foreach (AbaApp aba in abas)
                            {
                                ListagemItensPage paginaAba = new ListagemItensPage(aba.url, aba.title)
                                {
                                    Icon = iconeFavoritos
                                };
                                Children.Add(paginaAba);
                            }
                        });
                    }
                    break;
                default:
                    break;
            }
            // This is posted after the per-tab posts, so the extra tab and the search button come
            // after every platform tab.
            Device.BeginInvokeOnMainThread(() =>
            {                
                // This final tab uses iconeFavoritos: a bundled image name on iOS and null
                // elsewhere.
                Children.Add(new ListagemItensPage() { Icon = iconeFavoritos });
                // Search is pushed through App.NavegacaoApp rather than through this page's own
                // Navigation.
                ToolbarItems.Add(new ToolbarItem("Buscar", "icone_busca.png", async () =>
                {
                    await App.NavegacaoApp.PushAsync(new BuscaPage());
                }));
            });
        }

    }
}

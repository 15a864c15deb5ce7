/*
 * Shows the user's favorite items read from the local database, or a notice when there are none.
 * The constructor loads the list on a background task. A pull-to-refresh or a messaging-center
 * message triggers a reload, which clears the list and queries again. Results are applied on the
 * main thread. Selecting an item opens its detail page.
 */
using Com.OneSignal;
using BririDor.DataAccess;
using BririDor.Models;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListagemItensFavoritosView : ContentView
	{
		public ListagemItensFavoritosView ()
		{

            InitializeComponent();

            //set the datatemplate
            lvItens.ItemTemplate = new DataTemplate(typeof(CustomCells.ItemViewCell));

            //pull to refresh
            lvItens.RefreshCommand = new Command((obj) => {

                // Null sender keeps the initial loader hidden, since the list shows its own
                // refresh indicator.
                RecarregarConteudo(null, null);

            });

            //popula a lista com os itens obtidos do banco de dados
            Task.Run(() => CarregarConteudo());

            MessagingCenter.Subscribe<App>(this, AppConstants.MENSAGEM_ATUALIZAR_LISTAGEM_FAVORITOS, (s) =>
            {
                RecarregarConteudo(null, null);
            });

        }


        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            if (item != null)
            {
                // Clearing the selection lets the same item be tapped again; the resulting
                // null-selection event is skipped by the check above.
                lvItens.SelectedItem = null;
                await App.NavegacaoApp.PushAsync(new DetalhesPage(item));
            }
        }

        void RecarregarConteudo(System.Object sender, System.EventArgs e)
        {
            lbMensagemAviso.IsVisible = false;

            // Only a call with a real sender shows the full-screen loader.
            if (sender != null)
                loaderConteudoInicial.IsVisible = loaderConteudoInicial.IsRunning = true;

            lvItens.ItemsSource = null;
            lvItens.ItemTemplate = new DataTemplate(typeof(CustomCells.ItemViewCell));
            
            CarregarConteudo();
        }

        void CarregarConteudo()
        {
            // Blocks the calling thread for one second before querying.
            Task.Delay(1000).Wait();
            List<Item> itensFavoritos = DBContract.NewInstance().ListarFavoritos();

            // Control updates are posted to the main thread because this method can run on a
            // background task.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Chained assignment sets all three values to false.
                loaderConteudoInicial.IsRunning = loaderConteudoAdicional.IsVisible = loaderConteudoInicial.IsVisible = false;

                if (itensFavoritos.Count > 0)
                {
                    lbMensagemAviso.IsVisible = false;
                    lvItens.ItemsSource = itensFavoritos;
                    lvItens.IsRefreshing = false;
                    lvItens.IsVisible = true;
                }
                else
                {
                    lbMensagemAviso.Text = "Favorite suas receitas preferidas para que elas sejam exibidas aqui!";
                    lbMensagemAviso.IsVisible = true;
                    lvItens.IsVisible = false;
                }

            });
        }
    }
}

/*
 * Runs a search page where pressing the search button first logs an analytics page view for the
 * query. A worker thread then checks the query, and if it passes, the main thread replaces the
 * result area with a new online list built from the search URL and the query. About one second
 * after the page is built, the search bar gets focus.
 */
using System;
using System.Threading.Tasks;
using BririDor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuscaPage : ContentPage
    {
        public BuscaPage()
        {
            InitializeComponent();

            Title = "Busca";
            NavigationPage.SetBackButtonTitle(this, AppConstants.TEXTO_VOLTAR);

            searchBar.SearchButtonPressed += async (sender, e) =>
                                                 {
                                                     await RealizarBusca(searchBar.Text);
                                                 };

            // ContinueWith runs off the UI thread, so the focus call is sent back to the main
            // thread.
            Task.Delay(1000).ContinueWith(s => { Device.BeginInvokeOnMainThread(() => { searchBar.Focus(); }); });
        }


        private async Task RealizarBusca(string query)
        {
            // Analytics
            GASConnect.Track_App_Page("Busca: " + query);

            await Task.Run(() =>
            {
                CarregarMaisItens(query);

            });
        }

        private void CarregarMaisItens(string query)
        {
            // A null query or one with fewer than three characters, such as "ab", does nothing and
            // leaves the earlier results in place, while "abc" loads a list.
            if (query == null || query.Length < 3)
                return;

            Device.BeginInvokeOnMainThread(() =>
                                               {
                                                   // Each search swaps in a new list view, so earlier
                                                   // results are dropped rather than merged.
                                                   cvListagemItens.Content = new ListagemItensOnlineView(AppConstants.URL_BUSCA, "", query);
                                               });

        }

    }
}

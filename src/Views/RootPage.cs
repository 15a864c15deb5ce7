/*
 * Builds the app's master-detail shell: a MenuPage drawer whose list selection drives navigation,
 * and a detail NavigationPage that starts at HomePage. Selecting a MasterPageItem branches on its
 * TargetType to pop back to the home root, open an external URI, push a category listing, or log
 * out and replace the main page with LoginPage. After any selection the drawer closes half a
 * second later and the list selection is cleared.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;
using BririDor.DataAccess;

namespace BririDor.Views
{
    class RootPage : MasterDetailPage
    {
        MenuPage MasterPage;

        public RootPage()
        {
            Title = "Cozinha Leve";
            MasterPage = new MenuPage()
            {
                Title = "Cozinha Leve",
                Icon = new FileImageSource { File = "slideout.png" }
            };

            MasterPage.LvMenuItens.ItemSelected += OnItemSelected;
            this.Master = MasterPage;

            Detail = new NavigationPage(new HomePage()) { BarTextColor = Color.White, BarBackgroundColor = AppConstants.COR_APP };
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;

            // Clearing SelectedItem at the end raises ItemSelected again with null, and this check
            // ignores that second event.
            if (item != null)
            {
                switch (item.TargetType)
                {
                    case TipoMenuItem.Home:
                        await Detail.Navigation.PopToRootAsync();
                        break;
                    case TipoMenuItem.Externo:
                        Device.OpenUri(new Uri(item.ValorComportamento));
                        break;
                    case TipoMenuItem.ListagemInterna:
                        // The item's Id becomes the idCategoria query value, so Id 7 ends the URL
                        // with idCategoria=7.
                        await App.NavegacaoApp.PushAsync(new ListagemItensPage("http://www.cozinhaleve.example/?altTemplate=ListaConteudo&idCategoria=" + item.Id, item.Titulo) { Title = item.Titulo });
                        break;
                    case TipoMenuItem.Sair:
                        DBContract.NewInstance().DeslogarUsuario();
                        Application.Current.MainPage = new LoginPage();
                        break;
                    default:
                        break;
                }

                // colapsando menu...
                await Task.Delay(500).ContinueWith(task => {
                    // The ContinueWith continuation may run off the UI thread, so IsPresented is
                    // changed on the main thread.
                    Device.BeginInvokeOnMainThread(() => {
                        IsPresented = false;
                    });
                });

                // Clearing the selection lets the same item be tapped again, because ItemSelected
                // fires only when the selection changes.
                MasterPage.LvMenuItens.SelectedItem = null;
            }
        }
    }
}

/*
 * Offers a retry button that replaces the app's main page with a new RootPage, restarting
 * navigation from the root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErroConexaoPage : ContentPage
    {
        #region Construtores
        public ErroConexaoPage()
        {
            InitializeComponent();

            btTentarNovamente.Clicked += (s, e) =>
            {
                App.CurrentApp.MainPage = new RootPage();
            };
        }
        #endregion
    }
}

/*
 * Shows a modal popup asking the user to rate the app. Each of the three buttons saves the rated
 * flag under CHAVE_APP_JA_AVALIADO as an internal-control key-value entry and then closes the
 * popup. Yes and No save true, while Later saves false. Yes also opens the store page for the
 * current platform.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BririDor.DataAccess;
using BririDor.Models;
using BririDor;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupAvaliarAppPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopupAvaliarAppPage()
        {
            InitializeComponent();

            bvLinhaDivisoria.BackgroundColor = AppConstants.COR_APP;
            lbAvalieApp.TextColor = AppConstants.COR_APP;
        }

        // desabilitar back button
        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back press, so the popup closes only through
            // one of the buttons, and each button records an answer first.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you want to disable the closing of the popup on background tapped
            return false;
        }

        private void btNao_Clicked(object sender, EventArgs e)
        {
            // The flag is written before the pop call, which is not awaited, so the answer is
            // stored whatever happens to the navigation.
            DBContract.NewInstance().InserirOuSubstituirModeloIndividual(new ChaveValor() { Chave = AppConstants.CHAVE_APP_JA_AVALIADO, Valor = true.ToString(), Tipo = TipoChave.ControleInterno });
            Navigation.PopPopupAsync();
        }

        private void btMaisTarde_Clicked(object sender, EventArgs e)
        {
            // Later is the only choice that saves false.
            DBContract.NewInstance().InserirOuSubstituirModeloIndividual(new ChaveValor() { Chave = AppConstants.CHAVE_APP_JA_AVALIADO, Valor = false.ToString(), Tipo = TipoChave.ControleInterno });
            Navigation.PopPopupAsync();
        }

        private void btSim_Clicked(object sender, EventArgs e)
        {
            DBContract.NewInstance().InserirOuSubstituirModeloIndividual(new ChaveValor() { Chave = AppConstants.CHAVE_APP_JA_AVALIADO, Valor = true.ToString(), Tipo = TipoChave.ControleInterno });

            // direcionando pra url
            switch (Device.RuntimePlatform)
            {
                // On a platform other than iOS or Android no case matches, so the flag is still
                // saved but no store page opens.
                case Device.iOS:
                    Device.OpenUri(new Uri("itms://itunes.apple.com/us/app/apple-store/idAPP_STORE_ID"));
                    break;
                case Device.Android:
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=APP_PACKAGE_ID"));
                    break;
            }

            // This line is reached on every platform, so the popup always closes after Yes.
            Navigation.PopPopupAsync();
        }
    }
}

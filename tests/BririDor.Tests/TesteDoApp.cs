using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using BririDor;
using BririDor.DataAccess;
using BririDor.Dependencias;
using BririDor.Models;
using BririDor.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

// The app keeps static state (DBContract, App.CurrentApp, MessagingCenter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BririDor.Tests
{
    /// <summary>
    /// The app as the phone joins it: Forms set up by the stand-in phone, the site stand-in started in
    /// this process and reached as the proxy, the phone's storage in a fresh folder and an empty
    /// database before each test.
    /// </summary>
    public abstract class TesteDoApp
    {
        static readonly Lazy<IWebProxy> proxyDoSite = new Lazy<IWebProxy>(() =>
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("BririDor").FullName);
            Telefone.Iniciar(Device.Android);
            var site = Site.Iniciar(0).GetAwaiter().GetResult();
            return new WebProxy(site.Urls.First());
        });

        private protected static DBContract DB => DBContract.NewInstance();

        protected TesteDoApp()
        {
            HttpClient.DefaultProxy = proxyDoSite.Value;
            Telefone.Alertas.Clear();
            Telefone.EnderecosAbertos.Clear();
            Telefone.NaTela(() =>
            {
                while (PopupNavigation.PopupStack.Count > 0)
                {
                    new ContentPage().Navigation.PopPopupAsync();
                }
            });
            DBContract.NewInstance();
            using (var conexao = DependencyService.Get<ISQLite>().GetConnection())
            {
                conexao.DeleteAll<ChaveValor>();
                conexao.DeleteAll<Item>();
                conexao.DeleteAll<Video>();
            }
        }

        /// <summary>
        /// Starts the app as the phone does: new App() on the UI thread, then Start; antesDoInicio
        /// runs between the two.
        /// </summary>
        protected static App IniciarApp(Action<App> antesDoInicio = null)
        {
            App app = null;
            NaTela(() =>
            {
                app = new App();
                antesDoInicio?.Invoke(app);
                app.SendStart();
            });
            return app;
        }

        /// <summary>
        /// Starts the app and waits for the home tabs, so that HomePage's own check for a pending
        /// notification has run.
        /// </summary>
        protected static App IniciarAppComAbas()
        {
            var app = IniciarApp();
            Aguardar(() => Home(app).Children.Count == 4);
            return app;
        }

        protected static HomePage Home(App app)
        {
            return (HomePage)((NavigationPage)((RootPage)app.MainPage).Detail).RootPage;
        }

        protected static T Achar<T>(Element elemento, Func<T, bool> condicao = null) where T : Element
        {
            var raiz = elemento is ContentPage pagina ? pagina.Content : elemento;
            return Telefone.Descendentes(raiz).OfType<T>().FirstOrDefault(e => condicao == null || condicao(e));
        }

        /// <summary>
        /// Waits up to 15 seconds for the condition, evaluated on the UI thread.
        /// </summary>
        protected static void Aguardar(Func<bool> condicao)
        {
            var limite = DateTime.Now.AddSeconds(15);
            bool ok = false;
            while (!ok && DateTime.Now < limite)
            {
                Thread.Sleep(50);
                Telefone.NaTela(() => ok = condicao());
            }
            Assert.True(ok, "the screen never reached the expected state");
        }

        protected static void NaTela(Action acao)
        {
            Telefone.NaTela(acao);
            Telefone.AguardarTela(0.3);
        }

        protected static void Tocar(Page pagina, string texto)
        {
            NaTela(() => ((IMenuItemController)pagina.ToolbarItems.First(i => i.Text == texto)).Activate());
        }
    }
}

/*
 * Starts the Xamarin.Forms app and connects push notifications to the screens. The constructor
 * picks the first page, records the screen size and registers two OneSignal handlers. Both
 * handlers save the notification's title, body, item id and launch URL as key/value rows through
 * DBContract, then run VerificarEAbrirItemNotificacao on a worker thread. That method reads the
 * rows, deletes them, and shows a plain alert, a prompt to open the URL, or a prompt to open the
 * fetched item's details. The lifecycle overrides set the APP_EM_BACKGROUND flag that gates that
 * method, and OnStart also runs the store-rating check, which counts openings.
 */
namespace BririDor
{
    using BririDor.DataAccess;
    using BririDor.Models;
    using BririDor.Views;
    using Plugin.Connectivity;
    using Plugin.XamJam.Screen;
    using Plugin.XamJam.Screen.Abstractions;
    using Rg.Plugins.Popup.Pages;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Com.OneSignal;
    using Com.OneSignal.Abstractions;
    using Rg.Plugins.Popup.Extensions;

    public partial class App : Application
    {
        /// <summary>
        /// Esta variavel é utilizada para verificar o tamanho que o celular do cliente
        /// </summary>
        public static ScreenSize SCREEN_SIZE;

        /// <summary>
        /// Set in the constructor so static code such as the rating check can reach the running
        /// instance's MainPage.
        /// </summary>
        public static App CurrentApp;

        /// <summary>
        /// Esta variavel é responsavel por identificar quando o app esta em background
        /// </summary>
        private static bool APP_EM_BACKGROUND = true;

        /// <summary>
        /// Esta propriedade é responsavel por fazer a navegação entre paginas
        /// </summary>
        public static INavigation NavegacaoApp
        {
            get
            {
                // When the main page is a RootPage, pages are pushed onto its Detail page's
                // navigation stack rather than onto the root itself.
                if (Current.MainPage is RootPage)
                {
                    return (Current.MainPage as RootPage).Detail.Navigation;
                }
                else
                {
                    return Current.MainPage.Navigation;
                }
            }
        }

        /// <summary>
        /// Este metodo é responsavel por iniciar o app, alem de redirecionar a pagina correta
        /// </summary>
        public App()
        {
            this.InitializeComponent();

            App.CurrentApp = this;

            // Read only once, at construction, so it keeps the size the screen had at startup.
            SCREEN_SIZE = CrossScreen.Current.Size;

            if (UsuarioDeveLogar())
            {
                this.MainPage = new LoginPage();
            }
            else
            {
                this.MainPage = new RootPage();
            }

            // Config OneSignal
            OneSignal.Current.StartInit(AppConstants.ONESIGNAL_APP_ID)
                         .HandleNotificationReceived(HandlerNotificacaoRecebida)
                         .HandleNotificationOpened(HandlerNotificacaoAberta)
                         .InFocusDisplaying(OSInFocusDisplayOption.None)
                         .EndInit();
        }

        public static bool UsuarioDeveLogar()
        {
            // Login is required only when EXIGE_LOGIN is set and no user keys are stored; for
            // example, the flag set and zero keys gives LoginPage, while one stored key gives
            // RootPage.
            return AppConstants.EXIGE_LOGIN && DBContract.NewInstance().ObterChavesUsuario().Count == 0;
        }

        /// <summary>
        /// Método responsável por buscar, validar e abrir notificação push
        /// </summary>
        /// <returns></returns>
        public static async Task VerificarEAbrirItemNotificacao()
        {
            // Se o app estiver em background, nao e permitido fazer chamadas
            if (APP_EM_BACKGROUND)
            {
                // While the app is asleep no UI is shown and the stored rows are left in place, so
                // a later call can still read them.
                return;
            }

            DBContract dbContract = DBContract.NewInstance();

            var titulo = dbContract.BuscarValorChave(AppConstants.CHAVE_TITULO_NOTIFICACAO);
            var mensagem = dbContract.BuscarValorChave(AppConstants.CHAVE_MENSAGEM_NOTIFICACAO);
            var url = dbContract.BuscarValorChave(AppConstants.CHAVE_URL_NOTIFICACAO);
            var itemId = dbContract.BuscarValorChave(AppConstants.CHAVE_ID_ITEM_NOTIFICACAO);

            if ((titulo == null) && (mensagem == null))
            {
                // With neither a title nor a message stored there is no pending notification.
                return;
            }

            // Assim como recebi as informacaoes limpa as mesmas
            dbContract.ApagarChaveValor(AppConstants.CHAVE_TITULO_NOTIFICACAO);
            // The rows are deleted right after being read into locals, so later calls do not show
            // the same notification again.
            dbContract.ApagarChaveValor(AppConstants.CHAVE_MENSAGEM_NOTIFICACAO);
            dbContract.ApagarChaveValor(AppConstants.CHAVE_URL_NOTIFICACAO);
            dbContract.ApagarChaveValor(AppConstants.CHAVE_ID_ITEM_NOTIFICACAO);

            // Verificar se a notificacao era de um item ou apenas uma mensagem informal
            if (itemId == null && url == null)
            {
                // This method runs on a worker thread through Task.Run, so the alert has to be
                // queued on the main thread.
                Device.BeginInvokeOnMainThread(async () => {

                    await App.Current.MainPage.DisplayAlert(titulo.Valor, mensagem.Valor, "Fechar");
                });
            }

            // Buscar itens da API
            else
            {
                IEnumerable<Item> itensPush;

                // When both a URL and an item id are stored, the URL branch runs and the id is
                // ignored.
                if (url != null && url.Valor != null)
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        if (await App.Current.MainPage.DisplayAlert(titulo.Valor, mensagem.Valor + " - Deseja visualizar agora?" , "Sim", "Não"))
                        {
                            // Opens the URL outside the app only when the user picks "Sim".
                            Device.OpenUri(new Uri(url.Valor));
                        }

                        return;
                    });
                }
                else
                {
                    // The stored id is appended to the query string; a null or empty result ends
                    // the method with no message.
                    itensPush = await new WebService<Item>().Get("http://www.news.example?altTemplate=ListaConteudo&idConteudo=" + itemId.Valor, 1, "", "");

                    // Validar
                    if (itensPush == null || itensPush.Count() == 0)
                    {
                        return;
                    }

                    // Only the first returned item is shown.
                    Item itemPush = itensPush.ElementAt(0);

                    if (itemPush == null)
                    {
                        return;
                    }

                    // Aguardar 500ms para respeitar a mesma ordem de aberturas de app x popup
                    await Task.Delay(500).ContinueWith(task =>
                    {
                        // The continuation after the delay runs off the main thread, so the alert
                        // and the push to DetalhesPage are queued on it; NavegacaoApp puts the
                        // page on the Detail stack when a RootPage is showing.
                        Device.BeginInvokeOnMainThread(async () => {

                            if (await App.Current.MainPage.DisplayAlert(titulo.Valor, mensagem.Valor + " - Deseja visualizar agora?", "Sim", "Não"))
                            {
                                await NavegacaoApp.PushAsync(new DetalhesPage(itemPush));
                            }

                            return;
                        });
                    });
                }
            }
        }

        protected override void OnStart()
        {
            // Clears the background flag so notification checks may show UI, then runs the rating
            // check once per cold start.
            APP_EM_BACKGROUND = false;
            App.VerificarPedidoAvaliacaoAppNaLoja();
        }

        protected override void OnSleep()
        {
            // From here until OnResume, VerificarEAbrirItemNotificacao returns before it reads
            // anything.
            APP_EM_BACKGROUND = true;
        }

        protected override void OnResume()
        {
            APP_EM_BACKGROUND = false;
        }

        /// <summary>
        /// Este método é responsavel para verificar o número de aberturas do app e perguntar se o cliente poderia avaliar
        /// </summary>
        public static async void VerificarPedidoAvaliacaoAppNaLoja()
        {
            // The flag is stored as text; Convert.ToBoolean accepts "True" or "true", and a
            // missing or blank value means not yet rated.
            var avaliouApp = DBContract.NewInstance().BuscarValorChave(AppConstants.CHAVE_APP_JA_AVALIADO)?.Valor;

            if (!string.IsNullOrWhiteSpace(avaliouApp) && Convert.ToBoolean(avaliouApp))
            {
                return;
            }

            string aberturas = DBContract.NewInstance().BuscarValorChave("AVALIACAO_APP_QUANTIDADE_ABERTURAS")?.Valor;
            // A missing counter counts as zero.
            var numeroAberturas = string.IsNullOrWhiteSpace(aberturas) ? 0 : Convert.ToInt32(aberturas);

            // The counter goes up before it is saved, so the first opening stores "1".
            DBContract.NewInstance().InserirOuSubstituirModeloIndividual(new ChaveValor()
            {
                Chave = "AVALIACAO_APP_QUANTIDADE_ABERTURAS",
                Valor = (++numeroAberturas).ToString(),
                Tipo = TipoChave.ControleInterno
            });
            DateTime dataInicio;

            string chaveInicio = DBContract.NewInstance().BuscarValorChave("AVALIACAO_APP_DATA_INICIO")?.Valor;

            // The start date is written only the first time, so later openings measure from that
            // first run.
            if (string.IsNullOrWhiteSpace(chaveInicio))
            {
                // The date is saved as text with DateTime.ToString and read back with
                // Convert.ToDateTime, both using the current culture.
                dataInicio = DateTime.Now;

                DBContract.NewInstance().InserirOuSubstituirModeloIndividual(new ChaveValor()
                {
                    Chave = "AVALIACAO_APP_DATA_INICIO",
                    Valor = dataInicio.ToString(),
                    Tipo = TipoChave.ControleInterno
                });
            }
            else
            {
                dataInicio = Convert.ToDateTime(chaveInicio);
            }

            // Example: the eighth opening gives numeroAberturas = 8 > 7, and an opening more than
            // 4 days after the start date also qualifies; nothing here resets either value, so
            // after that the popup is shown on every start until the rated key reads true.
            if ((DateTime.Now - dataInicio) > new TimeSpan(4, 0, 0, 0) || numeroAberturas > 7)
            {
                await CurrentApp.MainPage.Navigation.PushPopupAsync(new PopupAvaliarAppPage(), true);
            }
        }

        /// <summary>
        /// Called by OneSignal when a notification arrives; it stores the data and asks for an
        /// immediate check.
        /// </summary>
        private void HandlerNotificacaoRecebida(OSNotification notification)
        {
            try
            {
                // Extra fields sent with the notification; only an "id" entry is used.
                var payload = notification.payload.additionalData;

                DBContract dbContract = DBContract.NewInstance();

                // Guardar encaminhamento
                dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                {
                    Chave = AppConstants.CHAVE_TITULO_NOTIFICACAO,
                    Valor = notification.payload.title
                });
                // Title and body are always saved, and VerificarEAbrirItemNotificacao treats them
                // as the sign that a notification is pending.
                dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                {
                    Chave = AppConstants.CHAVE_MENSAGEM_NOTIFICACAO,
                    Valor = notification.payload.body
                });

                // Guardar ID do item
                if (payload != null && payload.Count > 0 && payload.ContainsKey("id"))
                {
                    // Whatever type the id arrives as, it is stored as text and later appended to
                    // the item query.
                    string itemId = payload["id"].ToString();

                    dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                    {
                        Chave = AppConstants.CHAVE_ID_ITEM_NOTIFICACAO,
                        Valor = itemId,
                        Tipo = TipoChave.ControleInterno
                    });
                }

                // When there is no current Application, the title, body and id are still saved,
                // but the URL is not saved and no check is started.
                if (Current != null)
                {
                    if (notification.payload.launchURL != null)
                    {
                        dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                        {
                            Chave = AppConstants.CHAVE_URL_NOTIFICACAO,
                            Valor = notification.payload.launchURL
                        });
                    }

                    // Apenas chamar método para o App estiver aberto
                    Task.Run(() => VerificarEAbrirItemNotificacao());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called by OneSignal when the user opens a notification; it runs the same steps as
        /// HandlerNotificacaoRecebida on the opened result's notification, so both write to the
        /// same keys.
        /// </summary>
        private void HandlerNotificacaoAberta(OSNotificationOpenedResult result)
        {
            try
            {
                var payload = result.notification.payload.additionalData;

                DBContract dbContract = DBContract.NewInstance();

                // Guardar encaminhamento
                dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                {
                    Chave = AppConstants.CHAVE_TITULO_NOTIFICACAO,
                    Valor = result.notification.payload.title
                });
                dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                {
                    Chave = AppConstants.CHAVE_MENSAGEM_NOTIFICACAO,
                    Valor = result.notification.payload.body
                });

                // Guardar ID do item
                if (payload != null && payload.Count > 0 && payload.ContainsKey("id"))
                {
                    string itemId = payload["id"].ToString();

                    dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                    {
                        Chave = AppConstants.CHAVE_ID_ITEM_NOTIFICACAO,
                        Valor = itemId,
                        Tipo = TipoChave.ControleInterno
                    });
                }

                // As in the received handler, the URL is saved and the check started only when an
                // Application is current.
                if (Current != null)
                {
                    if (result.notification.payload.launchURL != null)
                    {
                        dbContract.InserirOuSubstituirModeloIndividual(new ChaveValor()
                        {
                            Chave = AppConstants.CHAVE_URL_NOTIFICACAO,
                            Valor = result.notification.payload.launchURL
                        });
                    }

                    // Apenas chamar método para o App estiver aberto
                    Task.Run(() => VerificarEAbrirItemNotificacao());
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

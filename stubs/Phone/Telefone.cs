// The stand-in phone: it plays Xamarin.Forms' platform (one UI thread, timers, dialogs, pages coming on
// screen) and holds this app's own platform part as the Android and iOS heads did: ISQLite, IGAService
// and the ExtendedWebView renderer. Neither head can be built here. Program drives it from the console;
// the tests call Telefone.Iniciar too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BririDor;
using BririDor.CustomControls;
using BririDor.Dependencias;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

public static class Telefone
{
    static readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
    static Thread threadDaTela;
    static List<Page> paginasNaTela = new List<Page>();
    static DateTime ultimaAtividade = DateTime.Now;

    /// <summary>
    /// Alerts open on screen, the oldest first; answer one with Responder.
    /// </summary>
    public static readonly List<AlertArguments> Alertas = new List<AlertArguments>();

    /// <summary>
    /// Addresses the app asked the phone to open.
    /// </summary>
    public static readonly List<string> EnderecosAbertos = new List<string>();

    /// <summary>
    /// The title of the page that each web view loaded.
    /// </summary>
    public static readonly Dictionary<WebView, string> PaginasCarregadas = new Dictionary<WebView, string>();

    /// <summary>
    /// Sets up Forms on this phone ("Android" or "iOS") and its UI thread. Called once per process.
    /// </summary>
    public static void Iniciar(string plataforma)
    {
        threadDaTela = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new ContextoDaTela());
            foreach (var acao in fila.GetConsumingEnumerable())
            {
                try
                {
                    acao();
                    if (fila.Count == 0)
                    {
                        AtualizarPaginasNaTela();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("erro na tela: " + ex);
                }
                ultimaAtividade = DateTime.Now;
            }
        }) { IsBackground = true, Name = "tela" };
        threadDaTela.Start();

        Device.PlatformServices = new ServicosDaPlataforma(plataforma);
        Device.Info = new Tela();
        DependencyService.Register<ISystemResourcesProvider, RecursosDoSistema>();
        DependencyService.Register<ISQLite, SQLiteDoTelefone>();
        DependencyService.Register<IGAService, GAServiceDoTelefone>();

        MessagingCenter.Subscribe<Page, AlertArguments>(Alertas, Page.AlertSignalName, (pagina, alerta) => Alertas.Add(alerta));
    }

    /// <summary>
    /// Runs an action on the UI thread and waits for it.
    /// </summary>
    public static void NaTela(Action acao)
    {
        var feito = new TaskCompletionSource<bool>();
        fila.Add(() =>
        {
            try
            {
                acao();
                feito.SetResult(true);
            }
            catch (Exception ex)
            {
                feito.SetException(ex);
            }
        });
        feito.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits until the UI thread has had nothing to do for the given time from now.
    /// </summary>
    public static void AguardarTela(double segundosSemAtividade = 1.2)
    {
        ultimaAtividade = DateTime.Now;
        var limite = DateTime.Now.AddSeconds(20);
        while (DateTime.Now < limite && (fila.Count > 0 || (DateTime.Now - ultimaAtividade).TotalSeconds < segundosSemAtividade))
        {
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Answers the oldest open alert with its accept (true) or cancel (false) button.
    /// </summary>
    public static void Responder(bool aceitar)
    {
        var alerta = Alertas[0];
        Alertas.RemoveAt(0);
        alerta.SetResult(aceitar);
    }

    /// <summary>
    /// The pages on screen: the main page, the side menu when open, the page shown in each
    /// navigation stack and tab, and the top popup.
    /// </summary>
    public static List<Page> PaginasVisiveis()
    {
        var paginas = new List<Page>();
        var pagina = Application.Current?.MainPage;
        while (pagina != null)
        {
            paginas.Add(pagina);
            if (pagina is MasterDetailPage md)
            {
                if (md.IsPresented)
                {
                    paginas.Add(md.Master);
                }
                pagina = md.Detail;
            }
            else
            {
                pagina = (pagina as IPageContainer<Page>)?.CurrentPage;
            }
        }
        paginas.AddRange(PopupNavigation.PopupStack.Skip(PopupNavigation.PopupStack.Count - 1));
        return paginas;
    }

    /// <summary>
    /// Pages that came on screen get Appearing, those that left get Disappearing, as the
    /// renderers did.
    /// </summary>
    static void AtualizarPaginasNaTela()
    {
        var atuais = PaginasVisiveis();
        foreach (var pagina in paginasNaTela.Except(atuais))
        {
            pagina.SendDisappearing();
        }
        foreach (var pagina in atuais.Except(paginasNaTela))
        {
            pagina.IsPlatformEnabled = true;
            pagina.SendAppearing();
            if (pagina is ContentPage conteudo)
            {
                foreach (var webView in Descendentes(conteudo.Content).OfType<ExtendedWebView>())
                {
                    CarregarWebView(webView);
                }
            }
        }
        paginasNaTela = atuais;
    }

    public static IEnumerable<Element> Descendentes(Element elemento)
    {
        if (elemento == null)
        {
            yield break;
        }
        yield return elemento;
        foreach (var filho in ((IElementController)elemento).LogicalChildren.SelectMany(Descendentes))
        {
            yield return filho;
        }
    }

    /// <summary>
    /// The ExtendedWebView renderer: loads the address and, once loaded, reports progress 100.
    /// </summary>
    static void CarregarWebView(ExtendedWebView webView)
    {
        var endereco = (webView.Source as UrlWebViewSource)?.Url;
        Task.Run(async () =>
        {
            string titulo;
            try
            {
                using (var cliente = new HttpClient())
                {
                    var html = await cliente.GetStringAsync(endereco);
                    titulo = Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                titulo = "(erro: " + ex.Message + ")";
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                PaginasCarregadas[webView] = titulo;
                MessagingCenter.Send<App, int>(App.CurrentApp, "ATUALIZAR_PROGRESSO_WEBVIEW", 100);
            });
        });
    }

    class ContextoDaTela : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            fila.Add(() => d(state));
        }
    }

    class ServicosDaPlataforma : IPlatformServices
    {
        public ServicosDaPlataforma(string plataforma)
        {
            RuntimePlatform = plataforma;
        }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => Thread.CurrentThread != threadDaTela;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            fila.Add(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(t => fila.Add(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("open: " + uri);
            EnderecosAbertos.Add(uri.ToString());
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption
            return new double[] { 14, 10, 12, 17, 22, 14, 24, 22, 16, 12 }[(int)size];
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Ticker CreateTicker() => throw new NotSupportedException("The stand-in phone runs no animations.");
        public IIsolatedStorageFile GetUserStoreForApplication() => new ArmazenamentoDoApp();
        public void QuitApplication() => Environment.Exit(0);
    }

    /// <summary>
    /// The phone's screen, 360 x 640 in device units.
    /// </summary>
    class Tela : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }

    /// <summary>
    /// Forms' image cache, in the phone's local app-data folder.
    /// </summary>
    class ArmazenamentoDoApp : IIsolatedStorageFile
    {
        static string Caminho(string nome) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), nome);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Caminho(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Caminho(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Caminho(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Caminho(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Caminho(path), mode, access, share));
    }

    class RecursosDoSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The app's database, in the phone's local app-data folder as on Android.
    /// </summary>
    class SQLiteDoTelefone : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var pasta = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLiteConnection(Path.Combine(pasta, "BririDor.db3"));
        }
    }

    /// <summary>
    /// Stand-in for the analytics service: writes what would be reported.
    /// </summary>
    class GAServiceDoTelefone : IGAService
    {
        public void Track_App_Page(string PageNameToTrack) => Console.WriteLine("ga page: " + PageNameToTrack);
        public void Track_App_Event(string GAEventCategory, string EventToTrack) => Console.WriteLine("ga event: " + GAEventCategory + " / " + EventToTrack);
        public void Track_App_Exception(string ExceptionMessageToTrack, bool isFatalException) => Console.WriteLine("ga exception: " + ExceptionMessageToTrack + (isFatalException ? " (fatal)" : ""));
    }
}

/*
 * Drives the app through its pages end to end, one fact per feature, on top of the TesteDoApp base
 * and its helpers. Each test starts the app with IniciarApp (sometimes more than once), acts on
 * controls inside NaTela, and uses Aguardar with a condition before asserting on results that
 * arrive later. The local database DB is seeded before a start or read afterwards to check what
 * the app stored, and Telefone records the alerts shown and the addresses opened. The four private
 * helpers find the home tab lists, the first item's details page and the side menu entries that
 * several tests share.
 */
using System.Collections.Generic;
using System.Linq;
using BririDor.DataAccess;
using BririDor.Models;
using BririDor.Views;
using Com.OneSignal;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace BririDor.Tests
{
    /// <summary>
    /// One test a job, through the app as the phone starts it.
    /// </summary>
    public class TrabalhosTests : TesteDoApp
    {
        /// <summary>
        /// Yields an empty list when the view is null or its ItemsSource is not an
        /// IList&lt;Item&gt;, so Count conditions read 0 instead of throwing while a list is still
        /// loading.
        /// </summary>
        static IList<Item> ItensDaLista(ListView lista) => lista?.ItemsSource as IList<Item> ?? new List<Item>();

        /// <summary>
        /// Four children are expected before indexing: the three site tabs plus favorites, as
        /// asserted in the home test. The returned list is already non-empty, so callers can index
        /// its first item.
        /// </summary>
        static ListView ListaDaAba(HomePage home, int aba)
        {
            Aguardar(() => home.Children.Count == 4);
            var lista = Achar<ListView>(home.Children[aba]);
            Aguardar(() => ItensDaLista(lista).Count > 0);
            return lista;
        }

        static DetalhesPage AbrirPrimeiroItem(App app)
        {
            var home = Home(app);
            var lista = ListaDaAba(home, 0);
            // Selecting an item is what opens details; the new page is expected on top of the home
            // page's navigation stack.
            NaTela(() => lista.SelectedItem = ItensDaLista(lista)[0]);
            Aguardar(() => home.Navigation.NavigationStack.Last() is DetalhesPage);
            return (DetalhesPage)home.Navigation.NavigationStack.Last();
        }

        static IEnumerable<MasterPageItem> EntradasDoMenu(App app)
        {
            // Both casts throw InvalidCastException if MainPage is not a RootPage whose Master is
            // a MenuPage, for example after logout replaces MainPage with a LoginPage.
            var menu = (MenuPage)((RootPage)app.MainPage).Master;
            Aguardar(() => menu.LvMenuItens.ItemsSource != null);
            return (IEnumerable<MasterPageItem>)menu.LvMenuItens.ItemsSource;
        }

        [Fact]
        public void Inicio_MostraRootPageComHomeEOMenuDoSite()
        {
            var app = IniciarApp();

            Assert.IsType<RootPage>(app.MainPage);
            // Order matters: the exact sequence of titles is compared.
            Assert.Equal(new[] { "Home", "Sobremesas", "Nosso site" }, EntradasDoMenu(app).Select(e => e.Titulo));
        }

        [Fact]
        public void Home_MostraAsAbasDoSiteOsFavoritosEABusca_OuOErroDeConexao()
        {
            var home = Home(IniciarApp());
            Aguardar(() => home.ToolbarItems.Count == 1);

            Assert.Equal(new[] { "Receitas", "Saladas", "Artigos", AppConstants.NOME_ABA_FAVORITOS }, home.Children.Select(c => c.Title));
            Assert.Equal("Buscar", home.ToolbarItems[0].Text);

            // Nothing listens on this port: the site is unreachable. The error page comes on the UI
            // thread, and the side menu still holds Home.
            System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:9");
            bool erroNaTela = false;
            // The flag is only set for an ErroConexaoPage added while Device.IsInvokeRequired is
            // false, and |= keeps it true once set.
            var app = IniciarApp(a => a.DescendantAdded += (s, e) => erroNaTela |= e.Element is ErroConexaoPage && !Device.IsInvokeRequired);
            home = Home(app);
            Aguardar(() => erroNaTela);
            var erro = Assert.IsType<ErroConexaoPage>(home.Children.Single());
            // With the site unreachable, only the Home entry is expected in the side menu.
            Assert.Equal(new[] { "Home" }, EntradasDoMenu(app).Select(e => e.Titulo));
            var rootAnterior = app.MainPage;

            NaTela(() => Achar<Button>(erro).SendClicked());

            Assert.IsType<RootPage>(app.MainPage);
            // The button on the error page is expected to build a new RootPage rather than keep
            // the earlier one.
            Assert.NotSame(rootAnterior, app.MainPage);
        }

        [Fact]
        public void Listagem_Mostra20ItensOsProximos20NaUltimaLinhaEAsMarcasDoBanco()
        {
            // This stored row carries the flags that the listing is expected to show on its
            // matching item (index 1); index 0 has no stored row and so shows neither flag.
            DB.InserirOuSubstituirModeloIndividual(new Item { Id = "102", Titulo = "Bolo", Visualizado = true, Favoritado = true });

            var lista = ListaDaAba(Home(IniciarApp()), 0);
            var itens = ItensDaLista(lista);

            Assert.Equal(20, itens.Count);
            Assert.True(itens[1].Visualizado && itens[1].Favoritado);
            Assert.False(itens[0].Visualizado || itens[0].Favoritado);

            NaTela(() =>
            {
                // A cell bound to the last item is made and reported as appearing, as if the last
                // row had scrolled into view.
                var celula = (Cell)lista.ItemTemplate.CreateContent();
                celula.BindingContext = itens.Last();
                lista.SendCellAppearing(celula);
            });
            // itens is the same list object read earlier, so this expects the next page to be
            // appended to it in place, growing from 20 to 25, not a new ItemsSource.
            Aguardar(() => itens.Count == 25);
            Assert.Equal("121", itens[20].Id);
        }

        [Fact]
        public void Detalhes_LevaAsChavesDoUsuarioMarcaLidoFavoritaEAbreOVideo()
        {
            // Only the ChaveUsuario entry is expected in the details address query; the
            // ControleInterno one must not appear.
            DB.InserirListaDeModelo(new[]
            {
                new ChaveValor { Chave = "IdUsuario", Valor = "7", Tipo = TipoChave.ChaveUsuario },
                new ChaveValor { Chave = "Contador", Valor = "1", Tipo = TipoChave.ControleInterno }
            });

            var detalhes = AbrirPrimeiroItem(IniciarApp());

            Assert.Equal("http://www.cozinhasaudavel.example/conteudo/101?IdUsuario=7&", ((UrlWebViewSource)Achar<WebView>(detalhes).Source).Url);
            // Opening details is expected to mark the item as viewed in the database, possibly
            // after the page is shown, hence the condition instead of an immediate assert.
            Aguardar(() => DB.BuscarItem("101")?.Visualizado == true);

            Tocar(detalhes, "Favoritar");
            Assert.True(DB.BuscarItem("101").Favoritado);
            // Favoriting also stores the item's video record, whose IdVideo the tap below uses.
            Assert.Equal("vArroz101", DB.BuscarVideo("101").IdVideo);

            NaTela(() =>
            {
                // The video area is the ContentView that has a gesture recognizer; its first
                // recognizer is tapped.
                var video = Achar<ContentView>(detalhes, v => v.GestureRecognizers.Count > 0);
                ((TapGestureRecognizer)video.GestureRecognizers[0]).SendTapped(video);
            });
            Assert.Contains("https://www.youtube.com/watch?v=vArroz101", Telefone.EnderecosAbertos);
        }

        [Fact]
        public void Favoritos_AparecemDepoisDaMensagemESaemAoDesfavoritar()
        {
            var app = IniciarApp();
            var detalhes = AbrirPrimeiroItem(app);
            // Favorites is the last home tab.
            var favoritos = Achar<ListView>(Home(app).Children.Last());

            Tocar(detalhes, "Favoritar");
            Aguardar(() => ItensDaLista(favoritos).Any(i => i.Id == "101" && i.Titulo == "Arroz integral com legumes"));

            Tocar(detalhes, "Remover Favorito");
            // Removing the favorite is expected both to empty the list and to hide it.
            Aguardar(() => !favoritos.IsVisible && ItensDaLista(favoritos).Count == 0);
        }

        [Fact]
        public void Busca_Com3CaracteresListaOsResultados_ComMenosNaoMuda()
        {
            var home = Home(IniciarApp());
            Aguardar(() => home.ToolbarItems.Count == 1);
            Tocar(home, "Buscar");
            var busca = Assert.IsType<BuscaPage>(home.Navigation.NavigationStack.Last());
            var barra = Achar<SearchBar>(busca);

            NaTela(() => { barra.Text = "bolo"; barra.OnSearchButtonPressed(); });
            // The ListView is looked up again on each check because the search can place a new
            // one; "bolo" should give exactly two matches.
            Aguardar(() => ItensDaLista(Achar<ListView>(busca)).Count == 2);
            var resultados = Achar<ListView>(busca);
            Assert.All(ItensDaLista(resultados), i => Assert.Contains("bolo", i.Titulo.ToLower()));

            NaTela(() => { barra.Text = "bo"; barra.OnSearchButtonPressed(); });
            Telefone.AguardarTela();
            // Same instance means the two-character query did not replace the results.
            Assert.Same(resultados, Achar<ListView>(busca));
        }

        [Fact]
        public void MenuLateral_AbreAListagemInternaEOLinkExterno()
        {
            var app = IniciarApp();
            var root = (RootPage)app.MainPage;
            var menu = (MenuPage)root.Master;
            var entradas = EntradasDoMenu(app).ToList();

            NaTela(() => menu.LvMenuItens.SelectedItem = entradas.Single(e => e.Titulo == "Sobremesas"));
            Aguardar(() => root.Detail.Navigation.NavigationStack.Last() is ListagemItensPage p && p.Title == "Sobremesas");
            var listagem = root.Detail.Navigation.NavigationStack.Last();
            // Distinct().SingleOrDefault() equals "Sobremesas" only when every item has that tag;
            // an empty list gives null and keeps waiting.
            Aguardar(() => ItensDaLista(Achar<ListView>(listagem)).Select(i => i.Tag).Distinct().SingleOrDefault() == "Sobremesas");

            // The menu is expected to clear its selection after handling an entry before the next
            // one is chosen.
            Aguardar(() => menu.LvMenuItens.SelectedItem == null);
            NaTela(() => menu.LvMenuItens.SelectedItem = entradas.Single(e => e.Titulo == "Nosso site"));
            Assert.Contains("http://www.cozinhasaudavel.example/sobre", Telefone.EnderecosAbertos);
        }

        [Fact]
        public void Login_GuardaAsChavesEAbreARootPage_OuMostraOErro()
        {
            var app = IniciarApp();
            var menu = (MenuPage)((RootPage)app.MainPage).Master;
            DB.InserirOuSubstituirModeloIndividual(new ChaveValor { Chave = "IdUsuario", Valor = "1", Tipo = TipoChave.ChaveUsuario });

            // The Sair item is not among the shown menu entries; it is built here and selected
            // directly.
            NaTela(() => menu.LvMenuItens.SelectedItem = new MasterPageItem { Titulo = "Sair", TargetType = TipoMenuItem.Sair });
            var login = Assert.IsType<LoginPage>(app.MainPage);
            Assert.Empty(DB.ObterChavesUsuario());

            // Entries are taken in page order: the first is the user name, the second the
            // password.
            var campos = Telefone.Descendentes(login.Content).OfType<Entry>().ToList();
            NaTela(() => { campos[0].Text = "maria"; campos[1].Text = "errada"; Achar<Button>(login).SendClicked(); });
            // A wrong password must leave the login page in place, with a red label starting with
            // the failure text.
            Aguardar(() => Achar<Label>(login, l => l.TextColor == Color.Red).Text?.StartsWith("Falha ao autenticar") == true);
            Assert.Same(login, app.MainPage);

            // Completing the password entry is expected to submit just like the button.
            NaTela(() => { campos[1].Text = "cozinha123"; campos[1].SendCompleted(); });
            Aguardar(() => app.MainPage is RootPage);
            // The keys from a successful login replace the earlier IdUsuario=1; sorting makes the
            // comparison independent of storage order.
            Assert.Equal(new[] { "IdUsuario=7", "TokenUsuario=a1b2c3" }, DB.ObterChavesUsuario().Select(c => c.Chave + "=" + c.Valor).OrderBy(c => c));
        }

        [Fact]
        public void Notificacoes_MensagemMostraAlerta_ItemAbreDetalhes_LinkAbreOEndereco()
        {
            var app = IniciarAppComAbas();

            // Fields are pipe-separated; the first becomes the alert title, and with no third or
            // fourth field only a message is shown.
            OneSignal.Current.NotificationReceived(Program.Notificacao("Oi|Só uma mensagem||"));
            Aguardar(() => Telefone.Alertas.Count == 1);
            Assert.Equal("Oi", Telefone.Alertas[0].Title);
            NaTela(() => Telefone.Responder(false));

            // A third field names an item; answering yes opens its details, whose address then
            // ends with that Id and an empty query.
            OneSignal.Current.NotificationOpened(Program.Notificacao("Nova receita|Veja|201|"));
            Aguardar(() => Telefone.Alertas.Count == 1);
            NaTela(() => Telefone.Responder(true));
            Aguardar(() => Home(app).Navigation.NavigationStack.Last() is DetalhesPage);
            Assert.EndsWith("/conteudo/201?", ((UrlWebViewSource)Achar<WebView>(Home(app).Navigation.NavigationStack.Last()).Source).Url);

            // A fourth field is an address that a yes opens.
            OneSignal.Current.NotificationReceived(Program.Notificacao("Site|Novidade||http://www.cozinhasaudavel.example/sobre"));
            Aguardar(() => Telefone.Alertas.Count == 1);
            NaTela(() => Telefone.Responder(true));
            Aguardar(() => Telefone.EnderecosAbertos.Contains("http://www.cozinhasaudavel.example/sobre"));
        }

        [Fact]
        public void Avaliacao_ApareceNaOitavaAbertura_MaisTardeGuardaFalse_SimGuardaTrueEAbreALoja()
        {
            // Seeding 6 makes the next start the seventh, with no popup, and the one after it the
            // eighth, where the popup appears.
            DB.InserirOuSubstituirModeloIndividual(new ChaveValor { Chave = "AVALIACAO_APP_QUANTIDADE_ABERTURAS", Valor = "6", Tipo = TipoChave.ControleInterno });

            IniciarApp();
            Assert.Empty(PopupNavigation.PopupStack);

            IniciarApp();
            var popup = Assert.IsType<PopupAvaliarAppPage>(PopupNavigation.PopupStack.Single());
            NaTela(() => Achar<Button>(popup, b => b.Text == "MAIS TARDE").SendClicked());
            // MAIS TARDE stores False, so the popup returns on the ninth start.
            Assert.Equal("False", DB.BuscarValorChave("AppJaAvaliado").Valor);
            Assert.Empty(PopupNavigation.PopupStack);

            IniciarApp();
            popup = Assert.IsType<PopupAvaliarAppPage>(PopupNavigation.PopupStack.Single());
            NaTela(() => Achar<Button>(popup, b => b.Text == "SIM").SendClicked());
            // SIM stores True, opens the store address, and the tenth start shows no popup.
            Assert.Equal("True", DB.BuscarValorChave("AppJaAvaliado").Valor);
            Assert.Contains(Telefone.EnderecosAbertos, e => e.StartsWith("https://play.google.com/store/apps/details"));
            Assert.Empty(DB.ObterChavesUsuario());

            IniciarApp();
            Assert.Empty(PopupNavigation.PopupStack);
        }
    }
}

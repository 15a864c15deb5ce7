using System;
using System.Linq;
using System.Threading.Tasks;
using BririDor.DataAccess;
using BririDor.Models;
using BririDor.ViewModels;
using BririDor.Views;
using Com.OneSignal;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace BririDor.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RegrasTests : TesteDoApp
    {
        [Fact]
        public async Task WebService_PedeAPaginaATagEABusca_ENuloQuandoARespostaNaoELista()
        {
            var servico = new WebService<Item>();

            var pagina2 = await servico.Get(AppConstants.URL_LISTAGEM_CATEGORIA + "1", 2, "", "");
            Assert.Equal(new[] { "121", "122", "123", "124", "125" }, pagina2.Select(i => i.Id));

            var busca = await servico.Get(AppConstants.URL_BUSCA, 1, "Lanches", "bolo de");
            Assert.Equal("Bolo de banana na caneca", busca.Single().Titulo);

            // The site answers an unknown path with 404 and no body, and a content path with an
            // HTML page when 101 is an item, so neither gives a JSON list and both are expected to
            // come back null.
            Assert.Null(await servico.Get("http://www.cozinhasaudavel.example/nada?x=1", 1, "", ""));
            Assert.Null(await servico.Get("http://www.cozinhasaudavel.example/conteudo/101?x=1", 1, "", ""));
        }

        [Fact]
        public async Task ListagemInfinita_NumeraOsItensEmSequenciaEntreAsPaginas()
        {
            var listagem = new ListagemInfinitaVM();

            await listagem.Carregar(AppConstants.URL_LISTAGEM_CATEGORIA + "1", 1, "");
            // The count is polled on the UI thread for up to 15 seconds rather than read once; 20
            // items after the first page and 25 after the second means category 1 holds 25 items.
            Aguardar(() => listagem.Itens.Count == 20);
            await listagem.Carregar(AppConstants.URL_LISTAGEM_CATEGORIA + "1", 2, "");
            Aguardar(() => listagem.Itens.Count == 25);

            // IdLocal keeps counting across pages: the second page's five items take 21 to 25, not
            // 1 to 5.
            Assert.Equal(Enumerable.Range(1, 25), listagem.Itens.Select(i => i.IdLocal));
        }

        [Fact]
        public void Logout_ApagaSoAsChavesDoUsuario()
        {
            DB.InserirListaDeModelo(new[]
            {
                new ChaveValor { Chave = "IdUsuario", Valor = "7", Tipo = TipoChave.ChaveUsuario },
                new ChaveValor { Chave = "AVALIACAO_APP_QUANTIDADE_ABERTURAS", Valor = "3", Tipo = TipoChave.ControleInterno }
            });

            DB.DeslogarUsuario();

            Assert.Null(DB.BuscarValorChave("IdUsuario"));
            Assert.Equal("3", DB.BuscarValorChave("AVALIACAO_APP_QUANTIDADE_ABERTURAS").Valor);
        }

        [Fact]
        public void Avaliacao_ApareceDepoisDeQuatroDias()
        {
            void InicioHa(int dias) => DB.InserirOuSubstituirModeloIndividual(new ChaveValor
            {
                Chave = "AVALIACAO_APP_DATA_INICIO",
                Valor = DateTime.Now.AddDays(-dias).ToString(),
                Tipo = TipoChave.ControleInterno
            });

            // Three days since the first start gives no rating popup and five days gives exactly
            // one, so the threshold lies between; the stack is still empty from the first check
            // when the app starts again.
            InicioHa(3);
            IniciarApp();
            Assert.Empty(PopupNavigation.PopupStack);

            InicioHa(5);
            IniciarApp();
            Assert.IsType<PopupAvaliarAppPage>(PopupNavigation.PopupStack.Single());
        }

        [Fact]
        public void Notificacao_ComLinkEItem_AbreOLink()
        {
            var app = IniciarAppComAbas();

            OneSignal.Current.NotificationOpened(Program.Notificacao("Site|Novidade|201|http://www.cozinhasaudavel.example/sobre"));
            Aguardar(() => Telefone.Alertas.Count == 1);
            // Answering yes to the single alert opens the notification's link on the phone, and
            // the home page stays on top of the navigation stack.
            NaTela(() => Telefone.Responder(true));

            Aguardar(() => Telefone.EnderecosAbertos.Contains("http://www.cozinhasaudavel.example/sobre"));
            Assert.IsType<HomePage>(Home(app).Navigation.NavigationStack.Last());
        }

        [Fact]
        public void Notificacao_ComOAppEmSegundoPlano_FicaGuardadaSemAlerta()
        {
            var app = IniciarApp();
            NaTela(() => app.SendSleep());

            OneSignal.Current.NotificationReceived(Program.Notificacao("Oi|Mensagem||"));
            Telefone.AguardarTela();

            Assert.Empty(Telefone.Alertas);
            Assert.Equal("Oi", DB.BuscarValorChave("TituloNotificacao").Valor);
        }
    }
}

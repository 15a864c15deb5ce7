/*
 * Shows a category's items from the site one page at a time. The constructor asks for page 1, and
 * each later page is asked for when the last row comes on screen. Pull-to-refresh or a tap on the
 * hint clears the list and starts again from page 1. The carregando flag allows one load at a
 * time, and fimDaListagem stops further requests once a page comes back short. Each load runs on a
 * worker thread through the view model, and the flags and controls are updated back on the main
 * thread.
 */
using BririDor.Models;
using BririDor.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListagemItensOnlineView : ContentView
    {
        private ListagemInfinitaVM listagemVM = new ListagemInfinitaVM();
        private string url, tag, query;
        /// <summary>
        /// The last page requested, counted from 1. A reload resets it to 0 so that the next
        /// CarregarConteudo asks for page 1.
        /// </summary>
        private int pagina;
        private bool carregando, fimDaListagem;

        public ListagemItensOnlineView(string url, string tag, string query)
        {
            InitializeComponent();

            this.url = url;
            this.tag = tag;
            this.query = query;

            //set the datatemplate
            lvItens.ItemTemplate = new DataTemplate(typeof(CustomCells.ItemViewCell));
            lvItens.ItemsSource = listagemVM.Itens;

            //pull to refresh
            lvItens.RefreshCommand = new Command((obj) => {

                // A null sender marks this as a pull rather than a tap on the hint, so the list's
                // own refreshing indicator is the only one shown.
                RecarregarConteudo(null, null);

            });

            // Rolagem infinita: a última linha exibida pede a próxima página
            lvItens.ItemAppearing += (s, e) =>
            {
                // Example: once page 1 has filled the list, the last row appearing asks for page
                // 2. While that load runs, carregando blocks a second request for the same row.
                if (!carregando && !fimDaListagem && e.Item == listagemVM.Itens.LastOrDefault())
                {
                    loaderConteudoAdicional.IsVisible = true;
                    CarregarConteudo();
                }
            };

            CarregarConteudo();
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            if (item != null)
            {
                // Clearing the selection lets the same row be picked again later. Any call with a
                // null selection is skipped by the check above.
                lvItens.SelectedItem = null;
                await App.NavegacaoApp.PushAsync(new DetalhesPage(item));
            }
        }

        void RecarregarConteudo(System.Object sender, System.EventArgs e)
        {
            // A page still loading would land after the cleared list.
            if (carregando)
            {
                lvItens.IsRefreshing = false;
                return;
            }

            lbMensagemAviso.IsVisible = false;

            // Only a tap on the hint shows the full-screen loader.
            if (sender != null)
                loaderConteudoInicial.IsVisible = loaderConteudoInicial.IsRunning = true;

            listagemVM.Itens.Clear();
            pagina = 0;
            fimDaListagem = false;

            CarregarConteudo();
        }

        void CarregarConteudo()
        {
            carregando = true;
            // The worker reads the field itself, not a copy, so pagina must not change while a
            // load runs. carregando keeps both the scroll trigger and reloads from touching it
            // until the main-thread callback clears the flag.
            pagina++;

            Task.Run(async () =>
            {
                await listagemVM.Carregar(url, pagina, tag, query);

                // Posted after the items that the view model adds on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A page short of a full batch is the last one.
                    fimDaListagem = listagemVM.Itens.Count < pagina * AppConstants.QUANTIDADE_NOTICIAS_POR_LOTE;
                    // The check above counts every item in the list, not only the new ones. With a
                    // batch of 10, page 2 leaving 17 items gives 17 < 20, so no further page is
                    // asked for.
                    carregando = false;

                    loaderConteudoInicial.IsRunning = loaderConteudoAdicional.IsVisible = loaderConteudoInicial.IsVisible = false;
                    lvItens.IsRefreshing = false;
                    // An empty result hides the list and shows the hint in its place, and tapping
                    // the hint runs a reload.
                    lvItens.IsVisible = listagemVM.Itens.Count > 0;

                    if (!lvItens.IsVisible)
                    {
                        lbMensagemAviso.Text = "Nenhum item encontrado. Toque aqui para tentar novamente.";
                        lbMensagemAviso.IsVisible = true;
                    }
                });
            });
        }
    }
}

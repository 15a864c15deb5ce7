/*
 * Fetches one page of Item objects from the web service and appends them to Itens. Before each
 * item is added, its Visualizado and Favoritado values are copied from any matching local row.
 */
using BririDor.DataAccess;
using BririDor.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BririDor.ViewModels
{
    class ListagemInfinitaVM
    {
        public ObservableCollection<Item> Itens = new ObservableCollection<Item>();
        private WebService<Item> _repositorio = new WebService<Item>();
        private DBContract DB = DBContract.NewInstance();

        public async Task Carregar(string endpoint, int pagina, string tag, string query = "")
        {
            // Numbering continues from the current count. With 20 items already loaded and a page
            // of 10, IdLocal runs from 21 to 30.
            var idLocal = Itens.Count;

            var itensDaPagina = await _repositorio.Get(endpoint, pagina, tag, query);

            // Items are added on the main thread. The task completes once this work is queued, not
            // after the items have been added.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (itensDaPagina != null)
                {
                    Item itemLocal = null;

                    foreach (var item in itensDaPagina)
                    {
                        itemLocal = DB.BuscarItem(item.id);
                        if (itemLocal != null)
                        {
                            item.Visualizado = itemLocal.Visualizado;
                            item.Favoritado = itemLocal.Favoritado;
                        }

                        item.IdLocal = ++idLocal;
                        Itens.Add(item);
                    }
                }
            });
        }
    }
}

/*
 * Keeps one shared SQLite connection for local ChaveValor, Item and Video rows. NewInstance builds
 * the single instance on its first call and runs Initialize, which gets the platform connection
 * and creates the three tables. Every other method relies on that having happened, because the
 * static connection field stays null until then. The remaining methods insert rows, look them up
 * by key, list favourites and delete key rows.
 */
using BririDor.Dependencias;
using BririDor.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BririDor.DataAccess
{
    class DBContract
    {
        private static DBContract dbContract;
        private static SQLiteConnection _sqlconnection;

        /// <summary>
        /// Every later call returns the same object, so the connection is opened only the first
        /// time.
        /// </summary>
        public static DBContract NewInstance()
        {
            if (dbContract == null)
            {
                dbContract = new DBContract();
                Initialize();
            }

            return dbContract;
        }

        private static void Initialize()
        {
            _sqlconnection = DependencyService.Get<ISQLite>().GetConnection();
            _sqlconnection.CreateTable<ChaveValor>();
            _sqlconnection.CreateTable<Item>();
            _sqlconnection.CreateTable<Video>();
        }

        public int InserirModeloIndividual(object model)
        {
            return _sqlconnection.Insert(model);
        }

        /// <summary>
        /// Insert fails when the primary key already exists, while this overwrites the row with
        /// that key, for example a second ChaveValor with the same Chave.
        /// </summary>
        public int InserirOuSubstituirModeloIndividual(object model)
        {
            return _sqlconnection.InsertOrReplace(model);
        }

        public void InserirListaDeModelo(IEnumerable<object> models)
        {
            // The true flag runs all the inserts inside one transaction.
            _sqlconnection.InsertAll(models, true);
        }

        #region Pegar

        public Item BuscarItem(string idItem)
        {
            var itensDaBuscaQuery = _sqlconnection.Table<Item>().Where(i => i.Id == idItem);
            var item = itensDaBuscaQuery.FirstOrDefault();
            return item;
        }

        public Video BuscarVideo(string id)
        {
            var itensDaBuscaQuery = _sqlconnection.Table<Video>().Where(i => i.IdItem == id);
            var item = itensDaBuscaQuery.FirstOrDefault();
            return item;
        }

        public List<Item> ListarFavoritos()
        {
            var itensDaBuscaQuery = _sqlconnection.Table<Item>().Where(i => i.Favoritado == true).OrderBy(i => i.Titulo);
            var itens = itensDaBuscaQuery.ToList();
            return itens;
        }

        /// <summary>
        /// Returns true whenever any Item row with this Id exists, whatever its Visualizado value
        /// is.
        /// </summary>
        public bool VerificarNoticiaVisualizada(string idItem)
        {
            var itensDaBuscaQuery = _sqlconnection.Table<Item>().Where(i => i.Id == idItem);
            var item = itensDaBuscaQuery.FirstOrDefault();
            return item != null;
        }

        #endregion

        #region Usuario

        public List<ChaveValor> ObterChavesUsuario()
        {
            var chavesQuery = _sqlconnection.Table<ChaveValor>().Where(c => c.Tipo == TipoChave.ChaveUsuario);
            var chaves = chavesQuery.ToList();
            return chaves;
        }

        public ChaveValor BuscarValorChave(string chave)
        {
            var objQuery = _sqlconnection.Table<ChaveValor>().Where(c => c.Chave == chave);
            var obj = objQuery.FirstOrDefault();
            return obj;
        }

        /// <summary>
        /// Removes every ChaveUsuario row and leaves ControleInterno rows in place.
        /// </summary>
        public void DeslogarUsuario()
        {
            _sqlconnection.Table<ChaveValor>().Delete(c => c.Tipo == TipoChave.ChaveUsuario);
        }

        public void ApagarChaveValor(string chave)
        {
            _sqlconnection.Table<ChaveValor>().Delete(c => c.Chave == chave);
        }
        #endregion
    }
}

using BririDor.Models;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace BririDor.DataAccess
{
    /// <summary>
    /// Reads one page of a listing from the site.
    /// </summary>
    public class WebService<T>
    {
        /// <summary>
        /// The endpoint already holds "?", so the parameters are appended with "&". Returns null
        /// when the answer is empty or is not a JSON list.
        /// </summary>
        public async Task<List<T>> Get(string endpoint, int pagina, string tag, string query)
        {
            string url = endpoint
                + "&pagina=" + pagina
                + "&quantidade=" + AppConstants.QUANTIDADE_NOTICIAS_POR_LOTE
                + "&tag=" + WebUtility.UrlEncode(tag)
                + "&busca=" + WebUtility.UrlEncode(query);

            return await NetUtils.GetModel<List<T>>(url);
        }
    }
}

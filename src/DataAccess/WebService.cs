using BririDor.Models;
using Newtonsoft.Json;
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

            string json = await NetUtils.GetString(url);

            try
            {
                return JsonConvert.DeserializeObject<List<T>>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

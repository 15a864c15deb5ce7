/*
 * Wraps HttpClient calls so that failures come back as empty or default results instead of
 * exceptions. GetModel builds on GetString, so a network failure reaches it as an empty string.
 * Each method creates and disposes its own client.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BririDor.Models
{
    class NetUtils
    {
        public static async Task<string> GetString(string url)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // A request that takes longer than 30 seconds is cancelled and, like any other
                    // error, yields an empty string.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    return await client.GetStringAsync(url);
                }
            }
            catch (Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Reads the answer as JSON. A failed request, an empty body, "null" or a body that is not
        /// valid JSON yields the default value.
        /// </summary>
        public static async Task<T> GetModel<T>(string url)
        {
            try
            {
                // Only JSON errors need catching here, since GetString already turns every request
                // error into an empty string.
                return JsonConvert.DeserializeObject<T>(await GetString(url));
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        public static async Task<string> PostModel(string url, object model)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                    
                    var response = await client.PostAsync(url, content);

                    // An error status gives the same empty string as a successful empty body, so
                    // callers cannot tell the two apart.
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static async Task<HttpResponseMessage> GetAsync(string url)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // A response with an error status is returned as it is; null comes only from a
                    // thrown exception such as a connection failure.
                    return await client.GetAsync(url);
                }
            }
            catch (Exception) { return null; }
        }
    }
}

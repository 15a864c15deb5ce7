// Stand-in for the app's web site and its login API (the hosts under .example that the app's code
// names), which can't be had here. It listens on 127.0.0.1 as an HTTP proxy: the phone and the tests
// point http_proxy at it, so each request arrives in absolute form and is answered by its path and
// query, whatever the host. Everything it serves is computed from site.json.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class Site
{
    const string Dominio = "http://www.cozinhasaudavel.example";

    // A 1x1 PNG in the app's colour, the answer for every tab icon.
    static readonly byte[] Icone = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGOYeTYeAAPIAcZXD2opAAAAAElFTkSuQmCC");

    public static async Task Main(string[] args)
    {
        var site = await Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8085);
        Console.WriteLine("site: " + site.Urls.First());
        await site.WaitForShutdownAsync();
    }

    /// <summary>
    /// Starts the site on 127.0.0.1 at the given port (0 takes a free one) and returns once it listens.
    /// </summary>
    public static async Task<WebApplication> Iniciar(int porta)
    {
        var dados = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "site.json")));
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + porta);
        var site = builder.Build();
        site.Run(contexto => Responder(contexto, dados));
        await site.StartAsync();
        return site;
    }

    static async Task Responder(HttpContext contexto, JsonNode dados)
    {
        var pedido = contexto.Request;
        Console.WriteLine(pedido.Method + " " + pedido.Host + pedido.Path + pedido.QueryString);
        string Parametro(string nome) => pedido.Query[nome].FirstOrDefault() ?? "";

        if (pedido.Method == "POST" && pedido.Path == "/WebAPI/UserApp/Login")
        {
            var login = await JsonNode.ParseAsync(pedido.Body);
            var usuario = dados["usuarios"].AsArray().FirstOrDefault(u =>
                (string)u["login"] == (string)login?["Login"] && (string)u["senha"] == (string)login?["Senha"]);
            await contexto.Response.WriteAsJsonAsync(usuario == null
                ? new JsonObject { ["OcorreramErros"] = true }
                : new JsonObject { ["OcorreramErros"] = false, ["JsonSucesso"] = usuario["chaves"].ToJsonString() });
            return;
        }

        if (pedido.Path.StartsWithSegments("/icones"))
        {
            contexto.Response.ContentType = "image/png";
            await contexto.Response.Body.WriteAsync(Icone);
            return;
        }

        if (pedido.Path.StartsWithSegments("/conteudo", out var resto))
        {
            var item = dados["itens"].AsArray().FirstOrDefault(i => "/" + (string)i["id"] == resto);
            if (item != null)
            {
                var chaves = string.Concat(pedido.Query.Select(p => "<li>" + p.Key + "=" + p.Value + "</li>"));
                contexto.Response.ContentType = "text/html; charset=utf-8";
                await contexto.Response.WriteAsync("<html><head><title>" + item["title"] + "</title></head><body><h1>"
                    + item["title"] + "</h1><ul>" + chaves + "</ul></body></html>");
                return;
            }
        }

        if (pedido.Path == "/")
        {
            switch (Parametro("altTemplate"))
            {
                case "AbasDoApp":
                    await Json(contexto, dados["abas"].AsArray().OrderBy(a => (int)a["order"]).Select(a => new JsonObject
                    {
                        ["id"] = (int)a["id"],
                        ["order"] = (int)a["order"],
                        ["title"] = (string)a["title"],
                        ["url"] = Dominio + "/?altTemplate=ListaConteudo&idCategoria=" + a["categoria"],
                        ["iconName"] = (string)a["iconName"],
                        ["icon1x"] = Dominio + "/icones/" + a["iconName"] + "@1x.png",
                        ["icon2x"] = Dominio + "/icones/" + a["iconName"] + "@2x.png",
                        ["icon3x"] = Dominio + "/icones/" + a["iconName"] + "@3x.png"
                    }));
                    return;
                case "MenuLateral":
                    await Json(contexto, dados["menu"].AsArray().Select(m => new JsonObject
                    {
                        ["id"] = (int)m["id"],
                        ["title"] = (string)m["title"],
                        ["url"] = (string)m["url"] ?? Dominio + "/?altTemplate=ListaConteudo&idCategoria=" + m["id"],
                        ["external"] = (bool)m["external"]
                    }));
                    return;
                case "ListaConteudo":
                    int pagina = int.TryParse(Parametro("pagina"), out var p) ? p : 1;
                    int quantidade = int.TryParse(Parametro("quantidade"), out var q) ? q : 20;
                    await Json(contexto, dados["itens"].AsArray()
                        .Where(i => Parametro("idCategoria") == "" || i["categoria"].ToString() == Parametro("idCategoria"))
                        .Where(i => Parametro("idConteudo") == "" || (string)i["id"] == Parametro("idConteudo"))
                        .Where(i => Parametro("tag") == "" || (string)i["tag"] == Parametro("tag"))
                        .Where(i => ((string)i["title"]).Contains(Parametro("busca"), StringComparison.OrdinalIgnoreCase))
                        .Skip((pagina - 1) * quantidade)
                        .Take(quantidade)
                        .Select(i => new JsonObject
                        {
                            ["id"] = (string)i["id"],
                            ["title"] = (string)i["title"],
                            ["tag"] = (string)i["tag"],
                            ["image_larger"] = Dominio + "/imagens/" + i["id"] + ".jpg",
                            ["link"] = Dominio + "/conteudo/" + i["id"],
                            ["url"] = Dominio + "/receitas/" + i["id"],
                            ["hasVideo"] = i["video"] != null,
                            ["video"] = i["video"] == null ? null : new JsonObject
                            {
                                ["id"] = (string)i["video"]["id"],
                                ["views"] = (string)i["video"]["views"],
                                ["url"] = "https://www.youtube.com/watch?v=" + i["video"]["id"]
                            }
                        }));
                    return;
            }
        }

        contexto.Response.StatusCode = 404;
    }

    static Task Json(HttpContext contexto, System.Collections.Generic.IEnumerable<JsonObject> lista)
    {
        return contexto.Response.WriteAsync(new JsonArray(lista.ToArray()).ToJsonString(), System.Text.Encoding.UTF8);
    }
}

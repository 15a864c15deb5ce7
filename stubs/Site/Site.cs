// Stand-in for the app's web site and its login API (the hosts under .example that the app's code
// names), which can't be had here. It listens on 127.0.0.1 as an HTTP proxy: the phone and the tests
// point their proxy at it, so each request arrives in absolute form and is answered by its path and
// query, whatever the host. The login API is reached over https: a CONNECT is tunnelled to the site's
// TLS side, whose certificate for sistema.example sits in the user's certificate store, trusted there as
// the phone trusts the real one. Everything it serves is computed from site.json.
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class Site
{
    const string Dominio = "http://www.cozinhasaudavel.example";
    const string HostLogin = "sistema.example";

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
        int portaTls = 0;
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, porta, escuta => escuta.Use(proximo => async conexao =>
            {
                var entrada = conexao.Transport.Input;
                var lido = await entrada.ReadAsync();
                if (!Encoding.ASCII.GetString(lido.Buffer.ToArray()).StartsWith("CONNECT "))
                {
                    entrada.AdvanceTo(lido.Buffer.Start);
                    await proximo(conexao);
                    return;
                }
                entrada.AdvanceTo(lido.Buffer.End);
                await conexao.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                using var tunel = new TcpClient();
                await tunel.ConnectAsync(IPAddress.Loopback, portaTls);
                var fluxo = tunel.GetStream();
                await Task.WhenAny(entrada.AsStream().CopyToAsync(fluxo), fluxo.CopyToAsync(conexao.Transport.Output.AsStream()));
            }));
            kestrel.Listen(IPAddress.Loopback, 0, escuta => escuta.UseHttps(Certificado()));
        });
        var site = builder.Build();
        site.Run(contexto => Responder(contexto, dados));
        await site.StartAsync();
        portaTls = new Uri(site.Urls.First(u => u.StartsWith("https:"))).Port;
        return site;
    }

    /// <summary>
    /// The certificate for sistema.example: made on the first start and kept with its key in the user's
    /// store, and put among the user's trusted roots, which .NET's own checks read.
    /// </summary>
    static X509Certificate2 Certificado()
    {
        using var meus = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        using var raizes = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        meus.Open(OpenFlags.ReadWrite);
        raizes.Open(OpenFlags.ReadWrite);
        var certificado = meus.Certificates.Find(X509FindType.FindBySubjectName, HostLogin, false).FirstOrDefault(c => c.HasPrivateKey);
        if (certificado == null)
        {
            var pedido = new CertificateRequest("CN=" + HostLogin, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var nomes = new SubjectAlternativeNameBuilder();
            nomes.AddDnsName(HostLogin);
            pedido.CertificateExtensions.Add(nomes.Build());
            certificado = X509CertificateLoader.LoadPkcs12(pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(20)).Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet);
            meus.Add(certificado);
        }
        raizes.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
        return certificado;
    }

    static async Task Responder(HttpContext contexto, JsonNode dados)
    {
        var pedido = contexto.Request;
        Console.WriteLine(pedido.Method + " " + pedido.Scheme + "://" + pedido.Host + pedido.Path + pedido.QueryString);
        string Parametro(string nome) => pedido.Query[nome].FirstOrDefault() ?? "";

        // The login API answers only over https.
        if (pedido.Method == "POST" && pedido.Path == "/WebAPI/UserApp/Login" && pedido.IsHttps)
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

// The start of the app on the stand-in phone: sets up the phone (Telefone), creates the App, and lets a
// user drive the screens with typed commands read from standard input (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BririDor;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

public static class Program
{
    static App app;
    static List<(string Texto, Action Acao)> tocaveis = new List<(string, Action)>();
    static List<object> campos = new List<object>();
    static readonly Dictionary<ListView, int> rolagem = new Dictionary<ListView, int>();
    const int LinhasPorTela = 6;

    public static void Main(string[] args)
    {
        Telefone.Iniciar(args.Length > 0 && args[0] == "iOS" ? Device.iOS : Device.Android);
        Telefone.NaTela(() =>
        {
            app = new App();
            app.SendStart();
        });
        Telefone.AguardarTela();
        Telefone.NaTela(() => Desenhar(true));

        string linha;
        while ((linha = Console.ReadLine()) != null)
        {
            linha = linha.Trim();
            if (linha == "" || linha.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + linha);
            var partes = linha.Split(' ', 2);
            var resto = partes.Length > 1 ? partes[1] : "";
            try
            {
                switch (partes[0])
                {
                    case "show": Telefone.NaTela(() => Desenhar(true)); break;
                    case "tap": Tocar(resto); break;
                    case "type":
                        var tipo = resto.Split(' ', 2);
                        Telefone.NaTela(() => ((InputView)campos[int.Parse(tipo[0]) - 1]).Text = tipo.Length > 1 ? tipo[1] : "");
                        break;
                    case "enter":
                        Telefone.NaTela(() =>
                        {
                            var campo = campos[int.Parse(resto) - 1];
                            if (campo is SearchBar busca) busca.OnSearchButtonPressed();
                            else ((Entry)campo).SendCompleted();
                        });
                        break;
                    case "back":
                        Telefone.NaTela(() =>
                        {
                            var popup = PopupNavigation.PopupStack.LastOrDefault();
                            if (popup != null)
                            {
                                if (!popup.SendBackButtonPressed()) popup.Navigation.PopPopupAsync();
                            }
                            else if (!app.MainPage.SendBackButtonPressed())
                            {
                                Console.WriteLine("(já está na primeira página)");
                            }
                        });
                        break;
                    case "menu":
                        Telefone.NaTela(() =>
                        {
                            if (app.MainPage is MasterDetailPage md) md.IsPresented = !md.IsPresented;
                        });
                        break;
                    case "refresh":
                        Telefone.NaTela(() =>
                        {
                            var lista = ListaVisivel();
                            if (lista != null && lista.IsPullToRefreshEnabled)
                            {
                                lista.IsRefreshing = true;
                                lista.SendRefreshing();
                            }
                        });
                        break;
                    case "scroll":
                        Telefone.NaTela(() =>
                        {
                            var lista = ListaVisivel();
                            // Jumps a whole screen of rows at once instead of scrolling gradually.
                            if (lista != null) rolagem[lista] = rolagem.GetValueOrDefault(lista) + LinhasPorTela;
                            Desenhar(true);
                        });
                        break;
                    case "sleep": Telefone.NaTela(() => app.SendSleep()); break;
                    case "resume": Telefone.NaTela(() => app.SendResume()); break;
                    case "push": OneSignal.Current.NotificationReceived(Notificacao(resto)); break;
                    case "open": OneSignal.Current.NotificationOpened(Notificacao(resto)); break;
                    case "wait": System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(resto))); break;
                    case "quit": return;
                    default: Console.WriteLine("comandos: show, tap N|TEXTO, type N TEXTO, enter N, back, menu, refresh, scroll, sleep, resume, push T|M|ID|URL, open T|M|ID|URL, wait S, quit"); break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("erro: " + ex.Message);
            }
            Telefone.AguardarTela();
        }
    }

    static void Tocar(string alvo)
    {
        Telefone.NaTela(() =>
        {
            if (!int.TryParse(alvo, out var numero))
            {
                Desenhar(false);
                numero = tocaveis.FindIndex(t => t.Texto.Contains(alvo, StringComparison.OrdinalIgnoreCase)) + 1;
            }
            if (numero < 1 || numero > tocaveis.Count)
            {
                Console.WriteLine("nada para tocar: " + alvo);
                return;
            }
            Console.WriteLine("(toca: " + tocaveis[numero - 1].Texto + ")");
            tocaveis[numero - 1].Acao();
        });
    }

    /// <summary>
    /// A notification from "TITLE|MESSAGE|ID|URL"; empty fields are left out.
    /// </summary>
    public static OSNotification Notificacao(string texto)
    {
        var campos = (texto + "|||").Split('|').Select(c => c == "" ? null : c).ToArray();
        var notificacao = new OSNotification();
        notificacao.payload.title = campos[0];
        notificacao.payload.body = campos[1];
        notificacao.payload.launchURL = campos[3];
        if (campos[2] != null)
        {
            notificacao.payload.additionalData = new Dictionary<string, object> { ["id"] = campos[2] };
        }
        return notificacao;
    }

    static ListView ListaVisivel()
    {
        var pagina = Telefone.PaginasVisiveis().Last() as ContentPage;
        return Telefone.Descendentes(pagina?.Content).OfType<ListView>().FirstOrDefault(l => l.IsVisible);
    }

    /// <summary>
    /// Draws the screen: an open alert, else the top popup, else the main page with its menu, tabs
    /// and the views of the page shown. Every tappable thing gets a number.
    /// </summary>
    static void Desenhar(bool imprimir)
    {
        var saida = new List<string>();
        tocaveis = new List<(string, Action)>();
        campos = new List<object>();

        string Tocavel(string texto, Action acao)
        {
            tocaveis.Add((texto, acao));
            return "[" + tocaveis.Count + "] " + texto;
        }

        if (Telefone.Alertas.Count > 0)
        {
            var alerta = Telefone.Alertas[0];
            saida.Add("== alerta: " + alerta.Title);
            saida.Add(alerta.Message);
            saida.Add(string.Join("   ", new[] { (alerta.Cancel, false), (alerta.Accept, true) }
                .Where(b => b.Item1 != null).Select(b => Tocavel(b.Item1, () => Telefone.Responder(b.Item2)))));
        }
        else if (PopupNavigation.PopupStack.Count > 0)
        {
            saida.Add("== popup");
            DesenharView(PopupNavigation.PopupStack.Last().Content, saida, Tocavel);
        }
        else
        {
            var paginas = Telefone.PaginasVisiveis();
            var ultima = paginas.Last();
            var navegacao = paginas.OfType<NavigationPage>().LastOrDefault();
            saida.Add("== " + (ultima.Title ?? paginas.Select(p => p.Title).LastOrDefault(t => t != null))
                + (navegacao != null && navegacao.Navigation.NavigationStack.Count > 1 ? "   (back: voltar)" : ""));

            var barra = paginas.Where(p => !(p is MasterDetailPage) && !(p is NavigationPage)).SelectMany(p => p.ToolbarItems).ToList();
            if (barra.Count > 0)
            {
                saida.Add("barra: " + string.Join("  ", barra.Select(i => Tocavel(i.Text, () => ((IMenuItemController)i).Activate()))));
            }

            foreach (var pagina in paginas)
            {
                if (pagina is MasterDetailPage md && md.IsPresented)
                {
                    saida.Add("-- menu lateral (menu: fechar)");
                    DesenharView(((ContentPage)md.Master).Content, saida, Tocavel);
                    saida.Add("--");
                }
                if (pagina is TabbedPage abas)
                {
                    saida.Add("abas: " + string.Join("  ", abas.Children.Select(a =>
                        Tocavel((a == abas.CurrentPage ? "*" : "") + a.Title, () => abas.CurrentPage = a))));
                }
            }

            if (ultima is ContentPage conteudo)
            {
                DesenharView(conteudo.Content, saida, Tocavel);
            }
        }

        if (imprimir)
        {
            Console.WriteLine(string.Join(Environment.NewLine, saida));
        }
    }

    static void DesenharView(View view, List<string> saida, Func<string, Action, string> tocavel)
    {
        if (view == null || !view.IsVisible)
        {
            return;
        }

        var toque = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        // Only the first TapGestureRecognizer fires, and NumberOfTapsRequired is ignored. On a
        // device, every tap recognizer on the view can respond.
        string Talvez(string texto) => toque != null ? tocavel(texto, () => toque.SendTapped(view)) : texto;

        switch (view)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text)) saida.Add(Talvez(label.Text.Trim()));
                return;
            case Button botao:
                saida.Add(botao.IsEnabled ? tocavel("(" + botao.Text.Trim() + ")", botao.SendClicked) : "(" + botao.Text.Trim() + ", desativado)");
                return;
            case Entry campo:
                campos.Add(campo);
                saida.Add("{" + campos.Count + "} campo \"" + campo.Placeholder + "\": " + (campo.IsPassword && campo.Text != null ? new string('*', campo.Text.Length) : campo.Text));
                return;
            case SearchBar busca:
                campos.Add(busca);
                saida.Add("{" + campos.Count + "} busca \"" + busca.Placeholder + "\": " + busca.Text);
                return;
            case Image imagem:
                saida.Add(Talvez("imagem: " + Fonte(imagem.Source)));
                return;
            case ActivityIndicator indicador:
                if (indicador.IsRunning) saida.Add("(carregando...)");
                return;
            case WebView web:
                saida.Add("web: " + (web.Source as UrlWebViewSource)?.Url + " | " + Telefone.PaginasCarregadas.GetValueOrDefault(web, "(carregando)"));
                return;
            case ListView lista:
                DesenharLista(lista, saida, tocavel);
                return;
        }

        if (toque != null)
        {
            saida.Add(Talvez("(toque aqui)"));
        }
        foreach (var filho in ((IElementController)view).LogicalChildren.OfType<View>())
        {
            DesenharView(filho, saida, tocavel);
        }
    }

    /// <summary>
    /// Draws LinhasPorTela rows through the list's own ItemTemplate; each row shown gets
    /// SendCellAppearing, as on a phone.
    /// </summary>
    static void DesenharLista(ListView lista, List<string> saida, Func<string, Action, string> tocavel)
    {
        DesenharView(lista.Header as View, saida, tocavel);
        var itens = (lista.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        var inicio = Math.Min(rolagem.GetValueOrDefault(lista), Math.Max(0, itens.Count - 1));
        rolagem[lista] = inicio;
        foreach (var item in itens.Skip(inicio).Take(LinhasPorTela))
        {
            // A new cell is made for each row on every draw, so SendCellAppearing repeats for rows
            // already shown whenever the screen is redrawn. A phone raises ItemAppearing as rows
            // come into view.
            var celula = (Cell)lista.ItemTemplate.CreateContent();
            celula.BindingContext = item;
            celula.Parent = lista;
            var textos = new List<string>();
            DesenharView((celula as ViewCell)?.View, textos, (texto, acao) => texto);
            saida.Add(tocavel(string.Join(" | ", textos.Where(t => !t.StartsWith("imagem: "))), () => lista.SelectedItem = item));
            lista.SendCellAppearing(celula);
        }
        saida.Add("(linhas " + (itens.Count == 0 ? 0 : inicio + 1) + "-" + Math.Min(inicio + LinhasPorTela, itens.Count) + " de " + itens.Count
            + (lista.IsRefreshing ? ", atualizando" : "") + ")");
    }

    static string Fonte(ImageSource fonte)
    {
        return fonte is FileImageSource arquivo ? arquivo.File : fonte is UriImageSource uri ? uri.Uri.ToString() : "";
    }
}

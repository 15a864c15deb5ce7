/*
 * Builds a side menu page whose list rows show an icon and a bold title, bound by property name to
 * each MasterPageItem. The constructor first sets up the row template, then loads the items on a
 * background task and hands them back to the main thread. Home is always the first item. Next
 * comes one item per entry fetched from a remote address, and a Sair item is added last when
 * AppConstants.EXIGE_LOGIN is true. ResultadoMenu describes one fetched entry.
 */
using BririDor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BririDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Public field so other code can reach the list; it refers to the same ListView as the
        /// XAML-named lvMenuItens.
        /// </summary>
        public ListView LvMenuItens;

        public MenuPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Voltar");

            LvMenuItens = lvMenuItens;

            // The bindings use string property names, so renaming IconSource, DisplayIcon, Titulo
            // or CorTexto on the item type breaks them at run time, not at compile time.
            LvMenuItens.ItemTemplate = new DataTemplate(() =>
            {
                var stckItem = new StackLayout()
                {
                    Padding = new Thickness(10, 15),
                    Spacing = 15,
                    Orientation = StackOrientation.Horizontal
                };

                var imgIconItem = new Image()
                {
                    HeightRequest = 25,
                    WidthRequest = 25
                };

                imgIconItem.SetBinding(Image.SourceProperty, "IconSource");
                // Every item built in CarregarItensMenu sets DisplayIcon to false, so the icon
                // image stays hidden for all of them.
                imgIconItem.SetBinding(Image.IsVisibleProperty, "DisplayIcon");

                stckItem.Children.Add(imgIconItem);

                var lblTituloItem = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };

                lblTituloItem.SetBinding(Label.TextProperty, "Titulo");
                lblTituloItem.SetBinding(Label.TextColorProperty, "CorTexto");

                stckItem.Children.Add(lblTituloItem);

                return new ViewCell()
                {
                    View = stckItem
                };
            });

            // Loading runs on a background thread so the constructor returns before the request
            // finishes; the list stays empty until then.
            Task.Run(async () =>
            {
                var itens = await CarregarItensMenu();
                // ItemsSource is a UI property, so it is assigned on the main thread rather than
                // on the Task.Run thread that awaited the load.
                Device.BeginInvokeOnMainThread(()=>{
                    LvMenuItens.ItemsSource = itens;
                });
            });

        }

        async Task<List<MasterPageItem>> CarregarItensMenu()
        {
            var itens = new List<MasterPageItem>();

            itens.Add(new MasterPageItem()
            {
                Titulo = "Home",
                TargetType = TipoMenuItem.Home,
                DisplayIcon = false,
                CorTexto = Color.FromHex("414141")
            });

            // A failed request, a body of "null" or one that is not valid JSON leaves the site's
            // entries out, so the menu still holds Home.
            var lstResultado = await NetUtils.GetModel<List<ResultadoMenu>>(@"http://www.menu-source.example/?altTemplate=MenuLateral") ?? new List<ResultadoMenu>();

            foreach (var resultadoItem in lstResultado)
            {
                // For example, an entry with external true becomes Externo, and false gives
                // ListagemInterna; either way its url is kept in ValorComportamento.
                var tipoItem   = (resultadoItem.external) ? TipoMenuItem.Externo : TipoMenuItem.ListagemInterna;

                itens.Add(new MasterPageItem()
                {
                    Id = resultadoItem.id,
                    Titulo = resultadoItem.title,
                    TargetType = tipoItem,
                    ValorComportamento = resultadoItem.url,
                    DisplayIcon = false,
                    CorTexto = Color.FromHex("414141")
                });
            }

            // Because this check runs after the loop, Sair always follows the fetched entries and
            // sits at the bottom.
            if (AppConstants.EXIGE_LOGIN)
            {
                itens.Add(new MasterPageItem()
                {
                    Titulo = "Sair",
                    TargetType = TipoMenuItem.Sair,
                    DisplayIcon = false,
                    CorTexto = Color.FromHex("414141")
                });
            }

            return itens;

        }
    }
    /// <summary>
    /// Shape of one fetched menu entry; only these four fields are read, and any key absent from an
    /// entry leaves the default, such as 0, null or false.
    /// </summary>
    class ResultadoMenu
    {
        public int id { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public bool external { get; set; }
    }
}

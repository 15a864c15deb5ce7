/*
 * Builds one listing row in code: a fixed-size image on the left and, beside it, a column of tag,
 * bold title and a read marker. The row's binding context is the item it shows, and each view
 * takes its value from that item by property name.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace BririDor.Views.CustomCells
{
    /// <summary>
    /// One row of a listing. Cells are built in code and bind by property name, so renaming
    /// URLImagemMaior, Titulo, Tag or Visualizado on Item breaks the bindings without a build error.
    /// </summary>
    public class ItemViewCell : ViewCell
    {
        public ItemViewCell()
        {
            // DownsampleWidth matches WidthRequest, so the image is scaled to the 100 units it is
            // drawn at. AspectFill then crops it to fill the 100 x 70 box without stretching.
            var imgItem = new CachedImage()
            {
                HeightRequest = 70,
                WidthRequest = 100,
                DownsampleWidth = 100,
                Aspect = Aspect.AspectFill
            };

            imgItem.SetBinding(Image.SourceProperty, "URLImagemMaior");

            var lblTag = new Label()
            {
                FontSize = 12,
                TextColor = AppConstants.COR_APP
            };

            lblTag.SetBinding(Label.TextProperty, "Tag");

            var lblTitulo = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = Color.FromHex("414141")
            };

            lblTitulo.SetBinding(Label.TextProperty, "Titulo");

            // Marca de item já lido
            var lblVisualizado = new Label()
            {
                Text = "Lido",
                FontSize = 12,
                TextColor = Color.Gray
            };

            // The "Lido" text never changes; only its visibility follows Visualizado. An item that
            // has not been read shows just its tag and title.
            lblVisualizado.SetBinding(Label.IsVisibleProperty, "Visualizado");

            // FillAndExpand gives the text column whatever width is left after the 100-unit image
            // and the 10-unit spacing, so long titles wrap inside it.
            var stckTextos = new StackLayout()
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            stckTextos.Children.Add(lblTag);
            stckTextos.Children.Add(lblTitulo);
            stckTextos.Children.Add(lblVisualizado);

            // The 10-unit spacing separates the image from the text column, and the padding keeps
            // both off the row's edges.
            var stckItem = new StackLayout()
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            stckItem.Children.Add(imgItem);
            stckItem.Children.Add(stckTextos);

            View = stckItem;
        }
    }
}

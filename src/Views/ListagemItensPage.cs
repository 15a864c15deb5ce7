using Xamarin.Forms;

namespace BririDor.Views
{
    /// <summary>
    /// A listing tab: a category's items from the site, or the favourites kept in the database.
    /// </summary>
    public class ListagemItensPage : ContentPage
    {
        public ListagemItensPage(string url, string titulo)
        {
            Title = titulo;
            Content = new ListagemItensOnlineView(url, "", "");
        }

        public ListagemItensPage()
        {
            Title = AppConstants.NOME_ABA_FAVORITOS;
            Content = new ListagemItensFavoritosView();
        }
    }
}

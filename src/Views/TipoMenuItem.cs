/*
 * Names four menu item kinds: Home, Externo, ListagemInterna and Sair.
 */
namespace BririDor.Views
{
    public enum TipoMenuItem
    {
        Home,
        Externo,
        ListagemInterna,
        Sair
    }
}

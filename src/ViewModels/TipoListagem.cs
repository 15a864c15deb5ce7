/*
 * Names three listing kinds: Aba1, Aba2 and Aba3.
 */
namespace BririDor.ViewModels
{
    public enum TipoListagem
    {
        Aba1,
        Aba2,
        Aba3
    }
}

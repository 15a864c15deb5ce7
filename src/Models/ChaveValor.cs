/*
 * Stores string key-value rows keyed by Chave, each tagged ChaveUsuario or ControleInterno.
 */
using SQLite;

namespace BririDor.Models
{
    public enum TipoChave
    {
        ChaveUsuario,
        ControleInterno
    }

    public class ChaveValor
    {
        [PrimaryKey]
        public string Chave { get; set; }
        public string Valor { get; set; }
        public TipoChave Tipo { get; set; }
    }
}

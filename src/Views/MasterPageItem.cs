/*
 * Data for one entry in the slide-out menu: its text, icon, target kind and optional behaviour
 * value, with gray text and no icon by default.
 */
using Xamarin.Forms;

namespace BririDor.Views
{
    public class MasterPageItem
    {
        public string Titulo { get; set; }
        public string IconSource { get; set; }
        public TipoMenuItem TargetType { get; set; }
        public bool DisplayIcon { get; set; } = false;
        public int Id { get; set; }
        public string Comportamento { get; set; }
        public string ValorComportamento { get; set; }
        public Color CorTexto { get; set; } = Color.Gray;
    }
}

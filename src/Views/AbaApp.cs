/*
 * Plain data holder for one entry: numeric id, sort order, title, url, an icon name and three icon
 * variants.
 */
namespace BririDor.Views
{
    public class AbaApp
    {
        public int id { get; set; }
        public int order { get; set; }

        public string title { get; set; }
        public string url { get; set; }

        public string iconName { get; set; }
        public string icon1x { get; set; }
        public string icon2x { get; set; }
        public string icon3x { get; set; }
    }
}

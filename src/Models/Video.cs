/*
 * Holds a video's id, view count and URL, keyed by item id, and raises change notifications when
 * the video properties are set.
 */
using BririDor.ViewModels;
using SQLite;

namespace BririDor.Models
{
    public class Video: ObservableModel
    {
        public string id, views, url;

        [PrimaryKey]
		public string IdItem { get; set; }

        public string IdVideo
        {
            get { return id; }
            set
            {
                id = value;
                // The string must match the property name, or bound views will not refresh.
                OnPropertyChanged("IdVideo");
            }
        }
        public string VisualizacoesVideo
        {
            get { return views; }
            set
            {
                views = value;
                OnPropertyChanged("VisualizacoesVideo");
            }
        }

        public string UrlVideo
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged("UrlVideo");
            }
        }
    }
}

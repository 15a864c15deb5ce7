using BririDor.ViewModels;
using SQLite;

namespace BririDor.Models
{
    public class Item: ObservableModel
    {
        /// <summary>
        /// The site's JSON fills these fields; SQLite-net stores the properties below, so every
        /// value a screen reads goes through a property.
        /// </summary>
        public string id, title, tag, image_larger, link, url;
        public bool hasVideo;
        public Video video;

        private bool visualizado, favoritado;

        [PrimaryKey]
        public string Id
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Titulo
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Titulo");
            }
        }

        public string Tag
        {
            get { return tag; }
            set
            {
                tag = value;
                OnPropertyChanged("Tag");
            }
        }

        public string URLImagemMaior
        {
            get { return image_larger; }
            set
            {
                image_larger = value;
                OnPropertyChanged("URLImagemMaior");
            }
        }

        /// <summary>
        /// Address of the article page shown in DetalhesPage.
        /// </summary>
        public string LinkTexto
        {
            get { return link; }
            set
            {
                link = value;
                OnPropertyChanged("LinkTexto");
            }
        }

        /// <summary>
        /// Address of the item on the site, the one that is shared.
        /// </summary>
        public string UrlSite
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged("UrlSite");
            }
        }

        public bool PossuiVideo
        {
            get { return hasVideo; }
            set
            {
                hasVideo = value;
                OnPropertyChanged("PossuiVideo");
            }
        }

        /// <summary>
        /// Not stored with the item: a favourited item's video is saved in the Video table.
        /// </summary>
        [Ignore]
        public Video Video
        {
            get { return video; }
            set
            {
                video = value;
                OnPropertyChanged("Video");
            }
        }

        public bool Visualizado
        {
            get { return visualizado; }
            set
            {
                visualizado = value;
                OnPropertyChanged("Visualizado");
            }
        }

        public bool Favoritado
        {
            get { return favoritado; }
            set
            {
                favoritado = value;
                OnPropertyChanged("Favoritado");
            }
        }

        /// <summary>
        /// Position of the item in its listing, counted from 1.
        /// </summary>
        public int IdLocal { get; set; }
    }
}

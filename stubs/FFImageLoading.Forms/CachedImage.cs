// Stand-in for FFImageLoading.Forms, which the NuGet registry here does not serve: an Image with the
// placeholder and downsampling settings that the app sets. The stand-in phone shows its Source.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>
        /// Shown while Source loads; XAML text converts through ImageSource's own converter.
        /// </summary>
        public ImageSource LoadingPlaceholder { get; set; }

        /// <summary>
        /// Width in device units that the loaded image is scaled down to.
        /// </summary>
        public double DownsampleWidth { get; set; }
    }
}

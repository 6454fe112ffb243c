// Replacement for FFImageLoading.Forms' CachedImage, which the registry does not serve: an
// image view with the properties the XAML sets.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource OnLoadingPlaceholder { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public string DrawingOptimization { get; set; }
        public bool IsClippedToBounds { get; set; }
    }
}

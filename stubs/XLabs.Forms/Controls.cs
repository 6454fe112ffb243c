// Replacement for the XLabs.Forms controls the pages use (ImageButton, AutoCompleteView), which
// the registry does not serve.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>A button that shows an image.</summary>
    public class ImageButton : Button
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>A search box; the pages only size it.</summary>
    public class AutoCompleteView : ContentView
    {
    }
}

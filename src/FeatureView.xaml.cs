/*
 * A focusable tile that shows a video thumbnail framed by a top bar and a bottom bar, along with
 * channel and video names, a date, a state image and a view marker. The caller builds its look by
 * calling the Set methods, which size, color and fill the named XAML elements. SetFocused paints
 * both bars silver. SetUnFocused restores both bars to NormalStateColor, which only SetTopBar
 * assigns, so SetTopBar has to run before the first unfocus.
 */
using Xamarin.Forms;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace Dalrero
{
    public partial class FeatureView : ContentView
    {
        /// <summary>
        /// The resting color for both bars, taken from the top bar's color; SetUnFocused applies it
        /// to the bottom bar too, whatever color SetBottomBar gave it.
        /// </summary>
        public Color NormalStateColor;


        public FeatureView()
        {
            InitializeComponent();

            this.Focused += (sender, e) =>
            {
            };
            // Lets the tile take part in tab focus navigation.
            this.IsTabStop = true;
        }





        /// <summary>
        /// Sizes the outer container and stretches the thumbnail to that same width and height.
        /// </summary>
        public void SetContainer(Color cBackgroundColor, double dWidth, double dHeight)
        {
            FeatAbsolute.BackgroundColor = cBackgroundColor;
            FeatAbsolute.WidthRequest = dWidth;
            FeatAbsolute.HeightRequest = dHeight;

            ThumbnailImage.WidthRequest = dWidth;
            ThumbnailImage.HeightRequest = dHeight;


        }
        /// <summary>
        /// Moves focus to the thumbnail and highlights both bars; SetUnFocused undoes both steps.
        /// </summary>
        public void SetFocused()
        {
            ThumbnailImage.Focus();
            TopBarLayout.BackgroundColor = Color.Silver;
            BottomBarLayout.BackgroundColor = Color.Silver;
        }
        public void SetUnFocused()
        {
            ThumbnailImage.Unfocus();
            TopBarLayout.BackgroundColor = NormalStateColor;
            BottomBarLayout.BackgroundColor = NormalStateColor;
        }
        /// <summary>
        /// Relies on the implicit string-to-ImageSource conversion, which treats an absolute URI as
        /// a web image and anything else as a file; SetStateImage instead always loads from a file.
        /// </summary>
        public void SetThumbNailImage(string sImageName)
        {
            ThumbnailImage.Source = sImageName;
        }
        /// <summary>
        /// Besides sizing and coloring the bar, records the color as NormalStateColor, the value
        /// SetUnFocused later restores.
        /// </summary>
        public void SetTopBar(double dWidth, double dHeight, Color cBackgroundColor, Color LineColor)
        {
            TopBarLayout.HeightRequest = dHeight;
            TopBarLayout.WidthRequest = dWidth;
            TopBarLayout.BackgroundColor = cBackgroundColor;
            NormalStateColor = cBackgroundColor;

            HeaderLine.WidthRequest = dWidth;
            HeaderLine.BackgroundColor = LineColor;

        }
        public void SetChannelName(string sText, double dHeight, double dFontSize, Color TextColor)
        {
            ChannelNameLabel.Text = sText;
            ChannelNameLabel.HeightRequest = dHeight;
            ChannelNameLabel.FontSize = dFontSize;
            ChannelNameLabel.TextColor = TextColor;

        }
        public void SetBottomBar(double dWidth, double dHeight, Color cBackgroundColor, Color LineColor)
        {
            BottomBarLayout.HeightRequest = dHeight;
            BottomBarLayout.WidthRequest = dWidth;
            BottomBarLayout.BackgroundColor = cBackgroundColor;

            FooterLine.WidthRequest = dWidth;
            FooterLine.BackgroundColor = LineColor;
        }
        public void SetVideoNameLabel(string sText, double dHeight, double dFontSize, Color TextColor)
        {
            VideoNameLabel.Text = sText;
            VideoNameLabel.HeightRequest = dHeight;
            VideoNameLabel.FontSize = dFontSize;
            VideoNameLabel.TextColor = TextColor;

        }
        public void SetDateLabel(string sText, double dHeight, double dFontSize, Color TextColor)
        {
            DateLabel.Text = sText;
            DateLabel.HeightRequest = dHeight;
            DateLabel.FontSize = dFontSize;
            DateLabel.TextColor = TextColor;

        }

        public void SetStateImage(string sStateImage)
        {
            StateImage.Source = ImageSource.FromFile(sStateImage);

        }
        public void SetCanView(bool isCanView)
        {
            CanView.IsVisible = isCanView;
        }
        /// <summary>
        /// Adds rather than replaces, so each call stacks another recognizer on the thumbnail and a
        /// tap fires every recognizer added.
        /// </summary>
        public void SetImageTap(TapGestureRecognizer trTap)
        {
            ThumbnailImage.GestureRecognizers.Add(trTap);
        }
    }
}

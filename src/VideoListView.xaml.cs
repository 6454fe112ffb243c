/*
 * Fills one list row for a video, sizing its parts from the screen size and copying the title,
 * channel, time, description, thumbnail and state icons from a Video. SetView reads the image
 * folder through appController, so it needs the AppController constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
    public partial class VideoListView : ContentView
    {
        public Video vThis;
        public AppController appController;
        public View Highlighter;

        public VideoListView()
        {
            InitializeComponent();
        }
        public VideoListView(AppController appC)
		{
			InitializeComponent();
			appController = appC;

			lblName.Text = "";
			lblChannel.Text = "";
			lblDateTime.Text = "";
			lblDesc.Text = "";
            // The name element is kept as the highlight target.
            Highlighter = NameAcross;
        }
        public void SetView(double ScreenWidth, double ScreenHeight, Video vVid)
		{
			//assert the dimension
			BackLayout.HeightRequest = (ScreenHeight/6)*1;//1/6th of screen height
			BackLayout.WidthRequest = ScreenWidth;
			Thumbnail.HeightRequest = ScreenHeight/6*1;
			Thumbnail.WidthRequest = ScreenWidth/4;
            DetailsDown.HeightRequest = ScreenHeight / 6 * 1;
            DetailsDown.WidthRequest = ScreenWidth / 4 * 3;

			// Fonts and icons scale with screen height; at height 800 the title is 28 and the
			// other labels 20.
			lblName.FontSize = ScreenHeight * 0.035;
			lblChannel.FontSize = ScreenHeight * 0.025;
			lblDateTime.FontSize = ScreenHeight * 0.025;
			lblDesc.FontSize = ScreenHeight * 0.025;
            StateImage.HeightRequest = ScreenHeight * 0.035;
            CanView.HeightRequest = ScreenHeight * 0.035;

			lblName.Text = vVid.sVideoTitle;
			lblChannel.Text = vVid.sChannelName;
			lblDateTime.Text = vVid.tLiveTime.ToString("dd MMMMM yyyy - HH:mm"); 
			lblDesc.Text = vVid.sDescription;

			//take out touch response for app
			lblName.InputTransparent = true;
			lblChannel.InputTransparent = true;
			lblDateTime.InputTransparent = true;
			lblDesc.InputTransparent = true;
            BackLayout.InputTransparent = true;
            Thumbnail.InputTransparent = true;
            DetailsDown.InputTransparent = true;
            
            // The path is plain concatenation, so sImagePath must carry its own trailing
            // separator.
            Thumbnail.Source = appController.sSync.sImagePath + vVid.sThumbnail;


            string sState = "";

            // Live takes precedence over on-demand; a video that is neither gets the scheduled
            // icon.
            if(vVid.isLive){
                sState = "live.png";
            } else if (vVid.isOnDemand) {
                sState = "recorded.png";
            } else {
                sState = "scheduled.png";
            }
            StateImage.Source = ImageSource.FromFile(sState);
            CanView.IsVisible = vVid.isCanView;

            
        }
    }
}

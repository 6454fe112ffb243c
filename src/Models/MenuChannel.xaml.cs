/*
 * A tile showing one channel's name and video count, with a background image swapped to show
 * focus. `SetButton` fills the tile and attaches the caller's tap recognizer to the label, count
 * and background, so a tap on any of them fires it.
 */
using Plugin.Settings;
using Dalrero.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero.Models
{
    public partial class MenuChannel : ContentView
    {
        public int iChannelID;
        public int iNumVideos;
        public string sChanName;
        public AppController appController;
        public Channel cChannel;


        public MenuChannel(AppController appCnt)
        {
            InitializeComponent();
            appController = appCnt;
        }

        /// <summary>
        /// This constructor leaves `appController` null.
        /// </summary>
        public MenuChannel()
        {
            InitializeComponent();
        }

        public void SetFocused()
        {
            BGImage.Source = "menuboxfocus.png";

        }

        public void SetUnFocused()
        {

            BGImage.Source = "menubox.png";
        }

        public void SetButton(string sName, int iID, int viNumVideos, TapGestureRecognizer tgTap )
        {
            sChanName = sName;
            iChannelID = iID;
            iNumVideos = viNumVideos;
            ChannelName.Text = sChanName;
            // Picks the count text, for example 0 gives "No videos", 1 gives "1 video" and 5 gives
            // "5 videos". A negative count falls to the last branch.
            if (iNumVideos == 0)
            {
                VideosNumber.Text = "No videos";

            }
            else if (iNumVideos == 1)
            {
                VideosNumber.Text = "1 video";
            }
            else
            {
                VideosNumber.Text = iNumVideos + " videos";
            }

            // Each call adds the recognizer again, so calling `SetButton` twice on one tile leaves
            // the same handler attached twice.
            ChannelName.GestureRecognizers.Add(tgTap);
            VideosNumber.GestureRecognizers.Add(tgTap);
            BGImage.GestureRecognizers.Add(tgTap);

        }

    }
}

/*
 * Plays one video across the page, starting at a given offset and resuming where it left off after
 * the page is covered. OnAppearing sizes the player and sets its source through PositionPage,
 * whose Playing handler seeks to tStartTime once per appearance. OnDisappearing hides the player
 * and saves its position into tStartTime. GetLinkForVideo picks which of the video's links to
 * play.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
	public partial class FullScreenForm : ContentPage
	{
        public AppController appController;
        public double dScreenWidth;
        public double dScreenHeight;
        public Video thisVideo;
        public TimeSpan tStartTime;
        /// <summary>
        /// False until the first Playing event after each appearance; the constructor and
        /// OnDisappearing reset it.
        /// </summary>
        bool isPlaying;

        public FullScreenForm ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public FullScreenForm(AppController vappCntrl, Video vVid, TimeSpan tTime)
        {
            InitializeComponent();
            appController = vappCntrl;
            NavigationPage.SetHasNavigationBar(this, false);
            tStartTime = tTime;
            isPlaying = false;
            thisVideo = vVid;
        }

        protected override void OnAppearing()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnAppearing();
                PositionPage();
                MainPlayer.IsVisible = true;
            });
            
        }

        /// <summary>
        /// Returning true suppresses the default back handling; the page pops itself on the main
        /// thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Navigation.PopAsync();
            });

            return true;
        }

        protected override void OnDisappearing()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnDisappearing();
                MainPlayer.IsVisible = false;
                // Coming back continues from here: the next Playing seeks to it again.
                tStartTime = MainPlayer.CurrentTime;
                isPlaying = false;
            });
        }

        public void PositionPage()
        {
            var dHeight = this.Height;
            var dWidth = this.Width;

            dScreenWidth = dWidth;
            dScreenHeight = dHeight;

            // The player is as tall as the page and 1.78 times as wide: a page 720 high gives a
            // player 1281.6 wide.
            MainPlayer.HeightRequest = dHeight*1.0;
            MainPlayer.WidthRequest = dHeight * 1.0 * 1.78;

            // PositionPage runs on each appearance and adds another Playing handler each time.
            // isPlaying makes sure the seek is done only once per appearance.
            MainPlayer.Source = GetLinkForVideo();
            MainPlayer.Playing += 
            (sender, e) =>
            {
                if (!isPlaying)
                {
                    // Seek takes whole seconds, so the cast drops the fraction: a saved 95.7 s
                    // seeks to 95.
                    MainPlayer.Seek((int)tStartTime.TotalSeconds);
                }
                isPlaying = true;
            };
        }

        /// <summary>
        /// A viewable video gets its live link if live, else its on-demand link, else nothing. Any
        /// other video gets its teaser link when that link is non-empty. An empty result is
        /// returned unchanged.
        /// </summary>
        public string GetLinkForVideo()
        {
            string sRtn = "";

            if (thisVideo.isCanView)
            {
                if (thisVideo.isLive)
                {
                    sRtn = thisVideo.sLiveLink;
                }
                else if (thisVideo.isOnDemand)
                {
                    sRtn = thisVideo.sDemandLink;
                }
            }
            else
            {
                if (thisVideo.sTeaserLink.Length > 0)
                {
                    sRtn = thisVideo.sTeaserLink;
                }
            }

            if (sRtn.Length > 0)
            {
                if (sRtn.Contains("youtube.com") || sRtn.Contains("youtu.be"))
                {
                    Uri myUri = new Uri(sRtn);
                    var query = Dalrero.Web.HttpUtility.ParseQueryString(myUri.Query);
                    var vidId = string.Empty;

                    // For watch?v=abc links the id comes from the query; for short youtu.be/abc
                    // links the last path segment, abc, is used.
                    if (query.ContainsKey("v"))
                    {
                        vidId = query["v"];
                    }
                    else
                    {
                        vidId = myUri.Segments.Last();
                    }
                    
                    var markup = new MarkupExtensions.YouTubeVideoIdExtension()
                    {
                        VideoId = vidId
                    };
                    // If the extension cannot build a value, the method returns an empty link.
                    try
                    {
                        sRtn = markup.ProvideValueString(null);
                    }
                    catch
                    {
                        sRtn = "";
                    }
                }
            }
            return sRtn;
        }
    }
}

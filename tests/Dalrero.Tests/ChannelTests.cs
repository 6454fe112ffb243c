using System.Linq;
using Android.Views;
using Xamarin.Forms;
using Xunit;

namespace Dalrero.Tests
{
    /// <summary>
    /// Each test opens a channel page from the slide menu and checks paging of video rows, the
    /// page's login and logout button, remote focus opening the player, and paying for a
    /// subscription. Results are read from the screen text and, for credits and subscriptions, from
    /// the service through SyncModel calls run with AppSession.Call.
    /// </summary>
    [Collection("app")]
    public class ChannelTests
    {
        /// <summary>
        /// Only VideoListView children of VideosGrid are counted, one per video row.
        /// </summary>
        static int Rows(VideoListPage page)
        {
            return page.FindByName<Grid>("VideosGrid").Children.OfType<VideoListView>().Count();
        }

        [Fact]
        public void ChannelShowsTwentyVideosAPageWithBackAndNext()
        {
            var s = new AppSession();
            var page = s.OpenChannel("Cooking Corner");

            // The first page shows 20 rows and Next shows 3 with no further Next, so Cooking
            // Corner holds 23 videos.
            Assert.Equal(20, Rows(page));
            Assert.Contains("lblName \"Cooking Corner\"", s.Screen);
            // Count counts screen lines naming NextLabel, and the link appears twice.
            Assert.Equal(2, s.Count("NextLabel"));
            Assert.DoesNotContain("BackLabel", s.Screen);

            s.Tap("NextLabel");
            Assert.Equal(3, Rows(page));
            Assert.Equal(2, s.Count("BackLabel"));
            Assert.DoesNotContain("NextLabel", s.Screen);
            Assert.Equal(4, page.Tabbers.Count);
            s.Keys(Keycode.DpadDown);
            Assert.Contains("Frame NameAcross <focus>", s.Screen);

            // BackButton returns to the first page and its 20 rows.
            s.Tap("BackButton");
            Assert.Equal(20, Rows(page));
        }

        [Fact]
        public void ChannelPageOffersLoginThenLogout()
        {
            string email = AppSession.Register();
            var s = new AppSession();
            s.OpenChannel("Kids Club");
            // "Image LoginButton" matches only the page's image button, not the popup's
            // LoginButton, which stays on screen.
            Assert.Contains("Image LoginButton", s.Screen);
            Assert.DoesNotContain("LogoutButton", s.Screen);

            // The home page's login popup stays open above; the page's own button is the second.
            s.Tap("LoginButton", 2);
            s.LogIn(email);
            Assert.Contains("LogoutButton", s.Screen);
            Assert.DoesNotContain("Image LoginButton", s.Screen);

            s.Tap("LogoutButton");
            Assert.Contains("\"Cheers Ann Lee, have a great day.\"", s.Screen);
            Assert.Contains("Image LoginButton", s.Screen);
        }

        [Fact]
        public void RemoteFocusesAVideoAndSelectOpensThePlayer()
        {
            var s = new AppSession();
            s.OpenChannel("Kids Club");

            // The first Down leaves the menu button for a video frame. One more Down and select
            // open the next video, Bedtime Stories.
            s.Keys(Keycode.DpadDown);
            Assert.Contains("Frame NameAcross <focus>", s.Screen);
            Assert.DoesNotContain("MenuButtonBorder <focus>", s.Screen);

            s.Keys(Keycode.DpadDown, Keycode.DpadCenter);
            Assert.Equal("Bedtime Stories", Assert.IsType<PlayerScreen>(s.Top).thisVideo.sVideoTitle);
        }

        [Fact]
        public void SubscribeWithCreditsUnlocksTheChannelAndUnsubscribeEndsIt()
        {
            // 40 credits less the 30-credit monthly price leaves the 10 checked at 547.
            var s = AppSession.LoggedIn(40);
            int iUser = s.Controller.CurrentUser.iUserID;
            var sync = new SyncModel();

            s.OpenChannel("News 24");
            s.Tap("SubscribeButton");
            Assert.Contains("\"Channel News 24 subscription is 30 Credits per month.\"", s.Screen);
            s.Tap("ConfirmButton");

            Assert.IsType<DalreroPage>(s.Top);
            Assert.Equal(10, AppSession.Call(() => sync.GetCredits(iUser)));
            // On the service, channel 1 and video 2 are News 24 and one of its videos. isCanView
            // follows the subscription.
            Assert.True(AppSession.Call(() => sync.GetVideo(2, iUser)).isCanView);

            s.OpenChannel("News 24");
            // Once subscribed, both SubscribeButton lines show unsubscribe.png, and the same
            // tap-and-confirm unsubscribes.
            Assert.Equal(2, s.Count("SubscribeButton image unsubscribe.png"));
            s.Tap("SubscribeButton");
            s.Tap("ConfirmButton");

            Assert.False(AppSession.Call(() => sync.GetChannel(1, iUser)).isSubscribed);
            Assert.False(AppSession.Call(() => sync.GetVideo(2, iUser)).isCanView);
        }

        [Fact]
        public void SubscribeWithTooFewCreditsOpensAnUnpaidOrder()
        {
            // 5 credits are fewer than the 30 needed. Nothing is charged, and exactly one payment
            // URI is opened.
            var s = AppSession.LoggedIn(5);
            int iUser = s.Controller.CurrentUser.iUserID;

            s.OpenChannel("News 24");
            s.Tap("SubscribeButton");
            s.Tap("ConfirmButton");

            Assert.StartsWith("http://pay.example/pay/ORD-", s.Host.OpenedUris.Single().ToString());
            Assert.Contains("is open in your browser", s.Screen);
            var sync = new SyncModel();
            Assert.Equal(5, AppSession.Call(() => sync.GetCredits(iUser)));
            Assert.False(AppSession.Call(() => sync.GetChannel(1, iUser)).isSubscribed);
        }
    }
}

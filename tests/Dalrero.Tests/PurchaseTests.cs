/*
 * Tests buying videos with credits against the shared service. A user with 20 credits buys the
 * 15-credit concert and is left with 5. A buy made directly through SyncModel first lowers the
 * balance, so the app's later buy is refused with the service's message. A user with 5 credits
 * facing an 8-credit video is offered credit packs, and the order's pay link stays unpaid.
 */
using System.Linq;
using System.Net.Http;
using Octane.Xam.VideoPlayer;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class PurchaseTests
    {
        [Fact]
        public void BuyingAVideoSpendsCreditsAndPlaysIt()
        {
            var s = AppSession.LoggedIn(20);
            s.OpenFromSearch("concert");

            s.Tap("BuyNow");
            Assert.Contains("\"You will use 15 Credits to get the video.\"", s.Screen);
            s.Tap("ConfirmButton");

            Assert.DoesNotContain("PopupBuyVideo", s.Screen);
            Assert.Equal("http://media.example/vod/v05_sd.mp4", s.Find<VideoPlayer>("MainPlayer").Source);
            Assert.Equal(5, s.Controller.iCurrentCredits);
        }

        [Fact]
        public void TheServiceRefusesABuyWhenTheCreditsRanOut()
        {
            var s = AppSession.LoggedIn(20);
            s.OpenFromSearch("concert");
            var sync = new SyncModel();
            // Buying video 7 on the service first drops the balance from 20 to 12. The app still
            // shows the older balance and lets the confirm go through, so the refusal must come
            // from the service.
            AppSession.Call(() => sync.BuyVideo(s.Controller.CurrentUser.iUserID, 7));

            s.Tap("BuyNow");
            s.Tap("ConfirmButton");

            Assert.Contains("\"You need 15 Credits for this video and have 12.\"", s.Screen);
            Assert.Contains("PopupBuyVideo", s.Screen);
        }

        [Fact]
        public void TooFewCreditsOfferCreditsWhoseOrderStaysUnpaid()
        {
            var s = AppSession.LoggedIn(5);
            s.OpenFromSearch("penguins");

            s.Tap("BuyNow");
            Assert.Contains("\"You need 8 Credits to view this video.\"", s.Screen);
            s.Tap("Buy25");

            string payLink = s.Host.OpenedUris.Single().ToString();
            Assert.StartsWith("http://pay.example/pay/ORD-", payLink);
            using (var http = new HttpClient())
                Assert.Contains("Status: unpaid.", AppSession.Call(() => http.GetStringAsync(payLink)));

            s.Tap("CloseButton");
            Assert.Equal(5, s.Controller.iCurrentCredits);
            Assert.False(s.Find<VideoPlayer>("MainPlayer").IsVisible);
        }
    }
}

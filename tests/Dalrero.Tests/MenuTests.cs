/*
 * Tests the sliding channel menu, which opens when Center is pressed on the home page's starting
 * focus. The menu lists ten channels a page with Next and Back stops. These tests check paging,
 * opening a channel, key handling while a page reloads or when the service is unreachable, and the
 * limits of focus inside the menu. The unreachable case points the process-wide proxy at a closed
 * port and restores the shared proxy in a finally block.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Views;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class MenuTests
    {
        readonly ServerFixture server;

        public MenuTests(ServerFixture server)
        {
            this.server = server;
        }

        static MenuView OpenMenu(AppSession s)
        {
            // Center on the starting focus opens the slide menu. The cast throws if the top page
            // is not the home page.
            s.Keys(Keycode.DpadCenter);
            return (MenuView)((DalreroPage)s.Top).SlideMenu;
        }

        [Fact]
        public void MenuShowsTenChannelsAPageAndPagesOn()
        {
            var s = AppSession.LoggedIn();
            var menu = OpenMenu(s);

            Assert.True(menu.IsShown);
            Assert.Equal(10, s.Count("ChannelName"));
            Assert.Contains("\"23 videos\"", s.Screen);
            Assert.Contains("\"1 video\"", s.Screen);
            Assert.DoesNotContain("BackLabel", s.Screen);
            Assert.Contains("NextButton image nextbackfocus.png", s.Screen);

            // Center on the focused Next button moves to page 2. Ten channels on page 1 plus two
            // here makes twelve, so page 2 is also the last page: Next disappears and Back
            // appears.
            s.Keys(Keycode.DpadCenter);
            Assert.Equal(2, s.Controller.iChannelPage);
            Assert.Equal(2, s.Controller.iChannelMaxPage);
            Assert.Equal(2, s.Count("ChannelName"));
            Assert.Contains("BackLabel", s.Screen);
            Assert.DoesNotContain("NextLabel", s.Screen);

            // Down from the Back button moves focus onto a channel box, which shows as the focused
            // box image while Back loses its focus image.
            s.Keys(Keycode.DpadDown);
            Assert.Contains("BackButton image nextback.png", s.Screen);
            Assert.Contains("BGImage image menuboxfocus.png", s.Screen);

            s.Keys(Keycode.DpadCenter);
            var channel = Assert.IsType<VideoListPage>(s.Top);
            Assert.Equal(11, channel.iChannelID);
            Assert.False(menu.IsShown);
        }

        [Fact]
        public void KeysWhileChannelsLoadOrWhenTheServiceGivesNone()
        {
            var s = AppSession.LoggedIn();
            var menu = OpenMenu(s);

            // Calling GetChannelList directly reloads page 2. The Down and Up keys sent around
            // that reload must leave the two channel names in place.
            menu.GetChannelList(2);
            s.Keys(Keycode.DpadDown, Keycode.DpadUp);
            Assert.Equal(2, s.Count("ChannelName"));

            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            ServerFixture.UseProxy(new WebProxy("http://" + closed.LocalEndpoint));
            closed.Stop();
            try
            {
                // With the proxy dead, Center triggers a load that fails, leaving no channel names
                // and no tab stops. Down and Left must still be handled, and Left closes the menu.
                s.Keys(Keycode.DpadCenter);
                Assert.Equal(0, s.Count("ChannelName"));
                Assert.Empty(menu.Tabbers);

                s.Keys(Keycode.DpadDown, Keycode.DpadLeft);
                Assert.False(menu.IsShown);
            }
            finally
            {
                ServerFixture.UseProxy(server.Proxy);
            }
        }

        [Fact]
        public void UpStopsAtTheFirstStopAndLeftClosesTheMenu()
        {
            var s = AppSession.LoggedIn();
            var menu = OpenMenu(s);

            // Up from the first stop keeps focus on Tabbers[0] rather than wrapping or leaving the
            // menu.
            s.Keys(Keycode.DpadUp);
            Assert.True(menu.Tabbers[0].isFocussed);

            s.Keys(Keycode.DpadLeft);
            Assert.False(menu.IsShown);
            Assert.DoesNotContain(menu.Tabbers, t => t.isFocussed);

            // Once the menu closes, no menu stop stays focused, and Down moves home-page focus to
            // tab index 3.
            s.Keys(Keycode.DpadDown);
            Assert.Equal(3, ((DalreroPage)s.Top).Tabbers.Single(t => t.isFocussed).TabIndex);
        }
    }
}

/*
 * Checks the connection indicator at startup against the shared local service. A normal start must
 * show the connected image fully faded and a clock difference within a tenth either way. A proxy
 * aimed at a closed port must show the offline prompt and no videos, and a pull to refresh after
 * restoring the working proxy must clear the prompt and load all nine.
 */
using System.Net;
using System.Net.Sockets;
using Xamarin.Forms;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class ConnectionTests
    {
        readonly ServerFixture server;

        public ConnectionTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ConnectedShowsTheIconThenFadesIt()
        {
            var s = new AppSession();

            var icon = s.Find<Image>("ConnectionImage");
            Assert.Equal("connyes.png", ((FileImageSource)icon.Source).File);
            Assert.Equal(0, icon.Opacity);
            Assert.DoesNotContain("Cannot connect", s.Screen);
            Assert.InRange(s.Controller.dTimeDifference, -0.1, 0.1);
        }

        [Fact]
        public void UnreachableServiceSaysSoAndPullToRefreshRetries()
        {
            // Port 0 lets the OS pick a free port. Stopping the listener after reading its
            // endpoint leaves an address that refuses connections, so every request through this
            // proxy fails.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            ServerFixture.UseProxy(new WebProxy("http://" + closed.LocalEndpoint));
            closed.Stop();
            try
            {
                var s = new AppSession();

                Assert.Contains("\"⇣  Cannot connect to the server. Pull to refresh.  ⇣\"", s.Screen);
                Assert.Contains("image connno.png", s.Screen);
                Assert.Equal(0, s.Count("VideoNameLabel"));

                ServerFixture.UseProxy(server.Proxy);
                s.Host.Pull("PullToRefresh");

                Assert.DoesNotContain("Cannot connect", s.Screen);
                Assert.Equal(9, s.Count("VideoNameLabel"));
            }
            finally
            {
                // The proxy setting is process-wide, so it is restored even when an assert throws,
                // which keeps later tests in the collection on the working service.
                ServerFixture.UseProxy(server.Proxy);
            }
        }
    }
}

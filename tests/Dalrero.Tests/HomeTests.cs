/*
 * Drives the home page through the session helper. It checks the featured grid layout, that a
 * search narrows the results and an empty search restores them, and that remote keys move focus
 * across the header and tiles. Focus is read from the page's tab stops, and exactly one must be
 * focused, since Single throws otherwise.
 */
using System.Linq;
using Android.Views;
using Xamarin.Forms;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class HomeTests
    {
        static int Focused(AppSession s)
        {
            return ((DalreroPage)s.Top).Tabbers.Single(t => t.isFocussed).TabIndex;
        }

        [Fact]
        public void FeaturedGridHasThreeTilesARow()
        {
            var s = new AppSession();

            var grid = s.Find<Grid>("FeaturedGrid");
            Assert.Equal(9, grid.Children.Count);
            Assert.Equal(3, grid.ColumnDefinitions.Count);
            Assert.Equal(4, grid.RowDefinitions.Count);
            // Child index 3, the fourth tile, starts the second row, which shows that tiles wrap
            // after three columns.
            Assert.Equal(1, Grid.GetRow(grid.Children[3]));
            Assert.Equal(0, Grid.GetColumn(grid.Children[3]));
            // The expected height works out to 1080 × 0.32 × 5 = 1728, compared to three decimal
            // places.
            Assert.Equal(1080 * 0.32 * 5, grid.HeightRequest, 3);
        }

        [Fact]
        public void SearchOpensResultsInThePlayerAndAnEmptySearchBringsBackTheFeatured()
        {
            var s = AppSession.LoggedIn();

            s.Type("SearchBarEntry", "SOUP");
            s.Tap("SearchGlass");
            Assert.Equal(1, s.Count("VideoNameLabel"));
            Assert.Contains("\"Tomato Soup\"", s.Screen);

            s.Tap("ThumbnailImage");
            Assert.Equal("Tomato Soup", ((PlayerScreen)s.Top).thisVideo.sVideoTitle);

            // The menu button returns from the player to the home page, where the search bar can
            // be used again.
            s.Tap("MenuButton");
            s.Type("SearchBarEntry", "");
            s.Tap("SearchGlass");
            Assert.Equal(9, s.Count("VideoNameLabel"));
        }

        [Fact]
        public void RemoteMovesThroughHeaderAndTilesWithinBoundsAndSelectOpensTheChannel()
        {
            var s = AppSession.LoggedIn();
            // Focus starts on tab index 1, and Up from there leaves it unchanged, so the top edge
            // holds focus in place.
            Assert.Equal(1, Focused(s));

            s.Keys(Keycode.DpadUp);
            Assert.Equal(1, Focused(s));

            s.Keys(Keycode.DpadDown, Keycode.DpadCenter);
            Assert.Contains("SearchBarEntry entry \"\" focused", s.Screen);

            s.Keys(Keycode.DpadRight, Keycode.DpadDown, Keycode.DpadDown);
            // Right, then two Downs, lands on the first tile, which carries tab index 100.
            Assert.Equal(100, Focused(s));
            Assert.Contains("v01.png focused", s.Screen);

            for (int i = 0; i < 9; i++)
                s.Keys(Keycode.DpadDown);
            // Nine more Downs stop at 108, the ninth tile, so extra Down presses past the last
            // tile do not move focus off the grid.
            Assert.Equal(108, Focused(s));

            s.Keys(Keycode.DpadLeft, Keycode.DpadCenter);
            var channel = Assert.IsType<VideoListPage>(s.Top);
            Assert.Equal(9, channel.iChannelID);
        }
    }
}

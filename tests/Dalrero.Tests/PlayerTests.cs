/*
 * Exercises the player page, reached by searching and opening the result. The player source must
 * follow the video's data: a live link when present, otherwise the teaser, with a YouTube teaser
 * resolved to a direct file link, and on-demand videos switch between SD and HD links. Other tests
 * carry the playback position into full screen, download a video and then play the local file, and
 * step remote focus through the controls. Waits use Host.RunUntil with a timeout rather than fixed
 * delays.
 */
using System;
using System.IO;
using Android.Views;
using Octane.Xam.VideoPlayer;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class PlayerTests
    {
        static VideoPlayer Player(AppSession s)
        {
            return s.Find<VideoPlayer>("MainPlayer");
        }

        [Fact]
        public void PlayerPlaysTheLiveLinkOrTheTeaserAndResolvesYouTubeTeasers()
        {
            var s = AppSession.LoggedIn();

            s.OpenFromSearch("headlines");
            Assert.Equal("http://media.example/live/v01.m3u8", Player(s).Source);
            Assert.True(Player(s).IsPlaying);
            Assert.DoesNotContain("DownloadStatus", s.Screen);

            s.Tap("MenuButton");
            s.OpenFromSearch("election");
            Assert.Equal("http://media.example/teasers/v02.mp4", Player(s).Source);

            s.Tap("MenuButton");
            s.OpenFromSearch("concert");
            Assert.Equal("http://media.example/yt/Xk3pLm9QdT0.mp4", Player(s).Source);
        }

        [Fact]
        public void HdTogglesTheOnDemandLink()
        {
            var s = AppSession.LoggedIn();
            s.OpenFromSearch("soup");
            Assert.Equal("http://media.example/vod/v14_sd.mp4", Player(s).Source);
            Assert.Contains("HDButton image sdon.png", s.Screen);

            s.Tap("HDButton");
            Assert.Equal("http://media.example/vod/v14_hd.mp4", Player(s).Source);
            Assert.Contains("HDButton image hdon.png", s.Screen);
            Assert.True(s.Controller.isHD);
        }

        [Fact]
        public void FullScreenGoesOnFromTheCurrentTime()
        {
            var s = AppSession.LoggedIn();
            s.OpenFromSearch("soup");
            // The test waits past 1.2 seconds so that the later check for at least one second
            // shows full screen going on from the current time rather than restarting.
            s.Host.RunUntil(() => Player(s).CurrentTime > TimeSpan.FromSeconds(1.2), TimeSpan.FromSeconds(5));

            s.Tap("FullscreenMode");

            Assert.IsType<FullScreenForm>(s.Top);
            Assert.Equal("http://media.example/vod/v14_sd.mp4", Player(s).Source);
            Assert.True(Player(s).IsPlaying);
            Assert.True(Player(s).CurrentTime >= TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void DownloadShowsProgressThenPlaysTheLocalFile()
        {
            var s = AppSession.LoggedIn();
            s.OpenFromSearch("soup");

            // Down reaches the download control and Center starts it. While progress is shown, the
            // HD button must be gone.
            s.Keys(Keycode.DpadDown, Keycode.DpadCenter, Keycode.DpadDown);
            Assert.True(s.Host.RunUntil(() => s.Screen.Contains("% complete.\""), TimeSpan.FromSeconds(10)));
            Assert.DoesNotContain("HDButton", s.Screen);
            Assert.True(s.Host.RunUntil(() => s.Screen.Contains("\"Finished Downloading - Watching Locally.\""), TimeSpan.FromSeconds(20)));
            s.Host.RunUntilIdle();

            string sLocal = Path.Combine(s.Controller.sStorageDir, "v14.mp4");
            // The served file is 3 × 1024 × 1024 = 3,145,728 bytes, so the exact length shows the
            // download finished in full.
            Assert.Equal(3 * 1024 * 1024, new FileInfo(sLocal).Length);
            Assert.Equal(sLocal, Player(s).Source);
            Assert.True(Player(s).IsPlaying);
            Assert.DoesNotContain("DownloadNow", s.Screen);
            // Once the download controls are removed, exactly one rendered line may carry the
            // focus marker.
            Assert.Single(s.Screen.Split('\n'), line => line.Contains("<focus>"));

            s.Tap("FullscreenMode");
            Assert.Equal(sLocal, Player(s).Source);

            s.Host.Run(() => s.Top.Navigation.PopAsync());
            s.Tap("MenuButton");
            // Reopening the same video after going back must still play the local file and report
            // it as downloaded.
            s.OpenFromSearch("soup");
            Assert.Equal(sLocal, Player(s).Source);
            Assert.Contains("\"Locally Downloaded.\"", s.Screen);
        }

        [Fact]
        public void RemoteStepsThroughTheControlsAndSelectPausesThePlayer()
        {
            var s = AppSession.LoggedIn();
            s.OpenFromSearch("soup");

            s.Keys(Keycode.DpadDown);
            Assert.Contains("Frame DownloadBorder <focus>", s.Screen);
            s.Keys(Keycode.DpadDown, Keycode.DpadDown, Keycode.DpadDown, Keycode.DpadDown);
            Assert.Contains("Frame PlayerBorder <focus>", s.Screen);

            // Center on the player border pauses playback, and the media Play key resumes it.
            s.Keys(Keycode.DpadCenter);
            Assert.False(Player(s).IsPlaying);
            s.Keys(Keycode.MediaPlay);
            Assert.True(Player(s).IsPlaying);
        }
    }
}

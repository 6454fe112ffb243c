/*
 * Checks app startup. A logged-out start shows the featured videos and the login popup, and login
 * and HD survive a restart. With a card unmounted, downloads go to the primary volume, and a
 * stored login flag with user ID 0 is ignored. Stored settings carry over between sessions, which
 * the restart and stored-login tests rely on.
 */
using System.IO;
using Dalrero.Helpers;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class StartTests
    {
        [Fact]
        public void StartShowsFeaturedVideosAndTheLoginPopup()
        {
            var s = new AppSession();

            Assert.IsType<DalreroPage>(s.Top);
            Assert.Equal(9, s.Count("VideoNameLabel"));
            Assert.Contains("\"Evening Headlines\"", s.Screen);
            Assert.Contains("PopupLoginView", s.Screen);
            Assert.False(s.Controller.isLoggedIn);
        }

        [Fact]
        public void RestartKeepsTheLoginAndHd()
        {
            string email = AppSession.Register();
            var s = new AppSession();
            s.LogIn(email);
            s.OpenFromSearch("soup");
            s.Tap("HDButton");

            s = s.Restart();

            Assert.True(s.Controller.isLoggedIn);
            Assert.True(s.Controller.isHD);
            Assert.Equal(email, s.Controller.CurrentUser.sEmail);
            Assert.Contains("LogoutButton", s.Screen);
            Assert.DoesNotContain("PopupLoginView", s.Screen);
        }

        [Fact]
        public void StartsWithAnUnmountedCardAndStoresDownloadsOnThePrimaryVolume()
        {
            string storage = Directory.CreateTempSubdirectory("dalrero-").FullName;
            // The test context reports one unmounted volume, and the controller must then fall
            // back to external/Download under the given root.
            Android.App.Application.Context = new Android.Content.Context(storage) { UnmountedVolumes = 1 };

            var controller = new AppController();

            Assert.Equal(Path.Combine(storage, "external", "Download"), controller.sStorageDir);
        }

        [Fact]
        public void AStoredLoginWithoutAUserIdStartsLoggedOut()
        {
            var first = new AppSession();
            // Settings are written after the first session, so the second session, which reuses
            // its storage, reads a login flag with user ID 0. It must start logged out and show no
            // error message.
            Settings.IsUserLoggedIn = true;
            Settings.CurrentUserUID = 0;

            var s = new AppSession(first.Storage);

            Assert.False(s.Controller.isLoggedIn);
            Assert.Contains("PopupLoginView", s.Screen);
            Assert.DoesNotContain("PopupMessage", s.Screen);
        }
    }
}

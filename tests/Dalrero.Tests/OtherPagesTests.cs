using SlideOverKit;
using Xamarin.Forms;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class OtherPagesTests
    {
        [Fact]
        public void ChannelsAndProfilePagesOpenTheirMenuLoginAndPasswordPopups()
        {
            var s = AppSession.LoggedIn();

            foreach (MenuContainerPage page in new MenuContainerPage[] { new ChannelsPage(s.Controller), new ProfilePage(s.Controller) })
            {
                s.Host.Run(() => s.Top.Navigation.PushAsync(page));
                Assert.Same(page, s.Top);
                Assert.Equal(1080 * 0.15, page.FindByName<StackLayout>("MenuBack").HeightRequest, 3);

                s.Tap("MenuButton");
                Assert.True(page.SlideMenu.IsShown);

                s.Tap("LoginButton");
                Assert.Contains("PopupLoginView", s.Screen);
                s.Tap("CancelButton");

                s.Tap("SignupButton");
                Assert.Contains("\"A forgotten password cannot be reset from the app.\"", s.Screen);
                s.Tap("CloseButton");
                Assert.DoesNotContain("Popup", s.Screen);

                s.Host.Run(() => page.Navigation.PopAsync());
            }
        }
    }
}

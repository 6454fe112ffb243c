/*
 * Covers the channels, profile and signup pages and the controls that hold a bound value. Each
 * menu page is pushed, its menu opened, the login popup opened and cancelled, and signup opened.
 * The test then pops to root so the next page starts from the home page. The layout test expects
 * every page to set its menu bar to 15% of the 1080 height after the first layout, which is 162.
 */
using SlideOverKit;
using Xamarin.Forms;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class OtherPagesTests
    {
        [Fact]
        public void ChannelsAndProfilePagesOpenTheirMenuLoginAndSignup()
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
                Assert.IsType<SignupForm>(s.Top);
                // Signup replaces the top page, and no popup of any kind may remain on screen.
                Assert.DoesNotContain("Popup", s.Screen);

                s.Host.Run(() => page.Navigation.PopToRootAsync());
            }
        }

        [Fact]
        public void PagesTakeTheirSizesFromTheirFirstLayout()
        {
            var s = new AppSession();

            foreach (Page page in new Page[] { new ChannelsPage(s.Controller), new ProfilePage(s.Controller), new SignupForm(s.Controller) })
            {
                // Only a layout pass is run, with no navigation, so the menu bar height must come
                // from the layout alone.
                s.Host.Run(() => page.Layout(new Rectangle(0, 0, 1920, 1080)));
                Assert.Equal(1080 * 0.15, page.FindByName<StackLayout>("MenuBack").HeightRequest, 3);
            }
        }

        [Fact]
        public void ValueControlsHoldTheValueABindingGives()
        {
            // Each control binds its ValueProperty to the context itself through the "." path, and
            // the bound string must then appear in sValue.
            var button = new ButtonWithValue { BindingContext = "25" };
            var image = new ImageWithValue { BindingContext = "25" };
            var label = new LabelWithValue { BindingContext = "25" };
            button.SetBinding(ButtonWithValue.ValueProperty, ".");
            image.SetBinding(ImageWithValue.ValueProperty, ".");
            label.SetBinding(LabelWithValue.ValueProperty, ".");

            Assert.Equal("25", button.sValue);
            Assert.Equal("25", image.sValue);
            Assert.Equal("25", label.sValue);
        }
    }
}

using Android.Views;
using Dalrero.Helpers;
using Xunit;

namespace Dalrero.Tests
{
    /// <summary>
    /// Tests in the xUnit collection "app" run one after another, as do ChannelTests. Each
    /// AppSession sets static values: the Android application context, App.ScreenWidth and
    /// App.ScreenHeight. The tests also read Settings as shared state. Tests running in parallel
    /// would overwrite each other's values.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// The cast fails at once with InvalidCastException if the signup tap did not leave a
        /// SignupForm on top, so a broken path shows here rather than in a later Type call.
        /// </summary>
        static SignupForm OpenSignup(AppSession s)
        {
            s.OpenChannel("Kids Club");
            s.Tap("SignupButton");
            return (SignupForm)s.Top;
        }

        [Fact]
        public void LoginWithTheRemoteShowsLogoutAndKeepsTheUser()
        {
            // The user starts with 7 credits, so the later checks compare the credit count with a
            // value that is not zero.
            string email = AppSession.Register(iCredits: 7);
            var s = new AppSession();

            // The first select press, before any other key, lands on the email entry, and the
            // screen text shows it empty and focused.
            s.Keys(Keycode.DpadCenter);
            Assert.Contains("EmailEntry entry \"\" focused", s.Screen);
            s.Type("EmailEntry", email);
            // Down and select move from the email entry to the password entry. The second pair at
            // 255 reaches the login button, and login completes with no tap.
            s.Keys(Keycode.DpadDown, Keycode.DpadCenter);
            s.Type("PasswordEntry", "secret1");
            s.Keys(Keycode.DpadDown, Keycode.DpadCenter);

            Assert.True(s.Controller.isLoggedIn);
            Assert.DoesNotContain("PopupLoginView", s.Screen);
            Assert.Contains("LogoutButton", s.Screen);
            Assert.DoesNotContain("LoginButton", s.Screen);
            Assert.Equal(7, s.Controller.iCurrentCredits);
            // The credits button text is the count, a CR LF, a space and "Credits": 7 gives "7\r\n
            // Credits".
            Assert.Equal("7\r\n Credits", s.Find<Xamarin.Forms.Button>("AvailableCredits").Text);
            // A successful login is expected to write the user's ID and email into Settings.
            Assert.Equal(s.Controller.CurrentUser.iUserID, Settings.CurrentUserUID);
            Assert.Equal(email, Settings.LastUsedEmailAddress);
        }

        [Fact]
        public void LoginSaysWhatIsMissingAndShowsARefusal()
        {
            string email = AppSession.Register();
            var s = new AppSession();

            // The email is filled but the password is not, so tapping login gives a prompt instead
            // of a service call.
            s.Type("EmailEntry", email);
            s.Tap("LoginButton");
            Assert.Contains("\"Please enter your password.\"", s.Screen);

            // LogIn types both entries again and taps, so the refusal comes from the service's
            // answer to a wrong password.
            s.LogIn(email, "wrong");
            Assert.Contains("\"The email or password is not correct.\"", s.Screen);
            Assert.False(s.Controller.isLoggedIn);

            // Back closes the refusal but keeps the login popup, with the email entry cleared
            // rather than holding the typed email.
            s.Keys(Keycode.Back);
            Assert.Contains("PopupLoginView", s.Screen);
            Assert.Contains("EmailEntry entry \"\"", s.Screen);
        }

        [Fact]
        public void LogoutSaysGoodbyeAndAsksForALoginAgain()
        {
            var s = AppSession.LoggedIn();

            // From the starting focus, three downs and select reach the logout button of a
            // logged-in user.
            s.Keys(Keycode.DpadDown, Keycode.DpadDown, Keycode.DpadDown, Keycode.DpadCenter);

            Assert.False(s.Controller.isLoggedIn);
            // The goodbye text uses the name Register gives every user: Ann Lee.
            Assert.Contains("\"Cheers Ann Lee, have a great day.\"", s.Screen);
            Assert.Contains("PopupLoginView", s.Screen);
            Assert.False(Settings.IsUserLoggedIn);
            Assert.Equal(0, Settings.CurrentUserUID);
        }

        [Fact]
        public void SignUpRegistersAUserWhoCanLogIn()
        {
            var s = new AppSession();
            OpenSignup(s);
            // The first 8 hex digits of a new GUID keep the email unique across runs. The mixed
            // case lets 317 log in with the upper-cased email.
            string email = "New" + System.Guid.NewGuid().ToString("N").Substring(0, 8) + "@Example.com";

            s.Type("tName", "Bo");
            s.Type("tSurname", "Ng");
            s.Type("tEmail", email);
            s.Type("tPass", "abcd");
            s.Type("tPassConfirm", "abcd");
            s.Tap("bRegister");
            Assert.Contains("\"Thank you for registering, please log in with your Email and password.\"", s.Screen);

            s.Tap("OkButton");
            Assert.IsType<VideoListPage>(s.Top);
            s.LogIn(email.ToUpper(), "abcd");
            Assert.True(s.Controller.isLoggedIn);
            Assert.Equal("Bo", s.Controller.CurrentUser.sName);
        }

        [Fact]
        public void SignUpRefusesBadInputAndATakenEmail()
        {
            string taken = AppSession.Register();
            var s = new AppSession();
            OpenSignup(s);

            s.Type("tName", "Bo");
            // The email, the short password "abc" and the mismatched confirmation fail together
            // with the missing surname. The message lists one fault per line after "Please
            // check:".
            s.Type("tEmail", "not an email");
            s.Type("tPass", "abc");
            s.Type("tPassConfirm", "abcd");
            s.Tap("bRegister");
            var message = s.Find<Xamarin.Forms.Label>("MessageLabel").Text;
            Assert.Equal("Please check:\n-Surname is required.\n-Valid email is required.\n-Valid password is required.\n-Passwords do not match.", message);
            s.Tap("OkButton");

            // The name and confirmation are kept from the first attempt. With "abcd" typed again,
            // the password now matches the confirmation, leaving only the taken email to refuse.
            s.Type("tSurname", "Ng");
            s.Type("tEmail", taken);
            s.Type("tPass", "abcd");
            s.Tap("bRegister");
            message = s.Find<Xamarin.Forms.Label>("MessageLabel").Text;
            // A service refusal is prefixed "Could not register: \n", and the register button must
            // be enabled again for another try.
            Assert.Equal("Could not register: \nThe email " + taken + " is already registered.\r\nPlease log in or use another email.", message);
            Assert.True(s.Find<Xamarin.Forms.Button>("bRegister").IsEnabled);
        }
    }
}

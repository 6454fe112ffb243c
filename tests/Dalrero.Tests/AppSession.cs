using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using FormsHost;
using Xamarin.Forms;

namespace Dalrero.Tests
{
    /// <summary>
    /// The app as the Android head starts it: screen size, Forms host, new App(), remote keys.
    /// Each session has its own storage unless it restarts on another's.
    /// </summary>
    public sealed class AppSession
    {
        public AppSession(string storage = null)
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("dalrero-").FullName;
            Android.App.Application.Context = new Android.Content.Context(Storage);
            App.ScreenWidth = 1920;
            App.ScreenHeight = 1080;
            Host = Host.Start(App.ScreenWidth, App.ScreenHeight);
            Host.KeyHandler = App.KeyPressed;
            App = new App();
            Host.Launch(App);
        }

        public string Storage { get; }
        public Host Host { get; }
        public App App { get; }
        public AppController Controller => App.appController;
        public Page Top => Host.TopPage;
        public string Screen => Host.Screen();

        /// <summary>Presses the keys in turn; the result of the last one.</summary>
        public bool Keys(params Keycode[] keys)
        {
            bool handled = false;
            foreach (Keycode key in keys)
                handled = Host.PressKey(key);
            return handled;
        }

        public void Tap(string name, int occurrence = 1) => Host.Tap(name, occurrence);
        public void Type(string name, string text) => Host.Type(name, text);
        public T Find<T>(string name, int occurrence = 1) where T : Element => Host.Find<T>(name, occurrence);

        /// <summary>The app goes to sleep and a new one starts on the same storage.</summary>
        public AppSession Restart()
        {
            Host.Sleep();
            return new AppSession(Storage);
        }

        /// <summary>A new app with a new user logged in through the popup.</summary>
        public static AppSession LoggedIn(int iCredits = 0)
        {
            var s = new AppSession();
            s.LogIn(Register(iCredits: iCredits));
            return s;
        }

        /// <summary>A new user on the service, registered with the hash SignupForm uses.</summary>
        public static string Register(string sPassword = "secret1", int iCredits = 0)
        {
            string sEmail = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var sync = new SyncModel();
            SuccessResponse res = Call(() => sync.RegisterUser("Ann", "Lee", sEmail, "555", sEmail, new Encrypter().Encrypt(sPassword, sEmail.ToLower()), 1, 0, "", ""));
            if (iCredits > 0)
                Call(() => sync.AddCred(res.iID, iCredits));
            return sEmail;
        }

        /// <summary>A test's own call to the service, off the app's main thread.</summary>
        public static T Call<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }

        /// <summary>Searches from the home page and opens the first result in the player.</summary>
        public PlayerScreen OpenFromSearch(string sText)
        {
            Type("SearchBarEntry", sText);
            Tap("SearchGlass");
            Tap("ThumbnailImage");
            return (PlayerScreen)Top;
        }

        /// <summary>Opens a channel from the slide menu's first page.</summary>
        public VideoListPage OpenChannel(string sName)
        {
            Tap("MenuButton");
            Tap(sName);
            return (VideoListPage)Top;
        }

        /// <summary>The count of elements on the screen with that name.</summary>
        public int Count(string name)
        {
            return Screen.Split('\n').Count(line => line.Contains(" " + name + " ") || line.EndsWith(" " + name));
        }

        /// <summary>Logs in through the login popup with taps.</summary>
        public void LogIn(string sEmail, string sPassword = "secret1")
        {
            Type("EmailEntry", sEmail);
            Type("PasswordEntry", sPassword);
            Tap("LoginButton");
        }
    }
}

/*
 * Builds the app's root screen and keeps the signed-in user and HD preference in step with
 * `Dalrero.Helpers.Settings`. The constructor wraps a `DalreroPage` in a dark-themed
 * `NavigationPage` and gives that page the same `AppController` the app keeps, so state set here
 * is what the page sees. Login state is read back from `Settings` at construction, start and
 * resume, and written out on sleep. The static `KeyPressed` sends Android key codes to whichever
 * page is on top of the navigation stack and tells the caller whether to block the key.
 */
using Rg.Plugins.Popup.Extensions;
using Dalrero;
using Dalrero.Models;
using Dalrero.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
    public partial class App : Application
    {

        /// <summary>
        /// Static screen size fields; this file never assigns or reads them.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;

        public AppController appController = new AppController();

        public App()
        {
            InitializeComponent();
            appController = new AppController();
            appController.sSync = new SyncModel();

            // The page is handed the controller the app keeps, so login and HD flags set below are
            // visible to it.
            DalreroPage dalreroPage = new DalreroPage(appController);
            NavigationPage navPage = new NavigationPage(dalreroPage); 
            navPage.BackgroundColor = Color.FromRgb(51, 51, 51);
            navPage.BarBackgroundColor = Color.FromRgb(51, 51, 51);
            navPage.BarTextColor = Color.FromRgb(255, 255, 255);
            // Channel paging starts as page 1 of 1.
            appController.iChannelPage = 1;

            appController.iChannelMaxPage = 1;
       
            MainPage = navPage;

            // The user counts as logged in only when the stored flag is set and the stored UID is
            // positive. With the flag set but a UID of 0, `CurrentUser` is still loaded but
            // `isLoggedIn` ends up false.
            if (Dalrero.Helpers.Settings.IsUserLoggedIn)
            {
                int iUserID = Dalrero.Helpers.Settings.CurrentUserUID;
                appController.CurrentUser = Dalrero.Helpers.Settings.CurrentUserDetails;
                if (iUserID > 0)
                {
                    appController.isLoggedIn = true;
                }
                else
                {
                    appController.isLoggedIn = false;
                }
            }
            else
            {
                appController.isLoggedIn = false;
            }


            // The HD flag is restored whether or not anyone is logged in.
            appController.isHD = Dalrero.Helpers.Settings.IsHDOn;


        }

        /// <summary>
        /// Repeats the constructor's restore, so the controller reflects `Settings` again when the
        /// app starts.
        /// </summary>
        protected override void OnStart()
        {
            if (Dalrero.Helpers.Settings.IsUserLoggedIn)
            {
                int iUserID = Dalrero.Helpers.Settings.CurrentUserUID;
                appController.CurrentUser = Dalrero.Helpers.Settings.CurrentUserDetails;
                if (iUserID > 0)
                {
                    appController.isLoggedIn = true;
                }
                else
                {
                    appController.isLoggedIn = false;
                }
            }
            else
            {
                appController.isLoggedIn = false;
            }

            appController.isHD = Dalrero.Helpers.Settings.IsHDOn;

        }

        /// <summary>
        /// Saves the controller's state. A logged-out user clears the UID to 0, replaces the stored
        /// details with an empty `UserDetails` and turns HD off, so the next restore finds nothing
        /// logged in.
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            if (appController.isLoggedIn)
            {
                Dalrero.Helpers.Settings.IsUserLoggedIn = true;

                // This reads `CurrentUser.iUserID`, so `CurrentUser` is expected to be set
                // whenever `isLoggedIn` is true.
                Dalrero.Helpers.Settings.CurrentUserUID = appController.CurrentUser.iUserID;
                Dalrero.Helpers.Settings.CurrentUserDetails = appController.CurrentUser;
                Dalrero.Helpers.Settings.IsHDOn = appController.isHD;

            }
            else
            {
                Dalrero.Helpers.Settings.IsUserLoggedIn = false;
                Dalrero.Helpers.Settings.CurrentUserUID = 0;
                Dalrero.Helpers.Settings.CurrentUserDetails = new UserDetails();
                Dalrero.Helpers.Settings.IsHDOn = false;
            }
        }

        /// <summary>
        /// Restores login state only; unlike start, the HD flag is left as it is in memory.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes

            if (Dalrero.Helpers.Settings.IsUserLoggedIn)
            {
                int iUserID = Dalrero.Helpers.Settings.CurrentUserUID;
                appController.CurrentUser = Dalrero.Helpers.Settings.CurrentUserDetails;
                if (iUserID > 0)
                {
                    appController.isLoggedIn = true;
                }
                else
                {
                    appController.isLoggedIn = false;
                }
            }
            else
            {
                appController.isLoggedIn = false;
            }


        }


        /// <summary>
        /// Forwards the key name, such as "Back", to the top page when it is a `DalreroPage`,
        /// `VideoListPage` or `PlayerScreen`. The exact-type check skips subclasses. Returns true
        /// (block) whenever the stack is non-empty, even if no page handled the key.
        /// </summary>
        public static bool KeyPressed(Android.Views.Keycode keyCode)
        {
            bool bBlock = false;

            if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                // The last entry of `NavigationStack` is the page currently shown.
                int iLast = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                Page oPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[iLast];
            
                if (oPage.GetType() == typeof(DalreroPage))
                {
                    DalreroPage oDalreroPage = (DalreroPage)oPage;
                    oDalreroPage.KeyPressed(keyCode.ToString());
                }
                else if (oPage.GetType() == typeof(VideoListPage))
                {
                    VideoListPage oVC = (VideoListPage)oPage;
                    oVC.KeyPressed(keyCode.ToString());
                }
                else if (oPage.GetType() == typeof(PlayerScreen))
                {
                    PlayerScreen oPS = (PlayerScreen)oPage;
                    oPS.KeyPressed(keyCode.ToString());
                }
                
                bBlock = true;
            }

            // On the root page alone, Back is still forwarded above but then left unblocked.
            // Deeper in the stack it is blocked.
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count == 1)
            {
                if (keyCode.ToString() == "Back")
                {
                    bBlock = false;
                }
            }

            
            


            return bBlock;
        }


    }
}

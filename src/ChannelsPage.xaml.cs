/*
 * Shows the channels screen under a slide-out menu. The controller constructor binds the header's
 * menu, logo, login and signup controls to commands, installs a MenuView as the slide menu and
 * sizes the header from the page size. PositionPage runs again from the constructor,
 * OnSizeAllocated and OnAppearing, and OnAppearing also asks the shared controller's sync object
 * whether a connection exists.
 */
using Android.OS;
using System;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
    public partial class ChannelsPage : MenuContainerPage
    {
        /// <summary>
        /// Handed on to the menu view, login popup and signup form that this page opens;
        /// CheckConnection reads its sSync each time the page appears.
        /// </summary>
        public AppController appController;
        PopupForgotPass _forgotPassPopup;
        public ChannelsPage()
        {
            InitializeComponent();
            _forgotPassPopup = new PopupForgotPass();
        }

        public ChannelsPage(AppController vappCntrl)
        {
            appController = vappCntrl;
            InitializeComponent();
            _forgotPassPopup = new PopupForgotPass();
            NavigationPage.SetHasNavigationBar(this, false);
            // The menu button and logo share one command. Each property getter builds a new
            // Command, so these assignments are the ones the controls keep.
            MenuButton.Command = LaunchMenu;
            LogoName.Command = LaunchMenu;
            LoginButton.Command = LaunchLogin;
            SignupButton.Command = LaunchSignUp;
            SignupButton.IsVisible = false;

            this.SlideMenu = new MenuView(appController);
            // Height and Width are typically -1 before the first layout pass, so sizes requested
            // here are not yet meaningful. OnSizeAllocated calls PositionPage again.
            PositionPage();
        }

        /// <summary>
        /// Runs once the page has a real size and again whenever it is resized, so the header sizes
        /// follow the new dimensions.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            PositionPage();
        }

        private async void OnUserAnimationPupup(object sender, EventArgs e)
        {

        }

        private async void OnOpenSystemOffsetPage(object sender, EventArgs e)
        {

        }

        private async void OnOpenListViewPage(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckConnection();
            PositionPage();
        }

        /// <summary>
        /// Heights are fractions of page height, and the widths of the header text controls are
        /// fractions of page width; the menu button and search glass are squares of 14% of height.
        /// For an 800 by 1280 page: MenuBack is 120, those squares are 112 by 112, LogoName is 320
        /// wide, SearchBarEntry is 243.2 wide, login and signup are 217.6 wide, and PlayerBase is
        /// 400 tall.
        /// </summary>
        public void PositionPage()
        {
            var dHeight = this.Height;
            var dWidth  = this.Width;

            MenuBack.HeightRequest      = (dHeight * 0.15);

            MenuButton.HeightRequest    = (dHeight * 0.14);
            MenuButton.WidthRequest     = (dHeight * 0.14);

            LogoName.HeightRequest      = (dHeight * 0.14);
            LogoName.WidthRequest       = (dWidth * 0.25);

            SearchGlass.WidthRequest    = (dHeight * 0.14);
            SearchGlass.HeightRequest   = (dHeight * 0.14);

            SearchBarEntry.HeightRequest    = (dHeight * 0.14);
            SearchBarEntry.WidthRequest     = (dWidth * 0.19);

            LoginButton.HeightRequest   = (dHeight * 0.14);
            LoginButton.WidthRequest    = (dWidth * 0.17);

            SignupButton.HeightRequest  = (dHeight * 0.14);
            SignupButton.WidthRequest   = (dWidth * 0.17);
            // Reset on every call, so the signup button stays hidden after each layout pass.
            SignupButton.IsVisible      = false;

            // The content, featured base and featured grid heights are fixed and do not follow the
            // page size.
            ContentVertical.HeightRequest = (470);
            PlayerBase.HeightRequest = (dHeight * 0.50);
            FeaturedBase.HeightRequest = (330);
            FeaturedGrid.HeightRequest = (300);
        }

        private async void CheckConnection()
        {
            var conResult = await appController.sSync.IsConnected();
        }

        /// <summary>
        /// Queues ShowMenu on the main thread, where UI changes must happen.
        /// </summary>
        public Command LaunchMenu {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowMenu();
                    });
                });
            }
        }

        public Command LaunchLogin
        {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Opens the login view as a popup over this page, with the shared
                        // controller.
                        Navigation.PushPopupAsync(new PopupLoginView(appController));
                    });
                });
            }
        }

        public Command LaunchSignUp
        {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Pushes the signup form onto the navigation stack, which needs this page
                        // to be inside a NavigationPage.
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                });
            }
        }

        public Command HashPassword
        {
            get
            {
                return new Command(() =>
                {
                    var sKey = "<encryption-key>";
                    var sPassword = "<password>";
                    var sSalt = "<salt>";
                    var vEncrypter = new Encrypter();
                    var sRes = vEncrypter.Encrypt(sPassword, sKey);

                });
            }
        }
    }
}

using System;
using System.Timers;
using Octane.Xam.VideoPlayer;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Extensions;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
    /// <summary>
    /// Profile Page.
    /// </summary>
    /// <seealso cref="SlideOverKit.MenuContainerPage" />
    public partial class ProfilePage : MenuContainerPage
    {
        /// <summary>
        /// The application controller.
        /// </summary>
        public AppController appController;

        /// <summary>
        /// The forgot-password popup.
        /// </summary>
        PopupForgotPass _forgotPassPopup;
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePage"/> class.
        /// </summary>
        public ProfilePage()
        {
            InitializeComponent();

            // This constructor does not wire the button commands or SlideMenu, and it leaves
            // appController null.
            _forgotPassPopup = new PopupForgotPass();


        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePage"/> class.
        /// </summary>
        /// <param name="vappCntrl">The vapp control.</param>
        public ProfilePage(AppController vappCntrl)
        {
            appController = vappCntrl;
            InitializeComponent();
			_forgotPassPopup = new PopupForgotPass();

            NavigationPage.SetHasNavigationBar(this, false);

            MenuButton.Command = LaunchMenu;
            LogoName.Command = LaunchMenu;
            LoginButton.Command = LaunchLogin;
            SignupButton.Command = LaunchSignUp;

            // The menu is built after the commands are set, and the menu receives the same
            // controller instance the page uses.
            SlideMenu = new MenuView(appController);

            PositionPage();
		}


		/// <summary>
		/// Called when [animation popup].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void OnUserAnimationPupup(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [open system offset page].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void OnOpenSystemOffsetPage(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [open list view page].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        void OnOpenListViewPage(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When an object or message is appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckConnection();

            PositionPage();
        }



        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            PositionPage();
        }

		/// <summary>
		/// Positions the page.
		/// </summary>
		public void PositionPage()
        {
            // Height and Width are -1 until the first layout pass, so calls made before layout,
            // such as from the constructor, produce negative size requests. OnSizeAllocated
            // reapplies the sizes once the page has its real dimensions.
            double h = this.Height;
            double w = this.Width;

            // The bar background is 15% of the page height and the controls in it are 14%, so each
            // control fits inside the bar. For example, a 640-unit-high page gives a 96-unit bar
            // and 89.6-unit controls.
            MenuBack.HeightRequest = h * 0.15;
            MenuButton.HeightRequest = h * 0.14;
            MenuButton.WidthRequest = h * 0.14;
            LogoName.HeightRequest = h * 0.14;
            // Widths are fractions of the page width: 0.25 + 0.19 + 0.17 + 0.17 = 0.78 of the
            // width. The menu button and search glass are sized from the height, so their share of
            // the width changes with the aspect ratio.
            LogoName.WidthRequest = w * 0.25;
            SearchGlass.WidthRequest = h * 0.14;
            SearchGlass.HeightRequest = h * 0.14;
            SearchBarEntry.HeightRequest = h * 0.14;
            SearchBarEntry.WidthRequest = w * 0.19;
            LoginButton.HeightRequest = h * 0.14;
            LoginButton.WidthRequest = w * 0.17;
            SignupButton.HeightRequest = h * 0.14;
            SignupButton.WidthRequest = w * 0.17;
            // These heights are fixed values and do not scale with the screen, unlike the bar
            // controls above.
            ContentVertical.HeightRequest = 470;

            PlayerBase.HeightRequest = h * 0.5;
            FeaturedBase.HeightRequest = 330;
            FeaturedGrid.HeightRequest = 300;

        }


		/// <summary>
		/// Checks the connection.
		/// </summary>
		private async void CheckConnection()
		{
            // The method is async void, so OnAppearing does not wait for this check, and any
            // exception raised here is not returned to the caller. The result is not used in this
            // method.
            var conCheck = await appController.sSync.IsConnected();
		}


		/// <summary>
		/// Gets the launch menu.
		/// </summary>
		/// <value>
		/// The launch menu.
		/// </value>
		public Command LaunchMenu
		{
			// Each read of the property builds a new Command. The constructor reads it twice, so
			// the menu button and the logo hold separate instances.
			get => new Command(() =>
			{
				// ShowMenu is marshalled to the UI thread because it changes the visible layout.
				Device.BeginInvokeOnMainThread(() =>
				{
					ShowMenu();
				});
			});
		}

        /// <summary>
        /// Gets the launch login.
        /// </summary>
        /// <value>
        /// The launch login.
        /// </value>
        public Command LaunchLogin
        {
            get => new Command(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PushPopupAsync(new PopupLoginView(appController));
				});
			});
		}

        /// <summary>
        /// Gets the launch sign up.
        /// </summary>
        /// <value>
        /// The launch sign up.
        /// </value>
        public Command LaunchSignUp
        {
            get => new Command(() =>
			{
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new SignupForm(appController));
                });
			});
        }

        /// <summary>
        /// Gets the hash password.
        /// </summary>
        /// <value>
        /// The hash password.
        /// </value>
        public Command HashPassword
        {
            get => new Command(() =>
            {
                var username = "Alex";
                var password = "aaaa";
                var salt = "Dalrero";

                var enc = new Encrypter();

                var hashed = enc.Encrypt(password,username);
            });
        }

    }


}

/*
 * Drives a video detail and playback page: it sizes its controls from the page height and width,
 * loads the latest record of one video, chooses a stream or a local file for the player, and shows
 * the buy, login and download state around it. A remote or keyboard moves focus through a list of
 * Tabber entries that PositionPage rebuilds, and KeyPressed runs the focused entry's command.
 * Loading flows OnAppearing → CheckConnection → CheckLoggedIn → CheckCurrentCredits and
 * CheckThisVideo, and a shared load counter keeps the busy indicator up until every one of these
 * calls ends. A single isClicked flag blocks repeated taps until the page reappears, the login
 * popup closes or the counter returns to zero, while a System.Timers.Timer polls a running
 * download and updates the page on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;

using Dalrero.MarkupExtensions;
using Dalrero.Models;
using Dalrero.Web;
using Dalrero;
using Octane.Xam.VideoPlayer;
using SlideOverKit;

namespace Dalrero
{
    public partial class PlayerScreen : MenuContainerPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the two-argument constructor, before InitializeComponent and before the
        /// login popup is made, since most members of the page read it.
        /// </summary>
        public AppController appController;
        private int _countSeconds;
        /// <summary>
        /// Created only by the two-argument constructor; CheckThisVideo reuses it for each download
        /// poll and detaches the previous handler first, so at most one poll handler is attached at
        /// a time.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// The download poll on _timer; a new poll replaces the one before it.
        /// </summary>
        private ElapsedEventHandler _downloadPoll;
        /// <summary>
        /// True while a download poll runs; CheckThisVideo checks it so a reload does not start a
        /// second poll, and OnDisappearing uses it to decide whether the timer must be stopped.
        /// </summary>
        private bool IsShowingDownloadsPercentage;
        /// <summary>
        /// Filled by ExecuteRefreshCommand and reached by bindings through the page, which is its
        /// own BindingContext.
        /// </summary>
        public ObservableCollection<string> Items { get; set; }

        /// <summary>
        /// Copies of the page size taken by the most recent PositionPage call.
        /// </summary>
        public double dScreenWidth;
        public double dScreenHeight;

        private PopupLoginView _loginPopup;
        /// <summary>
        /// Number of loads still running; StartLoading raises it, StopLoading lowers it, and the
        /// busy indicator shows while it is above zero.
        /// </summary>
        private int iLoadCounter;
        /// <summary>
        /// Shared guard for navigation and toggle taps: set when one is handled, and cleared by
        /// OnAppearing, by StopLoading when the load count reaches zero, or when the login popup
        /// closes.
        /// </summary>
        public bool isClicked;
        /// <summary>
        /// Mirrors the play and pause toggles made by HandlePlayerButton; it starts true and is not
        /// read back from the player itself.
        /// </summary>
        public bool isPlaying;
        /// <summary>
        /// The video shown; CheckThisVideo replaces it with the server's latest copy and may
        /// overwrite its HD and on-demand links with a local file path.
        /// </summary>
        public Video thisVideo;
        /// <summary>
        /// Read by the next CheckThisVideo, which starts a download when it is true and then clears
        /// it.
        /// </summary>
        public bool isMustStartDownload;

        /// <summary>
        /// appController stays null and _timer is not created here; both are set only by the
        /// two-argument constructor.
        /// </summary>
        public PlayerScreen()
        {
            Items = new ObservableCollection<string>();
            InitializeComponent();

            isPlaying = true;
            isMustStartDownload = false;
            _loginPopup = new PopupLoginView(appController);
            iLoadCounter = 0;
            IsShowingDownloadsPercentage = false;
            BindingContext = this;
        }

        /// <summary>
        /// Focus order for the remote, rebuilt by every PositionPage call and pruned by
        /// CheckThisVideo while a download runs.
        /// </summary>
        public List<Tabber> Tabbers;
        private bool isBusy;

        /// <summary>
        /// Hides the base page's IsBusy; the setter raises a change only when the value differs, so
        /// assigning the same value again notifies nothing.
        /// </summary>
        public new bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        ICommand refreshCommand;

        /// <summary>
        /// Created on first read and reused afterwards, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand ??
                    (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Returns at once while a refresh runs. Otherwise it clears Items, starts a connection
        /// check, and one second later adds 100 entries, each the current time plus i minutes in
        /// full date and time form, then clears IsBusy; the timer callback returns false, so it
        /// runs once.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            Items.Clear();

            // CheckConnection is async void and is not awaited, so it runs alongside the
            // one-second wait.
            CheckConnection();
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                for (int i = 0; i < 100; i++)
                    Items.Add(DateTime.Now.AddMinutes(i).ToString("F"));

                IsBusy = false;
                return false;
            });
        }

        /// <summary>
        /// Declared anew, so IsBusy notices go through this event rather than the one of the base
        /// page.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public new void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// appController is set before InitializeComponent and before the login popup, which takes
        /// it as an argument. The gesture handlers attach to named controls, so they must follow
        /// InitializeComponent, and PositionPage runs last, after SlideMenu exists.
        /// </summary>
        public PlayerScreen(AppController vappCntrl, Video vVid)
        {
            thisVideo = vVid;
            isPlaying = true;
            Items = new ObservableCollection<string>();
            IsShowingDownloadsPercentage = false;
            iLoadCounter = 0;
            _timer = new Timer();
            BindingContext = this;
            appController = vappCntrl;
            InitializeComponent();
            _loginPopup = new PopupLoginView(appController);

            // Hides the navigation bar, posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationPage.SetHasNavigationBar(this, false);
            });

            var tapMenu = new TapGestureRecognizer();
            tapMenu.Tapped += (s, e) => { };
            tapMenu.NumberOfTapsRequired = 1;

            var tapBack = new TapGestureRecognizer();
            // The isClicked guard lets repeated taps pop only one page.
            tapBack.Tapped += (s, e) => {
                if (!isClicked)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                    });
                }
            };
            tapBack.NumberOfTapsRequired = 1;

            // The same back handler serves both the menu image and the logo.
            MenuButton.GestureRecognizers.Add(tapBack);
            LogoName.GestureRecognizers.Add(tapBack);

            var tapLogin = new TapGestureRecognizer();
            // A one-shot Disappearing handler removes itself before it acts, so opening the popup
            // again does not stack handlers; on close it frees the tap guard and rechecks the
            // login, which in turn reloads the credits and the video.
            tapLogin.Tapped += (s, e) => {
                if (!isClicked)
                {
                    isClicked = true;
                    EventHandler onClosed = null;
                    onClosed = (ss, ee) => {
                        _loginPopup.Disappearing -= onClosed;
                        isClicked = false;
                        CheckLoggedIn();
                    };
                    _loginPopup.Disappearing += onClosed;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushPopupAsync(_loginPopup);
                    });
                }
            };
            tapLogin.NumberOfTapsRequired = 1;
            LoginButton.GestureRecognizers.Add(tapLogin);

            var tapSignup = new TapGestureRecognizer();
            // The guard is not cleared here; it is released by OnAppearing when this page shows
            // again after the signup form is popped.
            tapSignup.Tapped += (s, e) => {
                if (!isClicked)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                }
            };
            tapSignup.NumberOfTapsRequired = 1;
            SignupButton.GestureRecognizers.Add(tapSignup);

            var tapLogout = new TapGestureRecognizer();
            // Builds the farewell text from the current user before that user is replaced, then
            // clears the stored user id, the login and HD settings and the controller's user, and
            // reruns CheckLoggedIn to redraw the page.
            tapLogout.Tapped += (s, e) => {
                String sMessage = String.Format("Cheers {0} {1}, have a great day.", appController.CurrentUser.sName, appController.CurrentUser.sSurname);

                PopupMessage _MessagePopup = new PopupMessage(sMessage, false, false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushPopupAsync(_MessagePopup);
                });

                Dalrero.Helpers.Settings.CurrentUserUID = 0;
                Dalrero.Helpers.Settings.IsUserLoggedIn = false;
                Dalrero.Helpers.Settings.IsHDOn = false;
                appController.CurrentUser = new UserDetails();
                appController.isLoggedIn = false;
                CheckLoggedIn();
            };
            tapLogout.NumberOfTapsRequired = 1;
            LogoutButton.GestureRecognizers.Add(tapLogout);

            // LaunchBuyCredit returns a new Command on each read; the button keeps this one.
            AvailableCredits.Command = LaunchBuyCredit;

            var fullScreenMode = new TapGestureRecognizer();
            // Guarded by isClicked like the other navigation taps; the FullscreenMode tabber
            // reaches the same page through FullScreenModeButton.
            fullScreenMode.Tapped += (s, e) => {
                if (!isClicked)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //check to see if we can continue from that point in fullscreen mode.
                        TimeSpan tCurrent = MainPlayer.CurrentTime;
                        Navigation.PushAsync(new FullScreenForm(appController, thisVideo, tCurrent));
                    }); 
                }
            };
            fullScreenMode.NumberOfTapsRequired = 1;
            FullscreenMode.GestureRecognizers.Add(fullScreenMode);
            
            
            // PositionPage reads the page Height and Width at the time of the call; OnAppearing
            // calls it again, so the sizes follow the page once it has been laid out.
            this.SlideMenu = new MenuView(appController);
            PositionPage();
        }       

        /// <summary>
        /// Moves focus among the tabbers or runs the focused one, and returns true for every key.
        /// While the slide menu is shown, each key goes to the MenuView instead. The list is sorted
        /// by TabIndex, so the order in which tabbers were added does not matter. The direction
        /// keys call Max, which throws on an empty list, so at least one tabber must exist when
        /// they arrive.
        /// </summary>
        public bool KeyPressed(string sKey)
        {
            List<Tabber> selectables = Tabbers.OrderBy(tb => tb.TabIndex).ToList();

            if (this.SlideMenu.IsShown)
            {
                ((MenuView)this.SlideMenu).KeyPressed(sKey);
            }
            else if (sKey == "DpadDown")
            {
                // Finds the focused entry; if more than one is focused the last one wins, and if
                // none is, position 0 and TabIndex 0 are used.
                int selected = 0;
                int tabIndex = 0;
                for (int i = 0; i < selectables.Count; i++)
                {
                    if (selectables[i].isFocussed == true)
                    {
                        tabIndex = selectables[i].TabIndex;
                        selected = i;
                    }
                }

                int iMax = selectables.Max(tb => tb.TabIndex);

                // Moves to the next sorted entry unless the focused one has the highest TabIndex.
                // With the indexes PositionPage adds (1, 3, 4, 5 and 6), focus on DownloadNow (3,
                // position 1) moves to FullscreenMode (4, position 2), and at MainPlayer (6)
                // nothing moves.
                if (tabIndex < iMax)
                {
                    selectables[selected].UnFocus();
                    selectables[selected + 1].Focus();
                    MainPlayer.Unfocus();

                    // Entries with TabIndex 100 or more carry a FeatureView whose own highlight is
                    // switched along with the tabber's focus; none of the tabbers PositionPage
                    // adds reach 100.
                    if (selectables[selected + 1].TabIndex >= 100) //check for features
                    {
                        FeatureView tabFeat = selectables[selected + 1].TabFeature;
                        tabFeat.SetFocused();
                    }

                    if (tabIndex >= 100)
                    {
                        FeatureView tabFeat = selectables[selected].TabFeature;
                        tabFeat.SetUnFocused();
                    }
                }
            }
            else if (sKey == "DpadUp")
            {
                int selected = 0;
                int tabIndex = 0;
                for (int i = 0; i < selectables.Count; i++)
                {
                    if (selectables[i].isFocussed == true)
                    {
                        tabIndex = selectables[i].TabIndex;
                        selected = i;
                    }
                }

                int iMax = selectables.Max(tb => tb.TabIndex);
                int iMin = selectables.Min(tb => tb.TabIndex);

                // Mirrors DpadDown: moves to the previous sorted entry unless focus is on the
                // lowest TabIndex. For example, focus goes from FullscreenMode (4) back to
                // DownloadNow (3), and at MenuButton (1) nothing moves.
                if (tabIndex > iMin)
                {
                    selectables[selected].UnFocus();
                    selectables[selected - 1].Focus();
                    MainPlayer.Unfocus();

                    if (selectables[selected - 1].TabIndex >= 100) //check for features
                    {
                        FeatureView tabFeat = selectables[selected - 1].TabFeature;
                        tabFeat.SetFocused();
                    }

                    if (tabIndex >= 100)
                    {
                        FeatureView tabFeat = selectables[selected].TabFeature;
                        tabFeat.SetUnFocused();
                    }
                }
            }
            else if (sKey == "DpadLeft")
            {
                // DpadLeft behaves exactly like DpadUp, and DpadRight like DpadDown, because the
                // tabbers form one linear order.
                int selected = 0;
                int tabIndex = 0;
                for (int i = 0; i < selectables.Count; i++)
                {
                    if (selectables[i].isFocussed == true)
                    {
                        tabIndex = selectables[i].TabIndex;
                        selected = i;
                    }
                }

                int iMax = selectables.Max(tb => tb.TabIndex);
                int iMin = selectables.Min(tb => tb.TabIndex);

                if (tabIndex > iMin)
                {
                    selectables[selected].UnFocus();
                    selectables[selected - 1].Focus();
                    MainPlayer.Unfocus();

                    if (selectables[selected - 1].TabIndex >= 100) //check for features
                    {
                        FeatureView tabFeat = selectables[selected - 1].TabFeature;
                        tabFeat.SetFocused();
                    }

                    if (tabIndex >= 100)
                    {
                        FeatureView tabFeat = selectables[selected].TabFeature;
                        tabFeat.SetUnFocused();
                    }
                }
            }
            else if (sKey == "DpadRight")
            {
                int selected = 0;
                int tabIndex = 0;
                for (int i = 0; i < selectables.Count; i++)
                {
                    if (selectables[i].isFocussed == true)
                    {
                        tabIndex = selectables[i].TabIndex;
                        selected = i;
                    }
                }

                int iMax = selectables.Max(tb => tb.TabIndex);

                if (tabIndex < iMax)
                {
                    selectables[selected].UnFocus();
                    selectables[selected + 1].Focus();
                    MainPlayer.Unfocus();

                    if (selectables[selected + 1].TabIndex >= 100) //check for features
                    {
                        FeatureView tabFeat = selectables[selected + 1].TabFeature;
                        tabFeat.SetFocused();
                    }

                    if (tabIndex >= 100)
                    {
                        FeatureView tabFeat = selectables[selected].TabFeature;
                        tabFeat.SetUnFocused();
                    }
                }
            }
            else if (sKey == "DpadCenter" || sKey == "Enter" || sKey == "ButtonSelect" || sKey == "MediaPlay")
            {
                // The select and play keys run the command of each focused tabber and pass the
                // page as the parameter; with none focused, nothing runs.
                for (int i = 0; i < selectables.Count; i++)
                {
                    Tabber tabThis = selectables[i];
                    if (tabThis.isFocussed == true)
                    {
                        tabThis.RunCommand.Execute(this);
                    }
                }
            }
            return true;
        }

        async void OnUserAnimationPupup(object sender, EventArgs e)
        {
            
        }

        async void OnOpenSystemOffsetPage(object sender, EventArgs e)
        {
            
        }

        async void OnOpenListViewPage(object sender, EventArgs e)
        {
           
        }

        

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The timer only runs while a download percentage is shown, so it is stopped only in
            // that case. The flag is cleared too, so CheckThisVideo starts the poll again when the
            // page appears.
            if (IsShowingDownloadsPercentage == true)
            {
                _timer.Stop();
                _timer.Enabled = false;
                IsShowingDownloadsPercentage = false;
            }
            
            // Hidden here and shown again by OnAppearing.
            MainPlayer.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            // base.OnAppearing and the steps after it are posted to the main thread, so they run
            // after this method returns. Clearing isClicked releases the guard left set by the
            // navigation that led away from this page. CheckConnection then starts the login,
            // credit and video reload, and PositionPage rebuilds the sizes and the tabbers.
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnAppearing();

                isClicked = false;
                CheckConnection();
                PositionPage();
                MainPlayer.IsVisible = true;
            });
        }

        /// <summary>
        /// Sizes controls as fractions of the page height, or of the width for wide elements, and
        /// rebuilds Tabbers from scratch, which restores entries removed during a download and puts
        /// focus back on MenuButton. For a height of 720, MenuBack is 108, MenuButton is 100.8 high
        /// and (int)(100.8 × 1.687) = 170 wide, and the player is 432 high and 432 × 1.78 ≈ 769
        /// wide.
        /// </summary>
        public void PositionPage()
        {
            Tabbers = new List<Tabber>();
            double height = this.Height;
            double width = this.Width;
            dScreenWidth = width;
            dScreenHeight = height;

            MenuBack.HeightRequest = height * 0.15;

            MenuButton.HeightRequest = height * 0.14;
            MenuButton.WidthRequest = (int)((height * 0.14) * 1.687);
            MenuButton.Source = "menu.png";
            
            LogoName.HeightRequest = height * 0.14;
            LogoName.WidthRequest = (int)((height * 0.14) * 3.41);
            LogoName.Source = "bwatcha.png";

            SearchGlass.WidthRequest = height * 0.14;
            SearchGlass.HeightRequest = height * 0.14;
            SearchBarEntry.HeightRequest = height * 0.14;
            SearchBarEntry.WidthRequest = width * 0.19;

            LoginButton.HeightRequest = height * 0.14;
            LoginButton.WidthRequest = width * 0.13;

            SignupButton.HeightRequest = height * 0.14;
            SignupButton.WidthRequest = width * 0.13;

            LogoutButton.HeightRequest = height * 0.14;
            LogoutButton.WidthRequest = width * 0.13;
            
            AvailableCredits.FontSize = height * 0.035;
            AvailableCredits.HeightRequest = height * 0.14;
            AvailableCredits.WidthRequest = width * 0.13;
            AvailableCredits.FontFamily = "Carlito";
            // Shows the credit count on two lines; CheckCurrentCredits later replaces it with the
            // value fetched from the server.
            AvailableCredits.Text = appController.iCurrentCredits + "\r\n Credits";

            indLoading.HeightRequest = height * 0.14;
            indLoading.WidthRequest = (height * 0.14);

            ContentVertical.HeightRequest = height + height * 0.5;
            
            MainPlayer.HeightRequest = height * 0.6;
            MainPlayer.WidthRequest = (height * 0.6) * (1.78);

            ThumbnailImage.HeightRequest = height * 0.5;
            ThumbnailImage.WidthRequest = width * 0.9;

            FullscreenMode.HeightRequest = height * 0.15;
            FullscreenMode.WidthRequest = height * 0.15;

            DetailsBase.HeightRequest = height;

            ChannelName.FontSize = height * 0.05;
            ChannelName.FontFamily = "Carlito";
            ChannelName.HeightRequest = height * 0.056;
            VideoName.FontSize = height * 0.04375;
            VideoName.HeightRequest = height * 0.05;
            VideoDate.FontSize = height * 0.04375;
            VideoDate.HeightRequest = height * 0.05;
            VideoName.FontFamily = "Carlito";
            VideoName.Margin = width * 0.05;
            VideoDate.Margin = width * 0.05;
            VideoDescription.Margin = width * 0.05;

            VideoDescription.HeightRequest = height * 0.3;
            VideoDescription.FontSize = height * 0.03;
            VideoDescription.WidthRequest = width * 0.9;
            VideoDescription.FontFamily = "Carlito";

            ErrorLayout.HeightRequest = height * 0.05;
            ErrorLabel.HeightRequest = height * 0.05;
            // The error row starts hidden; CheckConnection shows it when the server cannot be
            // reached.
            ErrorLayout.IsVisible = false;
            ErrorLabel.IsVisible = false;
            ErrorLabel.FontFamily = "Carlito";

            NotSignedIn.HeightRequest = height * 0.07;
            NotSignedIn.FontSize = height * 0.05;
            NotSignedIn.FontFamily = "Carlito";

            BuyNowLayout.HeightRequest = height * 0.2;
            BuyNow.HeightRequest = height * 0.2;
            BuyNow.WidthRequest = (height * 0.2) * (1.66);
            BuyNowCost.FontSize = height * 0.05;
            BuyNowCost.FontFamily = "Carlito";

            DownloadStatus.FontFamily = "Carlito";
            
            // Focus starts on MenuButton after every rebuild.
            Tabbers.Add(new Tabber("MenuButton", 1, this.MenuButtonBorder));
            this.GetTabber("MenuButton").Focus();
            this.GetTabber("MenuButton").RunCommand = new Command(HandleActionMenuButton);

            // The TabIndex values set the order KeyPressed walks: Menu 1, DownloadNow 3,
            // Fullscreen 4, HD 5, Player 6; no entry uses 2.
            Tabbers.Add(new Tabber("FullscreenMode", 4, this.FullscreenModeBorder));
            this.GetTabber("FullscreenMode").RunCommand = new Command(FullScreenModeButton);

            Tabbers.Add(new Tabber("HDButton", 5, this.HDBorder));
            this.GetTabber("HDButton").RunCommand = new Command(HDButtonCommand);

            // The HD image reflects the controller's current mode, which HDButtonCommand toggles.
            if (appController.isHD == false)
            {
                HDButton.Source = "sdon.png";
            }
            else
            {
                HDButton.Source = "hdon.png";
            }
           

            Tabbers.Add(new Tabber("MainPlayer", 6, this.PlayerBorder));
            this.GetTabber("MainPlayer").RunCommand = new Command(HandlePlayerButton);

            Tabbers.Add(new Tabber("DownloadNow", 3, this.DownloadBorder));
            this.GetTabber("DownloadNow").RunCommand = new Command(HandleDownloadButton);

            var tapHD = new TapGestureRecognizer();
            tapHD.Tapped += (s, e) => {
                HDButtonCommand(this);
            };
            tapHD.NumberOfTapsRequired = 1;
            // The tap of an earlier layout is replaced, so one tap toggles once.
            HDButton.GestureRecognizers.Clear();
            HDButton.GestureRecognizers.Add(tapHD);
            
        }

        /// <summary>
        /// Pops this page, guarded by isClicked so repeated presses pop only one page.
        /// </summary>
        private void HandleActionMenuButton(Object obj)
        {
            if (!isClicked)
            {
                isClicked = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();

                });
            }
            
        }

        private void HandleActionLogoutButton(Object obj)
        {
            Logout();
        }
        
        /// <summary>
        /// Opens the full-screen page for thisVideo at the player's current time, guarded by
        /// isClicked; the FullscreenMode tabber runs it, and the tap handler in the constructor
        /// does the same.
        /// </summary>
        private void FullScreenModeButton(Object obj)
        {
            if (!isClicked)
            {
                isClicked = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    //check to see if we can continue from that point in fullscreen mode.
                    TimeSpan tCurrent = MainPlayer.CurrentTime;
                    Navigation.PushAsync(new FullScreenForm(appController, thisVideo, tCurrent));
                });
            }
        }

        /// <summary>
        /// Flips the controller's HD mode and the button image, then reloads, since GetLinkForVideo
        /// picks the HD or the on-demand link from that mode. When online, the guard stays set
        /// until the reload's StopLoading brings the load count to zero.
        /// </summary>
        private void HDButtonCommand(Object obj)
        {
            if (!isClicked)
            {
                isClicked = true;

                // Switch between HD and SD
                if (appController.isHD == true)
                {
                    appController.isHD = false;
                    HDButton.Source = "sdon.png";
                }
                else
                {
                    appController.isHD = true;
                    HDButton.Source = "hdon.png";
                }

                this.CheckThisVideo();

                // Offline, CheckThisVideo loads nothing, so no StopLoading clears the guard.
                if (!appController.isConnected)
                {
                    isClicked = false;
                }
            }
        }
        /// <summary>
        /// Marks the next reload to start a download; CheckThisVideo clears the flag once it has
        /// used it.
        /// </summary>
        private void HandleDownloadButton(Object obj)
        {
            isMustStartDownload = true;
            this.CheckThisVideo();
        }

        /// <summary>
        /// Each select on the player tabber switches between pause and play, tracked by isPlaying.
        /// </summary>
        private void HandlePlayerButton(Object obj)
        {

            if (isPlaying == true)
            {
                MainPlayer.Pause();
                isPlaying = false;
            }
            else
            {
                MainPlayer.Play();
                isPlaying = true;
            }
        }

        /// <summary>
        /// Returns the last entry whose sName matches, or a new Tabber when none does; callers
        /// compare sName with an empty string to tell the two apart before they touch BorderView.
        /// </summary>
        public Tabber GetTabber(String sName)
        {
            Tabber tabReturn = new Tabber();

            for (int i = 0; i < Tabbers.Count; i++)
            {
                if (Tabbers[i].sName == sName)
                {
                    tabReturn = Tabbers[i];
                }
            }

            return tabReturn;
        }

       

        /// <summary>
        /// Waits one second, then fades the connection image to transparent over 500 ms; the
        /// callback returns false, so it runs once.
        /// </summary>
        public void HideConnection()
        {
            //hide it after x seconds
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                ConnectionImage.FadeTo(0, 500, null);
                return false; // True for repeat
            });

        }

        /// <summary>
        /// Shows the indicator only for the first of several overlapping loads. For example,
        /// CheckCurrentCredits and CheckThisVideo started by the same CheckLoggedIn raise the count
        /// to 2, and the indicator stays up until both have called StopLoading.
        /// </summary>
        private void StartLoading()
        {
            if (iLoadCounter == 0)
            {
                indLoading.IsVisible = true;
                indLoading.IsRunning = true;
            }
            iLoadCounter++;
        }

        /// <summary>
        /// Hides the indicator and clears the isClicked guard only when the last running load ends;
        /// each StartLoading must be matched by exactly one call here, or the indicator and the
        /// guard stay set.
        /// </summary>
        private void StopLoading()
        {
            iLoadCounter--;
            if (iLoadCounter == 0)
            {
                indLoading.IsVisible = false;
                indLoading.IsRunning = false;
                isClicked = false;
            }
        }
        /// <summary>
        /// async void, so callers do not wait for it. It records the connection result on the
        /// controller, sets isShowPF when the server asks for it (this method never clears it), and
        /// shows or hides the error row. It ends its own load before CheckLoggedIn, which runs both
        /// online and offline; offline, CheckThisVideo does nothing.
        /// </summary>
        private async void CheckConnection()
        {
            StartLoading();

            // Check if connected etc.
            ConnectionResult res = await appController.sSync.IsConnected();

            appController.isConnected = res.IsSuccess;

            // Check if we should show the PF or CP
            if (appController.isConnected)
            {

                // Asked only when the server is reachable.
                PFResult resultPF = await appController.sSync.IsShowPF();

                if (resultPF.IsShow)
                {
                    appController.isShowPF = true;
                }
                // The connection image is faded in and given the connected picture, then
                // HideConnection fades it out a second later.
                await ConnectionImage.FadeTo(1, 100, null);
                ConnectionImage.Source = "connyes.png";
                ErrorLayout.IsVisible = false;
                ErrorLabel.IsVisible = false;
                ErrorLabel.Text = "";
                HideConnection();

            }
            else
            {
                // Offline, the image stays visible and the error row asks the user to refresh.
                ConnectionImage.Source = "connno.png";
                ErrorLayout.IsVisible = true;
                ErrorLabel.IsVisible = true;

                ErrorLabel.Text = "⇣  Cannot connect to the server. Pull to refresh.  ⇣";


            }
            StopLoading();
            CheckLoggedIn();
        }

        /// <summary>
        /// Reloads the video from the server and rebuilds the player area, and does nothing
        /// offline. The order of steps matters: the local-file check runs first so a downloaded
        /// file wins over any stream, a pending download request is handled next, and only then are
        /// the texts and the buy, teaser and download sections set from the fresh record.
        /// CheckLoggedIn, the HD toggle, the download tabber and the DownloadNow tap each start it,
        /// and each run holds its own load count.
        /// </summary>
        private async void CheckThisVideo()
        {
            if (appController.isConnected)
            {
                StartLoading();

                bool isDownloaded = false;

                // First get the latest data of the show
                Video vVid = await appController.sSync.GetVideo(thisVideo.iID, appController.CurrentUser.iUserID);
                thisVideo = vVid;
                // Now update the screen
                String urlDownload = appController.sSync.sVideoPath + vVid.sDownloadLink;
                String sFileName = "";

                // new Uri needs the joined string to be absolute, so sVideoPath must supply the
                // scheme and host. The file name is the last part of the local path; for example,
                // a path ending in /media/clip.mp4 gives clip.mp4.
                var uri = new Uri(urlDownload);
                if (uri.IsFile || uri.IsAbsoluteUri)
                {
                    sFileName = System.IO.Path.GetFileName(uri.LocalPath);
                }

                Downloader DownloaderThis = new Downloader(appController);

                isDownloaded = DownloaderThis.IsDownloaded(sFileName);
                // When a local file is found, the player and both stored links point at it, a
                // pending download request is dropped, and the DownloadNow tabber is hidden and
                // removed because nothing is left to download.
                if (isDownloaded)
                {
                    // Play from local file
                    MainPlayer.Source = DownloaderThis.LocalFilePath(sFileName);
                    // Overwriting the stored links makes the full-screen page and later
                    // GetLinkForVideo calls use the local file as well.
                    thisVideo.sHDLink = DownloaderThis.LocalFilePath(sFileName);
                    thisVideo.sDemandLink = DownloaderThis.LocalFilePath(sFileName);
                    DownloadStatus.Text = "Locally Downloaded";
                    isMustStartDownload = false;
                    Tabber tabThis = this.GetTabber("DownloadNow");
                    if (tabThis.sName != "")
                    {
                        tabThis.UnFocus();
                        tabThis.BorderView.IsVisible = false;
                    }
                    this.Tabbers.Remove(tabThis);
                }
                else
                {
                    // Otherwise GetLinkForVideo picks the live, HD, on-demand or teaser link from
                    // the fresh record.
                    MainPlayer.Source = GetLinkForVideo();
                }


                // Starts the download and a 500 ms poll. The old handler is detached before the
                // new one is built, so each tick runs only one poll. Elapsed fires off the UI
                // thread, so the poll posts its work to the main thread.
                if (isMustStartDownload)
                {
                    DownloaderThis.InitializeDownload(urlDownload);
                    DownloadStatus.Text = "Downloading";
                    isMustStartDownload = false;

                    _timer.Interval = 500;
                    _timer.Elapsed -= _downloadPoll;
                    _downloadPoll = (s, e) =>
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // While the download runs, each tick updates the percentage, pauses
                            // the player, hides and removes the FullscreenMode, HDButton,
                            // MainPlayer and DownloadNow tabbers, and focuses MenuButton. After
                            // the first tick these lookups find nothing, so only the text, the
                            // pause and the focus change. The download state is looked up by
                            // vVid.sDownloadLink.
                            if (DownloaderThis.IsDownloading(vVid.sDownloadLink))
                            {
                                DownloadStatus.Text = "Downloading - " + DownloaderThis.DownloadPercentage(vVid.sDownloadLink) + "% complete.";
                                DownloadNow.IsVisible = false;
                                Tabber tabThis = this.GetTabber("FullscreenMode");
                                if (tabThis.sName != "")
                                {
                                    tabThis.BorderView.IsVisible = false;
                                }
                                this.Tabbers.Remove(tabThis);
                                tabThis = this.GetTabber("HDButton");
                                if (tabThis.sName != "")
                                {
                                    tabThis.BorderView.IsVisible = false;
                                }
                                this.Tabbers.Remove(tabThis);
                                tabThis = this.GetTabber("MainPlayer");
                                if (tabThis.sName != "")
                                {
                                    tabThis.BorderView.IsVisible = false;
                                }
                                MainPlayer.Pause();
                                this.Tabbers.Remove(tabThis);
                                tabThis = this.GetTabber("DownloadNow");
                                if (tabThis.sName != "")
                                {
                                    tabThis.UnFocus();
                                    tabThis.BorderView.IsVisible = false;
                                }
                                this.Tabbers.Remove(tabThis);
                                tabThis = this.GetTabber("MenuButton");
                                if (tabThis.sName != "")
                                {
                                    tabThis.Focus();
                                }
                           }
                           else
                           {
                               // When the download has finished, the player switches to the local
                               // file and PositionPage rebuilds every tabber with focus on
                               // MenuButton. DownloadNow is then removed again because it is no
                               // longer needed, and the timer stops and the poll flag clears.
                               if (DownloaderThis.IsDownloaded(vVid.sDownloadLink))
                               {
                                   DownloadNow.IsVisible = false;
                                   DownloadStatus.Text = "Finished Downloading - Watching Locally.";
                                   thisVideo.sHDLink = DownloaderThis.LocalFilePath(vVid.sDownloadLink);
                                   thisVideo.sDemandLink = thisVideo.sHDLink;
                                   MainPlayer.Source = thisVideo.sDemandLink;
                                    this.PositionPage();
                                    Tabber tabThis = this.GetTabber("FullscreenMode");
                                    if (tabThis.sName != "")
                                    {
                                        tabThis.BorderView.IsVisible = true;
                                    }
                                    tabThis = this.GetTabber("HDButton");
                                    if (tabThis.sName != "")
                                    {
                                        tabThis.BorderView.IsVisible = true;
                                    }
                                    tabThis = this.GetTabber("MainPlayer");
                                    if (tabThis.sName != "")
                                    {
                                        tabThis.BorderView.IsVisible = true;
                                    }
                                    tabThis = this.GetTabber("DownloadNow");
                                    if (tabThis.sName != "")
                                    {
                                        tabThis.UnFocus();
                                        tabThis.BorderView.IsVisible = false;
                                    }
                                    this.Tabbers.Remove(tabThis);
                                    
                                    IsShowingDownloadsPercentage = false;
                                    this.isMustStartDownload = false;
                                    _timer.Stop();
                                    _timer.Enabled = false;
                               }
                               else
                               {
                                   // When the download is neither running nor finished, the
                                   // Download button and every tabber come back through
                                   // PositionPage, and the poll stops.
                                   DownloadNow.IsVisible = true;
                                   DownloadStatus.Text = "Not downloaded.";
                                   this.PositionPage();
                                   Tabber tabThis = this.GetTabber("FullscreenMode");
                                   if (tabThis.sName != "")
                                   {
                                       tabThis.BorderView.IsVisible = true;
                                   }
                                   tabThis = this.GetTabber("HDButton");
                                   if (tabThis.sName != "")
                                   {
                                       tabThis.BorderView.IsVisible = true;
                                   }
                                   tabThis = this.GetTabber("DownloadNow");
                                   if (tabThis.sName != "")
                                   {
                                       tabThis.BorderView.IsVisible = true;
                                   }
                                   tabThis = this.GetTabber("MainPlayer");
                                   if (tabThis.sName != "")
                                   {
                                       tabThis.BorderView.IsVisible = true;
                                   }
                                   IsShowingDownloadsPercentage = false;
                                   this.isMustStartDownload = false;
                                   _timer.Stop();
                                   _timer.Enabled = false;
                               }


                           }
                       });
                    _timer.Elapsed += _downloadPoll;


                    IsShowingDownloadsPercentage = true;
                    _timer.Enabled = true;
                    _timer.Start();
                }
                // Update Screen Objects
                VideoName.Text = vVid.sVideoTitle;
                VideoName.FontFamily = "Carlito-Regular";
                VideoDescription.Text = vVid.sDescription;
                ChannelName.Text = vVid.sChannelName;
                // Gives a two-digit day, the full month name, a four-digit year, then the time in
                // 24-hour form.
                VideoDate.Text = vVid.tLiveTime.ToString("dd MMMMM yyyy - HH:mm");

                // Without viewing rights, the download section is hidden and the page shows the
                // teaser if the record has one; otherwise it clears the player source and shows
                // the thumbnail. sTeaserLink must not be null, because its Length is read.
                if (vVid.isCanView == false)
                {
                    DownloadLayout.IsVisible = false;
                    // Logged-in users also get the full-screen control when a teaser exists, and a
                    // Buy Now tap tied to the price.
                    if (appController.isLoggedIn == true)
                    {
                        if (vVid.sTeaserLink.Length > 0)
                        {
                            MainPlayer.IsVisible = true;
                            ThumbnailImage.IsVisible = false;
                            FullscreenMode.IsVisible = true;
                            FullscreenModeBorder.IsVisible = true;
                        }
                        else
                        {
                            MainPlayer.Source = "";
                            MainPlayer.IsVisible = false;
                            ThumbnailImage.IsVisible = true;
                            ThumbnailImage.Source = appController.sSync.sImagePath + vVid.sThumbnail;
                            FullscreenMode.IsVisible = false;
                            FullscreenModeBorder.IsVisible = false;
                        }

                        BuyNowLayout.IsVisible = false;
                        BuyNowCost.Text = String.Format("{0} Credits", vVid.cCost);
                        var tapBuyNow = new TapGestureRecognizer();
                        // Compares credits with the price at the moment of the tap: with 5 credits
                        // and a cost of 3 the purchase popup opens, and with 2 credits the
                        // buy-credits popup opens and says that 3 are needed.
                        tapBuyNow.Tapped += (s, e) =>
                        {
                            if (appController.iCurrentCredits >= vVid.cCost)
                            {

                                PopupBuyVideo popBuyV = new PopupBuyVideo(String.Format("You will use {0} Credits to get the video.", vVid.cCost), false, false, appController, vVid);
                                // When the purchase popup closes, OnBuyVideoClosed re-runs
                                // CheckLoggedIn and so CheckThisVideo, which picks up isCanView
                                // after a purchase.
                                popBuyV.Disappearing += OnBuyVideoClosed;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushPopupAsync(popBuyV);
                                });
                            }
                            else
                            {

                                PopupBuyCred popBuy = new PopupBuyCred(String.Format("You need {0} Credits to view this video.", vVid.cCost), false, false, appController);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushPopupAsync(popBuy);
                                });
                            }

                        };
                        tapBuyNow.NumberOfTapsRequired = 1;
                        // The tap of an earlier reload is replaced, so one tap opens one popup.
                        BuyNow.GestureRecognizers.Clear();
                        BuyNow.GestureRecognizers.Add(tapBuyNow);
                    }
                    else
                    {
                        // Not logged in: no buy option is offered, the teaser or the thumbnail is
                        // chosen as above, and the full-screen control is left as it was.
                        BuyNowLayout.IsVisible = false;

                        if (vVid.sTeaserLink.Length > 0)
                        {
                            MainPlayer.IsVisible = true;
                            ThumbnailImage.IsVisible = false;
                        }
                        else
                        {
                            MainPlayer.Source = "";
                            MainPlayer.IsVisible = false;
                            ThumbnailImage.IsVisible = true;
                            ThumbnailImage.Source = appController.sSync.sImagePath + vVid.sThumbnail;
                        }

                    }
                }
                else
                {
                    // The download section is hidden for live videos and shown for on-demand ones.
                    // With both flags set, on-demand wins because it is checked last; with neither
                    // set, the section keeps its earlier state.
                    if (vVid.isLive == true)
                    {
                        DownloadLayout.IsVisible = false;
                    }
                    if (vVid.isOnDemand == true)
                    {
                        DownloadLayout.IsVisible = true;
                    }
                    BuyNowLayout.IsVisible = false;

                    MainPlayer.IsVisible = true;
                    ThumbnailImage.IsVisible = false;
                    // With no local file, a download that is already running gets a poll unless
                    // one already runs; otherwise the page shows online play and wires the
                    // Download button.
                    if (isDownloaded == false)
                    {
                        if (DownloaderThis.IsDownloading(vVid.sDownloadLink))
                        {
                            // Check if not yet there else start it
                            if (IsShowingDownloadsPercentage == false)
                            {
                                // Same poll as above, but once per second. Setting Enabled to true
                                // starts a System.Timers.Timer, so no Start call is needed.
                                _timer.Interval = 1000;
                                _timer.Elapsed -= _downloadPoll;
                                _downloadPoll = (s, e) =>
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (DownloaderThis.IsDownloading(vVid.sDownloadLink))
                                        {
                                            DownloadStatus.Text = "Downloading - " + DownloaderThis.DownloadPercentage(vVid.sDownloadLink) + "% complete.";
                                            DownloadNow.IsVisible = false;
                                            Tabber tabThis = this.GetTabber("FullscreenMode");
                                            if (tabThis.sName != "")
                                            {
                                                tabThis.BorderView.IsVisible = false;
                                            }
                                            this.Tabbers.Remove(tabThis);
                                            tabThis = this.GetTabber("HDButton");
                                            if (tabThis.sName != "")
                                            {
                                                tabThis.BorderView.IsVisible = false;
                                            }
                                            this.Tabbers.Remove(tabThis);
                                            tabThis = this.GetTabber("MainPlayer");
                                            if (tabThis.sName != "")
                                            {
                                                tabThis.BorderView.IsVisible = false;
                                            }
                                            MainPlayer.Pause();
                                            this.Tabbers.Remove(tabThis);
                                            tabThis = this.GetTabber("DownloadNow");
                                            if (tabThis.sName != "")
                                            {
                                                tabThis.UnFocus();
                                                tabThis.BorderView.IsVisible = false;
                                            }
                                            this.Tabbers.Remove(tabThis);
                                            tabThis = this.GetTabber("MenuButton");
                                            if (tabThis.sName != "")
                                            {
                                                tabThis.Focus();
                                            }
                                        }
                                        else
                                        {
                                            // Completion and failure handling match the first
                                            // poll; only the point at which the flags are cleared
                                            // differs.
                                            if (DownloaderThis.IsDownloaded(vVid.sDownloadLink))
                                            {
                                                DownloadNow.IsVisible = false;
                                                DownloadStatus.Text = "Finished Downloading - Watching Locally.";
                                                thisVideo.sHDLink = DownloaderThis.LocalFilePath(vVid.sDownloadLink);
                                                thisVideo.sDemandLink = thisVideo.sHDLink;
                                                MainPlayer.Source = thisVideo.sDemandLink;
                                                IsShowingDownloadsPercentage = false;
                                                this.isMustStartDownload = false;
                                                this.PositionPage();
                                                Tabber tabThis = this.GetTabber("FullscreenMode");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                tabThis = this.GetTabber("HDButton");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                tabThis = this.GetTabber("DownloadNow");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.UnFocus();
                                                    tabThis.BorderView.IsVisible = false;
                                                }
                                                this.Tabbers.Remove(tabThis);
                                                tabThis = this.GetTabber("MainPlayer");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                _timer.Stop();
                                                _timer.Enabled = false;
                                            }
                                            else
                                            {
                                                DownloadNow.IsVisible = true;
                                                DownloadStatus.Text = "Not downloaded.";
                                                IsShowingDownloadsPercentage = false;
                                                this.isMustStartDownload = false;
                                                this.PositionPage();
                                                Tabber tabThis = this.GetTabber("FullscreenMode");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                tabThis = this.GetTabber("HDButton");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                tabThis = this.GetTabber("DownloadNow");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                tabThis = this.GetTabber("MainPlayer");
                                                if (tabThis.sName != "")
                                                {
                                                    tabThis.BorderView.IsVisible = true;
                                                }
                                                _timer.Stop();
                                                _timer.Enabled = false;
                                            }
                                        }
                                    });
                                _timer.Elapsed += _downloadPoll;

                                IsShowingDownloadsPercentage = true;
                                _timer.Enabled = true;
                            }
                        
                        }
                        else
                        {
                            // Online play: all three borders are shown and DownloadNow becomes
                            // visible; the DownloadNow tabber is not touched here.
                            DownloadStatus.Text = "Watching Online";
                            DownloadNow.IsVisible = true;

                            Tabber tabThis = this.GetTabber("FullscreenMode");
                            if (tabThis.sName != "")
                            {
                                tabThis.BorderView.IsVisible = true;
                            }
                            tabThis = this.GetTabber("HDButton");
                            if (tabThis.sName != "")
                            {
                                tabThis.BorderView.IsVisible = true;
                            }
                            tabThis = this.GetTabber("MainPlayer");
                            if (tabThis.sName != "")
                            {
                                tabThis.BorderView.IsVisible = true;
                            }

                            var tapDownload = new TapGestureRecognizer();
                            // The tap sets the download request and reloads, the same path the
                            // DownloadNow tabber takes.
                            tapDownload.Tapped += (s, e) => {
                                this.isMustStartDownload = true;
                                this.CheckThisVideo();
                            };
                            tapDownload.NumberOfTapsRequired = 1;
                            // The tap of an earlier reload is replaced, so one tap starts one reload.
                            DownloadNow.GestureRecognizers.Clear();
                            DownloadNow.GestureRecognizers.Add(tapDownload);                          
                        }

                    }
                    else
                    {
                        // Already downloaded: DownloadNow is hidden and its tabber removed, so
                        // remote focus skips it.
                        DownloadStatus.Text = "Locally Downloaded.";
                        DownloadNow.IsVisible = false;
                        Tabber tabThis = this.GetTabber("DownloadNow");
                        if (tabThis.sName != "")
                        {
                            tabThis.UnFocus();
                            tabThis.BorderView.IsVisible = false;
                        }
                        this.Tabbers.Remove(tabThis);
                    }

                    // Viewable videos always get the full-screen control, whether they play
                    // locally or online.
                    FullscreenMode.IsVisible = true;
                    FullscreenModeBorder.IsVisible = true;
                }

                // Matches the StartLoading above and may clear the tap guard when no other load is
                // running.
                StopLoading();
            }
        }

        /// <summary>
        /// Runs only when online and logged in: it fetches the user's credits from the server,
        /// stores them on the controller, where the Buy Now tap reads them, and shows them on two
        /// lines.
        /// </summary>
        private async void CheckCurrentCredits()
        {
            if (appController.isConnected == true && appController.isLoggedIn == true)
            {
                StartLoading();

                appController.iCurrentCredits = await appController.sSync.GetCredits(appController.CurrentUser.iUserID);
                AvailableCredits.Text = appController.iCurrentCredits.ToString() + "\r\n Credits";

                StopLoading();
            }
        }

        /// <summary>
        /// Picks the stream for thisVideo. A viewable live video uses sLiveLink; a viewable
        /// on-demand video uses sHDLink in HD mode and sDemandLink in SD mode; a viewable video
        /// that is neither gets an empty link. A video that is not viewable gets its teaser, if it
        /// has one. An empty result leaves the player with no stream.
        /// </summary>
        public String GetLinkForVideo()
        {
            String urlToUse = "";
            
            if (thisVideo.isCanView == true)
            {
                if (thisVideo.isLive == true)
                {
                    // use the live url
                    urlToUse = thisVideo.sLiveLink;
                }
                else if (thisVideo.isOnDemand == true)
                {
                    if (appController.isHD == true)
                    {
                        urlToUse = thisVideo.sHDLink;
                    }
                    else
                    {
                        urlToUse = thisVideo.sDemandLink;
                    }
                }
            }
            else
            {
                if (thisVideo.sTeaserLink.Length > 0)
                {
                    urlToUse = thisVideo.sTeaserLink;
                }
            }
            if(urlToUse.Length > 0)
            {
                // YouTube links are converted through YouTubeVideoIdExtension. The id is the v
                // query value (watch?v=abc gives abc), or, for links without it, the last path
                // segment (a short link whose path is /abc gives abc). Any exception from the
                // conversion gives an empty link.
                if (urlToUse.Contains("youtube.com") || urlToUse.Contains("youtu.be"))
                {
                    //fix the url;
                    var uri = new Uri(urlToUse);
                    var query = Dalrero.Web.HttpUtility.ParseQueryString(uri.Query);
                    string videoId = string.Empty;
                    if (query.ContainsKey("v"))
                    {
                        videoId = query["v"];
                    }
                    else
                    {
                        videoId = uri.Segments.Last();
                    }
                    var youtubeFinder = new YouTubeVideoIdExtension() { VideoId = videoId };
                    try
                    {
                        urlToUse = youtubeFinder.ProvideValueString(null);
                    }
                    catch
                    {
                        urlToUse = "";
                    }
                }
            }
            return urlToUse;
        }
        
        public Command LaunchMenu
        {
            get
            {
                return new Command(() =>
                {
                    
                });
            }

        }

        /// <summary>
        /// Returns a new Command on each read. Its Disappearing handler removes itself before it
        /// rechecks the login, so each launch adds exactly one handler to the shared popup.
        /// </summary>
        public Command LaunchLogin
       {
            get
            {
                return new Command(() =>
                {
                    EventHandler onClosed = null;
                    onClosed = (s, e) => { _loginPopup.Disappearing -= onClosed; CheckLoggedIn(); };
                    _loginPopup.Disappearing += onClosed;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushPopupAsync(_loginPopup);
                    });
                });
            }
        }

        /// <summary>
        /// Refreshes the login view, then reloads the credits and the video. When logged in, the
        /// user is reloaded from settings. A stored user id of 0 means no valid user, so Logout
        /// runs; it calls back here with isLoggedIn false, and the return keeps this call from
        /// reloading twice. The login, signup, logout and credit controls are hidden in both
        /// branches; only NotSignedIn differs.
        /// </summary>
        public async void CheckLoggedIn()
        {
            
            if(appController.isLoggedIn == true)
            {
                this.appController.CurrentUser = Dalrero.Helpers.Settings.CurrentUserDetails;
                
                if(appController.CurrentUser.iUserID == 0)
                {
                    Logout();
                    return;
                }
                
                LoginButton.IsVisible = false;
                SignupButton.IsVisible = false;
                LogoutButton.IsVisible = false;
                AvailableCredits.IsVisible = false;
                NotSignedIn.IsVisible = false;
            }
            else
            {
                LoginButton.IsVisible = false;
                SignupButton.IsVisible = false;
                LogoutButton.IsVisible = false;
                AvailableCredits.IsVisible = false;
                NotSignedIn.IsVisible = true;
            }
            // Both are async void and run side by side, each holding its own load count.
            CheckCurrentCredits();
            CheckThisVideo();
        }

        /// <summary>
        /// Pushes the signup form without the isClicked guard.
        /// </summary>
        public Command LaunchSignUp
        {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                });
            }
        }

        /// <summary>
        /// The farewell text is built before the user is cleared, so it shows the departing name.
        /// The settings and the controller are then reset, and CheckLoggedIn redraws the page as
        /// logged out and reloads the video for a guest.
        /// </summary>
        public void Logout()
        {
            String sMessage = String.Format("Cheers {0} {1}, have a great day.", appController.CurrentUser.sName, appController.CurrentUser.sSurname);

            PopupMessage _MessagePopup = new PopupMessage(sMessage, false, false);
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushPopupAsync(_MessagePopup);
            });

            Dalrero.Helpers.Settings.IsUserLoggedIn = false;
            Dalrero.Helpers.Settings.CurrentUserUID = 0;
            Dalrero.Helpers.Settings.CurrentUserDetails = new UserDetails();
            Dalrero.Helpers.Settings.IsHDOn = false;
            appController.CurrentUser = new UserDetails();
            appController.isLoggedIn = false;
            CheckLoggedIn();
        }

        /// <summary>
        /// Runs Logout through a new Command on each read.
        /// </summary>
        public Command LaunchLogout
        {
            get
            {
                return new Command(() =>
                {
                    Logout();
                });
            }
        }
        /// <summary>
        /// Opens the buy-credits popup with an empty message.
        /// </summary>
        public Command LaunchBuyCredit
        {
            get
            {
                return new Command(() =>
                {
                    PopupBuyCred popBuy = new PopupBuyCred("", false, false, appController);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushPopupAsync(popBuy);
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
                    String email = "TestUser";
                    String password = "aaaa";
                    Encrypter enc = new Encrypter();
                    string hashkey = enc.Encrypt(password, email);
                });
            }
        }
 
        /// <summary>
        /// Pops this page without the isClicked guard.
        /// </summary>
        public Command LaunchGoBack
        {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                    });
                });
            }
        }

        /// <summary>
        /// Attached to each purchase popup the Buy Now tap creates; a new popup is made for every
        /// tap, so each popup has one handler.
        /// </summary>
        void OnBuyVideoClosed(object s, EventArgs e)
        {
            this.CheckLoggedIn();
        }
    }

}

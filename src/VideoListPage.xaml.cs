/*
 * Shows one channel's videos as a single-column grid on a landscape screen driven by touch or a
 * D-pad, with login, logout, sign-up, credits and subscription controls. The channel constructor
 * wires the tap handlers and sizes the page. On each appearance CheckConnection asks the server
 * whether it is reachable, then fetches the channel, rebuilds the video grid for page iPage and
 * refreshes the credits. Focus for remote-control keys lives in the Tabbers list: PositionPage
 * resets it to the menu button, and CheckChannelVideos appends one stop per video with a TabIndex
 * of 100 or more. StartLoading and StopLoading share a counter, so overlapping server calls keep
 * the spinner up until the last one ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

using Dalrero.Helpers;
using Dalrero.Models;
using XLabs.Forms.Controls;
using Rg.Plugins.Popup.Extensions;

using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Dalrero
{
    public partial class VideoListPage : MenuContainerPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared application state (connection flag, current user, sync client, credits) that
        /// every handler here reads and writes. It must be set before any server call.
        /// </summary>
        public AppController appController;

        /// <summary>
        /// Landscape width and height computed by PositionPage, where the longer screen side is
        /// always the width. CheckChannelVideos skips building the grid while either value is still
        /// zero.
        /// </summary>
        public double dScreenWidth;
        public double dScreenHeight;

        /// <summary>
        /// One login popup is reused for every login. Handlers on its Disappearing event remove
        /// themselves after a single close.
        /// </summary>
        PopupLoginView _loginPopup;

        /// <summary>
        /// Number of server calls in flight. StartLoading and StopLoading keep it balanced, so the
        /// spinner hides only when it returns to zero.
        /// </summary>
        private int iLoadCounter;
        /// <summary>
        /// Holds the last list returned by CheckChannelVideos.
        /// </summary>
        List<Video> CurrentVideoList;

        /// <summary>
        /// Strings bound to the refreshable list; ExecuteRefreshCommand clears it and fills it
        /// again.
        /// </summary>
        public ObservableCollection<string> Items { get; set; }

        /// <summary>
        /// Tap guard, so a quick double tap pushes only one page or popup. OnAppearing clears it
        /// when the page comes back into view, and the login popup clears it when it closes.
        /// </summary>
        public bool isClicked;

        /// <summary>
        /// Current page of the channel's video list. It starts at 1 in the channel constructor and
        /// is moved by the Back and Next buttons.
        /// </summary>
        public Int32 iPage;
        public Int32 iMaxPage;

        /// <summary>
        /// Channel ID sent to the server; GetChannel overwrites it with the ID the server returns.
        /// </summary>
        public Int32 iChannelID;
        public Channel cChannel;

        /// <summary>
        /// Focus stops in D-pad order. Position in the list decides which stop comes next, while
        /// TabIndex bounds the movement and marks video stops (100 and up).
        /// </summary>
        public List<Tabber> Tabbers;

        /// <summary>
        /// Parameterless form: it binds the page to itself but sets no channel, controller or tap
        /// handlers, and never calls PositionPage.
        /// </summary>
        public VideoListPage()
        {
            Items = new ObservableCollection<string>();

            InitializeComponent();

            _loginPopup = new PopupLoginView(appController);

            iLoadCounter = 0;

            CurrentVideoList = new List<Video>();

            BindingContext = this;
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Skipping equal values avoids a needless change notification, so a bound refresh
                // indicator does not flicker.
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        ICommand refreshCommand;

        public ICommand RefreshCommand
        {
            // The command is created on first access and reused after that. Each run starts
            // ExecuteRefreshCommand without waiting for it to finish.
            get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
        }

        async Task ExecuteRefreshCommand()
        {
            // Blocks overlapping refreshes, since IsBusy stays true until the timer below fires.
            if (IsBusy)
                return;

            IsBusy = true;
            Items.Clear();

            // The connectivity check runs in the background. When it finishes it also reloads the
            // channel, the video grid and the credits.
            CheckConnection();

            // One-shot timer: after one second it fills Items with 100 strings, each the current
            // time plus 0 to 99 minutes in the full date/time pattern, then clears IsBusy.
            // Returning false stops the timer.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                for (int i = 0; i < 100; i++)
                    Items.Add(DateTime.Now.AddMinutes(i).ToString("F"));

                IsBusy = false;
                return false;
            });
        }

        public void HideConnection()
        {
            // Keeps the connected icon on screen for one second, then fades it out over 500
            // milliseconds. The false return makes the timer run only once.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                ConnectionImage.FadeTo(0, 500);
                return false;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event declared just above, which the IsBusy setter relies on.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// appController is assigned before the login popup is built, so the popup receives the
        /// controller.
        /// </summary>
        public VideoListPage(AppController vappCntrl, int iCID, Channel cChan)
        {
            // Paging starts on the first page; CheckChannelVideos sends this number when it
            // requests the list.
            iPage = 1;
            iChannelID = iCID;

            Items = new ObservableCollection<string>();

            cChannel = cChan;

            iLoadCounter = 0;

            CurrentVideoList = new List<Video>();

            BindingContext = this;

            appController = vappCntrl;

            InitializeComponent();

            _loginPopup = new PopupLoginView(appController);

            NavigationPage.SetHasNavigationBar(this, false);

            // Define some tap gestures
            var tapGestureRecognizerShowPP = new TapGestureRecognizer();
            // Opens the slide menu on the main thread and asks it to load the channel-list page
            // stored in appController.iChannelPage.
            tapGestureRecognizerShowPP.Tapped += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowMenu();
                });

                ((MenuView)SlideMenu).GetChannelList(appController.iChannelPage);
            };
            tapGestureRecognizerShowPP.NumberOfTapsRequired = 1;

            var tapGestureRecognizerBackPP = new TapGestureRecognizer();
            // The logo and the menu button both use this recognizer to go back to the previous
            // page.
            tapGestureRecognizerBackPP.Tapped += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            };
            tapGestureRecognizerBackPP.NumberOfTapsRequired = 1;

            LogoName.GestureRecognizers.Add(tapGestureRecognizerBackPP);
            MenuButton.GestureRecognizers.Add(tapGestureRecognizerBackPP);

            var tappedEventLogin = new TapGestureRecognizer();
            tappedEventLogin.Tapped += (s,e) =>
            {
                if (!isClicked)
                {
                    isClicked = true;
                    // onClosed is declared first and assigned after, so the lambda can remove
                    // itself. Without that, each opening of the shared popup would add another
                    // handler and run the checks several times.
                    EventHandler onClosed = null;
                    onClosed = (sender, args) =>
                    {
                        _loginPopup.Disappearing -= onClosed;
                        isClicked = false;

                        // After the popup closes, the login state and buttons are refreshed and
                        // the video list is reloaded, because the list request sends the current
                        // user ID.
                        CheckLoggedIn();
                        CheckChannelVideos();

                    };
                    _loginPopup.Disappearing += onClosed;

                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushPopupAsync(_loginPopup);
                    });
                }
            };
            tappedEventLogin.NumberOfTapsRequired = 1;
            LoginButton.GestureRecognizers.Add(tappedEventLogin);

            var tappedEventSignup = new TapGestureRecognizer();

            tappedEventSignup.Tapped += (s,e) =>
            {
                if (!isClicked)
                {
                    // isClicked stays true until OnAppearing runs again after the sign-up form is
                    // popped.
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                }
            };
            tappedEventSignup.NumberOfTapsRequired = 1;
            SignupButton.GestureRecognizers.Add(tappedEventSignup);

            var tappedEventLogout = new TapGestureRecognizer();

            tappedEventLogout.Tapped += (s, e) =>
            {
                // The farewell text is built before the user is cleared, so it still holds the
                // user's name.
                string sMessage = string.Format("Cheers {0} {1}, have a great day.", appController.CurrentUser.sName, appController.CurrentUser.sSurname);
                var _MessagePopup = new PopupMessage(sMessage, false, false);
                Device.BeginInvokeOnMainThread(() => {
                    Navigation.PushPopupAsync(_MessagePopup);
                });

                // Clears the stored user ID, login flag and HD setting. The in-memory user is then
                // reset, so CheckLoggedIn takes its logged-out branch and shows the Login button.
                Dalrero.Helpers.Settings.CurrentUserUID = 0;
                Dalrero.Helpers.Settings.IsUserLoggedIn = false;
                Dalrero.Helpers.Settings.IsHDOn = false;
                appController.CurrentUser = new UserDetails();
                appController.isLoggedIn = false;

                CheckLoggedIn();
            };
            tappedEventLogout.NumberOfTapsRequired = 1;
            LogoutButton.GestureRecognizers.Add(tappedEventLogout);

            // LaunchBuyCredit builds a new Command on each read. The credits control keeps this
            // one, which opens the buy-credit popup.
            AvailableCredits.Command = LaunchBuyCredit;

            // Create the slide menu
            SlideMenu = new MenuView(appController);

            // When the passed channel has ID 0, the channel is requested by iChannelID, and only
            // if the app is connected. The call is not awaited, so PositionPage runs while the
            // request is pending.
            if(cChannel.iID == 0)
            {
                GetChannel();
            }

            PositionPage();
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

        /// <summary>
        /// The base handling is dispatched to the main thread, so it runs after this override has
        /// returned.
        /// </summary>
        protected override void OnDisappearing()
        {
            Device.BeginInvokeOnMainThread(() => {
                base.OnDisappearing();
            });
        }

        protected override void OnAppearing()
        {
            // On every appearance, connectivity and data are reloaded and the layout is rebuilt.
            // CheckConnection runs only up to its first await before PositionPage resets Tabbers,
            // and its later CheckChannelVideos call adds the video stops back. Resetting isClicked
            // re-enables taps that were locked when a page or popup was pushed.
            Device.BeginInvokeOnMainThread(() => {
                base.OnAppearing();
                CheckConnection();
                PositionPage();
                isClicked = false;
            });
        }

        public void PositionPage()
        {
            // Focus stops are rebuilt from scratch, so video stops are dropped until
            // CheckChannelVideos runs again.
            Tabbers = new List<Tabber>();

            double dHeight = App.ScreenHeight;
            double dWidth = App.ScreenWidth;

            // Forces landscape measurements: for a 1080 x 1920 screen the values swap to width
            // 1920 and height 1080.
            if (dWidth < dHeight)
            {
                dHeight = App.ScreenWidth;
                dWidth = App.ScreenHeight;
            }

            dScreenWidth = dWidth;
            dScreenHeight = dHeight;

            // Header pieces are sized as fractions of the height. With height 1080 the menu button
            // is 151.2 tall and (int)(151.2 * 1.687) = 255 wide.
            MenuBack.HeightRequest = dHeight * 0.15;
            MenuButton.HeightRequest = dHeight * 0.14;
            MenuButton.WidthRequest = (int)((dHeight * 0.14) * 1.687);

            LogoName.HeightRequest = dHeight * 0.14;
            LogoName.WidthRequest = dWidth * 0.25;

            SearchGlass.WidthRequest = dHeight * 0.14;
            SearchGlass.HeightRequest = dHeight * 0.14;
            SearchBarEntry.HeightRequest = dHeight * 0.14;
            SearchBarEntry.WidthRequest = dWidth * 0.19;

            LoginButton.HeightRequest = dHeight * 0.14;
            LoginButton.WidthRequest = dWidth * 0.17;

            SignupButton.HeightRequest = dHeight * 0.14;
            SignupButton.WidthRequest = dWidth * 0.17;

            // Initial heights only; CheckChannelVideos replaces them based on the number of
            // videos.
            ContentVertical.HeightRequest = dHeight + (dHeight * 0.5);

            ListOfVideosBase.HeightRequest = dHeight;

            VideosGrid.HeightRequest = dHeight;

            AvailableCredits.FontSize = (dHeight * 0.035);
            AvailableCredits.HeightRequest = dHeight * 0.14;
            AvailableCredits.WidthRequest = dWidth * 0.13;

            // Create the tabbers
            Tabbers.Add(new Tabber("MenuButton", 1, MenuButtonBorder));
            // At first the menu button is the only stop, and it takes focus. Its command goes
            // back, just as the header taps do.
            GetTabber("MenuButton").Focus();
            GetTabber("MenuButton").RunCommand = new Command(HandleActionMenuButton);

            // Re-applied on every layout pass, so the login, logout and credits controls match the
            // current session.
            CheckLoggedIn();
        }

        private void HandleActionMenuButton(object obj)
        {
            // Any exception thrown while queuing the pop is swallowed.
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            catch (Exception e) { }
        }

        private void HandleActionLogoutButton(object obj)
        {
            Logout();
        }

        public Tabber GetTabber(string sName)
        {
            // Linear scan in which a later match replaces an earlier one. When no name matches, a
            // new empty Tabber is returned instead of null, so callers can use the result
            // directly.
            Tabber _tab = new Tabber();

            for (int i = 0; i < Tabbers.Count; i++)
            {
                if (Tabbers[i].sName == sName)
                {
                    _tab = Tabbers[i];
                }
            }

            return _tab;
        }

        public VideoListView GetGridVid(Video vVid, double ScreenWidth, double ScreenHeight, int iTab = 0)
        {
            // Builds one video tile at the landscape size held in the fields. The tile opens the
            // player both by touch and by the D-pad select key.
            VideoListView _gridEnt = new VideoListView(appController);

            _gridEnt.SetView(dScreenWidth, dScreenHeight, vVid);

            var tappedEventClick = new TapGestureRecognizer();

            tappedEventClick.Tapped += (sender, e) =>
            {
                // The tap and the tabber command both check isClicked, so a touch and a select key
                // cannot push two players.
                if (!isClicked)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new PlayerScreen(appController, vVid));
                    });
                }
            };
            tappedEventClick.NumberOfTapsRequired = 1;

            _gridEnt.GestureRecognizers.Add(tappedEventClick);

            // The stop is named by the video ID and uses the TabIndex the caller passes (100 plus
            // the list position, from CheckChannelVideos). Its border is the tile's highlighter,
            // so focus shows on the tile itself.
            Tabber tabber = new Tabber(vVid.iID.ToString(), iTab, _gridEnt.Highlighter);
            tabber.RunCommand = new Command((object obj) =>
            {
                if (!isClicked)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new PlayerScreen(appController, vVid));
                    });
                }
            });
            // Appended after the existing stops, so D-pad order follows the order in which tiles
            // are built.
            Tabbers.Add(tabber);

            return _gridEnt;
        }


        private void StartLoading()
        {
            // Supports nesting: only the first start shows the spinner and only the last stop
            // hides it. For example, overlapping video and credit loads move the counter 1, 2, 1,
            // 0, and the spinner stays up throughout.
            if (iLoadCounter == 0)
            {
                indLoading.IsVisible = true;
                indLoading.IsRunning = true;
            }
            iLoadCounter++;
        }

        private void StopLoading()
        {
            iLoadCounter--;
            if (iLoadCounter == 0)
            {
                indLoading.IsVisible = false;
                indLoading.IsRunning = false;
            }
        }

        private async void CheckConnection()
        {
            StartLoading();

            // The server reply supplies both the connection flag and the server's clock.
            ConnectionResult cres = await appController.sSync.IsConnected();
            appController.isConnected = cres.IsSuccess;

            // Example: a local time of 14:00 and a server time of 12:20 give 100 minutes, stored
            // as Math.Round(1.666..., 1) = 1.7.
            DateTime dtNow = DateTime.Now;
            DateTime dtServer = cres.ServerDateTime;
            double dMinutes = (dtNow - dtServer).TotalMinutes;

            // Difference in hours, rounded to one decimal
            appController.dTimeDifference = Math.Round(dMinutes / 60, 1);

            if (appController.isConnected)
            {
                // Only a positive reply sets isShowPF; a negative one leaves any earlier true
                // value in place.
                PFResult showPF = await appController.sSync.IsShowPF();
                if (showPF.IsShow)
                {
                    appController.isShowPF = true;
                }

                // The icon fades in to show the state. When connected, HideConnection fades it out
                // a second later; otherwise it stays next to the pull-to-refresh error text.
                await ConnectionImage.FadeTo(1, 100);
                ConnectionImage.Source = "connyes.png";
                ErrorLayout.IsVisible = false;
                ErrorLabel.IsVisible = false;
                ErrorLabel.Text = "";

                HideConnection();
            }
            else
            {
                await ConnectionImage.FadeTo(1, 100);
                ConnectionImage.Source = "connno.png";
                ErrorLayout.IsVisible = true;
                ErrorLabel.IsVisible = true;
                ErrorLabel.Text = "⇣  Cannot connect to the server. Pull to refresh.  ⇣";
            }

            // Released before the channel and videos load, since those calls take their own
            // counts.
            StopLoading();

            // The channel is fetched first, so CheckChannelVideos reads its ID and details.
            await GetChannel();
            // Neither call is awaited, so the grid and the credits load at the same time.
            CheckChannelVideos();
            CheckCurrentCredits();
        }

        private async void CheckCurrentCredits()
        {
            // Credits are fetched only for a logged-in user with a connection; otherwise the label
            // keeps its last text.
            if (appController.isConnected && appController.isLoggedIn)
            {
                StartLoading();

                appController.iCurrentCredits = await appController.sSync.GetCredits(appController.CurrentUser.iUserID);
                // The label shows the number and the word Credits on two lines, for example 12
                // above Credits.
                AvailableCredits.Text = appController.iCurrentCredits.ToString() + "\r\n Credits";

                StopLoading();
            }
        }


        private async Task GetChannel()
        {
            // When not connected the method returns at once, and cChannel and iChannelID keep
            // their values.
            if (appController.isConnected)
            {
                StartLoading();

                cChannel = await appController.sSync.GetChannel(iChannelID, appController.CurrentUser.iUserID);
                // Keeps the ID in step with the returned channel, so later list requests use the
                // server's ID.
                iChannelID = cChannel.iID;

                StopLoading();
            }
        }

        /// <summary>
        /// Builds the grid: the title in row 0, the top paging bar in row 1, one video per row from
        /// row 2, and the bottom bar after the last video. Each run replaces the previous grid and
        /// its video stops. Without a connection nothing changes and the spinner count is
        /// untouched.
        /// </summary>
        private async void CheckChannelVideos()
        {
            if (appController.isConnected)
            {
                StartLoading();

                List<Video> reqVideoList = await appController.sSync.GetListOfVideosForChannel(iChannelID, iPage, appController.CurrentUser.iUserID);

                CurrentVideoList = reqVideoList;

                VideosGrid.Children.Clear();
                // The stops of the videos cleared above go with them.
                Tabbers.RemoveAll(tb => tb.TabIndex >= 100);

                // Maximum number of videos showing
                int iNumVideos = 0;
                if (reqVideoList.Count > 0)
                {
                    // The channel's total video count comes from the first video. An empty page
                    // leaves it at 0, so Next stays hidden.
                    iNumVideos = reqVideoList[0].iMaxNumVideos;
                }

                // setup grid : iColumnCount = number of columns for your Grid
                int iColumnCount = 1;
                // With one column, each video takes its own row; for 20 videos that is 20 rows.
                int iRowCount = reqVideoList.Count / iColumnCount;
                int iColCnt = reqVideoList.Count - (iRowCount * iColumnCount);

                // Each row is 16% of the screen height, plus six rows of slack. For example, 20
                // videos at height 1080 give 172.8 * 26 = 4492.8.
                VideosGrid.HeightRequest = (dScreenHeight * 0.16) * (iRowCount + 6);
                ListOfVideosBase.HeightRequest = (dScreenHeight * 0.16) * (iRowCount + 6);
                ContentVertical.HeightRequest = (dScreenHeight * 0.16) * (iRowCount + 6);

                // Grid layout needs PositionPage to have set the screen size. Until then the grid
                // stays empty, but the spinner count is still released below.
                if (dScreenHeight > 0 && dScreenWidth > 0)
                {
                    var rows = new RowDefinitionCollection();
                    // Two extra rows hold the title and the top paging bar.
                    for (var y = 0; y < iRowCount + 2; y++)
                    {
                        var rd = new RowDefinition { Height = new GridLength(dScreenHeight * 0.16, GridUnitType.Absolute) };
                        rows.Add(rd);
                    }

                    var cols = new ColumnDefinitionCollection();
                    for (var x = 0; x < iColumnCount; x++)
                    {
                        var cd = new ColumnDefinition { Width = new GridLength(dScreenWidth, GridUnitType.Absolute) };
                        cols.Add(cd);
                    }

                    VideosGrid.RowDefinitions = rows;
                    VideosGrid.ColumnDefinitions = cols;

                    // iterate through each view and place it in the correct grid position.
                    // rowCount and colIndex will act as our cursor
                    for (var i = 0; i < reqVideoList.Count; i++)
                    {
                        var numViews = reqVideoList.Count;
                        // Row and column come from the index. With one column, video i lands in
                        // column 0, and the Add below places it at row i + 2 with TabIndex i +
                        // 100.
                        var rowCount = (i / iColumnCount);
                        var colIndex = i - (rowCount * iColumnCount);

                        // add the child using our cursor position as reference then increment our cursor
                        VideosGrid.Children.Add(GetGridVid(reqVideoList[i], dScreenWidth, dScreenHeight, i + 100), colIndex, rowCount + 2);

                    }

                    // The top and bottom bars get the same Back, Next and subscribe state, derived
                    // from the page number, the total count and the channel.
                    VideoNext leftButton = new VideoNext(appController);
                    bool isNext = false;
                    bool isBack = false;

                    // Back appears from page 2 onward.
                    if (iPage > 1)
                    {
                        isBack = true;
                    }

                    // Each page holds twenty videos, so Next shows while videos remain after this
                    // page. With iMaxNumVideos 45 it shows on pages 1 and 2 and not on page 3; with
                    // 40 on page 1 only.
                    if (iPage * 20 < iNumVideos)
                    {
                        isNext = true;
                    }

                    leftButton.SetButtons(isBack, isNext, dScreenWidth, cChannel.isCanSubscribe, cChannel.isSubscribed, cChannel.iSubscriptionCost);
                    VideoNext rightButton = new VideoNext(appController);
                    rightButton.SetButtons(isBack, isNext, dScreenWidth, cChannel.isCanSubscribe, cChannel.isSubscribed, cChannel.iSubscriptionCost);

                    TapGestureRecognizer tappedEventBackPlus = new TapGestureRecognizer();
                    // Back and Next change iPage and rerun this method, which rebuilds the whole
                    // grid and the video stops for the new page.
                    tappedEventBackPlus.Tapped += (s, e) =>
                    {
                        iPage--;
                        CheckChannelVideos();
                    };
                    tappedEventBackPlus.NumberOfTapsRequired = 1;

                    // Both bars start with no tap handlers, so only the handlers added below fire
                    // on their Back and Next buttons and labels.
                    rightButton.btnBack.GestureRecognizers.Clear();
                    rightButton.btnNext.GestureRecognizers.Clear();
                    rightButton.lblBack.GestureRecognizers.Clear();
                    rightButton.lblNext.GestureRecognizers.Clear();

                    leftButton.btnBack.GestureRecognizers.Clear();
                    leftButton.btnNext.GestureRecognizers.Clear();
                    leftButton.lblBack.GestureRecognizers.Clear();
                    leftButton.lblNext.GestureRecognizers.Clear();

                    rightButton.btnBack.GestureRecognizers.Add(tappedEventBackPlus);
                    rightButton.lblBack.GestureRecognizers.Add(tappedEventBackPlus);

                    leftButton.btnBack.GestureRecognizers.Add(tappedEventBackPlus);
                    leftButton.lblBack.GestureRecognizers.Add(tappedEventBackPlus);

                    TapGestureRecognizer tappedEventNextPlus = new TapGestureRecognizer();
                    tappedEventNextPlus.Tapped += (s, e) =>
                    {
                        iPage++;
                        CheckChannelVideos();
                    };
                    tappedEventNextPlus.NumberOfTapsRequired = 1;

                    leftButton.btnNext.GestureRecognizers.Add(tappedEventNextPlus);
                    leftButton.lblNext.GestureRecognizers.Add(tappedEventNextPlus);

                    rightButton.btnNext.GestureRecognizers.Add(tappedEventNextPlus);
                    rightButton.lblNext.GestureRecognizers.Add(tappedEventNextPlus);

                    TapGestureRecognizer tappedEventGoSub = new TapGestureRecognizer();
                    // The popup text depends on the current state: subscribe wording with the
                    // monthly cost, or cancel wording when the channel's isSubscribed flag is
                    // true.
                    tappedEventGoSub.Tapped += (s, e) =>
                    {
                        string sMessage = string.Format("Channel {0} subscription is {1} Credits per month.", cChannel.sName, cChannel.iSubscriptionCost);
                        if(cChannel.isSubscribed)
                        {
                            sMessage = string.Format("You will cancel subscription to {0} at {1} Credits per month.", cChannel.sName, cChannel.iSubscriptionCost);
                        }

                        var popSub = new PopupSubscribe(sMessage, false, false, appController, cChannel, cChannel.isSubscribed);
                        // When the subscribe popup closes, this page is popped and the user
                        // returns to the previous page.
                        popSub.Disappearing += (o, args) => {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.PopAsync(true);
                            });
                        };
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushPopupAsync(popSub);
                        });

                    };
                    tappedEventGoSub.NumberOfTapsRequired = 1;

                    // Both bars share one subscribe handler, attached to their button and to their
                    // label.
                    leftButton.btnSub.GestureRecognizers.Add(tappedEventGoSub);
                    leftButton.lblSub.GestureRecognizers.Add(tappedEventGoSub);

                    rightButton.btnSub.GestureRecognizers.Add(tappedEventGoSub);
                    rightButton.lblSub.GestureRecognizers.Add(tappedEventGoSub);

                    // The title goes at the top, the top bar under it, and the bottom bar after
                    // the last video; with 20 videos the bottom bar goes in row 22.
                    VideoListTitle vidListTitle = new VideoListTitle(appController);
                    vidListTitle.SetView(dScreenWidth, dScreenHeight, cChannel.sName, cChannel.sDesc);
                    VideosGrid.Children.Add(vidListTitle, 0, 0);
                    VideosGrid.Children.Add(leftButton, 0, 1);
                    VideosGrid.Children.Add(rightButton, 0, reqVideoList.Count + 2);

                }

                // Matches the StartLoading above on both the layout path and the zero-size path.
                StopLoading();
            }
        }

        /// <summary>
        /// Remote-control input. While the slide menu is open, every key goes to it. Otherwise the
        /// arrows move focus through Tabbers by list position, and the select keys run the focused
        /// stop's command. Every key returns true.
        /// </summary>
        public bool KeyPressed(string sKey)
        {
            if (SlideMenu.IsShown)
            {
                ((MenuView)SlideMenu).KeyPressed(sKey);
            }
            else
            {
                if (sKey == "DpadDown")
                {
                    int iTab = 0;
                    int iIndex = 0;
                    // Finds the focused stop. When none is focused, iTab and iIndex stay 0, so
                    // movement starts from the first entry.
                    for (int i = 0; i < Tabbers.Count; i++)
                    {
                        if (Tabbers[i].isFocussed)
                        {
                            iIndex = Tabbers[i].TabIndex;
                            iTab = i;
                        }
                    }

                    int iMax = Tabbers.Max(tb => { return tb.TabIndex; });

                    // Moves only while the focused TabIndex is below the highest. Example: with
                    // stops MenuButton (1), video 100 and video 101, and the menu button focused,
                    // Down focuses video 100 and scrolls to it; on video 101, Down does nothing.
                    if (iIndex < iMax)
                    {
                        Tabbers[iTab].UnFocus();
                        Tabbers[iTab + 1].Focus();

                        // Only video stops scroll the content into view.
                        if (Tabbers[iTab + 1].TabIndex >= 100)
                        {
                            ScrollToView(Tabbers[iTab + 1].BorderView, ContentBase);
                        }
                    }
                }
                else if (sKey == "DpadUp")
                {
                    int iTab = 0;
                    int iIndex = 0;
                    for (int i = 0; i < Tabbers.Count; i++)
                    {
                        if (Tabbers[i].isFocussed)
                        {
                            iIndex = Tabbers[i].TabIndex;
                            iTab = i;
                        }
                    }


                    int iMax = Tabbers.Max(tb => { return tb.TabIndex; });
                    int iMin = Tabbers.Min(tb => { return tb.TabIndex; });

                    // Moves to the previous list entry while the focused TabIndex is above the
                    // lowest, so from the first video it returns to the menu button and stops
                    // there.
                    if (iIndex > iMin)
                    {
                        Tabbers[iTab].UnFocus();
                        Tabbers[iTab - 1].Focus();

                        if (Tabbers[iTab - 1].TabIndex >= 100)
                        {
                            ScrollToView(Tabbers[iTab - 1].BorderView, ContentBase);
                        }
                    }
                }
                else if (sKey == "DpadLeft")
                {
                    int iTab = 0;
                    int iIndex = 0;
                    for (int i = 0; i < Tabbers.Count; i++)
                    {
                        if (Tabbers[i].isFocussed)
                        {
                            iIndex = Tabbers[i].TabIndex;
                            iTab = i;
                        }
                    }

                    int iMax = Tabbers.Max(tb => { return tb.TabIndex; });
                    int iMin = Tabbers.Min(tb => { return tb.TabIndex; });

                    // Left behaves exactly like Up, and Right behaves exactly like Down, because
                    // the grid has one column.
                    if (iIndex > iMin)
                    {
                        Tabbers[iTab].UnFocus();
                        Tabbers[iTab - 1].Focus();

                        if (Tabbers[iTab - 1].TabIndex >= 100)
                        {
                            ScrollToView(Tabbers[iTab - 1].BorderView, ContentBase);
                        }
                    }
                }
                else if (sKey == "DpadRight")
                {
                    int iTab = 0;
                    int iIndex = 0;
                    for (int i = 0; i < Tabbers.Count; i++)
                    {
                        if (Tabbers[i].isFocussed)
                        {
                            iIndex = Tabbers[i].TabIndex;
                            iTab = i;
                        }
                    }

                    int iMax = Tabbers.Max(tb => { return tb.TabIndex; });

                    if (iIndex < iMax)
                    {
                        Tabbers[iTab].UnFocus();
                        Tabbers[iTab + 1].Focus();

                        if (Tabbers[iTab + 1].TabIndex >= 100)
                        {
                            ScrollToView(Tabbers[iTab + 1].BorderView, ContentBase);
                        }
                    }
                }
                else if (sKey == "DpadCenter" || sKey == "Enter" || sKey == "ButtonSelect" || sKey == "MediaPlay")
                {
                    // Every focused stop runs its command with this page as the parameter. Video
                    // stops open the player; the menu stop goes back.
                    for (int i = 0; i < Tabbers.Count; i++)
                    {
                        Tabber tb = Tabbers[i];
                        if (tb.isFocussed)
                        {
                            tb.RunCommand.Execute(this);
                        }
                    }
                }
            }
            return true;
        }

        public void ScrollToView(View ChildView, ScrollView scrollView)
        {
            // The scroll is animated and not awaited, so the key handler returns at once while the
            // child moves to the top of the scroll view.
            scrollView.ScrollToAsync(ChildView, ScrollToPosition.Start, true);
        }

        public Command LaunchMenu
        {
            get { return new Command(() =>
                {
                    return;
                }); }
        }

        /// <summary>
        /// Opens the shared login popup. Unlike the login tap, it has no isClicked guard, and on
        /// close it refreshes only the login state, not the video list.
        /// </summary>
        public Command LaunchLogin
        {
            get
            {
                return new Command(() =>
                {
                    EventHandler onClosed = null;
                    onClosed = (sender, args) =>
                    {
                        _loginPopup.Disappearing -= onClosed;
                        CheckLoggedIn();
                    };
                    _loginPopup.Disappearing += onClosed;

                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushPopupAsync(_loginPopup);
                    });
                });
            }
        }

        /// <summary>
        /// Shows Login for guests and Logout for signed-in users. Sign-up and the credits label are
        /// hidden in both branches, and credits are fetched afterwards.
        /// </summary>
        public async void CheckLoggedIn()
        {
            if (appController.isLoggedIn)
            {
                // The user details are reloaded from stored settings on every call.
                appController.CurrentUser = Dalrero.Helpers.Settings.CurrentUserDetails;

                // A stored user without an ID is treated as logged out. Logout then calls back
                // here with isLoggedIn false, so the recursion ends after one step.
                if (appController.CurrentUser.iUserID == 0)
                {
                    Logout();
                    return;
                }

                LoginButton.IsVisible = false;
                SignupButton.IsVisible = false;
                LogoutButton.IsVisible = true;
                AvailableCredits.IsVisible = false;
            }
            else
            {
                LoginButton.IsVisible = true;
                SignupButton.IsVisible = false;
                LogoutButton.IsVisible = false;
                AvailableCredits.IsVisible = false;
            }

            CheckCurrentCredits();
        }

        public Command LaunchSignUp
        {
            get
            {
                // Pushes a new sign-up form each time, with no isClicked guard.
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                });
            }
        }

        /// <summary>
        /// Shows a farewell popup with the user's name before it is cleared, then resets the stored
        /// session data, including the stored user details, so the next CheckLoggedIn cannot
        /// restore the user.
        /// </summary>
        public void Logout()
        {
            string sMessage = string.Format("Cheers {0} {1}, have a great day.", appController.CurrentUser.sName, appController.CurrentUser.sSurname);
            var _MessagePopup = new PopupMessage(sMessage, false, false);
            Device.BeginInvokeOnMainThread(() => {
                Navigation.PushPopupAsync(_MessagePopup);
            });

            Dalrero.Helpers.Settings.CurrentUserUID = 0;
            Dalrero.Helpers.Settings.IsUserLoggedIn = false;
            Dalrero.Helpers.Settings.CurrentUserDetails = new UserDetails();
            Dalrero.Helpers.Settings.IsHDOn = false;
            appController.CurrentUser = new UserDetails();
            appController.isLoggedIn = false;

            CheckLoggedIn();
        }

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

        public Command LaunchBuyCredit
        {
            get
            {
                // Each read makes a new command that opens a fresh buy-credit popup with an empty
                // message.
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

                    string sSurname = "Jansen";
                    string sPassword = "aaaa";

                    string sTemp = "Dalrero";

                    Encrypter _encrypt = new Encrypter();
                    string sHash = _encrypt.Encrypt(sPassword, sSurname);
                });
            }
        }
    }
}

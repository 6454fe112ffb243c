/*
 * Builds the app's main screen: a header bar and a three-column grid of video tiles, both sized
 * from the screen dimensions, plus focus movement for remote-control keys. Each appearance runs
 * CheckConnection, which pings the server, shows the connection state and then calls
 * CheckFeaturedVideos to fetch either the featured list or a search result and lay it out.
 * PositionPage sizes the header, rebuilds the Tabbers focus list and calls CheckLoggedIn, which
 * toggles the account buttons, may open the login popup and refreshes the credit count. Several
 * flags are shared across these steps: isClicked lets one tap cause one navigation or popup,
 * isShowingLogin sends keys to the popup, and iLoadCounter keeps the spinner visible while any
 * load is running. KeyPressed relies on Tabbers having been filled by PositionPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Dalrero.Models;
using System.Net.Http;
using SlideOverKit;
using System.CodeDom.Compiler;


using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using XLabs.Forms.Controls;
using Dalrero.Helpers;

using FFImageLoading.Forms;



namespace Dalrero
{
    public partial class DalreroPage : MenuContainerPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound list that the refresh command clears and refills with timestamps.
        /// </summary>
        public ObservableCollection<string> Items { get; set; }

        /// <summary>
        /// Shared app state used throughout: connection and login flags, current user, credits,
        /// channel page and the sync service that performs every server call here.
        /// </summary>
        public AppController appController;

        /// <summary>
        /// Screen size with width forced to the longer side, set by PositionPage;
        /// CheckFeaturedVideos builds the grid only once both are above zero.
        /// </summary>
        public double dScreenWidth;
        public double dScreenHeight;

        /// <summary>
        /// Sets up only the collections, flags and login popup; it wires none of the taps, commands
        /// or slide menu that the AppController constructor sets up.
        /// </summary>
        public DalreroPage()
        {
            Items = new ObservableCollection<string>();
            InitializeComponent();
            isShowingLogin = false;
            isSearch = false;
            _loginPopup = new PopupLoginView(appController);
            iLoadCounter = 0;
            CurrentVideoList = new List<Video>();
            BindingContext = this;
        }

        /// <summary>
        /// One popup instance reused for every login showing; a close handler is attached each time
        /// it is pushed.
        /// </summary>
        PopupLoginView _loginPopup;


        /// <summary>
        /// Number of loads in flight; the spinner stays visible while this is above zero.
        /// </summary>
        int iLoadCounter;

        bool isBusy;
        ICommand refreshCommand;

        /// <summary>
        /// Holds the last list fetched by CheckFeaturedVideos.
        /// </summary>
        List<Video> CurrentVideoList;

        /// <summary>
        /// Gate that makes a tap or select open at most one screen or popup; it is cleared by
        /// OnAppearing, GoSearch and the login popup's close handlers.
        /// </summary>
        public bool isClicked;

        /// <summary>
        /// While true, KeyPressed forwards every key to the login popup instead of moving focus on
        /// the page.
        /// </summary>
        public bool isShowingLogin;

        /// <summary>
        /// Focus order for D-pad keys: header entries use indices 1, 3, 4 and 5, and video tiles
        /// use 100 plus their grid position. PositionPage replaces the list, and
        /// CheckFeaturedVideos removes and re-adds the tile entries.
        /// </summary>
        public List<Tabber> Tabbers;

        /// <summary>
        /// Set by GoSearch; it chooses between the search and featured lists and decides what a
        /// tile opens.
        /// </summary>
        public bool isSearch;
        public string sSearchText;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so repeated sets cause no
        /// extra notifications.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }



        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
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
        /// Re-entry is blocked by IsBusy. The returned task finishes before the list is filled: a
        /// one-shot timer, about one second later, adds 100 timestamps one minute apart starting
        /// now and only then clears IsBusy.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            Items.Clear();
            // Also re-runs the connection check, which in turn reloads the video grid.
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
        /// Waits one second, then fades the connection icon out over 500 ms; returning false makes
        /// the timer run only once.
        /// </summary>
        public void HideConnection()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                ConnectionImage.FadeTo(0, 500, null);

                return false;
            });
        }

        /// <summary>
        /// Starts an animated scroll that brings the child's top edge to the start of the view; it
        /// is not awaited.
        /// </summary>
        public void ScrollToView(View ChildView, ScrollView scrollView)
        {
            scrollView.ScrollToAsync(ChildView, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Always returns true. Keys go to the slide menu if it is open, otherwise to the login
        /// popup if it is showing, and only otherwise move focus through the page's Tabbers.
        /// </summary>
        public bool KeyPressed(string sKey)
        {
            bool bRetval = true;

            // Sorting by TabIndex makes neighbours in the list neighbours in tab order, for
            // example 1, 3, 4, 5, 100, 101 and so on.
            List<Tabber> tabList = Tabbers.OrderBy(tb => tb.TabIndex).ToList();

            if (SlideMenu.IsShown)
            {
                ((MenuView)SlideMenu).KeyPressed(sKey);
            }
            else if (isShowingLogin)
            {

                _loginPopup.KeyPressed(sKey);

            }
            else
            {

                // The scan keeps the last focused entry. If nothing is focused, both values stay
                // 0: with a lowest index of 1, Down then unfocuses entry 0 and focuses entry 1.
                if (sKey == "DpadDown")
                {
                    int iSelected = 0;
                    int iCurIndex = 0;

                    for (int ix = 0; ix < tabList.Count; ix++)
                    {
                        if (tabList[ix].isFocussed)
                        {
                            iCurIndex = tabList[ix].TabIndex;
                            iSelected = ix;
                        }
                    }

                    int iMaxIndex = tabList.Max(tb => tb.TabIndex);

                    // Focus moves only while the current index is below the highest, so Down on
                    // the last tile does nothing.
                    if (iCurIndex < iMaxIndex)
                    {
                        tabList[iSelected].UnFocus();
                        tabList[iSelected + 1].Focus();
                        // The search box loses native keyboard focus whenever focus moves to any
                        // entry other than the search box.
                        if (tabList[iSelected + 1].sName != "SearchBarEntry")
                        {
                            SearchBarEntry.Unfocus();
                        }

                        // Indices of 100 and above are video tiles. For example, Down from
                        // LogoutButton (5) highlights tile 100 and scrolls ContentBase to it.
                        if (tabList[iSelected + 1].TabIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected + 1].TabFeature;
                            fc.SetFocused();
                            ScrollToView(tabList[iSelected + 1].TabFeature.Content, ContentBase);
                        }

                        // When focus leaves a tile, that tile's highlight is removed.
                        if (iCurIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected].TabFeature;
                            fc.SetUnFocused();

                        }
                    }
                }
                else if (sKey == "DpadUp")
                {
                    int iSelected = 0;
                    int iCurIndex = 0;

                    for (int ix = 0; ix < tabList.Count; ix++)
                    {
                        if (tabList[ix].isFocussed)
                        {
                            iCurIndex = tabList[ix].TabIndex;
                            iSelected = ix;
                        }
                    }

                    int iMaxIndex = tabList.Max(tb => tb.TabIndex);
                    int iMinIndex = tabList.Min(tb => tb.TabIndex);

                    if (iCurIndex > iMinIndex)
                    {
                        tabList[iSelected].UnFocus();
                        tabList[iSelected - 1].Focus();
                        if (tabList[iSelected - 1].sName != "SearchBarEntry")
                        {
                            SearchBarEntry.Unfocus();
                        }

                        if (tabList[iSelected - 1].TabIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected - 1].TabFeature;
                            fc.SetFocused();
                            ScrollToView(tabList[iSelected - 1].TabFeature.Content, ContentBase);
                        }

                        if (iCurIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected].TabFeature;
                            fc.SetUnFocused();

                        }
                    }

                }
                else if (sKey == "DpadLeft")
                {
                    int iSelected = 0;
                    int iCurIndex = 0;

                    for (int ix = 0; ix < tabList.Count; ix++)
                    {
                        if (tabList[ix].isFocussed)
                        {
                            iCurIndex = tabList[ix].TabIndex;
                            iSelected = ix;
                        }
                    }

                    int iMaxIndex = tabList.Max(tb => tb.TabIndex);
                    int iMinIndex = tabList.Min(tb => tb.TabIndex);

                    if (iCurIndex > iMinIndex)
                    {
                        tabList[iSelected].UnFocus();
                        tabList[iSelected - 1].Focus();
                        if (tabList[iSelected - 1].sName != "SearchBarEntry")
                        {
                            SearchBarEntry.Unfocus();
                        }

                        if (tabList[iSelected - 1].TabIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected - 1].TabFeature;
                            fc.SetFocused();
                            ScrollToView(tabList[iSelected - 1].TabFeature.Content, ContentBase);
                        }

                        if (iCurIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected].TabFeature;
                            fc.SetUnFocused();
                        }
                    }
                }
                else if (sKey == "DpadRight")
                {
                    int iSelected = 0;
                    int iCurIndex = 0;

                    for (int ix = 0; ix < tabList.Count; ix++)
                    {
                        if (tabList[ix].isFocussed)
                        {
                            iCurIndex = tabList[ix].TabIndex;
                            iSelected = ix;
                        }
                    }

                    int iMaxIndex = tabList.Max(tb => tb.TabIndex);

                    if (iCurIndex < iMaxIndex)
                    {
                        tabList[iSelected].UnFocus();
                        tabList[iSelected + 1].Focus();
                        if (tabList[iSelected + 1].sName != "SearchBarEntry")
                        {
                            SearchBarEntry.Unfocus();
                        }

                        if (tabList[iSelected + 1].TabIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected + 1].TabFeature;
                            fc.SetFocused();
                            ScrollToView(tabList[iSelected + 1].TabFeature.Content, ContentBase);
                        }

                        if (iCurIndex >= 100)
                        {
                            FeatureView fc = tabList[iSelected].TabFeature;
                            fc.SetUnFocused();

                        }
                    }
                }
                else if (sKey == "DpadCenter" || sKey == "Enter" || sKey == "ButtonSelect" || sKey == "MediaPlay")
                {

                    // Any of the four activation keys runs the RunCommand of every focused entry,
                    // passing this page as the parameter.
                    for (int ix = 0; ix < tabList.Count; ix++)
                    {
                        Tabber t = tabList[ix];
                        if (t.isFocussed)
                        {
                            t.RunCommand.Execute(this);
                        }
                    }
                }
            }
            return bRetval;
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this class's event for the given property; does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public DalreroPage(AppController vappCntrl)
        {
            // BindingContext and appController are set before InitializeComponent. The popup is
            // created after InitializeComponent, so it receives the controller, and the gestures
            // below attach to controls that InitializeComponent creates.
            Items = new ObservableCollection<string>();

            isSearch = false;

            iLoadCounter = 0;

            CurrentVideoList = new List<Video>();

            BindingContext = this;

            appController = vappCntrl;


            InitializeComponent();
            _loginPopup = new PopupLoginView(appController);

            NavigationPage.SetHasNavigationBar(this, false);

            // One recognizer is shared by the menu button and the logo; it opens the slide menu
            // and loads the channel page stored on the controller.
            TapGestureRecognizer GoMenu = new TapGestureRecognizer();
            GoMenu.Tapped += (s, e) =>
            {
                ShowMenu();
                ((MenuView)SlideMenu).GetChannelList(appController.iChannelPage);
            };
            GoMenu.NumberOfTapsRequired = 1;
            MenuButton.GestureRecognizers.Add(GoMenu);
            LogoName.GestureRecognizers.Add(GoMenu);

            TapGestureRecognizer GoLogin = new TapGestureRecognizer();
            GoLogin.Tapped += (s, e) =>
            {

                // Ignored while another tap's popup or navigation is still pending.
                if (isClicked==false)
                {
                    isClicked = true;
                    // Same close handling as in CheckLoggedIn: the handler runs on the next close
                    // only, and the isClicked check limits the reset and reload to one run.
                    EventHandler onClosed = null;
                    onClosed = (object sender, System.EventArgs ee) =>
                    {
                        _loginPopup.Disappearing -= onClosed;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (isClicked == true)
                                {
                                    isClicked = false;
                                    isShowingLogin = false;
                                    PositionPage();
                                    CheckFeaturedVideos();
                                }
                            });
                        });
                    };
                    _loginPopup.Disappearing += onClosed;

                    // Set before the push, so keys go to the popup from the moment it opens.
                    isShowingLogin = true;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushPopupAsync(_loginPopup);
                    });

                }
            };
            GoLogin.NumberOfTapsRequired = 1;
            LoginButton.GestureRecognizers.Add(GoLogin);

            TapGestureRecognizer GoSignup = new TapGestureRecognizer();
            GoSignup.Tapped += (s, e) =>
            {

                // isClicked stays true after the signup screen is pushed until OnAppearing clears
                // it when this page shows again.
                if (isClicked == false)
                {
                    isClicked = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                    
                }
            };
            GoSignup.NumberOfTapsRequired = 1;
            SignupButton.GestureRecognizers.Add(GoSignup);

            TapGestureRecognizer GoLogout = new TapGestureRecognizer();
            GoLogout.Tapped += (s, e) =>
            {
                // Clears the stored login and controller user, then CheckLoggedIn takes the
                // logged-out path, which shows the login button and opens the login popup. Unlike
                // Logout, this path shows no farewell message and leaves
                // Settings.CurrentUserDetails as it is.
                Settings.CurrentUserUID = 0;
                Settings.IsUserLoggedIn = false;
                Settings.IsHDOn = false;

                appController.CurrentUser = new UserDetails();

                appController.isLoggedIn = false;

                CheckLoggedIn();
            };
            GoLogout.NumberOfTapsRequired = 1;
            LogoutButton.GestureRecognizers.Add(GoLogout);

            // Each of these property getters builds a new Command every time it is read.
            AvailableCredits.Command = LaunchBuyCredit;

            SearchGlass.Command = GoSearch;



            // Assigned after InitializeComponent; the tap handlers and KeyPressed cast it back to
            // MenuView.
            SlideMenu = new MenuView(appController);

        }



        public Command GoSearch
        {
            get
            {
                // An empty or null box leaves search mode, so the featured list comes back.
                // Whitespace-only text is neither empty nor null, so isSearch becomes true with an
                // empty trimmed term.
                return new Command(() =>
                {
                    GetTabber("SearchGlass").UnFocus();

                    if (SearchBarEntry.Text == null || SearchBarEntry.Text == "")
                    {
                        isSearch = false;
                        sSearchText = "";
                    }
                    else
                    {
                        isSearch = true;
                        sSearchText = SearchBarEntry.Text.Trim();
                    }
                    // Reopens the gate so tiles from the new results can be opened.
                    isClicked = false;

                    // CheckConnection ends by calling CheckFeaturedVideos, so the grid reloads
                    // with the new search settings.
                    CheckConnection();

                    PositionPage();
                });
            }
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

            // The base call is queued on the main thread instead of running inline.
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnDisappearing();
            });


        }


        protected override void OnAppearing()
        {
            // Runs each time the page returns to the screen, for example from signup, the player
            // or a video list: it clears the gate, checks the connection again and lays out the
            // page.
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnAppearing();

                isClicked = false;

                CheckConnection();

                PositionPage();
            });

        }

        public void PositionPage()
        {
            // A new list drops the old tile entries as well; CheckFeaturedVideos adds the tiles
            // back when its list arrives.
            Tabbers = new List<Tabber>();

            Double dheight = App.ScreenHeight;
            Double dWidth = App.ScreenWidth;


            // Width and height are swapped when needed so width is the longer side. For a reported
            // 1080×1920, dheight becomes 1080; the header is then 162 high and the menu button is
            // 151.2 high and (int)(151.2×1.687) = 255 wide.
            if (dWidth < dheight)
            {
                dheight = App.ScreenWidth;
                dWidth = App.ScreenHeight;
            }

            dScreenWidth = dWidth;
            dScreenHeight = dheight;

            MenuBack.HeightRequest = dheight * 0.15;

            MenuButton.HeightRequest = dheight * 0.14;
            MenuButton.WidthRequest = (int) (dheight * 0.14 * 1.687);
            MenuButton.Source = "menu.png";

            LogoName.HeightRequest = dheight * 0.14;
            LogoName.WidthRequest = (int)(dheight * 0.14 * 3.41);
            LogoName.Source = "bwatcha.png";

            SearchGlass.WidthRequest = dheight * 0.14;
            SearchGlass.HeightRequest = dheight * 0.14;
            SearchGlass.Source = "search.png";

            SearchBarEntry.TextColor = Color.White;
            SearchBarEntry.HeightRequest = dheight * 0.14;
            SearchBarEntry.WidthRequest = dWidth * 0.19;
            SearchBarEntry.FontSize = dheight * 0.035;

            LoginButton.HeightRequest = dheight * 0.14;
            LoginButton.WidthRequest = dWidth * 0.13;

            SignupButton.HeightRequest = dheight * 0.14;
            SignupButton.WidthRequest = dWidth * 0.13;

            LogoutButton.HeightRequest = dheight * 0.14;
            LogoutButton.WidthRequest = dWidth * 0.13;


            AvailableCredits.FontSize = dheight * 0.035;
            AvailableCredits.HeightRequest = dheight * 0.14;
            AvailableCredits.WidthRequest = dWidth * 0.13;
            // Shows the cached credit count; CheckCurrentCredits replaces it once the server
            // answers.
            AvailableCredits.Text = appController.iCurrentCredits.ToString() + "\r\n Credits";

            // When logged out, this opens the login popup, so every layout pass while logged out
            // shows it.
            CheckLoggedIn();

            indLoading.HeightRequest = dheight * 0.14;
            indLoading.WidthRequest = dheight * 0.14;

            // Starting heights only; CheckFeaturedVideos resizes these to fit the number of rows.
            ContentVertical.HeightRequest = dheight + dheight * 0.5;
            FeaturedBase.HeightRequest = dheight;
            FeaturedGrid.HeightRequest = dheight;


            ErrorLayout.HeightRequest = dheight*0.05;
            ErrorLabel.HeightRequest = dheight*0.05;
           

            ErrorLayout.IsVisible = false;
            ErrorLabel.IsVisible = false;

            BaseLayout.IsTabStop = false;

            MenuBack.IsTabStop = false;

            MenuButton.IsTabStop = true;
            MenuButton.TabIndex = 1;
            // KeyPressed uses the Tabber indices, not the controls' own TabIndex values, which
            // differ here.
            Tabbers.Add(new Tabber("MenuButton",1, MenuButtonBorder));

            LogoName.IsTabStop = false;

            SearchGlass.IsTabStop = true;

            SearchBarEntry.IsTabStop = true;
            Tabber tb1 = new Tabber("SearchBarEntry", 3, SearchBarBorder);
            // Selecting the search entry gives the text box native focus so it can be typed into.
            tb1.RunCommand = new Command( (object obj) =>
            {
                SearchBarEntry.Focus();
            });
            Tabbers.Add(tb1);

            Tabber tb2 = new Tabber("SearchGlass", 4, SearchButtonBorder);
            tb2.RunCommand = GoSearch;
            Tabbers.Add(tb2);

            Spacer.IsTabStop = false;

            LoadingIndicators.IsTabStop = false;

            ConnectionImage.IsTabStop = false;

            indLoading.IsTabStop = false;


            // LoginButton gets no Tabber entry, so the D-pad cannot reach it; the logout entry is
            // added whether or not that button is visible.
            LoginButton.IsTabStop = true;
            LoginButton.TabIndex = 2;

            SignupButton.IsTabStop = false;


            LogoutButton.IsTabStop = true;
            LogoutButton.TabIndex = 3;
            Tabbers.Add(new Tabber("LogoutButton", 5, LogoutButtonBorder));

            AvailableCredits.IsTabStop = false;

            PullToRefresh.IsTabStop = false;

            ContentBase.IsTabStop = false;
            ContentVertical.IsTabStop = false;


            ErrorLayout.IsTabStop = false;

            ErrorLabel.IsTabStop = false;

            FeaturedBase.IsTabStop = false;

            FeaturedGrid.IsTabStop = false;


            // Each layout pass puts focus back on the menu button.
            MenuButton.Focus();
            GetTabber("MenuButton").Focus();

            GetTabber("MenuButton").RunCommand = new Command(HandleActionMenuButton);


            GetTabber("LogoutButton").RunCommand = new Command(HandleActionLogoutButton);

        }

        private void HandleActionMenuButton(object obj)
        {
            ShowMenu();
            ((MenuView)SlideMenu).GetChannelList(appController.iChannelPage);
        }

        private void HandleActionLogoutButton(object obj)
        {
            Logout();
        }


        public Tabber GetTabber(string sName)
        {
            // Scans the whole list, so the last entry with a matching name wins. If none matches,
            // it returns a new Tabber that is not in the list, and changes to it have no effect on
            // focus.
            Tabber tbr = new Tabber();
            for(int ix = 0;ix<Tabbers.Count;ix++)
            {
                if (Tabbers[ix].sName==sName)
                {
                    tbr = Tabbers[ix];
                }
            }

            return tbr;
        }

        public FeatureView GetGridFeature(Video vVid, double ScreenWidth, double ScreenHeight, bool isFirst = false, int iTabIndex = 0)
        {
            FeatureView fv = new FeatureView();

            // Each tile is 0.32 of the width by 0.3 of the height; on 1920×1080 that is 614.4×324.
            Double Height = ScreenHeight * 0.3;
            Double Width = ScreenWidth * 0.32;

            fv.SetContainer(Color.FromRgb(0, 0, 0), Width, Height);
            fv.SetChannelName(vVid.sChannelName, ScreenHeight * 0.05, ScreenHeight * 0.035, Color.White);
            fv.SetVideoNameLabel(vVid.sVideoTitle, ScreenHeight * 0.05, ScreenHeight * 0.035, Color.White);
            fv.SetDateLabel((vVid.tLiveTime.ToString("yyyy/MM/dd")), ScreenHeight * 0.04, ScreenHeight * 0.025, Color.White);
            fv.SetThumbNailImage(appController.sSync.sImagePath + vVid.sThumbnail);
            fv.SetCanView(vVid.isCanView);

            // Live is checked first and shown in red, on-demand in green, and anything else in
            // black as scheduled.
            if (vVid.isLive)
            {
                fv.SetStateImage("live.png");
                fv.SetTopBar(ScreenWidth * 0.32, ScreenHeight * 0.043, Color.FromRgba(0, 0, 0, 200), Color.Red);
                fv.SetBottomBar(ScreenWidth * 0.32, ScreenHeight * 0.055, Color.FromRgba(0, 0, 0, 200), Color.Red);
            }
            else if (vVid.isOnDemand)
            {
                fv.SetStateImage("recorded.png");
                fv.SetTopBar(ScreenWidth * 0.32, ScreenHeight * 0.043, Color.FromRgba(0, 0, 0, 200), Color.Green);
                fv.SetBottomBar(ScreenWidth * 0.32, ScreenHeight * 0.055, Color.FromRgba(0, 0, 0, 200), Color.Green);
            }
            else
            {
                fv.SetStateImage("scheduled.png");
                fv.SetTopBar(ScreenWidth * 0.32, ScreenHeight * 0.043, Color.FromRgba(0, 0, 0, 200), Color.Black);
                fv.SetBottomBar(ScreenWidth * 0.32, ScreenHeight * 0.055, Color.FromRgba(0, 0, 0, 200), Color.Black);
            }

            TapGestureRecognizer tapc = new TapGestureRecognizer();
            tapc.Tapped += (object sender, EventArgs e) =>
            {
                if (isClicked==false)
                {
                    isClicked = true;

                    // Search results open the player for that video directly; featured tiles open
                    // the video list of the video's channel.
                    if (isSearch)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushAsync(new PlayerScreen(appController, vVid));
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushAsync(new VideoListPage(appController, vVid.iChannelID, new Channel()));
                        });
                    }
                }
            };
            tapc.NumberOfTapsRequired = 1;

            fv.SetImageTap(tapc);

            fv.IsTabStop = true;
            // Named by the video ID; adding it to Tabbers is a side effect, so this must run only
            // once per tile for each grid rebuild.
            Tabber tb = new Tabber(vVid.iID.ToString(), iTabIndex, null);

            tb.TabFeature = fv;

            // Mirrors the tap handler, so remote select and touch lead to the same screen.
            tb.RunCommand = new Command((object obj) =>
            {
                if (isClicked == false)
                {
                    isClicked = true;

                    if (isSearch)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushAsync(new PlayerScreen(appController, vVid));
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PushAsync(new VideoListPage(appController, vVid.iChannelID, new Channel()));
                        });
                    }
                }
            });

            Tabbers.Add(tb);

            return fv;

        }



        private void StartLoading()
        {
            // Only the first start shows the spinner and only the last stop hides it, so each
            // StartLoading must be matched by exactly one StopLoading.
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




        /// <summary>
        /// Async void, so callers cannot await it or see its errors. It stores the connection
        /// result and the clock offset, updates the connection icon and error bar, then reloads the
        /// grid.
        /// </summary>
        private async void CheckConnection()
        {
            StartLoading();

            ConnectionResult cRes = await appController.sSync.IsConnected();
            
            appController.isConnected = cRes.IsSuccess;

            DateTime dtNow = DateTime.Now;

            DateTime dtServer = cRes.ServerDateTime;


            double dMinutes = (dtNow - dtServer).TotalMinutes;

            // Gives local time minus server time in hours, rounded to one decimal: local 14:30
            // against server 12:00 is 150 minutes, which gives 2.5.
            appController.dTimeDifference = Math.Round(dMinutes/60f,1);

            if (appController.isConnected)
            {
                PFResult pfRes = await appController.sSync.IsShowPF();

                // This only ever sets the flag to true; nothing here sets it back to false.
                if (pfRes.IsShow)
                {
                    appController.isShowPF = true;
                }

                await ConnectionImage.FadeTo(1, 100);
                ConnectionImage.Source = "connyes.png";
                ErrorLayout.IsVisible = false;
                ErrorLabel.IsVisible = false;
                ErrorLabel.Text = "";
                // The icon fades out only after success, so the failure icon stays on screen.
                HideConnection();

            }
            else
            {
                await ConnectionImage.FadeTo(1, 100);
                ConnectionImage.Source = "connno.png";
                ErrorLayout.IsVisible = true;
                ErrorLabel.IsVisible = true;
                // Pulling down runs RefreshCommand, which calls this check again.
                ErrorLabel.Text = "⇣  Cannot connect to the server. Pull to refresh.  ⇣";
            }

            // Stops before CheckFeaturedVideos, which starts and stops its own load.
            StopLoading();

            CheckFeaturedVideos();
        }


        private async void CheckCurrentCredits()
        {
            // Asks the server only when both connected and logged in; otherwise the label keeps
            // its previous text.
            if (appController.isConnected && appController.isLoggedIn)
            {
                StartLoading();

                appController.iCurrentCredits = await appController.sSync.GetCredits(appController.CurrentUser.iUserID);
                AvailableCredits.Text = appController.iCurrentCredits.ToString() + "\r\n Credits";

                StopLoading();
            }
           
        }

        private async void CheckFeaturedVideos()
        {
            // Tile entries are removed first, even when offline, so offline no tile is in the
            // focus order.
            Tabbers.RemoveAll(tb => tb.TabIndex >= 100);

            if (appController.isConnected)
            {

                StartLoading();

                List<Video> FeaturedVidList = new List<Video>();

                if (isSearch)
                {
                    FeaturedVidList = await appController.sSync.GetSearchListOfVideos(appController.CurrentUser.iUserID, sSearchText);
                }
                else
                {
                    FeaturedVidList = await appController.sSync.GetFeaturedListOfVideos(appController.CurrentUser.iUserID);
                }

                CurrentVideoList = FeaturedVidList;

                FeaturedGrid.Children.Clear();

                // Three columns. iYAxis counts full rows: 7 videos give 2 full rows with 1 left
                // over, so iYAxis + 1 = 3 rows are defined and the height is 0.32×h×4, which is
                // 1382.4 for h = 1080.
                int iXAxis = 3;
                
                int iYAxis = FeaturedVidList.Count / iXAxis;
                int irem = FeaturedVidList.Count - iYAxis * iXAxis;

                FeaturedGrid.HeightRequest = dScreenHeight * 0.32 * (iYAxis + 2);
                FeaturedBase.HeightRequest = dScreenHeight * 0.32 * (iYAxis + 2);
                ContentVertical.HeightRequest = dScreenHeight * 0.5 + dScreenHeight * 0.32 * (iYAxis + 2);


                if (dScreenHeight > 0 && dScreenWidth > 0)
                {



                    RowDefinitionCollection RowCollection = new RowDefinitionCollection();
                    for (int y = 0; y < iYAxis + 1; y++)
                    {
                        RowDefinition rd = new RowDefinition();
                        rd.Height = new GridLength(dScreenHeight * 0.3, GridUnitType.Absolute);
                        RowCollection.Add(rd);
                    }

                    ColumnDefinitionCollection ColumnCollection = new ColumnDefinitionCollection();
                    for (int x = 0; x < iXAxis; x++)
                    {
                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new GridLength(dScreenWidth * 0.32, GridUnitType.Absolute);
                        ColumnCollection.Add(cd);
                    }

                    FeaturedGrid.RowDefinitions = RowCollection;
                    FeaturedGrid.ColumnDefinitions = ColumnCollection;
                    for (int ix = 0; ix < FeaturedVidList.Count; ix++)
                    {



                        int iTotal = FeaturedVidList.Count;
                        // A tile's position gives its cell and its tab index: ix 4 is row 1,
                        // column 1, with tab index 104.
                        int iRow = ix / iXAxis;
                        int iCol = ix - iRow * iXAxis;

                        bool isFirst = false;

                        if (ix == 0)
                        {
                            isFirst = true;
                        }

                        FeaturedGrid.Children.Add(GetGridFeature(FeaturedVidList[ix], dScreenWidth, dScreenHeight, isFirst, ix + 100), iCol, iRow);



                    }
                }

                StopLoading();
            }


        }

        public Command LaunchMenu
        {
            get
            {
                // Opens the menu without loading the channel list, unlike the menu button tap.
                return new Command(() =>
                {
                    ShowMenu();
                });
            }
        }

       
        public Command LaunchLogin
        {
            get
            {
                // Opens the login popup like the login tap, but without first checking the
                // isClicked gate.
                return new Command(() =>
                {
                    isClicked = true;

                    EventHandler onClosed = null;
                    onClosed = (object sender, System.EventArgs e) =>
                    {
                        _loginPopup.Disappearing -= onClosed;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (isClicked == true)
                            {
                                isClicked = false;
                                isShowingLogin = false;
                                PositionPage();
                                CheckFeaturedVideos();
                            }
                        });
                    };
                    _loginPopup.Disappearing += onClosed;
                    isShowingLogin = true;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushPopupAsync(_loginPopup);
                    });
                });
            }

        }

        /// <summary>
        /// When logged in, reloads the user from Settings and logs out if the stored user ID is 0,
        /// after which Logout calls this method again on the logged-out path. When logged out, it
        /// opens the login popup on every call. The credit label is hidden on both paths.
        /// </summary>
        public async void CheckLoggedIn()
        {
            if (appController.isLoggedIn == true)
            {

                appController.CurrentUser = Settings.CurrentUserDetails;
                if (appController.CurrentUser.iUserID==0)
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




                isClicked = true;

                // Each handler runs on the next close only and then removes itself. Where the popup
                // was opened twice, the isClicked check lets only the first one reset state and
                // reload.
                EventHandler onClosed = null;
                onClosed = (object sender, System.EventArgs e) =>
                {
                    _loginPopup.Disappearing -= onClosed;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isClicked == true)
                        {
                            isClicked = false;
                            isShowingLogin = false;
                            PositionPage();
                            CheckFeaturedVideos();
                        }
                    });
                };
                _loginPopup.Disappearing += onClosed;
                isShowingLogin = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushPopupAsync(_loginPopup);
                });




            }

            // Runs on both paths, but makes a server call only when logged in.
            CheckCurrentCredits();
        }

        public Command LaunchSignUp
        {
            get
            {
                return new Command(() =>
                {

                    // Pushes the signup screen with no isClicked gate, so repeated taps can push
                    // it more than once.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new SignupForm(appController));
                    });
                });
            }

        }

        public void Logout()
        {
            // The farewell message is built before the user is cleared, so it uses the current
            // name.
            GetTabber("LogoutButton").UnFocus();

            String sMessage = String.Format("Cheers {0} {1}, have a great day.", appController.CurrentUser.sName, appController.CurrentUser.sSurname);

            PopupMessage pop = new PopupMessage(sMessage, false, false);
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushPopupAsync(pop);
            });


            // Clears both the stored settings and the controller, then CheckLoggedIn takes the
            // logged-out path and opens the login popup.
            Settings.CurrentUserUID = 0;
            Settings.IsUserLoggedIn = false;
            Settings.CurrentUserDetails = new UserDetails();
            Settings.IsHDOn = false;

            appController.CurrentUser = new UserDetails();

            appController.isLoggedIn = false;

            CheckLoggedIn();
        }

        public Command LaunchLogout
        {
            get
            {
                // Exposes Logout as a bindable command.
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
                return new Command(() =>
                {
                    // A new popup is built each time; when it closes, login state, credits and the
                    // grid are all refreshed.
                    PopupBuyCred popBuy = new PopupBuyCred("",false,false,appController);
                    // This handler belongs only to this popup instance, so handlers do not pile up.
                    popBuy.Disappearing += (object sender, System.EventArgs e) =>
                    {
                        CheckLoggedIn();
                        CheckFeaturedVideos();
                    };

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
                    String sID;
                    String sPassword;
                    String sSalt;

                    sID = "Quavitec";
                    sPassword = "<password>";
                    sSalt = "Dalrero";

                    Encrypter enc = new Encrypter();
                    String sHash = enc.Encrypt(sPassword, sID);

                });
            }
        }
    }
}

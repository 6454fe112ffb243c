/*
 * Builds and drives a full-screen slide-in menu that shows one page of channels and is steered by
 * remote-control keys. GetChannelList fetches a page through appController and stores the page
 * number and page count there. It then calls SetGrid, which rebuilds the view as a logo row, a
 * back/next bar, one row per channel and a second bar. SetGrid also fills Tabbers in ascending
 * TabIndex order, and KeyPressed moves focus by position in that list. Paging taps and commands
 * call GetChannelList again, so each page change clears and rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SlideOverKit;
using Xamarin.Forms.Xaml;
using Dalrero.Models;

namespace Dalrero
{
    public partial class MenuView : SlideMenuView
    {
        /// <summary>
        /// Shared paging state: the current page, page count and channel list that GetChannelList
        /// writes and SetGrid reads.
        /// </summary>
        public AppController appController;

        /// <summary>
        /// Created in code so SetGrid can place it in each newly built logo row, which means the
        /// constructor must run before SetGrid.
        /// </summary>
        public ActivityIndicator LoadChannelsInd;

        /// <summary>
        /// Focusable entries in navigation order. It is null until the first GetChannelList call
        /// and is emptied at the start of each load.
        /// </summary>
        public List<Tabber> Tabbers;

        public MenuView(AppController appCont)
        {
            appController = appCont;
            InitializeComponent();
            IsFullScreen = true;
            WidthRequest = 230;
            MenuOrientations = MenuOrientation.LeftToRight;
            BackgroundColor = Color.FromRgba(51, 51, 51, 255);
            // The dimmed layer behind the menu is black at alpha 150 of 255, so the page
            // underneath shows through.
            BackgroundViewColor = Color.FromRgba(0, 0, 0, 150);
            LoadChannelsInd = new ActivityIndicator();
            LoadChannelsInd.Color = Color.White;
            LoadChannelsInd.WidthRequest = 20;
        }

        /// <summary>
        /// Handles one remote key and returns true for every key, including keys it ignores.
        /// </summary>
        public bool KeyPressed(String sKey)
        {
            // While a page of channels loads, or when the service gave none, there is no entry to
            // move between: Left and Right still close the menu, the other keys do nothing.
            if (Tabbers == null || Tabbers.Count == 0)
            {
                if (sKey == "DpadLeft" || sKey == "DpadRight")
                {
                    HideWithoutAnimations();
                }
                return true;
            }

            if (sKey == "DpadDown")
            {
                // Finds the focused entry. If several are focused the last one wins, and if none
                // is, index 0 and TabIndex 0 are used.
                var iCount = 0;
                var iTabIndex = 0;
                for (int i = 0; i < Tabbers.Count; i++)
                {
                    if (Tabbers[i].isFocussed)
                    {
                        iTabIndex = Tabbers[i].TabIndex;
                        iCount = i;
                    }
                }
                var iMax = Tabbers.Max(tb => tb.TabIndex);
                // Focus moves only while the current entry is below the largest TabIndex. Example:
                // with entries 2, 101, 102 and 1001 and focus on 102, Down focuses 1001 and takes
                // the row styling off 102, while on 1001 nothing happens.
                if (iTabIndex < iMax)
                {
                    Tabbers[iCount].UnFocus();
                    Tabbers[iCount + 1].Focus();
                    var iNextTabIndex = Tabbers[iCount + 1].TabIndex;
                    // Only channel rows (TabIndex 100 to 999) get row styling and a scroll into
                    // view; the back and next entries get only Tabber.Focus and UnFocus here.
                    if (iNextTabIndex >= 100 && iNextTabIndex < 1000)
                    {
                        var mcThis = Tabbers[iCount + 1].TabMenu;
                        mcThis.SetFocused();
                        ScrollToView(Tabbers[iCount + 1].vOtherView, scrView);
                    }
                    if (iTabIndex >= 100 && iTabIndex < 1000)
                    {
                        var mcThis = Tabbers[iCount].TabMenu;
                        mcThis.SetUnFocused();
                    }
                }

            }
            else if (sKey == "DpadUp")
            {
                var iCount = 0;
                var iTabIndex = 0;
                for (int i = 0; i < Tabbers.Count; i++)
                {
                    if (Tabbers[i].isFocussed)
                    {
                        iTabIndex = Tabbers[i].TabIndex;
                        iCount = i;
                    }
                }
                var iMax = Tabbers.Max(tb => tb.TabIndex);
                var iMin = Tabbers.Min(tb => tb.TabIndex);
                // Mirrors Down but stops at the smallest TabIndex, so Up on the first entry leaves
                // focus where it is.
                if (iTabIndex > iMin)
                {
                    Tabbers[iCount].UnFocus();
                    Tabbers[iCount - 1].Focus();
                    var iNextTabIndex = Tabbers[iCount - 1].TabIndex;
                    if (iNextTabIndex >= 100 && iNextTabIndex < 1000)
                    {
                        var mcThis = Tabbers[iCount - 1].TabMenu;
                        mcThis.SetFocused();
                        ScrollToView(Tabbers[iCount - 1].vOtherView, scrView);
                    }
                    if (iTabIndex >= 100 && iTabIndex < 1000)
                    {
                        var mcThis = Tabbers[iCount].TabMenu;
                        mcThis.SetUnFocused();
                    }
                }

            }
            else if (sKey == "DpadLeft")
            {
                var iCount = 0;
                var iTabIndex = 0;
                for (int i = 0; i < Tabbers.Count; i++)
                {
                    if (Tabbers[i].isFocussed)
                    {
                        iTabIndex = Tabbers[i].TabIndex;
                        iCount = i;
                    }
                }
                // Left and Right both clear focus on the current entry and close the menu; neither
                // moves between entries.
                Tabbers[iCount].UnFocus();
                HideWithoutAnimations();
            }
            else if (sKey == "DpadRight")
            {
                var iCount = 0;
                var iTabIndex = 0;
                for (int i = 0; i < Tabbers.Count; i++)
                {
                    if (Tabbers[i].isFocussed)
                    {
                        iTabIndex = Tabbers[i].TabIndex;
                        iCount = i;
                    }
                }
                Tabbers[iCount].UnFocus();
                HideWithoutAnimations();
            }
            else if (sKey == "DpadCenter" || sKey == "Enter" || sKey == "ButtonSelect" || sKey == "MediaPlay")
            {
                // Runs RunCommand for each entry marked focused, passing this menu as the
                // parameter.
                for (int i = 0; i < Tabbers.Count; i++)
                {
                    var tbThis = Tabbers[i];
                    if (tbThis.isFocussed)
                    {
                        tbThis.RunCommand.Execute(this);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Loads page iPage and rebuilds the menu. It is async void, so a tap handler or command
        /// that calls it returns before the page arrives.
        /// </summary>
        public async void GetChannelList(int iPage)
        {
            // Emptied before the await so KeyPressed treats the menu as having no entries until
            // SetGrid refills it.
            Tabbers = new List<Tabber>();
            LoadChannelsInd.IsVisible = true;
            LoadChannelsInd.IsRunning = true;
            // Paging taps and commands compute their target page from this stored value.
            appController.iChannelPage = iPage;
            appController.ChannelList = await appController.sSync.GetListOfChannels(appController.CurrentUser.iUserID, iPage);
            // Gets the page count from the total on the first channel, at ten per page. For
            // example, 25 channels gives (24 / 10) + 1 = 3 pages, and 20 gives 2. No channels
            // (none, or the service could not be reached) leaves one page.
            appController.iChannelMaxPage = appController.ChannelList.Count == 0 ? 1 : ((appController.ChannelList[0].iMaxChannels - 1) / 10) + 1;
            LoadChannelsInd.IsVisible = false;
            LoadChannelsInd.IsRunning = false;
            SetGrid();
        }

        public void ScrollToView(View ChildView, ScrollView scrollView)
        {
            // The animated scroll that puts ChildView at the top of the viewport is started but
            // not awaited.
            scrollView.ScrollToAsync(ChildView, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Rebuilds the menu contents and Tabbers from appController.ChannelList and the page
        /// numbers. Tabbers must already be a list, which GetChannelList ensures before calling.
        /// </summary>
        public void SetGrid()
        {
            slItems.Children.Clear();
            StackLayout slLogo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 230
            };
            slLogo.Children.Add(new Image
            {
                WidthRequest = 230,
                Source = "watchafull.png",
                Aspect = Aspect.AspectFit
            });
            // The one shared loading indicator is placed in each new logo row.
            slLogo.Children.Add(LoadChannelsInd);
            slItems.Children.Add(slLogo);

            bool hasBack = false;

            bool hasNext = false;

            // Example: page 1 of 3 gives Next only, page 3 of 3 gives Back only, and page 1 of 1
            // gives neither.
            if (appController.iChannelPage == 1)
            {
                hasBack = false;
            }
            else
            {
                hasBack = true;
            }

            if (appController.iChannelPage < appController.iChannelMaxPage)
            {
                hasNext = true;
            }


            MenuNext mnBottomNext = new MenuNext(appController);
            mnBottomNext.SetButtons(hasBack, hasNext);
            // The same two recognizers go on the buttons and labels of both bars, and each bar's
            // existing recognizers are cleared first so only these two remain.
            TapGestureRecognizer previousTap = new TapGestureRecognizer();
            previousTap.Tapped += (s, e) =>
            {
                GetChannelList(appController.iChannelPage - 1);
            };
            previousTap.NumberOfTapsRequired = 1;
            mnBottomNext.btnBack.GestureRecognizers.Clear();
            mnBottomNext.btnNext.GestureRecognizers.Clear();
            mnBottomNext.lblBack.GestureRecognizers.Clear();
            mnBottomNext.lblNext.GestureRecognizers.Clear();
            mnBottomNext.btnBack.GestureRecognizers.Add(previousTap);
            mnBottomNext.lblBack.GestureRecognizers.Add(previousTap);
            TapGestureRecognizer nextTap = new TapGestureRecognizer();
            nextTap.Tapped += (s, e) =>
            {
                GetChannelList(appController.iChannelPage + 1);
            };
            nextTap.NumberOfTapsRequired = 1;
            mnBottomNext.btnNext.GestureRecognizers.Add(nextTap);
            mnBottomNext.lblNext.GestureRecognizers.Add(nextTap);

            MenuNext mnTopNext = new MenuNext(appController);
            mnTopNext.SetButtons(hasBack, hasNext);
            mnTopNext.btnBack.GestureRecognizers.Clear();
            mnTopNext.btnNext.GestureRecognizers.Clear();
            mnTopNext.lblBack.GestureRecognizers.Clear();
            mnTopNext.lblNext.GestureRecognizers.Clear();
            mnTopNext.btnBack.GestureRecognizers.Add(previousTap);
            mnTopNext.lblBack.GestureRecognizers.Add(previousTap);
            mnTopNext.btnNext.GestureRecognizers.Add(nextTap);
            mnTopNext.lblNext.GestureRecognizers.Add(nextTap);

            // TabIndex 1 and 2 are the bar above the channels, and their focus styling goes to
            // mnTopNext.
            Tabber tbTopBack = new Tabber("Back", 1, mnTopNext.btnBack);
            // Key selection uses this command, which pages the same way the tap does.
            tbTopBack.RunCommand = new Command(obj => { GetChannelList(appController.iChannelPage - 1); });
            tbTopBack.vOtherView = mnBottomNext.lblBack;
            tbTopBack.TabNextButton = mnTopNext;

            Tabber tbTopNext = new Tabber("Next", 2, mnTopNext.btnNext);
            tbTopNext.RunCommand = new Command(obj => { GetChannelList(appController.iChannelPage + 1); });
            tbTopNext.vOtherView = mnBottomNext.lblNext;
            tbTopNext.TabNextButton = mnTopNext;
            // An entry for a button that is not shown stays out of Tabbers, so the keys cannot
            // reach it.
            if (hasBack)
            {
                Tabbers.Add(tbTopBack);
            }
            if (hasNext)
            {
                Tabbers.Add(tbTopNext);
            }

            slItems.Children.Add(mnTopNext);

            // Since i starts at 1, channel TabIndex values run 101, 102 and so on, inside the 100
            // to 999 range that KeyPressed treats as rows.
            for (int i = 1; i <= appController.ChannelList.Count; i++)
            {
                // Declared inside the loop, so each tap handler and command captures its own row.
                MenuChannel mcThis = new MenuChannel(appController);
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    // A tap pushes the channel's video list on the main thread and then closes the
                    // menu, the same as the key command below.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new VideoListPage(appController, mcThis.iChannelID, mcThis.cChannel));
                        HideWithoutAnimations();
                    });
                };
                tap.NumberOfTapsRequired = 1;
                mcThis.SetButton(appController.ChannelList[i - 1].sName, appController.ChannelList[i - 1].iID, appController.ChannelList[i - 1].iNumVideos, tap);
                mcThis.cChannel = appController.ChannelList[i - 1];

                // No button is passed; row focus styling goes through TabMenu instead.
                Tabber tbThis = new Tabber(mcThis.iChannelID.ToString(), i + 100, null);
                tbThis.TabMenu = mcThis;
                tbThis.vOtherView = mcThis;
                tbThis.RunCommand = new Command(obj => 
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new VideoListPage(appController, mcThis.iChannelID, mcThis.cChannel));
                        HideWithoutAnimations();
                    });
                });
                slItems.Children.Add(mcThis);
                Tabbers.Add(tbThis);
            }

            // mnBottomNext is the bar added last, under the channel rows. Its labels are the
            // scroll targets for the back and next entries.
            slItems.Children.Add(mnBottomNext);

            // TabIndex 1000 and 1001 sit above every channel row's range, so these entries always
            // come last. Their focus styling goes to mnBottomNext.
            Tabber tbBottomBack = new Tabber("Back", 1000, mnBottomNext.btnBack);
            tbBottomBack.RunCommand = new Command(obj => { GetChannelList(appController.iChannelPage - 1); });
            tbBottomBack.vOtherView = mnBottomNext.lblBack;
            tbBottomBack.TabNextButton = mnBottomNext;

            Tabber tbBottomNext = new Tabber("Next", 1001, mnBottomNext.btnNext);
            tbBottomNext.RunCommand = new Command(obj => { GetChannelList(appController.iChannelPage + 1); });
            tbBottomNext.vOtherView = mnBottomNext.lblNext;
            tbBottomNext.TabNextButton = mnBottomNext;
            // Added after the channel rows, so the bottom entries keep their place at the end of
            // Tabbers.
            if (hasBack)
            {
                Tabbers.Add(tbBottomBack);
            }
            if (hasNext)
            {
                Tabbers.Add(tbBottomNext);
            }
            // Starts focus on the first entry. That is Back on a later page, Next on page 1 when
            // more pages exist, or else the first channel. A menu without entries has no focus.
            if (Tabbers.Count == 0)
            {
                return;
            }
            Tabbers[0].Focus();

            // The first entry's name picks the styling call, highlighting the bar's back or next
            // button, or else the channel row.
            if (Tabbers[0].sName == "Back")
            {
                Tabbers[0].TabNextButton.SetFocused(true, false);
            }
            else if (Tabbers[0].sName == "Next")
            {
                Tabbers[0].TabNextButton.SetFocused(false, true);
            }
            else
            {
                Tabbers[0].TabMenu.SetFocused();
            }
        }

        public void PositionPage()
        {
        }
    }
}

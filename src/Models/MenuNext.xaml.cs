/*
 * A pair of Back and Next image buttons with labels. The controller-taking constructor exposes the
 * XAML elements through public fields so callers can reach them. `SetButtons` decides which pair
 * is shown, and `SetFocused` and `SetUnFocused` swap the image of the chosen buttons to show or
 * clear focus.
 */
using Plugin.Settings;
using Dalrero.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero.Models
{
    public partial class MenuNext : ContentView
    {
        public FFImageLoading.Forms.CachedImage btnNext;
        public FFImageLoading.Forms.CachedImage btnBack;
        public Label lblNext;
        public Label lblBack; 
        public AppController appController;


        public MenuNext(AppController appCnt)
        {
            InitializeComponent();
            appController = appCnt;
            btnBack = BackButton;
            lblBack = BackLabel;
            btnNext = NextButton;
            lblNext = NextLabel; 
        }

        /// <summary>
        /// This constructor leaves the public button and label fields and `appController` null, so
        /// callers using those fields need the other constructor.
        /// </summary>
        public MenuNext()
        {
            InitializeComponent();
        }

        public void SetButtons( bool isBack, bool isNext)
        {
            // Everything is hidden first, so each call fully sets visibility. For example,
            // `(false, false)` hides both pairs and `(true, false)` leaves only Back shown.
            BackLabel.IsVisible = false;
            BackButton.IsVisible = false;
            NextButton.IsVisible = false;
            NextLabel.IsVisible = false;
            if (isBack)
            {
                BackLabel.IsVisible = true;
                BackButton.IsVisible = true;
            }
            if (isNext)
            {
                NextButton.IsVisible = true;
                NextLabel.IsVisible = true;
            }

        }

        /// <summary>
        /// Only buttons passed as true change. To move focus from Back to Next, call
        /// `SetUnFocused(true, false)` as well as `SetFocused(false, true)`.
        /// </summary>
        public void SetFocused(bool isBack, bool isNext)
        {
            if (isBack)
            {
                BackButton.Source = "nextbackfocus.png";
            }
            if (isNext)
            {
                NextButton.Source = "nextbackfocus.png";
            }
        }

        public void SetUnFocused(bool isBack, bool isNext)
        {
            if (isBack)
            {
                BackButton.Source = "nextback.png";
            }
            if (isNext)
            {
                NextButton.Source = "nextback.png";
            }
        }

    }
}

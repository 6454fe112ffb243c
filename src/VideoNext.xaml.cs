/*
 * Shows back, next and subscribe controls, exposing them as public fields so callers can hook up
 * taps. SetButtons hides every control, then shows only those its flags ask for.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace Dalrero
{
    public partial class VideoNext : ContentView
    {

        public CachedImage btnNext;
        public CachedImage btnBack;
        public CachedImage btnSub;
        public Label lblNext;
        public Label lblBack;
        public Label lblSub;

        public AppController appController;


        public VideoNext(AppController appCnt)
		{
			InitializeComponent();
            appController = appCnt;

            // The public fields alias the controls named in the XAML; the parameterless
            // constructor leaves these fields and appController null.
            btnBack = BackButton;
            lblBack = BackLabel;
            btnNext = NextButton;
            lblNext = NextLabel;
            lblSub = SubscribeCostLabel;
            btnSub = SubscribeButton;

		}
        public VideoNext()
        {
            InitializeComponent();
        }

        public void SetButtons(bool isBack, bool isNext, double dScreenWidth, bool isCanSub = false, bool isSub = false, int iCost = 0){

            // Hiding everything first means each call starts from a clean state, whatever an
            // earlier call showed.
            BackLabel.IsVisible = false;
			BackButton.IsVisible = false;
			NextButton.IsVisible = false;
			NextLabel.IsVisible = false;
            btnSub.IsVisible = false;
            lblSub.IsVisible = false;

            // With iCost 5 this reads "5 Credits p/m"; the text is set even when the label stays
            // hidden.
            lblSub.Text = iCost.ToString()+" Credits p/m";

            if (isBack){
				BackLabel.IsVisible = true;
				BackButton.IsVisible = true;
			}

            if (isNext){
				NextButton.IsVisible = true;
				NextLabel.IsVisible = true;
            }
            // Subscribe controls appear only for a logged-in user.
            if(appController.isLoggedIn){
                if (isCanSub){
                    btnSub.IsVisible = true;
                    btnSub.Source = "subscribe.png";
                    lblSub.IsVisible = true;
                }
                // Because this check runs after isCanSub, when both flags are true the unsubscribe
                // image wins and the cost label is hidden.
                if (isSub){
                    btnSub.IsVisible = true;
                    btnSub.Source = "unsubscribe.png";
                    lblSub.IsVisible = false;
                }
            }

		}

    }
}

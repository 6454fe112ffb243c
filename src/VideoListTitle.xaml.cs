/*
 * Shows a title bar with a name label and a description label whose sizes and fonts scale with the
 * screen; SetView fills in the text and sizes the layouts.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalrero
{
    public partial class VideoListTitle : ContentView
    {
        public Label lName;
        public AppController appController;
        public Label lDesc;

        public VideoListTitle()
        {
            InitializeComponent();
            // lName and lDesc expose the designer-generated labels to other classes.
            lName = lblName; //Designer
            lDesc = lblDesc; //Designer
        }
        public VideoListTitle(AppController appC)
        {
            InitializeComponent();
            appController = appC;
            lblName.Text = "";
            lName = lblName; //Designer
            lDesc = lblDesc; //Designer
            lblDesc.Text = "";
        }
        public void SetView(double ScreenWidth, double ScreenHeight, string sTitle , string sDesc)
        {
            
			// Both layouts take one sixth of the screen height and the full width; for a height of
			// 600 that is 100, with fonts of 24 and 18.
			BackLayout.HeightRequest = ScreenHeight / 6;
            BackLayout.WidthRequest = ScreenWidth;
            DetailsDown.HeightRequest = ScreenHeight / 6;
            DetailsDown.WidthRequest = ScreenWidth;
            lblName.FontSize = ScreenHeight * 0.04;
            lblDesc.FontSize = ScreenHeight * 0.03;
            lblName.Text = sTitle;
            lblDesc.Text = sDesc;
            // InputTransparent lets taps pass through these views to whatever lies beneath them.
            lblName.InputTransparent = true;
            lblDesc.InputTransparent = true;
            BackLayout.InputTransparent = true;
            DetailsDown.InputTransparent = true;
        }
    }
}

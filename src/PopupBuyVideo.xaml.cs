/*
 * Asks the user to confirm buying one video with credits. The controller and video passed in are
 * used when Confirm is tapped, and the service's answer decides whether the popup closes.
 */
using System;

namespace Dalrero
{
    public partial class PopupBuyVideo : MessagePopupPage
    {
        public AppController appController;
        public Video thisVideo;

        public PopupBuyVideo(string sMessage, bool isError, bool isAutoClose, AppController vappCntrl, Video vVid)
        {
            appController = vappCntrl;
            thisVideo = vVid;
            InitializeComponent();
            ShowMessage(MessageLabel, sMessage, isError, isAutoClose);
        }

        /// <summary>
        /// Spends the credits; the popup closes when the service confirms and shows its refusal
        /// otherwise.
        /// </summary>
        private async void OnConfirm(object sender, EventArgs e)
        {
            // The button stays disabled while the purchase is awaited, so another tap cannot send
            // a second purchase.
            ConfirmButton.IsEnabled = false;
            SuccessResponse sResult = await appController.sSync.BuyVideo(appController.CurrentUser.iUserID, thisVideo.iID);
            CloseOrShowRefusal(MessageLabel, sResult, "The video could not be bought.");
            // After a refusal the button works again for a retry.
            ConfirmButton.IsEnabled = true;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            Close();
        }
    }
}

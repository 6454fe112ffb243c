/*
 * Changes the subscription to one channel. The constructor fixes the channel, whether it is
 * already subscribed, and the message. Confirm picks one of three service calls from that flag,
 * the controller's current credits and the channel's cost, then closes or shows the service's
 * refusal.
 */
using System;

namespace Dalrero
{
    public partial class PopupSubscribe : MessagePopupPage
    {
        public AppController appController;
        public Channel cChannel;
        public bool isSubscribed;

        public PopupSubscribe(string sMessage, bool isError, bool isAutoClose, AppController vappCntrl, Channel cChan, bool visSubscribed)
        {
            appController = vappCntrl;
            cChannel = cChan;
            isSubscribed = visSubscribed;
            InitializeComponent();
            ShowMessage(MessageLabel, sMessage, isError, isAutoClose);
        }

        /// <summary>
        /// Unsubscribes a subscribed channel. Otherwise it subscribes with credits when the user
        /// has enough, or opens the pay link of a new subscription order.
        /// </summary>
        private async void OnConfirm(object sender, EventArgs e)
        {
            // Disabled while a service call is awaited, so repeated taps do not send it twice.
            ConfirmButton.IsEnabled = false;
            int iUserID = appController.CurrentUser.iUserID;
            SuccessResponse sResult;
            if (isSubscribed)
            {
                sResult = await appController.sSync.UnSubscribe(iUserID, cChannel.iID);
            }
            else if (appController.iCurrentCredits >= cChannel.iSubscriptionCost)
            {
                sResult = await appController.sSync.SubscribeWithCredits(iUserID, appController.iCurrentCredits, cChannel.iSubscriptionCost, cChannel);
            }
            else
            {
                // This path returns early, so the popup stays open with the order message and the
                // Confirm button stays disabled.
                OpenPayLink(MessageLabel, await appController.sSync.NewSubscription(iUserID, appController.iCurrentCredits, cChannel.iSubscriptionCost, cChannel));
                return;
            }

            CloseOrShowRefusal(MessageLabel, sResult, "The subscription could not be changed.");
            // Reached only on the unsubscribe and credits paths. After a refusal the button works
            // again for a retry.
            ConfirmButton.IsEnabled = true;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            Close();
        }
    }
}

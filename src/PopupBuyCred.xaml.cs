/*
 * Offers credit bundles. Each bundle button carries its credit count, which becomes a new order
 * whose pay link opens in the browser.
 */
using System;

namespace Dalrero
{
    public partial class PopupBuyCred : MessagePopupPage
    {
        public AppController appController;

        public PopupBuyCred(string sMessage, bool isError, bool isAutoClose, AppController vappCntrl)
        {
            appController = vappCntrl;
            // InitializeComponent must run first, as it creates MessageLabel.
            InitializeComponent();
            // An empty sMessage shows the default prompt instead.
            ShowMessage(MessageLabel, sMessage.Length > 0 ? sMessage : "Choose the Credits to buy.", isError, isAutoClose);
        }

        /// <summary>
        /// Orders the bundle's credits, one unit of money a credit, and opens the order's pay link.
        /// </summary>
        private async void OnBundle(object sender, EventArgs e)
        {
            // sValue must be integer text, or Convert.ToInt32 throws.
            int iCredits = Convert.ToInt32(((ButtonWithValue)sender).sValue);
            CreditOrder order = await appController.sSync.NewOrder(appController.CurrentUser.iUserID, iCredits, iCredits);
            OpenPayLink(MessageLabel, order);
        }

        private void OnClose(object sender, EventArgs e)
        {
            Close();
        }
    }
}

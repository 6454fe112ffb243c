using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Dalrero
{
    /// <summary>
    /// Base of the app's popups: they show a message, open pay links and close themselves.
    /// </summary>
    public class MessagePopupPage : PopupPage
    {
        /// <summary>
        /// The message is red when isError; with isAutoClose the popup closes by itself after
        /// three seconds.
        /// </summary>
        protected void ShowMessage(Label lblMessage, string sMessage, bool isError, bool isAutoClose)
        {
            lblMessage.Text = sMessage;
            lblMessage.TextColor = isError ? Color.Red : Color.White;
            if (isAutoClose)
            {
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    Close();
                    return false;
                });
            }
        }

        /// <summary>
        /// Opens the order's pay link in the browser. Credits change only once the service has the
        /// payment, so the message says the order waits for it.
        /// </summary>
        protected void OpenPayLink(Label lblMessage, CreditOrder order)
        {
            if (String.IsNullOrEmpty(order.sPayLink))
            {
                ShowMessage(lblMessage, "The order could not be made. Please try again.", true, false);
                return;
            }
            Device.OpenUri(new Uri(order.sPayLink));
            ShowMessage(lblMessage, String.Format("Order {0} is open in your browser. It counts once it is paid.", order.sOrderNumber), false, false);
        }

        /// <summary>
        /// Closes the popup when the service did what was asked; otherwise shows its refusal, or
        /// sFallback when it gave no message.
        /// </summary>
        protected void CloseOrShowRefusal(Label lblMessage, SuccessResponse sResult, string sFallback)
        {
            if (sResult.IsSuccess)
            {
                Close();
                return;
            }
            ShowMessage(lblMessage, sResult.sErrorMessage.Length > 0 ? sResult.sErrorMessage : sFallback, true, false);
        }

        protected void Close()
        {
            Navigation.RemovePopupPageAsync(this);
        }
    }
}

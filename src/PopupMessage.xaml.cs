/*
 * Shows one message through the base class's ShowMessage. Tapping OK closes it at once.
 */
using System;

namespace Dalrero
{
    public partial class PopupMessage : MessagePopupPage
    {
        public PopupMessage(string sMessage, bool isError, bool isAutoClose)
        {
            InitializeComponent();
            ShowMessage(MessageLabel, sMessage, isError, isAutoClose);
        }

        private void OnOk(object sender, EventArgs e)
        {
            Close();
        }
    }
}

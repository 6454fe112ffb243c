/*
 * A popup whose only action is closing. Its constructor just builds the view.
 */
using System;

namespace Dalrero
{
    public partial class PopupForgotPass : MessagePopupPage
    {
        public PopupForgotPass()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, EventArgs e)
        {
            Close();
        }
    }
}

using System;
using System.Collections.Generic;
using Dalrero.Helpers;
using Xamarin.Forms;

namespace Dalrero
{
    public partial class PopupLoginView : MessagePopupPage
    {
        public AppController appController;

        /// <summary>
        /// The remote's stops: email, password, Login and Cancel, in that order.
        /// </summary>
        public List<Tabber> Tabbers;

        public PopupLoginView(AppController vappCntrl)
        {
            appController = vappCntrl;
            InitializeComponent();

            Tabbers = new List<Tabber>
            {
                new Tabber("EmailEntry", 1, EmailBorder) { RunCommand = new Command(obj => EmailEntry.Focus()) },
                new Tabber("PasswordEntry", 2, PasswordBorder) { RunCommand = new Command(obj => PasswordEntry.Focus()) },
                new Tabber("LoginButton", 3, LoginBorder) { RunCommand = new Command(obj => OnLogin(this, EventArgs.Empty)) },
                new Tabber("CancelButton", 4, CancelBorder) { RunCommand = new Command(obj => Close()) }
            };
        }

        /// <summary>
        /// Each time it opens, the email is the last one used, the password is empty and the
        /// focus is on the email.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            EmailEntry.Text = Settings.LastUsedEmailAddress;
            PasswordEntry.Text = "";
            MessageLabel.IsVisible = false;
            Tabbers.ForEach(tb => tb.UnFocus());
            Tabbers[0].Focus();
        }

        /// <summary>
        /// Down and Right move to the next stop, Up and Left to the previous one, select runs the
        /// focused stop (a field then takes text) and Back closes the popup.
        /// </summary>
        public bool KeyPressed(string sKey)
        {
            int iSelected = Tabbers.FindIndex(tb => tb.isFocussed);

            if (sKey == "DpadDown" || sKey == "DpadRight")
            {
                MoveFocus(iSelected, iSelected + 1);
            }
            else if (sKey == "DpadUp" || sKey == "DpadLeft")
            {
                MoveFocus(iSelected, iSelected - 1);
            }
            else if ((sKey == "DpadCenter" || sKey == "Enter" || sKey == "ButtonSelect" || sKey == "MediaPlay") && iSelected >= 0)
            {
                Tabbers[iSelected].RunCommand.Execute(this);
            }
            else if (sKey == "Back")
            {
                Close();
            }
            return true;
        }

        private void MoveFocus(int iFrom, int iTo)
        {
            if (iFrom < 0 || iTo < 0 || iTo >= Tabbers.Count)
            {
                return;
            }
            Tabbers[iFrom].UnFocus();
            Tabbers[iTo].Focus();
            EmailEntry.Unfocus();
            PasswordEntry.Unfocus();
        }

        /// <summary>
        /// Logs in with the hash SignupForm registered: the password keyed with the lower-cased
        /// email. The user is kept on the controller and in Settings, then the popup closes.
        /// </summary>
        private async void OnLogin(object sender, EventArgs e)
        {
            string sEmail = (EmailEntry.Text ?? "").Trim();
            string sPassword = (PasswordEntry.Text ?? "").Trim();
            if (sEmail.Length == 0 || sPassword.Length == 0)
            {
                string sMissing = sEmail.Length == 0 ? (sPassword.Length == 0 ? "your email and password" : "your email") : "your password";
                ShowError("Please enter " + sMissing + ".");
                return;
            }

            LoginButton.IsEnabled = false;
            indLoading.IsVisible = true;
            indLoading.IsRunning = true;

            string sHash = new Encrypter().Encrypt(sPassword, sEmail.ToLower());
            SuccessResponse sResult = await appController.sSync.LoginUser(sEmail, sHash);
            if (sResult.IsSuccess)
            {
                UserDetails user = await appController.sSync.GetUser(sResult.iID);
                appController.CurrentUser = user;
                appController.isLoggedIn = true;
                Settings.LastUsedEmailAddress = sEmail;
                Settings.IsUserLoggedIn = true;
                Settings.CurrentUserUID = user.iUserID;
                Settings.CurrentUserDetails = user;
                Close();
            }
            else
            {
                ShowError(sResult.sErrorMessage.Length > 0 ? sResult.sErrorMessage : "Could not log in. Please try again.");
            }

            LoginButton.IsEnabled = true;
            indLoading.IsVisible = false;
            indLoading.IsRunning = false;
        }

        private void ShowError(string sMessage)
        {
            ShowMessage(MessageLabel, sMessage, true, false);
            MessageLabel.IsVisible = true;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            Close();
        }
    }
}

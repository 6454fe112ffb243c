/*
 * Runs a signup page that checks server reachability, validates the entered user details, hashes
 * the password and registers the user through appController.sSync, then reports the outcome in a
 * popup. On each appearance and on pull-to-refresh, CheckConnection sets the connection icon and
 * error banner and stores the local-to-server clock offset on the controller. StartLoading and
 * StopLoading share a counter, so the activity indicator stays visible while any call is still
 * running. PositionPage sizes the controls from the page height whenever the page appears or gets
 * a new size.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;



using System.Threading.Tasks;
using SlideOverKit;

using Dalrero.Helpers;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Pages;

namespace Dalrero {
	public partial class SignupForm : MenuContainerPage, INotifyPropertyChanged
	{
		public AppController appController;
		public double dScreenWidth;
		public double dScreenHeight;
		PopupMessage _MessagePopup;
		/// <summary>
		/// Number of loads still running; the indicator shows while it is above zero.
		/// </summary>
		private int iLoadCounter;

		/// <summary>
		/// Backs IsBusy, which keeps ExecuteRefreshCommand from starting again while a refresh is
		/// still running.
		/// </summary>
		bool isBusy;
		public ObservableCollection<string> Items { get; set; }

		public SignupForm ()
		{
			Items = new ObservableCollection<string>();
			InitializeComponent ();

			iLoadCounter = 0;

			// Bindings in the XAML resolve against the page itself, so IsBusy, Items and the
			// commands are found here.
			BindingContext = this;

		}

		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				if (isBusy == value)
					return;
				
				isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		ICommand refreshCommand;

		public ICommand RefreshCommand
		{
			// Created on first access and cached, so every get returns the same command.
			get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
		}

		async Task ExecuteRefreshCommand()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			Items.Clear();

			// CheckConnection is async void and is not awaited, so the timer below clears IsBusy
			// whatever the connection result is.
			CheckConnection();

			// After one second, adds 100 entries of the current time plus i minutes in the full
			// date/time pattern, then clears IsBusy. Returning false stops the timer after that
			// single run.
			Device.StartTimer(TimeSpan.FromSeconds(1.0), () => {
				for (int i = 0; i < 100; i++) {
					Items.Add(DateTime.Now.AddMinutes(i).ToString("F"));
				}

				IsBusy = false;
				return false;
			});
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged == null)
				return;

			PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


		// Constructor when calling from within app back to menu
		public SignupForm(AppController vappCntrl)
		{
			Items = new ObservableCollection<string>();
			iLoadCounter = 0;
			BindingContext = this;

			// CheckConnection reads appController.sSync, so OnAppearing needs this value; the
			// parameterless constructor leaves it unset.
			appController = vappCntrl;
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar(this, false);


			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) => {
			};
			tapGestureRecognizer.NumberOfTapsRequired = 1; 
			MenuButton.GestureRecognizers.Add (tapGestureRecognizer);

			var tapGestureRecognizer2 = new TapGestureRecognizer();
			// Tapping the logo goes back to the previous page.
			tapGestureRecognizer2.Tapped += (s, e) => {
				// handle the tap
				Navigation.PopAsync ();

			};
			tapGestureRecognizer2.NumberOfTapsRequired = 1; 
			LogoName.GestureRecognizers.Add (tapGestureRecognizer2);

			SlideMenu = new MenuView(appController);

			PositionPage ();
		}

		async void OnUserAnimationPupup(object sender, EventArgs e)
		{
		}

		async void OnOpenSystemOffsetPage(object sender, EventArgs e)
		{
		}

		async void OnOpenListViewPage(object sender, EventArgs e)
		{
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();

			CheckConnection();

			PositionPage ();

		}

		// The sizes follow the page once it has one. Only a new size lays it out again, so an
		// error shown meanwhile stays.
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (width != dScreenWidth || height != dScreenHeight)
			{
				PositionPage();
			}
		}

		// Layout screen depending on device
		public void PositionPage()
		{
			// Every size is a fraction of the height. For a height of 800: MenuBack 120,
			// MenuButton 112 high and (int)(112*1.687)=188 wide, LogoName (int)(112*3.41)=381
			// wide, ContentVertical 1200, error row 40.
			var screen_height = Height;
			var screen_width = Width;

			// Stored so that OnSizeAllocated can skip a layout when the size has not changed.
			dScreenWidth = screen_width;
			dScreenHeight = screen_height;

			MenuBack.HeightRequest = screen_height * 0.15;
			MenuButton.HeightRequest = screen_height * 0.14;
			MenuButton.WidthRequest = (int)(screen_height * 0.14 * 1.687);
			MenuButton.Source = "beye.png";

			LogoName.HeightRequest = screen_height * 0.14;
			LogoName.WidthRequest = (int)(screen_height * 0.14 * 3.41);
			LogoName.Source = "bwatcha.png";


			indLoading.HeightRequest = screen_height * 0.14;
			indLoading.WidthRequest = screen_height * 0.14;

			ContentVertical.HeightRequest = screen_height + (screen_height * 0.5);

			ErrorLayout.HeightRequest = screen_height * 0.05;
			ErrorLabel.HeightRequest = screen_height * 0.05;

			ErrorLayout.IsVisible = false;
			ErrorLabel.IsVisible = false;
		}

		private void StartLoading(){
			// Only the first of several overlapping loads turns the indicator on.
			if (iLoadCounter == 0) {
				indLoading.IsVisible = true;
				indLoading.IsRunning = true;
			}

			iLoadCounter++;

		}

		private void StopLoading(){

			// Each call must match an earlier StartLoading; the indicator turns off when the last
			// running load ends.
			iLoadCounter--;
			if (iLoadCounter == 0) {
				indLoading.IsVisible = false;
				indLoading.IsRunning = false;
			}
		}

		private async void CheckConnection(){

			StartLoading ();

			ConnectionResult sResult = await appController.sSync.IsConnected ();
			appController.isConnected = sResult.IsSuccess;

			//Calculate time difference with server
			DateTime dNow = DateTime.Now;
			DateTime dServerDate = sResult.ServerDateTime;

			TimeSpan timeDifference = dNow - dServerDate;
			// Offset in hours, rounded to one decimal. Local 14:30 against server 12:00 gives 150
			// minutes, 150/60 = 2.5. Math.Round uses round-half-to-even by default, so 0.25
			// becomes 0.2.
			appController.dTimeDifference = Math.Round(timeDifference.TotalMinutes / 60, 1);

			if (appController.isConnected == true) {
				ConnectionImage.Source =  "connyes.png";
				ErrorLayout.IsVisible = false;
				ErrorLabel.IsVisible = false;
				ErrorLabel.Text = "";
			} else {
				ConnectionImage.Source =  "connno.png";
				ErrorLayout.IsVisible = true;
				ErrorLabel.IsVisible = true;
				ErrorLabel.Text = "⇣  Cannot connect to the server. Pull to refresh.  ⇣";
			}
			StopLoading ();
		}


		private async void OnRegister(object sender, EventArgs e){

			string sMess = "Please check:";
			bool IsValid = true;
			
			// TextFromString turns null or blank input into "", so the length checks never see
			// null.
			if (TextFromString(tName.Text).Length == 0) {
				sMess += "\n-Name is required.";
				IsValid = false;
			}

			if (TextFromString(tSurname.Text).Length == 0) {
				sMess += "\n-Surname is required.";
				IsValid = false;
			}

			// Because of short-circuiting, tEmail.Text.Trim() only runs once the field is known to
			// be non-blank.
			if (TextFromString (tEmail.Text).Length == 0 || !IsValidEmail (tEmail.Text.Trim ())) {
				sMess += "\n-Valid email is required.";
				IsValid = false;
			}


			// The length is counted after trimming, so at least four non-edge characters are
			// needed.
			if (TextFromString (tPass.Text).Length < 4) {
				sMess += "\n-Valid password is required.";
				IsValid = false;
			}

			// A culture-aware, case-sensitive comparison of both trimmed entries.
			if (String.Compare (TextFromString (tPass.Text), TextFromString(tPassConfirm.Text)) !=0) {
				sMess += "\n-Passwords do not match.";
				IsValid = false;
			}



			// Every failed check adds a line to sMess, so the user sees all problems in one popup.
			if (IsValid == true) {
				StartLoading ();

				// The inputs stay disabled while the request is pending; they are enabled again
				// only if registration fails.
				tName.IsEnabled = false;
				tSurname.IsEnabled = false;
				tEmail.IsEnabled = false;
				tPass.IsEnabled = false;
				tPassConfirm.IsEnabled = false;
				tPhone.IsEnabled = false;
				bRegister.IsEnabled = false;

				// Hash Password
				Encrypter sEncrypter = new Encrypter();
				// The second argument is the trimmed, lowercased email, so case differences in the
				// email give the same hash.
				String sPassword = sEncrypter.Encrypt ((TextFromString (tPass.Text)), TextFromString (tEmail.Text).ToLower ());

				SuccessResponse sResult = null;
				sResult = await appController.sSync.RegisterUser (TextFromString (tName.Text),
					TextFromString (tSurname.Text),
					TextFromString (tEmail.Text),
					TextFromString (tPhone.Text),
					TextFromString (tEmail.Text),
					sPassword,
					1,0,"","");

				if (sResult.IsSuccess == true) {
					// Saves the trimmed email so it can be reused later.
					Settings.LastUsedEmailAddress = TextFromString (tEmail.Text).Trim ();

					string sMessage = "Thank you for registering, please log in with your Email and password.";

					_MessagePopup = new PopupMessage (sMessage, false, false);
					// Subscribed before the popup is pushed, so closing the popup also pops the
					// signup page.
					_MessagePopup.Disappearing += (object js, EventArgs s) => {
						// Popup just closed, return to prev page
						Device.BeginInvokeOnMainThread (() => {
							Navigation.PopAsync ();
						});
					};
					Device.BeginInvokeOnMainThread (() => {
						Navigation.PushPopupAsync (_MessagePopup, true);
					});


				}
				else {

					// Popup to show could not add user - probably because email exists
					string sMessage = "Could not register: \n";
					// Turns literal backslash-r-backslash-n sequences in the server message into
					// real line breaks.
					sMessage += sResult.sErrorMessage.Replace("\\r\\n","\r\n");


					_MessagePopup = new PopupMessage (sMessage, false, false);
					await Navigation.PushPopupAsync (_MessagePopup, true);


					tName.IsEnabled = true;
					tSurname.IsEnabled = true;
					tEmail.IsEnabled = true;
					tPass.IsEnabled = true;
					tPassConfirm.IsEnabled = true;
					tPhone.IsEnabled = true;
					bRegister.IsEnabled = true;
				}

				// Runs for both outcomes. After a success the inputs stay disabled, because the
				// page is about to close.
				StopLoading ();

			} 
			else {



				_MessagePopup = new PopupMessage (sMess, false, false);

				Device.BeginInvokeOnMainThread (() => {
					Navigation.PushPopupAsync (_MessagePopup, true);

				});
			}
		}

		/// <summary>
		/// Never returns null: blank input becomes "", anything else is trimmed.
		/// </summary>
		public string TextFromString(string sString){
			string ret = "";
			if (String.IsNullOrWhiteSpace (sString)) {
				ret =  "";
			} else {
				ret = sString.Trim ();
			}

			return ret;
		}


		public bool IsValidEmail(string email)
		{
			try {
				var addr = new System.Net.Mail.MailAddress(email);
				return addr.Address == email;
			}
			catch {
				return false;
			}
		}

		public Command LaunchMenu {
			get { return new Command (() => {
				}
			); }
		}


		/// <summary>
		/// Each get builds a new command, which pops this page on the main thread.
		/// </summary>
		public Command GoBackCommand {
			get { return new Command (() => {

					Device.BeginInvokeOnMainThread (() => {
						Navigation.PopAsync();
					});

				}
			); }
		}



		public Command HashPassword {
			get { return new Command (() => {
					string sID = "Quavitec";
					string sPassword = "aaaa";

					Encrypter enc = new Encrypter ();
					string sHash = enc.Encrypt(sPassword, sID);

				}
			); }
		}


	}
}

/*
 * Compares the entered pin with the code Login saved in config and flags the pin as verified. It
 * then replaces the main page: Landing for profile users, or a navigation-wrapped AgentProfiles
 * list for agents.
 */
using Xamarin.Forms;
using System;
using M.Common;

using Xamarin.Forms.Xaml;

namespace M.Views
{
	public partial class LoginConfirm : ContentPage
	{
		public LoginConfirm()
		{
			InitializeComponent();
			Command _savecmd = new Command(() => OnSave());

			btnDone.Command = _savecmd;
			entryVerificationPin.Completed += (sender, e) =>OnSave();
			tbtnDone.Command = _savecmd;
		}
		async void OnSave()
		{
			try
			{
				string vpin = entryVerificationPin.Text;

				// Pins shorter than four characters are rejected before the stored code is read.
				if (string.IsNullOrEmpty(vpin) || vpin.Length < 4)
				{
					await DisplayAlert("Alert", "Invalid Verification Pin", "Ok");
					entryVerificationPin.Focus();
					return;
				}

				int vCode = Helper.GetConfigValue<int>(CONS.CNF_MOBILE_VERIFICATION_CODE);
				// Compared as strings, so an entry of "0123" never matches a stored code of 123.
				if (vCode.ToString() != vpin)
				{
					await DisplayAlert("Alert", "Invalid Verification Pin", "Ok");
					entryVerificationPin.Focus();
					return;
				}
				Helper.SetConfigValue<int>(CONS.CNF_USER_PIN_VERIFIED, 1);

				if (Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE) == CONS.USER_TYPE_PROFILE)
				{
					// Assigning MainPage replaces the whole navigation stack, so the login pages
					// cannot be navigated back to.
					Application.Current.MainPage = new Landing();
				}
				else
				{
					Application.Current.MainPage =new NavigationPage(new AgentProfiles(){Title="PROFILES"});
				}
			}
			catch (Exception)
			{
				await DisplayAlert("Alert", CONS.ERROR_UNABLE_TO_PROCESS_REQUEST, "Ok");
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			entryVerificationPin.Focus();
		}
	}
}

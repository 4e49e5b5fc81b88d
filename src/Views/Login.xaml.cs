/*
 * Collects a mobile number, checks connectivity and format, then asks the server for a profile
 * and, failing that, an agent record for that number. The user id, type and name of whichever
 * record is found go into config. A new verification code is then texted and saved so LoginConfirm
 * can compare against it. A number with neither record goes to EditProfile instead, and no code is
 * sent.
 */
using System;
using Xamarin.Forms;
using M.Models;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

using Xamarin.Forms.Xaml;

namespace M.Views
{
	public partial class Login : ContentPage
	{
		public Login()
		{
			InitializeComponent();

			// Pressing return in the number field, the toolbar button and the send button all run
			// the same OnSave.
			entryMobileNumber.Completed += (sender, e) => OnSave();
			Command _cmdSave = new Command(() => OnSave());
			tbtnNxt.Command = _cmdSave;
			btnSendVerificationCode.Command = _cmdSave;

			BlockUI(false);
		}

		async void OnSave()
		{
			int _agentid = 0;
			string _userName = default(string);
			// Accepts an optional +91, 0091 or 91 prefix (optionally followed by a dash) or a
			// leading 0, then ten digits starting with 7, 8 or 9; "+919876543210" and
			// "+91-9876543210" match, while "6123456789" does not.
			Regex _regMobile = new Regex("^(?:(?:\\+|0{0,2})91(\\s*[\\-]\\s*)?|[0]?)?[789]\\d{9}$");
			string _mobileno = entryMobileNumber.Text;
			string _countrycode = entryCountryCode.Text;

			try
			{
				if(!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
				{
					await DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
					entryMobileNumber.Focus();
					return;
				}

				if (string.IsNullOrEmpty(_mobileno) || (_mobileno.Length < 10) || _regMobile.Match(_mobileno) == Match.Empty)
				{
					await DisplayAlert("Alert", "Invalid Mobile Number.", "Ok");
					entryMobileNumber.Focus();
					return;
				}

				// Disables the send button and shows the spinner; every later exit, including the
				// catch block, calls BlockUI(false) before returning or navigating.
				BlockUI(true);
				PROFILE _profile = await Common.Helper.
					PostAPIAsync<PROFILE, string>(Common.CONS.API_URI, Common.CONS.ACTION_GET_PROFILE,_mobileno);

				// A missing profile or a non-positive ID means no profile exists for this number,
				// so the agent lookup is tried next.
				if (_profile == null || _profile.ID <= 0)
				{
					JObject _agent = await Common.Helper.
						PostAPIAsync<JObject, string>(Common.CONS.API_URI, Common.CONS.ACTION_GET_AGENT, _mobileno);

					if (_agent != null)
					{
						// If parsing fails, _agentid stays 0 and the number is treated as unknown
						// below.
						Int32.TryParse(_agent[Common.CONS.FLD_AGENT_ID].ToString(), out _agentid);
						_userName = _agent[Common.CONS.FLD_AGENT_NAME].ToString();
					}

					// With no agent either, the user is marked as a profile type and sent to
					// EditProfile to create one.
					if (_agentid <= 0)
					{
						Common.Helper.SetConfigValue<int>(Common.CONS.CNF_USER_TYPE, Common.CONS.USER_TYPE_PROFILE);
						BlockUI(false);

						await Navigation.PushAsync(new EditProfile(_mobileno)
					{
						Title = string.Format("{0} {1}", _countrycode, _mobileno)
					}, true);
						return;
					}

					Common.Helper.SetConfigValue<int>(Common.CONS.CNF_USER_ID, _agentid);
					Common.Helper.SetConfigValue<int>(Common.CONS.CNF_USER_TYPE, Common.CONS.USER_TYPE_AGNET);
					Common.Helper.SetConfigValue<string>(Common.CONS.CNF_USER_NAME, _userName);
				}
				else
				{
					// The fetched profile is cached locally; a non-positive result counts as
					// failure and is reported through the catch block.
					int _result = await App.Database.SaveProfileAsync(_profile);
					if (_result <= 0)
					{
						throw new Exception(Common.CONS.ERROR_UNABLE_TO_PROCESS_REQUEST);
					}

					Common.Helper.SetConfigValue<int>(Common.CONS.CNF_USER_TYPE, Common.CONS.USER_TYPE_PROFILE);
					_userName = _profile.NAME;
					Common.Helper.SetConfigValue<int>(Common.CONS.CNF_USER_ID, _profile.ID);
					Common.Helper.SetConfigValue<string>(Common.CONS.CNF_USER_NAME, _userName);
				}
				// The code is stored only after the SMS call returns, so a failed send jumps to
				// the catch and the previously stored code stays in config.
				int _vcode = Common.Helper.NewVerificationCode();
				string _sms= string.Format("Dear {2}, Your Verification Code for {0} is {1}.","Talrerix",_vcode.ToString(),_userName);
				await Common.Helper.SendSMSAsyn(_mobileno, _sms);
				Common.Helper.SetConfigValue<int>(Common.CONS.CNF_MOBILE_VERIFICATION_CODE, _vcode);

				BlockUI(false);
				await Navigation.PushAsync(new LoginConfirm
				{
					Title = string.Format("{0} {1}", _countrycode, _mobileno)
				});
			}
			catch(Exception)
			{
				// Any failure in the lookups, the save or the SMS shows the same generic alert and
				// re-enables the form.
				await DisplayAlert("Alert", Common.CONS.ERROR_UNABLE_TO_PROCESS_REQUEST, "Ok");
				entryMobileNumber.Focus();
				BlockUI(false);
				return;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			entryMobileNumber.Focus();
		}

		async void Privacy_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new Views.Privacy(), true);
		}

		async void Terms_Clicked(object sender, System.EventArgs e)
		{
			await Navigation.PushAsync(new Views.Terms(), true);
		}

		void BlockUI(bool block)
		{
			btnSendVerificationCode.IsEnabled = !block;
			busy.IsVisible = block;
			busy.IsRunning = block;
		}
	}
}

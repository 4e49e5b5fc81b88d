/*
 * Shows a form for creating or editing a profile, validates it, saves it to the server and the
 * local database, and then runs the follow-up for the current user type. Every constructor chains
 * to the three-argument one. That constructor loads an existing profile when an ID is known or
 * otherwise creates a blank one, and binds it as the page's BindingContext so the entries edit
 * _profile directly. A photo tap stores image bytes on the same object. OnSave reads the bound
 * fields, sends the profile, and replaces the local copy with the server's reply. It then sends an
 * SMS and records a transaction, or navigates to verification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using M.Models;
using M.Common;
using Plugin.Media;
using Plugin.Connectivity;

namespace M.Views
{
    public partial class EditProfile : ContentPage
    {
        /// <summary>
        /// The object bound to the form; validation and saving read it rather than the entry
        /// controls, so it must be non-null before any save or photo action, which the main
        /// constructor ensures.
        /// </summary>
        public PROFILE _profile { get; set; }
        /// <summary>
        /// Set only by the constructors that open an existing profile; it decides whether OnSave
        /// sends the new-profile SMS or records the edit transaction.
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// With no arguments the main constructor loads the signed-in profile when the user type is
        /// profile; otherwise _profile is a new object whose MOBILE is null. Edit mode is set after
        /// chaining, so it is true here in either case.
        /// </summary>
        public EditProfile() : this(0, 0, null)
        {
            entryMobileNumber.Text = _profile.MOBILE;
            entryMobileNumber.IsEnabled = false;
            IsEditMode = true;
        }

        public EditProfile(int _agentid) : this(0, _agentid, null) { }

        /// <summary>
        /// Prefills and locks the mobile number, which the main constructor has already copied into
        /// the new profile.
        /// </summary>
        public EditProfile(string _mobileNo) : this(0, 0, _mobileNo)
        {
            entryMobileNumber.IsEnabled = false;
            entryMobileNumber.Text = _mobileNo;
        }

        /// <summary>
        /// Parameters are reordered when chaining because the main constructor takes the profile ID
        /// first.
        /// </summary>
        public EditProfile(int _agentid, int _profileid) : this(_profileid, _agentid, null)
        {
            entryMobileNumber.Text = _profile.MOBILE;
            entryMobileNumber.IsEnabled = false;
            IsEditMode = true;
        }

        public EditProfile(int _profileid, int _agentid, string _mobileNo)
        {
            InitializeComponent();
            BlockUI(false);
            var _saveCommand = new Command(OnSave);
            btnSubmit.Command = _saveCommand;
            tbtnDone.Command = _saveCommand;
            // When nothing identifies a profile and the signed-in user is itself a profile, the
            // stored user ID is used so the user edits their own record.
            if (_profileid == 0 && _agentid == 0 && string.IsNullOrWhiteSpace(_mobileNo) &&
                Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE) == CONS.USER_TYPE_PROFILE)
            {
                _profileid = Helper.GetConfigValue<int>(CONS.CNF_USER_ID);
            }
            if (_profileid > 0)
            {
                // Result blocks the constructor until the database read finishes; a missing row
                // leaves _profile null and the fallback below creates a new one.
                _profile = App.Database.GetProfileByIDAsync(_profileid).Result;
            }
            //Photo
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (s, e) =>
            {
                // The returned string is compared to the option labels, so Cancel or dismissing
                // the sheet falls through every branch and changes nothing.
                string action = await DisplayActionSheet("Photo?", "Cancel", null, "Take Photo", "Choose Photo", "Clear Photo");
                if (action == "Take Photo")
                {
                    // Initialize must complete before the camera capability checks are read.
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("No Camera", ":( Camera access required take photo.", "OK");
                        return;
                    }
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = "Photo",
                        Name = "myphoto.jpg",
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small
                    });

                    if (file == null)
                    {
                        return;
                    }
                    // The preview uses the file path, while the bytes are copied out of the file
                    // stream into memory before the file is disposed, because only the byte array
                    // is kept on the profile.
                    photo.Source = ImageSource.FromFile(file.Path);
                    byte[] resultBytes = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (var _stream = file.GetStream()) { _stream.CopyTo(ms); }
                        file.Dispose();
                        resultBytes = ms.ToArray();
                    }
                    _profile.PHOTO = resultBytes;
                }
                else if (action == "Choose Photo")
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("No Gallery", ":( Photo Gallery access required to pick photo.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small
                    });
                    if (file == null)
                    {
                        return;
                    }
                    photo.Source = ImageSource.FromFile(file.Path);
                    byte[] resultBytes = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (var _stream = file.GetStream()) { _stream.CopyTo(ms); }
                        file.Dispose();
                        resultBytes = ms.ToArray();
                    }
                    _profile.PHOTO = resultBytes;
                }
                else if (action == "Clear Photo")
                {
                    // Clearing restores the placeholder image and removes the bytes, so the next
                    // save sends no photo.
                    photo.Source = ImageSource.FromFile("addface.png");
                    _profile.PHOTO = null;
                }
            };
            photo.GestureRecognizers.Add(singleTap);
            // Runs after the photo handler is attached but before binding; the handler only
            // touches _profile when tapped, by which time it is set. SEX starts at -1 so the
            // gender check in OnSave fails until a value is picked.
            if (_profile == null)
            {
                _profile = new PROFILE() { MOBILE = _mobileNo, SEX = -1, STATUS = (int)STATUS.ACTIVE, AGENTID = _agentid };
            }
            BindingContext = _profile;
        }

        async void OnSave()
        {
            // Captured before any await, so the LoginConfirm title uses the value on screen when
            // Save was pressed.
            string _countrycode = entryCountryCode.Text;
            // Accepts ten digits starting with 7, 8 or 9, optionally preceded by a plus sign or up
            // to two zeros followed by 91 and an optional dash, or by a single leading 0.
            var _regMobile = new Regex(@"^(?:(?:\+|0{0,2})91(\s*[\-]\s*)?|[0]?)?[789]\d{9}$");
            try
            {
                //VALIDATE
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
                    entryMobileNumber.Focus();
                    return;
                }
                // Regex.Match returns Match.Empty when nothing matches, so this rejects strings
                // the pattern refuses; null, empty and anything shorter than ten characters are
                // rejected first.
                if (string.IsNullOrEmpty(this._profile.MOBILE) || this._profile.MOBILE.Length < 10 || _regMobile.Match(this._profile.MOBILE) == Match.Empty)
                {
                    await DisplayAlert("Alert", "Invalid Mobile Number.", "Ok");
                    entryMobileNumber.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_profile.NAME))
                {
                    await DisplayAlert("Alert", "Name can not be empty.", "Ok");
                    entryName.Focus();
                    return;
                }
                if (this._profile.SEX < 0)
                {
                    await DisplayAlert("Alert", "Gender can not be empty.", "Ok");
                    picSex.Focus();
                    return;
                }
                // AGE is a string on the model; text that does not parse counts the same as under
                // 18, so "17" and "abc" are both rejected while "18" passes.
                int _Age = 0;
                if (!Int32.TryParse(this._profile.AGE, out _Age) || _Age < 18)
                {
                    await DisplayAlert("Alert", "People under age 18 are not allowed.", "Ok");
                    entryAge.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_profile.OCCUPATION))
                {
                    await DisplayAlert("Alert", "Occupation can not be empty.", "Ok");
                    entryOccupation.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_profile.CITY))
                {
                    await DisplayAlert("Alert", "City can not be empty.", "Ok");
                    entryCity.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_profile.INCOME))
                {
                    await DisplayAlert("Alert", "Income can not be empty.", "Ok");
                    entryIncome.Focus();
                    return;
                }
                // The UI is blocked only after every check passes, so validation alerts leave the
                // form editable.
                BlockUI(true);
                //SAVE
                var _savedProfile = await Helper.PostAPIAsync<PROFILE, PROFILE>("https://talrerix.example", "api/Profile/SaveProfile", _profile);
                if (_savedProfile != null)
                {
                    // The server reply replaces both _profile and the BindingContext, so the form
                    // shows server-assigned values such as the ID, which the later steps use.
                    BindingContext = _profile = _savedProfile;
                    await App.Database.SaveProfileAsync(_profile);
                    if (Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE) == CONS.USER_TYPE_PROFILE)
                    {
                        // For a profile user the saved ID becomes the user ID, so a newly created
                        // account is afterwards identified by its server ID.
                        Helper.SetConfigValue<int>(CONS.CNF_USER_ID, _profile.ID);
                    }
                }
                else
                {
                    await DisplayAlert("Alert", "Sorry we are unable to process your request now. Please try after some time or call our customer care.", "Ok");
                    entryName.Focus();
                    BlockUI(false);
                    return;
                }
                //Send SMS                 
                if (Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE) == CONS.USER_TYPE_AGNET)
                {
                    if (!IsEditMode)
                    {
                        var _saveMsg = string.Format("Dear {0}, You have been registered with {1} the best place to find your dream partner. Please click the link {2} to download our mobile app.",
                          _profile.NAME, "Talrerix", "http://talrerix.example/download.html");
                        await Helper.SendSMSAsyn(_profile.MOBILE, _saveMsg);
                        await Helper.PostAPIAsync<bool, object>("https://talrerix.example", "api/Profile/SaveTransaction", new { profileid = _profile.ID, agentid = 0, paystatus = 0 });
                    }
                    if (IsEditMode)
                    {
                        await Helper.PostAPIAsync<bool, object>("https://talrerix.example", "api/Profile/SaveTransaction", new { profileid = _profile.ID, agentid = 0, paystatus = 8 });
                    }
                    BlockUI(false);
                    await Navigation.PopAsync();
                }
                else
                {
                    // Non-agent users creating a profile get a verification code by SMS; the code
                    // is stored in config before LoginConfirm is pushed, and the early return
                    // skips the edit path.
                    if (!IsEditMode) //New Profile
                    {
                        int _vcode = Helper.NewVerificationCode();
                        string _saveMsg = string.Format("Dear {2}, Your Verification Code for {0} is {1}.",
                                "Talrerix", _vcode.ToString(), _profile.NAME);
                        await Helper.SendSMSAsyn(_profile.MOBILE, _saveMsg);
                        Helper.SetConfigValue<int>(CONS.CNF_MOBILE_VERIFICATION_CODE, _vcode);
                        await Helper.PostAPIAsync<bool, object>("https://talrerix.example", "api/Profile/SaveTransaction", new { profileid = _profile.ID, agentid = 0, paystatus = 0 });
                        BlockUI(false);
                        await Navigation.PushAsync(new LoginConfirm() { Title = string.Format("{0} {1}", _countrycode, _profile.MOBILE) });
                        return;
                    }
                    if (IsEditMode)
                    {
                        await Helper.PostAPIAsync<bool, object>("https://talrerix.example", "api/Profile/SaveTransaction", new { profileid = _profile.ID, agentid = 0, paystatus = 8 });
                    }
                    BlockUI(false);
                    // For edits the page stays open, and only profile users see a confirmation
                    // alert.
                    if (Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE) == CONS.USER_TYPE_PROFILE)
                    {
                        await DisplayAlert("Success", "Your Profile updated Successfully. It will reflect online after successfull verification.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose Source is "API" carry a message meant for display; anything
                // else shows the generic text. The UI is unblocked in both cases so Save can be
                // tried again.
                if (ex.Source == "API")
                {
                    await DisplayAlert("Alert", ex.Message, "Ok");
                }
                else
                {
                    await DisplayAlert("Alert", "Sorry we are unable to process your request now. Please try after some time or call our customer care.", "Ok");
                }
                entryMobileNumber.Focus();
                BlockUI(false);
                return;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A prefilled mobile number, from an edit or the mobile-number constructor, means the
            // cursor starts on the name instead.
            if (!string.IsNullOrWhiteSpace(entryMobileNumber.Text))
            {
                entryName.Focus();
            }
            else
            {
                entryMobileNumber.Focus();
            }
        }
        /// <summary>
        /// Disables the submit button and shows the spinner while a save is in progress; every exit
        /// after blocking must call it with false to make the form usable again.
        /// </summary>
        private void BlockUI(bool block)
        {
            btnSubmit.IsEnabled = !block;
            busy.IsVisible = block;
            busy.IsRunning = block;
        }
    }
}

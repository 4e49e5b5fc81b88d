/*
 * Holds the app-wide constants, the STATUS enum and two service interfaces. Helper in this
 * namespace uses many of the constants: the ACTION_ paths become relative request paths for
 * PostAPIAsync against API_URI. The KEY_ and VALUE_ pairs become the SMS form fields posted by
 * SendSMSAsyn. The CNF_ values are keys for the stored settings read and written by GetConfigValue
 * and SetConfigValue. The two interfaces declare an operation each and hold no implementation
 * here.
 */
using System;

namespace M.Common
{
    public static class CONS
    {
        public const string PRODUCT_NAME = "Metti";
        public const string PRODUCT_DOWNLOAD_LINK = "http://app.example/download.html";
        public const string DBNAME = "mdb.db";

        /// <summary>
        /// Relative paths with no leading slash: PostAPIAsync resolves each against the base
        /// address it is given, so a leading slash would replace any path segment of that base.
        /// </summary>
        public const string ACTION_GET_PROFILE = "api/Profile/GetProfile";
        public const string ACTION_GET_PROFILEBYID = "api/Profile/GetProfileById";
        public const string ACTION_SAVE_PROFILE = "api/Profile/SaveProfile";
        public const string ACTION_GET_AGENT = "api/Profile/GetAgent";
        public const string ACTION_DOWNLOAD_PROFILES = "api/Profile/DownloadProfiles";
        public const string ACTION_DOWNLOAD_TRANSACTIONS = "api/Profile/DownloadTransaction";
        public const string ACTION_DOWNLOAD_AGENT_PROFILES = "api/Profile/DownloadAgentProfiles";
        public const string ACTION_SAVE_TRANSACTION = "api/Profile/SaveTransaction";

        //User Type
        public const int USER_TYPE_AGNET = 1;
        public const int USER_TYPE_PROFILE = 2;

        public const string API_URI = "https://app.example";
        public const string SMS_URI = "https://control.msg91.com/api/sendhttp.php";
        public const string SMS_API_KEY = "YOUR_SMS_API_KEY";
        public const string SMS_SENDER_CODE = "SENDER_ID";
        /// <summary>
        /// Accepts an optional country prefix 91, written with a leading plus sign or up to two
        /// zeros and optionally followed by a dash, or else an optional single leading 0. After
        /// that it needs ten digits whose first digit is 7, 8 or 9.
        /// </summary>
        public const string REGEX_MOBILENO = @"^(?:(?:\+|0{0,2})91(\s*[\-]\s*)?|[0]?)?[789]\d{9}$";

        /// <summary>
        /// The placeholders are out of order in the text: {0} is what the code verifies, {1} is the
        /// code and {2} is the addressee's name. Callers must pass the arguments in that order, for
        /// example (PRODUCT_NAME, 1234, name).
        /// </summary>
        public const string FORMAT_OTP_TEXT = "Dear {2}, Your Verification Code for {0} is {1}.";
        /// <summary>
        /// Here {0} is the name, {1} the product and {2} the download link, in the order they
        /// appear.
        /// </summary>
        public const string FORMAT_SEND_PROFILE_REG_MESSAGE = "Dear {0}, You have been registered with {1} the best place to find your dream partner. Please click the link {2} to download our mobile app.";

        public const int PAGE_SIZE = 20;


        public const string CAPTION_SUCCESS = "Success";
        public const string CAPTION_ALERT = "Alert";
        public const string CAPTION_OK = "Ok";
        public const string CAPTION_VERIFY_MOBILE = "Verify your mobile number";
        public const string ERROR_NO_INTERNET = "Check your Internet Connection.";

        public const string ERROR_INVALID_MOBILE = "Invalid Mobile Number.";
        public const string ERROR_NO_MOBILE_REGISTERED = "Sorry your mobile number is not registered with us. Please contact customer care for more support.";
        public const string ERROR_UNABLE_TO_PROCESS_REQUEST = "Sorry we are unable to process your request now. Please try after some time or call our customer care.";
        public const string ERROR_EMPTY_NAME = "Name can not be empty.";
        public const string ERROR_EMPTY_GENDER = "Gender can not be empty.";
        public const string ERROR_EMPTY_EDUCATION = "Education can not be empty.";

        public const string ERROR_EMPTY_OCCUPATION = "Occupation can not be empty.";
        public const string ERROR_INVALID_AGE18 = "People under age 18 are not allowed.";
        public const string ERROR_EMPTY_INCOME = "Income can not be empty.";
        public const string ERROR_EMPTY_CITY = "City can not be empty.";

        public const string ERROR_INVALID_PIN = "Invalid Verification Pin";

        public const string ERROR_NO_INTERNET_CONNECTION_TOAST = "No Internet Connection. App will run in offline mode. Online functionality will not work.";

        public const string ERROR_SAVING_TO_DATABASE_FAILED = "Saving to Database Failed.";
        public const string SUCCESS_PROFILE_UPDATED = "Your Profile updated Successfully. It will reflect online after successfull verification.";

        /// <summary>
        /// Form field names posted by SendSMSAsyn, each paired with one of the SMS constants or
        /// with the caller's numbers and message.
        /// </summary>
        public const string KEY_AUTHKEY = "authkey";
        public const string KEY_MOBILES = "mobiles";
        public const string KEY_SENDER = "sender";
        public const string KEY_MESSAGE = "message";
        public const string KEY_ROUTE = "route";

        /// <summary>
        /// Sent as the route field; the caller in Helper marks it as the transactional route.
        /// </summary>
        public const string VALUE_ROUTE_TRANS = "4";

        /// <summary>
        /// Keys under which settings are stored as text rows by SetConfigValue and read back by
        /// GetConfigValue. Each value must stay distinct and unchanged, or a setting saved under
        /// the old key is no longer found and reads as default.
        /// </summary>
        public const string CNF_USER_TYPE = "2";
        public const string CNF_USER_ID = "3";
        public const string CNF_USER_NAME= "1";
        public const string CNF_MOBILE_VERIFICATION_CODE = "4";
        public const string CNF_LAST_AGENT_PROFILE_DOWNLOAD_SYNC_ID = "5";
        public const string CNF_PAGE_PROFILES = "6";
        public const string CNF_PAGE_PROFILES_PROPOSALS = "8";

        public const string CNF_PAGE_PROFILES_FAVOURITES = "9";
        public const string CNF_PAGE_AGENT_PROFILES = "10";
        public const string CNF_USER_PIN_VERIFIED = "11";

        public const string CNF_LAST_TRAN_SYNC_ID = "12";

        public const string PHOTO_OPTION_TAKE_PHOTO = "Take Photo";
        public const string PHOTO_OPTION_CHOOSE_PHOTO = "Choose Photo";
        public const string PHOTO_OPTION_CLEAR_PHOTO = "Clear Photo";

        /// <summary>
        /// Placed verbatim as the Basic credential on every PostAPIAsync request; nothing encodes
        /// it on the way.
        /// </summary>
        public const string API_AUTH_ID = "YOUR_API_AUTH_ID";

        //Field names of the agent JSON
        public const string FLD_AGENT_ID = "ID";
        public const string FLD_AGENT_NAME = "NAME";

    }

    /// <summary>
    /// Explicit numbers pin each member's integer value, so reordering members does not change what
    /// an existing value means.
    /// </summary>
    public enum STATUS
    {
        NEW=0,
        PROPOSALSENT=1,
        PROPOSALRECEIVED=2,
        PROPOSALACCEPTED=3,
        REJECTED=4,
        INACTIVE=5,
        ACTIVE=6,
        FAVOURITE=7,
        UPDATE=8
    }

    public interface IFileHelper
    {
        /// <summary>
        /// Maps a bare file name to a full local path; no implementation is in this namespace.
        /// </summary>
        string GetLocalFilePath(string filename);
    }

    public interface IResizeImageHelper
    {
        /// <summary>
        /// Returns the resized image bytes; width and height are floats and quality is an int.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height, int quality);
    }

}

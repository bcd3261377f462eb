using System;
using System.Collections.Generic;
using MELVOTIX.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MELVOTIX
{
    public partial class App : Application
    {
        /// <summary>
        /// SecureStorage key for the phone number. RestoreSession reads it back on start.
        /// </summary>
        public const string MobileKey = "mobile";
        /// <summary>
        /// SecureStorage key for the session token. RestoreSession only counts it as a login when
        /// it is exactly 64 characters.
        /// </summary>
        public const string TokenKey = "token";
        /// <summary>
        /// SecureStorage key for the "only my club" flag. It is stored as text, and only the exact
        /// value "true" turns the flag on.
        /// </summary>
        public const string OnlyMyClubKey = "onlymyclub";
        public const string MainPageTextKey = "mainpagetext";
        /// <summary>
        /// Preferences key for the server address. ServerLink falls back to DefaultServerLink while
        /// this key is unset.
        /// </summary>
        public const string ServerLinkKey = "ServerLink";
        public const string DefaultServerLink = "http://127.0.0.1:5080/";

        public static string Mobile = "";
        public static string Token = "";
        public static bool OnlyMyClub;
        public static string MainPageText;

        /// <summary>
        /// Set once at startup by RestoreSession. Pages check it before doing any work and redirect
        /// to Login when it is false.
        /// </summary>
        public static bool LogedIn;
        public static UserDataType UserData = new UserDataType();
        public static int BadTokenCounter;
        public const int BadTokenCounterMAX = 3;
        public static bool AccessProfile = true;
        public static bool AccessPigeon = true;
        public static int Paid = -1;
        public static bool inbox_new_msg;

        /// <summary>
        /// Read from Preferences on every access, so a changed address takes effect on the next
        /// request without a restart.
        /// </summary>
        public static string ServerLink => Preferences.Get(ServerLinkKey, DefaultServerLink);
        /// <summary>
        /// Marker text for a failed request. Callers test whether a response starts with it before
        /// parsing, as ShowPigeonList does.
        /// </summary>
        public const string ErrorOfSendRequest = "[[c#]<eRROR@sEND.cOm>]";
        public const string Version = "1.0.0";
        public const string HeightSign4Webview = "<!--[Height]";
        public static int HomePageHeight = 100;
        public const int smstime = 120;
        public const int defiqtime = 30;
        public static bool animationTF = true;
        public static string lang = "fa";
        public static bool PigeonSound = true;

        static DatabaseService database;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static DatabaseService Database
        {
            get
            {
                if (database == null)
                {
                    database = new DatabaseService();
                }
                return database;
            }
        }

        public static bool UpdateMst;
        public static bool UpdateReq;
        public static bool UpdateRequested;
        public static bool ForceReloadHTML;

        public static double SceenWidth;
        public static double SceenHeight;

        /// <summary>
        /// The gender lists in the three languages are parallel: the same index means the same
        /// value. ChipringModir compares gender against the Persian entries for male and female.
        /// </summary>
        public static List<string> ListGenderFA = new List<string> { "نر", "ماده", "جوجه", "نامشخص" };
        public static List<string> ListGenderAR = new List<string> { "ذكر", "أنثى", "فرخ", "غير معروف" };
        public static List<string> ListGenderEN = new List<string> { "Male", "Female", "Squab", "Unknown" };

        /// <summary>
        /// The colour lists are parallel, and index 0 is "unknown" in every language. ChipringModir
        /// turns a Persian colour into Arabic or English by index, so reordering one list alone
        /// gives wrong translations.
        /// </summary>
        public static List<string> ListRangFA = new List<string> { "نامشخص", "آبی", "آبی چکر", "دارک چکر", "قرمز", "قرمز چکر", "مشکی", "سفید", "ابلق", "طوسی", "زرد", "دودی" };
        public static List<string> ListRangAR = new List<string> { "غير معروف", "أزرق", "أزرق مشجر", "مشجر داكن", "أحمر", "أحمر مشجر", "أسود", "أبيض", "أبلق", "رمادي", "أصفر", "دخاني" };
        public static List<string> ListRangEN = new List<string> { "Unknown", "Blue", "Blue Checker", "Dark Checker", "Red", "Red Checker", "Black", "White", "Pied", "Grizzle", "Yellow", "Smoky" };

        /// <summary>
        /// The band colour lists are parallel in the same way and must be kept in the same order.
        /// </summary>
        public static List<string> ListRangePelakFA = new List<string> { "نامشخص", "قرمز", "سبز", "آبی", "زرد", "سفید", "مشکی", "صورتی", "طوسی", "نارنجی", "بنفش", "قهوه ای", "طلایی", "نقره ای" };
        public static List<string> ListRangePelakAR = new List<string> { "غير معروف", "أحمر", "أخضر", "أزرق", "أصفر", "أبيض", "أسود", "وردي", "رمادي", "برتقالي", "بنفسجي", "بني", "ذهبي", "فضي" };
        public static List<string> ListRangePelakEN = new List<string> { "Unknown", "Red", "Green", "Blue", "Yellow", "White", "Black", "Pink", "Grey", "Orange", "Violet", "Brown", "Gold", "Silver" };

        public static List<RaceType> races000 = new List<RaceType>();

        public static string countryto;
        public static string selectedcountry = "IR";
        public static string SelectedYear = "*";
        public static int statelist_id;
        public static string statelist_title;
        public static int clublist_id;
        public static string clublist_title;
        public static int stateracelist_stateid;
        public static string stateracelist_statename;
        public static int stateracelist_ejra;
        public static int stateracelist_pishero;
        public static int stateracelist_payan;
        public static int RaceSelectedTabindex;
        public static bool TimerOK;

        public static RaceType selectedrace4online;
        public static MajmaType selectedmajma4online;
        public static RahkeshType selectedrahkesh4online;
        public static DavarType selecteddavari;
        public static ClubRacesType selectedrace4admin;
        public static ClubMajmaType selectedmajma4admin;
        public static AdminClubUserType selecteduser4admingps;
        public static UserPigeonType pigeon_user_data;
        public static UserPigeonType pelak_search_data;
        public static InboxMessageType inbox_selected_message;
        public static string selected_device;
        public static string StrDavariSelectedDevice = "";
        public static bool davarmapresult;

        public static string rUserPigeonReq;
        public static int rUserPigeonId;
        public static string rUserPigeonTell;
        public static string rUserPigeonTitle;

        public static string ImgAxSource;
        public static string ImgAxTitle;
        public static string WebViewFormTitle;
        public static string WebViewFormUrl;

        public static string onlinemap_allgps;
        public static string onlinemap_from;
        public static string onlinemap_to;
        public static string onlinemap_km;
        public static string onlinemap_lat1;
        public static string onlinemap_lng1;

        public static string RahkeshMapFor;
        public static string RahkeshMapLat;
        public static string RahkeshMapLng;

        public static string ViewMapLat;
        public static string ViewMapLng;
        public static string ViewMapName;
        public static string ViewMapTell;

        public static string MiladiDate;
        public static string ShamsiDate;

        /// <summary>
        /// Screen size is stored in device-independent units. For example, 1080 px at density 2.75
        /// gives about 392.7. A density of 0 is treated as 1 so the division never produces
        /// infinity.
        /// </summary>
        public App()
        {
            var display = DeviceDisplay.MainDisplayInfo;
            double density = display.Density > 0 ? display.Density : 1;
            SceenWidth = display.Width / density;
            SceenHeight = display.Height / density;

            // The language and the "Loc" resource must be set before any page is built. Page
            // layouts read Application.Current.Resources["Loc"] while they are being constructed.
            lang = Preferences.Get("language", "fa");
            Localization.Instance.SetLanguage(lang, false);
            Resources["Loc"] = Localization.Instance;

            UserData = new UserDataType();
            races000 = new List<RaceType>();
            SelectedYear = "*";
            // The session is restored before MainPage is created, so the first page already sees
            // the correct LogedIn value.
            RestoreSession();

            MainPage = new MainPage();
        }

        /// <summary>
        /// Blocks on SecureStorage during startup. If any read fails, all three values are reset,
        /// which leaves the app logged out. A missing entry becomes "", so the Length checks below
        /// never see null.
        /// </summary>
        static void RestoreSession()
        {
            try
            {
                Mobile = SecureStorage.GetAsync(MobileKey).GetAwaiter().GetResult() ?? "";
                Token = SecureStorage.GetAsync(TokenKey).GetAwaiter().GetResult() ?? "";
                OnlyMyClub = SecureStorage.GetAsync(OnlyMyClubKey).GetAwaiter().GetResult() == "true";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Mobile = "";
                Token = "";
                OnlyMyClub = false;
            }
            // A login needs both a token of exactly 64 characters and a non-empty mobile number.
            LogedIn = Token.Length == 64 && Mobile.Length > 0;
        }
    }
}

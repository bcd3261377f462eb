/*
 * Static helpers shared across the app. They play a throttled sound, convert Persian and Gregorian
 * date strings, wrap null-tolerant string functions, scale sizes to the screen and send HTTP
 * requests. SendRequestPostAsync is the main path. It stamps a Req with App-wide token, phone,
 * version, language and year, then signs it with CreateSEC (an MD5 over the fields plus a random
 * suffix). It then AES-encrypts each field with a key built from that signature and posts the
 * JSON. Shared static state (player, lastPlayTime, sizing values) has no locking.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MELVOTIX;
using MELVOTIX.Models;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using Xamarin.Essentials;
using Plugin.SimpleAudioPlayer;
using System.Net;
using Xamarin.Forms;

namespace MELVOTIX.Models
{
    class MyClass
    {
        public static string BadTokenMessageFIX = "[[c#]<bAD@tOKEN.cOm>]";
        public static string UpdateMessageFIXreq = "[[c#]<req@uPDATE.cOm>]";
        public static string UpdateMessageFIXmst = "[[c#]<mst@uPDATE.cOm>]";
        /// <summary>
        /// pi is a string, not a number: it is concatenated into both the CreateSEC hash input and
        /// the AES passphrase, so changing a digit changes every signature and key.
        /// </summary>
        public static string pi = "3.1415926536";

        public static ISimpleAudioPlayer player = null;
        public static DateTime lastPlayTime = DateTime.MinValue;

        /// <summary>
        /// Plays the embedded mp3 unless App.PigeonSound is off or the last play was under 10
        /// seconds ago. Calls at 0 s, 4 s and 12 s play only at 0 s and 12 s, because lastPlayTime
        /// changes only when sound actually plays. The player is created and loaded once on first
        /// use, then reused.
        /// </summary>
        public static void PlaySound()
        {
            if (!App.PigeonSound )
            {
                return;
            }

            if (lastPlayTime != DateTime.MinValue)
            {
                var e = DateTime.Now - lastPlayTime;
                if (e.TotalSeconds < 10)
                {
                    //تا 10 ثانیه صدا نزند که این بار قبل همزمان پخش ش باعث کند شدن اپ می شود
                    return;
                }
            }

            if (player == null)
            {
                player = CrossSimpleAudioPlayer.Current;
                // GetManifestResourceStream returns null if this resource name doesn't match an
                // embedded asset, so the name must track the asset's namespace and path.
                Stream s = typeof(MainPage).GetTypeInfo().Assembly.GetManifestResourceStream("MELVOTIX.Assets.sound.mp3");
                player.Load(s);
            }

            player.Play();
            lastPlayTime = DateTime.Now;
        }

        /// <summary>
        /// Converts a Persian y/m/d string, dash or slash separated, to Gregorian yyyy/MM/dd;
        /// 1403/1/1 maps to 20 March 2024. Blank input gives an empty string. Input without exactly
        /// three parts, with a year above 2000 (taken as already Gregorian), or failing to parse
        /// comes back unchanged.
        /// </summary>
        public static string ConvertToGregorianDate(string persianDate)
        {
            if (string.IsNullOrWhiteSpace(persianDate) && string.IsNullOrWhiteSpace(persianDate))
            {
                return string.Empty;
            }
            try
            {
                string[] splitData = persianDate.Replace('-', '/').Split('/');
                System.Console.WriteLine( splitData.Length);
               if ( splitData.Length != 3)
               {
                    return persianDate;

                }
                int year = int.Parse(splitData[0]);

                if (year > 2000)
                {
                    return persianDate;
                }

                int month = int.Parse(splitData[1]);
                int day = int.Parse(splitData[2]);
                DateTime gregorianDate = new PersianCalendar().ToDateTime(year, month, day, 0, 0, 0, 0);
                return gregorianDate.ToString("yyyy/MM/dd");
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            return persianDate;
        }

        public static string MaskLast5(string input)
        {
            return input;
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture and returns Persian year/MM/dd
        /// with zero-padded month and day, so 2024-03-20 gives 1403/01/01. Unparseable input is
        /// returned unchanged.
        /// </summary>
        public static string ConvertToPersianDate(string gregorianDate)
        {
            try
            {
                DateTime date;
                if (!DateTime.TryParse(gregorianDate, out date))
                    return gregorianDate; // اگه تبدیل نشد همون ورودی رو برگردون

                System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();

                int year = pc.GetYear(date);
                int month = pc.GetMonth(date);
                int day = pc.GetDayOfMonth(date);

                return string.Format("{0}/{1:00}/{2:00}", year, month, day); // مثل 1404/04/17
            }
            catch
            {
            }
            return gregorianDate; 
        }

        /// <summary>
        /// Replaces dashes with slashes, parses, subtracts the minutes and formats with seconds;
        /// 00:10 minus 15 lands at 23:55 on the previous day. A negative count adds minutes, and
        /// null or unparseable input is returned as given.
        /// </summary>
        public static string SubtractMinutes(string dateTimeString, int minutesToSubtract)
        {
            try
            {
                DateTime originalDate =  DateTime.Parse(dateTimeString.Replace("-","/"));
                DateTime newDate = originalDate.AddMinutes(-minutesToSubtract);
                return newDate.ToString("yyyy/MM/dd HH:mm:ss");

            }
            catch
            {
            }
            return dateTimeString;

        }
        /// <summary>
        /// Expects a date-only string because it appends midnight before parsing, and does not pad,
        /// so 2024-03-20 gives 1403/1/1. Any failure returns the input.
        /// </summary>
        public static string Miladi2Shamsi(string str)
        {
            try
            {
                DateTime datetime = DateTime.Parse(str + " 00:00:00");
                var pc = new System.Globalization.PersianCalendar();
                return pc.GetYear(datetime).ToString() + "/" + pc.GetMonth(datetime).ToString() + "/" + pc.GetDayOfMonth(datetime).ToString();
            }
            catch
            {
                return str;
            }
        }
        /// <summary>
        /// Formats the current tick count as 20 zero-padded lowercase hex digits, so two calls
        /// within the same tick return the same string.
        /// </summary>
        public static string RandomString20()
        {
            return DateTime.Now.Ticks.ToString("x20");
        }

        /// <summary>
        /// The vb helpers treat null as empty instead of throwing: vbLength gives 0, vbContain and
        /// vbStartsWith give false, and vbLower gives an empty string.
        /// </summary>
        static public int vbLength(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            return str.Length;
        }

        static public bool vbContain(string iimainstr, string iisubstr)
        {
            if (string.IsNullOrEmpty(iimainstr))
            {
                return false;
            }

            return iimainstr.Contains(iisubstr);
        }

        static public bool vbStartsWith(string iimainstr, string iisubstr)
        {
            if (string.IsNullOrEmpty(iimainstr))
            {
                return false;
            }

            return iimainstr.StartsWith(iisubstr);
        }

        public static double MainWidthSize = 100;
        public static double MarginSize = 2;
        public static double _FONT_SIZE_N = 2.5;

        static public string vbLower(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            return str.ToLower();
        }

        /// <summary>
        /// Null or empty text gives empty, and an empty find string returns the text unchanged,
        /// where string.Replace would throw. A null replacement deletes the matches.
        /// </summary>
        static public string vbReplace(string iimainstr, string iifind, string iireplacement)
        {
            if (string.IsNullOrEmpty(iimainstr) || string.IsNullOrEmpty(iifind))
            {
                return iimainstr ?? string.Empty;
            }

            return iimainstr.Replace(iifind, iireplacement ?? string.Empty);
        }

        /// <summary>
        /// Clamps instead of throwing. A length at or past the end returns the whole string, and
        /// zero or negative gives empty; vbLeft("abcdef", 3) is "abc" and vbRight with 3 is "def".
        /// </summary>
        static public string vbLeft(string str, int iiLength)
        {
            if (string.IsNullOrEmpty(str) || iiLength <= 0)
            {
                return string.Empty;
            }

            return iiLength >= str.Length ? str : str.Substring(0, iiLength);
        }

        static public string vbRight(string str, int iiLength)
        {
            if (string.IsNullOrEmpty(str) || iiLength <= 0)
            {
                return string.Empty;
            }

            return iiLength >= str.Length ? str : str.Substring(str.Length - iiLength);
        }

        /// <summary>
        /// Maps Extended Arabic-Indic digits (U+06F0 to U+06F9) and Arabic-Indic digits (U+0660 to
        /// U+0669) to ASCII 0 to 9. It drops whitespace, control and format characters such as
        /// zero-width joiners, so "۱۲ ۳" becomes "123".
        /// </summary>
        static public string CleanString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if (c >= '\u06F0' && c <= '\u06F9')
                {
                    sb.Append((char)('0' + (c - '\u06F0')));
                }
                else if (c >= '\u0660' && c <= '\u0669')
                {
                    sb.Append((char)('0' + (c - '\u0660')));
                }
                else if (!char.IsWhiteSpace(c) && !char.IsControl(c) && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.Format)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// DependencyService.Get returns null when no platform implementation is registered, and
        /// the null-conditional call then does nothing.
        /// </summary>
        public static void ShowToast(string message)
        {
            /// platform-specific implementations
            var toast = DependencyService.Get<IToastMessage>();
            toast?.Show(message);
        }

        /// <summary>
        /// True only for full Internet access; Local, ConstrainedInternet and None all give false.
        /// </summary>
        public static bool INTERNET()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)

            {
                return true;
            }
            else
            {

                return false;
            }
        }


        /// <summary>
        /// Returns the body text whatever the status code, since success is never checked. Any
        /// exception is logged and becomes App.ErrorOfSendRequest, so failure arrives as that value
        /// instead of an exception.
        /// </summary>
        public static async Task<string> SendRequest(string iiURL)
        {
            try
            {

                using (var hh = new HttpClient())
                {
                    var response = await hh.GetAsync(iiURL);


                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    {
                        return await reader.ReadToEndAsync();
                    }

                }

            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return App.ErrorOfSendRequest;
            }
        }

        /// <summary>
        /// Turns a percentage of App.SceenWidth into whole units, truncating, so DSW(25) at width
        /// 400 gives 100; DSH does the same with height.
        /// </summary>
        public static int DSW(double iiD)
        {
            return (int)(iiD * App.SceenWidth / 100.0);
        }

        public static int DSH(double iiD)
        {
            return (int)(iiD * App.SceenHeight / 100.0);
        }

        /// <summary>
        /// Scales by the mean of screen width and height, divided by 120 for English and 100
        /// otherwise. With width 400 and height 800, DSFont(3) gives 15 in English and 18
        /// otherwise.
        /// </summary>
        public static int DSFont(double iiD)
        {
            if (App.lang == "en")
            {
                return (int)(iiD * ((App.SceenWidth + App.SceenHeight) / 2) / 120.0);
            }
            else
            {
                return (int)(iiD * ((App.SceenWidth + App.SceenHeight) / 2) / 100.0);
            }
        }

        /// <summary>
        /// Modifies the passed Req in place, since reqtemp is the same object. Afterwards its
        /// fields hold ciphertext, and resending it would encrypt them again. Any failure,
        /// including a timeout, returns App.ErrorOfSendRequest.
        /// </summary>
        public static async Task<string> SendRequestPostAsync(Req iiData)
        {
            int ssTimeout = 30;
            try
            {
                // The hashing, encryption and send run inside Task.Run. The four upuser-style
                // request names raise the 30-second timeout to 60 before the client is built.
                return await Task.Run(async () =>
                {
                    if (iiData.req == "upuser" || iiData.req == "upuserpigeon" || iiData.req == "adminupuser" || iiData.req == "adminupuserpigeon")
                    {
                        ssTimeout = 60;
                    }
                    var reqtemp = iiData;
                    reqtemp.tok = App.Token;
                    reqtemp.tel = App.Mobile;
                    reqtemp.ver = App.Version;
                    reqtemp.ve = Preferences.Get("language", "fa");
                    reqtemp.vf = App.SelectedYear;

                    // The signature is taken over plaintext fields and must come first, because it
                    // seeds the AES passphrase.
                    reqtemp.sec = CreateSEC(reqtemp);

                    //AES enc:7-26
                    AesEncryption aesEncryption = new AesEncryption(reqtemp.sec + pi + FixString());

                    // The key comes from sec + pi + FixString, and sec ends in a fresh random
                    // suffix, so each request gets its own key. sec itself stays plaintext, and
                    // fil is neither signed nor encrypted.
                    reqtemp.ver = aesEncryption.Encrypt(reqtemp.ver);
                    reqtemp.tok = aesEncryption.Encrypt(reqtemp.tok);
                    reqtemp.req = aesEncryption.Encrypt(reqtemp.req);
                    reqtemp.tel = aesEncryption.Encrypt(reqtemp.tel);
                    reqtemp.v0 = aesEncryption.Encrypt(reqtemp.v0);
                    reqtemp.v1 = aesEncryption.Encrypt(reqtemp.v1);
                    reqtemp.v2 = aesEncryption.Encrypt(reqtemp.v2);
                    reqtemp.v3 = aesEncryption.Encrypt(reqtemp.v3);
                    reqtemp.v4 = aesEncryption.Encrypt(reqtemp.v4);
                    reqtemp.v5 = aesEncryption.Encrypt(reqtemp.v5);
                    reqtemp.v6 = aesEncryption.Encrypt(reqtemp.v6);
                    reqtemp.v7 = aesEncryption.Encrypt(reqtemp.v7);
                    reqtemp.v8 = aesEncryption.Encrypt(reqtemp.v8);
                    reqtemp.v9 = aesEncryption.Encrypt(reqtemp.v9);
                    reqtemp.va = aesEncryption.Encrypt(reqtemp.va);
                    reqtemp.vb = aesEncryption.Encrypt(reqtemp.vb);
                    reqtemp.vc = aesEncryption.Encrypt(reqtemp.vc);
                    reqtemp.vd = aesEncryption.Encrypt(reqtemp.vd);
                    reqtemp.ve = aesEncryption.Encrypt(reqtemp.ve);
                    reqtemp.vf = aesEncryption.Encrypt(reqtemp.vf);
                    var content = new StringContent(JsonSerializer.Serialize(reqtemp), Encoding.UTF8, "application/json");

                    using (var client = new HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(ssTimeout);
                        var response = await client.PostAsync(App.ServerLink, content);
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            return await reader.ReadToEndAsync();
                        }
                    }
                });
            }
            catch{ }

            return App.ErrorOfSendRequest;
        }
        /// <summary>
        /// Returns 32 lowercase hex characters; null and empty input both hash the empty string.
        /// </summary>
        public static string GetMD5(string iiInput)
        {
            string output = string.Empty;

            if (!string.IsNullOrEmpty(iiInput))
            {
                output = iiInput;
            }

            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(output));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString().ToLower();
            }
        }

        /// <summary>
        /// Returns a fixed string joined by "=". It feeds both the CreateSEC input and the AES
        /// passphrase, so changing it changes every signature and key.
        /// </summary>
        public static string FixString()
        {
            string s = "+98";
            string p = "0098";
            return s + "=" + p;
        }
        /// <summary>
        /// Takes each of eight random bytes mod 16 as one hex digit, so bytes 0x1F and 0xA3 become
        /// "f" and "3".
        /// </summary>
        public static string RandomString()
        {
            string output = string.Empty;
            byte[] crr = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(crr);
            }
            for (byte i = 0; i < 8; i++)
            {
                output = output + (crr[i] % 16).ToString("x");
            }
            return output.ToLower();
        }

        /// <summary>
        /// Hashes a fixed prefix, v0, r, ver, tok, pi, tel, v1 to vf, req and FixString in this
        /// exact order, with null fields adding nothing. It then appends r in clear, giving 40 hex
        /// characters. Any check must use the same order and take the last 8 characters as r.
        /// </summary>
        public static string CreateSEC(Req iiPost)
        {
            string r = RandomString();

            var ret = GetMD5("SEC_SALT_PLACEHOLDER" + iiPost.v0 + r
                 + iiPost.ver
                 + iiPost.tok
                 + pi
                 + iiPost.tel
                 + iiPost.v1
                 + iiPost.v2
                 + iiPost.v3
                 + iiPost.v4
                 + iiPost.v5
                 + iiPost.v6
                 + iiPost.v7
                 + iiPost.v8
                 + iiPost.v9
                 + iiPost.va
                 + iiPost.vb
                 + iiPost.vc
                 + iiPost.vd
                 + iiPost.ve
                 + iiPost.vf
                 + iiPost.req
                 + FixString()
            ) + r;
            return ret;
        }

    }
}

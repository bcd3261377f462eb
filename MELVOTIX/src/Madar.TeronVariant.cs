/*
 * Fetches a list of records from the server for the code held in preference "h", shows them in a
 * collection view, and opens a popup with a photo and details when an item's image is tapped. The
 * constructor fills header labels from preferences, checks the "cnl_" counter keys, then starts
 * masterRender without awaiting it. masterRender parses the JSON array into MasInfo objects, or
 * shows the retry panel on any failure. Image taps go through MasterIngLog, which logs the tap to
 * the server and fills the popup. The buttons change the "cnl_" counters in preferences and report
 * them with myReader2serverin.
 */
using FFImageLoading.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Madar : ContentPage
    {
		/// <summary>
		/// Builds the page and starts the data load. The load runs asynchronously, so the
		/// constructor returns before any server data has arrived.
		/// </summary>
		public Madar()
		{
			InitializeComponent();
			BindingContext = new VmMod();
			lblMadar.Text = Preferences.Get("e", "") + " :" + Preferences.Get("b", "");
			lblTitle.Text = Preferences.Get("d", "");

			// Counts the non-empty keys "cnl_0", "cnl_1" and so on, stopping at the first empty
			// one, so item ends between 0 and 9. For example, if cnl_0 and cnl_1 are set and cnl_2
			// is empty, item is 2.
			var item = 0;
			while (item < 9)
			{
				if (Preferences.Get("cnl_" + item, "") == "")
				{
					break;
				}
				item = item + 1;
			}

			// The default "-1" means only a stored "0" enters this branch. A non-empty cnl_2 also
			// means the loop passed index 2, so item is at least 3 here.
			var pgnTest = Preferences.Get("cnl_2", "-1");
			if (pgnTest == "0")
            {
				Preferences.Set("cnl_" + item, "1");
				buttonClear.IsVisible = true;
				// A successful load later overwrites this label with the fetched record count.
				lblCount.Text = (item) + " | " + Translator.GetValue("index", typeof(Madar), Language.LanguageR);
			}

			masterRender();

		}



		/// <summary>
		/// Loads the records and switches between the list, the retry panel and the spinner. It is
		/// also re-run by btnretry_Clicked.
		/// </summary>
		async void masterRender()
		{
			// Copies part_view's height as it is at call time. On the first call the page may not
			// have been laid out yet.
			boxDOD2.HeightRequest = part_view.Height;
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				try
				{
				HttpClient m_client = new HttpClient();
				var retro2 = await m_client.GetAsync(Teron.SERVER_ADDRESS + "masters/getMastersInfo2.php?userid=" + Teron.SERVER_USER + "&mastercode=" + Preferences.Get("h", ""));
				string textLogin2 = await retro2.Content.ReadAsStringAsync();
				// The body must be a JSON array. Invalid JSON or a non-array root throws and ends
				// in the catch below.
				var json = System.Text.Json.JsonDocument.Parse(textLogin2);
				var own = json.RootElement.EnumerateArray();
                // An empty array is reported with the same server-address error text as a failed
                // request.
                if (own.Count() > 0)
				{
					lblInfo.Text = "";
					// Select is lazy. A property missing from an element throws only when the
					// sequence is enumerated, and that first happens at the Count call below,
					// inside this try. The Persian word in lname is swapped for its translated
					// equivalent. Both photo hashes keep 8 hex characters, for comparison with
					// Teron.defphotohash in MasterIngLog.
					IEnumerable arrayPigeons = own.Select(x => new MasInfo
					{
						id = x.GetProperty("id").ToString(),
						idd = x.GetProperty("idd").ToString(),
						piccode = x.GetProperty("piccode").ToString(),
						pgnuserid = x.GetProperty("pgnuserid").ToString(),
						fname = x.GetProperty("fname").ToString(),
						lname = x.GetProperty("lname").ToString().Replace("زنده", Translator.GetValue("alive", typeof(Madar), Language.LanguageR)),
						phone = x.GetProperty("phone").ToString(),
						gender = x.GetProperty("gender").ToString(),
						mbirthdate = x.GetProperty("mbirthdate").ToString(),
						color = x.GetProperty("color").ToString(),
						category = x.GetProperty("category").ToString(),
						status = x.GetProperty("status").ToString(),
						nation = x.GetProperty("nation").ToString(),
						countrycode = x.GetProperty("countrycode").ToString(),
						cityname = x.GetProperty("cityname").ToString(),
						citycode = x.GetProperty("citycode").ToString(),
						provincename = x.GetProperty("provincename").ToString(),
						piccode1 = x.GetProperty("piccode1").ToString(),
						uphotohash = GetHashCode(x.GetProperty("uphoto1").ToString(), 8),
						piccode2 = x.GetProperty("piccode2").ToString(),
						pphotohash = GetHashCode(x.GetProperty("pphoto1").ToString(), 8),
						nestempty = x.GetProperty("nestempty").ToString(),
						mbandlast = x.GetProperty("mbandlast").ToString(),
						mbandlastyear = x.GetProperty("mbandlastyear").ToString(),
						mbandori = x.GetProperty("mbandori").ToString(),
						madarchc = x.GetProperty("madarchc").ToString(),
						mbandchc = x.GetProperty("mbandchc").ToString(),
						f_name = x.GetProperty("f_name").ToString(),
						user_name = x.GetProperty("user_name").ToString(),
						code1 = x.GetProperty("code1").ToString(),
						code2 = x.GetProperty("code2").ToString(),
						code3 = x.GetProperty("code3").ToString(),
						code4 = x.GetProperty("code4").ToString()
					});
					// Count() > 0 was checked above, so DefaultIfEmpty never adds its default
					// element here.
					var info_pgn = (from s in arrayPigeons.Cast<dynamic>()
									select s).DefaultIfEmpty();
					clv1.ItemsSource = info_pgn;
					part_view.IsVisible = true;
					part_retry.IsVisible = false;
					ai1.IsRunning = false;
					// Count enumerates the lazy query again and rebuilds every MasInfo.
					lblCount.Text = info_pgn.Count() + " | " + Translator.GetValue("index", typeof(Madar), Language.LanguageR);
				}
				else
				{
					lblretrymsg.Text = Translator.GetValue("err_server_addr", typeof(Madar), Language.LanguageR);
					part_retry.IsVisible = true;
					ai1.IsRunning = false;
				}
				}
				catch (Exception)
				{
					lblretrymsg.Text = Translator.GetValue("err_server_addr", typeof(Madar), Language.LanguageR);
					part_retry.IsVisible = true;
					ai1.IsRunning = false;
				}

			}
			else
			{
				lblretrymsg.Text = Translator.GetValue("err_internet", typeof(Madar), Language.LanguageR);
				part_retry.IsVisible = true;
				ai1.IsRunning = false;
			}
		}

		/// <summary>
		/// Increments the numeric counter in cnl_0 and reports App.itemSel to the server. It then
		/// shows the new count and opens a fresh Madar page, which re-runs the constructor. A
		/// non-numeric cnl_0 makes Convert.ToInt32 throw, and the error is shown in an alert.
		/// </summary>
		async void Button_Clicked(object sender, EventArgs e)
		{
			try
			{
				var item = Preferences.Get("cnl_0", "0");
				int newitem = Convert.ToInt32(item) + 1;
				Preferences.Set("cnl_0", newitem.ToString());
				string myurl = App.itemSel;
				// This call is not awaited, so the message and navigation below happen before the
				// request completes.
				myReader2serverin("masters", Preferences.Get("a1", ""), Preferences.Get("a2", ""), myurl);
				Protell.Show(Translator.GetValue("talgr", typeof(Madar), Language.LanguageR) + newitem, MELVOTIX.Enum.Time.Medium);
				await Navigation.PushAsync(new Madar());
			}
			catch (Exception ex)
			{
				await DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
			}
		}

		private void btnPopClose_Clicked(object sender, EventArgs e)
		{
			try
			{
				PigeonPopup.IsVisible = false;
			}
			catch (Exception ex)
			{
				DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
			}
		}

		/// <summary>
		/// Hides the retry panel, restarts the spinner and runs the load again.
		/// </summary>
		void btnretry_Clicked(System.Object sender, System.EventArgs e)
		{
			part_retry.IsVisible = false;
			ai1.IsRunning = true;
			masterRender();
		}

		/// <summary>
		/// Uploads the tapped image as a 400x400 JPEG. It then uploads the popup user image at
		/// 180x144 and reloads the page only when the threshold query answers "OK".
		/// </summary>
		private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			try
			{
				// If the sender is not an Image, image is null and the next line throws, which
				// lands in the catch.
				var image = sender as Image;

				Byte[] btData = KazLib.Videos.CompressToJpg(image.Source as FileImageSource, 400, 400);
				var setMadarPic = await Teron.UpdatePicPigeon(0, Preferences.Get("h", ""), "1", btData);
				// A "-1" upload result is logged with the byte count and ends the handler before
				// the second upload.
				if (setMadarPic == "-1")
				{
					await Teron.testlog(btData.Length + " - " + setMadarPic);
					return;
				}

				var info = await Teron.GetInfoIng("master-set-threshold");
				Byte[] PigeonCompressToJpg = KazLib.Videos.CompressToJpg(imgUserPop.Source as ImageSource, 180, 144);
				await Teron.UpdatePicPigeon(1, Preferences.Get("a1", ""), "2", PigeonCompressToJpg);
				if (info == "OK")
				{

					Protell.Show(Translator.GetValue("save", typeof(Madar), Language.LanguageR));
					await Navigation.PushAsync(new Madar());
				}
						
				else
					await DisplayAlert(Translator.GetValue("ok", typeof(Madar), Language.LanguageR), info, Translator.GetValue("ok", typeof(Madar), Language.LanguageR));
			}
			catch (Exception Ex)
			{
				await DisplayAlert(Translator.GetValue("er", typeof(Madar), Language.LanguageR), Ex.Message.ToString(), Translator.GetValue("ok", typeof(Madar), Language.LanguageR));
			}
		}

		/// <summary>
		/// Resets cnl_0 to "0" and reports a shortened App.itemSel. The label and button hide
		/// without waiting for the request.
		/// </summary>
		private void buttonClear_Clicked(object sender, EventArgs e)
		{
			Preferences.Set("cnl_0", "0");
			string myurl = App.itemSel;
			// The length test uses the trimmed text but the cut uses the untrimmed length. For
			// example, "1234" becomes "123", while "123" stays as it is.
			if (myurl.Trim().Length > 3)
				myurl = myurl.Substring(0, myurl.Length - 1);
			myReader2serverin("masters", Preferences.Get("a1", ""), Preferences.Get("a2", ""), myurl);

			lblInfo.IsVisible = false;
			buttonClear.IsVisible = false;
			Protell.Show(Translator.GetValue("mcmsg", typeof(Madar), Language.LanguageR));
		}

		/// <summary>
		/// Opens the popup in "M" mode for the tapped record. For cultures starting with "fa",
		/// mbirthdate is then parsed and placed in the Persian calendar, and a parse failure is
		/// shown in an alert.
		/// </summary>
		public void TapimgUserPop(System.Object sender, System.EventArgs e)
		{
			var stringLocale = ((View)sender).BindingContext;
			MasterIngLog(stringLocale, "M");
			var f = (MasInfo)stringLocale;
			var cul = System.Globalization.CultureInfo.CurrentCulture;
			if (cul.ToString().StartsWith("fa"))
			{
				try
				{
					System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();
					System.DateTime dtm = DateTime.Parse(f.mbirthdate);
					string dd = pc.GetWeekOfYear(dtm, cul.DateTimeFormat.CalendarWeekRule, cul.DateTimeFormat.FirstDayOfWeek).ToString();
				}
				catch (Exception ex)
				{
					DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
				}
			}
		}
		public void TapimgPigeonPop(System.Object sender, System.EventArgs e)
		{
			var stringLocale = ((View)sender).BindingContext;
			MasterIngLog(stringLocale, "P");
		}


		/// <summary>
		/// Takes the number before '|' in lblCount and zeroes that counter key. For example, "3 |
		/// ..." sets cnl_3 to "0".
		/// </summary>
		void Button_Clicked_1(System.Object sender, System.EventArgs e)
		{
			Preferences.Set("cnl_" + lblCount.Text.Split('|')[0].Trim(), "0");
			lblInfo.IsVisible = false;
			buttonClear.IsVisible = false;
			Protell.Show(Translator.GetValue("mcmsg", typeof(Madar), Language.LanguageR));
		}

		/// <summary>
		/// Encodes the text as UTF-32, hashes it with SHA-1 and writes the 20-byte digest as 40 hex
		/// digits without dashes. It then lowercases the result and keeps the first length
		/// characters. With length 8, that is the first 4 bytes of the digest. A length above 40
		/// makes Substring throw.
		/// </summary>
		string GetHashCode(string value, int length)
		{
			string hashCode;
			byte[] stringbytes = Encoding.UTF32.GetBytes(value);
			var sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			hashCode = BitConverter.ToString(sha.ComputeHash(stringbytes)).Replace("-", "");
			hashCode = hashCode.ToLower().Substring(0, length);

			return hashCode;
		}

		/// <summary>
		/// Sends the counter value to "&lt;method&gt;/mycnl.php" with the user and picture codes as
		/// query parameters. Callers do not await it, so a failure appears only as an alert.
		/// </summary>
		private async void myReader2serverin(string method, string myID, string piccode, string cnl)
		{
			try
			{
				HttpClient m_client = new HttpClient();
				var retro = await m_client.GetAsync(Teron.SERVER_ADDRESS + method + "/mycnl.php?userid=" + Teron.SERVER_USER +
					"&myid=" + myID + "&piccode=" + piccode + "&cnl=" + cnl);
				string textLogin = await retro.Content.ReadAsStringAsync();
			}
			catch (Exception ex)
			{
				await DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
			}
		}


		private void TapGestureRecognizer2_Tapped(object sender, EventArgs e)
		{
			try
			{
				PigeonPopup.IsVisible = false;
			}
			catch (Exception ex)
			{
				DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
			}
		}

		/// <summary>
		/// Logs the tap on the server, then fills the popup for a record. typesel is "P" for the
		/// pigeon view, and any other value gives the user view. The log request is waited on with
		/// .Result, which blocks the calling thread until the server responds.
		/// </summary>
		private void MasterIngLog(object stringLocale, string typesel)
		{
			try
			{
				var f = (MasInfo)stringLocale;
				HttpClient m_client = new HttpClient();
				var retro2 = m_client.GetAsync(Teron.SERVER_ADDRESS + "nestsms/masIngLog.php?userid=" + Teron.SERVER_USER +
					"&mymasterid=" + f.id + "&typesel=" + typesel + "&dt=" + Preferences.Get("zip", "")).Result;

				if (typesel == "P")
				{
					Stream streamP = Teron.GetImageStream(Teron.SERVER_ADDRESS + "pigeon/thumb.php?idd=" + f.idd);
					// A null thumbnail stream falls back to a bundled image, chosen by whether
					// gender is "2".
					imgPigeonPop.Source = (streamP != null) ? ImageSource.FromStream(() => streamP) :
                        ImageSource.FromFile(f.gender == "2" ? "xpigeon.png" : "xerkat.png");

					// A photo whose hash matches the default-photo hash gets a green background.
					// The same check is made for the user photo below.
					if (f.pphotohash == Teron.defphotohash) imgPigeonPop.BackgroundColor = Color.FromHex("#00ff00");

					var getMyLofts = Teron.getMyLofts(Preferences.Get("GroupId", "0")).Result;
					if (getMyLofts != "")
					{
						// getMyLofts is a comma-separated list of IDs. The first ID whose Located
						// list has an entry matching piccode1 shows the rank labels, and the loop
						// stops there.
						foreach (var item in getMyLofts.Split(','))
						{
							var getUser = Teron.getUserID(item).Located.Find(s => s.PicCode == f.piccode1);
							if (getUser != null)
							{
								lblPopRotbe2.IsVisible = true;
								lblPopRotbe.IsVisible = true;
								lblPopRotbe2.Text = Converter.ToCorrectPersianText(Teron.GetPigeonArmyRankNo(getUser.DicatedMasterID,
									getUser.PicCode, f.idd));
								break;
							}
						}
					}
					lblPopMorabi2.Text = f.activebox;
				}
				else
				{
					Stream streamM = Teron.GetImageStream(Teron.SERVER_ADDRESS + "masters/thumb.php?picid=" + f.piccode1);
					imgUserPop.Source = (streamM != null) ? ImageSource.FromStream(() => streamM) : ImageSource.FromFile(getgender(f.gender));
					if (f.uphotohash == Teron.defphotohash) imgUserPop.BackgroundColor = Color.FromHex("#00ff00");
					// The user view resizes the frame to 300 by 510. The pigeon view leaves the
					// frame size unchanged.
					axFrame.WidthRequest = 300;
					axFrame.HeightRequest = 510;
				}
				PigeonPopup.IsVisible = true;
			}
			catch (Exception ex)
			{
				DisplayAlert(Translator.GetValue("err", typeof(ReadMe), Language.LanguageR), ex.Message, Translator.GetValue("ok", typeof(ReadMe), Language.LanguageR));
			}
		}

		/// <summary>
		/// Maps "1" and "3" to their own images. "2" and any other value, including null, fall back
		/// to "xprofilem.png".
		/// </summary>
		private string getgender(string Gender)
		{
			switch (Gender)
			{
				case "1":
					return "xprofilek.png";
				case "2":
					return "xprofilem.png";
				case "3":
					return "xratak.png";
				default:
					return "xprofilem.png";
			}
		}

	}
}
/// <summary>
/// Holds one record as strings. masterRender fills the fields from id to code4, and no code in this
/// file assigns the fields from index onward.
/// </summary>
public class MasInfo
{
	public string id { get; set; }
	public string idd { get; set; }
	public string piccode { get; set; }
	public string pgnuserid { get; set; }
	public string fname { get; set; }
	public string lname { get; set; }
	public string phone { get; set; }
	public string gender { get; set; }
	public string mbirthdate { get; set; }
	public string color { get; set; }
	public string category { get; set; }
	public string status { get; set; }
	public string nation { get; set; }
	public string countrycode { get; set; }
	public string cityname { get; set; }
	public string citycode { get; set; }
	public string provincename { get; set; }
	public string piccode1 { get; set; }
	public string uphotohash { get; set; }
	public string piccode2 { get; set; }
	public string pphotohash { get; set; }
	public string nestempty { get; set; }
	public string mbandlast { get; set; }
	public string mbandlastyear { get; set; }
	public string mbandori { get; set; }
	public string madarchc { get; set; }
	public string mbandchc { get; set; }
	public string f_name { get; set; }
	public string user_name { get; set; }
	public string code1 { get; set; }
	public string code2 { get; set; }
	public string code3 { get; set; }
	public string code4 { get; set; }
	public string index { get; set; }
	public string colorhex { get; set; }
	public string bcolorhex { get; set; }
	public string bgallow { get; set; }
	public string bgdeny { get; set; }
	public string satts { get; set; }
	public string activebox { get; set; }
	public string pelak { get; set; }
	public string error { get; set; }
}

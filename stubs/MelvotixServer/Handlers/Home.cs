// Stand-in for the MELVOTIX backend's home page, online status line and app updates (the APK is served under files/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace MelvotixServer
{
	public partial class Server
	{
		public const string HeightMarker = "<!--[Height]";
		public const string OnlineStatusMarker = "_smm_ok_loaded_online_status_";

		static readonly Dictionary<string, string[]> homeTexts = new Dictionary<string, string[]>
		{
			["fa"] = new[] { "ملوتیکس", "کاربر مهمان", "خوش آمدید {0}", "{0} باشگاه، {1} کبوتردار، {2} مسابقه در حال اجرا، {3} مسابقه پیش رو، {4} مسابقه پایان یافته", "مسابقات در حال اجرا: {0} · مسابقات پیش رو: {1}", "rtl" },
			["ar"] = new[] { "ملوتيكس", "مستخدم ضيف", "أهلاً {0}", "{0} نادي، {1} مربي، {2} سباق جارٍ، {3} سباق قادم، {4} سباق منتهٍ", "السباقات الجارية: {0} · السباقات القادمة: {1}", "rtl" },
			["en"] = new[] { "MELVOTIX", "Guest user", "Welcome {0}", "{0} clubs, {1} fanciers, {2} running races, {3} upcoming races, {4} finished races", "Running races: {0} · Upcoming races: {1}", "ltr" },
		};

		[Handles("text.html", Access.Session)]
		[Handles("text_.html", Access.Session)]
		string HomeHtml(Request r)
		{
			var lang = homeTexts.ContainsKey(r.Req.v0) ? r.Req.v0 : r.Lang;
			var text = homeTexts[lang];
			var html = new StringBuilder();
			html.Append("<!DOCTYPE html><html lang=\"" + lang + "\" dir=\"" + text[5] + "\"><head><meta charset=\"utf-8\">")
				.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"><title>" + text[0] + "</title></head><body>\n")
				.Append(HeightMarker + Math.Clamp(State.Home.Height, 0, 999).ToString("000") + "-->\n")
				.Append("<h3>" + WebUtility.HtmlEncode(r.User == null ? text[1] : string.Format(text[2], string.IsNullOrEmpty(r.User.Name) ? r.User.Tell : r.User.Name)) + "</h3>\n<ul>\n");
			if (State.Home.News.TryGetValue(lang, out var news))
				foreach (var item in news)
					html.Append("<li>" + WebUtility.HtmlEncode(item) + "</li>\n");
			html.Append("</ul>\n<p>" + string.Format(text[3], State.Clubs.Count, State.Members.Count(m => m.ClubId != 0),
				RaceCount(Race.Running), RaceCount(Race.New), RaceCount(Race.Finished)) + "</p>\n");
			if (r.User == null)
				html.Append("<!--inbox_old_msg-->\n");
			else
			{
				var club = State.ClubOf(r.User);
				var settings = club?.Settings ?? new ClubSettings();
				html.Append(State.Messages.Any(m => m.ToId == r.User.Id && !m.Read) ? "<!--inbox_new_msg-->\n" : "<!--inbox_old_msg-->\n")
					.Append(club != null && club.Paid ? "<!--[Pa]-->\n" : "<!--[xPa]-->\n")
					.Append(settings.EditProfile == 1 ? "<!--[xPr]-->\n" : "<!--[Pr]-->\n")
					.Append(settings.AddPigeon == 1 ? "<!--[xPi]-->\n" : "<!--[Pi]-->\n");
				if (settings.LoginUser != 1)
					html.Append("<!--[Lo]-->\n");
			}
			return html.Append("</body></html>").ToString();
		}

		int RaceCount(int status) => State.Races.Count(race => race.Status == status);

		[Handles("getonlinestatus", Access.Public)]
		string OnlineStatus(Request r) =>
			OnlineStatusMarker + string.Format(homeTexts[r.Lang][4], RaceCount(Race.Running), RaceCount(Race.New));

		[Handles("check4update", Access.Session)]
		string CheckForUpdate(Request r)
		{
			if (Older(r.Req.ver, State.Release.Minimum)) return UpdateMandatory;
			if (Older(r.Req.ver, State.Release.Latest)) return UpdateRequested;
			return "ok";
		}

		[Handles("davupdate", Access.Public)]
		string DavUpdate(Request r) =>
			Older(r.Req.ver, State.Release.Latest) ? "update,true," + Url("files", State.Release.Apk) : "update,false";

		static bool Older(string version, string than)
		{
			if (string.IsNullOrEmpty(than)) return false;
			if (Version.TryParse(version, out var a) && Version.TryParse(than, out var b)) return a < b;
			return string.CompareOrdinal(version, than) < 0;
		}

		static byte[] Package(Release release)
		{
			var line = Encoding.UTF8.GetBytes("MELVOTIX " + release.Latest + " package (stand-in)\n");
			return Enumerable.Repeat(line, 4096 / line.Length + 1).SelectMany(b => b).ToArray();
		}
	}
}

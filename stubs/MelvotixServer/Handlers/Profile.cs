// Stand-in for the MELVOTIX backend's member profile: name and comment edits, the club's limits on what a member may change, and the texts of the member's own requests.
using System;
using System.Collections.Generic;

namespace MelvotixServer
{
	public partial class Server
	{
		public const int ProfileNameMaxLength = 30;
		public const int ProfileCommentMaxLength = 400;

		static readonly Dictionary<string, Dictionary<string, string>> memberTexts = new Dictionary<string, Dictionary<string, string>>
		{
			["fa"] = new Dictionary<string, string>
			{
				["pigeon_limited"] = "ثبت و ویرایش کبوتر توسط مدیر باشگاه محدود شده است.",
				["ring"] = "شماره پلاک باید دست کم ۳ رقم باشد.",
				["year"] = "سال پلاک باید عددی ۲ یا ۴ رقمی باشد.",
				["pigeon"] = "کبوتر پیدا نشد.",
				["member"] = "این کبوتردار عضو باشگاه شما نیست.",
				["chip_none"] = "این چیپ رینگ به هیچ کبوتری ثبت نشده است.",
				["chip_of"] = "پلاک {0} سال {1} {2} · {3} · {4} ({5})",
				["not_running"] = "این مسابقه در حال اجرا نیست.",
				["not_entered"] = "کبوتری با این پلاک از شما در این مسابقه ثبت نشده است.",
				["wrong_code"] = "کد مسابقه درست نیست.",
				["already"] = "ورود این کبوتر پیش‌تر ثبت شده است.",
				["arrived"] = "ورود کبوتر {0} ثبت شد.",
			},
			["ar"] = new Dictionary<string, string>
			{
				["pigeon_limited"] = "قام مدير النادي بتقييد تسجيل الحمام وتعديله.",
				["ring"] = "يجب أن يتكون رقم الحلقة من 3 أرقام على الأقل.",
				["year"] = "يجب أن تكون سنة الحلقة رقماً من خانتين أو أربع.",
				["pigeon"] = "لم يتم العثور على الحمامة.",
				["member"] = "هذا المربي ليس عضواً في ناديك.",
				["chip_none"] = "حلقة الشريحة هذه غير مسجلة لأي حمامة.",
				["chip_of"] = "الحلقة {0} سنة {1} {2} · {3} · {4} ({5})",
				["not_running"] = "هذا السباق ليس جارياً.",
				["not_entered"] = "لا توجد لديك حمامة بهذه الحلقة في هذا السباق.",
				["wrong_code"] = "رمز السباق غير صحيح.",
				["already"] = "تم تسجيل وصول هذه الحمامة من قبل.",
				["arrived"] = "تم تسجيل وصول الحمامة {0}.",
			},
			["en"] = new Dictionary<string, string>
			{
				["pigeon_limited"] = "Adding and editing pigeons has been limited by the club manager.",
				["ring"] = "The ring number must have at least 3 digits.",
				["year"] = "The ring year must be a 2- or 4-digit number.",
				["pigeon"] = "The pigeon was not found.",
				["member"] = "This fancier is not a member of your club.",
				["chip_none"] = "This chip ring is not registered to any pigeon.",
				["chip_of"] = "Ring {0} year {1} {2} · {3} · {4} ({5})",
				["not_running"] = "This race is not running.",
				["not_entered"] = "You have no pigeon with this ring in this race.",
				["wrong_code"] = "The race code is not correct.",
				["already"] = "This pigeon's arrival was already recorded.",
				["arrived"] = "The arrival of pigeon {0} was recorded.",
			},
		};

		static string MemberText(Request r, string key) => memberTexts[r.Lang][key];

		bool ClubAllows(Member member, Func<ClubSettings, int> setting)
		{
			if (member.RoleId == Member.Manager)
				return true;
			var club = State.ClubOf(member);
			return setting(club?.Settings ?? new ClubSettings()) == 1;
		}

		Member MemberOfManagersClub(Request r, string tell)
		{
			var member = State.MemberByTell((tell ?? "").Trim());
			return member != null && member.ClubId != 0 && member.ClubId == r.User.ClubId ? member : null;
		}

		[Handles("userupdate", Access.User)]
		string UserUpdate(Request r)
		{
			var name = (r.Req.v0 ?? "").Trim();
			var comment = r.Req.v1 ?? "";
			if (!ClubAllows(r.User, s => s.EditProfile))
				return "false,access";
			if (name.Length < 3 || name.Length > ProfileNameMaxLength || comment.Length > ProfileCommentMaxLength)
				return "false,update";
			r.User.Name = name;
			r.User.Comment = comment;
			return "true,update";
		}
	}
}

// Stand-in for the MELVOTIX backend's race administration by a club manager: the club's races (create, edit, archive) and which members' pigeons enter them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Race
	{
		public string Season { get; set; }
	}

	public partial class Server
	{
		public const string ClubNotPaid = "false,paid";

		static readonly string[] clubRaceFields = { "doresalane", "mabda", "maghsad", "startdate", "startdate_en", "starttime", "enddate", "endtime", "kilometr", "metr", "onvanmosabeghe", "noemosabeghe", "racingstartlat", "racingstartlng", "vaziat", "clubid", "tell", "id", "visibale", "f_stateid" };

		static readonly Dictionary<string, string[]> raceAdminTexts = new Dictionary<string, string[]>
		{
			["fa"] = new[] { "مسابقه جدید", "فقط مسابقه‌ای که هنوز شروع نشده ویرایش می‌شود.", "عنوان، مبدا و مقصد دست کم ۳ حرف باشند.", "تاریخ شروع درست نیست.", "مسافت باید میان ۱ تا ۵۰۰۰ کیلومتر باشد.", "دوره و نوع مسابقه دست کم ۳ حرف باشند.", "{0} کبوتردار و {1} کبوتر در این مسابقه ثبت شده‌اند." },
			["ar"] = new[] { "سباق جديد", "يمكن تعديل السباق الذي لم يبدأ بعد فقط.", "يجب أن يكون العنوان والمبدأ والمقصد ٣ أحرف على الأقل.", "تاريخ البدء غير صحيح.", "يجب أن تكون المسافة بين ١ و ٥٠٠٠ كيلومتر.", "يجب أن تكون الدورة ونوع السباق ٣ أحرف على الأقل.", "{0} مربي و {1} حمامة مسجلة في هذا السباق." },
			["en"] = new[] { "New race", "Only a race that has not started can be edited.", "Title, origin and destination need at least 3 characters.", "The start date is not valid.", "The distance must be between 1 and 5000 km.", "Season and race type need at least 3 characters.", "{0} fanciers and {1} pigeons are entered in this race." },
		};

		Club ManagerClub(Request r) => State.ClubOf(r.User);

		Race ManagedRace(Request r, string id)
		{
			var race = RaceById(id);
			return race != null && race.ClubId == r.User.ClubId ? race : null;
		}

		static string PersianDay(DateTime? time) => time.HasValue ? Results.PersianDate(time.Value) : "";

		static bool TryPersianDay(string text, out DateTime day)
		{
			day = default;
			var parts = (text ?? "").Trim().Replace('-', '/').Split('/');
			if (parts.Length != 3 || !int.TryParse(parts[0], out var year) || !int.TryParse(parts[1], out var month) || !int.TryParse(parts[2], out var dayOfMonth))
				return false;
			try
			{
				day = new PersianCalendar().ToDateTime(year, month, dayOfMonth, 0, 0, 0, 0);
				return true;
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}
		}

		ClubRacesType ClubRaceRow(Race race)
		{
			var club = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId);
			return new ClubRacesType
			{
				id = race.Id, onvanmosabeghe = race.Title ?? "", mabda = race.Origin ?? "", maghsad = race.Destination ?? "",
				startdate = PersianDay(race.Start), startdate_en = Date(race.Start), starttime = Time(race.Start),
				enddate = PersianDay(race.End), endtime = Time(race.End),
				kilometr = race.Km > 0 ? Results.Number(race.Km) : "", metr = race.Km > 0 ? Results.Number(race.Km * 1000) : "",
				doresalane = !string.IsNullOrEmpty(race.Season) ? race.Season : race.Start == null ? "" : Results.Season(race), noemosabeghe = race.Kind ?? "",
				racingstartlat = race.StartLat ?? "", racingstartlng = race.StartLng ?? "",
				vaziat = race.Status, clubid = race.ClubId.ToString(), visibale = race.Private ? 1 : 0, f_stateid = club?.ProvinceId ?? 0,
				tell = State.Members.FirstOrDefault(m => m.ClubId == race.ClubId && m.RoleId == Member.Manager)?.Tell ?? "",
			};
		}

		[Handles("clubracelist", Access.Manager)]
		string ManagerClubRaceList(Request r) =>
			Json.Only(State.Races.Where(race => race.ClubId == r.User.ClubId).OrderByDescending(race => race.Id).Select(ClubRaceRow), clubRaceFields);

		[Handles("addnewrace", Access.Manager)]
		string ManagerAddNewRace(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "new,false";
			if (!club.Paid) return ClubNotPaid;
			if (State.Races.Any(race => race.ClubId == club.Id && race.Status == Race.Running))
				return "new,exist";
			State.Races.Add(new Race
			{
				Id = State.NextId(State.Races.Select(race => race.Id)), ClubId = club.Id, Title = raceAdminTexts[r.Lang][0],
				Origin = "", Destination = "", Kind = "", Season = "", Status = Race.New,
			});
			return "new,true";
		}

		[Handles("admineditrace", Access.Manager)]
		string ManagerEditRace(Request r)
		{
			var text = raceAdminTexts[r.Lang];
			var race = ManagedRace(r, r.Req.v0);
			if (race == null) return "edit,false";
			if (race.Status != Race.New) return "edit,false," + text[1];
			string title = r.Req.v1.Trim(), origin = r.Req.v2.Trim(), destination = r.Req.v3.Trim(), season = r.Req.v6.Trim(), kind = r.Req.v7.Trim();
			if (title.Length < 3 || origin.Length < 3 || destination.Length < 3) return "edit,false," + text[2];
			if (!TryPersianDay(r.Req.v4, out var day)) return "edit,false," + text[3];
			if (!int.TryParse(r.Req.v5.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var km) || km < 1 || km > 5000) return "edit,false," + text[4];
			if (season.Length < 3 || kind.Length < 3) return "edit,false," + text[5];
			race.Title = title;
			race.Origin = origin;
			race.Destination = destination;
			race.Start = day + (race.Start?.TimeOfDay ?? TimeSpan.Zero);
			race.Km = km;
			race.Season = season;
			race.Kind = kind;
			return "edit,true";
		}

		[Handles("delarchrace", Access.Manager)]
		string ManagerDeleteRace(Request r)
		{
			if (ManagerClub(r)?.Paid != true) return ClubNotPaid;
			var race = ManagedRace(r, r.Req.v0);
			if (race == null || race.Status == Race.Archived) return "false,del";
			if (race.Status == Race.Running) return "false,running";
			race.Status = Race.Archived;
			return "true,del";
		}

		IEnumerable<Pigeon> ManagedPigeonsOf(Member member) => State.Pigeons.Where(p => p.OwnerId == member.Id);

		static bool ManagedHasLoft(Member member) => !string.IsNullOrWhiteSpace(member.Lat) && !string.IsNullOrWhiteSpace(member.Lng);

		void EnterPigeons(Race race, Member member)
		{
			foreach (var pigeon in ManagedPigeonsOf(member))
				if (!race.Entries.Any(e => e.PigeonId == pigeon.Id))
					race.Entries.Add(new RaceEntry { PigeonId = pigeon.Id, Code = "" });
		}

		void WithdrawPigeons(Race race, Member member)
		{
			var pigeons = ManagedPigeonsOf(member).Select(p => p.Id).ToHashSet();
			race.Entries.RemoveAll(e => pigeons.Contains(e.PigeonId));
		}

		[Handles("admingetraceusers", Access.Manager)]
		string ManagerRaceMembers(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			if (race == null) return "[]";
			var entered = race.Entries.Select(e => e.PigeonId).ToHashSet();
			return Json.Only(State.Members.Where(m => m.ClubId == race.ClubId).OrderBy(m => m.Id).Select((m, i) => new RaceUserPigeonType
			{
				id = m.Id, row = i + 1, name = m.Name ?? "", tell = m.Tell, userimg = ImageUrl(m.Image),
				pcount = ManagedPigeonsOf(m).Count(p => entered.Contains(p.Id)),
			}), "id", "row", "name", "tell", "userimg", "pcount");
		}

		[Handles("adminchangeraceuser1", Access.Manager)]
		[Handles("adminchangeraceuser0", Access.Manager)]
		string ChangeRaceMember(Request r)
		{
			var race = ManagedRace(r, r.Req.v1);
			var member = State.MemberByTell(r.Req.v0);
			if (race == null || member == null || member.ClubId != race.ClubId) return "false,change";
			if (race.Status != Race.New) return "false,status";
			if (r.Req.req == "adminchangeraceuser0")
				WithdrawPigeons(race, member);
			else if (!ManagedHasLoft(member))
				return "false,gps";
			else
				EnterPigeons(race, member);
			return "true,change";
		}

		[Handles("adminaddracepigeon", Access.Manager)]
		string EnterClubPigeons(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			if (race == null) return "add,false";
			if (race.Status != Race.New) return "add,false,status";
			foreach (var member in State.Members.Where(m => m.ClubId == race.ClubId && ManagedHasLoft(m)))
				EnterPigeons(race, member);
			return "add,true";
		}

		[Handles("adminremoveracepigeon", Access.Manager)]
		string WithdrawClubPigeons(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			if (race == null) return "remove,false";
			if (race.Status != Race.New) return "remove,false,status";
			race.Entries.Clear();
			return "remove,true";
		}

		[Handles("adminracepigeoncount", Access.Manager)]
		string AdminRacePigeonCount(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			if (race == null) return "count,false";
			return "count,true," + string.Format(raceAdminTexts[r.Lang][6], EntrantIds(race).Count, race.Entries.Count);
		}
	}
}

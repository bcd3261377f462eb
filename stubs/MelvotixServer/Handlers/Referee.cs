// Stand-in for the MELVOTIX backend's referee work: a referee's race assignments, starting and ending a race by the duties the manager gave, and registering (basketing) pigeons into a race by chip, ring or race code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] davarFields =
		{
			"f_id", "f_racingid", "f_clubid", "clubname", "onvanmosabeghe", "mabda", "maghsad", "kilometr", "vaziat",
			"f_startrace", "f_endrace", "f_davarserial", "f_davarhamrah", "f_davarnazer",
		};

		static readonly string[] racePigeonFields = { "RowNum", "pigeoncode", "pigeoncodeyear", "keshvarpelak", "usertell" };

		static readonly string[] tagFields =
		{
			"code", "pelak", "tell", "username", "userimg", "pigeonimg", "namekabotar", "salpelak", "keshvarpelak",
			"rangpelak", "rangkabotar", "jensiat", "sscount", "ssnewid",
		};

		static readonly string[] clubDeviceFields = { "id", "piviceid", "tell", "name" };

		static readonly Dictionary<string, Dictionary<string, string>> registrationTexts = new Dictionary<string, Dictionary<string, string>>
		{
			["fa"] = new Dictionary<string, string>
			{
				["duty"] = "شما وظیفه سریال زدن این مسابقه را ندارید.",
				["started"] = "مسابقه آغاز شده است و ثبت کبوتر بسته است.",
				["ended"] = "مسابقه پایان یافته است و ثبت کبوتر بسته است.",
				["pigeon"] = "این کبوتر در باشگاه این مسابقه یافت نشد.",
				["chip"] = "چیپ خوانده شده از آن این کبوتر نیست.",
				["already"] = "این کبوتر پیش از این در این مسابقه ثبت شده است.",
				["code"] = "این کد مسابقه پیش از این برای کبوتر دیگری ثبت شده است.",
			},
			["ar"] = new Dictionary<string, string>
			{
				["duty"] = "ليست لديك مهمة تسجيل الحمام في هذا السباق.",
				["started"] = "بدأ السباق وأُغلق تسجيل الحمام.",
				["ended"] = "انتهى السباق وأُغلق تسجيل الحمام.",
				["pigeon"] = "لم يوجد هذا الحمام في نادي هذا السباق.",
				["chip"] = "الشريحة المقروءة ليست لهذا الحمام.",
				["already"] = "هذا الحمام مسجل في هذا السباق من قبل.",
				["code"] = "رمز السباق هذا مسجل لحمام آخر من قبل.",
			},
			["en"] = new Dictionary<string, string>
			{
				["duty"] = "You have no registration duty in this race.",
				["started"] = "The race has started: registration is closed.",
				["ended"] = "The race has ended: registration is closed.",
				["pigeon"] = "This pigeon was not found in the race's club.",
				["chip"] = "The chip read is not this pigeon's.",
				["already"] = "This pigeon is already registered in this race.",
				["code"] = "This race code is already registered for another pigeon.",
			},
		};

		RaceReferee DutiesOf(Request r, Race race) => race?.Referees.FirstOrDefault(d => d.MemberId == r.User.Id);

		Race RaceOf(string id) => State.Races.FirstOrDefault(race => race.Id.ToString(CultureInfo.InvariantCulture) == (id ?? "").Trim());

		bool RefereesInClub(Request r, string clubId) =>
			State.Races.Any(race => race.ClubId.ToString(CultureInfo.InvariantCulture) == (clubId ?? "").Trim() && DutiesOf(r, race) != null);

		Member OwnerOf(Pigeon pigeon) => State.Members.FirstOrDefault(m => m.Id == pigeon.OwnerId);

		IEnumerable<Pigeon> ClubPigeons(string clubId) =>
			State.Pigeons.Where(p => OwnerOf(p)?.ClubId.ToString(CultureInfo.InvariantCulture) == (clubId ?? "").Trim());

		static bool SameChip(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

		MadarTagType TagRow(Pigeon pigeon)
		{
			var owner = OwnerOf(pigeon);
			return new MadarTagType
			{
				code = pigeon.Chip ?? "",
				pelak = pigeon.Ring ?? "",
				tell = owner?.Tell ?? "",
				username = owner?.Name ?? "",
				userimg = ImageUrl(owner?.Image),
				pigeonimg = ImageUrl(pigeon.Image),
				namekabotar = pigeon.Name ?? "",
				salpelak = pigeon.RingYear ?? "",
				keshvarpelak = pigeon.RingCountry ?? "",
				rangpelak = pigeon.RingColour ?? "",
				rangkabotar = pigeon.Colour ?? "",
				jensiat = pigeon.Gender ?? "",
				sscount = "",
				ssnewid = "",
			};
		}

		[Handles("mydavarilist", Access.User)]
		string MyDavariList(Request r) =>
			Json.Only(State.Races.Where(race => DutiesOf(r, race) != null).OrderByDescending(race => race.Id).Select(race =>
			{
				var duties = DutiesOf(r, race);
				return new DavarType
				{
					f_id = duties.Id,
					f_racingid = race.Id,
					f_clubid = race.ClubId.ToString(CultureInfo.InvariantCulture),
					clubname = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId)?.Name ?? "",
					onvanmosabeghe = race.Title ?? "",
					mabda = race.Origin ?? "",
					maghsad = race.Destination ?? "",
					kilometr = Results.Number(race.Km),
					vaziat = race.Status,
					f_startrace = duties.Start,
					f_endrace = duties.End,
					f_davarserial = duties.Serial,
					f_davarhamrah = duties.Companion,
					f_davarnazer = duties.Observer,
				};
			}), davarFields);

		[Handles("racepigeonlist", Access.User)]
		string RacePigeonList(Request r)
		{
			var race = RaceOf(r.Req.v0);
			if (DutiesOf(r, race) == null)
				return "false,davar";
			return Json.Only(race.Entries.Select(e => State.Pigeons.FirstOrDefault(p => p.Id == e.PigeonId)).Where(p => p != null)
				.Select((p, i) => new DavariRacePigeonsType
				{
					RowNum = i + 1,
					pigeoncode = p.Ring ?? "",
					pigeoncodeyear = p.RingYear ?? "",
					keshvarpelak = p.RingCountry ?? "",
					usertell = OwnerOf(p)?.Tell ?? "",
				}), racePigeonFields);
		}

		[Handles("racepigeoncount", Access.User)]
		string RacePigeonCount(Request r)
		{
			var race = RaceOf(r.Req.v0);
			return DutiesOf(r, race) == null ? "false,davar" : "true," + race.Entries.Count;
		}

		[Handles("startrace", Access.User)]
		string StartRace(Request r)
		{
			var race = RaceOf(r.Req.v0);
			if (race == null)
				return "false,exist";
			if (DutiesOf(r, race)?.Start != 1)
				return "false,davar";
			if (race.Status == Race.Running)
				return "false,started";
			if (race.Status != Race.New)
				return "false,ended";
			var majma = State.Majmas.FirstOrDefault(m => !m.Removed && State.MajmaRaces(m).Contains(race));
			var released = new List<Race> { race };
			if (majma != null)
			{
				if (State.MajmaMainRace(majma) != race)
					return "false,majma";
				released = State.MajmaRaces(majma).Where(x => x.Status == Race.New).ToList();
				if (State.MajmaRaces(majma).Count < 2)
					return "false,0majma";
			}
			var now = DateTime.Now;
			foreach (var x in released)
			{
				x.Status = Race.Running;
				x.Start = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
				x.End = null;
				x.StartLat = (r.Req.v1 ?? "").Trim();
				x.StartLng = (r.Req.v2 ?? "").Trim();
			}
			return majma == null ? "true,start" : "true,majma";
		}

		[Handles("endrace", Access.User)]
		string EndRace(Request r)
		{
			var race = RaceOf(r.Req.v0);
			if (race == null)
				return "false,exist";
			if (DutiesOf(r, race)?.End != 1)
				return "false,davar";
			if (race.Status == Race.New)
				return "false,notstarted";
			if (race.Status != Race.Running)
				return "false,ended";
			race.Status = Race.Finished;
			var now = DateTime.Now;
			race.End = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			return "true,end";
		}

		[Handles("madartag", Access.User)]
		string MadarTag(Request r) =>
			!RefereesInClub(r, r.Req.v1) ? "[]"
				: Json.Only(ClubPigeons(r.Req.v1).Where(p => SameChip(p.Chip, r.Req.v0)).Select(TagRow), tagFields);

		[Handles("serialtag", Access.User)]
		string SerialTag(Request r)
		{
			var race = RaceOf(r.Req.v2);
			var key = (r.Req.v0 ?? "").Trim();
			if (DutiesOf(r, race) == null || race.ClubId.ToString(CultureInfo.InvariantCulture) != (r.Req.v1 ?? "").Trim() || key.Length == 0)
				return "[]";
			return Json.Only(ClubPigeons(r.Req.v1).Where(p => p.Ring == key || SameChip(p.Chip, key)).Select(TagRow), tagFields);
		}

		[Handles("madaroktag", Access.User)]
		string MadarOkTag(Request r) => Register(r, true);

		[Handles("davarokcode", Access.User)]
		string DavarOkCode(Request r) => Register(r, false);

		string Register(Request r, bool byChip)
		{
			var texts = registrationTexts[r.Lang];
			var race = RaceOf(r.Req.v2);
			if (race == null)
				return "false,exist";
			if (DutiesOf(r, race)?.Serial != 1)
				return "add,false," + texts["duty"];
			if (race.Status == Race.Running)
				return "add,false," + texts["started"];
			if (race.Status != Race.New)
				return "add,false," + texts["ended"];
			var code = (r.Req.v0 ?? "").Trim();
			var owner = State.MemberByTell((r.Req.v3 ?? "").Trim());
			var pigeon = owner == null || owner.ClubId != race.ClubId ? null
				: State.Pigeons.FirstOrDefault(p => p.OwnerId == owner.Id && p.Ring == (r.Req.v1 ?? "").Trim());
			if (pigeon == null || code.Length == 0)
				return "add,false," + texts["pigeon"];
			if (byChip && !SameChip(pigeon.Chip, code))
				return "add,false," + texts["chip"];
			if (race.Entries.Any(e => e.PigeonId == pigeon.Id))
				return "add,false," + texts["already"];
			if (race.Entries.Any(e => string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase)))
				return "add,false," + texts["code"];
			race.Entries.Add(new RaceEntry { PigeonId = pigeon.Id, Code = code });
			return "add,true";
		}

		[Handles("getclubdevices", Access.User)]
		string GetClubDevices(Request r) =>
			!RefereesInClub(r, r.Req.v0) ? "[]"
				: Json.Only(State.Devices.Select(d => (Device: d, Owner: State.Members.FirstOrDefault(m => m.Id == d.OwnerId)))
					.Where(x => x.Owner != null && x.Owner.ClubId.ToString(CultureInfo.InvariantCulture) == (r.Req.v0 ?? "").Trim())
					.Select(x => new DavariDeviceType { id = x.Device.Id, piviceid = x.Device.DeviceId, tell = x.Owner.Tell, name = x.Owner.Name ?? "" }),
					clubDeviceFields);

		ChipRead NewestRead(Request r, out Race race)
		{
			race = RaceOf(r.Req.v1);
			if (DutiesOf(r, race) == null || race.ClubId.ToString(CultureInfo.InvariantCulture) != (r.Req.v0 ?? "").Trim())
				return null;
			var tells = (r.Req.v2 ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var clubId = race.ClubId;
			var devices = State.Devices.Where(d => State.Members.Any(m => m.Id == d.OwnerId && m.ClubId == clubId && tells.Contains(m.Tell)))
				.Select(d => d.DeviceId).ToList();
			int.TryParse(r.Req.v3, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lastId);
			return State.ChipReads.Where(c => c.Id > lastId && devices.Contains(c.DeviceId)).OrderByDescending(c => c.Id).FirstOrDefault();
		}

		[Handles("devicetag", Access.User)]
		string DeviceTag(Request r)
		{
			var read = NewestRead(r, out var race);
			if (DutiesOf(r, race) == null)
				return "false,davar";
			if (read == null)
				return "count," + race.Entries.Count;
			var rows = ClubPigeons(r.Req.v0).Where(p => SameChip(p.Chip, read.Chip)).Select(TagRow).ToList();
			foreach (var row in rows)
			{
				row.sscount = race.Entries.Count.ToString(CultureInfo.InvariantCulture);
				row.ssnewid = read.Id.ToString(CultureInfo.InvariantCulture);
			}
			return Json.Only(rows, tagFields);
		}

		[Handles("testdevicetag", Access.User)]
		string TestDeviceTag(Request r)
		{
			var read = NewestRead(r, out var race);
			if (DutiesOf(r, race) == null)
				return "false,davar";
			return read == null ? "count," + race.Entries.Count : "test," + read.Chip + "," + read.Id;
		}
	}
}

// Stand-in for the MELVOTIX backend's public race pages: race lists of a province, a race's info, live arrivals, standings, entrants and referees, and race arrivals from the fanciers' own clocks.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] raceFields = { "id", "noemosabeghe", "clubid", "onvanmosabeghe", "startdate", "starttime", "enddate", "endtime", "kilometr", "meter", "vaziat", "pigeoncount", "namebashga", "usercount", "imagefilename", "visibale" };

		static readonly string[] raceInfoFields = { "doresalane", "mabda", "maghsad", "startdate", "starttime", "enddate", "endtime", "kilometr", "metr", "onvanmosabeghe", "noemosabeghe", "racingstartlat", "racingstartlng", "f_stateid", "f_majmaid", "vaziat", "clubid", "tell", "id", "visibale", "stateid", "pcount", "usercount", "clublogo", "clubname", "distance", "clublocation", "allgps" };

		public static readonly string[] ArrivalFields = { "ringcolor", "ringcountry", "pelak", "username", "usertell", "pigeoncode", "pigeonname", "gender", "pigeoncolor", "speed", "speed2", "sall", "kilometr", "enddate", "endtime", "distance", "timerace", "startlat", "startlng", "endlat", "endlng", "id", "clubname", "pigeonimg", "userimg", "device", "index", "okcounter" };

		static readonly string[] refereeFields = { "f_racingid", "f_davarid", "f_davarname", "f_davartell", "f_clubid", "f_startrace", "f_endrace", "f_davarserial", "f_davarhamrah", "f_davarnazer", "f_id", "vaziat", "mabda", "maghsad", "kilometr", "clubname", "onvanmosabeghe", "img" };

		Race RaceById(string id) => State.Races.FirstOrDefault(race => race.Id.ToString() == id);

		Member OwnerOf(int pigeonId) => State.Members.FirstOrDefault(m => m.Id == State.Pigeons.FirstOrDefault(p => p.Id == pigeonId)?.OwnerId);

		List<int> EntrantIds(Race race) => race.Entries.Select(e => OwnerOf(e.PigeonId)?.Id ?? 0).Where(id => id != 0).Distinct().ToList();

		static string Date(System.DateTime? time) => time?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) ?? "";

		static string Time(System.DateTime? time) => time?.ToString("HH:mm:ss", CultureInfo.InvariantCulture) ?? "";

		RaceType RaceRow(Race race)
		{
			var club = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId);
			return new RaceType
			{
				id = race.Id, noemosabeghe = race.Kind ?? "", clubid = race.ClubId.ToString(), onvanmosabeghe = race.Title ?? "",
				startdate = Date(race.Start), starttime = Time(race.Start), enddate = Date(race.End), endtime = Time(race.End),
				kilometr = Results.Number(race.Km), meter = Results.Number(race.Km * 1000), vaziat = race.Status,
				pigeoncount = race.Entries.Count, namebashga = club?.Name ?? "", usercount = EntrantIds(race).Count,
				imagefilename = ImageUrl(club?.Logo), visibale = race.Private ? 1 : 0,
			};
		}

		[Handles("raceclublist0", Access.Public)]
		[Handles("raceclublist1", Access.Public)]
		[Handles("raceclublist2", Access.Public)]
		string RaceClubList(Request r)
		{
			var status = r.Req.req == "raceclublist0" ? Race.Running : r.Req.req == "raceclublist1" ? Race.New : Race.Finished;
			var clubs = State.Clubs.Where(c => c.ProvinceId.ToString() == r.Req.v0).Select(c => c.Id).ToList();
			var races = State.Races.Where(race => race.Status == status && clubs.Contains(race.ClubId) && InSeason(race, r.Req.vf));
			var ordered = status == Race.New ? races.OrderBy(race => race.Start ?? System.DateTime.MaxValue)
				: status == Race.Running ? races.OrderByDescending(race => race.Start)
				: races.OrderByDescending(race => race.End ?? race.Start);
			return Json.Only(ordered.ThenBy(race => race.Id).Select(RaceRow), raceFields);
		}

		[Handles("raceinfo", Access.Public)]
		string RaceInfo(Request r)
		{
			var race = RaceById(r.Req.v0);
			if (race == null)
				return "[]";
			var club = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId);
			var ranked = Results.Ranked(race);
			var lofts = EntrantIds(race).Select(id => State.Members.First(m => m.Id == id))
				.Where(m => !string.IsNullOrEmpty(m.Lat) && !string.IsNullOrEmpty(m.Lng))
				.Select(m =>
				{
					var best = ranked.FirstOrDefault(x => OwnerOf(x.Arrival.PigeonId)?.Id == m.Id);
					return string.Join(",", m.Lat, m.Lng, m.Tell, (m.Name ?? "").Replace(",", " ").Replace(";", " "), Results.Number(race.Km),
						best == null ? "0" : Results.Number(best.Speed), ImageUrl(m.Image));
				});
			var row = new RaceInfoType
			{
				doresalane = Results.Season(race), mabda = race.Origin ?? "", maghsad = race.Destination ?? "",
				startdate = Date(race.Start), starttime = Time(race.Start), enddate = Date(race.End), endtime = Time(race.End),
				kilometr = Results.Number(race.Km), metr = Results.Number(race.Km * 1000), distance = Results.Number(race.Km),
				onvanmosabeghe = race.Title ?? "", noemosabeghe = race.Kind ?? "",
				racingstartlat = race.StartLat ?? "", racingstartlng = race.StartLng ?? "",
				f_stateid = club?.ProvinceId ?? 0, stateid = club?.ProvinceId ?? 0, f_majmaid = "", vaziat = race.Status,
				clubid = race.ClubId.ToString(), tell = State.Members.FirstOrDefault(m => m.ClubId == race.ClubId && m.RoleId == Member.Manager)?.Tell ?? "",
				id = race.Id, visibale = race.Private ? 1 : 0, pcount = race.Entries.Count, usercount = EntrantIds(race).Count,
				clublogo = ImageUrl(club?.Logo), clubname = club?.Name ?? "", clublocation = State.ProvinceOf(club)?.Title ?? "",
				allgps = string.Join(";", lofts),
			};
			return Json.Only(new[] { row }, raceInfoFields);
		}

		public OnlineRacePigeonType ArrivalRow(RankedArrival x, int okcounter)
		{
			var race = x.Race;
			var pigeon = State.Pigeons.First(p => p.Id == x.Arrival.PigeonId);
			var owner = OwnerOf(pigeon.Id);
			var row = PigeonRow(race, pigeon, owner);
			row.speed = Results.Number(x.Speed);
			row.speed2 = Results.Number(Results.SpeedKilometresPerHour(race, x.Arrival));
			row.timerace = Results.FlightTime(x.Minutes);
			row.enddate = Results.PersianDate(x.Arrival.Time);
			row.endtime = Time(x.Arrival.Time);
			row.device = x.Arrival.DeviceId ?? "";
			row.index = x.Index;
			row.okcounter = okcounter;
			return row;
		}

		OnlineRacePigeonType PigeonRow(Race race, Pigeon pigeon, Member owner) => new OnlineRacePigeonType
		{
			ringcolor = pigeon.RingColour ?? "", ringcountry = pigeon.RingCountry ?? "", pelak = pigeon.Ring ?? "", sall = pigeon.RingYear ?? "",
			username = owner?.Name ?? "", usertell = owner?.Tell ?? "", pigeonname = pigeon.Name ?? "", pigeoncolor = pigeon.Colour ?? "",
			pigeoncode = race.Entries.FirstOrDefault(e => e.PigeonId == pigeon.Id)?.Code ?? "",
			gender = pigeon.Gender == "نر" ? "gender1.png" : pigeon.Gender == "ماده" ? "gender0.png" : "gender2.png",
			kilometr = Results.Number(race.Km), distance = Results.Number(race.Km),
			startlat = race.StartLat ?? "", startlng = race.StartLng ?? "", endlat = owner?.Lat ?? "", endlng = owner?.Lng ?? "",
			id = pigeon.Id.ToString(), clubname = State.ClubOf(owner)?.Name ?? "",
			pigeonimg = ImageUrl(pigeon.Image), userimg = ImageUrl(owner?.Image),
			speed = "0", speed2 = "0", timerace = "0", enddate = "", endtime = "", device = "",
		};

		[Handles("getdataonline", Access.Public)]
		string DataOnline(Request r)
		{
			var race = RaceById(r.Req.v0);
			var ranked = race == null ? new List<RankedArrival>() : Results.Ranked(race);
			if (ranked.Count == 0)
				return "true,zero";
			if (int.TryParse(r.Req.v3, out var known) && known > 0 && known == ranked.Count)
				return "true,repeat";
			var from = int.TryParse(r.Req.v1, out var first) && first > 0 ? first : 0;
			var to = int.TryParse(r.Req.v2, out var last) && last >= from ? last : from + 99;
			return Json.Only(ranked.Skip(from).Take(to - from + 1).Select(x => ArrivalRow(x, ranked.Count)), ArrivalFields);
		}

		[Handles("raceuserrate", Access.Public)]
		string RaceUserRate(Request r)
		{
			var race = RaceById(r.Req.v0);
			if (race == null)
				return "[]";
			return Json.Only(Results.Fanciers(Results.Ranked(race), pigeonId => OwnerOf(pigeonId)?.Id ?? 0)
				.Select(f => (Fancier: f, Member: State.Members.First(m => m.Id == f.OwnerId)))
				.Select(x => new OnlineRaceUserType
				{
					name = x.Member.Name ?? "", tell = x.Member.Tell, img = ImageUrl(x.Member.Image), speed = Results.Number(x.Fancier.Best.Speed),
					clubname = State.ClubOf(x.Member)?.Name ?? "",
				}), "name", "tell", "img", "speed", "clubname");
		}

		[Handles("raceuserpigeon", Access.Public)]
		string RaceUserPigeon(Request r)
		{
			var race = RaceById(r.Req.v0);
			if (race == null)
				return "[]";
			var arrived = Results.Ranked(race).Select(x => x.Arrival.PigeonId).ToList();
			return Json.Only(race.Entries.GroupBy(e => OwnerOf(e.PigeonId)).Where(g => g.Key != null)
				.Select(g => new RaceUserPigeonStatusType
				{
					id = g.Key.Id, userid = g.Key.Tell, username = g.Key.Name ?? "", img = ImageUrl(g.Key.Image), clubname = State.ClubOf(g.Key)?.Name ?? "",
					allpigeon = g.Count(), okpigeon = g.Count(e => arrived.Contains(e.PigeonId)),
				})
				.OrderByDescending(u => u.okpigeon).ThenByDescending(u => u.allpigeon).ThenBy(u => u.id),
				"id", "userid", "username", "img", "allpigeon", "okpigeon", "clubname");
		}

		[Handles("raceonline4user", Access.Public)]
		string RaceOnlineForUser(Request r)
		{
			var race = RaceById(r.Req.v0);
			var owner = State.MemberByTell(r.Req.v1);
			var pigeons = race == null || owner == null ? new List<Pigeon>()
				: race.Entries.Select(e => State.Pigeons.FirstOrDefault(p => p.Id == e.PigeonId)).Where(p => p != null && p.OwnerId == owner.Id).ToList();
			if (pigeons.Count == 0)
				return "true,zero";
			var ranked = Results.Ranked(race).Where(x => pigeons.Any(p => p.Id == x.Arrival.PigeonId)).ToList();
			var rows = ranked.Select(x => ArrivalRow(x, ranked.Count))
				.Concat(pigeons.Where(p => ranked.All(x => x.Arrival.PigeonId != p.Id)).Select(p =>
				{
					var row = PigeonRow(race, p, owner);
					row.okcounter = ranked.Count;
					return row;
				}));
			return Json.Only(rows, ArrivalFields);
		}

		[Handles("adminracedavars", Access.Public)]
		string RaceReferees(Request r)
		{
			var race = RaceById(r.Req.v0);
			if (race == null)
				return "[]";
			var club = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId);
			return Json.Only(race.Referees.Select(referee => (Referee: referee, Member: State.Members.FirstOrDefault(m => m.Id == referee.MemberId)))
				.Where(x => x.Member != null)
				.Select(x => new DavarType
				{
					f_id = x.Referee.Id, f_racingid = race.Id, f_davarid = x.Member.Id, f_davarname = x.Member.Name ?? "", f_davartell = x.Member.Tell,
					f_clubid = race.ClubId.ToString(), f_startrace = x.Referee.Start, f_endrace = x.Referee.End, f_davarserial = x.Referee.Serial,
					f_davarhamrah = x.Referee.Companion, f_davarnazer = x.Referee.Observer, vaziat = race.Status, mabda = race.Origin ?? "",
					maghsad = race.Destination ?? "", kilometr = Results.Number(race.Km), clubname = club?.Name ?? "", onvanmosabeghe = race.Title ?? "",
					img = ImageUrl(x.Member.Image),
				}), refereeFields);
		}

		[OnChipRead]
		void RaceArrivalFromChip(ChipRead read)
		{
			var pigeon = State.Pigeons.FirstOrDefault(p => !string.IsNullOrEmpty(p.Chip) && string.Equals(p.Chip, read.Chip, System.StringComparison.OrdinalIgnoreCase));
			var owner = pigeon == null ? null : OwnerOf(pigeon.Id);
			if (owner == null || owner.ClubId == 0 || State.Devices.FirstOrDefault(d => d.DeviceId == read.DeviceId)?.OwnerId != owner.Id)
				return;
			foreach (var race in State.Races.Where(race => race.Status == Race.Running && race.ClubId == owner.ClubId && race.Start < read.Time
				&& race.Entries.Any(e => e.PigeonId == pigeon.Id) && race.Arrivals.All(a => a.PigeonId != pigeon.Id)))
				race.Arrivals.Add(new Arrival { PigeonId = pigeon.Id, Time = read.Time, DeviceId = read.DeviceId });
		}
	}
}

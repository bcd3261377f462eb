// Stand-in for the MELVOTIX backend's tournaments (majma): the races of several clubs that their managers entered and the owner accepted, followed live as one race.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Majma
	{
		public const int New = 0, Running = 1, Finished = 2, Deleted = 3;

		public int Id { get; set; }
		public int ClubId { get; set; }
		public string Name { get; set; }
		public string Info { get; set; }
		public bool Removed { get; set; }
		public DateTime Created { get; set; }
	}

	public partial class MajmaRequest
	{
		public const int Pending = 0, Accepted = 1, Declined = 2;

		public int Id { get; set; }
		public int MajmaId { get; set; }
		public int ClubId { get; set; }
		public int RaceId { get; set; }
		public int Accept { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		public List<Majma> Majmas { get; set; } = new List<Majma>();
		public List<MajmaRequest> MajmaRequests { get; set; } = new List<MajmaRequest>();

		public List<Race> MajmaRaces(Majma majma) =>
			MajmaRequests.Where(q => q.MajmaId == majma.Id && q.Accept == MajmaRequest.Accepted).OrderBy(q => q.Id)
				.Select(q => Races.FirstOrDefault(race => race.Id == q.RaceId && race.ClubId == q.ClubId))
				.Where(race => race != null && race.Status != Race.Archived).Distinct()
				.OrderBy(race => race.ClubId == majma.ClubId ? 0 : 1).ToList();

		public Race MajmaMainRace(Majma majma) => MajmaRaces(majma).FirstOrDefault();

		public int MajmaStatus(Majma majma)
		{
			if (majma.Removed) return Majma.Deleted;
			var races = MajmaRaces(majma);
			if (races.Count > 0 && races.All(race => race.Status == Race.Finished)) return Majma.Finished;
			return races.Any(race => race.Status == Race.Running || race.Status == Race.Finished) ? Majma.Running : Majma.New;
		}

		public DateTime MajmaDate(Majma majma) =>
			MajmaRaces(majma).Where(race => race.Start != null).Select(race => race.Start.Value).DefaultIfEmpty(majma.Created).Min();
	}

	public partial class Server
	{
		static bool MajmaInSeason(DateTime time, string season) =>
			string.IsNullOrEmpty(season) || season == "*" || Results.PersianDate(time).StartsWith(season + "/", StringComparison.Ordinal);

		static string MajmaListed(string text) => (text ?? "").Replace(",", " ").Replace(";", " ");

		Majma MajmaOf(Request r) => State.Majmas.FirstOrDefault(m => m.Id.ToString() == r.Req.v0);

		Pigeon MajmaPigeon(int id) => State.Pigeons.FirstOrDefault(p => p.Id == id);

		Member MajmaMember(int id) => State.Members.FirstOrDefault(m => m.Id == id);

		Club MajmaClub(int id) => State.Clubs.FirstOrDefault(c => c.Id == id);

		int MajmaOwnerOfPigeon(int pigeonId) => MajmaPigeon(pigeonId)?.OwnerId ?? 0;

		[Handles("majmalists", Access.Public)]
		string MajmaLists(Request r)
		{
			var rows = State.Majmas
				.Where(m => State.ProvinceOf(MajmaClub(m.ClubId))?.Country == r.Req.v0 && MajmaInSeason(State.MajmaDate(m), r.Req.vf))
				.OrderByDescending(m => State.MajmaDate(m)).ThenByDescending(m => m.Id)
				.Select(m =>
				{
					var date = State.MajmaDate(m);
					var clubs = new[] { m.ClubId }.Concat(State.MajmaRaces(m).Select(race => race.ClubId)).Distinct();
					return new MajmaType
					{
						id = m.Id, name = m.Name ?? "", info = m.Info ?? "", vaziat = State.MajmaStatus(m), clubid = m.ClubId,
						racingid = State.MajmaMainRace(m)?.Id ?? 0,
						clubimgs = string.Join(",", clubs.Select(id => ImageUrl(MajmaClub(id)?.Logo)).Where(url => url.Length > 0)),
						startdate = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), starttime = date.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
					};
				});
			return Json.Only(rows, "id", "name", "info", "vaziat", "clubid", "racingid", "clubimgs", "startdate", "starttime");
		}

		[Handles("majmainfo", Access.Public)]
		string MajmaInfo(Request r)
		{
			var majma = MajmaOf(r);
			if (majma == null) return "[]";
			var races = State.MajmaRaces(majma);
			var ranked = Results.Ranked(races);
			var gps = string.Join(";", races.SelectMany(race => race.Entries.Select(e => (Race: race, Owner: MajmaMember(MajmaOwnerOfPigeon(e.PigeonId)))))
				.Where(x => x.Owner != null && !string.IsNullOrEmpty(x.Owner.Lat) && !string.IsNullOrEmpty(x.Owner.Lng))
				.GroupBy(x => x.Owner.Id).Select(g => g.First())
				.Select(x => string.Join(",", x.Owner.Lat, x.Owner.Lng, x.Owner.Tell, MajmaListed(x.Owner.Name), Results.Number(x.Race.Km),
					Results.Number(ranked.Where(a => MajmaOwnerOfPigeon(a.Arrival.PigeonId) == x.Owner.Id).Select(a => a.Speed).DefaultIfEmpty(0).Max()),
					ImageUrl(x.Owner.Image), MajmaListed(MajmaClub(x.Race.ClubId)?.Name))));
			var status = State.MajmaStatus(majma);
			var rows = races.Select(race =>
			{
				var club = MajmaClub(race.ClubId);
				return new RaceInfoType
				{
					id = race.Id, clubid = race.ClubId.ToString(), clubname = club?.Name ?? "", clublogo = ImageUrl(club?.Logo),
					onvanmosabeghe = race.Title ?? "", noemosabeghe = race.Kind ?? "", mabda = race.Origin ?? "", maghsad = race.Destination ?? "",
					kilometr = Results.Number(race.Km), racingstartlat = race.StartLat ?? "", racingstartlng = race.StartLng ?? "",
					usercount = race.Entries.Select(e => MajmaOwnerOfPigeon(e.PigeonId)).Distinct().Count(), pcount = race.Entries.Count,
					vaziat = status, f_majmaid = majma.Id.ToString(), allgps = gps,
				};
			});
			return Json.Only(rows, "id", "clubid", "clubname", "clublogo", "onvanmosabeghe", "noemosabeghe", "mabda", "maghsad", "kilometr",
				"racingstartlat", "racingstartlng", "usercount", "pcount", "vaziat", "f_majmaid", "allgps");
		}

		[Handles("getmajmaonline", Access.Public)]
		string MajmaOnline(Request r)
		{
			var majma = MajmaOf(r);
			var ranked = majma == null ? new List<RankedArrival>() : Results.Ranked(State.MajmaRaces(majma));
			if (ranked.Count == 0) return "true,zero";
			if (int.TryParse(r.Req.v3, out var known) && known > 0 && known == ranked.Count) return "true,repeat";
			int first = int.TryParse(r.Req.v1, out var v1) ? Math.Max(0, v1) : 0;
			int last = int.TryParse(r.Req.v2, out var v2) ? v2 : first + 99;
			var page = ranked.Skip(first).Take(Math.Max(0, last - first + 1)).ToList();
			if (page.Count == 0) page = ranked.Take(100).ToList();
			return Json.Only(page.Select(a => ArrivalRow(a, ranked.Count)), ArrivalFields);
		}

		[Handles("majmaonline4user", Access.Public)]
		string MajmaOnlineForFancier(Request r)
		{
			var majma = MajmaOf(r);
			var fancier = State.MemberByTell(r.Req.v1);
			if (majma == null || fancier == null) return "true,zero";
			var races = State.MajmaRaces(majma);
			var ranked = Results.Ranked(races);
			var mine = ranked.Where(a => MajmaOwnerOfPigeon(a.Arrival.PigeonId) == fancier.Id).ToList();
			var waiting = races.SelectMany(race => race.Entries.Where(e => MajmaOwnerOfPigeon(e.PigeonId) == fancier.Id && !mine.Any(a => a.Race == race && a.Arrival.PigeonId == e.PigeonId))
				.Select(e => (Race: race, Entry: e))).ToList();
			if (mine.Count == 0 && waiting.Count == 0) return "true,zero";
			if (int.TryParse(r.Req.v3, out var known) && known > 0 && known == mine.Count) return "true,repeat";
			var rows = mine.Select(a => ArrivalRow(a, mine.Count)).Concat(waiting.Select(w => PigeonRow(w.Race, MajmaPigeon(w.Entry.PigeonId), fancier)));
			return Json.Only(rows, ArrivalFields);
		}

		[Handles("majmauserrate", Access.Public)]
		string MajmaFancierRanking(Request r)
		{
			var majma = MajmaOf(r);
			if (majma == null) return "[]";
			var rows = Results.Fanciers(Results.Ranked(State.MajmaRaces(majma)), MajmaOwnerOfPigeon).Select(f =>
			{
				var member = MajmaMember(f.OwnerId) ?? new Member();
				return new OnlineRaceUserType
				{
					name = member.Name ?? "", tell = member.Tell ?? "", img = ImageUrl(member.Image), speed = Results.Number(f.Best.Speed),
					clubname = MajmaClub(f.Best.Race.ClubId)?.Name ?? "",
				};
			});
			return Json.Only(rows, "name", "tell", "img", "speed", "clubname");
		}

		[Handles("majmauserpigeon", Access.Public)]
		string MajmaFancierPigeons(Request r)
		{
			var majma = MajmaOf(r);
			if (majma == null) return "[]";
			var races = State.MajmaRaces(majma);
			var ranked = Results.Ranked(races);
			var fanciers = Results.Fanciers(ranked, MajmaOwnerOfPigeon);
			var rows = races.SelectMany(race => race.Entries.Select(e => (Race: race, Owner: MajmaOwnerOfPigeon(e.PigeonId))))
				.GroupBy(x => x.Owner).Where(g => MajmaMember(g.Key) != null)
				.OrderBy(g => fanciers.FirstOrDefault(f => f.OwnerId == g.Key)?.Index ?? int.MaxValue).ThenBy(g => g.Key)
				.Select(g =>
				{
					var member = MajmaMember(g.Key);
					return new RaceUserPigeonStatusType
					{
						id = member.Id, userid = member.Tell ?? "", username = member.Name ?? "", img = ImageUrl(member.Image),
						allpigeon = g.Count(), okpigeon = ranked.Count(a => MajmaOwnerOfPigeon(a.Arrival.PigeonId) == g.Key),
						clubname = MajmaClub(g.First().Race.ClubId)?.Name ?? "",
					};
				});
			return Json.Only(rows, "id", "userid", "username", "img", "allpigeon", "okpigeon", "clubname");
		}

		[Handles("getmajmadavars", Access.Public)]
		string MajmaReferees(Request r)
		{
			var majma = MajmaOf(r);
			if (majma == null) return "[]";
			var rows = State.MajmaRaces(majma).SelectMany(race => race.Referees.Select(referee =>
			{
				var member = MajmaMember(referee.MemberId) ?? new Member();
				return new DavarType
				{
					f_id = referee.Id, f_racingid = race.Id, f_davarid = member.Id, f_davarname = member.Name ?? "", f_davartell = member.Tell ?? "",
					f_clubid = race.ClubId.ToString(), f_startrace = referee.Start, f_endrace = referee.End, f_davarserial = referee.Serial,
					f_davarhamrah = referee.Companion, f_davarnazer = referee.Observer, vaziat = race.Status, mabda = race.Origin ?? "",
					maghsad = race.Destination ?? "", kilometr = Results.Number(race.Km), clubname = MajmaClub(race.ClubId)?.Name ?? "",
					onvanmosabeghe = race.Title ?? "", img = ImageUrl(member.Image),
				};
			}));
			return Json.Only(rows, "f_id", "f_racingid", "f_davarid", "f_davarname", "f_davartell", "f_clubid", "f_startrace", "f_endrace",
				"f_davarserial", "f_davarhamrah", "f_davarnazer", "vaziat", "mabda", "maghsad", "kilometr", "clubname", "onvanmosabeghe", "img");
		}
	}
}

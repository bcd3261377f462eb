// Stand-in for the MELVOTIX backend's ring-number search: pigeons found by ring, their race history, and the log of searches each owner sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class PelakSearch
	{
		public int Id { get; set; }
		public int PigeonId { get; set; }
		public int SearcherId { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		public List<PelakSearch> PelakSearches { get; set; } = new List<PelakSearch>();
	}

	public partial class Server
	{
		static string RingDigits(string ring) => (ring ?? "").Trim().TrimStart('0');

		bool PigeonSearchable(Pigeon pigeon, Member searcher)
		{
			var owner = MajmaMember(pigeon.OwnerId);
			var club = State.ClubOf(owner);
			return club == null || club.Settings.SearchPigeon == 1 || (searcher.ClubId != 0 && searcher.ClubId == club.Id);
		}

		[Handles("pelaksearch", Access.User)]
		string SearchRing(Request r)
		{
			var ring = RingDigits(r.Req.v0);
			if (ring.Length == 0) return "[]";
			var found = State.Pigeons.Where(p => RingDigits(p.Ring) == ring && PigeonSearchable(p, r.User)).OrderByDescending(p => p.RingYear).ThenBy(p => p.Id).ToList();
			foreach (var pigeon in found)
				State.PelakSearches.Add(new PelakSearch { Id = State.NextId(State.PelakSearches.Select(s => s.Id)), PigeonId = pigeon.Id, SearcherId = r.User.Id, Time = DateTime.Now });
			var rows = found.Select(p =>
			{
				var owner = MajmaMember(p.OwnerId) ?? new Member();
				var club = State.ClubOf(owner);
				return new UserPigeonType
				{
					id = p.Id, shomarpelak = p.Ring ?? "", salpelak = p.RingYear ?? "", keshvarpelak = p.RingCountry ?? "", rangpelak = p.RingColour ?? "",
					rangkabotar = p.Colour ?? "", jensiat = p.Gender ?? "", namekabotar = p.Name ?? "", f_chipring = p.Chip ?? "", ff_image = ImageUrl(p.Image),
					f_comment = p.Comment ?? "", tell = owner.Tell ?? "", username = owner.Name ?? "", clubname = club?.Name ?? "", statename = State.ProvinceOf(club)?.Title ?? "",
				};
			});
			return Json.Only(rows, "id", "shomarpelak", "salpelak", "keshvarpelak", "rangpelak", "rangkabotar", "jensiat", "namekabotar", "f_chipring", "ff_image",
				"f_comment", "tell", "username", "clubname", "statename");
		}

		[Handles("pelaksearchshow", Access.User)]
		string RingHistory(Request r)
		{
			var owner = State.MemberByTell(r.Req.v2);
			var ring = RingDigits(r.Req.v0);
			var pigeon = owner == null ? null : State.Pigeons.FirstOrDefault(p => p.OwnerId == owner.Id && RingDigits(p.Ring) == ring && (p.RingYear ?? "").Trim() == (r.Req.v1 ?? "").Trim());
			if (pigeon == null || !PigeonSearchable(pigeon, r.User)) return "[]";
			var races = State.Races.Where(race => race.Status != Race.Archived && race.Start != null && race.Entries.Any(e => e.PigeonId == pigeon.Id))
				.OrderByDescending(race => race.Start).ToList();
			var arrivals = races.Select(race => Results.Ranked(race).FirstOrDefault(a => a.Arrival.PigeonId == pigeon.Id)).Where(a => a != null).ToList();
			var rows = arrivals.Select(a => new PigeonRaces
			{
				racename = a.Race.Title ?? "", kilometr = Results.Number(a.Race.Km), distance = Results.FlightTime(a.Minutes), speed = Math.Round(a.Speed, 3),
				second = ((long)Math.Round(a.Minutes * 60)).ToString(CultureInfo.InvariantCulture),
				enddate = a.Arrival.Time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), endtime = a.Arrival.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
				allracecount = races.Count, okracecount = arrivals.Count,
			});
			return Json.Only(rows, "racename", "kilometr", "distance", "speed", "second", "enddate", "endtime", "allracecount", "okracecount");
		}
	}
}

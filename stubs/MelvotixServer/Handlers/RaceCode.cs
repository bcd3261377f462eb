// Stand-in for the MELVOTIX backend's race codes: a fancier's races, and the code of a pigeon's race entry sent by hand to clock its arrival in a running race.
using System;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] userRaceFields = { "id", "vaziat", "onvanmosabeghe", "mabda", "maghsad", "clubname", "kilometr", "f_clubid" };

		[Handles("getuserraces", Access.User)]
		string GetUserRaces(Request r)
		{
			var mine = State.Pigeons.Where(p => p.OwnerId == r.User.Id).Select(p => p.Id).ToHashSet();
			return Json.Only(State.Races.Where(race => race.Entries.Any(e => mine.Contains(e.PigeonId)))
				.OrderByDescending(race => race.Status == Race.Running).ThenByDescending(race => race.Start ?? DateTime.MaxValue).ThenByDescending(race => race.Id)
				.Select(race => new DavarType
				{
					id = race.Id,
					vaziat = race.Status,
					onvanmosabeghe = race.Title ?? "",
					mabda = race.Origin ?? "",
					maghsad = race.Destination ?? "",
					clubname = State.Clubs.FirstOrDefault(c => c.Id == race.ClubId)?.Name ?? "",
					kilometr = race.Km.ToString(CultureInfo.InvariantCulture),
					f_clubid = race.ClubId.ToString(CultureInfo.InvariantCulture),
				}), userRaceFields);
		}

		[Handles("sendracecode", Access.User)]
		string SendRaceCode(Request r)
		{
			var code = (r.Req.v0 ?? "").Trim();
			var ring = (r.Req.v1 ?? "").Trim();
			var race = State.Races.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == (r.Req.v2 ?? "").Trim());
			if (race == null)
				return "false,race";
			var now = DateTime.Now;
			if (race.Status != Race.Running || race.Start == null || race.Start > now)
				return "false,send," + MemberText(r, "not_running");
			var entry = race.Entries.FirstOrDefault(e => State.Pigeons.Any(p => p.Id == e.PigeonId && p.OwnerId == r.User.Id && p.Ring == ring));
			if (entry == null)
				return "false,send," + MemberText(r, "not_entered");
			if (string.IsNullOrEmpty(entry.Code) || !string.Equals(entry.Code, code, StringComparison.OrdinalIgnoreCase))
				return "false,send," + MemberText(r, "wrong_code");
			if (race.Arrivals.Any(a => a.PigeonId == entry.PigeonId))
				return "false,send," + MemberText(r, "already");
			race.Arrivals.Add(new Arrival { PigeonId = entry.PigeonId, Time = now, DeviceId = "" });
			return "true,send," + string.Format(MemberText(r, "arrived"), ring);
		}
	}
}

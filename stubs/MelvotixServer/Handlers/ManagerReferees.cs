// Stand-in for the MELVOTIX backend's referee administration by a club manager: the club's referee pool and the referees of a race with their duties.
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		[Handles("adminclubdavars", Access.Manager)]
		string ManagerClubReferees(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "[]";
			return Json.Only(club.Referees.Select(id => State.Members.FirstOrDefault(m => m.Id == id)).Where(m => m != null)
				.Select(m => new DavarType
				{
					f_id = m.Id, f_davarid = m.Id, f_davarname = m.Name ?? "", f_davartell = m.Tell, f_clubid = club.Id.ToString(),
					clubname = State.ClubOf(m)?.Name ?? "", img = ImageUrl(m.Image),
				}), "f_id", "f_davarid", "f_davarname", "f_davartell", "f_clubid", "clubname", "img");
		}

		[Handles("adminclubdavaradd", Access.Manager)]
		string ManagerAddClubReferee(Request r)
		{
			var club = ManagerClub(r);
			var member = State.MemberByTell(r.Req.v0.Trim());
			if (club == null) return "add,false";
			if (member == null) return "add,notfound";
			if (club.Referees.Contains(member.Id)) return "add,exist";
			club.Referees.Add(member.Id);
			return "add,true";
		}

		[Handles("adminclubdavardel", Access.Manager)]
		string ManagerRemoveClubReferee(Request r)
		{
			var club = ManagerClub(r);
			if (club == null || !int.TryParse(r.Req.v0, out var id) || !club.Referees.Remove(id)) return "del,false";
			return "del,true";
		}

		RaceReferee ManagedRaceReferee(Request r, string id, out Race race)
		{
			race = State.Races.FirstOrDefault(x => x.ClubId == r.User.ClubId && x.Referees.Any(f => f.Id.ToString() == id));
			return race?.Referees.First(f => f.Id.ToString() == id);
		}

		[Handles("admindavardone", Access.Manager)]
		string AssignRaceReferee(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			var club = ManagerClub(r);
			if (race == null || club == null || !int.TryParse(r.Req.v1, out var refereeId) || !club.Referees.Contains(refereeId)) return "false,referee";
			var member = State.Members.FirstOrDefault(m => m.Id == refereeId);
			if (member == null || member.Tell != r.Req.v2.Trim()) return "false,mobile";
			if (race.Status != Race.New && race.Status != Race.Running) return "false,status";
			if (race.Referees.Any(f => f.MemberId == member.Id)) return "already";
			race.Referees.Add(new RaceReferee { Id = State.NextId(State.Races.SelectMany(x => x.Referees).Select(f => f.Id)), MemberId = member.Id });
			return "done," + member.Id;
		}

		[Handles("admindavaredit", Access.Manager)]
		string EditRaceReferee(Request r)
		{
			var referee = ManagedRaceReferee(r, r.Req.v0, out var race);
			if (referee == null) return "edit,false";
			if (race.Status != Race.New && race.Status != Race.Running) return "edit,false,status";
			static int Flag(string value) => value == "1" ? 1 : 0;
			referee.Start = Flag(r.Req.v1);
			referee.End = Flag(r.Req.v2);
			referee.Serial = Flag(r.Req.v3);
			referee.Companion = Flag(r.Req.v4);
			referee.Observer = Flag(r.Req.v5);
			return "edit,true";
		}

		[Handles("admindavardel", Access.Manager)]
		string RemoveRaceReferee(Request r)
		{
			var referee = ManagedRaceReferee(r, r.Req.v0, out var race);
			if (referee == null) return "del,false";
			if (race.Status != Race.New && race.Status != Race.Running) return "del,false,status";
			race.Referees.Remove(referee);
			return "del,true";
		}
	}
}

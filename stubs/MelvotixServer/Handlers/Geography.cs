// Stand-in for the MELVOTIX backend's public geography: provinces of a country, clubs of a province, members of a club, and the per-province race counts of a season.
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		[Handles("statelist", Access.Public)]
		string StateList(Request r) =>
			Json.Only(State.Provinces.Where(p => p.Country == r.Req.v0).OrderBy(p => p.Id)
				.Select(p => new StateListType { id = p.Id, title = p.Title, imagefilename = ImageUrl(p.Image) }),
				"id", "title", "imagefilename");

		[Handles("clublist", Access.Public)]
		string ClubList(Request r) =>
			Json.Only(State.Clubs.Where(c => c.ProvinceId.ToString() == r.Req.v0).OrderBy(c => c.Id)
				.Select(c => new ClubListType { clubid = c.Id, name = c.Name, imagefilename = ImageUrl(c.Logo) }),
				"clubid", "name", "imagefilename");

		[Handles("userlist", Access.Public)]
		string UserList(Request r) =>
			Json.Only(State.Members.Where(m => m.ClubId != 0 && m.ClubId.ToString() == r.Req.v0)
				.OrderBy(m => m.RoleId).ThenBy(m => m.Id)
				.Select(m => new UserListType { id = m.Id, name = m.Name, tell = m.Tell, imagefilename = ImageUrl(m.Image), RoleID = m.RoleId, enable = m.Enabled ? 1 : 0 }),
				"id", "name", "tell", "imagefilename", "RoleID", "enable");

		[Handles("racestatelist", Access.Public)]
		string RaceStateList(Request r)
		{
			var rows = State.Provinces.Where(p => p.Country == r.Req.v0)
				.Select(p => (Province: p, Clubs: State.Clubs.Where(c => c.ProvinceId == p.Id).Select(c => c.Id).ToList()))
				.Where(x => x.Clubs.Count > 0)
				.Select(x =>
				{
					var races = State.Races.Where(race => x.Clubs.Contains(race.ClubId) && InSeason(race, r.Req.vf)).ToList();
					return new StateType
					{
						id = x.Province.Id,
						title = x.Province.Title,
						imagefilename = ImageUrl(x.Province.Image),
						clubcount = x.Clubs.Count,
						ejra = races.Count(race => race.Status == Race.Running),
						pishero = races.Count(race => race.Status == Race.New),
						payan = races.Count(race => race.Status == Race.Finished),
					};
				});
			return Json.Only(rows, "id", "title", "imagefilename", "clubcount", "ejra", "pishero", "payan");
		}

		static bool InSeason(Race race, string season) =>
			string.IsNullOrEmpty(season) || season == "*" || race.Start == null || Results.Season(race) == season;
	}
}

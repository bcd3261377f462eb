// Stand-in for the MELVOTIX backend's club settings kept by a club manager: what the club's members may do (log in, edit their profile, add pigeons, search rings).
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		[Handles("admingetclubsettings", Access.Manager)]
		string ManagerClubSettings(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "[]";
			return Json.Only(new[]
			{
				new ClubSettingsType
				{
					id = club.Id, clubid = club.Id, clubname = club.Name ?? "", clublogo = ImageUrl(club.Logo), name = r.User.Name ?? "",
					loginuser = club.Settings.LoginUser, editprofile = club.Settings.EditProfile, addpigeon = club.Settings.AddPigeon, searchpigeon = club.Settings.SearchPigeon,
				},
			}, "id", "clubid", "clubname", "clublogo", "name", "loginuser", "editprofile", "addpigeon", "searchpigeon");
		}

		[Handles("adminsetclubsettings", Access.Manager)]
		string ManagerSetClubSettings(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "edit,false";
			static int Flag(string value) => value == "1" ? 1 : 0;
			club.Settings.LoginUser = Flag(r.Req.v0);
			club.Settings.EditProfile = Flag(r.Req.v1);
			club.Settings.AddPigeon = Flag(r.Req.v2);
			club.Settings.SearchPigeon = Flag(r.Req.v3);
			return "edit,true";
		}
	}
}

// Stand-in for the MELVOTIX backend's club membership administration by a club manager: the members, joining and leaving the club, a member's profile and loft location, and the SMS login codes sent to the members.
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		Member ManagedMember(Request r, string tell)
		{
			var member = State.MemberByTell((tell ?? "").Trim());
			return member != null && r.User.ClubId != 0 && member.ClubId == r.User.ClubId ? member : null;
		}

		[Handles("clubusers4admin", Access.Manager)]
		string ManagerClubMembers(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "[]";
			if (!club.Paid) return ClubNotPaid;
			return Json.Only(State.Members.Where(m => m.ClubId == club.Id).OrderByDescending(m => m.Joined).ThenByDescending(m => m.Id)
				.Select(m => new AdminClubUserType
				{
					id = m.Id, tell = m.Tell, roleid = m.RoleId, enable = m.Enabled ? 1 : 0, name = m.Name ?? "", f_usercomment = m.Comment ?? "",
					userlat = m.Lat ?? "", userlng = m.Lng ?? "", date = PersianDay(m.Joined), ejazevorod = club.Settings.LoginUser,
					stateid = club.ProvinceId, clubid = club.Id, imagefilename = ImageUrl(m.Image),
				}), "id", "tell", "roleid", "enable", "name", "f_usercomment", "userlat", "userlng", "date", "ejazevorod", "stateid", "clubid", "imagefilename");
		}

		[Handles("modirdeluserfromclub", Access.Manager)]
		string ManagerRemoveClubMember(Request r)
		{
			if (ManagerClub(r)?.Paid != true) return ClubNotPaid;
			var member = ManagedMember(r, r.Req.v0);
			if (member == null || member.RoleId != Member.Fancier) return "false,del";
			member.ClubId = 0;
			return "true,del";
		}

		[Handles("modircheckuserclub", Access.Manager)]
		string ManagerCheckMemberClub(Request r)
		{
			var member = State.MemberByTell(r.Req.v0.Trim());
			if (member == null) return "false";
			var club = State.ClubOf(member);
			return Json.Only(new[] { new AdminMorabiClubType { roleid = member.RoleId, clubid = club?.Id ?? 0, username = member.Name ?? "", clubname = club?.Name ?? "", logoimage = ImageUrl(club?.Logo) } },
				"roleid", "clubid", "username", "logoimage", "clubname");
		}

		[Handles("modiraddusertoclub", Access.Manager)]
		string ManagerAddClubMember(Request r)
		{
			var club = ManagerClub(r);
			var member = State.MemberByTell(r.Req.v0.Trim());
			if (club == null || member == null) return "false";
			if (State.ClubOf(member) != null) return "false,club";
			member.ClubId = club.Id;
			member.RoleId = Member.Fancier;
			member.Joined = System.DateTime.Now;
			return "true,add";
		}

		[Handles("adminuserupdate", Access.Manager)]
		string ManagerUpdateClubMember(Request r)
		{
			var member = ManagedMember(r, r.Req.v2);
			if (member == null) return "false,update";
			if (r.Req.v0.Trim().Length < 3) return "false,name";
			member.Name = r.Req.v0.Trim();
			member.Comment = r.Req.v1.Trim();
			return "true,update";
		}

		[Handles("modirsetusergps", Access.Manager)]
		string ManagerSetMemberLoft(Request r)
		{
			var member = ManagedMember(r, r.Req.v0);
			if (member == null) return "false,gps";
			if (NotAPoint(r.Req.v1, r.Req.v2))
				return "false,gps";
			member.Lat = r.Req.v1.Trim();
			member.Lng = r.Req.v2.Trim();
			return "true,gps";
		}

		[Handles("adminclubsms", Access.Manager)]
		string ManagerClubSmsCodes(Request r)
		{
			var club = ManagerClub(r);
			if (club == null) return "[]";
			var last = State.SmsLog.GroupBy(s => s.Tell).ToDictionary(g => g.Key, g => g.Max(s => s.Time));
			return Json.Only(State.Members.Where(m => m.ClubId == club.Id && State.SmsOutbox.ContainsKey(m.Tell))
				.OrderByDescending(m => last.TryGetValue(m.Tell, out var time) ? time : System.DateTime.MinValue).ThenBy(m => m.Id)
				.Select(m => new SmsType { f_id = m.Id, tell = m.Tell, name = m.Name ?? "", code = State.SmsOutbox[m.Tell] }),
				"f_id", "tell", "name", "code");
		}
	}
}

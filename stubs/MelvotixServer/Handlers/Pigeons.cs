// Stand-in for the MELVOTIX backend's pigeon register: a member's pigeons listed, added and edited (by the member or the club's manager), a ring number + year + country registered once.
using System;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] userPigeonFields =
			{ "id", "ff_image", "namekabotar", "f_comment", "shomarpelak", "salpelak", "rangpelak", "rangkabotar", "jensiat", "keshvarpelak", "f_chipring" };

		UserPigeonType UserPigeonRow(Pigeon p) => new UserPigeonType
		{
			id = p.Id,
			ff_image = ImageUrl(p.Image),
			namekabotar = p.Name ?? "",
			f_comment = p.Comment ?? "",
			shomarpelak = p.Ring ?? "",
			salpelak = p.RingYear ?? "",
			rangpelak = p.RingColour ?? "",
			rangkabotar = p.Colour ?? "",
			jensiat = p.Gender ?? "",
			keshvarpelak = p.RingCountry ?? "",
			f_chipring = p.Chip ?? "",
		};

		[Handles("userpigeonlist", Access.User)]
		string UserPigeonList(Request r)
		{
			var owner = State.MemberByTell((r.Req.v0 ?? "").Trim());
			if (!MayManage(r.User, owner))
				return "[]";
			return Json.Only(State.Pigeons.Where(p => p.OwnerId == owner.Id).OrderByDescending(p => p.Id).Select(UserPigeonRow), userPigeonFields);
		}

		string CheckPigeon(Request r, string group, Pigeon pigeon, string ring, string year, string country)
		{
			if (ring.Length < 3 || !ring.All(char.IsAsciiDigit))
				return group + ",false," + MemberText(r, "ring");
			if ((year.Length != 2 && year.Length != 4) || !year.All(char.IsAsciiDigit))
				return group + ",false," + MemberText(r, "year");
			if (State.Pigeons.Any(p => p != pigeon && p.Ring == ring && p.RingYear == year && string.Equals(p.RingCountry ?? "", country, StringComparison.OrdinalIgnoreCase)))
				return group + ",exist";
			return null;
		}

		string AddPigeon(Request r, Member owner)
		{
			string ring = (r.Req.v1 ?? "").Trim(), year = (r.Req.v2 ?? "").Trim(), country = (r.Req.v3 ?? "").Trim();
			var refusal = CheckPigeon(r, "add", null, ring, year, country);
			if (refusal != null)
				return refusal;
			var pigeon = new Pigeon
			{
				Id = State.NextId(State.Pigeons.Select(p => p.Id)),
				OwnerId = owner.Id,
				Name = (r.Req.v0 ?? "").Trim(),
				Ring = ring,
				RingYear = year,
				RingCountry = country,
				RingColour = r.Req.v4 ?? "",
				Colour = r.Req.v5 ?? "",
				Gender = r.Req.v6 ?? "",
				Comment = r.Req.v7 ?? "",
				Chip = "",
				Image = "",
			};
			State.Pigeons.Add(pigeon);
			return "add,true," + pigeon.Id;
		}

		string EditPigeon(Request r, Member owner)
		{
			var pigeon = PigeonOf(owner, r.Req.v0);
			if (pigeon == null)
				return "edit,false," + MemberText(r, "pigeon");
			string ring = (r.Req.v2 ?? "").Trim(), year = (r.Req.v3 ?? "").Trim(), country = (r.Req.v4 ?? "").Trim();
			var refusal = CheckPigeon(r, "edit", pigeon, ring, year, country);
			if (refusal != null)
				return refusal;
			pigeon.Name = (r.Req.v1 ?? "").Trim();
			pigeon.Ring = ring;
			pigeon.RingYear = year;
			pigeon.RingCountry = country;
			pigeon.RingColour = r.Req.v5 ?? "";
			pigeon.Colour = r.Req.v6 ?? "";
			pigeon.Gender = r.Req.v7 ?? "";
			pigeon.Comment = r.Req.v8 ?? "";
			return "edit,true";
		}

		[Handles("userpigeonadd", Access.User)]
		string UserPigeonAdd(Request r) =>
			ClubAllows(r.User, s => s.AddPigeon) ? AddPigeon(r, r.User) : "add,false," + MemberText(r, "pigeon_limited");

		[Handles("userpigeonedit", Access.User)]
		string UserPigeonEdit(Request r) =>
			ClubAllows(r.User, s => s.AddPigeon) ? EditPigeon(r, r.User) : "edit,false," + MemberText(r, "pigeon_limited");

		[Handles("adminuserpigeonadd", Access.Manager)]
		string ManagerPigeonAdd(Request r)
		{
			var member = MemberOfManagersClub(r, r.Req.v8);
			return member == null ? "add,false," + MemberText(r, "member") : AddPigeon(r, member);
		}

		[Handles("adminuserpigeonedit", Access.Manager)]
		string ManagerPigeonEdit(Request r)
		{
			var member = MemberOfManagersClub(r, r.Req.v9);
			return member == null ? "edit,false," + MemberText(r, "member") : EditPigeon(r, member);
		}
	}
}

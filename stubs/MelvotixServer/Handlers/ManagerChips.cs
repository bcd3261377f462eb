// Stand-in for the MELVOTIX backend's chip-ring administration by a club manager: finding the club's pigeons by ring, setting and removing their chips, and the chips the race's devices sent.
using System;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		[Handles("adminpelaksearch", Access.Manager)]
		string ManagerPigeonSearch(Request r)
		{
			var club = ManagerClub(r);
			var ring = r.Req.v0.Trim();
			if (club == null || ring.Length == 0) return "[]";
			var province = State.ProvinceOf(club);
			return Json.Only(State.Pigeons
				.Select(p => (Pigeon: p, Owner: State.Members.FirstOrDefault(m => m.Id == p.OwnerId)))
				.Where(x => x.Owner != null && x.Owner.ClubId == club.Id && (x.Pigeon.Ring ?? "").Contains(ring))
				.OrderBy(x => x.Pigeon.Ring == ring ? 0 : 1).ThenBy(x => x.Pigeon.Ring).ThenBy(x => x.Pigeon.Id)
				.Select(x => new UserPigeonType
				{
					id = x.Pigeon.Id, namekabotar = x.Pigeon.Name ?? "", shomarpelak = x.Pigeon.Ring ?? "", salpelak = x.Pigeon.RingYear ?? "",
					keshvarpelak = x.Pigeon.RingCountry ?? "", rangpelak = x.Pigeon.RingColour ?? "", rangkabotar = x.Pigeon.Colour ?? "",
					jensiat = x.Pigeon.Gender ?? "", f_chipring = x.Pigeon.Chip ?? "", f_comment = x.Pigeon.Comment ?? "", ff_image = ImageUrl(x.Pigeon.Image),
					tell = x.Owner.Tell, username = x.Owner.Name ?? "", clubname = club.Name ?? "", statename = province?.Title ?? "",
				}), "id", "namekabotar", "shomarpelak", "salpelak", "keshvarpelak", "rangpelak", "rangkabotar", "jensiat", "f_chipring", "f_comment", "ff_image", "tell", "username", "clubname", "statename");
		}

		Pigeon ManagedPigeon(Request r, string ownerTell, Func<Pigeon, bool> which)
		{
			var owner = ManagedMember(r, ownerTell);
			return owner == null ? null : State.Pigeons.FirstOrDefault(p => p.OwnerId == owner.Id && which(p));
		}

		[Handles("adminsetchipring", Access.Manager)]
		string SetClubPigeonChip(Request r)
		{
			var chip = r.Req.v0.Trim().ToUpperInvariant();
			var pigeon = ManagedPigeon(r, r.Req.v2, p => p.Ring == r.Req.v1.Trim());
			if (pigeon == null || chip.Length < 12) return "false,set";
			if (State.Pigeons.Any(p => p != pigeon && string.Equals(p.Chip, chip, StringComparison.OrdinalIgnoreCase))) return "false,exist";
			pigeon.Chip = chip;
			return "true,set";
		}

		[Handles("adminremovechip", Access.Manager)]
		string RemoveClubPigeonChip(Request r)
		{
			var chip = r.Req.v1.Trim();
			var pigeon = ManagedPigeon(r, r.Req.v0, p => chip.Length > 0 && string.Equals(p.Chip, chip, StringComparison.OrdinalIgnoreCase));
			if (pigeon == null) return "false,remove";
			pigeon.Chip = "";
			return "true,remove";
		}

		[Handles("devicesentchip", Access.Manager)]
		string RaceDeviceChips(Request r)
		{
			var race = ManagedRace(r, r.Req.v0);
			if (race == null || race.Start == null || race.Status == Race.New) return "[]";
			var entrants = EntrantIds(race);
			var devices = State.Devices.Where(d => entrants.Contains(d.OwnerId)).ToDictionary(d => d.DeviceId, d => d.OwnerId);
			var end = race.End ?? DateTime.MaxValue;
			return Json.Only(State.ChipReads.Where(read => devices.ContainsKey(read.DeviceId) && read.Time >= race.Start && read.Time <= end)
				.OrderBy(read => read.Time).ThenBy(read => read.Id)
				.Select(read =>
				{
					var owner = State.Members.First(m => m.Id == devices[read.DeviceId]);
					var pigeon = State.Pigeons.FirstOrDefault(p => !string.IsNullOrEmpty(p.Chip) && string.Equals(p.Chip, read.Chip, StringComparison.OrdinalIgnoreCase));
					return new DavarType
					{
						f_id = read.Id, f_racingid = race.Id, f_clubid = race.ClubId.ToString(), vaziat = race.Status, onvanmosabeghe = race.Title ?? "",
						f_davarname = read.DeviceId + " · " + (owner.Name ?? owner.Tell) + (pigeon == null ? "" : " · " + pigeon.Ring),
						f_davartell = read.Chip + " · " + Time(read.Time),
						img = ImageUrl(pigeon?.Image ?? owner.Image),
					};
				}), "f_id", "f_racingid", "f_clubid", "vaziat", "onvanmosabeghe", "f_davarname", "f_davartell", "img");
		}
	}
}

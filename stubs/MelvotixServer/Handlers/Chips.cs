// Stand-in for the MELVOTIX backend's chip rings: the log of codes a member's own RENLETIX readers have read, and each pigeon's chip ring set, removed and looked up.
using System;
using System.Collections.Generic;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class ChipLogLine
	{
		public int Id { get; set; }
		public int MemberId { get; set; }
		public string Chip { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		public List<ChipLogLine> ChipLog { get; set; } = new List<ChipLogLine>();
	}

	public partial class Server
	{
		public const int ChipLogLength = 20;
		public const int ChipMinLength = 12;
		public const int ChipMaxLength = 20;

		[OnChipRead]
		void LogChipForOwner(ChipRead read)
		{
			var owner = State.Devices.FirstOrDefault(d => d.DeviceId == read.DeviceId)?.OwnerId ?? 0;
			if (owner != 0)
				State.ChipLog.Add(new ChipLogLine { Id = read.Id, MemberId = owner, Chip = read.Chip, Time = read.Time });
		}

		static bool ValidChip(string chip) => chip.Length >= ChipMinLength && chip.Length <= ChipMaxLength;

		Pigeon PigeonByChip(string chip) =>
			State.Pigeons.FirstOrDefault(p => !string.IsNullOrEmpty(p.Chip) && string.Equals(p.Chip, chip, StringComparison.OrdinalIgnoreCase));

		[Handles("getchiplog", Access.User)]
		string GetChipLog(Request r) =>
			Json.Only(State.ChipLog.Where(l => l.MemberId == r.User.Id).OrderByDescending(l => l.Time).ThenByDescending(l => l.Id)
				.Select(l => l.Chip).Distinct(StringComparer.OrdinalIgnoreCase).Take(ChipLogLength)
				.Select(chip => new SetChipringType { code = chip }), "code");

		[Handles("delchiplog", Access.User)]
		string DeleteChipLog(Request r)
		{
			State.ChipLog.RemoveAll(l => l.MemberId == r.User.Id);
			return "true,del";
		}

		[Handles("setchipring", Access.User)]
		string SetChipring(Request r)
		{
			var chip = (r.Req.v0 ?? "").Trim();
			var ring = (r.Req.v1 ?? "").Trim();
			var pigeon = State.Pigeons.FirstOrDefault(p => p.OwnerId == r.User.Id && p.Ring == ring);
			if (pigeon == null || !ValidChip(chip))
				return "false,set";
			var holder = PigeonByChip(chip);
			if (holder != null && holder != pigeon)
				return "false,exist";
			pigeon.Chip = chip;
			return "true,set";
		}

		[Handles("removechip", Access.User)]
		string RemoveChip(Request r)
		{
			var chip = (r.Req.v0 ?? "").Trim();
			var pigeon = chip.Length == 0 ? null : PigeonByChip(chip);
			if (pigeon == null || pigeon.OwnerId != r.User.Id)
				return "false,remove";
			pigeon.Chip = "";
			return "true,remove";
		}

		[Handles("getchipringinfo", Access.User)]
		string GetChipringInfo(Request r)
		{
			var chip = (r.Req.v0 ?? "").Trim();
			if (!ValidChip(chip))
				return "tag,false";
			var pigeon = PigeonByChip(chip);
			if (pigeon == null)
				return "tag,true," + MemberText(r, "chip_none");
			var owner = State.Members.FirstOrDefault(m => m.Id == pigeon.OwnerId);
			return "tag,true," + string.Format(MemberText(r, "chip_of"), pigeon.Ring, pigeon.RingYear, pigeon.RingCountry, pigeon.Name,
				owner?.Name ?? "", State.ClubOf(owner)?.Name ?? "");
		}
	}
}

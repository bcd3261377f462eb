// Stand-in for the MELVOTIX backend's tournament management: club managers create, edit and delete tournaments, enter their races and accept other clubs' races.
using System;
using System.Collections.Generic;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		public const string MajmaClubNotPaid = "false,paid";

		static readonly Dictionary<string, string[]> majmaEditTexts = new Dictionary<string, string[]>
		{
			["fa"] = new[] { "مجمع جدید", "نام مجمع باید حداقل ۳ حرف باشد.", "توضیحات مجمع باید حداقل ۳ حرف باشد.", "مجمع پیدا نشد.", "مجمع حذف شده است." },
			["ar"] = new[] { "مجمع جديد", "يجب أن يتكون اسم المجمع من ٣ أحرف على الأقل.", "يجب أن تتكون معلومات المجمع من ٣ أحرف على الأقل.", "لم يتم العثور على المجمع.", "تم حذف المجمع." },
			["en"] = new[] { "New tournament", "The tournament name must be at least 3 characters long.", "The tournament info must be at least 3 characters long.", "Tournament not found.", "The tournament has been deleted." },
		};

		bool MajmaClubPaid(Request r) => State.ClubOf(r.User)?.Paid == true;

		Majma ManagedMajma(Request r, string id) => State.Majmas.FirstOrDefault(m => m.Id.ToString() == id && m.ClubId == r.User.ClubId && r.User.ClubId != 0);

		string ClubMajmaRows(IEnumerable<Majma> majmas) =>
			Json.Only(majmas.OrderByDescending(m => m.Id).Select(m => new ClubMajmaType
			{
				id = m.Id, name = m.Name ?? "", info = m.Info ?? "", vaziat = State.MajmaStatus(m), clubid = m.ClubId, racingid = State.MajmaMainRace(m)?.Id ?? 0,
			}), "id", "name", "info", "vaziat", "clubid", "racingid");

		[Handles("clubmajmalist", Access.Manager)]
		string ClubMajmaList(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			return ClubMajmaRows(State.Majmas.Where(m => m.ClubId == r.User.ClubId && r.User.ClubId != 0));
		}

		[Handles("addnewmajma", Access.Manager)]
		string AddNewMajma(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			var id = State.NextId(State.Majmas.Select(m => m.Id));
			State.Majmas.Add(new Majma { Id = id, ClubId = r.User.ClubId, Name = majmaEditTexts[r.Lang][0] + " " + id, Info = "", Created = DateTime.Now });
			return "new,true";
		}

		[Handles("admineditmajma", Access.Manager)]
		string EditMajma(Request r)
		{
			var texts = majmaEditTexts[r.Lang];
			var majma = ManagedMajma(r, r.Req.v0);
			if (majma == null) return "edit,false," + texts[3];
			if (majma.Removed) return "edit,false," + texts[4];
			var name = (r.Req.v1 ?? "").Trim();
			var info = (r.Req.v2 ?? "").Trim();
			if (name.Length < 3) return "edit,false," + texts[1];
			if (info.Length < 3) return "edit,false," + texts[2];
			majma.Name = name.Length > 30 ? name.Substring(0, 30) : name;
			majma.Info = info.Length > 300 ? info.Substring(0, 300) : info;
			return "edit,true";
		}

		[Handles("delarchmajma", Access.Manager)]
		string DeleteMajma(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			var majma = ManagedMajma(r, r.Req.v0);
			if (majma == null) return "false,majma";
			var status = State.MajmaStatus(majma);
			if (status == Majma.Running) return "false,running";
			if (status == Majma.Deleted) return "false,deleted";
			majma.Removed = true;
			return "true,del";
		}

		[Handles("admingetmajmalist", Access.Manager)]
		string JoinableMajmaList(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			return ClubMajmaRows(State.Majmas.Where(m => State.MajmaStatus(m) == Majma.New || State.MajmaStatus(m) == Majma.Running));
		}

		[Handles("adminaddmajmareq", Access.Manager)]
		string AddMajmaRequest(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			var majma = State.Majmas.FirstOrDefault(m => m.Id.ToString() == r.Req.v0);
			var race = State.Races.FirstOrDefault(x => x.Id.ToString() == r.Req.v2);
			if (majma == null || race == null || r.User.ClubId == 0 || r.Req.v1 != r.User.ClubId.ToString() || race.ClubId != r.User.ClubId)
				return "req,admin";
			var status = State.MajmaStatus(majma);
			if (race.Status == Race.Archived || status == Majma.Finished || status == Majma.Deleted)
				return "req,admin";
			if (State.MajmaRequests.Any(q => q.MajmaId == majma.Id && q.RaceId == race.Id))
				return "req,exist";
			var own = majma.ClubId == r.User.ClubId;
			State.MajmaRequests.Add(new MajmaRequest
			{
				Id = State.NextId(State.MajmaRequests.Select(q => q.Id)), MajmaId = majma.Id, ClubId = race.ClubId, RaceId = race.Id,
				Accept = own ? MajmaRequest.Accepted : MajmaRequest.Pending, Time = DateTime.Now,
			});
			return own ? "req,xtrue" : "req,true";
		}

		[Handles("adminmajmareqlist", Access.Manager)]
		string MajmaRequestList(Request r)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			var majma = ManagedMajma(r, r.Req.v0);
			if (majma == null) return "[]";
			var rows = State.MajmaRequests.Where(q => q.MajmaId == majma.Id).OrderBy(q => q.Id).Select(q =>
			{
				var race = State.Races.FirstOrDefault(x => x.Id == q.RaceId);
				return new MajmaReqType
				{
					id = q.Id, mid = majma.Id, clubid = q.ClubId, racingid = q.RaceId, accept = q.Accept,
					clubname = MajmaClub(q.ClubId)?.Name ?? "", racename = race?.Title ?? "", info = race == null ? "" : race.Origin + " - " + race.Destination,
				};
			});
			return Json.Only(rows, "id", "mid", "clubid", "racingid", "accept", "clubname", "racename", "info");
		}

		[Handles("majmareqaccept1", Access.Manager)]
		string AcceptMajmaRequest(Request r) => AnswerMajmaRequest(r, MajmaRequest.Accepted);

		[Handles("majmareqaccept0", Access.Manager)]
		string DeclineMajmaRequest(Request r) => AnswerMajmaRequest(r, MajmaRequest.Declined);

		string AnswerMajmaRequest(Request r, int answer)
		{
			if (!MajmaClubPaid(r)) return MajmaClubNotPaid;
			var request = State.MajmaRequests.FirstOrDefault(q => q.Id.ToString() == r.Req.v0);
			var majma = request == null ? null : ManagedMajma(r, request.MajmaId.ToString());
			if (majma == null) return "accept,false";
			var status = State.MajmaStatus(majma);
			if (status == Majma.Finished || status == Majma.Deleted) return "accept,false";
			if (answer == MajmaRequest.Accepted && State.MajmaRequests.Any(q => q.RaceId == request.RaceId && q.MajmaId != request.MajmaId && q.Accept == MajmaRequest.Accepted
				&& State.Majmas.Any(m => m.Id == q.MajmaId && !m.Removed)))
				return "accept,false";
			request.Accept = answer;
			return "accept,true";
		}
	}
}

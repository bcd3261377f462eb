// Stand-in for the MELVOTIX backend's search history: who looked up a member's pigeons by ring number, newest first.
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] searchedPigeonFields = { "f_id", "f_tell", "f_pelak", "f_sal", "f_searchtell", "f_datetime", "username" };

		[Handles("pelaksearchhistory", Access.User)]
		string PelakSearchHistory(Request r) =>
			Json.Only(State.PelakSearches
				.Select(s => (Search: s, Pigeon: State.Pigeons.FirstOrDefault(p => p.Id == s.PigeonId), Searcher: State.Members.FirstOrDefault(m => m.Id == s.SearcherId)))
				.Where(x => x.Pigeon != null && x.Pigeon.OwnerId == r.User.Id)
				.OrderByDescending(x => x.Search.Time).ThenByDescending(x => x.Search.Id)
				.Select(x => new SearchedPigeonType
				{
					f_id = x.Search.Id,
					f_tell = r.User.Tell,
					f_pelak = x.Pigeon.Ring ?? "",
					f_sal = x.Pigeon.RingYear ?? "",
					f_searchtell = x.Searcher?.Tell ?? "",
					f_datetime = x.Search.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
					username = x.Searcher?.Name ?? "",
				}), searchedPigeonFields);
	}
}

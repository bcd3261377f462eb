// Stand-in for the MELVOTIX backend's ring-number search: pigeons found by ring, their race history, and the log of searches each owner sees.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelvotixServer
{
	public partial class PelakSearch
	{
		public int Id { get; set; }
		public int PigeonId { get; set; }
		public int SearcherId { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		public List<PelakSearch> PelakSearches { get; set; } = new List<PelakSearch>();
	}

	public partial class Server
	{
	}
}

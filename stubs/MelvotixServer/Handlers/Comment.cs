// Stand-in for the MELVOTIX backend's "contact us" box: messages members send to the organisation.
using System;
using System.Collections.Generic;

namespace MelvotixServer
{
	public partial class Feedback
	{
		public int Id { get; set; }
		public int MemberId { get; set; }
		public string Kind { get; set; }
		public string Text { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		public List<Feedback> Feedbacks { get; set; } = new List<Feedback>();
	}

	public partial class Server
	{
		[Handles("comment", Access.User)]
		string SaveComment(Request r)
		{
			var text = (r.Req.v1 ?? "").Trim();
			if (text.Length < 10 || text.Length > 1000)
				return "false,length";
			State.Feedbacks.Add(new Feedback { Id = State.NextId(State.Feedbacks.ConvertAll(f => f.Id)), MemberId = r.User.Id, Kind = r.Req.v0, Text = text, Time = DateTime.Now });
			return "true,saved";
		}
	}
}

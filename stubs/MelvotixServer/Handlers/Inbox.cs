// Stand-in for the MELVOTIX backend's inbox: each member's messages, marked read when opened.
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		static readonly string[] inboxFields = { "f_id", "f_from", "f_to", "f_subject", "f_body", "f_status", "f_datetime" };

		InboxMessageType Wire(Message message, bool withBody) => new InboxMessageType
		{
			f_id = message.Id,
			f_from = message.From,
			f_to = State.Members.FirstOrDefault(m => m.Id == message.ToId)?.Tell ?? "",
			f_subject = message.Subject,
			f_body = withBody ? message.Body : "",
			f_status = message.Read ? 1 : 0,
			f_datetime = message.Sent.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
		};

		[Handles("inboxlist", Access.User)]
		string InboxList(Request r) =>
			Json.Only(State.Messages.Where(m => m.ToId == r.User.Id).OrderByDescending(m => m.Sent).ThenByDescending(m => m.Id)
				.Select(m => Wire(m, false)), inboxFields);

		[Handles("inboxmsg", Access.User)]
		string InboxMessage(Request r)
		{
			var message = State.Messages.FirstOrDefault(m => m.ToId == r.User.Id && m.Id.ToString() == r.Req.v0);
			if (message == null)
				return "[]";
			message.Read = true;
			return Json.Only(new[] { Wire(message, true) }, inboxFields);
		}
	}
}

// Stand-in for the MELVOTIX backend's login and the SMS gateway: codes are printed on the console and kept in SmsOutbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server
	{
		[Handles("smsreq", Access.Public)]
		string SmsRequest(Request r)
		{
			var tell = r.Req.tel;
			if (!tell.StartsWith("09") || (tell.Length != 10 && tell.Length != 11) || !tell.All(char.IsAsciiDigit))
				return "false,try";
			var since = DateTime.Now - State.LimitWindow;
			State.SmsLog.RemoveAll(s => s.Time < since);
			if (State.SmsLog.Count(s => s.Tell == tell) >= State.SmsPerMobileLimit)
				return "false,mobilelimit";
			if (State.SmsLog.Count(s => s.Ip == r.Ip) >= State.SmsPerIpLimit)
				return "false,iplimited";
			if (State.SmsGatewayDown)
				return "false,sms";
			var code = RandomNumberGenerator.GetInt32(10000, 100000).ToString();
			State.SmsLog.Add((tell, r.Ip, DateTime.Now));
			State.SmsCodes[tell] = new SmsCode { Code = code, Sent = DateTime.Now };
			State.SmsOutbox[tell] = code;
			Log("[sms] " + tell + " code " + code + (r.Req.v0 == "test" ? " (test)" : ""));
			return "true,ok";
		}

		[Handles("smsreply", Access.Public)]
		string SmsReply(Request r)
		{
			var tell = r.Req.tel;
			var since = DateTime.Now - State.LimitWindow;
			State.WrongCodeLog.RemoveAll(w => w.Time < since);
			if (State.WrongCodeLog.Count(w => w.Ip == r.Ip) >= State.WrongCodeLimit * 4)
				return "false,iplimited";
			if (!State.SmsCodes.TryGetValue(tell, out var sent) || DateTime.Now - sent.Sent > State.SmsCodeLifetime)
				return "false,sms";
			if (sent.Code != r.Req.v0.Trim())
			{
				State.WrongCodeLog.Add((r.Ip, DateTime.Now));
				if (++sent.WrongTries < State.WrongCodeLimit)
					return "false,sms";
				State.SmsCodes.Remove(tell);
				return "false,mobilelimit";
			}
			State.SmsCodes.Remove(tell);
			return "true," + State.IssueToken(tell);
		}

		[Handles("getuserdata", Access.User)]
		string GetUserData(Request r)
		{
			var member = State.MemberByTell(string.IsNullOrEmpty(r.Req.v0) ? r.User.Tell : r.Req.v0);
			if (member == null)
				return "[]";
			var club = State.ClubOf(member);
			var settings = club?.Settings ?? new ClubSettings();
			return Json.Write(new List<UserDataType>
			{
				new UserDataType
				{
					id = member.Id.ToString(),
					tell = member.Tell,
					name = member.Name ?? "",
					f_usercomment = member.Comment ?? "",
					userlat = member.Lat ?? "",
					userlng = member.Lng ?? "",
					enable = member.Enabled ? "1" : "0",
					roleid = member.RoleId.ToString(),
					clubid = club == null ? "" : club.Id.ToString(),
					clubname = club?.Name ?? "",
					stateid = club == null ? "" : club.ProvinceId.ToString(),
					imagefilename = ImageUrl(member.Image),
					paid = club != null && club.Paid ? 1 : 0,
					loginuser = settings.LoginUser,
					editprofile = settings.EditProfile,
					addpigeon = settings.AddPigeon,
				},
			});
		}
	}
}

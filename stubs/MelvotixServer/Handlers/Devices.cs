// Stand-in for the MELVOTIX backend's RENLETIX device register: a member's own clocks listed, paired (the device announces itself through /device/pair), released or handed to another member.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Serialization;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class DevicePairing
	{
		public string DeviceId { get; set; }
		public string Tell { get; set; }
		public DateTime Time { get; set; }
	}

	public partial class State
	{
		[JsonIgnore] public List<DevicePairing> DevicePairings { get; } = new List<DevicePairing>();
		[JsonIgnore] public TimeSpan PairingLifetime { get; set; } = TimeSpan.FromMinutes(5);
	}

	public partial class Server
	{
		static readonly string[] deviceFields = { "id", "piviceid", "tell" };

		Device OwnDevice(Request r) =>
			State.Devices.FirstOrDefault(d => d.OwnerId == r.User.Id && d.DeviceId == (r.Req.v0 ?? "").Trim());

		[DeviceAction("pair")]
		string DevicePair(NameValueCollection query)
		{
			var deviceId = (query["device"] ?? "").Trim();
			var tell = (query["tell"] ?? "").Trim();
			if (deviceId.Length < 3 || deviceId.Length > 16)
				return "false,device";
			if (State.MemberByTell(tell) == null)
				return "false,tell";
			if (!State.Devices.Any(d => d.DeviceId == deviceId))
				State.Devices.Add(new Device { Id = State.NextId(State.Devices.Select(d => d.Id)), DeviceId = deviceId });
			State.DevicePairings.RemoveAll(p => p.DeviceId == deviceId || p.Tell == tell);
			State.DevicePairings.Add(new DevicePairing { DeviceId = deviceId, Tell = tell, Time = DateTime.Now });
			return "true,pair";
		}

		[Handles("getdevicelist", Access.User)]
		string GetDeviceList(Request r) =>
			Json.Only(State.Devices.Where(d => d.OwnerId == r.User.Id).OrderBy(d => d.Id)
				.Select(d => new DviceType { id = d.Id, piviceid = d.DeviceId, tell = r.User.Tell }), deviceFields);

		[Handles("adddevice", Access.User)]
		string AddDevice(Request r)
		{
			State.DevicePairings.RemoveAll(p => DateTime.Now - p.Time > State.PairingLifetime);
			var pairing = State.DevicePairings.FirstOrDefault(p => p.Tell == r.User.Tell);
			if (pairing == null)
				return "add,not";
			State.DevicePairings.Remove(pairing);
			var device = State.Devices.First(d => d.DeviceId == pairing.DeviceId);
			if (device.OwnerId != 0)
				return "add,exist";
			device.OwnerId = r.User.Id;
			return "add,true";
		}

		[Handles("deldevice", Access.User)]
		string DeleteDevice(Request r)
		{
			var device = OwnDevice(r);
			if (device == null)
				return "del,false";
			device.OwnerId = 0;
			return "del,true";
		}

		[Handles("senddevice", Access.User)]
		string SendDevice(Request r)
		{
			var device = OwnDevice(r);
			var receiver = State.MemberByTell((r.Req.v1 ?? "").Trim());
			if (device == null || receiver == null)
				return "send,false";
			device.OwnerId = receiver.Id;
			return "send,true";
		}
	}
}

// Stand-in for the RENLETIX clock devices' link to the backend: a plain HTTP path (GET /device/<action>?...) through which a device's chip reads (and other device messages) reach the server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Web;

namespace MelvotixServer
{
	public class ChipRead
	{
		public int Id { get; set; }
		public string DeviceId { get; set; }
		public string Chip { get; set; }
		public DateTime Time { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class DeviceActionAttribute : Attribute
	{
		public DeviceActionAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class OnChipReadAttribute : Attribute { }

	public partial class State
	{
		public List<ChipRead> ChipReads { get; set; } = new List<ChipRead>();
	}

	public partial class Server
	{
		Dictionary<string, Func<NameValueCollection, string>> deviceActions;
		List<Action<ChipRead>> chipReadListeners;

		void FindDeviceActions()
		{
			deviceActions = new Dictionary<string, Func<NameValueCollection, string>>();
			chipReadListeners = new List<Action<ChipRead>>();
			foreach (var method in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				foreach (var action in method.GetCustomAttributes<DeviceActionAttribute>())
					deviceActions[action.Name] = method.CreateDelegate<Func<NameValueCollection, string>>(this);
				if (method.GetCustomAttribute<OnChipReadAttribute>() != null)
					chipReadListeners.Add(method.CreateDelegate<Action<ChipRead>>(this));
			}
		}

		bool TryDevice(Uri url, out string answer)
		{
			answer = null;
			var path = url.AbsolutePath.Trim('/');
			if (!path.StartsWith("device/"))
				return false;
			if (deviceActions == null)
				FindDeviceActions();
			if (!deviceActions.TryGetValue(path.Substring(7), out var action))
				return false;
			lock (State)
				answer = action(HttpUtility.ParseQueryString(url.Query));
			Log("[device] " + path.Substring(7) + url.Query + " -> " + answer);
			return true;
		}

		[DeviceAction("read")]
		string DeviceRead(NameValueCollection query)
		{
			var device = State.Devices.FirstOrDefault(d => d.DeviceId == query["device"]);
			var chip = (query["chip"] ?? "").Trim();
			if (device == null || chip.Length == 0)
				return "false,device";
			var read = new ChipRead
			{
				Id = State.NextId(State.ChipReads.Select(c => c.Id)),
				DeviceId = device.DeviceId,
				Chip = chip,
				Time = string.IsNullOrEmpty(query["time"]) ? DateTime.Now
					: DateTime.ParseExact(query["time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
			};
			State.ChipReads.Add(read);
			foreach (var listener in chipReadListeners)
				listener(read);
			return "true," + read.Id;
		}
	}
}

// Stand-in for the Android head's platform services (toast, GPS switch, downloads folder, package installer) and the device's own controls, on the console.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms.Platform;

namespace MELVOTIX.Droid
{
	/// <summary>
	/// Console version of the toast service: every message goes to the console as a notice prefixed
	/// with "[toast]".
	/// </summary>
	public class ToastMessage : IToastMessage
	{
		readonly ConsolePlatform console;

		public ToastMessage(ConsolePlatform console) { this.console = console; }

		public void Show(string message) => console.Notice("[toast] " + message);
	}

	public class GpsService : IGpsService
	{
		readonly ConsolePlatform console;

		public GpsService(ConsolePlatform console) { this.console = console; }

		/// <summary>
		/// GPS counts as enabled exactly when a fix has been set with "gps &lt;lat&gt;
		/// &lt;lon&gt;". "gps off" clears the fix, so this then returns false.
		/// </summary>
		public bool IsGpsEnabled() => EssentialsPlatform.Fix != null;

		public void OpenSettings() => console.Notice("[settings] location settings opened (gps <lat> <lon> switches the GPS on)");
	}

	public class FileHelper : IFileHelper
	{
		public string GetDownloadFolderPath()
		{
			// CreateDirectory does nothing when the folder already exists, so every call returns a
			// path that exists.
			var folder = Path.Combine(EssentialsPlatform.DataFolder, "Download");
			Directory.CreateDirectory(folder);
			return folder;
		}
	}

	public class ApkInstaller : IApkInstaller
	{
		readonly ConsolePlatform console;

		public ApkInstaller(ConsolePlatform console) { this.console = console; }

		public void InstallApk(string filePath)
		{
			// A missing file is reported as 0 bytes instead of throwing.
			var length = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
			console.Notice("[install] would install " + filePath + " (" + length.ToString(CultureInfo.InvariantCulture) + " bytes)");
		}
	}

	public static class DeviceCommands
	{
		public static void Add(ConsolePlatform console)
		{
			// Every link the essentials layer opens is echoed as a notice instead of leaving the
			// console.
			EssentialsPlatform.UriOpened = uri => console.Notice("[open] " + uri);
			console.AddCommand("gps", "gps <lat> <lon> | off | deny | allow  the phone's GPS fix; the user's answer to the location permission", Gps);
			console.AddCommand("photo", "photo <file>                      the file the photo picker returns next", Photo);
			console.AddCommand("net", "net on|off                        the phone's internet connection", Net);
		}

		static string Gps(string rest)
		{
			if (rest.Equals("off", StringComparison.OrdinalIgnoreCase))
			{
				EssentialsPlatform.Fix = null;
				return "GPS off";
			}
			if (rest.Equals("deny", StringComparison.OrdinalIgnoreCase) || rest.Equals("allow", StringComparison.OrdinalIgnoreCase))
			{
				// deny and allow change only the permission answer. The current fix, or its
				// absence, stays as it is.
				EssentialsPlatform.LocationPermissionGranted = rest.Equals("allow", StringComparison.OrdinalIgnoreCase);
				return "location permission " + (EssentialsPlatform.LocationPermissionGranted ? "granted" : "refused");
			}
			// Spaces and commas both separate the two numbers, so "51.5 -0.1" and "51.5,-0.1" give
			// the same fix. The invariant culture always reads '.' as the decimal point.
			var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2
				|| !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
				return "gps <lat> <lon> | gps off | gps deny | gps allow";
			EssentialsPlatform.Fix = new Location(latitude, longitude);
			return "GPS fix " + latitude.ToString(CultureInfo.InvariantCulture) + ", " + longitude.ToString(CultureInfo.InvariantCulture);
		}

		static string Photo(string rest)
		{
			// An empty argument makes the picker return no file.
			if (rest.Length == 0)
			{
				EssentialsPlatform.PickedPhotoPath = null;
				return "the photo picker returns nothing";
			}
			// A relative path is resolved against the current directory at the moment the command
			// runs. A missing file is still accepted and only flagged in the reply.
			var path = Path.GetFullPath(rest);
			EssentialsPlatform.PickedPhotoPath = path;
			return "the photo picker returns " + path + (File.Exists(path) ? "" : " (no such file)");
		}

		static IWebProxy onlineProxy;

		static string Net(string rest)
		{
			// Anything other than "off", including an empty argument, turns the connection on.
			bool on = !rest.Equals("off", StringComparison.OrdinalIgnoreCase);
			EssentialsPlatform.NetworkAccess = on ? NetworkAccess.Internet : NetworkAccess.None;
			// This must run before the proxy is replaced below. It keeps the first default proxy,
			// so "net on" puts that proxy back and not the loopback one.
			onlineProxy ??= HttpClient.DefaultProxy;
			// Offline also sends HttpClient traffic through a loopback proxy, so requests do not
			// reach the real network.
			HttpClient.DefaultProxy = on ? onlineProxy : new WebProxy("127.0.0.1", 9);
			return on ? "internet on" : "internet off";
		}
	}
}

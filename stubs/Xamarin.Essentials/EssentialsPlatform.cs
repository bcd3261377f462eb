// Stand-in for Xamarin.Essentials: the device side that a phone supplies (data folder, GPS fix, picked photo, screen, network), set by the console platform or a test.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
	public static class EssentialsPlatform
	{
		static string dataFolder;

		public static string DataFolder
		{
			get
			{
				if (dataFolder == null)
				{
					var fromEnvironment = Environment.GetEnvironmentVariable("MELVOTIX_DATA");
					dataFolder = string.IsNullOrEmpty(fromEnvironment)
						? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MELVOTIX")
						: fromEnvironment;
				}
				Directory.CreateDirectory(dataFolder);
				return dataFolder;
			}
			set
			{
				dataFolder = value;
				Preferences.Store.Reload();
				SecureStorage.Store.Reload();
			}
		}

		public static Location Fix { get; set; }
		public static bool LocationPermissionGranted { get; set; } = true;
		public static string PickedPhotoPath { get; set; }
		public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
		public static DisplayInfo Display { get; set; } = new DisplayInfo(1080, 2340, 2.75);
		public static List<string> OpenedUris { get; } = new List<string>();
		public static Action<string> UriOpened { get; set; } = uri => Console.WriteLine("[open] " + uri);
		public static Func<string, bool> CanOpenUri { get; set; } = uri => uri.StartsWith("http://") || uri.StartsWith("https://");
	}
}

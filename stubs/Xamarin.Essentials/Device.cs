// Stand-in for Xamarin.Essentials: connectivity, display, location, permissions, media picker and launcher, answered from EssentialsPlatform.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum NetworkAccess { None, Internet }

	public static class Connectivity
	{
		public static NetworkAccess NetworkAccess => EssentialsPlatform.NetworkAccess;
	}

	public struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		public double Width { get; }
		public double Height { get; }
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo => EssentialsPlatform.Display;
	}

	public class Location
	{
		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public enum GeolocationAccuracy { High, Best }

	public class GeolocationRequest
	{
		public GeolocationRequest() { }

		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy;
			Timeout = timeout;
		}

		public GeolocationAccuracy DesiredAccuracy { get; set; }
		public TimeSpan Timeout { get; set; }
	}

	public static class Geolocation
	{
		public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(EssentialsPlatform.Fix);

		public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(EssentialsPlatform.Fix);
	}

	public enum PermissionStatus { Denied, Granted }

	public static class Permissions
	{
		public abstract class BasePermission
		{
			internal abstract PermissionStatus Status { get; }
		}

		public class LocationWhenInUse : BasePermission
		{
			internal override PermissionStatus Status =>
				EssentialsPlatform.LocationPermissionGranted ? PermissionStatus.Granted : PermissionStatus.Denied;
		}

		public class StorageWrite : BasePermission
		{
			internal override PermissionStatus Status => PermissionStatus.Granted;
		}

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
			Task.FromResult(new TPermission().Status);

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
			Task.FromResult(new TPermission().Status);
	}

	public abstract class FileBase
	{
		protected FileBase(string fullPath)
		{
			FullPath = fullPath;
			FileName = Path.GetFileName(fullPath);
		}

		public string FileName { get; }
		public string FullPath { get; }

		public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
	}

	public class FileResult : FileBase
	{
		public FileResult(string fullPath) : base(fullPath) { }
	}

	public class MediaPickerOptions
	{
		public string Title { get; set; }
	}

	public static class MediaPicker
	{
		public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
		{
			var path = EssentialsPlatform.PickedPhotoPath;
			EssentialsPlatform.PickedPhotoPath = null;
			return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
		}
	}

	public static class Launcher
	{
		public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(EssentialsPlatform.CanOpenUri(uri));

		public static Task OpenAsync(string uri)
		{
			EssentialsPlatform.OpenedUris.Add(uri);
			EssentialsPlatform.UriOpened?.Invoke(uri);
			return Task.CompletedTask;
		}
	}
}

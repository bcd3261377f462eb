// Stand-in for the Android head's MainActivity: the program's start on the console platform.
using System;
using System.IO;
using System.Text;
using Android.Content;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

namespace MELVOTIX.Droid
{
	public static class MainActivity
	{
		/// <summary>
		/// Data folder and server link are applied before the console and the app are created,
		/// because both may read them during start-up.
		/// </summary>
		public static ConsolePlatform Start(string serverLink, string dataFolder, TextWriter output)
		{
			if (!string.IsNullOrEmpty(dataFolder))
				EssentialsPlatform.DataFolder = dataFolder;
			if (!string.IsNullOrEmpty(serverLink))
				Preferences.Set(App.ServerLinkKey, serverLink);
			// Per-user data paths derived from XDG_DATA_HOME end up in the same data folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", EssentialsPlatform.DataFolder);

			var console = new ConsolePlatform(output);
			DeviceCommands.Add(console);
			var context = new Context("MELVOTIX.Droid");
			Xam.Prisalor.DatePicker.Forms.Platforms.Droid.Platform.Init(context);

			// Services are registered before the App is created below, so the App can resolve them
			// while it starts.
			DependencyService.RegisterSingleton<IToastMessage>(new ToastMessage(console));
			DependencyService.RegisterSingleton<IGpsService>(new GpsService(console));
			DependencyService.RegisterSingleton<IFileHelper>(new FileHelper());
			DependencyService.RegisterSingleton<IApkInstaller>(new ApkInstaller(console));

			// The App is built inside the callback given to OnLoop, after every service is
			// registered.
			console.OnLoop(() => LoadApplication(new App()));
			console.Settle(ConsolePlatform.SettleTimeout);
			return console;
		}

		static void LoadApplication(Application application)
		{
			Application.Current = application;
			application.SendStart();
		}

		public static int Main(string[] args)
		{
			string server = null, data = null;
			// Each option takes the next argument. An option given as the last argument, or any
			// unknown argument, prints usage and exits with 2.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--server" && i + 1 < args.Length)
					server = args[++i];
				else if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else
				{
					Console.Error.WriteLine("usage: MELVOTIX.Droid [--server http://127.0.0.1:5080/] [--data <folder>]  (commands on standard input; help lists them)");
					return 2;
				}
			}
			Console.OutputEncoding = Encoding.UTF8;
			Console.InputEncoding = Encoding.UTF8;
			// The real standard output is kept as the screen, and Console.Out is redirected to
			// standard error. Stray Console.Write output then does not mix with the screen.
			var screen = Console.Out;
			Console.SetOut(Console.Error);
			var console = Start(server, data, screen);
			return console.Run(Console.In);
		}
	}
}

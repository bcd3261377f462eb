// Stand-in for the MELVOTIX backend: command line start (dotnet run --project stubs/MelvotixServer -- --port 5080 [--seed path]).
using System;
using System.Threading;

namespace MelvotixServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5080;
			string seed = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out var value)) { port = value; i++; }
				else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
				else
				{
					Console.Error.WriteLine("usage: MelvotixServer [--port 5080] [--seed seed.json]");
					return 2;
				}
			}
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			using (var server = Server.Start(port, seed))
			{
				Console.WriteLine("MELVOTIX server on " + server.BaseAddress + " (seed " + (seed ?? Server.DefaultSeedPath) + ")");
				stop.Wait();
			}
			return 0;
		}
	}
}

// Stand-in for the club's RENLETIX master chip reader: connects to the phone's listener (Madar, Serial, MadarChipring on TCP 54123) and sends "[renletix]" heartbeats and "[<12-char chip>]" reads, each as its own packet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MasterReader
{
	public static class Program
	{
		const string Heartbeat = "[renletix]";
		const string Usage =
			"usage: MasterReader [--host 127.0.0.1] [--port 54123] [--interval 2] [--heartbeat 2] [--stay] [CHIP ...]\n" +
			"  CHIP: a 12-character chip code (e.g. 0A1B2C3D4E05); each is sent as [CHIP], --interval seconds apart.\n" +
			"  Without CHIPs, chip codes are read from standard input, one a line (\"off\" stops the heartbeats, \"on\" resumes them).\n" +
			"  Heartbeats ([renletix]) go out every --heartbeat seconds while connected; --stay keeps sending them after the last CHIP.";

		static readonly object gate = new object();
		static TcpClient client;
		static NetworkStream stream;
		static volatile bool beating = true;
		static bool warned;

		public static int Main(string[] args)
		{
			string host = "127.0.0.1";
			int port = 54123;
			double interval = 2, heartbeat = 2;
			bool stay = false;
			var chips = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--host" when i + 1 < args.Length:
						host = args[++i];
						break;
					case "--port" when i + 1 < args.Length && int.TryParse(args[i + 1], out port):
						i++;
						break;
					case "--interval" when i + 1 < args.Length && double.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out interval):
						i++;
						break;
					case "--heartbeat" when i + 1 < args.Length && double.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out heartbeat):
						i++;
						break;
					case "--stay":
						stay = true;
						break;
					default:
						if (args[i].StartsWith("-", StringComparison.Ordinal))
						{
							Console.Error.WriteLine(Usage);
							return 2;
						}
						chips.Add(args[i]);
						break;
				}
			}

			var beat = new Thread(() =>
			{
				while (true)
				{
					if (beating)
						Send(host, port, Heartbeat);
					Thread.Sleep(TimeSpan.FromSeconds(heartbeat));
				}
			})
			{ IsBackground = true };
			beat.Start();

			if (chips.Count > 0)
			{
				foreach (var chip in chips)
				{
					Thread.Sleep(TimeSpan.FromSeconds(interval));
					Read(host, port, chip);
				}
				while (stay)
					Thread.Sleep(1000);
				Thread.Sleep(500);
				return 0;
			}

			Console.Error.WriteLine("master reader: type a chip code per line (off/on: reader heartbeats; Ctrl-D ends)");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0)
					continue;
				if (line.Equals("off", StringComparison.OrdinalIgnoreCase) || line.Equals("on", StringComparison.OrdinalIgnoreCase))
				{
					beating = line.Equals("on", StringComparison.OrdinalIgnoreCase);
					Console.Error.WriteLine("master reader: heartbeats " + (beating ? "on" : "off"));
					continue;
				}
				Read(host, port, line);
			}
			return 0;
		}

		static void Read(string host, int port, string chip)
		{
			if (chip.Length != 12)
			{
				Console.Error.WriteLine("master reader: " + chip + " is not a 12-character chip code; not sent");
				return;
			}
			if (Send(host, port, "[" + chip + "]"))
				Console.WriteLine("read " + chip);
		}

		static bool Send(string host, int port, string message)
		{
			lock (gate)
			{
				for (int attempt = 0; attempt < 2; attempt++)
				{
					try
					{
						if (client == null || !client.Connected)
						{
							client?.Dispose();
							client = new TcpClient { NoDelay = true };
							client.Connect(host, port);
							stream = client.GetStream();
							Console.Error.WriteLine("master reader: connected to " + host + ":" + port);
							warned = false;
						}
						var bytes = Encoding.UTF8.GetBytes(message);
						stream.Write(bytes, 0, bytes.Length);
						stream.Flush();
						Thread.Sleep(300);
						return true;
					}
					catch (Exception e) when (e is SocketException || e is System.IO.IOException || e is ObjectDisposedException)
					{
						client?.Dispose();
						client = null;
						if (attempt == 1 && (message != Heartbeat || !warned))
						{
							Console.Error.WriteLine("master reader: no phone listening on " + host + ":" + port + " (" + e.Message + ")");
							warned = true;
						}
					}
				}
				return false;
			}
		}
	}
}

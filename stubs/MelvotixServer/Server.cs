// Stand-in for the MELVOTIX backend: one HTTP listener on 127.0.0.1 taking the app's encrypted POST requests and serving the files its answers point at.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class Server : IDisposable
	{
		public const string BadToken = "[[c#]<bAD@tOKEN.cOm>]";
		public const string UpdateRequested = "[[c#]<req@uPDATE.cOm>]";
		public const string UpdateMandatory = "[[c#]<mst@uPDATE.cOm>]";
		public const string UnknownRequest = "false,request";
		public const string NotManager = "false,access";

		readonly Dictionary<string, (Access Access, Func<Request, string> Handle)> handlers = new Dictionary<string, (Access, Func<Request, string>)>();
		readonly HttpListener listener = new HttpListener();

		public string BaseAddress { get; }
		public State State { get; }
		public ConcurrentDictionary<string, string> SmsOutbox => State.SmsOutbox;
		public Action<string> Log { get; set; } = Console.WriteLine;

		Server(int port, State state)
		{
			State = state;
			BaseAddress = "http://127.0.0.1:" + port + "/";
			foreach (var method in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
				foreach (var handles in method.GetCustomAttributes<HandlesAttribute>())
					handlers[handles.Name] = (handles.Access, method.CreateDelegate<Func<Request, string>>(this));
			listener.Prefixes.Add(BaseAddress);
			listener.Start();
			_ = Task.Run(Listen);
		}

		public static string DefaultSeedPath => Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json");

		public static Server Start(int port = 0, string seedPath = null)
		{
			var state = State.Load(seedPath ?? DefaultSeedPath);
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return new Server(port == 0 ? FreePort() : port, state);
				}
				catch (HttpListenerException) when (port == 0 && attempt < 5)
				{
				}
			}
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose()
		{
			if (listener.IsListening) listener.Stop();
			listener.Close();
		}

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					continue;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				if (context.Request.HttpMethod == "POST")
				{
					string body;
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						body = reader.ReadToEnd();
					Reply(response, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(Answer(body, context.Request.RemoteEndPoint?.Address.ToString())));
				}
				else if (TryDevice(context.Request.Url, out var deviceAnswer))
					Reply(response, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(deviceAnswer));
				else if (context.Request.HttpMethod == "GET" && TryFile(context.Request.Url.AbsolutePath, out var bytes, out var type))
					Reply(response, 200, type, bytes);
				else
					Reply(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
			}
			catch (Exception ex)
			{
				Log("[error] " + ex.Message);
				try { response.Abort(); } catch { }
			}
		}

		static void Reply(HttpListenerResponse response, int status, string type, byte[] bytes)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		public string Answer(string body, string ip)
		{
			Request request;
			try
			{
				request = Crypto.Decode(JsonSerializer.Deserialize<Req>(body), ip ?? "");
			}
			catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is System.Security.Cryptography.CryptographicException || ex is ArgumentException)
			{
				Log("[req] undecodable body: " + ex.Message);
				return UnknownRequest;
			}
			string answer;
			lock (State)
			{
				answer = Dispatch(request);
			}
			Log("[req] " + request.Req.req + " tel=" + request.Req.tel + " v0=" + request.Req.v0 + " -> " + (answer.Length > 80 ? answer.Substring(0, 80) + "..." : answer));
			return answer;
		}

		string Dispatch(Request request)
		{
			if (!request.SecValid || !handlers.TryGetValue(request.Req.req, out var handler))
				return UnknownRequest;
			request.User = State.MemberBySession(request.Req.tel, request.Req.tok);
			request.TokenRejected = request.User == null && !string.IsNullOrEmpty(request.Req.tok);
			switch (handler.Access)
			{
				case Access.Session when request.TokenRejected:
				case Access.User when request.User == null:
				case Access.Manager when request.User == null:
					return BadToken;
				case Access.Manager when request.User.RoleId != Member.Manager:
					return NotManager;
			}
			return handler.Handle(request);
		}

		bool TryFile(string path, out byte[] bytes, out string type)
		{
			var name = Uri.UnescapeDataString(path.TrimStart('/'));
			type = name.EndsWith(".apk") ? "application/vnd.android.package-archive"
				: name.EndsWith(".png") ? "image/png" : "image/jpeg";
			lock (State)
			{
				if (name.StartsWith("files/") && name.Substring(6) == State.Release.Apk)
				{
					bytes = Package(State.Release);
					return true;
				}
				return State.Files.TryGetValue(name.StartsWith("images/") ? name.Substring(7) : "", out bytes);
			}
		}

		public string Url(string folder, string name) => string.IsNullOrEmpty(name) ? "" : BaseAddress + folder + "/" + Uri.EscapeDataString(name);

		public string ImageUrl(string name) => Url("images", name);
	}
}

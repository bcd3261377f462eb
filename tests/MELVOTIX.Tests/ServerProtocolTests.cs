using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using MELVOTIX;
using MELVOTIX.Models;
using MelvotixServer;
using Xamarin.Essentials;
using Xunit;

namespace MELVOTIX.Tests
{
	public sealed class ServerFixture : IDisposable
	{
		public Server Server { get; } = Server.Start();

		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "melvotix-server-tests-" + Guid.NewGuid().ToString("N"));

		public ServerFixture()
		{
			Server.Log = line => { };
			EssentialsPlatform.DataFolder = dataFolder;
		}

		public void Dispose()
		{
			Server.Dispose();
			try { Directory.Delete(dataFolder, true); } catch (IOException) { }
		}
	}

	[Collection("MELVOTIX app")]
	public class ServerProtocolTests : IClassFixture<ServerFixture>
	{
		readonly Server server;

		public ServerProtocolTests(ServerFixture fixture)
		{
			server = fixture.Server;
			Preferences.Set(App.ServerLinkKey, server.BaseAddress);
			App.Mobile = "";
			App.Token = "";
		}

		static Task<string> Send(Req request) => MyClass.SendRequestPostAsync(request);

		async Task<string> LogIn(string mobile)
		{
			App.Mobile = mobile;
			Assert.Equal("true,ok", await Send(new Req { req = "smsreq" }));
			return await Send(new Req { req = "smsreply", v0 = server.SmsOutbox[mobile] });
		}

		[Fact]
		public async Task RequestReachesTheServerDecryptedIntact()
		{
			App.Mobile = "09122222222";
			var answer = await Send(new Req { req = "getonlinestatus", v0 = "کبوتر سفید ۱۴۰۳", v3 = "a+b=c & <d> 'e' \"f\"", vd = "٣٤٥ قم" });

			var received = server.LastRequest;
			Assert.True(received.SecValid);
			Assert.Equal("getonlinestatus", received.Req.req);
			Assert.Equal("09122222222", received.Req.tel);
			Assert.Equal("کبوتر سفید ۱۴۰۳", received.Req.v0);
			Assert.Equal("a+b=c & <d> 'e' \"f\"", received.Req.v3);
			Assert.Equal("٣٤٥ قم", received.Req.vd);
			Assert.Equal("", received.Req.v1);
			Assert.Equal(App.Version, received.Req.ver);
			Assert.Equal("*", received.Req.vf);
			Assert.StartsWith("_smm_ok_loaded_online_status_", answer);
		}

		[Fact]
		public async Task TheRightSmsCodeGivesA64CharacterTokenThatOpensTheUserData()
		{
			var answer = await LogIn("09121111111");

			Assert.StartsWith("true,", answer);
			App.Token = answer.Split(',')[1];
			Assert.Equal(64, App.Token.Length);
			var user = JsonSerializer.Deserialize<List<UserDataType>>(await Send(new Req { req = "getuserdata", v0 = App.Mobile }))[0];
			Assert.Equal(("مهدی رضایی", "2", "1", 0), (user.name, user.roleid, user.clubid, user.paid));

			var newcomer = await LogIn("09187777777");
			App.Token = newcomer.Split(',')[1];
			var registered = JsonSerializer.Deserialize<List<UserDataType>>(await Send(new Req { req = "getuserdata", v0 = App.Mobile }))[0];
			Assert.Equal(("09187777777", "3", ""), (registered.tell, registered.roleid, registered.clubid));
		}

		[Fact]
		public async Task LoginErrorsGiveTheAnswersTheLoginPageTellsApart()
		{
			App.Mobile = "07901234567";
			Assert.Equal("false,try", await Send(new Req { req = "smsreq" }));

			App.Mobile = "09135555555";
			Assert.Equal("false,sms", await Send(new Req { req = "smsreply", v0 = "12345" }));

			Assert.Equal("true,ok", await Send(new Req { req = "smsreq" }));
			var wrong = server.SmsOutbox[App.Mobile] == "11111" ? "22222" : "11111";
			var answers = new List<string>();
			for (int i = 0; i < server.State.WrongCodeLimit; i++)
				answers.Add(await Send(new Req { req = "smsreply", v0 = wrong }));
			Assert.Equal("false,sms", answers[0]);
			Assert.Equal("false,mobilelimit", answers[^1]);
			Assert.Equal("false,sms", await Send(new Req { req = "smsreply", v0 = server.SmsOutbox[App.Mobile] }));
		}

		[Fact]
		public async Task AnUnknownTokenGetsTheBadTokenAnswer()
		{
			App.Mobile = "09122222222";
			App.Token = new string('a', 64);

			Assert.Equal(MyClass.BadTokenMessageFIX, await Send(new Req { req = "getuserdata", v0 = App.Mobile }));
			Assert.Equal(MyClass.BadTokenMessageFIX, await Send(new Req { req = "text.html", v0 = "fa" }));
			Assert.Equal(MyClass.BadTokenMessageFIX, await Send(new Req { req = "check4update" }));

			App.Token = "";
			Assert.Contains(App.HeightSign4Webview, await Send(new Req { req = "text.html", v0 = "fa" }));
			Assert.Equal(MyClass.BadTokenMessageFIX, await Send(new Req { req = "inboxlist" }));
		}
	}
}

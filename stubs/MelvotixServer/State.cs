// Stand-in for the MELVOTIX backend's database: provinces, clubs, members, pigeons, devices, races, messages and sessions, kept in memory and seeded from seed.json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelvotixServer
{
	public partial class Province
	{
		public int Id { get; set; }
		public string Country { get; set; }
		public string Title { get; set; }
		public string Image { get; set; }
	}

	public partial class ClubSettings
	{
		public int LoginUser { get; set; } = 1;
		public int EditProfile { get; set; } = 1;
		public int AddPigeon { get; set; } = 1;
		public int SearchPigeon { get; set; } = 1;
	}

	public partial class Club
	{
		public int Id { get; set; }
		public int ProvinceId { get; set; }
		public string Name { get; set; }
		public string Logo { get; set; }
		public List<int> Referees { get; set; } = new List<int>();
		public ClubSettings Settings { get; set; } = new ClubSettings();
		[JsonIgnore] public bool Paid { get; internal set; }
	}

	public partial class Member
	{
		public const int Manager = 2;
		public const int Fancier = 3;

		public int Id { get; set; }
		public string Tell { get; set; }
		public string Name { get; set; }
		public string Comment { get; set; }
		public int ClubId { get; set; }
		public int RoleId { get; set; } = Fancier;
		public string Lat { get; set; }
		public string Lng { get; set; }
		public string Image { get; set; }
		public bool Enabled { get; set; } = true;
		public DateTime Joined { get; set; }
	}

	public partial class Pigeon
	{
		public int Id { get; set; }
		public int OwnerId { get; set; }
		public string Name { get; set; }
		public string Ring { get; set; }
		public string RingYear { get; set; }
		public string RingColour { get; set; }
		public string RingCountry { get; set; }
		public string Colour { get; set; }
		public string Gender { get; set; }
		public string Chip { get; set; }
		public string Comment { get; set; }
		public string Image { get; set; }
	}

	public partial class Device
	{
		public int Id { get; set; }
		public string DeviceId { get; set; }
		public int OwnerId { get; set; }
	}

	public partial class RaceReferee
	{
		public int Id { get; set; }
		public int MemberId { get; set; }
		public int Start { get; set; }
		public int End { get; set; }
		public int Serial { get; set; }
		public int Companion { get; set; }
		public int Observer { get; set; }
	}

	public partial class RaceEntry
	{
		public int PigeonId { get; set; }
		public string Code { get; set; }
	}

	public partial class Arrival
	{
		public int PigeonId { get; set; }
		public DateTime Time { get; set; }
		public string DeviceId { get; set; }
	}

	public partial class Race
	{
		public const int New = 0, Running = 1, Finished = 2, Archived = 3;

		public int Id { get; set; }
		public int ClubId { get; set; }
		public string Title { get; set; }
		public string Kind { get; set; }
		public string Origin { get; set; }
		public string Destination { get; set; }
		public double Km { get; set; }
		public string StartLat { get; set; }
		public string StartLng { get; set; }
		public DateTime? Start { get; set; }
		public DateTime? End { get; set; }
		public int Status { get; set; }
		public bool Private { get; set; }
		public List<RaceReferee> Referees { get; set; } = new List<RaceReferee>();
		public List<RaceEntry> Entries { get; set; } = new List<RaceEntry>();
		public List<Arrival> Arrivals { get; set; } = new List<Arrival>();
	}

	public partial class Message
	{
		public int Id { get; set; }
		public int ToId { get; set; }
		public string From { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public bool Read { get; set; }
		public DateTime Sent { get; set; }
	}

	public partial class Release
	{
		public string Latest { get; set; }
		public string Minimum { get; set; }
		public string Apk { get; set; }
	}

	public partial class HomePage
	{
		public int Height { get; set; } = 60;
		public Dictionary<string, List<string>> News { get; set; } = new Dictionary<string, List<string>>();
	}

	public class SmsCode
	{
		public string Code;
		public DateTime Sent;
		public int WrongTries;
	}

	public partial class State
	{
		public static readonly JsonSerializerOptions SeedOptions = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			PropertyNameCaseInsensitive = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			Converters = { new SeedTimeConverter() },
		};

		public List<Province> Provinces { get; set; } = new List<Province>();
		public List<Club> Clubs { get; set; } = new List<Club>();
		public List<Member> Members { get; set; } = new List<Member>();
		public List<Pigeon> Pigeons { get; set; } = new List<Pigeon>();
		public List<Device> Devices { get; set; } = new List<Device>();
		public List<Race> Races { get; set; } = new List<Race>();
		public List<Message> Messages { get; set; } = new List<Message>();
		public Release Release { get; set; } = new Release { Latest = "1.0.0", Minimum = "1.0.0", Apk = "MELVOTIX.apk" };
		public HomePage Home { get; set; } = new HomePage();

		[JsonIgnore] public TimeSpan SmsCodeLifetime { get; set; } = TimeSpan.FromSeconds(120);
		[JsonIgnore] public TimeSpan LimitWindow { get; set; } = TimeSpan.FromMinutes(10);
		[JsonIgnore] public int SmsPerMobileLimit { get; set; } = 5;
		[JsonIgnore] public int SmsPerIpLimit { get; set; } = 50;
		[JsonIgnore] public int WrongCodeLimit { get; set; } = 5;
		[JsonIgnore] public bool SmsGatewayDown { get; set; }

		[JsonIgnore] public ConcurrentDictionary<string, string> SmsOutbox { get; } = new ConcurrentDictionary<string, string>();
		[JsonIgnore] public Dictionary<string, SmsCode> SmsCodes { get; } = new Dictionary<string, SmsCode>();
		[JsonIgnore] public List<(string Tell, string Ip, DateTime Time)> SmsLog { get; } = new List<(string, string, DateTime)>();
		[JsonIgnore] public List<(string Ip, DateTime Time)> WrongCodeLog { get; } = new List<(string, DateTime)>();
		[JsonIgnore] public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();
		[JsonIgnore] public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

		public static State Load(string path)
		{
			var state = JsonSerializer.Deserialize<State>(File.ReadAllText(path), SeedOptions);
			var placeholder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "files", "placeholder.jpg");
			var art = File.Exists(placeholder) ? File.ReadAllBytes(placeholder) : Array.Empty<byte>();
			foreach (var name in state.Clubs.Select(c => c.Logo).Concat(state.Members.Select(m => m.Image))
				.Concat(state.Pigeons.Select(p => p.Image)).Concat(state.Provinces.Select(p => p.Image)))
				if (!string.IsNullOrEmpty(name))
					state.Files[name] = art;
			return state;
		}

		public Member MemberByTell(string tell) => Members.FirstOrDefault(m => m.Tell == tell);

		public Club ClubOf(Member member) => member == null ? null : Clubs.FirstOrDefault(c => c.Id == member.ClubId);

		public Province ProvinceOf(Club club) => club == null ? null : Provinces.FirstOrDefault(p => p.Id == club.ProvinceId);

		public void SetClubPaid(int clubId, bool paid = true)
		{
			lock (this) Clubs.First(c => c.Id == clubId).Paid = paid;
		}

		public Member Register(string tell)
		{
			var member = MemberByTell(tell);
			if (member != null) return member;
			member = new Member { Id = NextId(Members.Select(m => m.Id)), Tell = tell, Name = "", Comment = "", Joined = DateTime.Now };
			Members.Add(member);
			return member;
		}

		public string IssueToken(string tell)
		{
			lock (this)
			{
				Register(tell);
				var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
				Sessions[token] = tell;
				return token;
			}
		}

		public Member MemberBySession(string tell, string token)
		{
			if (string.IsNullOrEmpty(token) || !Sessions.TryGetValue(token, out var owner) || owner != tell) return null;
			return MemberByTell(tell);
		}

		public static int NextId(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;
	}

	sealed class SeedTimeConverter : JsonConverter<DateTime>
	{
		const string Format = "yyyy-MM-dd HH:mm:ss";

		public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
			DateTime.ParseExact(reader.GetString(), Format, System.Globalization.CultureInfo.InvariantCulture);

		public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
			writer.WriteStringValue(value.ToString(Format, System.Globalization.CultureInfo.InvariantCulture));
	}
}

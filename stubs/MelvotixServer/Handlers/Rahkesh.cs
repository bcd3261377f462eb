// Stand-in for the MELVOTIX backend's training flights (rahkesh): a member's own flights, their release and loft points, the pigeons that fly, and the arrivals the member's chip reader records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MELVOTIX.Models;

namespace MelvotixServer
{
	public partial class TrainingFlight
	{
		public const int New = 0, Running = 1, Finished = 2;

		public int Id { get; set; }
		public int OwnerId { get; set; }
		public string Title { get; set; }
		public string Origin { get; set; } = "";
		public string Destination { get; set; } = "";
		public double Km { get; set; }
		public DateTime Date { get; set; }
		public DateTime? Start { get; set; }
		public DateTime? End { get; set; }
		public int Status { get; set; }
		public string StartLat { get; set; } = "";
		public string StartLng { get; set; } = "";
		public string EndLat { get; set; } = "";
		public string EndLng { get; set; } = "";
		public List<int> PigeonIds { get; set; } = new List<int>();
		public List<Arrival> Arrivals { get; set; } = new List<Arrival>();

		public bool HasPoints => Coordinate(StartLat) != null && Coordinate(StartLng) != null && Coordinate(EndLat) != null && Coordinate(EndLng) != null;

		public double DistanceKm => HasPoints
			? TrainingFlights.GreatCircleKm(Coordinate(StartLat).Value, Coordinate(StartLng).Value, Coordinate(EndLat).Value, Coordinate(EndLng).Value)
			: Km;

		public static double? Coordinate(string text) =>
			double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
	}

	public partial class State
	{
		public List<TrainingFlight> TrainingFlights { get; set; } = new List<TrainingFlight>();
		[System.Text.Json.Serialization.JsonIgnore] public int LastTrainingFlightId { get; set; }
	}

	public static class TrainingFlights
	{
		public const int ChipLength = 12;

		public static bool CanFly(Pigeon pigeon) => (pigeon.Chip ?? "").Trim().Length >= ChipLength;

		public static double GreatCircleKm(double lat1, double lng1, double lat2, double lng2)
		{
			const double earthRadiusKm = 6371.0088;
			double Radians(double degrees) => degrees * Math.PI / 180;
			var a = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2)
				+ Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lng2 - lng1) / 2), 2);
			return 2 * earthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
		}

		public static double FlightMinutes(TrainingFlight flight, Arrival arrival) =>
			flight.Start == null ? 0 : (arrival.Time - flight.Start.Value).TotalMinutes;

		public static double SpeedMetresPerMinute(TrainingFlight flight, Arrival arrival)
		{
			var minutes = FlightMinutes(flight, arrival);
			return minutes <= 0 ? 0 : flight.DistanceKm * 1000 / minutes;
		}

		public static DateTime ParseDate(string text) =>
			DateTime.ParseExact((text ?? "").Trim().Replace('-', '/'), new[] { "yyyy/M/d", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
	}

	public partial class Server
	{
		static readonly string[] rahkeshFields =
		{
			"tell", "mabda", "maghsad", "startdate", "starttime", "enddate", "endtime", "kilometr",
			"startlat", "startlng", "f_endlat", "f_endlng", "vaziat", "onvanrahkesh", "id",
		};

		static readonly string[] rahkeshPigeonFields =
		{
			"id", "exist", "f_chipring", "shomarpelak", "keshvarpelak", "salpelak", "namekabotar", "rangpelak", "rangkabotar", "jensiat", "ff_image",
		};

		static readonly string[] rahkeshArrivalFields =
		{
			"ringcolor", "ringcountry", "pelak", "username", "usertell", "pigeonname", "gender", "pigeoncolor", "speed", "speed2", "sall",
			"kilometr", "enddate", "endtime", "distance", "timerace", "startlat", "startlng", "endlat", "endlng", "id", "clubname",
			"pigeonimg", "userimg", "device", "index", "okcounter",
		};

		static string RahkeshDay(DateTime? time) => time?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";

		TrainingFlight OwnFlight(Request r) =>
			State.TrainingFlights.FirstOrDefault(f => f.Id.ToString(CultureInfo.InvariantCulture) == (r.Req.v0 ?? "").Trim() && f.OwnerId == r.User.Id);

		[Handles("rahkeshlist", Access.User)]
		string RahkeshList(Request r) =>
			Json.Only(State.TrainingFlights.Where(f => f.OwnerId == r.User.Id).OrderByDescending(f => f.Id).Select(f => new RahkeshType
			{
				id = f.Id,
				tell = r.User.Tell,
				onvanrahkesh = f.Title,
				mabda = f.Origin,
				maghsad = f.Destination,
				kilometr = Results.Number(f.Km),
				vaziat = f.Status,
				startdate = RahkeshDay(f.Start ?? f.Date),
				starttime = Time(f.Start),
				enddate = RahkeshDay(f.End),
				endtime = Time(f.End),
				startlat = f.StartLat,
				startlng = f.StartLng,
				f_endlat = f.EndLat,
				f_endlng = f.EndLng,
			}), rahkeshFields);

		[Handles("newrahkesh", Access.User)]
		string NewRahkesh(Request r)
		{
			var title = (r.Req.v0 ?? "").Trim();
			if (title.Length < 3)
				return "false,name";
			if (!double.TryParse((r.Req.v1 ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var km) || km <= 0)
				return "false,km";
			DateTime date;
			try { date = TrainingFlights.ParseDate(r.Req.v2); }
			catch (FormatException) { return "false,date"; }
			if (State.TrainingFlights.Any(f => f.OwnerId == r.User.Id && f.Status != TrainingFlight.Finished))
				return "false,exist";
			State.LastTrainingFlightId = State.NextId(State.TrainingFlights.Select(f => f.Id).Append(State.LastTrainingFlightId));
			State.TrainingFlights.Add(new TrainingFlight
			{
				Id = State.LastTrainingFlightId,
				OwnerId = r.User.Id,
				Title = title,
				Km = km,
				Date = date,
			});
			return "true,add";
		}

		[Handles("editrahkesh", Access.User)]
		string EditRahkesh(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			var title = (r.Req.v1 ?? "").Trim();
			if (title.Length < 3)
				return "false,name";
			flight.Title = title;
			flight.Origin = (r.Req.v2 ?? "").Trim();
			flight.Destination = (r.Req.v3 ?? "").Trim();
			return "true,edit";
		}

		static bool NotAPoint(string latText, string lngText)
		{
			var lat = TrainingFlight.Coordinate(latText);
			var lng = TrainingFlight.Coordinate(lngText);
			return lat == null || lng == null || Math.Abs(lat.Value) > 90 || Math.Abs(lng.Value) > 180;
		}

		[Handles("fromrahkeshset", Access.User)]
		[Handles("torahkeshset", Access.User)]
		string SetRahkeshPoint(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			if (flight.Status != TrainingFlight.New)
				return "false,status";
			if (NotAPoint(r.Req.v1, r.Req.v2))
				return "false,gps";
			if (r.Req.req == "fromrahkeshset")
			{
				flight.StartLat = r.Req.v1.Trim();
				flight.StartLng = r.Req.v2.Trim();
			}
			else
			{
				flight.EndLat = r.Req.v1.Trim();
				flight.EndLng = r.Req.v2.Trim();
			}
			return "true,set";
		}

		[Handles("startrahkesh", Access.User)]
		string StartRahkesh(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			if (flight.Status != TrainingFlight.New)
				return "false,status";
			if (!flight.HasPoints)
				return "false,gps";
			flight.Start = DateTime.Now;
			flight.Status = TrainingFlight.Running;
			return "true,start";
		}

		[Handles("endrahkesh", Access.User)]
		string EndRahkesh(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			if (flight.Status != TrainingFlight.Running)
				return "false,status";
			flight.End = DateTime.Now;
			flight.Status = TrainingFlight.Finished;
			return "true,end";
		}

		[Handles("deleterahkesh", Access.User)]
		string DeleteRahkesh(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			if (flight.Status == TrainingFlight.Running)
				return "false,running";
			State.TrainingFlights.Remove(flight);
			return "true,delete";
		}

		[Handles("rahkeshpigeonlist", Access.User)]
		string RahkeshPigeonList(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			return Json.Only(State.Pigeons.Where(p => p.OwnerId == r.User.Id).OrderBy(p => p.Id).Select(p => new UserPigeonType
			{
				id = p.Id,
				exist = flight.PigeonIds.Contains(p.Id) ? 1 : 0,
				f_chipring = p.Chip ?? "",
				shomarpelak = p.Ring ?? "",
				keshvarpelak = p.RingCountry ?? "",
				salpelak = p.RingYear ?? "",
				namekabotar = p.Name ?? "",
				rangpelak = p.RingColour ?? "",
				rangkabotar = p.Colour ?? "",
				jensiat = p.Gender ?? "",
				ff_image = ImageUrl(p.Image),
			}), rahkeshPigeonFields);
		}

		[Handles("setrahkeshpigeon1", Access.User)]
		[Handles("setrahkeshpigeon0", Access.User)]
		[Handles("setrahkeshpigeon1all", Access.User)]
		[Handles("setrahkeshpigeon0all", Access.User)]
		string SetRahkeshPigeon(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			if (flight.Status > TrainingFlight.Running)
				return "false,status";
			var own = State.Pigeons.Where(p => p.OwnerId == r.User.Id).ToList();
			switch (r.Req.req)
			{
				case "setrahkeshpigeon1all":
					foreach (var pigeon in own.Where(p => TrainingFlights.CanFly(p) && !flight.PigeonIds.Contains(p.Id)))
						flight.PigeonIds.Add(pigeon.Id);
					return "true,change";
				case "setrahkeshpigeon0all":
					flight.PigeonIds.Clear();
					return "true,change";
			}
			var chosen = own.FirstOrDefault(p => p.Id.ToString(CultureInfo.InvariantCulture) == (r.Req.v1 ?? "").Trim());
			if (chosen == null)
				return "false,pigeon";
			if (r.Req.req == "setrahkeshpigeon0")
				flight.PigeonIds.Remove(chosen.Id);
			else if (!TrainingFlights.CanFly(chosen))
				return "false,chip";
			else if (!flight.PigeonIds.Contains(chosen.Id))
				flight.PigeonIds.Add(chosen.Id);
			return "true,change";
		}

		[Handles("getrahkeshonline", Access.User)]
		string GetRahkeshOnline(Request r)
		{
			var flight = OwnFlight(r);
			if (flight == null)
				return "false,id";
			var ranked = flight.Arrivals
				.Select(a => (Arrival: a, Minutes: TrainingFlights.FlightMinutes(flight, a), Speed: TrainingFlights.SpeedMetresPerMinute(flight, a)))
				.OrderByDescending(x => x.Speed).ThenBy(x => x.Arrival.Time).ThenBy(x => x.Arrival.PigeonId)
				.ToList();
			if (ranked.Count == 0)
				return "true,zero";
			if (int.TryParse(r.Req.v3, out var shown) && shown == ranked.Count)
				return "true,repeat";
			var owner = State.Members.FirstOrDefault(m => m.Id == flight.OwnerId);
			var club = State.ClubOf(owner);
			var km = Results.Number(flight.DistanceKm);
			return Json.Only(ranked.Select((x, i) =>
			{
				var pigeon = State.Pigeons.First(p => p.Id == x.Arrival.PigeonId);
				return new OnlineRacePigeonType
				{
					id = pigeon.Id.ToString(CultureInfo.InvariantCulture),
					pigeonname = pigeon.Name ?? "",
					pelak = pigeon.Ring ?? "",
					sall = pigeon.RingYear ?? "",
					ringcountry = string.IsNullOrEmpty(pigeon.RingCountry) ? "IR" : pigeon.RingCountry,
					ringcolor = pigeon.RingColour ?? "",
					pigeoncolor = pigeon.Colour ?? "",
					gender = pigeon.Gender == "نر" ? "gender1.png" : pigeon.Gender == "ماده" ? "gender0.png" : "",
					pigeonimg = ImageUrl(pigeon.Image),
					username = owner?.Name ?? "",
					usertell = owner?.Tell ?? "",
					userimg = ImageUrl(owner?.Image),
					clubname = club?.Name ?? "",
					kilometr = km,
					distance = km,
					speed = Results.Number(x.Speed),
					speed2 = Results.Number(x.Speed * 60 / 1000),
					timerace = Results.FlightTime(x.Minutes),
					enddate = RahkeshDay(x.Arrival.Time),
					endtime = Time(x.Arrival.Time),
					startlat = flight.StartLat,
					startlng = flight.StartLng,
					endlat = flight.EndLat,
					endlng = flight.EndLng,
					device = x.Arrival.DeviceId ?? "",
					index = i,
					okcounter = ranked.Count,
				};
			}), rahkeshArrivalFields);
		}

		[OnChipRead]
		void RecordTrainingFlightArrival(ChipRead read)
		{
			var device = State.Devices.FirstOrDefault(d => d.DeviceId == read.DeviceId);
			if (device == null)
				return;
			var flight = State.TrainingFlights.FirstOrDefault(f => f.OwnerId == device.OwnerId && f.Status == TrainingFlight.Running);
			if (flight == null || flight.Start == null || read.Time <= flight.Start.Value)
				return;
			var pigeon = State.Pigeons.FirstOrDefault(p => p.OwnerId == device.OwnerId && flight.PigeonIds.Contains(p.Id)
				&& string.Equals((p.Chip ?? "").Trim(), read.Chip, StringComparison.OrdinalIgnoreCase));
			if (pigeon == null || flight.Arrivals.Any(a => a.PigeonId == pigeon.Id))
				return;
			flight.Arrivals.Add(new Arrival { PigeonId = pigeon.Id, Time = read.Time, DeviceId = read.DeviceId });
		}
	}
}

// Stand-in for the MELVOTIX backend's race results: flight time, speed and rankings computed from a race's stored arrivals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelvotixServer
{
	public sealed class RankedArrival
	{
		public Race Race { get; init; }
		public Arrival Arrival { get; init; }
		public int Index { get; init; }
		public double Minutes { get; init; }
		public double Speed { get; init; }
	}

	public sealed class RankedFancier
	{
		public int OwnerId { get; init; }
		public int Index { get; init; }
		public RankedArrival Best { get; init; }
		public int Arrived { get; init; }
	}

	public static class Results
	{
		public static double FlightMinutes(Race race, Arrival arrival) =>
			race.Start == null ? 0 : (arrival.Time - race.Start.Value).TotalMinutes;

		public static double SpeedMetresPerMinute(Race race, Arrival arrival)
		{
			var minutes = FlightMinutes(race, arrival);
			return minutes <= 0 ? 0 : race.Km * 1000 / minutes;
		}

		public static double SpeedKilometresPerHour(Race race, Arrival arrival) => SpeedMetresPerMinute(race, arrival) * 60 / 1000;

		public static bool Counts(Race race, Arrival arrival) =>
			race.Start != null && arrival.Time > race.Start.Value && race.Entries.Any(e => e.PigeonId == arrival.PigeonId);

		public static List<RankedArrival> Ranked(Race race) => Ranked(new[] { race });

		public static List<RankedArrival> Ranked(IEnumerable<Race> races) =>
			races.SelectMany(race => race.Arrivals.Where(a => Counts(race, a))
					.GroupBy(a => a.PigeonId).Select(g => g.OrderBy(a => a.Time).First())
					.Select(a => (Race: race, Arrival: a, Minutes: FlightMinutes(race, a), Speed: SpeedMetresPerMinute(race, a))))
				.OrderByDescending(x => x.Speed).ThenBy(x => x.Arrival.Time).ThenBy(x => x.Arrival.PigeonId)
				.Select((x, i) => new RankedArrival { Race = x.Race, Arrival = x.Arrival, Index = i, Minutes = x.Minutes, Speed = x.Speed })
				.ToList();

		public static List<RankedFancier> Fanciers(IEnumerable<RankedArrival> ranked, Func<int, int> ownerOfPigeon) =>
			ranked.GroupBy(r => ownerOfPigeon(r.Arrival.PigeonId))
				.Select(g => (OwnerId: g.Key, Best: g.OrderBy(r => r.Index).First(), Arrived: g.Count()))
				.OrderBy(x => x.Best.Index)
				.Select((x, i) => new RankedFancier { OwnerId = x.OwnerId, Index = i, Best = x.Best, Arrived = x.Arrived })
				.ToList();

		public static string FlightTime(double minutes)
		{
			var time = TimeSpan.FromMinutes(Math.Max(0, minutes));
			return ((int)time.TotalHours).ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
		}

		public static string Season(Race race) => race.Start == null ? "" : new PersianCalendar().GetYear(race.Start.Value).ToString(CultureInfo.InvariantCulture);

		public static string PersianDate(DateTime time)
		{
			var calendar = new PersianCalendar();
			return calendar.GetYear(time).ToString("0000") + "/" + calendar.GetMonth(time).ToString("00") + "/" + calendar.GetDayOfMonth(time).ToString("00");
		}

		public static string Number(double value) => Math.Round(value, 2).ToString("0.##", CultureInfo.InvariantCulture);
	}
}

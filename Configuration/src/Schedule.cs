/*
 * Parses, prints and advances a schedule written as "[days:]start[:interval[:stop]][|text]", e.g.
 * "Mon,Fri:7,5:2:18|nightly". Update moves StartDate to the next run once it has passed.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;

namespace Configuration
{
	[DataContract]
	public class Schedule
	{
		private static readonly String[] days = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;

		[DataMember]
		public String Day { get; set; }

		[DataMember]
		public double StartHour { get; set; }

		[DataMember]
		public double StopHour { get; set; }

		[DataMember]
		public double IntervalHours { get; set; } = -1;

		[DataMember]
		public String Text { get; set; }

		[DataMember]
		public DateTime StartDate { get; set; }

		public Schedule(String value)
		{
			// Text is split off at the first '|' only, so the text itself may contain '|'.
			var split = value.Split(new[] { '|' }, 2);
			if (split.Length > 1) Text = split[1];
			split = split[0].Split(':');
			var i = 0;
			// Only the first comma item is matched, case-insensitively, so "Mon,Fri" counts as a
			// day list; otherwise the segment is the start hour.
			if (days.Contains(split[i].Split(',')[0], StringComparer.OrdinalIgnoreCase)) Day = split[i++];
			// Commas become dots, so an hour printed as "7,5" under a comma-decimal culture still
			// reads back as 7.5.
			StartHour = Double.Parse(split[i++].Replace(',', '.'), CultureInfo.InvariantCulture);
			if (i < split.Length)
			{
				IntervalHours = Double.Parse(split[i++].Replace(',', '.'), CultureInfo.InvariantCulture);
				if (i < split.Length) StopHour = Double.Parse(split[i++].Replace(',', '.'), CultureInfo.InvariantCulture);
			}
			else IntervalHours = -1;
		}

		public Schedule() { }

		public Boolean Update(DateTime utcDate)
		{
			if (StartDate <= utcDate)
			{
				// Starts two days back, so an overnight window such as 22 to 6 that began
				// yesterday is still found when utcDate is 03:00.
				var scheduledDate = utcDate.AddDays(-2).Date;
				Func<DateTime> nextScheduledDate;
				if (String.IsNullOrWhiteSpace(Day)) nextScheduledDate = () => scheduledDate = scheduledDate.AddDays(1);
				else nextScheduledDate = () =>
					{
						// get only defined days
						while (!("," + Day.ToUpper() + ",").Contains(scheduledDate.AddDays(1).ToString(",ddd,", CultureInfo.InvariantCulture).ToUpper())) scheduledDate = scheduledDate.AddDays(1);
						return scheduledDate = scheduledDate.AddDays(1);
					};
				var startDate = utcDate;
				var stopDate = utcDate;
				Func<DateTime> calculateStartDate = () =>
				{
					startDate = nextScheduledDate().AddHours(StartHour);
					stopDate = scheduledDate.AddHours(StopHour);
					if (stopDate < startDate) stopDate = stopDate.AddDays(1);
					return startDate;
				};
				while (true)
				{
					// Example: with start 8, interval 2, stop 18 and utcDate 10:30, yesterday's
					// window is over; today's 8:00 has passed but its window is open, so it steps
					// to 10:00, then 12:00. Without an interval it moves on to tomorrow 8:00.
					if (calculateStartDate() > utcDate) break;
					else if (IntervalHours > 0 && stopDate > utcDate)
					{
						do
						{
							startDate = startDate.AddHours(IntervalHours);
						} while (!(startDate > utcDate));
						// A step that reaches stop or goes past it lets the loop move on to the
						// next scheduled day.
						if (startDate < stopDate) break;
					}
				}
				StartDate = startDate;
				return true;
			}
			else
			{
				return false;
			}
		}

		public Schedule Clone()
		{
			return new Schedule
			{
				Day = Day,
				StartHour = StartHour,
				IntervalHours = IntervalHours,
				StopHour = StopHour,
				Text = Text,
				StartDate = StartDate
			};
		}

		public override String ToString()
		{
			var sb = new StringBuilder();
			if (!String.IsNullOrWhiteSpace(Day)) sb.Append(Day).Append(':');
			sb.Append(StartHour.ToString()).Append(':');
			if (IntervalHours > 0)
			{
				sb.Append(IntervalHours.ToString()).Append(':');
				// Stop 0 is left out, as a missing stop reads back as 0.
				if (StopHour != 0) sb.Append(StopHour.ToString()).Append(':');
			}
			// Each part ends with ':', so the last character is cut off before '|' and the text
			// are appended.
			if (!String.IsNullOrWhiteSpace(Text)) return sb.ToString(0, sb.Length - 1) + '|' + Text;
			return sb.ToString(0, sb.Length - 1);
		}
	}
}

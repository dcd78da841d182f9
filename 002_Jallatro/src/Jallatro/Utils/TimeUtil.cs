/*
 * Unix time (whole seconds since 1970-01-01 UTC, as the server sends it) and the text of time
 * spans. A span reads from its largest unit down, e.g. "2d 5h 3m" abbreviated or "2 days 5 hours 3
 * minutes" in full; maxUnits keeps only that many units from the first non-zero one, and any value
 * of zero or below keeps them all.
 */
using System;
using System.Collections.Generic;

namespace Jallatro.Utils
{
	public class TimeUtil
	{
		private static readonly int[] UNIT_SECONDS = { 86400, 3600, 60, 1 };
		private static readonly string[] UNIT_ABBREVIATIONS = { "d", "h", "m", "s" };
		private static readonly string[] UNIT_NAMES = { "day", "hour", "minute", "second" };

		public static DateTime GetUnixDateTime()
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// A local time is converted to UTC first; any other time is taken as UTC, as are the server
		/// dates parsed without a zone.
		/// </summary>
		public static int ToUnixTimestamp(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Local)
			{
				dateTime = dateTime.ToUniversalTime();
			}

			return (int)(dateTime - GetUnixDateTime()).TotalSeconds;
		}

		public static int GetDeviceTime()
		{
			return ToUnixTimestamp(DateTime.UtcNow);
		}

		public static string GetLocalizedDateTime(int timestamp)
		{
			return GetUnixDateTime().AddSeconds(timestamp).ToLocalTime().ToString("g");
		}

		/// <summary>
		/// Without seconds, the span is rounded up to whole minutes, so time that is left never
		/// reads as zero.
		/// </summary>
		public static string FormatTimeRemaining(int seconds, int maxUnits = int.MinValue, bool abbreviated = true, bool showSeconds = true)
		{
			seconds = Math.Max(seconds, 0);
			int unitCount = UNIT_SECONDS.Length;

			if (!showSeconds)
			{
				seconds = (seconds + 59) / 60 * 60;
				unitCount--;
			}

			// Starts at the first unit the span reaches (the smallest one for a span shorter than it)
			// and skips zero units after it, so 2 days and 3 minutes with two units reads "2d".
			int first = 0;

			while (first < unitCount - 1 && seconds < UNIT_SECONDS[first])
			{
				first++;
			}

			int last = maxUnits > 0 ? Math.Min(first + maxUnits, unitCount) : unitCount;
			List<string> parts = new List<string>();

			for (int i = first; i < last; i++)
			{
				int amount = seconds / UNIT_SECONDS[i];
				seconds %= UNIT_SECONDS[i];

				if (amount > 0 || i == first)
				{
					parts.Add(abbreviated ? amount + UNIT_ABBREVIATIONS[i] : amount + " " + UNIT_NAMES[i] + (amount == 1 ? string.Empty : "s"));
				}
			}

			return string.Join(" ", parts.ToArray());
		}

		/// <summary>
		/// The short form of a timer: the two largest units, abbreviated.
		/// </summary>
		public static string FormatTimeRemainingAbbrevated(int seconds, bool showSeconds = true)
		{
			return FormatTimeRemaining(seconds, 2, true, showSeconds);
		}
	}
}

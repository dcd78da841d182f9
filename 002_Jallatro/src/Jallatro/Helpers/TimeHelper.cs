/*
 * Keeps a server clock by storing the last server timestamp in seconds together with the device
 * time at which it was set. Server time is reported as that timestamp plus the device time elapsed
 * since then. GetServerDateTime, the elapsed and remaining helpers and GetDailyExpirationTime all
 * read serverTime, so they share one clock. If the clock was never set, the first read logs a
 * warning and seeds it from device time. Session duration uses a separate millisecond count from
 * DateTime.UtcNow.
 */
using System;
using UnityEngine;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class TimeHelper
	{
		// +++ singleton +++

		private static readonly TimeHelper m_instance = new TimeHelper();
		public static TimeHelper instance { get { return m_instance; } }

		// --- singleton ---


		// +++ public +++

		public int serverTime
		{
			get
			{
				// int.MinValue marks an unset clock; seeding through the setter also records the
				// device time, so the elapsed time starts at zero.
				if (m_serverTime == int.MinValue) {
					Debug.LogWarning("Server time not set. Defaulting device time. This warning can be ignored if you are debugging without transactions.");
					serverTime = TimeUtil.GetDeviceTime();
				}

				// Example: the clock is set to 1000 when device time is 500, so at device time 530
				// this returns 1030.
				int elapsedTime = TimeUtil.GetDeviceTime() - m_deviceTimeWhenServerTimeWasSet;
				return m_serverTime + elapsedTime;
			}
			set
			{
				// Setting the same value again keeps the old device reference, so re-sending 1000
				// at device time 530 still reports 1030 rather than resetting to 1000.
				if (m_serverTime != value) {
					m_serverTime = value;
					m_deviceTimeWhenServerTimeWasSet = TimeUtil.GetDeviceTime();
				}
			}
		}

		public DateTime GetServerDateTime()
		{
			DateTime dateTime = TimeUtil.GetUnixDateTime();
			dateTime = dateTime.AddSeconds(serverTime);
			return dateTime;
		}

		public int GetTimeElapsedSinceEvent(int eventTime)
		{
			return serverTime - eventTime;
		}

		public int GetTimeRemainingUntilEvent(int eventTime)
		{
			return eventTime - serverTime;
		}

		public long GetTimeSinceSessionStart()
		{
			long sessionStart = MonoBehaviourSingleton<SessionManager>.instance.StartTime;
			// Dividing ticks by TicksPerMillisecond gives milliseconds since DateTime's zero
			// point, so the result only makes sense if StartTime uses the same unit and origin.
			long timeSinceSessionStart = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) - sessionStart;
			return timeSinceSessionStart;
		}

		public int GetDailyExpirationTime(string timeOfDay)
		{
			int result = 0;
			DateTime dateTime = GetServerDateTime();							// get server time
			
			// Joins the server date's year, month and day with hyphens and no zero padding, then
			// appends timeOfDay after a space before parsing.
			string str = string.Empty;
			str += dateTime.Year.ToString();
			str += "-" + dateTime.Month;
			str += "-" + dateTime.Day;
			str += " " + timeOfDay;
			
			DateTime temp;
			if (!DateTime.TryParse(str, out temp)) {
				Debug.LogWarning("Unable to get daily expiration time for " + str);
				return result;
			}
			
			result = TimeUtil.ToUnixTimestamp(temp);
			// If that time has already passed today, move it to the same time tomorrow: with
			// serverTime 50000 and a parsed stamp of 36000, the result is 122400.
			if (result < serverTime) {
				result += 86400;
			}
			return result;
		}

		// --- public ---


		// +++ private +++

		int m_deviceTimeWhenServerTimeWasSet;
		int m_serverTime = int.MinValue;

		// --- private ---


	}
}

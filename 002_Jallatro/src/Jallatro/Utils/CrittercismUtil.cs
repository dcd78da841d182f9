/*
 * Static pass-throughs to CrittercismAndroid for init, username, breadcrumbs, key-value metadata
 * and handled exceptions.
 */
using UnityEngine;
using System;

namespace Jallatro.Utils
{
	public static class CrittercismUtil
	{	
		public static void Init(string appID)
		{
			CrittercismAndroid.Init(appID);
		}

		public static void SetUsername(string username)
		{
			CrittercismAndroid.SetUsername(username);
		}

		public static void LeaveBreadcrumb(string breadcrumb)
		{
			CrittercismAndroid.LeaveBreadcrumb(breadcrumb);
		}

		/// <summary>
		/// Arguments arrive as value then key and are passed on as key then value.
		/// </summary>
		public static void SetValue(string val, string key)
		{
			CrittercismAndroid.SetValue(key, val);
		}

		public static void LogHandledException(Exception e)
		{
			CrittercismAndroid.LogHandledException(e);
		}
	}
}

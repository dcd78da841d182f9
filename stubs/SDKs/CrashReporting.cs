// Stand-in for the crash-reporting SDKs (Crittercism for Android, Unity's CrashLog): no network; each call is only logged.
using System;
using UnityEngine;

public static class CrittercismAndroid
{
    public static void Init(string appID) { Debug.Log("[Crittercism] Init " + appID); }
    public static void SetUsername(string username) { Debug.Log("[Crittercism] SetUsername " + username); }
    public static void LeaveBreadcrumb(string breadcrumb) { Debug.Log("[Crittercism] LeaveBreadcrumb " + breadcrumb); }
    public static void SetValue(string key, string value) { Debug.Log("[Crittercism] SetValue " + key + "=" + value); }
    public static void LogHandledException(Exception e) { Debug.Log("[Crittercism] LogHandledException " + e); }
}

namespace CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string projectId, string version, string username)
        {
            Debug.Log("[CrashLog] Init " + projectId + " " + version + " " + username);
        }
    }
}

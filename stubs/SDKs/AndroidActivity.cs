// Stand-in for the game's Android activity (com.jallatro.rush.JallatroMainActivity, Java), the object behind
// AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic("currentActivity"):
// - runOnUiThread(runnable) runs the runnable on the UI thread, that is after the caller has returned: here on the main
//   loop's next Loom pass.
// - JallatroGetSessionToken(delegate) gives the device's Parse session: the server stand-in's user named after the device
//   id (added on first use), through the delegate's OnUserSessionCreated(sessionToken, kongregateUsername). With no
//   Kongregate account to switch to, the second argument is the token itself (the game then becomes that user).
//   JallatroLogout forgets the device's session; once its user's session is revoked (signed out), the next
//   JallatroGetSessionToken signs a new user up and gives that one's session.
// - The package answers Application's bundle identifier and version; GetTotalBytesAvailable, the free space of the data
//   folder.
// - Local notifications: ScheduleLocalNotification(message, seconds) adds to Notifications, ClearAllLocalNotifications
//   empties it. Game Center: PresentGameCenterLogin signs the player in (they accept), SignOutOfGameCenter out,
//   IsUserGCConnected answers which, UnlockAchievement(id) adds to Achievements (the ids unlocked on Play Games); every
//   call's name is kept in Calls. ResetDevice forgets all of it.
// - JallatroConvertOrLoginKUser(kid, kToken, kUsername, delegate): the server user linked to that Kongregate id, or else
//   the signed-in user, converted (kid and networkUsername saved on it). For the signed-in user the delegate gets
//   (token, token); for another user (token, kUsername), and ProceedWithKongregateLogin(token, delegate) then gives
//   (token, token). The session stays the device's from then on (JallatroGetSessionToken answers it).
using System;
using System.Collections.Generic;
using System.IO;
using Parse.StandIn;

namespace UnityEngine.StandIn
{
    public sealed class AndroidActivity : AndroidJavaObject
    {
        public static readonly AndroidActivity Current = new AndroidActivity();

        AndroidActivity() : base("com.jallatro.rush.JallatroMainActivity") { }

        // The device's user on the server stand-in (created on first use).
        public static ParseServer.User DeviceUser()
        {
            string id = SystemInfo.deviceUniqueIdentifier;
            return ParseServer.Users.TryGetValue(id, out var user) ? user : ParseServer.AddUser(id, id);
        }

        public static readonly List<(string message, int seconds)> Notifications = new List<(string, int)>();
        public static readonly List<string> Calls = new List<string>();
        public static readonly List<string> Achievements = new List<string>();
        public static bool GameCenterSignedIn;
        static string s_session;

        public static void ResetDevice() { Notifications.Clear(); Calls.Clear(); Achievements.Clear(); GameCenterSignedIn = false; s_session = null; }

        static ParseServer.User UserWith(Predicate<ParseServer.User> match)
        {
            foreach (var u in ParseServer.Users.Values) if (match(u)) return u;
            return null;
        }

        static void Session(object proxy, string token, string second)
        {
            s_session = token;
            ((AndroidJavaProxy)proxy).Invoke("OnUserSessionCreated", new AndroidJavaObject[] { JavaObject.String(token), JavaObject.String(second) });
        }

        internal override object Answer(string methodName, object[] args)
        {
            Calls.Add(methodName);
            switch (methodName)
            {
                case "ScheduleLocalNotification": Notifications.Add(((string)args[0], (int)args[1])); return null;
                case "ClearAllLocalNotifications": Notifications.Clear(); return null;
                case "PresentGameCenterLogin": GameCenterSignedIn = true; return null;
                case "SignOutOfGameCenter": GameCenterSignedIn = false; return null;
                case "IsUserGCConnected": return GameCenterSignedIn;
                case "UnlockAchievement": Achievements.Add((string)args[0]); return null;
                case "JallatroConvertOrLoginKUser":
                    var kid = (string)args[0];
                    var current = ParseServer.CurrentUser?.ObjectId;
                    var user = UserWith(u => Equals(u.Fields.GetValueOrDefault("kid"), kid)) ?? UserWith(u => u.ObjectId == current);
                    if (user.ObjectId == current) { user.Fields["kid"] = kid; user.Fields["networkUsername"] = args[2]; }
                    Session(args[3], user.SessionToken, user.ObjectId == current ? user.SessionToken : (string)args[2]);
                    return null;
                case "ProceedWithKongregateLogin":
                    Session(args[1], (string)args[0], (string)args[0]);
                    return null;
                case "runOnUiThread":
                    var runnable = (AndroidJavaProxy)args[0];
                    _ = Loom.Current;   // the object that runs the queue
                    Loom.QueueOnMainThread(() => runnable.Invoke("run", new AndroidJavaObject[0]));
                    return null;
                case "JallatroLogout": s_session = null; return null;
                case "JallatroGetSessionToken":
                    var device = UserWith(u => s_session != null && u.SessionToken == s_session) ?? DeviceUser();
                    var token = JavaObject.String(device.SessionToken ?? (s_session = ParseServer.AddUser(Guid.NewGuid().ToString("N"), SystemInfo.deviceUniqueIdentifier).SessionToken));
                    ((AndroidJavaProxy)args[0]).Invoke("OnUserSessionCreated", new AndroidJavaObject[] { token, token });
                    return null;
                case "getApplicationContext":
                    var info = new JavaObject("android.content.pm.PackageInfo").Field("versionName", Application.version);
                    var packages = new JavaObject("android.content.pm.PackageManager").Method("getPackageInfo", _ => info);
                    return new JavaObject("android.content.Context")
                        .Method("getPackageName", _ => Application.bundleIdentifier).Method("getPackageManager", _ => packages);
                case "GetTotalBytesAvailable":
                    return new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace;
                default:
                    return null;
            }
        }
    }
}

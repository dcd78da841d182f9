// Stand-in for the game's Android activity (com.jallatro.rush.JallatroMainActivity, Java), the object behind
// AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic("currentActivity"):
// - runOnUiThread(runnable) runs the runnable on the UI thread, that is after the caller has returned: here on the main
//   loop's next Loom pass.
// - JallatroGetSessionToken(delegate) gives the device's Parse session: the server stand-in's user named after the device
//   id (added on first use), through the delegate's OnUserSessionCreated(sessionToken, kongregateUsername). With no
//   Kongregate account to switch to, the second argument is the token itself (the game then becomes that user).
// - The package answers Application's bundle identifier and version; GetTotalBytesAvailable, the free space of the data
//   folder. Other calls (local notifications, Game Center) do nothing.
using System;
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

        internal override object Answer(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "runOnUiThread":
                    var runnable = (AndroidJavaProxy)args[0];
                    _ = Loom.Current;   // the object that runs the queue
                    Loom.QueueOnMainThread(() => runnable.Invoke("run", new AndroidJavaObject[0]));
                    return null;
                case "JallatroGetSessionToken":
                    var token = JavaObject.String(DeviceUser().SessionToken);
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

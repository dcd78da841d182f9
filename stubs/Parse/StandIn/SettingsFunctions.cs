// Stands in for the server's account, admin and version answers: SaveNetworkUser keeps the Kongregate id on the
// signed-in user, EnableGodMode answers success, and any call from a client older than the minimum version that the
// server's config names (ClientVersion.<platform>.version, as the client reads it at launch) is answered with
// update:true and that platform's updateURL instead of running.
using System;
using System.Collections.Generic;

namespace Parse.StandIn
{
    public static class SettingsFunctions
    {
        internal static void Register()
        {
            ParseServer.On("SaveNetworkUser", p =>
            {
                foreach (var user in ParseServer.Users.Values)
                    if (user.ObjectId == ParseServer.CurrentUser?.ObjectId) user.Fields["kid"] = p["kid"];
                return new Dictionary<string, object>();
            });
            ParseServer.On("EnableGodMode", p => new Dictionary<string, object>());
        }

        // The update answer for a call from a client below the minimum version, or null.
        internal static object UpdateRequired(IDictionary<string, object> parameters)
        {
            if (!(parameters.TryGetValue("versionInfo", out object v) && v is IDictionary<string, object> info)) return null;
            if (!(ParseServer.Config.TryGetValue("ClientVersion", out object c) && c is IDictionary<string, object> versions)) return null;
            if (!(versions.TryGetValue(Convert.ToString(info["platform"]), out object p) && p is IDictionary<string, object> min)) return null;
            string[] need = Convert.ToString(min["version"]).Split('.'), have = Convert.ToString(info["bundleVersion"]).Split('.');
            for (int i = 0; i < need.Length; i++)
            {
                int a = i < have.Length ? int.Parse(have[i]) : 0, b = int.Parse(need[i]);
                if (a != b)
                    return a > b ? null : new Dictionary<string, object> { ["success"] = false, ["update"] = true, ["updateUrl"] = min["updateURL"] };
            }
            return null;
        }
    }
}

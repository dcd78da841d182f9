// Stands in for the game's Parse backend, in process: it keeps users, the signed-in user, config values and
// saved objects, and answers cloud functions with the handlers registered for them (or a plain success). A call that
// the client's transaction encrypted ("0000": the payload, "0001": its IV) is read as the server reads it: Triple DES
// (CBC) with the game's key (SecurityUtil's). It runs no game rules of its own.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Internal;

namespace Parse.StandIn
{
    public static class ParseServer
    {
        /// <summary>A user account as the server keeps it (Fields hold the saved fields, not username or password).</summary>
        public class User
        {
            public string ObjectId;
            public string Username;
            public string Password;
            public string SessionToken;
            public DateTime? UpdatedAt;
            public Dictionary<string, object> Fields = new Dictionary<string, object>();
        }

        /// <summary>One cloud function call as it reached the server.</summary>
        public class Call
        {
            public string Name;
            public IDictionary<string, object> Parameters;
        }

        private static readonly object Sync = new object();
        private static DateTime? s_now;
        private const string CryptoKey = "CRYPTO_KEY_PLACEHOLDER__";   // the game's key (Jallatro.Utils.SecurityUtil)
        private static int s_lastId;

        public static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public static readonly Dictionary<string, object> Config = new Dictionary<string, object>();
        /// <summary>Saved objects' fields by ObjectId.</summary>
        public static readonly Dictionary<string, Dictionary<string, object>> Objects = new Dictionary<string, Dictionary<string, object>>();
        public static readonly List<Call> Calls = new List<Call>();
        /// <summary>Cloud function answers by function name; Reset keeps them.</summary>
        public static readonly Dictionary<string, Func<IDictionary<string, object>, object>> Handlers = new Dictionary<string, Func<IDictionary<string, object>, object>>();

        // The game's cloud functions (GameFunctions.cs, then each other *Functions class of this namespace, by name)
        // are the server's from the start.
        static ParseServer()
        {
            foreach (var type in typeof(ParseServer).Assembly.GetTypes().Where(t => t.Namespace == "Parse.StandIn" && t.Name.EndsWith("Functions"))
                .OrderBy(t => t != typeof(GameFunctions)).ThenBy(t => t.Name))
                type.GetMethod("Register", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }

        public static ParseUser CurrentUser { get; set; }
        public static string ApplicationId { get; set; }
        public static string ServerUrl { get; set; }

        /// <summary>The server clock (UTC); DateTime.UtcNow unless set.</summary>
        public static DateTime Now
        {
            get { return s_now ?? DateTime.UtcNow; }
            set { s_now = value; }
        }

        /// <summary>The server time as the game reads "serverTime": unix seconds.</summary>
        public static long ServerTime
        {
            get
            {
                DateTime now = Now;
                if (now.Kind == DateTimeKind.Local) now = now.ToUniversalTime();
                return (long)(now - DateTime.UnixEpoch).TotalSeconds;
            }
        }

        /// <summary>Registers the answer of one cloud function (replacing an earlier one).</summary>
        public static void On(string functionName, Func<IDictionary<string, object>, object> handler)
        {
            lock (Sync) Handlers[functionName] = handler;
        }

        /// <summary>Adds a user account with a session token (for a run that starts with an existing user).</summary>
        public static User AddUser(string username, string password, IDictionary<string, object> fields = null)
        {
            lock (Sync)
            {
                User user = new User { ObjectId = NewId(), Username = username, Password = password, SessionToken = NewToken(), UpdatedAt = Now };
                if (fields != null) user.Fields = (Dictionary<string, object>)Conversion.Normalize(fields);
                Users[username] = user;
                return user;
            }
        }

        /// <summary>Clears users (and their game state), the signed-in user, config, saved objects, calls and the clock; keeps the handlers.</summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Users.Clear();
                Config.Clear();
                Objects.Clear();
                Calls.Clear();
                CurrentUser = null;
                s_now = null;
                s_lastId = 0;
                ParseConfig.Clear();
                GameFunctions.Reset();
            }
        }

        internal static Task<T> CallFunction<T>(string name, IDictionary<string, object> parameters)
        {
            lock (Sync)
            {
                object answer;
                try
                {
                    Dictionary<string, object> received = Decrypted((Dictionary<string, object>)Conversion.Normalize(parameters ?? new Dictionary<string, object>()));
                    Calls.Add(new Call { Name = name, Parameters = received });
                    ProgressionFunctions.Take(received);
                    Func<IDictionary<string, object>, object> handler;
                    // A function with no registered handler answers an empty success here, with
                    // "success" and "serverTime" added below, unlike Parse Server, which fails the
                    // call with a script-failed error for an invalid function.
                    answer = SettingsFunctions.UpdateRequired(received) ?? (Handlers.TryGetValue(name, out handler) ? Conversion.Normalize(handler(received)) : new Dictionary<string, object>());
                    Dictionary<string, object> dict = answer as Dictionary<string, object>;
                    if (dict != null)
                    {
                        if (!dict.ContainsKey("success")) dict["success"] = true;
                        if (!dict.ContainsKey("serverTime")) dict["serverTime"] = ServerTime;
                    }
                    return Task.FromResult(Conversion.To<T>(answer));
                }
                catch (ParseException e) { return Task.FromException<T>(e); }
                catch (Exception e) { return Task.FromException<T>(new ParseException(ParseException.ErrorCode.ScriptFailed, e.Message, e)); }
            }
        }

        // An encrypted call's parameters (the transaction's payload), or the parameters as sent.
        private static Dictionary<string, object> Decrypted(Dictionary<string, object> parameters)
        {
            if (!(parameters.TryGetValue("0000", out object payload) && parameters.TryGetValue("0001", out object iv))) return parameters;
            using (TripleDES tdes = TripleDES.Create())
            {
                tdes.Key = Encoding.UTF8.GetBytes(CryptoKey);
                tdes.IV = Convert.FromBase64String((string)iv);
                tdes.Mode = CipherMode.CBC;
                byte[] data = Convert.FromBase64String((string)payload);
                string json = Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                return (Dictionary<string, object>)Conversion.Normalize(Newtonsoft.Json.Linq.JObject.Parse(json));
            }
        }

        internal static ParseConfig FetchConfig()
        {
            lock (Sync) return new ParseConfig((Dictionary<string, object>)Conversion.Normalize(Config));
        }

        internal static Task Save(ParseObject obj)
        {
            lock (Sync)
            {
                ParseUser client = obj as ParseUser;
                if (client == null)
                {
                    if (obj.ObjectId == null) obj.ObjectId = NewId();
                    obj.UpdatedAt = Now;
                    Dictionary<string, object> saved = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> field in obj.fields) saved[field.Key] = Conversion.Normalize(field.Value);
                    Objects[obj.ObjectId] = saved;
                    return Task.CompletedTask;
                }
                // Any existing user can be saved here, whether or not it is the signed-in one;
                // Parse Server lets a client change a user only with that user's session or the
                // master key.
                User user = FindUser(u => client.ObjectId != null && u.ObjectId == client.ObjectId);
                if (user == null) return Fail<object>(ParseException.ErrorCode.MustCreateUserThroughSignup, "A new user must be created with SignUpAsync.");
                Store(user, client);
                return Task.CompletedTask;
            }
        }

        internal static Task SignUp(ParseUser client)
        {
            lock (Sync)
            {
                string username = client.Username;
                if (string.IsNullOrEmpty(username)) return Fail<object>(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
                if (!client.ContainsKey("password") || string.IsNullOrEmpty(client["password"] as string))
                    return Fail<object>(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
                if (Users.ContainsKey(username)) return Fail<object>(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
                User user = new User { ObjectId = NewId(), Username = username, SessionToken = NewToken() };
                Users[username] = user;
                client.ObjectId = user.ObjectId;
                client.sessionToken = user.SessionToken;
                Store(user, client);
                CurrentUser = client;
                return Task.CompletedTask;
            }
        }

        internal static Task<ParseUser> LogIn(string username, string password)
        {
            lock (Sync)
            {
                User user;
                // A null or unknown username gives ObjectNotFound in this stub; Parse Server
                // instead rejects a missing username or password with UsernameMissing or
                // PasswordMissing before it looks the user up.
                if (username == null || !Users.TryGetValue(username, out user) || user.Password != password)
                    return Fail<ParseUser>(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
                // A login here keeps the user's existing session token, so repeated logins share
                // one token; Parse Server makes a new session, with a new token, for each login.
                if (user.SessionToken == null) user.SessionToken = NewToken();
                CurrentUser = ToClient(user);
                return Task.FromResult(CurrentUser);
            }
        }

        internal static Task<ParseUser> Become(string sessionToken)
        {
            lock (Sync)
            {
                User user = FindUser(u => sessionToken != null && u.SessionToken == sessionToken);
                if (user == null) return Fail<ParseUser>(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
                CurrentUser = ToClient(user);
                return Task.FromResult(CurrentUser);
            }
        }

        internal static void LogOut()
        {
            lock (Sync)
            {
                User user = FindUser(u => CurrentUser != null && u.ObjectId == CurrentUser.ObjectId);
                if (user != null) user.SessionToken = null;
                CurrentUser = null;
            }
        }

        private static void Store(User user, ParseUser client)
        {
            if (client.ContainsKey("password"))
            {
                user.Password = Convert.ToString(client["password"]);
                client.fields.Remove("password");
            }
            foreach (KeyValuePair<string, object> field in client.fields)
                if (field.Key != "username") user.Fields[field.Key] = Conversion.Normalize(field.Value);
            user.UpdatedAt = client.UpdatedAt = Now;
        }

        private static ParseUser ToClient(User user)
        {
            ParseUser client = new ParseUser { ObjectId = user.ObjectId, UpdatedAt = user.UpdatedAt ?? Now };
            foreach (KeyValuePair<string, object> field in user.Fields) client.fields[field.Key] = Conversion.Normalize(field.Value);
            client.Username = user.Username;
            client.sessionToken = user.SessionToken;
            return client;
        }

        private static User FindUser(Predicate<User> match)
        {
            foreach (User user in Users.Values) if (match(user)) return user;
            return null;
        }

        private static Task<T> Fail<T>(ParseException.ErrorCode code, string message)
        {
            return Task.FromException<T>(new ParseException(code, message));
        }

        /// <summary>
        /// Ids here are sequential ten-digit numbers (the first is 0000000001, and Reset starts
        /// again from 1); Parse Server gives each object a random ten-character alphanumeric id.
        /// </summary>
        private static string NewId() { return (++s_lastId).ToString("D10"); }

        private static string NewToken() { return "r:" + Guid.NewGuid().ToString("N"); }
    }
}

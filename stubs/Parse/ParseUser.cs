// Stand-in for the Parse SDK's ParseUser: a user object with sign-up, log-in and session, kept by the
// in-process server stand-in.
using System.Threading.Tasks;
using Parse.StandIn;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        internal string sessionToken;

        public ParseUser() : base("_User") { }

        /// <summary>The signed-in user, or null.</summary>
        public static ParseUser CurrentUser { get { return ParseServer.CurrentUser; } }

        public string Username
        {
            get { return ContainsKey("username") ? Get<string>("username") : null; }
            set { this["username"] = value; }
        }

        public bool IsAuthenticated
        {
            get
            {
                ParseUser current = CurrentUser;
                return sessionToken != null && current != null && current.ObjectId == ObjectId;
            }
        }

        /// <summary>Creates the user (username, and password set as this["password"]) and signs it in.</summary>
        public Task SignUpAsync() { return ParseServer.SignUp(this); }

        public static Task<ParseUser> LogInAsync(string username, string password) { return ParseServer.LogIn(username, password); }

        public static Task<ParseUser> BecomeAsync(string sessionToken) { return ParseServer.Become(sessionToken); }

        /// <summary>Signs the current user out; the server revokes its session.</summary>
        public static void LogOut() { ParseServer.LogOut(); }
    }
}

/*
 * Bridges the game to the Android host activity and to Parse user accounts. Most methods fetch
 * UnityPlayer.currentActivity through JNI and call a Java method of a given name on it, for bundle
 * info, notifications, achievements and storage checks. Sign-in is asynchronous: the caller's
 * BecomeUserCallback is queued in a shared static list, and a Runnable proxy posted with
 * runOnUiThread starts the Java request. The activity answers through a delegate proxy whose
 * session token ends in ParseUser.BecomeAsync. Each finishing path reports through
 * NotifyCallbacks, which hands one user, or null on failure, to every queued callback and then
 * empties the list. A server transaction (GetTokenForKUser) and local sign-up or log-in keyed on
 * the device identifier form further routes to a Parse user.
 */
using System;
using System.Collections.Generic;
using Parse;
using Jallatro.Data.Transactions;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Jallatro
{
    public class PlatformBindings
    {
        /// <summary>
        /// Receives the resulting ParseUser, or null when the sign-in path it waits on fails or is
        /// cancelled.
        /// </summary>
        public delegate void BecomeUserCallback(ParseUser user);

        /// <summary>
        /// Pending sign-in callbacks shared by BecomeCurrentUser, BecomeKongregateUser and
        /// LoginOrCreateCSharpKUser. NotifyCallbacks drains the list, so all requests made before
        /// one result arrives receive that same result.
        /// </summary>
        public static List<BecomeUserCallback> callbacks = new List<BecomeUserCallback>();
        /// <summary>
        /// Raised only from the session delegate, before the account-load alert, and only when
        /// IsXpromoEligible holds and a handler is attached.
        /// </summary>
        public static event Action UserWillChange;


        #region Bundle ID-related methods

        /// <summary>
        /// Reads the package name from the application context of Unity's current activity over
        /// JNI; each call builds fresh Java wrappers.
        /// </summary>
        public static string GetBundleIdentifier()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            string sBundleID = appContext.Call<string>("getPackageName");
            return sBundleID;
        }

        /// <summary>
        /// Looks up PackageInfo for this package with flags 0 and returns its versionName field,
        /// the display version string rather than the numeric version code.
        /// </summary>
        public static string GetBundleVersion()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            AndroidJavaObject packageManager = appContext.Call<AndroidJavaObject>("getPackageManager");
            string sPackageName = appContext.Call<string>("getPackageName");
            AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", sPackageName, 0);
            string sVersion = packageInfo.Get<string>("versionName");
            return sVersion;
        }

        #endregion

        #region User Auth-related methods

        //Get the session token from the bridge, and then proceed with the 
        //process of logging in
        public static void BecomeCurrentUser(BecomeUserCallback callback)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // When run fires, this runnable calls JallatroGetSessionToken on the activity with a
            // new delegate proxy, whose OnUserSessionCreated answer drives the rest of the login.
            AndroidNativeRunnable nativeRunnable = new AndroidNativeRunnable("JallatroGetSessionToken");

            // runOnUiThread makes the Java side execute the runnable on Android's UI thread rather
            // than on the calling Unity thread.
            currentActivity.Call("runOnUiThread", nativeRunnable);
            // The callback waits in the shared list until some path calls NotifyCallbacks.
            callbacks.Add(callback);
        }

        public static void LogoutCurrentUser()
        {
            // Clears the local Parse session first, then has the activity's JallatroLogout handle
            // sign-out on the Java side.
            ParseUser.LogOut();
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("JallatroLogout");
        }

        #endregion

        #region Push Notifications-related methods
        public static void RegisterForPushNotifications()
        {
        }

        public static bool AreLocalNotificationsEnabled()
        {
            return true;
        }

        public static void RegisterForLocalNotifications()
        {
        }

        public static void ScheduleLocalNotification(LocalNotif entry)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // The activity takes a relative delay, not a date. Convert.ToInt32 rounds to the
            // nearest whole second: a fire date 90.6 s ahead gives 91. A past date gives a
            // negative count, and a span beyond the int range throws OverflowException.
            int seconds = System.Convert.ToInt32((entry.fireDate - System.DateTime.Now).TotalSeconds);

            currentActivity.Call("ScheduleLocalNotification", entry.message, seconds);
        }

        public static void CancelAllNotifications()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("ClearAllLocalNotifications");
        }

        #endregion

        #region Game Center-related methods
        /// <summary>
        /// Each of these wrappers only forwards to an activity method of the given name; what
        /// happens next is decided on the Java side.
        /// </summary>
        public static void PresentGameCenterLogin()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("PresentGameCenterLogin");
        }

        public static void SignOutOfGameCenter()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("SignOutOfGameCenter");
        }

        public static bool IsUserGCConnected()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // The Java method's boolean is returned unchanged.
            return currentActivity.Call<bool>("IsUserGCConnected");
        }

        public static void AutoAuthenticateGameCenter()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("AuthenticateGCUser");
        }

        public static void ShowGameCenterAchievements()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("ShowAchievements");
        }

        public static void UnlockGameCenterAchievement(string achievementId)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("UnlockAchievement", achievementId);
        }
        #endregion

        public static bool HasStorageAvailableForBytes(long bytes)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            long currentAvailable = currentActivity.Call<long>("GetTotalBytesAvailable");
            // The comparison is strict: with 500 bytes available, a request for 500 returns false
            // and one for 499 returns true.
            return currentAvailable > bytes;
        }

        /// <summary>
        /// Kongregate methods
        /// </summary>
        /// <param name="callback"></param>
        public static void BecomeKongregateUser(BecomeUserCallback callback)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // Same flow as BecomeCurrentUser, except that run calls JallatroConvertOrLoginKUser.
            // That call passes the Kongregate user id, game auth token and username read at the
            // moment run executes.
            AndroidNativeRunnable nativeRunnable = new AndroidNativeRunnable("JallatroConvertOrLoginKUser");

            currentActivity.Call("runOnUiThread", nativeRunnable);
            callbacks.Add(callback);
        }

        /// <summary>
        /// Exchanges a session token for a Parse user. Whether it succeeds, faults or is cancelled,
        /// the queued callbacks are notified and the list is cleared.
        /// </summary>
        public static void AsyncBecomeUser(string token)
        {
            // On success BecomeAsync makes the user current. ContinueWith runs on a task thread,
            // so the handling is queued through Loom.QueueOnMainThread before it logs or calls
            // back.
            ParseUser.BecomeAsync(token).ContinueWith(task =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    // Cancellation carries no exception of its own, so one is created solely to be
                    // logged.
                    if (task.IsCanceled)
                    {
                        Exception e = new Exception("ParseUser.BecomeAsync task was cancelled.");
                        Debug.LogException(e);
                        NotifyCallbacks(null);
                    }
                    else if (task.IsFaulted)
                    {
                        // A faulted task wraps its errors in an AggregateException; each inner
                        // error is logged before callbacks receive null.
                        AggregateException ex = task.Exception;
                        foreach (Exception e in ex.InnerExceptions)
                        {
                            Debug.LogException(e);
                        }
                        NotifyCallbacks(null);
                    }
                    else
                    {
                        // BecomeAsync has already set CurrentUser, and that is what the callbacks
                        // receive.
                        NotifyCallbacks(ParseUser.CurrentUser);
                    }
                });
            });
        }

        /// <summary>
        /// Invokes callbacks in the order they were added, then empties the list. A callback that
        /// adds to callbacks during this loop would change the list mid-enumeration, which
        /// List&lt;T&gt; rejects with InvalidOperationException.
        /// </summary>
        private static void NotifyCallbacks(ParseUser user)
        {
            foreach (BecomeUserCallback callback in callbacks)
            {
                callback(user);
            }
            callbacks.Clear();
        }

        /// <summary>
        /// A Java Runnable implemented in C#. When the activity runs it, the call arrives in Invoke
        /// and is dispatched on methodToCall.
        /// </summary>
        class AndroidNativeRunnable : AndroidJavaProxy
        {
            /// <summary>
            /// Both constructors overwrite this initial value.
            /// </summary>
            string methodToCall = "JallatroGetSessionToken";
            /// <summary>
            /// Only the two-argument constructor sets this field, and only the
            /// ProceedWithKongregateLogin branch reads it.
            /// </summary>
            string token = string.Empty;

            public AndroidNativeRunnable(string methodToCall) : base("java.lang.Runnable")
            {
                this.methodToCall = methodToCall;
            }

            public AndroidNativeRunnable(string methodToCall, string sessionToken) : base("java.lang.Runnable")
            {
                this.methodToCall = methodToCall;
                this.token = sessionToken;
            }

            /// <summary>
            /// AndroidJavaProxy routes each Java-side interface call here by method name; run is
            /// Runnable's only method.
            /// </summary>
            public override AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] args)
            {
                // Check if the Runnable.run method was called
                if (methodName == "run")
                {

                    // A methodToCall value that matches none of these four branches makes run do
                    // nothing.
                    if (methodToCall.Equals("JallatroGetSessionToken"))
                    {
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        JallatroMainActivityDelegate jallatroDelegate = new JallatroMainActivityDelegate();
                        currentActivity.Call(methodToCall, jallatroDelegate);
                    }
                    else if (methodToCall.Equals("JallatroConvertOrLoginKUser"))
                    {
                        // Kongregate identity is read when run executes, not when the runnable was
                        // built, so it reflects the API state at that moment.
                        KongregateAPI api = KongregateAPI.GetAPI();
                        var id = api.Services.GetUserId().ToString();
                        var kToken = api.Services.GetGameAuthToken();
                        var kUsername = api.Services.GetUsername();
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        JallatroMainActivityDelegate jallatroDelegate = new JallatroMainActivityDelegate();
                        currentActivity.Call(methodToCall, id, kToken, kUsername, jallatroDelegate);
                    }
                    else if (methodToCall.Equals("ConvertToKUser"))
                    {
                        // ConvertToKUser sends the id and username but no auth token.
                        KongregateAPI api = KongregateAPI.GetAPI();
                        var id = api.Services.GetUserId().ToString();
                        var kUsername = api.Services.GetUsername();
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        JallatroMainActivityDelegate jallatroDelegate = new JallatroMainActivityDelegate();
                        currentActivity.Call(methodToCall, id, kUsername, jallatroDelegate);
                    }
                    else if (methodToCall.Equals("ProceedWithKongregateLogin"))
                    {
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        JallatroMainActivityDelegate jallatroDelegate = new JallatroMainActivityDelegate();
                        // Sends the session token stored at construction back to the activity.
                        currentActivity.Call(methodToCall, token, jallatroDelegate);
                    }
                } else
                {
                    UnityEngine.Debug.Log("Received a method that is not defined");
                } 
                // Runnable.run is void on the Java side, so nothing meaningful is returned.
                return null;
            }
        }

        /// <summary>
        /// Proxy for the activity's delegate interface. A fresh instance accompanies each Java
        /// call, and only OnUserSessionCreated is acted on.
        /// </summary>
        class JallatroMainActivityDelegate : AndroidJavaProxy
        {

            public JallatroMainActivityDelegate() : base("com.jallatro.rush.JallatroMainActivity$JallatroMainActivityDelegate") { }

            public override AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] args)
            {
                if (methodName == "OnUserSessionCreated" && args.Length > 0)
                {
                    // Both arguments are converted to C# strings through Java toString.
                    string sessionToken = args[0].Call<string>("toString");
                    string kongregateUsername = args[1].Call<string>("toString");
                    // If the two strings are equal, the token goes straight to AsyncBecomeUser.
                    // Otherwise, once UserManager reports initialized, the switch waits behind an
                    // alert; before that it proceeds at once. Neither of the latter two branches
                    // notifies callbacks, so they stay queued.
                    if (sessionToken.Equals(kongregateUsername))
                    {
                        AsyncBecomeUser(sessionToken);
                    }
                    else if (UserManager.instance.initialized)
                    {
                        KongregateAPI api = KongregateAPI.GetAPI();
                        var kUsername = api.Services.GetUsername();
                        // Invoke is entered from a Java callback, so the event and the alert are
                        // queued through Loom.QueueOnMainThread.
                        Loom.QueueOnMainThread(delegate
                        {
                            if (IsXpromoEligible() && UserWillChange != null)
                            {
                                UserWillChange();
                            }
                            // The KongAccountLoad alert receives the Kongregate username under the
                            // key username. The callback given to DisplayAlert posts
                            // ProceedWithKongregateLogin with the session token captured above.
                            DialogHelper.DisplayAlert("KongAccountLoad", new Dictionary<string, string> { { "username", kUsername } }, delegate
                            {
                                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                                AndroidNativeRunnable nativeRunnable = new AndroidNativeRunnable("ProceedWithKongregateLogin", sessionToken);
                                currentActivity.Call("runOnUiThread", nativeRunnable);
                            }, false);
                        });
                    }
                    else
                    {
                        // Before UserManager is initialized there is no alert; the token goes
                        // straight to ProceedWithKongregateLogin.
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                        AndroidNativeRunnable nativeRunnable = new AndroidNativeRunnable("ProceedWithKongregateLogin", sessionToken);
                        currentActivity.Call("runOnUiThread", nativeRunnable);

                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Logs in using the device's unique identifier as the password. If a Parse user is already
        /// current, that user's name replaces the username argument.
        /// </summary>
        private static void LoginCSharpUser(string username)
        {
            if (ParseUser.CurrentUser != null)
            {
                username = ParseUser.CurrentUser.Username;
            }

            // Sign-up in this class sets the same identifier as the password, so this login
            // succeeds only where the identifier matches the one used at sign-up.
            string passwordForUnique = SystemInfo.deviceUniqueIdentifier;
            ParseUser.LogInAsync(username, passwordForUnique).ContinueWith(t =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (t.IsCanceled)
                    {
                        NotifyCallbacks(null);
                    }
                    else if (t.IsFaulted)
                    {
                        if (t.IsFaulted)
                        {
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                // A ParseException carries a numeric Code as well as a message, so
                                // it is logged with both; other exceptions log only their message.
                                if (e is ParseException)
                                {
                                    ParseException parseException = e as ParseException;
                                    Debug.Log("Error message " + parseException.Message);
                                    Debug.Log("Error code: " + parseException.Code);
                                }
                                else
                                {
                                    Debug.Log("Error message " + e.Message);
                                }
                            }
                        }
                        // Callbacks receive null only after every inner error has been logged.
                        NotifyCallbacks(null);
                    }
                    else
                    {
                        NotifyCallbacks(ParseUser.CurrentUser);
                    }
                });
            });
        }

        /// <summary>
        /// Signs up a new Parse user whose username is a generated UID, whose password is the
        /// device identifier and whose networkUsername is the default name.
        /// </summary>
        private static void CreateCSharpSystemUser()
        {
            ParseUser user = new ParseUser();

            user.Username = GameHelper.GenerateUID();
            user["password"] = SystemInfo.deviceUniqueIdentifier;
            user["networkUsername"] = GameUtil.GetDefaultUsername();
            user.SignUpAsync().ContinueWith(t =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (t.IsCanceled)
                    {
                        Debug.Log("Canceled");
                        NotifyCallbacks(null);
                    }
                    else if (t.IsFaulted)
                    {
                        Debug.Log("Faulted");
                        if (t.IsFaulted)
                        {
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                if (e is ParseException)
                                {
                                    ParseException parseException = e as ParseException;
                                    Debug.LogError("CreateCSharpAnonUser Code: " + parseException.Code + " Message:" + parseException.Message);
                                }
                                else
                                {
                                    Debug.LogError("CreateCSharpAnonUser Message: " + e.Message);
                                }
                            }
                            // On failure the callbacks are not notified here. LoginCSharpUser
                            // takes over with this username, or with the current user's name if
                            // one exists, and notifies them when its own task ends.
                            PlatformBindings.LoginCSharpUser(user.Username);
                        }

                    }
                    else
                    {
                        // SignUpAsync makes the new user current on success, so callbacks receive
                        // it.
                        NotifyCallbacks(ParseUser.CurrentUser);
                    }
                });
            });
        }

        /// <summary>
        /// Same sign-up as CreateCSharpSystemUser, but it stores the Kongregate user id as kid and
        /// the Kongregate username as networkUsername.
        /// </summary>
        private static void CreateCSharpKongUser()
        {
            KongregateAPI api = KongregateAPI.GetAPI();
            string userId = api.Services.GetUserId().ToString();
            string username = api.Services.GetUsername();
            ParseUser user = new ParseUser();
            user.Username = GameHelper.GenerateUID();
            user["password"] = SystemInfo.deviceUniqueIdentifier;
            user["kid"] = userId;
            user["networkUsername"] = username;
            user.SignUpAsync().ContinueWith(t =>
            {
                Loom.QueueOnMainThread(() =>
                {
                    if (t.IsCanceled)
                    {
                        Debug.Log("Canceled");
                        NotifyCallbacks(null);
                    }
                    else if (t.IsFaulted)
                    {
                        Debug.Log("Faulted");
                        if (t.IsFaulted)
                        {
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                if (e is ParseException)
                                {
                                    ParseException parseException = e as ParseException;
                                    Debug.LogError("CreateCSharpKongUser Code: " + parseException.Code + " Message:" + parseException.Message);
                                }
                                else
                                {
                                    Debug.LogError("CreateCSharpKongUser Message: " + e.Message);
                                }
                            }
                            // Falls back to logging in exactly as the system-user path does.
                            PlatformBindings.LoginCSharpUser(user.Username);
                        }
                    }
                    else
                    {
                        NotifyCallbacks(ParseUser.CurrentUser);
                    }
                });
            });
        }

        /// <summary>
        /// Handles the GetTokenForKUser transaction. A string-keyed dictionary holding a token
        /// entry leads to BecomeAsync with that token. A null result, a non-dictionary result or a
        /// missing token leads to signing up a new Kongregate-linked user instead.
        /// </summary>
        public static void OnGetTokenForKUser(TransactionResult result)
        {
            Dictionary<string, object> dic = result.data as Dictionary<string, object>;
            bool containsKey = dic != null ? dic.ContainsKey("token") : false;
            if (containsKey)
            {
                string token = dic["token"] as string;
                ParseUser.BecomeAsync(token).ContinueWith(task =>
                {
                    Loom.QueueOnMainThread(() =>
                    {
                        // Cancellation and faults are handled alike: one fixed error line is
                        // logged without exception detail, and callbacks receive null.
                        if (task.IsFaulted || task.IsCanceled)
                        {
                            Debug.LogError("ParseUser.BecomeAsync failed for Kongregate token.");
                            NotifyCallbacks(null);
                            return;
                        }
                        NotifyCallbacks(ParseUser.CurrentUser);
                    });
                });
            } else
            {
                CreateCSharpKongUser();
            }
        }

        /// <summary>
        /// Sends the Kongregate id and auth token as a GetTokenForKUser transaction.
        /// OnGetTokenForKUser handles the reply, either becoming the matching user or signing up a
        /// new one, and this callback waits in the shared list for that outcome.
        /// </summary>
        private static void LoginOrCreateCSharpKUser(BecomeUserCallback callback)
        {
            KongregateAPI api = KongregateAPI.GetAPI();
            var userId = api.Services.GetUserId().ToString();
            var kToken = api.Services.GetGameAuthToken();
            Dictionary<string, object> d = new Dictionary<string, object>{{ "kid", userId }, { "kToken", kToken } };
            TransactionManager.instance.AddTransaction(new Transaction("GetTokenForKUser", d, OnGetTokenForKUser));
            callbacks.Add(callback);
        }

        private static bool IsXpromoEligible()
        {
            // True only while the FTUELevel1Done step is not marked done.
            return !FTUEManager.instance.IsFTUEDone("FTUELevel1Done");
        }

        private static bool HasKAuth()
        {
            KongregateAPI api = KongregateAPI.GetAPI();
            string s = api.Services.GetUserId().ToString();
            return (s != null);
        }

        /// <summary>
        /// True once the Kongregate game auth token is non-null.
        /// </summary>
        private static bool IsKTokenReady()
        {
            KongregateAPI api = KongregateAPI.GetAPI();
            string s = api.Services.GetGameAuthToken();
            return (s != null);
        }

        /// <summary>
        /// Startup waits on two conditions: the Kongregate API must be ready, and if a user id is
        /// present its auth token must be present too. For example, with the API ready, an id
        /// present and the token still null, this returns false; once the token arrives it returns
        /// true.
        /// </summary>
        public static bool IsReadyForStartup()
        {
            KongregateAPI api = KongregateAPI.GetAPI();
            if (!api.IsReady())
            {
                return false;
            }
            if (HasKAuth() && !IsKTokenReady())
            {
                UnityEngine.Debug.Log("Token not ready, got em!");
                return false;
            }
            return true;
        }

    }
}

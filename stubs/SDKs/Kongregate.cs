// Stand-in for the Kongregate mobile SDK (with its Swrve/Adjust analytics): no network, no panel. The player is a
// Kongregate guest with a user id and a game auth token. As the native SDK does on a device, the SDK becomes ready a
// frame after Initialize and then tells the game's event listener KONG_API_EVENT_READY and
// KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED. Opening the Kongregate window reports it opening and, with nothing to show, closed.
// Analytics events are recorded in AnalyticsEvents (nothing is sent). The host plays the player signing in to a
// Kongregate account in the panel with LogIn (the SDK then tells GAME_AUTH_TOKEN_CHANGED) and a cross-promotion's award
// with AwardPromo (the SDK tells PROMO_AWARD with the award's JSON; the promo ids the game reports finished are kept
// in FinishedPromos); ResetPlayer makes the player a guest again without telling.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kongregate
{
    // The game imports the SDK's namespace; the stand-in keeps its types in the global namespace.
    internal static class SdkNamespace { }
}

public class KongregateAPI
{
    public static class Settings
    {
        public static bool WebEnabled;
        public static bool Debug;
        public static string ApiDomain;
        public static string AdjustAppToken;
        public static string AdjustEnvironment;
        public static Dictionary<string, object> AdjustEventTokenMap;
        public static int SwrveAppId;
        public static string SwrveApiKey;
        public static Dictionary<string, object> SwrveConfig;
        public static string PanelOrientationOverride;
    }

    public interface IServices
    {
        long GetUserId();
        string GetUsername();
        string GetGameAuthToken();
        bool IsGuest();
    }

    public interface IAnalytics
    {
        void AddEvent(string collection, object fields);
        void GameUserUpdate(object fields);
        void StartPurchase(string productId, int quantity, object fields);
        void FinishPurchase(string resultCode, string transactionId, object fields, string receiptSignature = null);
        void FinishPromoAward(string promoId);
        int GetResourceAsInt(string resource, string key, int defaultValue);
        void SetCommonPropsCallback(Func<Dictionary<string, object>> callback);
        void SetSwrveButtonListener(string gameObjectName, string methodName);
    }

    public interface IMobile
    {
        void OpenKongregateWindow();
        void OpenKongregateWindow(string target);
        void ButtonSetNativeRendering(bool enabled);
    }

    static KongregateAPI api;

    /// <summary>Each analytics event the game added: (collection, fields).</summary>
    public static readonly List<KeyValuePair<string, object>> AnalyticsEvents = new List<KeyValuePair<string, object>>();

    public void LogIn(long userId, string username)
    {
        sdk.userId = userId; sdk.username = username; sdk.token = "kong-token-" + userId;
        Later(() => Send("KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED"));
    }

    public void AwardPromo(string json) { Later(() => Send("KONG_API_EVENT_PROMO_AWARD", json)); }

    public static readonly List<string> FinishedPromos = new List<string>();

    public static void ResetPlayer()
    {
        AnalyticsEvents.Clear();
        FinishedPromos.Clear();
        if (api != null) { api.sdk.userId = 0L; api.sdk.username = null; api.sdk.token = null; }
    }

    readonly Sdk sdk;
    bool ready;
    GameObject listenerObject;
    Action<string, string> listener;

    KongregateAPI() { sdk = new Sdk(this); }

    public IServices Services { get { return sdk; } }
    public IAnalytics Analytics { get { return sdk; } }
    public IMobile Mobile { get { return sdk; } }

    public static KongregateAPI Initialize(long gameId, string apiKey)
    {
        if (api != null) return api;
        api = new KongregateAPI();
        api.Later(() =>
        {
            api.ready = true;
            api.Send("KONG_API_EVENT_READY");
            api.Send("KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED");
        });
        return api;
    }

    public static KongregateAPI GetAPI() { return api; }

    public bool IsReady() { return ready; }

    public void OnPause() { }

    public void OnResume() { }

    public void SetEventBundleListener(GameObject gameObject, Action<string, string> listener)
    {
        listenerObject = gameObject;
        this.listener = listener;
    }

    void Send(string eventName, string json = null)
    {
        if (listener != null && listenerObject != null) listener(eventName, json);
    }

    void Later(Action action)
    {
        Loom runner = Loom.Current;   // makes sure the object that runs the queue exists
        Loom.QueueOnMainThread(action);
    }

    class Sdk : IServices, IAnalytics, IMobile
    {
        readonly KongregateAPI owner;
        public Sdk(KongregateAPI owner) { this.owner = owner; }

        internal long userId;
        internal string username, token;

        public long GetUserId() { return userId; }
        public string GetUsername() { return username ?? "Guest"; }
        public string GetGameAuthToken() { return token ?? "guest-game-auth-token"; }
        public bool IsGuest() { return username == null; }

        public void AddEvent(string collection, object fields) { AnalyticsEvents.Add(new KeyValuePair<string, object>(collection, fields)); }
        public void GameUserUpdate(object fields) { }
        public void StartPurchase(string productId, int quantity, object fields) { }
        public void FinishPurchase(string resultCode, string transactionId, object fields, string receiptSignature = null) { }
        public void FinishPromoAward(string promoId) { FinishedPromos.Add(promoId); }
        public int GetResourceAsInt(string resource, string key, int defaultValue) { return defaultValue; }
        public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback) { }
        public void SetSwrveButtonListener(string gameObjectName, string methodName) { }

        public void OpenKongregateWindow() { OpenKongregateWindow(null); }
        public void OpenKongregateWindow(string target)
        {
            owner.Later(() => { owner.Send("KONG_API_EVENT_OPENING_KONGREGATE"); owner.Send("KONG_API_EVENT_CLOSED_KONGREGATE"); });
        }
        public void ButtonSetNativeRendering(bool enabled) { }
    }
}

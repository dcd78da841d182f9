/*
 * Forwards Unity log messages and explicit object dumps to a hosted logging service as form posts,
 * each tagged with platform, app version, content version, device model, user id and the last ten
 * breadcrumbs. Awake must run first, since it hooks the log callback and creates the breadcrumb
 * queue. A shared counter of requests in flight rises before each send and falls when SendLog sees
 * that request finish. HandleLog drops messages while ten are pending.
 */
using UnityEngine;
using Newtonsoft.Json;
using Jallatro.Helpers;
using System.Collections;
using System.Collections.Generic;

public class LogManager : MonoBehaviourSingleton<LogManager>
{
	private int m_currentConnections;
	private const int MAX_BREADCRUMBS = 10;
    private const int MAX_CONNECTION = 10;
    private Queue<string> m_breadcrumbs;

	void Awake()
	{
		DontDestroyOnLoad(this);
		Application.logMessageReceived += HandleLog;
        m_breadcrumbs = new Queue<string>(MAX_BREADCRUMBS);
	}

	public void Init() 
	{
	}

	/// <summary>
	/// Keeps only the newest MAX_BREADCRUMBS entries: once the queue is full, the oldest is dropped
	/// before the new one is added.
	/// </summary>
	public void Breadcrumb(string breadcrumb)
	{
		if (m_breadcrumbs.Count >= MAX_BREADCRUMBS)
			m_breadcrumbs.Dequeue();

		m_breadcrumbs.Enqueue(breadcrumb);
	}

	/// <summary>
	/// Returns the newest first: with crumbs a, b, c added in that order, the result is "c,b,a".
	/// </summary>
	public string GetBreadcrumbs()
	{
		var breadcrumbs = m_breadcrumbs.ToArray();
		System.Array.Reverse(breadcrumbs);

		return string.Join(",",breadcrumbs);
	}

	public void DumpObjectRemote(object obj, string meta)
	{
		if(DebugUtil.GetDebugLogValue())
		{
			m_currentConnections ++;
			DoLog(obj, LogType.Log, meta);
		}
	}

	void DoLog(object obj, LogType type, string meta = ""){
		string stackTrace = string.Empty;
		// The object is sent as its JSON text with an empty stack trace.
		string logString  = JsonConvert.SerializeObject(obj);

		DoLog(logString, stackTrace, type, meta);
	}

	void DoLog(string logString, string stackTrace, LogType type, string meta = "")
	{
		var form             = new WWWForm();
		string typeString    = type.ToString();

		form.AddField("MetaData", meta);
		form.AddField("Type",        typeString);
		form.AddField("Message",     logString);
		form.AddField("Stack_Trace", stackTrace);
		// Sends the in-flight count, which callers have already raised to include this request.
		form.AddField("Conns",       m_currentConnections);
		form.AddField("Platform",    SystemInfoHelper.instance.platform.ToString());
		form.AddField("Version",     SystemInfoHelper.instance.bundleVersion);
		form.AddField("DLC",         MonoBehaviourSingleton<DownloadManager>.instance.DLCVersion);
		form.AddField("Device_Model",SystemInfo.deviceModel);
		form.AddField("Breadcrumbs", GetBreadcrumbs());

        string userId = "n/a";
        if(MonoBehaviourSingleton<UserManager>.instance.currentUser != null)
            userId = MonoBehaviourSingleton<UserManager>.instance.currentUser.objectId;

        form.AddField("User", userId);

		string token  = (string)ConfigManager.GetInstance()["Loggly"]["Token"];
		string qualifier = (string)ConfigManager.GetInstance()["Type"];
		var url  = "http://logs-01.loggly." +"com/inputs/" + token + "/tag/" + qualifier.ToLower() + "/";
		var data = new WWW(url, form);
		StartCoroutine(SendLog( data ));
	}

	public void HandleLog(string logString, string stackTrace, LogType type)
	{
        // Messages that arrive while the in-flight cap is reached are dropped, not queued.
        if (m_currentConnections < MAX_CONNECTION)
		{
			if(type == LogType.Exception || type == LogType.Error || DebugUtil.GetDebugLogValue())
			{
				string typeString    = type.ToString();
				m_currentConnections ++;
				DoLog(logString, stackTrace, type);


				AnalyticsHelper.TrackError("transaction", new Dictionary<string, object> {{"code", "Client" + typeString}, {"message", logString}});
			}
		}
	}

	/// <summary>
	/// Polls once per frame until the request is done, whether it succeeded or failed, then frees
	/// its slot in the counter.
	/// </summary>
	private IEnumerator SendLog(WWW data)
	{
		while(!data.isDone) 
		{
			yield return null;
		}

		m_currentConnections --;
		data.Dispose();
	}
}

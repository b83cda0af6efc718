// Stands in for FlurryAgent, the studio's wrapper over the Flurry analytics SDK: each logged event is written to the
// log and handed to SendEventFunction, as the wrapper did (GameManager mirrors events to the game's server that way).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAgent
{
	static FlurryAgent _instance;
	public static FlurryAgent Instance { get { return _instance ?? (_instance = new FlurryAgent()); } }

	public static Action<string, Dictionary<string, string>> SendEventFunction;

	string api_key;
	bool log_enabled;

	public void fOnStartSession(string apiKey)
	{
		api_key = apiKey;
		if (log_enabled) Debug.Log(":FLURRY: session start " + api_key);
	}

	public void fSetLogEnabled(bool enabled) { log_enabled = enabled; }

	public void fLogEvent(string eventId, Dictionary<string, string> parameters)
	{
		if (log_enabled)
			Debug.Log(":FLURRY: " + eventId + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		if (SendEventFunction != null) SendEventFunction(eventId, parameters);
	}

	public void onEndSession()
	{
		if (log_enabled) Debug.Log(":FLURRY: session end " + api_key);
		api_key = null;
	}
}

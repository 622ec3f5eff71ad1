/*
 * Static helpers that forward analytics session start and event logging to the FlurryAndroid
 * plugin, so callers need no direct reference to it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flurry : MonoBehaviour {

	public static void Init () {
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, false, false);
	}

	public static void LogEvent(string eventName) {
		FlurryAndroid.logEvent(eventName);
	}
	
	public static void LogEvent(string eventName, bool timed) {
		FlurryAndroid.logEvent(eventName, timed);
	}
	
	public static void LogEvent(string eventName, Dictionary<string, string> parameters) {
		FlurryAndroid.logEvent(eventName);
	}
	
}

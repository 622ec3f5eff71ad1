// Stand-in for the Flurry analytics Android binding: logs what it is given.
using UnityEngine;

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool initializeInMainThread, bool enableTestAds, bool enableLogging)
	{
		Debug.Log("Flurry: session started");
	}

	public static void logEvent(string eventName) { Debug.Log("Flurry: " + eventName); }
	public static void logEvent(string eventName, bool isTimed) { Debug.Log("Flurry: " + eventName + (isTimed ? " (timed)" : string.Empty)); }
}

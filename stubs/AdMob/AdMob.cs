// Stand-in for Prime31's AdMob plug-in: a banner shown or destroyed, and its height while shown.
using System;
using UnityEngine;

public enum AdMobBanner { SmartBanner }
public enum AdMobLocation { BottomCenter }

public static class AdMob
{
	internal static bool bannerShown;
	public static event Action<string> failedToReceiveAdEvent;

	public static void init(string androidPublisherId, string iosPublisherId) { Debug.Log("AdMob: init " + androidPublisherId); }

	public static void createBanner(string androidAdUnitId, string iosAdUnitId, AdMobBanner type, AdMobLocation location)
	{
		bannerShown = true;
		Debug.Log("AdMob: banner shown at " + location);
	}

	public static void destroyBanner()
	{
		bannerShown = false;
		Debug.Log("AdMob: banner destroyed");
	}
}

public static class AdMobAndroid
{
	/// <summary>The banner's height in pixels while one is shown, else 0.</summary>
	public static float getAdViewHeight() { return AdMob.bannerShown ? 100 : 0; }
}

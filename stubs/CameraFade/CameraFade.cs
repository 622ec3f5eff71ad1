// Stand-in for the CameraFade plug-in: a fade over game time that runs its callback when it ends.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	static CameraFade instance;
	readonly List<Fade> fades = new List<Fade>();

	class Fade
	{
		public float endsAt;
		public Action onFinish;
	}

	/// <summary>The screen's fade colour now: the last fade's target.</summary>
	public Color color;

	public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration, float fadeDelay = 0, Action OnFadeFinish = null)
	{
		if (instance == null)
		{
			instance = new GameObject("CameraFade").AddComponent<CameraFade>();
			DontDestroyOnLoad(instance);
		}
		instance.color = isFadeIn ? Color.clear : newScreenOverlayColor;
		instance.fades.Add(new Fade { endsAt = Time.time + fadeDelay + fadeDuration, onFinish = OnFadeFinish });
	}

	void Update()
	{
		foreach (Fade f in fades.ToArray())
			if (Time.time >= f.endsAt - 1e-4f)
			{
				fades.Remove(f);
				if (f.onFinish != null) f.onFinish();
			}
	}
}

// Stand-in for NGUI's tweens: each moves its value from `from` to `to` over `duration` seconds of game
// time after `delay`, then stops (PingPong goes back and forth).
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1, delay;
	/// <summary>Scene wiring: the message sent to eventReceiver when a Once tween ends.</summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	float factor, elapsed;
	bool forward = true;

	public void Reset() { factor = forward ? 0 : 1; elapsed = 0; }

	public void Play(bool forward)
	{
		this.forward = forward;
		enabled = true;
	}

	void Update()
	{
		// The step comes from Time.deltaTime, so this tween slows, speeds up or stops with the
		// time scale, whereas NGUI's UITweener by default ignores the time scale and runs on real
		// time.
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		factor += (forward ? 1 : -1) * (duration > 0 ? Time.deltaTime / duration : 1);
		if (style == Style.Loop && factor > 1) factor -= 1;
		if (style == Style.PingPong && (factor > 1 || factor < 0))
		{
			forward = !forward;
			factor = Mathf.Clamp01(factor);
		}
		Apply(Ease(Mathf.Clamp01(factor)));
		if (style == Style.Once && (factor >= 1 || factor <= 0))
		{
			enabled = false;
			if (eventReceiver != null && callWhenFinished != null) eventReceiver.SendMessage(callWhenFinished, this);
		}
	}

	float Ease(float f)
	{
		switch (method)
		{
			case Method.EaseIn: return 1 - (float)Math.Cos(f * Math.PI / 2);
			case Method.EaseOut: return (float)Math.Sin(f * Math.PI / 2);
			// This is a smoothstep curve, whereas NGUI's EaseInOut is f - sin(2πf)/(2π). Both go
			// from 0 to 1 and are flat at each end, but their shapes in between differ.
			case Method.EaseInOut: return f * f * (3 - 2 * f);
			case Method.BounceIn: return 1 - Bounce(1 - f);
			case Method.BounceOut: return Bounce(f);
			default: return f;
		}
	}

	static float Bounce(float f)
	{
		if (f < 1 / 2.75f) return 7.5625f * f * f;
		if (f < 2 / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
		if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
		f -= 2.625f / 2.75f;
		return 7.5625f * f * f + 0.984375f;
	}

	protected abstract void Apply(float f);
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	protected override void Apply(float f) { transform.localPosition = from + (to - from) * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void Apply(float f) { transform.localScale = from + (to - from) * f; }
}

public class TweenRotation : UITweener
{
	public Vector3 from, to;
	protected override void Apply(float f) { transform.localRotation = Quaternion.Euler(from + (to - from) * f); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	protected override void Apply(float f)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, f);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1, to = 1;

	protected override void Apply(float f) { Alpha = from + (to - from) * f; }

	float Alpha
	{
		get
		{
			UIPanel p = GetComponent<UIPanel>();
			UIWidget w = GetComponent<UIWidget>();
			return p != null ? p.alpha : w != null ? w.color.a : 1;
		}
		set
		{
			UIPanel p = GetComponent<UIPanel>();
			UIWidget w = GetComponent<UIWidget>();
			if (p != null) p.alpha = value;
			else if (w != null) w.color = new Color(w.color.r, w.color.g, w.color.b, value);
		}
	}

	/// <summary>Fades the object's panel or widget from its alpha now to alpha.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
		tween.from = tween.Alpha;
		tween.to = alpha;
		tween.duration = duration;
		tween.delay = 0;
		tween.style = Style.Once;
		tween.Reset();
		tween.Play(true);
		return tween;
	}
}

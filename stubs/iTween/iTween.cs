// Stand-in for the iTween plug-in: ValueTo calls its onupdate method with values from `from` to `to`
// over `time` seconds of game time, ending on `to`.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutQuad }

	float from, to, duration, elapsed;
	EaseType ease;
	GameObject updateTarget;
	string onUpdate;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = System.Convert.ToSingle(args["from"]);
		tween.to = System.Convert.ToSingle(args["to"]);
		tween.duration = System.Convert.ToSingle(args["time"]);
		tween.ease = args["easetype"] is EaseType e ? e : EaseType.linear;
		tween.updateTarget = (GameObject)(args["onupdatetarget"] ?? target);
		tween.onUpdate = (string)args["onupdate"];
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float f = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
		if (ease == EaseType.easeOutQuad) f = f * (2 - f);
		updateTarget.SendMessage(onUpdate, from + (to - from) * f);
		if (elapsed >= duration) Destroy(this);
	}
}

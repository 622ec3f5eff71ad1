// Stand-in for the Loom threading helper: actions queued from any thread run on the main thread in
// the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
	static Loom current;
	static readonly List<Action> queue = new List<Action>();

	public static void Initialize()
	{
		if (current != null) return;
		current = new GameObject("Loom").AddComponent<Loom>();
		DontDestroyOnLoad(current);
	}

	public static void QueueOnMainThread(Action action)
	{
		lock (queue) queue.Add(action);
	}

	/// <summary>Destroyed when the game quits: what was queued never runs.</summary>
	void OnDestroy()
	{
		lock (queue) queue.Clear();
	}

	void Update()
	{
		Action[] actions;
		lock (queue)
		{
			actions = queue.ToArray();
			queue.Clear();
		}
		foreach (Action a in actions) a();
	}
}

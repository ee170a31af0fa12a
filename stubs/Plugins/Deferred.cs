/*
 * Part of the service stand-ins: the SDKs answer asynchronously, as the real ones do, so their callbacks run on the
 * next frame from this hidden runner instead of inside the call that asked for them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
	static PluginCallbacks Runner;
	static readonly Queue<Action> Pending = new Queue<Action>();

	public static void NextFrame(Action _act)
	{
		if (Runner == null)
		{
			Pending.Clear();
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			Runner = go.AddComponent<PluginCallbacks>();
		}
		Pending.Enqueue(_act);
	}

	void Update()
	{
		for (int n = Pending.Count; n > 0; n--)
		{
			Pending.Dequeue()();
		}
	}
}

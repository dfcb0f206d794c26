using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Work handed over from other threads (the move engine's callback) runs here, on the main thread,
/// in the next Update.
/// </summary>
public class DoOnMainThread : MonoBehaviour {

	public static readonly ConcurrentQueue<Action> ExecuteOnMainThread = new ConcurrentQueue<Action>();

	void Update () {
		Action action;
		while (ExecuteOnMainThread.TryDequeue(out action)) {
			action();
		}
	}
}

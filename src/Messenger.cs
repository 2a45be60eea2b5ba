using System;
using System.Collections.Generic;

/// <summary>
/// Global event bus keyed by event name. Listeners are dropped by Cleanup after each level load.
/// </summary>
static public class Messenger {
	private static Dictionary<string, Delegate> _eventTable = new Dictionary<string, Delegate>();

	public static void Broadcast(string eventType) {
		Delegate d;
		if (_eventTable.TryGetValue(eventType, out d)) {
			Callback callback = d as Callback;
			if (callback != null) callback();
		}
	}

	public static void Broadcast<T>(string eventType, T arg) {
		Delegate d;
		if (_eventTable.TryGetValue(eventType, out d)) {
			Callback<T> callback = d as Callback<T>;
			if (callback != null) callback(arg);
		}
	}

	public static void Cleanup() {
		_eventTable.Clear();
	}
}

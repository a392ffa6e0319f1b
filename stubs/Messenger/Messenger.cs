// Stands in for the Advanced C# Messenger: typed listeners per event name, cleared when a scene unloads.
using System;
using System.Collections.Generic;

public class ListenerException : Exception
{
	public ListenerException(string message) : base(message) { }
}

public class BroadcastException : Exception
{
	public BroadcastException(string message) : base(message) { }
}

public static class Messenger
{
	static readonly Dictionary<string, Delegate> s_Listeners = new Dictionary<string, Delegate>();

	static Messenger()
	{
		UnityEngine.Host.SceneUnloading += Cleanup;
	}

	static void Cleanup()
	{
		// Every listener is dropped here, unlike the Advanced C# Messenger, which keeps the events
		// marked permanent across a scene change.
		s_Listeners.Clear();
	}

	public static void AddListener(string eventType, Callback handler) { Add(eventType, handler); }
	public static void AddListener<T>(string eventType, Callback<T> handler) { Add(eventType, handler); }
	public static void AddListener<T, U>(string eventType, Callback<T, U> handler) { Add(eventType, handler); }
	public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler) { Add(eventType, handler); }

	public static void RemoveListener(string eventType, Callback handler) { Remove(eventType, handler); }
	public static void RemoveListener<T>(string eventType, Callback<T> handler) { Remove(eventType, handler); }
	public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler) { Remove(eventType, handler); }
	public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler) { Remove(eventType, handler); }

	public static void Broadcast(string eventType)
	{
		Callback c = Listeners<Callback>(eventType);
		if (c != null) c();
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Callback<T> c = Listeners<Callback<T>>(eventType);
		if (c != null) c(arg1);
	}

	public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
	{
		Callback<T, U> c = Listeners<Callback<T, U>>(eventType);
		if (c != null) c(arg1, arg2);
	}

	public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
	{
		Callback<T, U, V> c = Listeners<Callback<T, U, V>>(eventType);
		if (c != null) c(arg1, arg2, arg3);
	}

	static void Add(string eventType, Delegate handler)
	{
		Delegate d;
		s_Listeners.TryGetValue(eventType, out d);
		if (d != null && d.GetType() != handler.GetType())
			throw new ListenerException("Event " + eventType + " has listeners of type " + d.GetType() + ", cannot add one of type " + handler.GetType());
		s_Listeners[eventType] = Delegate.Combine(d, handler);
	}

	static void Remove(string eventType, Delegate handler)
	{
		Delegate d;
		// Removing a listener from an event with none returns quietly in this stub, unlike the
		// Advanced C# Messenger, which throws a ListenerException for an event type it does not
		// know.
		if (!s_Listeners.TryGetValue(eventType, out d)) return;
		if (d.GetType() != handler.GetType())
			throw new ListenerException("Event " + eventType + " has listeners of type " + d.GetType() + ", cannot remove one of type " + handler.GetType());
		d = Delegate.Remove(d, handler);
		if (d == null) s_Listeners.Remove(eventType);
		else s_Listeners[eventType] = d;
	}

	// The listeners of an event (null when none); a payload shape other than theirs throws.
	static T Listeners<T>(string eventType) where T : Delegate
	{
		Delegate d;
		if (!s_Listeners.TryGetValue(eventType, out d)) return null;
		T c = d as T;
		if (c == null)
			throw new BroadcastException("Event " + eventType + " has listeners of type " + d.GetType() + ", broadcast as " + typeof(T));
		return c;
	}
}

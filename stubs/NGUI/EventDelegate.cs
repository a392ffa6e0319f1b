// Stand-in for NGUI's EventDelegate: a callback kept in a list and run when the widget fires the list.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	// Runs the callback unless its owner (a Unity object) was destroyed; true if it ran.
	public bool Execute()
	{
		if (mCallback == null) return false;
		UnityEngine.Object owner = mCallback.Target as UnityEngine.Object;
		if (mCallback.Target is UnityEngine.Object && owner == null) return false;
		mCallback();
		return true;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null || callback == null) return null;
		foreach (EventDelegate d in list)
			if (d.mCallback == callback) return d;
		EventDelegate ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; i++)
			if (list[i] != null) list[i].Execute();
	}
}

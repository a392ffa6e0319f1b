// Stand-ins for NGUI's UIToggle (checkbox / radio button with groups) and UIToggledObjects (objects shown while the toggle on the same object is on).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> mList = new List<UIToggle>();

	// Toggles of the same non-zero group are exclusive: turning one on turns the others off.
	public int group;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[System.NonSerialized] bool mStarted;
	[System.NonSerialized] bool mIsActive;

	// Before Start this is startsActive; a grouped toggle can only be turned off by another one turning
	// on.
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value) Set(value);
		}
	}

	// The enabled, live toggle of the group that is on, or null.
	public static UIToggle GetActiveToggle(int group)
	{
		mList.RemoveAll(t => t == null);
		foreach (UIToggle t in mList)
			if (t.group == group && t.value) return t;
		return null;
	}

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }

	void OnDisable() { mList.Remove(this); }

	void Start()
	{
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive);
	}

	void OnClick() { if (enabled) value = !value; }

	void Set(bool state)
	{
		if (!mStarted) { mIsActive = state; startsActive = state; return; }
		if (mIsActive == state) return;
		if (state && group != 0)
			foreach (UIToggle t in mList.ToArray())
				if (t != this && t != null && t.group == group) t.Set(false);
		mIsActive = state;
		EventDelegate.Execute(onChange);
		foreach (UIToggledObjects o in GetComponents<UIToggledObjects>()) o.Toggle(state);
	}
}

public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();

	// Called by the UIToggle on this object when its value changes (also at its Start).
	internal void Toggle(bool value)
	{
		if (!enabled) return;
		foreach (GameObject go in activate)
			if (go != null) go.SetActive(value);
	}
}

// Stand-ins for NGUI's UIButtonColor and UIButton: the button state and the onClick list run when the button gets OnClick.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	[System.NonSerialized] State mState;

	public State state { get { return mState; } set { SetState(value, false); } }

	// No colours are tweened here, so immediate makes no difference.
	public void SetState(State state, bool immediate)
	{
		mState = state;
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	// Enabled while the component and its collider (if any) are; setting it switches the collider
	// (or the component when there is none) and the state.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider c = collider;
			return c == null || c.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider c = collider;
			if (c != null) c.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

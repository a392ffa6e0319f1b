// Stand-ins for NGUI's UIButtonColor and UIButton: the button state (the target widget takes the disabled colour while disabled) and the onClick list run when the button gets OnClick.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	[System.NonSerialized] Color mDefaultColor;
	[System.NonSerialized] bool mHasDefault;
	[System.NonSerialized] State mState;

	public State state { get { return mState; } set { SetState(value, false); } }

	// Colours change at once here, so immediate makes no difference.
	public void SetState(State state, bool immediate)
	{
		mState = state;
		UIWidget w = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>();
		if (w == null) return;
		if (!mHasDefault) { mHasDefault = true; mDefaultColor = w.color; }
		w.color = state == State.Disabled ? disabledColor : mDefaultColor;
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

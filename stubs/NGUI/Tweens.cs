// Stand-ins for NGUI's tweens: UITweener runs from 0 to 1 (or back) over duration after delay, in Update, enabled while playing; TweenPosition/TweenScale/TweenRotation/TweenAlpha apply from -> to to the transform's local position / scale / rotation or the UIWidget/UIPanel alpha.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	// Unscaled time, as NGUI, so UI tweens run while the game is paused.
	public bool ignoreTimeScale = true;
	[System.NonSerialized] bool mStarted;
	[System.NonSerialized] bool mReverse;
	[System.NonSerialized] float mFactor;
	[System.NonSerialized] float mWait;

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	void Play(bool forward)
	{
		mReverse = !forward;
		enabled = true;
		Update();
	}

	// Back to the start of the current direction (from when forward), waiting the delay again.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mReverse ? 1f : 0f;
		OnUpdate(mFactor);
	}

	protected void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted) { mStarted = true; mWait = delay; }
		if (mWait > 0f) { mWait -= dt; return; }
		float step = duration > 0f ? dt / duration : 1000f;
		mFactor += mReverse ? -step : step;
		if (style == Style.Loop && (mFactor > 1f || mFactor < 0f)) mFactor -= (float)System.Math.Floor(mFactor);
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mReverse = !mReverse;
		}
		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor);
			enabled = false;
		}
		else OnUpdate(mFactor);
	}

	// Applies the tween at factor f (0 = from, 1 = to).
	protected abstract void OnUpdate(float f);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float f) { value = from * (1f - f) + to * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float f) { transform.localScale = from * (1f - f) + to * f; }
}

public class TweenRotation : UITweener
{
	// Euler angles.
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float f)
	{
		Vector3 e = from * (1f - f) + to * f;
		transform.localRotation = Quaternion.Euler(e.x, e.y, e.z);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float f)
	{
		UIRect r = GetComponent<UIRect>();
		if (r != null) r.alpha = from * (1f - f) + to * f;
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple script that will play some idle animations, and play random break animations if clicked on.
/// </summary>

public class PlayModelIdleAnimations : MonoBehaviour
{
	Animation mAnim;
	AnimationClip mIdle;
	float mNextBreak = 0;
	int mLastIndex = 0;

	List<AnimationClip> mBreaks = new List<AnimationClip>();

	/// <summary>
	/// Break clips are gathered in animation order up to the idle clip, which is put first.
	/// </summary>
	void Awake ()
	{
		mAnim = GetComponentInChildren<Animation>();

		if (mAnim == null)
		{
			Debug.LogWarning(NGUITools.GetHierarchy(gameObject) + " has no Animation component");
			Destroy(this);
		}
		else
		{
			mAnim.wrapMode = WrapMode.Loop;
			// Grab the break animations up to and including the idle one
			foreach (AnimationState state in mAnim)
			{
				// The idle clip is the one named exactly "shopping"; clips after it are never
				// collected.
				if (state.clip.name == "shopping")
				{
					state.layer = 0;
					mIdle = state.clip;
					mAnim.Play(mIdle.name);
					mBreaks.Insert(0, state.clip);
					break;
				}
				else if (state.clip.name.StartsWith("shopping"))
				{
					state.layer = 1;
					mBreaks.Add(state.clip);
				}
			}

			// No need for this script after all
			if (mBreaks.Count == 0) Destroy(this);
		}
	}

	/// <summary>
	/// mBreaks[0] is the idle clip.
	/// </summary>
	void OnEnable() { mAnim.CrossFade(mBreaks[0].name); }

	void OnClick ()
	{
		if (mBreaks.Count == 2)
		{
			// There is one idle and one break animation
			AnimationClip ac = mBreaks[1];
			// Queues the return 0.3 s before the clip ends so the crossfade overlaps its tail.
			mNextBreak = ac.length - 0.3f;
			mAnim.CrossFade(ac.name);
		}
		else
		{
			// Randomize
			int index = Random.Range(1, mBreaks.Count - 1);

			// Didn't change? Increment
			if (mLastIndex == index)
			{
				// Wraps to 0 past the end, which can pick mBreaks[0].
				if (++index >= mBreaks.Count)
					index = 0;
			}

			// Cache the selection
			mLastIndex = index;

			// Play this break
			AnimationClip ac = mBreaks[index];
			mNextBreak = ac.length - 0.3f;
			mAnim.CrossFade(ac.name);
		}
	}

	void Update ()
	{
		// Return to idle animation when done with the break
		if (mNextBreak > 0f)
		{
			mNextBreak -= Time.deltaTime;

			if (mNextBreak <= 0f)
				mAnim.CrossFade(mBreaks[0].name);
		}
	}
}

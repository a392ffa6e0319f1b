/*
 * Frame-by-frame sprite animation. Sprite names are Prefix plus a frame number, swapped every
 * secondsToWait seconds by a coroutine. At the end it loops or hides the sprite.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UISprite))]
public class NGUISpriteAnimation : MonoBehaviour {
	public float secondsToWait;
	public bool isLoop;
	public bool isPlayOnAwake;
	public string Prefix;
	public int StartFrame;
	public int EndFrame;
	
	UISprite Sprite;
	int currentFrame;
	
	/// <summary>
	/// Runs on each enable, so reactivating the object restarts the animation or hides the sprite.
	/// </summary>
	void OnEnable() {
		Sprite = GetComponent<UISprite>();
		if(isPlayOnAwake) {
			StartAnimation();
		}
		else {
			Sprite.enabled = false;
		}
	}
	
	public void StartAnimation() {
		currentFrame = StartFrame;
		Sprite.enabled = true;
		Sprite.spriteName = Prefix + currentFrame;
		// Started by name so that StopAnimation can stop it by the same name.
		StartCoroutine("Animate");
	}
	
	public void StopAnimation() {
		Sprite.enabled = false;
		StopCoroutine("Animate");
	}
	
	IEnumerator Animate() {
		bool stop = false;
		while(!stop) {
			// Only frames StartFrame to EndFrame − 1 are shown. Example: with 1 and 4, the names
			// run Prefix1, Prefix2, Prefix3, then it loops or hides.
			if(currentFrame >= EndFrame) {
				if(!isLoop) {
					stop = true;
					Sprite.enabled = false;
				}
				currentFrame = StartFrame;
				Sprite.spriteName = Prefix + currentFrame;
			}
			if(!stop) {
				Sprite.spriteName = Prefix + currentFrame;
				currentFrame++;
				yield return new WaitForSeconds(secondsToWait);
			}
		}
	}
}

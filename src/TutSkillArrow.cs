/*
 * Tutorial arrow kept only in the scene with order 1. It starts hidden and destroys itself once it
 * is enabled and the player enters PreSkill.
 */
using UnityEngine;

public class TutSkillArrow : MonoSingleton<TutSkillArrow> {

	[HideInInspector]
	public bool isEnable;
	
	void Start () {
		if (ModelScene.Scene.Order != 1) {
			Destroy(gameObject);
		} else {
			Enable(false);
		}
	}
	
	void Update () {
		if (isEnable) {
			if (MonoSingleton<GameScene>.Instance.getPlayer.CState == CharState.PreSkill) {
				Destroy(gameObject);
			}
		}
	}
	
	/// <summary>
	/// Showing or hiding the sprite also switches the PreSkill check in Update on or off.
	/// </summary>
	public void Enable(bool value) {
		isEnable = value;
		GetComponent<UISprite>().enabled = value;
	}
}

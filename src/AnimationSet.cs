/*
 * Applies per-clip speed, layer and mixing settings, edited in the Unity inspector, to an
 * Animation component. SetAnimations must run before Animate, which cross-fades to a named state.
 */
using UnityEngine;

[System.Serializable]
public class AnimationSet
{
	public enum AnimationType
	{
		Idle,
		Move,
		Action,
		Impairment,
		Death,
		Other
	}
	
	[System.Serializable]
	public class AnimationData{
		[SerializeField]
		public string name = string.Empty;
		[SerializeField]
		public AnimationType type = AnimationType.Other;
		[SerializeField]
		public int layer = 0;
		[SerializeField]
		public float speed = 1;
		[SerializeField]
		public Transform mixingTransform;
	}
	
	public AnimationData[] animations;
	
	Animation animation = null;
	
	public bool automaticLayer = true;
		
	public void SetAnimations(Animation _animation)
	{
		this.animation = _animation;
	
		foreach( AnimationData data in animations){
			// Entries whose name has no matching state in the Animation are skipped.
			if(animation[data.name]){
				animation[data.name].speed = data.speed;
				// With automaticLayer on and a type other than Other, the layer is the type's
				// position in the enum, so Action gets layer 2. Otherwise the stored layer is
				// used.
				animation[data.name].layer = (int)(automaticLayer && data.type != AnimationType.Other ? data.type : (AnimationType)data.layer);
				if(data.mixingTransform != null){
					animation[data.name].AddMixingTransform(data.mixingTransform);
				}
				
			}
		}
	}
	
	public void Animate(string animationName = "" ){
		// The cross-fade happens only when a state of that name exists.
		if(animation[animationName]){
			animation.CrossFade(animationName);
		}
	}
}

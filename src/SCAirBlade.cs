/*
 * Launches a projectile effect from the user toward the target and leaves a ground mark at the
 * target's spot. Generate builds the mark effect once and keeps its starting rotation. Prepare
 * freezes movement while aiming. Activate locks the facing toward the target, plays the action,
 * places both effects and starts ReleaseAirBlade. ReleaseAirBlade steps the main effect along
 * m_SkillDirection until the skill duration runs out, then parks it at m_FarAwayPosition.
 */
using UnityEngine;
using System.Collections;

public class SCAirBlade : PlayerSkillComponent
{
	private ParticleSystem m_Eff;
	private Quaternion m_SubQuaternion;
	private AnimationPlane m_SubAni;
	
	public override void Generate()
	{
		base.Generate();
		m_Eff = m_MainEffect.GetComponent<ParticleSystem>();
		m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/ABground", typeof(Transform))) as Transform;
		m_SubEffect.parent = transform;
		// The prefab's own rotation is stored so Activate can combine it with the user's current
		// rotation on each cast instead of adding to the last cast's rotation.
		m_SubQuaternion = m_SubEffect.rotation;
		m_SubAni = m_SubEffect.GetComponent<AnimationPlane>();
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override void Activate()
	{
		base.Activate();
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.facingDirection = m_SkillDirection;
		motor.Freeze();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		
		m_MainEffect.localPosition = user.m_Transform.localPosition;
		m_MainEffect.SetPositionY(1);
		m_MainEffect.rotation = user.m_Transform.rotation * m_OriginalQuaternion;
		
		Vector3 markPosition = m_TargetObj.position;
		markPosition.y = 0.1f;
		m_SubEffect.localPosition = markPosition;
		m_SubEffect.rotation = user.m_Transform.rotation * m_SubQuaternion;
		m_Eff.Play();
		m_SubAni.StartAnimation();
		StartCoroutine(ReleaseAirBlade(0.6f, m_Data.SkillDuration));
	}
	
	IEnumerator ReleaseAirBlade(float distance, float duration) 
	{
		while (duration >= 0)
		{
			// Moves 0.6 units per step. For example, with a fixedDeltaTime of 0.02 and a duration
			// of 1, the loop runs about 50 times and covers roughly 30 units.
			m_MainEffect.localPosition += m_SkillDirection * distance;
			yield return new WaitForSeconds(Time.fixedDeltaTime);
			duration -= Time.fixedDeltaTime;
		}
		m_MainEffect.localPosition = m_FarAwayPosition;
	}
}

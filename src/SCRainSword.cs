/*
 * Moves the user toward the target for the animation length. Then it drops the effect from 20
 * units above the user, shakes the camera and damages targets within 5 units of the target object.
 * The effect is parked at m_FarAwayPosition again two seconds after the strike.
 */
using UnityEngine;
using System.Collections;

public class SCRainSword : PlayerSkillComponent
{
	private ParticleSystem m_mEff;
	
	public override void Generate()
	{
		base.Generate();
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_mEff = m_MainEffect.GetComponent<ParticleSystem>();
	}
	
	public override void Activate()
	{
		user.EnableController = true;
		user.DoAction(m_SkillName, WrapMode.Once);
		// Stores the direction on the user so the following Move uses it.
		user.CurrentDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		user.Move(user.CurrentDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult, true);
		StartCoroutine(Strike(GetDuration()));
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
	
	IEnumerator Strike(float delay)
	{
		yield return new WaitForSeconds(delay);
		var tmp = user.CurrentPosition;
		tmp.y = 20;
		m_MainEffect.localPosition = tmp;
		m_mEff.Play();
		
		MonoSingleton<CamShake>.Instance.DoShake();
		
		// base.Activate runs at impact, after the delay, not when the skill starts.
		base.Activate();
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null && !targets[i].isInvulnerable)
			{
				// Squared radius 25 is measured from the target object, not from the user.
				if ((m_TargetObj.position - targets[i].m_Transform.localPosition).sqrMagnitude <= 25)
				{
					DamageSystem.PlayerDealDamage(user, targets[i]);
					targets[i].Break(m_TargetObj.position);
				}
			}
		}
		
		yield return new WaitForSeconds(2);
		m_MainEffect.localPosition = m_FarAwayPosition;
	}
}

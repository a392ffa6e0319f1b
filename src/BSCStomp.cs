/*
 * After the skill duration, plays a ground effect 2.5 units in front of the boss and shakes the
 * camera. It then damages living players within 5 units of the effect and breaks each hit player
 * with probability m_BreakRate.
 */
using UnityEngine;
using System.Collections;

public class BSCStomp : BossSkillComponent
{
	/// <summary>
	/// This value can be set in the Inspector. At 1, every hit player is broken, because
	/// Random.Range(0f, 1f) never exceeds 1.
	/// </summary>
	public float m_BreakRate = 1f;
	private ParticleSystem m_Eff;
	
	public override void Generate()
	{
		base.Generate();
		m_Eff = m_MainEffect.particleSystem;
	}
	
	public override void Activate()
	{
		base.Activate();
		motor.m_Rigidbody.isKinematic = true;
		user.DoAction(m_SkillName, WrapMode.Once, true);
        StartCoroutine(EarthBreak(25f));
    }

	private IEnumerator EarthBreak(float range)
	{
		yield return new WaitForSeconds(GetDuration());
		m_MainEffect.localPosition = user.CurrentPosition + user.m_Transform.forward * 2.5f;
		m_MainEffect.SetPositionY(0.01f);
		m_Eff.Play();
		CamShake.Instance.DoShake();
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// 25 is 5 squared, and the distance is measured from the effect, not from the
				// boss.
				if ((m_MainEffect.localPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < range)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					if (Random.Range(0f, 1f) <= m_BreakRate)
					{
						Global.m_Players[i].Break(user.m_Transform.localPosition);
					}
				}
			}
		}
	}
}

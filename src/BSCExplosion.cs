/*
 * A blast centred on the boss. The effect is parented to the boss, and Activate makes the
 * rigidbody kinematic, loops the animation, plays the particles and at once damages every living
 * player in range. Each hit player may be broken, and the camera shakes.
 */
using UnityEngine;

public class BSCExplosion : BossSkillComponent
{
	private ParticleSystem m_Eff;

	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.m_Transform;
		m_MainEffect.localPosition = Vector3.zero;
		m_Eff = m_MainEffect.particleSystem;
	}

	public override void Activate()
	{
		base.Activate();
		motor.m_Rigidbody.isKinematic = true;
		user.DoAction(m_SkillName, WrapMode.Loop, false);
		m_Eff.Play();
		// 100 is compared with a squared distance, so the radius is 10 units.
		Explosion(100f);
	}

	private void Explosion(float range)
	{
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				if ((user.CurrentPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < range)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					if (Random.Range(0f, 1f) <= user.GetBossSetting().Break)
					{
						Global.m_Players[i].Break(user.m_Transform.localPosition);
					}
				}
			}
		}
		CamShake.Instance.DoShake();
	}
}

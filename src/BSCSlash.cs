/*
 * A ground wave combined with a stomp crack. Generate also loads a "Stomp" prefab as the
 * sub-effect and gives the main effect's EwpProjectile its user. Activate starts Release, which
 * waits for the skill duration and then hits players near the weapon's ground point through
 * EarthBreak. Release then slides the wave forward every physics step for one second before
 * parking both effects.
 */
using UnityEngine;
using System.Collections;

public class BSCSlash : BossSkillComponent
{
	private ParticleSystem m_MainEffParticle;
	private ParticleSystem m_SubEffAni;

	public override void Generate()
	{
		base.Generate();
		m_MainEffParticle = m_MainEffect.particleSystem;
		m_MainEffect.GetComponent<EwpProjectile>().user = user;
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "BossSkills/Stomp", typeof(Transform))) as Transform;
		m_SubEffect.localPosition = m_FarAwayPosition;
		m_SubEffAni = m_SubEffect.particleSystem;
	}

	public override void Activate()
	{
		base.Activate();
		motor.m_Rigidbody.isKinematic = true;
		user.DoAction(m_SkillName, WrapMode.ClampForever, true);
		// The weapon's position is captured at Activate, with Y zeroed, before the wait, so the
		// hit point does not follow later animation.
		StartCoroutine(Release(1f, new Vector3(user.weapon.position.x, 0, user.weapon.position.z)));
	}

	private IEnumerator Release(float time, Vector3 initPos)
	{
		yield return new WaitForSeconds(GetDuration());
		// The wave starts 3 units ahead, rotated by the boss rotation combined with the effect's
		// original rotation.
		m_MainEffect.localPosition = initPos + user.m_Transform.forward * 3;
		m_MainEffect.rotation = user.m_Transform.rotation * m_OriginalQuaternion;
		m_MainEffParticle.Play();
		EarthBreak(initPos, user.GetBossSetting().Break, 25f);
		// initPos is reused as the step for each physics update: a third of the forward vector.
		// With a 0.02 s fixed step, one second is 50 steps, about 16.7 units.
		initPos = user.m_Transform.forward / 3f;
		while (time > 0)
		{
			m_MainEffect.Move(initPos, true);
			// The countdown subtracts fixedDeltaTime once per WaitForFixedUpdate, so it lasts
			// about one second whatever the fixed step is.
			time -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_MainEffParticle.Stop();
		m_SubEffect.localPosition = m_FarAwayPosition;
	}

	private void EarthBreak(Vector3 initPos, float pBreak, float range)
	{
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// 25 is 5 squared, so the radius is 5 units around the captured point.
				if ((initPos - Global.m_Players[i].CurrentPosition).sqrMagnitude < range)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					if (Random.Range(0f, 1f) <= pBreak)
					{
						Global.m_Players[i].Break(user.m_Transform.localPosition);
					}
				}
			}
		}
		CamShake.Instance.DoShake();
		// The crack appears 2.2 units ahead of the hit point.
		m_SubEffect.localPosition = initPos + user.m_Transform.forward * 2.2f;
		m_SubEffect.SetPositionY(0.01f);
		m_SubEffAni.Play();
	}
}

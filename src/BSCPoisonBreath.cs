/*
 * A breath attack in a cone. Between Prepare and Activate, Update moves the boss toward its player
 * every frame while its movement is frozen. Activate stops that tracking, plays the effect and
 * starts Spray. Every 0.15 s for the skill's duration, Spray damages living players within 10
 * units whose direction is within 17 degrees of the effect's forward axis. It then poisons those
 * players if their HP changed and they are still alive.
 */
using UnityEngine;
using System.Collections;

public class BSCPoisonBreath : BossSkillComponent
{
	private ParticleSystem m_Eff;
	private bool track;

	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.weapon;
		// The effect starts 1.5 units in front of the weapon.
		m_MainEffect.position = (user.weapon.position + user.m_Transform.forward * 1.5f);
		m_Eff = m_MainEffect.particleSystem;
	}

	public override void Prepare()
	{
		base.Prepare();
		motor.m_Rigidbody.isKinematic = false;
		motor.FreezeMovement();
		// Update reads this flag, so tracking lasts only from Prepare until Activate or
		// Deactivate.
		track = true;
	}

	public override void Activate()
	{
		base.Activate();
		track = false;
		user.DoAction(m_SkillName, WrapMode.ClampForever, true);
		motor.m_Rigidbody.isKinematic = true;
		m_Eff.Play();
		StartCoroutine(Spray());
	}

	public override void Deactivate()
	{
		base.Deactivate();
		track = false;
		m_Eff.Stop();
	}

	private void Update()
	{
		if (track)
		{
			user.Move(user.m_Player.transform.localPosition - user.CurrentPosition, 0f, true, Vector3.zero);
		}
	}

	private IEnumerator Spray()
	{
		float duration = GetDuration();
		while (duration > 0f)
		{
			// The wait comes before each check, so the first damage tick lands 0.15 s after
			// Activate.
			yield return new WaitForSeconds(0.15f);
			duration -= 0.15f;
			for (int i = 0; i < Global.m_Players.Count; i++)
			{
				if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
				{
					if ((user.CurrentPosition - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude <= 100f)
					{
						// An angle limit of 17 degrees on each side makes the cone 34 degrees
						// wide.
						if (Vector3.Angle(Global.m_Players[i].m_Transform.localPosition - user.m_Transform.localPosition, m_MainEffect.forward) < 17f)
						{
							Global.m_Players[i].ApplyDamage(user.CalculateDamage());
							// Poison applies only when the hit actually changed HP and did not
							// kill the player.
							if (Global.m_Players[i].QuantityOfHpChange != 0 && Global.m_Players[i].CState != CharState.Dead)
							{
								StatusManagerSystem.Instance.InfectPoison(Global.m_Players[i], 5f, 0.02f);
							}
						}
					}
				}
			}
		}
	}
}

/*
 * The boss flies up, follows its player during preparation and then drops a volley of spears in
 * front of itself. Activate moves the main effect 7.7 units ahead and starts the PrefabGenerator
 * spawn and the particle effect. Strike waits one animation length and then damages players near
 * the effect. Deactivate starts Land, which ends flight halfway through the "post-" animation. The
 * duration is fixed at 1 s.
 */
using UnityEngine;
using System.Collections;

public class BSCRainOfSpear : BossSkillComponent
{
	private PrefabGenerator m_Generator;
	private ParticleSystem m_Eff;
	private bool track;

	public override void Generate()
	{
		base.Generate();
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_Generator = m_MainEffect.GetComponent<PrefabGenerator>();
		// The prefab must carry a PrefabGenerator on its root and a particle system on its first
		// child.
		m_Eff = m_MainEffect.GetChild(0).particleSystem;
	}

	public override void Prepare()
	{
		base.Prepare();
		user.Fly(true);
		motor.m_Rigidbody.isKinematic = false;
		motor.FreezeMovement();
		track = true;
	}
	
	public override void Activate()
	{
		base.Activate();
		track = false;
		motor.m_Rigidbody.isKinematic = true;
		user.DoAction(m_SkillName, WrapMode.ClampForever, false);
		// The generator's spears are children of this effect, so their random local positions are
		// spread around this point.
		m_MainEffect.localPosition = user.m_Transform.localPosition + user.m_Transform.forward * 7.7f;
		m_Generator.Generate();
		m_Eff.Play();
        StartCoroutine(Strike());
    }

	public override void Deactivate()
	{
		base.Deactivate();
		track = false;
		StartCoroutine(Land());
	}

	public override float GetDuration()
	{
		return 1f;
	}

	private void Update()
	{
		if (track)
		{
			user.Move(user.m_Player.transform.localPosition - user.CurrentPosition, 0f, true, Vector3.zero);
		}
	}

	private IEnumerator Strike()
	{
		// The wait matches the skill animation's length, so the damage lands when the animation
		// ends.
		yield return new WaitForSeconds(user.m_Animation[m_SkillName].length);
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// A squared distance under 12 gives a radius of about 3.46 units.
				if ((m_MainEffect.localPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < 12)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					// Here the break chance comes from GetSetting rather than GetBossSetting.
					if (Random.Range(0f, 1f) <= user.GetSetting().Break)
					{
						Global.m_Players[i].Break(user.m_Transform.localPosition);
					}
				}
			}
		}
	}

	public IEnumerator Land()
	{
		// This needs an animation named "post-" plus the skill name, and flight ends after half of
		// that animation's length.
		yield return new WaitForSeconds(user.m_Animation["post-" + m_SkillName].length / 2f);
		user.Fly(false);
	}
}

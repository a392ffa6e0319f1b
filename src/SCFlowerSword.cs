/*
 * Spins a damaging area around the user while the controller stays enabled. Activate starts a
 * looping action, the particles and the audio. The Tornado coroutine hits every vulnerable target
 * within about 2.24 units every half second until the skill duration is spent. Deactivate zeroes
 * _duration, which ends the loop at its next check.
 */
using UnityEngine;
using System.Collections;

public class SCFlowerSword : PlayerSkillComponent
{
	private float _duration;
	private ParticleSystem m_Eff;
	
	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.m_Transform;
		m_MainEffect.localPosition = Vector3.zero;
		m_MainEffect.SetPositionY(1.7f);
		m_Eff = m_MainEffect.GetComponent<ParticleSystem>();
		// The particle lifetime is set to the skill duration, so the effect lasts as long as the
		// damage ticks.
		m_Eff.startLifetime = m_Data.SkillDuration;
	}
	
	public override void Activate()
	{
		user.EnableController = true;
		user.DoAction(m_SkillName, WrapMode.Loop);
		m_Eff.Play();
		
		user.m_Audio.clip = m_MainAudio;
		user.m_Audio.loop = true;
		user.m_Audio.Play();
		
		StartCoroutine(Tornado());
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		_duration = 0;
		m_Eff.Stop();
		m_Eff.Clear();
	}
	
	IEnumerator Tornado()
	{
		_duration = m_Data.SkillDuration;
		while (_duration > 0)
		{
			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] != null && !targets[i].isInvulnerable)
				{
					if ((user.m_Transform.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 5)
					{
						DamageSystem.PlayerDealDamage(user, targets[i]);
						targets[i].Break(user.m_Transform.localPosition);
					}
				}
			}
			// For example, a duration of 3 gives six ticks, at 3, 2.5, 2, 1.5, 1 and 0.5
			// remaining.
			yield return new WaitForSeconds(0.5f);
			_duration -= 0.5f;
		}
		
		m_Eff.Stop();
		m_Eff.Clear();
		
		user.m_Audio.Stop();
		user.m_Audio.loop = false;
		user.m_Audio.clip = null;
	}
}

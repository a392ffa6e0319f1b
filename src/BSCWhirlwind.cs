/*
 * A spinning charge. Activate makes the rigidbody non-kinematic with rotation frozen, enables the
 * controller, plays the effect and starts Whirlwind. Whirlwind sets _duration and damages living
 * players within 4 units every 0.25 s. While _duration is positive, Update keeps moving the boss
 * along its current direction, so movement ends when the countdown does.
 */
using UnityEngine;
using System.Collections;

public class BSCWhirlwind : BossSkillComponent
{
	private ParticleSystem m_Eff;
	/// <summary>
	/// This countdown is shared by Update and Whirlwind. It starts at 0, so Update does nothing
	/// until Activate runs.
	/// </summary>
	private float _duration = 0f;

	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.m_Transform;
		m_MainEffect.localPosition = new Vector3(0.5f, 2f, 0f);
		m_Eff = m_MainEffect.particleSystem;
	}
	
	public override void Activate()
	{
		base.Activate();
		motor.m_Rigidbody.isKinematic = false;
		motor.FreezeRotation();
		user.EnableController = true;
		user.DoAction(m_SkillName, WrapMode.Once, false);
		m_Eff.Play();
		StartCoroutine(Whirlwind());
	}

	public override void Deactivate()
	{
		base.Deactivate();
		motor.m_Rigidbody.isKinematic = true;
		user.EnableController = false;
		m_Eff.Stop();
		m_Eff.Clear();
	}

	private void Update()
	{
		if (_duration > 0f)
		{
			// The speed is run speed times SpeedMovement.
			user.Move(user.CurrentDirection, user.GetSetting().SpeedRun * m_Data.SpeedMovement, false);
		}
	}

	private IEnumerator Whirlwind()
	{
		_duration = GetDuration();
		// Damage is checked before each wait, so the first hit is immediate. A duration of 1 gives
		// hits at 0, 0.25, 0.5 and 0.75 s, which is four hits.
		while (_duration > 0)
		{
			for (int i = 0; i < Global.m_Players.Count; i++)
			{
				if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
				{
					// 16 is 4 squared, so the radius is 4 units.
					if ((user.CurrentPosition - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude <= 16f)
					{
						Global.m_Players[i].ApplyDamage(user.CalculateDamage());
						if (Random.Range(0f, 1f) <= user.GetSetting().Break)
						{
							Global.m_Players[i].Break(user.m_Transform.localPosition);
						}
					}
				}
			}
			yield return new WaitForSeconds(0.25f);
			_duration -= 0.25f;
		}
	}
}

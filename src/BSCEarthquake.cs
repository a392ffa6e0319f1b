/*
 * Places pillar effects at random spots around the boss every 0.7 s for the skill's duration. Each
 * spot explodes one second after it appears, damaging players within 2.5 units and possibly
 * breaking them. Generate builds a pool of five pillars under this component instead of calling
 * base.Generate. Quake cycles through the pool, so a sixth pillar reuses slot 0.
 */
using UnityEngine;
using System.Collections;

public class BSCEarthquake : BossSkillComponent
{
	/// <summary>
	/// The Y value stays at 0.1. X and Z are overwritten on each step, and Explode still gets its
	/// own copy because Vector3 is a struct.
	/// </summary>
	private Vector3 m_Target = new Vector3(0, 0.1f, 0);
	private ParticleSystem[] m_Pillars;
	private Transform[] m_Trans;

	public override void Generate()
	{
		m_SkillName = m_Data.Name.ConvertName();
		m_Pillars = new ParticleSystem[5];
		m_Trans = new Transform[5];
		for (int i = 0; i < m_Pillars.Length; i++)
		{
			m_Pillars[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "BossSkills/" + m_SkillName, typeof(ParticleSystem))) as ParticleSystem;
			m_Trans[i] = m_Pillars[i].transform;
			m_Trans[i].localPosition = m_FarAwayPosition;
			m_Trans[i].parent = transform;
		}
	}

	public override void Activate()
	{
		base.Activate();
		motor.Freeze();
		user.DoAction(m_SkillName, WrapMode.Loop, false);
		StartCoroutine(Quake());
	}

	public override float GetDuration()
	{
		return m_Data.Duration;
	}

	private IEnumerator Quake()
	{
		// For example, a duration of 2 gives pillars at 2, 1.3 and 0.6 remaining, which is three
		// pillars.
		float duration = GetDuration();
		int index = 0;
		while (duration > 0)
		{
			// The integer overload of Random.Range excludes its maximum, so the offsets run from
			// -9 to 8.
			m_Target.x = user.CurrentPosition.x + Random.Range(-9, 9);
			m_Target.z = user.CurrentPosition.z + Random.Range(-9, 9);
			m_Trans[index].localPosition = m_Target;
			m_Pillars[index].Play();
			index++;
			if (index >= m_Pillars.Length) index = 0;
			StartCoroutine(Explode(m_Target));
			yield return new WaitForSeconds(0.7f);
			duration -= 0.7f;
		}
		// This wait leaves time for the last Explode, which fires one second after its pillar,
		// before every pillar is stopped and parked.
		yield return new WaitForSeconds(3f);
		for (int i = 0; i < m_Pillars.Length; i++)
		{
			m_Trans[i].localPosition = m_FarAwayPosition;
			m_Pillars[i].Stop();
		}
	}

	private IEnumerator Explode(Vector3 pos)
	{
		yield return new WaitForSeconds(1f);
		base.Activate();
		CamShake.Instance.DoShake();
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// 6.25 is 2.5 squared, so the radius is 2.5 units.
				if ((pos - Global.m_Players[i].CurrentPosition).sqrMagnitude < 6.25f)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					// Break acts as a probability: 1 breaks every hit player, and 0.3 breaks about
					// three in ten.
					if (Random.Range(0f, 1f) <= user.GetBossSetting().Break)
					{
						Global.m_Players[i].Break(user.m_Transform.localPosition);
					}
				}
			}
		}
	}
}

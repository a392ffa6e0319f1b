/*
 * Two-hit mob whose hits are half an attack clip apart. Each hit reaches every living player
 * within Range regardless of facing, and the carriage when it is close enough. A looping attack
 * sound and the weapon trail run from the start of the combo until EndAttack.
 */
using UnityEngine;

public class EnemyDemonWarrior : EnemyMultiAttack
{
	private TrailRenderer m_Trail;

	protected override void _Awake()
	{
		// Must be set before base._Awake, which derives the gap between hits from
		// atkSeparateFactor.
		atkSeparateFactor = 0.5f;
        numberOfAtk = 2;
		base._Awake();
		m_Trail = weapon.GetComponent<TrailRenderer>();
		m_Trail.enabled = false;
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("DemonWarrior", Level);
	}
	
	protected override void DealDamage()
	{
		base.DealDamage();
		m_Audio.clip = m_AudioAttack;
		m_Audio.loop = true;
		m_Audio.Play();
		m_Trail.enabled = true;
	}

	protected override void SingleAttack()
	{
		for (int i = 0; i < Global.m_Players.Count; ++i)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				if ((Global.m_Players[i].m_Transform.localPosition - m_Transform.localPosition).sqrMagnitude <= GetSetting().Range * GetSetting().Range)
				{
					Global.m_Players[i].ApplyDamage(CalculateDamage());
					AttackEffect();
					if (Random.Range(0f, 1f) <= GetSetting().Break)
					{
						Global.m_Players[i].Break(m_Transform.localPosition);
					}
				}
			}
		}

        // Range is widened by the carriage's bound distance plus one and then squared: Range 2 and
        // bound 3 give 36.
        if (carriageComp != null 
			&& DistanceToTPos <= (GetSetting().Range + carriageComp.GetDistanceToBound() + 1f) * (GetSetting().Range + carriageComp.GetDistanceToBound() + 1f))
        {
            DealDamage("Carriage");
        }
	}

	protected override void EndAttack()
	{
		m_Audio.clip = null;
		m_Audio.loop = false;
		m_Audio.Stop();
		m_Trail.enabled = false;
	}
}

/*
 * Ranged enemy whose homing projectile fires every 6 s and flies for up to 4 s.
 */
using System.Collections;

using UnityEngine;

public class EnemyShaman : EnemyRange
{
	protected override void _Awake()
	{
		base._Awake();
		DELAY_TIME_ATK = 6f;
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("Shaman", Level);
	}

    protected override void Shot()
	{
		StartCoroutine(Shot(DELAY_TIME_ATK-2f));
	}

	private IEnumerator Shot(float duration)
	{
		m_ProjectileTrigger.isTrigger = false;
		Vector3 direction = CurrentDirection;
		Vector3 target = TargetPosition;
		// While the shaman is alive, the projectile re-aims at TargetPosition each step and moves
		// at 5.3 units per second; after the shaman dies, it keeps its last direction.
		while(duration > 0f && !m_ProjectileTrigger.isTrigger)
		{
			if (CState != CharState.Dead)
			{
				direction = (TargetPosition - m_Projectile.localPosition).normalized;
				target = TargetPosition;
			}
			else
			{
				target = TargetPosition + direction*20f;
			}
			m_Projectile.Move(direction * 5.3f * Time.fixedDeltaTime, true);
			m_Projectile.LookAtTarget(target);
			duration -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		m_Projectile.localPosition = m_InitPos;
	}
}

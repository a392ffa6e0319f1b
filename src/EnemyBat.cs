/*
 * Ranged enemy that flies its projectile in a straight line along its facing, waiting one idle
 * cycle on top of AttackTime between shots.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("3War/Character/EnemyBat")]
public class EnemyBat : EnemyRange
{
	protected override void _Awake()
	{
		base._Awake();
		DELAY_TIME_ATK = AttackTime + m_Animation["idle"].length;
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("BatDemon", Level);
	}

	protected override void Shot()
	{
		StartCoroutine(Shot(CurrentDirection, 0.15f, 2f));
	}
	
	protected virtual IEnumerator Shot(Vector3 direction, float distance, float duration)
	{
		m_Projectile.rotation = Quaternion.LookRotation(direction) * ProjectilePrefab.transform.rotation;
		m_ProjectileTrigger.isTrigger = false;
		// Each fixed step adds 0.15 units, so with a 0.02 s step the 2 s flight covers about 15
		// units. A set isTrigger flag ends the flight early, and the projectile is then parked
		// back at m_InitPos.
		while(duration >= 0f && !m_ProjectileTrigger.isTrigger)
		{
			yield return new WaitForFixedUpdate();
			duration -= Time.fixedDeltaTime;
            m_Projectile.localPosition += direction * distance;
		}
        m_Projectile.localPosition = m_InitPos;
	}
}

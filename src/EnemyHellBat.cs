/*
 * Ranged enemy that flies its projectile straight ahead, as the bat does, and also poisons the
 * player whenever AttackEffect runs.
 */
using System.Collections;

using UnityEngine;

public class EnemyHellBat : EnemyRange
{
	protected override void _Awake()
	{
		base._Awake();
		DELAY_TIME_ATK = AttackTime + m_Animation["idle"].length;
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("HellBat", Level);
	}

    protected override void Shot()
	{
		StartCoroutine(Shot(CurrentDirection, 0.15f, 2f));
	}
	
	protected virtual IEnumerator Shot(Vector3 direction, float distance, float duration)
	{
		m_Projectile.rotation = Quaternion.LookRotation(direction) * ProjectilePrefab.transform.rotation;
		m_ProjectileTrigger.isTrigger = false;
		// The projectile moves a fixed 0.15 units per physics step for up to 2 s, stops early when
		// its isTrigger flag is set, and then returns to m_InitPos.
		while(duration >= 0f && !m_ProjectileTrigger.isTrigger)
		{
			yield return new WaitForFixedUpdate();
			duration -= Time.fixedDeltaTime;
            m_Projectile.localPosition += direction * distance;
		}
        m_Projectile.localPosition = m_InitPos;
    }

    protected override void AttackEffect()
	{
		base.AttackEffect();
		MonoSingleton<StatusManagerSystem>.Instance.InfectPoison(PlayerComp, 5f, 0.02f);
	}
}

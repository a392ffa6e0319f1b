/*
 * Mob that explodes after dying. Die grants rewards, plays die-1 and starts both recycling and a
 * delayed blast. The blast fires when die-1 ends and deals double damage to players and the
 * carriage within five units. Recycling hides the body at that same moment and returns it to the
 * pool one second later.
 */
using System.Collections;

using UnityEngine;

public class EnemyBomb : Mob
{
	public ParticleSystem m_Eff;
	public AudioClip m_AudioExplode;

	protected override void _Awake()
	{
		base._Awake();
		// Makes skin and shadow visible; CharacterDieRecycle is what hides them.
		m_Skin.enabled = true;
		m_Shadow.gameObject.SetActive(true);
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("BombDemon", Level);
	}

    public override void Die()
	{
		// Marks the enemy dead and turns off collision and physics before the shared death routine
		// runs.
		CState = CharState.Dead;
		m_Collider.enabled = false;
		m_Motor.m_Rigidbody.isKinematic = true;
		Die("die-1");
		PlayerComp.EarnEXP(GetSetting().EXP, Level);
		MonoSingleton<ChaosSystem>.Instance.AbsorbChaosPower(GetSetting().ChaosPoint);
		PlayerComp.Circle.SetColor(Color.red);
		PlayerComp.Circle.StartAnimation();

		StartCoroutine(ActivateBomb());
    }

	protected override IEnumerator CharacterDieRecycle()
	{
		PoolManager.Despawn(m_HealthBar.gameObject);
		yield return new WaitForSeconds(m_Animation["die-1"].length);
		
		m_Skin.enabled = false;
		m_Shadow.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);
		
		Global.m_Enemies.Remove(this);
		PoolManager.Despawn(gameObject);
	}

	private IEnumerator ActivateBomb()
	{
		yield return new WaitForSeconds(m_Animation["die-1"].length);
		m_Eff.Play();
		m_Blood.Play();
		m_Audio.PlayOneShot(m_AudioExplode);
		
		for (int i = 0; i < Global.m_Players.Count; ++i)
		{
			if (Global.m_Players[i].CState != CharState.Dead)
			{
				// 25 is 5 squared, so players within five units take twice the normal damage.
				if ((CurrentPosition - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude < 25f)
				{
					Global.m_Players[i].ApplyDamage(CalculateDamage()*2);
                    if (Random.Range(0f, 1f) <= GetSetting().Break)
					{
						Global.m_Players[i].Break(m_Transform.localPosition);
					}
				}
			}
		}
		
        if (carriageComp != null)
		{
			if ((CurrentPosition - carriageComp.m_Transform.localPosition).sqrMagnitude < 25f )
			{
				carriageComp.ApplyDamage(CalculateDamage()*2);
				// Damaging the carriage also broadcasts its Hit state to listeners.
				Messenger.Broadcast<CarriageState>("carriage state changer", CarriageState.Hit);
			}
		}
		
		MonoSingleton<BloodDropSystem>.Instance.DropBlood(m_Transform.localPosition);
	}
}

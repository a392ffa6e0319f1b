/*
 * Mob whose swing ends in a ground impact. AttackTrigger plays the weapon effects once the pre-atk
 * time has passed. Once pre-atk plus attack time have passed, it places a hit effect in front of
 * the weapon and damages everything near that point. The effect is created once in _Start, parked
 * at m_FarAway, and enabled or disabled along with the enemy.
 */
using UnityEngine;

[AddComponentMenu("3War/Character/EnemyDemonFighter")]
public class EnemyDemonFighter : Mob
{
	private ParticleSystem 	m_Effect;
	private Transform 		m_EffTrans;
	private float 			m_TimeAttackSwing = 0f;
	private bool 			isExploded = false;
	private Vector3 			m_FarAway = new Vector3(77f, 77f, 77f);
	
	protected override void _Awake()
	{
		// Time from the start of a swing to the impact: a 0.4 s pre-atk plus a 0.6 s attack puts
		// the impact one second in.
		m_TimeAttackSwing = m_Animation["pre-atk"].length + m_Animation["attack"].length;
		base._Awake();
	}
	
	protected override void _Start()
	{
		base._Start();
		//Generate Effect
		if(m_Effect == null)
		{
			m_Effect = Instantiate(Resources.Load("Prefabs/Effects/HitGround", typeof(ParticleSystem))) as ParticleSystem;
			m_EffTrans = m_Effect.transform;
			m_EffTrans.localPosition = m_FarAway;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		if(m_Effect != null)
		{
			m_Effect.gameObject.SetActive(true);
		}
	}
	
	private void OnDisable()
	{
		if(m_Effect != null)
		{
			m_EffTrans.localPosition = m_FarAway;
			m_Effect.gameObject.SetActive(false);
		}
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("DemonFighter", Level);
	}

	protected override void AttackTrigger()
	{
		if (!m_DidAttack && CurrentAttackTime < AttackTime - m_TimeAttackPoint)
		{
			for (int i = 0; i < m_WeaponEffect.Length; ++i)
			{
				m_WeaponEffect[i].Play();
				m_Audio.PlayOneShot(m_AudioAttack);
			}
			
			m_DidAttack = true;
			isExploded = false;
		}
		else if (!isExploded && CurrentAttackTime < AttackTime - m_TimeAttackSwing)
		{
			isExploded = true;
			// The impact point is one unit ahead of the weapon along the enemy's forward, just
			// above the ground.
			m_EffTrans.localPosition = weapon.position + m_Transform.forward;
			m_EffTrans.SetPositionY(0.01f);
			m_Effect.Play();
			DealDamage();
			m_Audio.PlayOneShot(m_AudioAttack);
		}
	}

	protected override void DealDamage()
	{
		for (int i = 0; i < Global.m_Players.Count; ++i)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// Hits every living player within four units of the impact (16 is 4 squared), with
				// no facing check; the carriage has a wider five-unit radius.
				if ((m_EffTrans.localPosition - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude < 16f )
				{
					Global.m_Players[i].ApplyDamage(CalculateDamage());
					if (Random.Range(0f, 1f) <= GetSetting().Break)
					{
						Global.m_Players[i].Break(m_Transform.localPosition);
					}
				}
			}
		}

		if (carriageComp != null)
		{
			if ((m_EffTrans.localPosition - carriageComp.m_Transform.localPosition).sqrMagnitude < 25f)
			{
				DealDamage("Carriage");
			}
		}
	}
}

/*
 * Base behaviour for melee and ranged enemies. It links itself to the scene's player in _Awake,
 * reads its stats through GetSetting and counts down its attack, state-change and move timers
 * every _Update. Attack starts the pre-atk, attack and post-atk animations together with the
 * cooldown. AttackTrigger later lands the hit once per swing, and DealDamage tests every living
 * player for range and facing. Incoming hits go through ApplyDamage, which applies dodge and
 * defense, clamps HP and feeds HPChange for labels and player drain. On death it plays an
 * animation, drops an item and returns pooled mobs to the pool after a delay.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("3War/Character/Enemy")]
public abstract class Enemy : Character
{
	#region Public and Private Fields
	public static float DELAY_TIME_CHANGE_STATE = 0.5f;

	public ParticleSystem	m_Slash = null;
	public ParticleSystem	m_Blood = null;
	public ParticleSystem[]	m_WeaponEffect = null;
	public AudioClip 		m_AudioAttack = null;

	[HideInInspector]
	public GameObject		m_Player = null;
    [HideInInspector]
	public GameObject		m_Target = null;

	/// <summary>
	/// Player this enemy targets; SetTarget replaces it and m_Player together.
	/// </summary>
	protected Player 		PlayerComp = null;
	protected Bar			m_HealthBar = null;
	protected EnemyNavigator m_Navigator = null;

	/// <summary>
	/// Seconds left in the current attack cycle. Attack sets it to AttackTime and _Update counts it
	/// down, so AttackTime minus this value is the time since the swing began.
	/// </summary>
	protected float			m_CurrentAttackTime = 0f;
	protected float			m_DelayTimeToChangeState = 0f;
	protected float			m_TimeAttackPoint = 0f;
	/// <summary>
	/// Limit in degrees for Vector3.Angle, which yields 0 to 180, between this enemy's forward and
	/// the direction to a player that DealDamage will still hit.
	/// </summary>
	protected float			m_FieldOfAttack = 0f;

	protected bool			m_ChangeToWalk = false;
	protected bool			m_ChangeToRun = false;
	/// <summary>
	/// Set once a swing has dealt its hit so AttackTrigger cannot fire twice; Attack clears it.
	/// </summary>
	protected bool			m_DidAttack = false;
	#endregion

	#region Properties
	public virtual float CurrentAttackTime
	{
		get
		{ return m_CurrentAttackTime; }
		set
		{ m_CurrentAttackTime = value; }
	}
	
	public Bar HealthBar
	{
		get
		{return m_HealthBar;}
		set
		{m_HealthBar = value;}
	}
	public EnemyNavigator Navigator
	{
		get
		{return m_Navigator;}
		set
		{m_Navigator = value;}
	}
	#endregion

	#region Unity Events Function
	protected override void _Awake()
	{
		base._Awake();
        TargetTag = "Player";
		// The GameScene singleton and its player must already exist when any enemy awakes.
		PlayerComp = MonoSingleton<GameScene>.Instance.getPlayer;
        m_Player = PlayerComp.gameObject;
		EnableAttack = true;
		m_DelayTimeToChangeState = 0f;
		m_ChangeToWalk = false;
		m_ChangeToRun = false;

        EnemyTrigger enemyTrigger = GetComponent<EnemyTrigger>();
        if (enemyTrigger != null)
		{
			enemyTrigger.player = PlayerComp;
            enemyTrigger.user = this;
		}
	}

	protected override void _Start()
	{
		CurrentHP = GetSetting().HP;
		// Indexing a missing animation state yields null, so an enemy without a pre-atk clip keeps
		// a hit delay of zero.
		if( m_Animation["pre-atk"] != null )
		{
			m_TimeAttackPoint = m_Animation["pre-atk"].length;
        }
	}

	protected virtual void OnEnable()
	{
		// Pooled enemies come back through OnEnable, so the pause flag is cleared on each
		// activation.
		paused = false;
	}

	protected override void BeforeUpdate()
	{
		base.BeforeUpdate();
	}

	public override void _Update()
	{
		base._Update();
		// Each countdown runs only while it is positive, so a timer stops just at or slightly
		// below zero.
		if (m_DisableAttackTime > 0)
			DisableAttackTime -= Time.deltaTime;
		if (CurrentAttackTime > 0)
			m_CurrentAttackTime -= Time.deltaTime;
		if (m_DelayTimeToChangeState > 0f)
			m_DelayTimeToChangeState -= Time.deltaTime;
		if( TimeToMove > 0f )
			TimeToMove -= Time.deltaTime;
	}
	#endregion

	#region Char Main Func
	public override void Attack()
	{
		if (CurrentAttackTime <= 0)
		{
			// Starting the cooldown also times AttackTrigger: with AttackTime 2 and a 0.5 s
			// pre-atk, the hit lands once CurrentAttackTime drops below 1.5.
			CurrentAttackTime = AttackTime;
			m_DidAttack = false;
			// WrapMode.Once together with the queued clips plays the three phases back to back
			// without looping.
			m_Animation.wrapMode = WrapMode.Once;
			m_Animation.Play("pre-atk");
			m_Animation.PlayQueued("attack");
			m_Animation.PlayQueued("post-atk");
		}
	}
	
	protected virtual void AttackTrigger()
	{
		// Fires only after m_TimeAttackPoint seconds of the swing have passed, and only once per
		// swing because of m_DidAttack.
		if (!m_DidAttack && CurrentAttackTime < AttackTime - m_TimeAttackPoint)
		{
			for (int i = 0; i < m_WeaponEffect.Length; ++i)
			{
				m_WeaponEffect[i].Play();
				m_Audio.PlayOneShot(m_AudioAttack);
			}

			DealDamage();
			m_DidAttack = true;
		}
	}
	
	public override void DealDamage(string objTag)
	{
		if (objTag == "Player")
		{
			PlayerComp.ApplyDamage(CalculateDamage());
			AttackEffect();

			// Break roll: with Break 0.3, a roll of 0.3 or lower triggers the player's Break from
			// this enemy's position.
			if (Random.Range(0f, 1f) <= GetSetting().Break)
			{
				PlayerComp.Break(CurrentPosition);
			}
		}
	}

	protected override void DealDamage()
	{
		for (int i = 0; i < Global.m_Players.Count; ++i)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// Comparing squared distances avoids a square root; with Range 3, players whose
				// squared distance is at most 9 are in reach.
				if ( (Global.m_Players[i].m_Transform.localPosition - m_Transform.localPosition).sqrMagnitude <= GetSetting().Range*GetSetting().Range )
				{
					// The angle between the direction to the player and this enemy's forward must
					// be under m_FieldOfAttack, so only players in front are hit.
					float angle = Vector3.Angle(Global.m_Players[i].m_Transform.localPosition - m_Transform.localPosition, m_Transform.forward);
					if (angle < m_FieldOfAttack)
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
		}
	}
	
	protected virtual void AttackEffect()
	{
		if (PlayerComp.QuantityOfHpChange == 0 && PlayerComp.CState == CharState.Dead)
			return;
	}

	public override void ApplyAtkSpeed()
	{
		// All three swing clips get the same speed, so the whole attack sequence scales together.
		m_Animation["attack"].speed = AttackSpeed;
			m_Animation["pre-atk"].speed = AttackSpeed;
		m_Animation["post-atk"].speed = AttackSpeed;
	}
	
	public override void CancelAttack()
	{
		StartCoroutine(CancelAtkSmooth());
	}
	
	private IEnumerator CancelAtkSmooth()
	{
		// Drains the remaining cooldown one fixed step at a time instead of zeroing it, then
		// returns the enemy to Idle.
		while (CurrentAttackTime > 0f)
		{
			yield return new WaitForFixedUpdate();
			CurrentAttackTime -= Time.fixedDeltaTime;
		}

		SetState(CharState.Idle);
	}

	public override void ApplyDamage(int Damage)
	{
		// Negative damage (healing) always lands. Otherwise the hit misses while invulnerable or
		// when the roll is below Dodge, so Dodge 0.2 lets about 80% of hits through.
		if ( Damage < 0 || ( !isInvulnerable && Random.Range(0f, 1f) >= GetSetting().Dodge) )
		{
			m_Dodge = false;
			if (Damage > 0)
			{
				// Defense reduces damage, but a hit always costs at least 1 HP: 10 damage against
				// Defend 4 costs 6, and 3 against Defend 5 costs 1.
				m_QuantityOfHpChange = Damage - GetSetting().Defend;
				if (m_QuantityOfHpChange <= 0)
				{
					m_QuantityOfHpChange = 1;
				}
			}
			else
			{
				// Zero and negative amounts pass through unchanged: healing raises CurrentHP
				// below, and zero shows as a miss.
				m_QuantityOfHpChange = Damage;
			}
			
			CurrentHP = CurrentHP - m_QuantityOfHpChange;
			// HPChange runs before clamping, so the label and the player drain use the full amount
			// even when it exceeds the HP left.
			HPChange(-m_QuantityOfHpChange);
			// Healing cannot raise HP above the configured maximum.
			if (CurrentHP >= GetSetting().HP)
			{
				CurrentHP = GetSetting().HP;
			}
			if (CurrentHP < 0)
			{
				// Overkill is trimmed from the recorded amount: 6 damage at 4 HP leaves -2, so
				// m_QuantityOfHpChange becomes 4 and HP becomes 0.
				m_QuantityOfHpChange = m_QuantityOfHpChange + CurrentHP;
				CurrentHP = 0;
			}
			UpdateHpBar();
		}
		else
		{
			// A dodged hit records zero change and shows a miss label without touching HP.
			m_Dodge = true;
			m_QuantityOfHpChange = 0;
			HPChange(0);
		}
	}
	
	public override void HPChange(int factor)
	{
		UpdateHpBar();
		// A negative factor means HP was lost. The player drains that many points, and the label
		// is drawn larger and styled differently when PlayerComp.m_IsCrit is set.
		if (factor < 0)
		{
			if(PlayerComp.m_IsCrit)
			{
				MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ffd700]"+(-factor)+"[-]", CurrentPosition, 1.25f);
			}
			else
			{
				MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel(string.Empty + (-factor), CurrentPosition, 1f);
            }
			PlayerComp.Drain(-factor);
		}
		else if (factor > 0)
		{
			MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[33ff00]+" + factor+"[-]", CurrentPosition, 1f);
        }
        else 
		{
			MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("miss", CurrentPosition, 1f);
        }
    }
    
	public override void UpdateHpBar()
	{
		// The float cast avoids integer division: 30 of 120 HP gives 0.25.
		m_HealthBar.Adjust((float)CurrentHP / GetSetting().HP);
	}

	public virtual void Die(string AnimationName)
	{
        // ClampForever holds the last death frame until the object is recycled.
        DoAction(AnimationName, WrapMode.ClampForever, false);

		// Decrements the scene's live enemy count and drops an item at the spot where the enemy
		// died.
		MonoSingleton<GameScene>.Instance.m_CurNumberEnemy--;
		MonoSingleton<ItemManager>.Instance.GenerateItem(m_Transform.localPosition);
		EnableAttack = false;
		m_Slash.Play();
		m_Blood.Play();

		StartCoroutine(CharacterDieRecycle());
	}

	/// <summary>
	/// Mobs lose their health bar at once and return to the pool three seconds later. Other enemy
	/// types are only removed from Global.m_Enemies and stay in the scene.
	/// </summary>
	protected virtual IEnumerator CharacterDieRecycle()
	{
		m_Navigator.Disable();
		if(CType == CharType.Mob)
		{
			PoolManager.Despawn(m_HealthBar.gameObject);
		}
		
		yield return new WaitForSeconds(3f);
		
		Global.m_Enemies.Remove(this);
		if(CType == CharType.Mob)
		{
			PoolManager.Despawn(gameObject);
		}
	}
	#endregion

	#region Base AI Func
	protected virtual void Targeting()
	{}
	
	protected virtual void ControlMove()
	{}
	#endregion
    
	#region Setter/Getter
    public override void SetTarget(Player pComp)
	{
		PlayerComp = pComp;
		m_Player = PlayerComp.gameObject;
	}

	public override void SetState(CharState state)
	{
		base.SetState(state);
		switch(state)
		{
			case CharState.Idle:
				EnableAttack = true;
				break;
			case CharState.Walk:
                // Walk and Run move along CurrentDirection at the configured speed times the speed
                // factor and loop their animation.
                Move(CurrentDirection, GetSetting().SpeedWalk * SpeedFactor, true);
				DoAction("walk", WrapMode.Loop, false);
				// Moving and hit states keep physics active, while Attack makes the rigidbody
				// kinematic so that forces do not push the enemy during a swing.
				m_Motor.m_Rigidbody.isKinematic = false;
				break;
			case CharState.Run:
				Move(CurrentDirection, GetSetting().SpeedRun * m_SpeedFactor, true);
				DoAction("run", WrapMode.Loop, true);
				m_Motor.m_Rigidbody.isKinematic = false;
				break;
			case CharState.GetHit:
				m_Motor.m_Rigidbody.isKinematic = false;
				break;
			case CharState.Attack:
				Attack();
				m_Motor.m_Rigidbody.isKinematic = true;
				break;
		}
	}

	public virtual void SetCoopComponent()
	{
		// Swaps the single-player trigger for the co-op one. Destroy is deferred to the end of the
		// frame, so both components exist briefly.
		Destroy(GetComponent(typeof(EnemyTrigger)));
		CoopEnemyTrigger cTrigger = gameObject.AddComponent<CoopEnemyTrigger>();
        cTrigger.user = this;
	}

    /// <summary>
    /// Returns null here; concrete enemies override it to fetch their config by name and Level, and
    /// HP, damage, range and speeds above are read from that result.
    /// </summary>
    public virtual EnemyData GetSetting()
	{
		return null;
	}
	#endregion
}

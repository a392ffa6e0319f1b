/*
 * A melee enemy that chases the player or a shared carriage, walks or runs depending on distance,
 * attacks within range, staggers when hit and pays out rewards on death. Each frame BeforeUpdate
 * aims at the target and drives CheckAttackState and ControlMove, while _Update advances the
 * attack and the two-phase break recovery. carriageComp is static, so the first mob that finds the
 * carriage shares it with every later mob. OnEnable reruns _Awake and _Start on every enable after
 * the first, so a re-enabled mob starts from fresh state.
 */
using UnityEngine;

public class Mob : Enemy
{
	/// <summary>
	/// Shared by all Mob instances and set by DetectTarget. When it is non-null, targeting and the
	/// attack range checks switch to the carriage.
	/// </summary>
	protected static Carriage carriageComp = null;
	private bool isPostBreakStarted;
	/// <summary>
	/// True while m_Invulnerable is positive, while dead, or whenever the scene is in neither
	/// Running nor TutorialRunning. Break checks it before staggering.
	/// </summary>
	public override bool isInvulnerable
	{
		get
		{
			var gameScene = MonoSingleton<GameScene>.Instance;
			return m_Invulnerable > 0 ||
					CState == CharState.Dead ||
					gameScene.State != GameState.Running && gameScene.State != GameState.TutorialRunning;
		}
	}
	
	/// <summary>
	/// Lets OnEnable skip the reinitialisation on the first enable only.
	/// </summary>
	private bool m_FirstTime = true;
	/// <summary>
	/// Either 1 or 2, picked in Break. It selects the matching "break-N" and "post-break-N" clips.
	/// </summary>
	private int m_BreakIndex;
	// We want to make this number not equal for all mobs
	// to prevent artificial rhythmic behaviour, which causes the game to lag at the same instance
	private int waitFrames;
	/// <summary>
	/// ControlMove re-evaluates once every UPDATE_WAIT_FOR_FRAMES + 2 calls. With 0, waitFrames++
	/// &gt; 0 first holds on the second call; with 3, it holds on the fifth.
	/// </summary>
	private int UPDATE_WAIT_FOR_FRAMES;
	public Mob()
	{
	}
	protected override void _Awake()
	{
		base._Awake();
		
		m_CharType = CharType.Mob;
		DetectTarget();
		// Integer Random.Range excludes its maximum, so this gives 0 to 3.
		UPDATE_WAIT_FOR_FRAMES = UnityEngine.Random.Range(0, 4);
		// The full attack cycle is the sum of the three clip lengths. _Start then sets all three
		// clips to play at AttackSpeed.
		AttackTime = m_Animation["pre-atk"].length
					+ m_Animation["attack"].length
						+ m_Animation["post-atk"].length;
	}
	
	protected override void _Start()
	{	
		base._Start();
		AttackSpeed = GetSetting().SpeedAttack;
		m_Animation["pre-atk"].speed = AttackSpeed;
		m_Animation["attack"].speed = AttackSpeed;
		m_Animation["post-atk"].speed = AttackSpeed;
		m_Motor.turningSpeed = 1000.0f;
		m_FieldOfAttack = 60.0f;
		isPostBreakStarted = false;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		if (m_FirstTime)
		{
			m_FirstTime = false;
		}
		else
		{
			// Rebuilds the mob and undoes what a stagger or death left behind, including the
			// kinematic rigidbody set after a break.
			_Awake();
			_Start();
			m_CPreViousState = CharState.Idle;
			SetState(CharState.Idle);
			m_Collider.enabled = true;
			m_Motor.m_Rigidbody.isKinematic = false;
			m_Status = StatusEffect.None;
			this.SpeedFactor = 1f;
		}
		
		
	}
	
	protected override void BeforeUpdate()
	{
		// Aims and moves only when there is a target and neither this mob nor the player is dead.
		if (m_Target != null
			&& CState != CharState.Dead
			&& PlayerComp.CState != CharState.Dead)
	   {
			if (carriageComp != null)
			{
				TargetPosition = carriageComp.m_Collider.bounds.center;
			}
			else
			{
				TargetPosition = PlayerComp.m_Transform.localPosition;
			}
			// Levels the target with the mob, so the direction stays horizontal.
			m_TargetPosition.y = CurrentPosition.y;
			CurrentDirection = (TargetPosition - CurrentPosition).normalized;
			// While staggered or not under control, the mob neither checks for attacks nor moves.
			if (CState != CharState.GetHit && m_EnableControl)
			{
				if (EnableAttack)
					CheckAttackState();
				ControlMove();
			}
		}
		base.BeforeUpdate();
	}
	
	public override void _Update()
	{
		base._Update();
		switch (CState)
		{
			case CharState.Attack:
				AttackTrigger();
				break;
			// Recovery from a stagger has two phases. When the break timer runs out, the
			// post-break clip starts and the body freezes. When the second timer runs out, the mob
			// returns to Idle.
			case CharState.GetHit:
				if (m_DisableAttackTime <= 0)
				{
					if (!isPostBreakStarted)
					{
						DoAction("post-break-" + m_BreakIndex, WrapMode.Once, false);
						isPostBreakStarted = true;
						m_Motor.movementSpeed = 0f;
						m_Motor.m_Rigidbody.isKinematic = true;
						// For example, a 1.0 s post-break clip gives a 0.65 s wait before Idle.
						m_DisableAttackTime = m_Animation["post-break-" + m_BreakIndex].length - 0.35f;
					}
					else
					{
						SetState(CharState.Idle);
					}
				}
				break;
		}
	}
	
	public override void CheckAttackState()
	{
		// Still cooling down, so the state stays as it is.
		if (CurrentAttackTime > 0) return;
		
		if (PlayerComp.CState == CharState.Dead)
		{
			SetState(m_CPreViousState);
		}
		
		// The carriage's distance-to-bound widens the reach, so mobs attack its surface rather
		// than its centre.
		float offset = 0;
		if (carriageComp != null)
		{
			offset = carriageComp.GetDistanceToBound();
		}
		
		// Both sides are squared. With Range 2 and offset 1, the mob attacks when DistanceToTPos ≤
		// 9.
		if (DistanceToTPos <= (GetSetting().Range + offset) * (GetSetting().Range + offset))
		{
			SetState(CharState.Attack);
			m_Transform.LookAtTarget(TargetPosition);
		}
		else if (CState == CharState.Attack)
		{
			SetState(m_CPreViousState);
			// Leaving range sets a cooldown of 1 before the next check.
			m_CurrentAttackTime = 1;
		}
	}
	
	public override int CalculateDamage()
	{
		// Example: Damage 10 with CritMult 1.5 gives 15 on a crit. The +0.5 and truncation round
		// halves up, so 12.5 becomes 13.
		float dmg = GetSetting().Damage;
		if (UnityEngine.Random.Range(0f,1f) < GetSetting().CritRate)
		{
			dmg *= GetSetting().CritMult;
		}
		
		return (int)(dmg + 0.5f);
	}
	
	public override void DealDamage(string objTag)
	{
		base.DealDamage(objTag);
		if (objTag == "Carriage")
		{
			carriageComp.ApplyDamage(CalculateDamage());
			Messenger.Broadcast<CarriageState>("carriage state changer", CarriageState.Hit);
		}
	}
	
	/// <summary>
	/// The range is one unit wider than in CheckAttackState, with the offset measured from this
	/// mob's own position.
	/// </summary>
	protected override void DealDamage()
	{
		base.DealDamage();
		if (carriageComp != null)
		{
			float offset = carriageComp.GetDistanceToBound(m_Transform.localPosition);
			if (DistanceToTPos <= (GetSetting().Range + offset + 1) * (GetSetting().Range + offset + 1))
			{
				carriageComp.ApplyDamage(CalculateDamage());
				Messenger.Broadcast<CarriageState>("carriage state changer", CarriageState.Hit);
			}
		}
	}
	
	/// <summary>
	/// Sets m_Target from the scene's EnemyTargetType. Only the first mob searches for the
	/// "Carriage" tag; later mobs reuse the static component.
	/// </summary>
	public void DetectTarget()
	{
		var gameScene = MonoSingleton<GameScene>.Instance;
		switch (gameScene.EnemyTargetType)
		{
			case EnemyTarget.Player:
				this.m_Target = this.m_Player;
				break;
			case EnemyTarget.Carriage:
				if (carriageComp == null)
				{
					this.m_Target = GameObject.FindGameObjectWithTag("Carriage");
					carriageComp = this.m_Target.GetComponent<Carriage>();
				}
				else
				{
					this.m_Target = carriageComp.gameObject;	
				}
				break;
		}
	}
	
	public override void SetState(CharState state)
	{
		base.SetState(state);
		
		if (state == CharState.Dead)
		{
			// Picks "die-1" or "die-2".
			int die = UnityEngine.Random.Range(1, 3);
			Die("die-" + die);
		}
	}

	protected override void ControlMove()
	{
		if (CState != CharState.Attack)
		{
			//Only act when there are no un-synced multiple updates
			if (waitFrames++ > UPDATE_WAIT_FOR_FRAMES)
			{
				waitFrames = 0;
				// A pending switch to Run or Walk is applied only after m_DelayTimeToChangeState
				// expires.
				if (m_DelayTimeToChangeState <= 0 && m_ChangeToRun)
				{
					SetState(CharState.Run);
					m_ChangeToRun = false;
				}
				
				if (m_DelayTimeToChangeState <= 0 && m_ChangeToWalk)
				{
					SetState(CharState.Walk);
					m_ChangeToWalk = false;
				}
				
				TimeToMove = 9999;
				
				// With Range 2, a DistanceToTPos above 81 requests Run; anything closer requests
				// Walk.
				if (DistanceToTPos > (GetSetting().Range + 7) * (GetSetting().Range + 7))
				{
					if (CState != CharState.Run && m_DelayTimeToChangeState <= 0)
					{
						m_DelayTimeToChangeState = DELAY_TIME_CHANGE_STATE;
						m_ChangeToRun = true;
						m_ChangeToWalk = false;
					}
				}
				else if (CState != CharState.Walk && m_DelayTimeToChangeState <= 0)
				{
					m_DelayTimeToChangeState = DELAY_TIME_CHANGE_STATE;
					m_ChangeToWalk = true;
					m_ChangeToRun = false;
				}
			}
		}
		
		// The direction is applied on every call, even when re-evaluation was skipped.
		if (CState == CharState.Run
			|| CState == CharState.Walk)
		{
			m_Motor.movementDirection = CurrentDirection;
		}
	}
	
	public override void ApplyDamage(int Damage)
	{
		base.ApplyDamage(Damage);
		if (CurrentHP <= 0)
		{
			// The kill is credited to the quest under this object's name.
			MonoSingleton<QuestSystem>.Instance.UpdateKillQuestProgress(QuestType.KILL_ENEMY, name);
			Die();
		}
	}

	public override void Break(Vector3 AttackerPos)
	{
		// A stunned mob skips the stagger and knockback but still plays the slash and blood
		// effects.
		if (!isInvulnerable && !m_Dodge)
		{
			if ((Status & StatusEffect.Stun) != StatusEffect.Stun)
			{
				this.EnableAttack = false;
				m_BreakIndex = UnityEngine.Random.Range(1, 3);
				// The stagger lasts at least 0.35 s.
				this.DisableAttackTime = m_Animation["break-" + m_BreakIndex].length > 0.35f ? m_Animation["break-" + m_BreakIndex].length : 0.35f;
				isPostBreakStarted = false;
				
				SetState(CharState.GetHit);
				m_Animation.Stop();
				DoAction("break-" + m_BreakIndex, WrapMode.Once, false);
				
				AttackerPos.y = this.CurrentPosition.y;
				BackwardDirection = (CurrentPosition - AttackerPos).normalized;
				m_Motor.facingDirection = -BackwardDirection;
				// Knocked back away from the attacker while facing it.
				Move(BackwardDirection, 4f, false, Vector3.zero);
			}
			m_Slash.Play();
			m_Blood.Play();
		}
	}
	
	public override void Die()
	{	
		m_Transform.LookAt(PlayerComp.m_Transform.localPosition);
		// SetState(Dead) also starts a random death clip through the override above.
		SetState(CharState.Dead);

		PlayerComp.EarnEXP(GetSetting().EXP, Level);
		MonoSingleton<ChaosSystem>.Instance.AbsorbChaosPower(GetSetting().ChaosPoint);
		
		PlayerComp.Circle.SetColor(Color.red);
		PlayerComp.Circle.StartAnimation();
		
		MonoSingleton<BloodDropSystem>.Instance.DropBlood(m_Transform.localPosition);
	}
}

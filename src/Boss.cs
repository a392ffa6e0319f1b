/*
 * Drives a boss enemy each frame. BeforeUpdate measures the distance to the player, checks for a
 * basic attack and offers melee or range skills to the BossSkillSystem, then Targeting steers the
 * boss unless it is staggered or attacking. SetState adds boss reactions (break animation, death
 * audio and effect) on top of the base state machine, and ignores every change once CState is
 * Dead. m_Invulnerable is a counter shared by PrepareSkill/FinishSkill and Fly, so each increment
 * must be paired with a decrement. ApplyDamage handles the kill: it grants rewards and, when no
 * boss is left, sets the win state and kills every other enemy.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("3War/Character/Boss")]
public class Boss : Enemy
{
	public AudioClip m_AudioBossDie;
	public ParticleSystem m_DeathEffect;

	[HideInInspector] public bool AlreadyAppeared = false;
	[HideInInspector] public float TURNING_SPEED = 575.0f;
	protected BossSkillSystem Skills;

	private float m_Angle;
	private bool isBreaked = false;
	private int m_SkillIndex;

	/// <summary>
	/// Counter above 1 (for example a skill and Fly at once), death, or a game that is not running
	/// makes the boss invulnerable; at exactly 1, damage still lands but Break skips the stagger.
	/// </summary>
	public override bool isInvulnerable
	{
		get
		{
			if (m_Invulnerable > 1 || CState == CharState.Dead || MonoSingleton<GameScene>.Instance.State != GameState.Running)
				return true;
			return false;
		}
	}

	/// <summary>
	/// Full sight cone in degrees used by CheckAttackState; it is set to 90 in _Awake, so the
	/// player must be under 45 degrees from forward.
	/// </summary>
	protected float m_FieldOfView;
	protected override void _Awake()
	{
		base._Awake();
		m_CharType = CharType.Boss;
		Skills = GetComponent<BossSkillSystem>();

		AState = AtkState.NotAtk;

		if (weapon != null)
		{
			AttackTime = m_Animation["attack"].length; // depend on the attack animation clip
		}	
		m_FieldOfView = 90f;
	}

	protected override void _Start()
	{
		base._Start();

		AttackSpeed = GetSetting().SpeedAttack;
		ApplyAtkSpeed();

		m_Motor.turningSpeed = TURNING_SPEED;
		m_FieldOfAttack = 85f;
	}

	protected override void OnPauseGame()
	{
		base.OnPauseGame();
		// Pausing also halts any skill in progress, the same call made on death and on retarget.
		Skills.ForceStop(-1);
	}

	protected override void BeforeUpdate() 
	{
		// Nothing runs, not even base.BeforeUpdate, when there is no player, the boss is dead or
		// the player is dead.
		if (m_Player != null && CState != CharState.Dead && PlayerComp.CState != CharState.Dead)
		{
			DistanceToTPos = GetDistance(m_TargetPosition);

			// Basic attacks and new skill requests are only considered outside the three skill
			// states, so a running skill is not cut off by another.
			if (CState != CharState.PreSkill && CState != CharState.Skill && CState != CharState.AfterSkill)
			{
				if (EnableAttack)
				{
					CheckAttackState();
				}
				ControlSkill();
			}

			// Targeting is skipped while staggered or attacking, and after PrepareSkill has
			// cleared m_EnableControl.
			if (CState != CharState.  GetHit && CState != CharState.Attack && m_EnableControl)
			{
				Targeting();
			}
			base.BeforeUpdate();
		}
	}

	public override void _Update() 
	{
		base._Update();

		switch (CState)
		{
			case CharState.Idle :
				break;
			case CharState.Attack :
				AttackTrigger();
				break;
			case CharState.Run :
				break;
			case CharState.Walk :
				break;
			case CharState.PreSkill :
				break;
			case CharState.Skill :
				break;
			case CharState.AfterSkill :
				break;
			case CharState.GetHit :
				// The stagger ends once m_DisableAttackTime drops below zero (Break sets it to the
				// break clip length); clearing isBreaked lets the next Break stagger again.
				if (m_DisableAttackTime < 0)
				{
					isBreaked = false;
					SetState(CharState.Idle);
				}
				break;
			case CharState.Dead :
				break;
			default:
				Debug.LogWarning("CState<CharState> is undefined: " + CState);
				break;
		}
	}

	protected override void Targeting() 
	{
		if (CState != CharState.Attack)
		{
			TargetPosition = PlayerComp.CurrentPosition;

			m_TargetPosition.y = CurrentPosition.y;  	   // keep the target at the same height

			CurrentDirection = (TargetPosition - CurrentPosition).normalized;

			// During skills the boss keeps turning its direction toward the player but does not
			// change its movement state.
			if (CState == CharState.Skill || CState == CharState.PreSkill || CState == CharState.AfterSkill)
				return;

			ControlMove();
		}
	}

	/// <summary>
	/// Both checks can pass in one frame: at DistanceToTPos 10, melee (under 15) and range (under
	/// 225) are both requested, and BossSkillSystem decides what happens.
	/// </summary>
	protected virtual void ControlSkill()
	{
		if (DistanceToTPos < 15)
		{
			Skills.PreSkill("melee");
		}

		// cast spell
		if (DistanceToTPos < 15 * 15)
		{
			Skills.PreSkill("range");
		}
	}

	/// <summary>
	/// The base boss always walks toward the target; BossCerberus overrides this to switch between
	/// run and walk.
	/// </summary>
	protected override void ControlMove()
	{
		SetState(CharState.Walk);
	}

	public override void SetState(CharState state)
	{
		// Once CState is Dead, every later call is ignored.
		if (CState != CharState.Dead)
		{
			base.SetState(state);

			switch (state)
			{
				case CharState.GetHit:
					DoAction("break", WrapMode.Once, false);
					// A kinematic rigidbody is not moved by physics forces while the break
					// animation plays.
					m_Motor.m_Rigidbody.isKinematic = true;
					break;
				case CharState.Dead:
					Die("die");
					Skills.ForceStop(-1);

					//enemy dies sound
					m_Audio.PlayOneShot(m_AudioBossDie);

					if (m_DeathEffect != null){ m_DeathEffect.Play(); }
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Switches the chase target and resets the boss; the control and attack flags are set again
	/// because Break and skills can clear them.
	/// </summary>
	public void ReTarget(GameObject target)
	{
		m_Player = target;
		SetState(CharState.Idle);

		EnableController = true;
		EnableAttack = true;
		Skills.ForceStop(-1);
	}

	public override void CheckAttackState()
	{
		bool attacking = false;
		// if player is close enough to attack

		if (PlayerComp != null && PlayerComp.CState != CharState.Dead &&
		    DistanceToTPos <=(GetSetting().Range * GetSetting().Range))
		{
			// Vector3.Angle is unsigned (0 to 180), so the cone is the same on both sides of
			// forward.
			m_Angle = Vector3.Angle(
				PlayerComp.m_Transform.localPosition - m_Transform.localPosition, m_Transform.forward);

			// limit 45 degrees for current sight
			if (m_Angle < m_FieldOfView * 0.5f)
			{
				m_Transform.LookAt(PlayerComp.m_Transform.localPosition);
				TargetPosition = PlayerComp.m_Transform.localPosition;

				CurrentDirection = (TargetPosition - CurrentPosition).normalized;

				SetState(CharState.Attack);
				attacking = true;
			}
		}
		// After the player leaves range, the Attack state is kept until the current swing's timer
		// runs out, then the previous state is restored.
		if (!attacking) // out of attack range
		{
			if (CurrentAttackTime <= 0 && CState == CharState.Attack)
			{
				SetState(m_CPreViousState);
			}
		}
	}

	/// <summary>
	/// Example: Damage 40, a skill multiplier of 1.5 (taken from m_SkillIndex, set by PrepareSkill)
	/// and a crit with CritMult 2 give 40*1.5*2 = 120. Adding 0.5 before the int cast rounds
	/// positive values to the nearest whole number, so 60.4 becomes 60 and 60.5 becomes 61.
	/// </summary>
	public override int CalculateDamage()
	{
		float damage = GetSetting().Damage;
		if (CState == CharState.Skill || CState == CharState.AfterSkill)
			damage *= GetBossSetting().Skills[m_SkillIndex].Damage;
		if (Random.Range(0f, 1f) < GetSetting().CritRate)
			damage *= GetSetting().CritMult;
		return (int) (damage + 0.5f);
	}

	/// <summary>
	/// Starts a swing only when the previous timer has expired. m_DidAttack is cleared so
	/// AttackTrigger fires its hit once per swing, and idle is queued to play after the attack
	/// clip.
	/// </summary>
	public override void Attack()
	{
		if(CurrentAttackTime <= 0)
		{
			CurrentAttackTime = AttackTime;
			m_Animation.Stop();
			m_DidAttack = false;
			m_Animation.wrapMode = WrapMode.Once;
			m_Animation.Play("attack");
			m_Animation.PlayQueued("idle");
		}
	}

	public override void ApplyDamage(int Damage)
	{
		base.ApplyDamage(Damage);

		if (CurrentHP <= 0)
		{
			// Quest progress is recorded before the death state and rewards, with the object's
			// name as the kill key.
			MonoSingleton<QuestSystem>.Instance.UpdateKillQuestProgress(QuestType.KILL_BOSS, name);

			SetState(CharState.Dead);

			PlayerComp.EarnEXP(GetBossSetting().EXP, Level);
			MonoSingleton<ChaosSystem>.Instance.AbsorbChaosPower(GetBossSetting().ChaosPoint);

			PlayerComp.Circle.SetColor(Color.red);
			PlayerComp.Circle.StartAnimation();

			MonoSingleton<BloodDropSystem>.Instance.DropBlood(m_Transform.localPosition);

			bool AliveOtherBoss = false;
			// Check if there's still any boss
			for (int i=0; i < Global.m_Enemies.Count; i++)
			{
				if (Global.m_Enemies[i].CType == CharType.Boss && Global.m_Enemies[i].CState != CharState.Dead)
				{
					AliveOtherBoss = true;
					break;
				}
			}

			// Check if there's still any boss
			for (int i=0; i < Global.m_Immortals.Count; i++)
			{
				if (Global.m_Immortals[i].CType == CharType.Boss && Global.m_Immortals[i].CState != CharState.Dead)
				{
					AliveOtherBoss = true;
					break;
				}
			}

			// Victory needs both conditions: the scene's boss count is zero, and no boss is alive
			// in either the enemy or the immortal list.
			if (ModelScene.Scene.GetBossNumber() == 0 && !AliveOtherBoss)
			{
				MonoSingleton<GameScene>.Instance.State = GameState.Win;
				ModelScene.Scene.MaxEnemyAtTime = 0;
				MonoSingleton<ItemManager>.Instance.GenerateAllItems(m_Transform.localPosition);
				tag = "Untagged"; // ignore next raycast

				// Kill all enemies
				for (int i=0; i < Global.m_Enemies.Count; i++)
				{
					// Enemies that are already dead are skipped, so their death handling does not
					// run again.
					if (Global.m_Enemies[i].CState == CharState.Dead) continue;
					Global.m_Enemies[i].CurrentHP = 0;
					Global.m_Enemies[i].SetState(CharState.Dead);
				}
			}
		}
	}

	/// <summary>
	/// A stagger needs all of these: not invulnerable or dodging, counter below 1, not already
	/// staggered, not stunned, a roll below the player's BreakRate and a second roll above UnBreak.
	/// Example: BreakRate 0.5 and UnBreak 0.8 give 0.5*0.2 = 10% per hit. The slash and blood
	/// effects play on every hit that gets past the first check, even without a stagger.
	/// </summary>
	public override void Break(Vector3 AttackerPos)
	{
		if (!isInvulnerable && !m_Dodge) 
		{
			if (m_Invulnerable < 1 && !isBreaked && (Status & StatusEffect.Stun) != StatusEffect.Stun)
			{
				if (Random.Range(0f, 1f) < PlayerComp.BreakRate)
				{
					if (Random.Range(0f, 1f) > GetSetting().UnBreak)
					{
						EnableAttack = false;
						EnableController = true;

						DisableAttackTime = m_Animation["break"].length;
						SetState(CharState.GetHit);
						isBreaked = true;
					}
				}
			}
			m_Slash.Play();
			m_Blood.Play();
		}
	}

	/// <summary>
	/// Every EnemyData lookup goes through GetBossSetting, so subclasses only override that method
	/// to change their config.
	/// </summary>
	public override EnemyData GetSetting()
	{
		return GetBossSetting();
	}

	public virtual BossData GetBossSetting()
	{
		// Config key for the base boss; each subclass passes its own name.
		return ModelEnemy.GetBossConfig("Dote", Level);
	}

	public override void ApplyAtkSpeed()
	{
		m_Animation["attack"].speed = AttackSpeed;
	}

	/// <summary>
	/// Raises the invulnerability counter and stops Targeting, then returns the length of the
	/// skill's "pre-" clip, whose name is built with ConvertName. FinishSkill must follow to lower
	/// the counter again.
	/// </summary>
	public override float PrepareSkill(int pSkillIndex)
	{
		m_SkillIndex = pSkillIndex;
		m_Invulnerable ++;
		m_EnableControl = false;
		return m_Animation ["pre-" + GetBossSetting().Skills[pSkillIndex].Name.ConvertName ()].length;
	}

	/// <summary>
	/// Undoes the counter increment from PrepareSkill; attack speed goes back to the config value,
	/// which drops any change made in the meantime.
	/// </summary>
	public override void FinishSkill()
	{
		m_Invulnerable --;
		// reset the attack speed base on other status effect
		AttackSpeed = GetBossSetting().SpeedAttack;
		ApplyAtkSpeed();
	}

	/// <summary>
	/// Each Fly(true) must be matched by a Fly(false); flying during a skill lifts the counter to
	/// 2, which makes isInvulnerable true.
	/// </summary>
	public void Fly(bool value)
	{
		if(value)
		{
			m_Invulnerable ++;
		}
		else
		{			
			m_Invulnerable --;
		}
	}

	/// <summary>
	/// Unity calls this when any camera starts rendering the boss. AlreadyAppeared is only set 0.5
	/// s later, so becoming visible again inside that window starts a second coroutine.
	/// </summary>
	void OnBecameVisible()
	{
		if (AlreadyAppeared)
			return;

		StartCoroutine(BossAppear());
	}

	IEnumerator BossAppear()
	{
		yield return new WaitForSeconds(0.5f);
		AlreadyAppeared = true;
	}
}

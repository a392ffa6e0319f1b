/*
 * Runs the player character in combat. Stats and equipment come from the account's current
 * character; _Start loads the weapon, avatar and passives, then fills HP and MP. _Update then runs
 * a per-frame state machine. It shares countdown timers (TimeToMove, DisableAttackTime,
 * m_TimeAnim, m_TimeAtk) with SetState, Attack and ForceBreak, so states hand off to each other
 * through those timers. Attacks step through a three-hit combo tracked by m_AtkOrder and AState,
 * and each swing damages enemies inside a cone. Damage, healing, mana, experience, death and
 * revive all end in HUD bar or label updates through singletons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("3War/Character/Player")]
public class Player : Character 
{
	#region PUBLIC_MEMBERS
	/// <summary>
	/// Multiplier folded into RawDamage; it starts at 1, so damage is unchanged until it is set.
	/// </summary>
	public float ChaosDamage			{set {m_ChaosDamage			= value;}}
	public float BreakRateBonus			{set {m_BreakRateBonus  	= value;}}
	public float UnbreakRateBonus		{set {m_UnbreakRateBonus	= value;}}
	public int	AtkOrder				{get {return m_AtkOrder;}}
	/// <summary>
	/// Direction used when SetState enters Slide, so it must be assigned before that call.
	/// </summary>
	public Vector3 SlideDirection		{set {m_SlideDirection 		= value;}}
	public Vector3 SkillDirection		{get {return m_SkillDirection;}}
	public PlayerSkillData CurrentSkill	{get {return m_CurSkillData;}}
	public PassiveSetting Passive		{get {return m_Passive;}}
	/// <summary>
	/// While true, the Run state neither enables attacking nor checks whether to slow down to a
	/// walk.
	/// </summary>
	public bool isHolding				{set {m_IsHolding			= value;}}
	
	public CharacterClassType CharClass;
	
	public Transform WeaponParent;
	public ParticleSystem Chaos;
	public ParticleSystem Slide;
	public ParticleSystem Heal;
	public AnimationPlane Circle;
	public ParticleSystem[] WeaponEffects;
	public ParticleSystem m_WalkingEffect;

	public AudioSource m_GOAudioFootsteps;
	public PlayerSound Sound;

	[HideInInspector] 
	public bool m_IsCrit;
	[HideInInspector] 
	public int m_EnemyLv;

	/// <summary>
	/// These factors multiply into MaxHP, RawDef and RawDamage, and default to 1.
	/// </summary>
	[HideInInspector] public float m_HPFactor		= 1;
	[HideInInspector] public float m_DefFactor		= 1;
	[HideInInspector] public float m_AtkFactor		= 1;
	#endregion PUBLIC_MEMBERS

	#region PRIVATE_MEMBERS
	protected float m_ChaosDamage		= 1;
	protected PassiveSetting m_Passive;
	
	protected PlayerSkillData m_CurSkillData;
	
	protected AudioSource m_WeaponAudio;
	
	protected Vector3 m_SlideDirection;
	protected Vector3 m_SkillDirection;
	
	/// <summary>
	/// Name of the combo clip last started; Attack compares it with "attack-N" to tell whether the
	/// swing of the current order has already played.
	/// </summary>
	protected string m_AtkAnim			 = string.Empty;
	
	/// <summary>
	/// Combo window: entering Attack sets it to 2 seconds, and if it has run out by the next Attack
	/// state the combo restarts at hit 1.
	/// </summary>
	protected float m_TimeAtk;
	/// <summary>
	/// Real time left on the current combo clip; Attack does nothing while it is positive.
	/// </summary>
	protected float m_TimeAnim;

	protected float m_BreakRateBonus	= 0;
	protected float m_UnbreakRateBonus	= 0;

	/// <summary>
	/// Current combo hit, 1 to 3; 4 means the combo is over and Attack resets it to 1.
	/// </summary>
	protected int	m_AtkOrder;
	/// <summary>
	/// Flat HP added inside MaxHP, and the rounded sum of armor, helmet and shoes values used by
	/// RawDef.
	/// </summary>
	protected int m_AmuletValue = 0;
	protected int m_ArmorValue	= 0;
	
	private bool	m_IsHolding;
	#endregion PRIVATE_MEMBERS
	
	#region ---------- UNITYFUNCTION ----------
	/// <summary>
	/// Sets player defaults before _Start: attacking off, combo at hit 1, and the "Enemy" tag as
	/// the target.
	/// </summary>
	protected override void _Awake()
	{
		base._Awake();
		
		m_CharType 		= CharType.Player;
		EnableAttack 	= false;
		m_AtkOrder		= 1;
		
		TargetTag		= "Enemy";
	}
	
	protected override void _Start()
	{
		// Level must be read before LoadWeapon and the item values, all of which come from the
		// current character config.
		Level	= this.GetSetting().Level;

		LoadWeapon();
		LoadAvatar();

		if(GetItem("amulet") != null)
		{
			m_AmuletValue = (int)GetItem("amulet").GetItemValue();
		}
		
		if(GetItem("armor") != null)
		{
			// Adding 0.5 before the int cast rounds to nearest, e.g. 3.2 + 2.1 + 1.4 = 6.7, plus
			// 0.5 is 7.2, cast to 7.
			m_ArmorValue = (int)(
				 GetItem("armor").GetItemValue()
				+GetItem("helmet").GetItemValue()
				+GetItem("shoes").GetItemValue() + 0.5f);
		}
			
		// Passives load before HP and MP are filled because MaxHP and MaxMP read m_Passive.
		LoadPassive();
		
		CurrentHP 		= MaxHP;
		CurrentMP		= MaxMP;

		// The weapon's speed becomes the attack speed, and ApplyAtkSpeed copies it onto the attack
		// and wind-up clips.
		AttackSpeed 	= GetItem("weapon").data.Speed;
		ApplyAtkSpeed();

		// Class tweaks come after ApplyAtkSpeed, so they override the clips they touch; for a
		// warrior, pre-atk-1 plays at 2 whatever the weapon speed.
		if(CharClass == CharacterClassType.WARRIOR)
		{
			m_Animation["post-atk"].speed 	= 2;
			m_Animation["pre-atk-1"].speed 	= 2;
			m_Animation["dash"].speed 		= 1.35f;
			m_Animation["break"].speed 		= 1.35f;
		}
		else if(CharClass == CharacterClassType.WITCH)
		{
			// A witch ignores weapon speed and uses a fixed 1.1, with pre-atk-3 then raised to
			// 1.375.
			AttackSpeed 	= 1.1f;
			ApplyAtkSpeed();
			m_Animation["pre-atk-3"].speed 	= 1.375f;
		}
		else if(CharClass == CharacterClassType.TAOIST)
		{
			m_Animation["break"].speed 		= 1.35f;
		}
		
		SetState(CharState.Idle);
		m_Motor.turningSpeed = 625; 
		
		// Adds 1 MP every 2 seconds, starting 2 seconds after start.
		InvokeRepeating("ManaRegen", 2, 2);
	}
	
	protected override void OnPauseGame()
	{
		base.OnPauseGame();
	}
	
	public override void _Update()
	{
		// Nothing runs while dead, stunned or paused, so the timers also stop counting down.
		if(IsEnable())
		{
			if(TimeToMove > 0)
				TimeToMove -= Time.deltaTime;
			
			if(DisableAttackTime > 0)
				DisableAttackTime -= Time.deltaTime;
			
			if(m_TimeAnim > 0)
				m_TimeAnim -= Time.deltaTime;
			
			if(m_TimeAtk > 0)
				m_TimeAtk -= Time.deltaTime;
			
			switch(CState)
			{
				case CharState.Walk:
					// Ends the walk once the distance to the target position reaches
					// DistanceStopMove, or once the walk time runs out.
					if(DistanceToTPos >= this.GetSetting().DistanceStopMove ||
				   	 TimeToMove <= 0)
					{
						TimeToMove = 0;
						SetState(CharState.Idle);
						PlayWalkingEffect(false);
					}
				break;
				
				case CharState.Run:
					if(!m_IsHolding)
					{
						EnableAttack = true;
						// Near the target, or out of time, the run slows to a walk timed to cover
						// DistanceStopMove, e.g. 2 / (4 × 1) = 0.5 s.
						if(DistanceToTPos <= this.GetSetting().DistanceStopRun || TimeToMove <= 0)
						{
							TimeToMove = (this.GetSetting().DistanceStopMove / (this.GetSetting().SpeedWalk * SpeedFactor));
							SetState(CharState.Walk);
						}
					}
				break;
				
				case CharState.Attack:
					Attack();
				break;
				
				case CharState.Slide:
					// The slide has two phases: when the dash time ends, post-dash starts for its
					// length minus 0.3 s with movement stopped; when that ends, the player is Idle
					// and control returns.
					if(TimeToMove <= 0)
					{
						if(m_Animation.IsPlaying("dash"))
						{
							Slide.Stop();
							Slide.Clear();
							PlayWalkingEffect(false);
							TimeToMove 	= m_Animation["post-dash"].length - 0.3f;
							
							DoAction("post-dash", WrapMode.Once, false);
							m_Motor.movementSpeed = 0;
						}
						else
						{
							SetState(CharState.Idle);
							m_EnableControl 	= true;
						}
					}
				break;
				
				case CharState.PreSkill:
					// Turns toward CurrentDirection at up to 100 degrees per second while the
					// skill winds up.
					if(CurrentDirection != Vector3.zero)
						m_Transform.rotation = Quaternion.RotateTowards(
							m_Transform.rotation, 
							Quaternion.LookRotation(CurrentDirection), 
							Time.deltaTime * 100f);
				break;
				
				case CharState.GetHit:
					// DisableAttackTime is set by ForceBreak to the real length of the break clip,
					// so hit recovery lasts as long as that animation.
					if(DisableAttackTime <= 0)
						SetState(CharState.Idle);
				break;
			}
			// Base update runs after the state logic, on the same frame.
			base._Update();
		}
	}
	#endregion
	
	#region  ---------- SET_GET ----------


	#region ---------- COMBAT_METHOD ----------
	/// <summary>
	/// Enters PreSkill, locks control and raises the invulnerability counter, which FinishSkill
	/// lowers, so the two calls must pair up; it always returns 1.
	/// </summary>
	public virtual float PrepareSkill(PlayerSkillData pSkillData)
	{
		SetState(CharState.PreSkill);
		m_EnableControl 		= false;
		// A counter rather than a flag, so skill and revive invulnerability can overlap.
		m_Invulnerable++;
		
		m_CurSkillData 			= pSkillData;
		
		m_Audio.PlayOneShot(Sound.audioSkill);
		PlayWalkingEffect(false);
		
		return 1f;
	}
	
	//The use case is that when the skill is un-interruptively,
	//This method will be invoke in skill aniamtion to make it fluidity
	public override void FinishSkill()
	{ 
		SetAttackState(AtkState.NotAtk);
		m_Invulnerable--;
	}
	
	/// <summary>
	/// Called each frame in Attack state, and gated by m_TimeAnim. A full cycle at order 1: PreAtk
	/// plays attack-1 and deals damage; Attack sees attack-1, moves to order 2 and plays pre-atk-2;
	/// this repeats up to order 4, then PostAtk resets the order to 1.
	/// </summary>
	public override void Attack ()
	{
		if(m_TimeAnim > 0)
			return;

		if(m_AtkOrder <= 3)
		{
			switch(AState)
			{
				case AtkState.PreAtk:
					SetAttackState(AtkState.Attack);
					m_AtkAnim 		= "attack-" + m_AtkOrder;
					// Clip length divided by playback speed gives real time, e.g. 0.8 / 2 = 0.4 s.
					m_TimeAnim 		= m_Animation[m_AtkAnim].length / m_Animation[m_AtkAnim].speed;
					DoAction(m_AtkAnim, WrapMode.Once, false);
					
					ActivateAttackEffect();

					if(m_AtkOrder == 3) {
						CamShake.Instance.DoShake();
					}
					
					// weapon audio
					float roll = Random.Range(0, 100);
					if(roll < 10) m_Audio.PlayOneShot (Sound.audioAtk1);
					else
					if(roll < 20) m_Audio.PlayOneShot (Sound.audioAtk2);

				break;
				
				case AtkState.Attack:
					if(m_AtkAnim == "attack-" + m_AtkOrder)
					{
						m_AtkOrder++;
						// Order 4 leaves AState at Attack, so the next call takes the else branch,
						// which plays post-atk and restarts the combo.
						if(m_AtkOrder > 3)
							break;
					}
				
					SetAttackState(AtkState.PreAtk);
					m_AtkAnim 		= "pre-atk-" + m_AtkOrder;
					m_TimeAnim 		= m_Animation[m_AtkAnim].length / m_Animation[m_AtkAnim].speed;
					DoAction(m_AtkAnim, WrapMode.Once, false);
				break;
				
				
				case AtkState.PostAtk:
					SetAttackState(AtkState.PreAtk);
					m_AtkAnim 		= "pre-atk-" + m_AtkOrder;
					m_TimeAnim 		= m_Animation[m_AtkAnim].length / m_Animation[m_AtkAnim].speed;
					DoAction(m_AtkAnim, WrapMode.Once, false);
				break;
				
				default: break;
			}
		}
		else
		{
			if(AState == AtkState.Attack)
			{
				SetAttackState(AtkState.PostAtk);
			}
			
			m_AtkOrder = 1;
		}
	}
	
	//Calculate hit damage including buff, item, critical
	public override int CalculateDamage ()
	{
		float Damage 	= RawDamage;
		
		//Skill
		if(CState == CharState.Skill || CState == CharState.AfterSkill)
			Damage *= m_CurSkillData.DamageMult;

		//Critical		
		if(Random.Range(0f, 1f) < GetSetting().CritRate + m_Passive.CritRate)
		{
			Damage *= GetSetting().CritMult + m_Passive.CritDamage;
			CamShake.Instance.DoShake();
			m_IsCrit = true;
		}
		else
			m_IsCrit = false;
		
		// Every damage calculation counts as one combo hit.
		MonoSingleton<ComboSystem>.Instance.Hit();
		
		// weapon audio
		if(Random.Range(0, 100) < 50) m_WeaponAudio.PlayOneShot (Sound.audioSlash1);
		else m_WeaponAudio.PlayOneShot (Sound.audioSlash2);
		
		// Rounds to nearest, e.g. 12.6 becomes 13.
		Damage 	= (int)(Damage + .5);
		
		return (int)Damage;
	}
	
	// Hit on attack finished
	protected override void DealDamage()
	{
		for(int i = 0; i < Global.m_Enemies.Count; i++)
		{
			if(Global.m_Enemies[i] != null && Global.m_Enemies[i].CState != CharState.Dead)
			{
				// A squared distance of 10 means a radius of about 3.16 units, with no square root
				// needed.
				float	Distance 	= (Global.m_Enemies[i].m_Transform.localPosition - m_Transform.localPosition).sqrMagnitude;
				if(Distance <= 10f)
				{
					float Angle 	= Vector3.Angle(Global.m_Enemies[i].m_Transform.localPosition - m_Transform.localPosition, m_Transform.forward);
					// The cone half-angle widens with the combo: 70, 80 and 90 degrees for hits 1
					// to 3.
					if(Angle < 60 + m_AtkOrder * 10)
					{
						DamageSystem.PlayerDealDamage(this, Global.m_Enemies[i], -1, 0);
						
						Global.m_Enemies[i].Break(m_Transform.localPosition);
					}
				}
			}
		}
	}
	
	#region WeaponEffect
	//Apply weapon speed to animation
	public override void ApplyAtkSpeed()
	{
		// Both the swing and the wind-up clips of hits 1 to 3 get AttackSpeed; because m_TimeAnim
		// divides by speed, a higher value shortens the whole combo.
		for(var i = 1; i <= 3; i++)
		{
			var sAni 	= "attack-" + i;
			m_Animation[sAni].speed 	= AttackSpeed;
			
			sAni 	= "pre-atk-" + i;
			m_Animation[sAni].speed 	= AttackSpeed;
		}
	}
	
	protected virtual void ActivateAttackEffect()
	{
		// Maps order 1 to 3 onto indices 0 to 2, so WeaponEffects needs at least three entries;
		// damage lands when the swing starts.
		WeaponEffects[m_AtkOrder - 1].Play();
		DealDamage();
	}
	#endregion WeaponEffect
	
	protected virtual void OnAttackState()
	{
		// Lunges along CurrentDirection at 2.3 times the weapon's speed.
		Move(CurrentDirection, GetItem("weapon").data.Speed * 2.3f, true, Vector3.zero);
		m_Motor.Reset();
	}
	
	public override void ApplyDamage(int Damage)
	{
		// Negative damage is healing and skips both invulnerability and dodge; positive damage
		// lands only when not invulnerable and the dodge roll fails.
		if(Damage < 0 || (m_Invulnerable <= 0 && Random.Range(0f, 1f) >= GetSetting().DodgeRate + m_Passive.DodgeRate))
		{
			m_Dodge 	= false;
			
			if(Damage > 0)
			{
				// e.g. 100 damage with 0.25 reduction gives 100 - 25 = 75; a hit always costs at
				// least 1 HP.
				m_QuantityOfHpChange 	= Damage - (int)(Damage * DamageReduction + 0.5f);
				if(m_QuantityOfHpChange <= 0)
					m_QuantityOfHpChange 	= 1;
			}
			else
				m_QuantityOfHpChange = Damage;
			
			CurrentHP 				-= m_QuantityOfHpChange;
			
			if(CurrentHP >= MaxHP)
				CurrentHP 	= MaxHP;
			
			if(CurrentHP <= 0)
				CurrentHP 	= 0;
			
			// The sign is flipped, so healing shows as a plus and damage as a red number.
			HPChange(-m_QuantityOfHpChange);
			
			if(CurrentHP <= 0) 
				Die();
		}
		else
		{
			m_Dodge 	= true;
			m_QuantityOfHpChange 	= 0;
			
			HPChange(0);
		}
	}
	//Make player break out the current action
	public override void Break(Vector3 AttackerPos)
	{
		// A dodged hit never breaks; otherwise the break chance is 1 - UnbreakRate, and the
		// Unstoppable bonus of 1 makes a break impossible.
		if(!m_Dodge && Random.Range(0f, 1f) > UnbreakRate)
			ForceBreak(AttackerPos);
	}
	
	public void ForceBreak(Vector3 AttackerPos)
	{
		// Skips UnbreakRate, but is still blocked by invulnerability, by an ongoing hit reaction
		// and by IsEnable.
		if(!isInvulnerable && CState != CharState.GetHit && IsEnable())
		{
			EnableAttack 		= false;
			EnableController 	= true;
			SetState(CharState.GetHit);
			
			// After a break, further breaks are blocked for 2.5 s.
			StartCoroutine(Unstoppable());
			
			DisableAttackTime 		= m_Animation["break"].length / m_Animation["break"].speed;
			
			// The attacker's height is flattened so the knockback stays horizontal.
			AttackerPos.y 			= CurrentPosition.y;

			BackwardDirection 		= (CurrentPosition - AttackerPos).normalized;
			// The player is knocked back at run speed while facing the attacker, or stays in place
			// while stunned.
			if((Status & StatusEffect.Stun) != StatusEffect.Stun)
				Move(BackwardDirection, GetSetting().SpeedRun * SpeedFactor, true, -BackwardDirection);
			else
				Move(BackwardDirection, 0, true, -BackwardDirection);
				
			DoAction("break", WrapMode.Once, false);

			if(Slide.isPlaying)
			{
				Slide.Stop();
				Slide.Clear();
			}

			PlayWalkingEffect(false);
			m_Audio.PlayOneShot(Sound.audioBreak);

			BreakEffect();
		}
	}
	
	protected virtual void BreakEffect()
	{
		CamShake.Instance.DoShake();
		StartCoroutine(GameScene.Instance.DisplayLabel("Break"));
	}
	
	protected virtual IEnumerator Unstoppable()
	{
		// Sets the bonus to 1 and then back to 0, rather than adding to it.
		m_UnbreakRateBonus = 1;
		yield return new WaitForSeconds(2.5f);
		m_UnbreakRateBonus = 0;
	}
	
	public void Drain(int Damage)
	{
		// No drain happens during any skill phase or after death.
		if(CState != CharState.Skill && 
		   CState != CharState.PreSkill && 
		   CState != CharState.AfterSkill &&
		   CState != CharState.Dead)
		{
			if(m_Passive.LifeDrain_Item > 0)
			{
				// e.g. 200 damage at a 0.03 rate gives 6 HP; truncation to 0 becomes at least 1.
				int LifeDrain	= (int)(Damage * m_Passive.LifeDrain_Item);
				if(LifeDrain <= 0)
					LifeDrain	= 1;
				
				CurrentHP		+= LifeDrain;
				if(CurrentHP >= MaxHP)
					CurrentHP	= MaxHP;

				HPChange(LifeDrain);
			}
			
			if(m_Passive.ManaDrain_Item > 0)
			{
				int ManaDrain	= (int)(Damage * m_Passive.ManaDrain_Item);
				if(ManaDrain <= 0)
					ManaDrain	= 1;
				
				CurrentMP		+= ManaDrain;
				if(CurrentMP >= MaxMP)
					CurrentMP	= MaxMP;
				
				UpdateMpBar();
			}
		}
	}
	
	//Use when player plays skill; a negative cost refills
	public override void ReduceMP(int mpCost)
	{
		CurrentMP 	-= mpCost;
		
		// Only the upper bound is clamped, so a refill never exceeds MaxMP.
		if(CurrentMP >= MaxMP)
			CurrentMP = MaxMP;
		
		UpdateMpBar();
	}
	
	//Activate when player hp are changing
	public override void HPChange(int factor)
	{
		UpdateHpBar();
		
		// A loss also flashes the red frame and breaks the combo counter; the bracketed codes set
		// the NGUI label colour.
		if(factor < 0) 
		{
			MonoSingleton<RedFrame>.Instance.Play();
			MonoSingleton<ComboSystem>.Instance.Break();
			
			MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ff0000]" + (-factor) + "[-]", transform.position, 1);
		}
		else
		if(factor == 0) MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[7fff00]miss[-]", m_Transform.localPosition, 1);
		else MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[7fff00]+" + factor + "[-]", m_Transform.localPosition, 1);
	}
	
	public override void UpdateHpBar()
	{
		// The float cast avoids integer division, e.g. 50 / 200 = 0.25.
		MonoSingleton<PlayerHealthBar>.Instance.Adjust((float)CurrentHP / MaxHP);
	}
	
	protected virtual void UpdateMpBar()
	{
		MonoSingleton<PlayerManaBar>.Instance.Adjust(	CurrentMP / MaxMP);
	}
	
	protected virtual void ManaRegen()
	{
		if(CurrentMP < MaxMP)
		{
			CurrentMP++;
			
			if(CurrentMP >= MaxMP)
				CurrentMP = MaxMP;
			
			UpdateMpBar();
		}
	}
	
	public virtual IEnumerator PlayHealEffect(float time)
	{
		Heal.Play();
		yield return new WaitForSeconds(time);
		Heal.Stop();
	}
	
	/// <summary>
	/// SetState(Dead) also zeroes HP and refreshes the bar; SetState ignores the change while in
	/// PreSkill or Skill.
	/// </summary>
	public override void Die()
	{	
		SetState(CharState.Dead);
		DoAction("die", WrapMode.ClampForever, false);

		m_Audio.PlayOneShot(Sound.audioDie);
		
		PlayWalkingEffect(false);
		Slide.Stop();
		Slide.Clear();
		
		GameScene.Instance.State = GameState.Lose;
		
		for(int i = 0; i < Global.m_Enemies.Count; i++)
		{
			if(Global.m_Enemies[i] != null && Global.m_Enemies[i].CState != CharState.Dead)
			{
				Global.m_Enemies[i].CancelAttack();
			}
		}
		
		MonoSingleton<PlayerSkillController>.Instance.ResetAllCooldown();
	}
	
	/// <summary>
	/// The order matters: the game is set running and the player Idle before healing, and
	/// invulnerability starts before enemies retarget. The healing goes through ApplyDamage and
	/// ReduceMP with negative values.
	/// </summary>
	public void Revive()
	{
		MonoSingleton<GameScene>.Instance.State = GameState.Running;
		
		SetState(CharState.Idle);
		m_Collider.enabled 		= true;
		EnableController 		= true;
		
		StartCoroutine(YouCantHurtMeAnymore());
		
		ApplyDamage(-MaxHP);
		ReduceMP(-MaxMP);
		
		m_AtkOrder 				= 1;
		
		// Bosses retarget this player directly; other tagged objects that have a Mob component
		// detect a target again.
		foreach(GameObject go in GameObject.FindGameObjectsWithTag("Enemy"))
		{
			Boss boss 	= go.GetComponent<Boss>();
			
			if(boss == null)
			{
				Mob mob 	= go.GetComponent<Mob>();
				
				if(mob != null)
				{
					mob.DetectTarget();
				}
			}
			else
			{
				boss.ReTarget(gameObject);
			}
		}

		OnResumeGame();
		
		for(int i = 0; i < Global.m_Enemies.Count; i++)
			Global.m_Enemies[i].SendMessage("OnResumeGame", SendMessageOptions.DontRequireReceiver);
	}
	
	public void EarnEXP(int pExp, int pEnemyLevel)
	{
		if(pExp <= 0)
			return;
		
		// An enemy above the player's level counts as the player's level.
		if(Level <= pEnemyLevel)
			pEnemyLevel = Level;

		CharacterStruct Character = Account.Instance.CurrentCharacter;

		pExp *= ModelEvent.EventMultipleExp;

		if(Level < pEnemyLevel)
			Account.Instance.tmpEXP 	+= pExp;
		else
		{
			// Loses 10% per level the player is above the enemy, never below 0, e.g. 100 × (1 - 3
			// × 0.1) = 70.
			float tmpExp = (pExp * (1 - (Level - pEnemyLevel) * 0.1f)); 
			Account.Instance.tmpEXP		+= (tmpExp > 0 ? tmpExp : 0);
		}

		// Stored plus pending experience past MaxEXP triggers a level-up; otherwise the bar shows
		// progress within the level, e.g. (1500 - 1000) / (2000 - 1000) = 0.5.
		float EXP 	= Character.EXP + Account.Instance.tmpEXP;
		if(EXP > GetSetting().MaxEXP)
			StartCoroutine(LevelUp());
		else
			MonoSingleton<PlayerExpBar>.Instance.Adjust( (EXP - GetSetting().MinEXP) / (GetSetting().MaxEXP - GetSetting().MinEXP));
	}
	
	IEnumerator LevelUp()
	{
		// Player data is reloaded before GetSetting is read for the bar and before the refill.
		Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
		
		MonoSingleton<PlayerExpBar>.Instance.LevelUp(GetSetting().Level);

		ApplyDamage(-MaxHP);
		ReduceMP(-MaxMP);

		m_Audio.Stop();
		m_Audio.PlayOneShot (Sound.audioChaos);

		// Flags a new skill per character ID in PlayerPrefs.
		PlayerPrefsX.SetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, true);

		yield return 0;
	}
	#endregion COMBAT_METHOD
	
	public override void SetState(CharState state)
	{
		// Skill lock: from PreSkill only Skill is accepted, and from Skill only AfterSkill; any
		// other request, including Dead and GetHit, is ignored.
		if(CState == CharState.PreSkill && state != CharState.Skill)
			return;
	
		if(CState == CharState.Skill && state != CharState.AfterSkill)
			return;
		
		base.SetState(state);
		
		if(state == CharState.Idle)
		{
			EnableAttack = false;
			m_Motor.m_Rigidbody.isKinematic = false;
			m_Motor.Freeze();
		}
		
		if(state == CharState.Dead)
		{
			m_Motor.Freeze();
			CurrentHP 	= 0;
			UpdateHpBar();
		}
		
		if(state == CharState.Walk)
		{
			EnableAttack = true;
			PlayWalkingEffect(true);
			
			Move(CurrentDirection, GetSetting().SpeedWalk * SpeedFactor, true, Vector3.zero);
			
			// The last argument depends on whether the walk follows an attack.
			DoAction("walk", WrapMode.Loop, m_CPreViousState != CharState.Attack);

			m_Motor.Reset();
		}
		
		if(state == CharState.Run)
		{
			Move(CurrentDirection, GetSetting().SpeedRun * SpeedFactor, true, Vector3.zero);
			
			DoAction("run", WrapMode.Loop, m_CPreViousState != CharState.Attack);
			
			m_Motor.Reset();
			
			PlayWalkingEffect(true);
		}
		
		if(state == CharState.Slide)
		{
			Move(m_SlideDirection, GetSetting().SpeedSlide, false, Vector3.zero);
			
			DoAction("dash", WrapMode.Once, false);
			
			m_Motor.FreezeRotation();
			Slide.Play();
			PlayWalkingEffect(false);
			m_Audio.Stop();
			m_Audio.PlayOneShot (Sound.audioSlide);
			
			m_EnableControl = false;
			EnableAttack = false;
		}
		
		if(state == CharState.GetHit)
		{
			m_Motor.Reset();
		}
		
		if(state == CharState.Attack)
		{
			// The combo restarts at hit 1 only when the 2-second window has expired; otherwise it
			// continues from the current order.
			if(m_TimeAtk <= 0)
				m_AtkOrder 	= 1;
					
			m_TimeAtk 	= 2;

			OnAttackState();
			
			PlayWalkingEffect(false);
		}
		
		if(state == CharState.PreSkill || state == CharState.AfterSkill)
		{
			Stop();
			m_Motor.Freeze();
		}

		if(state == CharState.Skill)
			m_Motor.Reset();
	}
	
	public void SetAttackState(AtkState state)
	{
		// No change while in Skill or when the state is the same; PostAtk restarts the combo and
		// plays post-atk, with m_TimeAnim holding Attack off until it ends.
		if(AState != state && CState != CharState.Skill)
		{
			AState 		= state;
			if(state == AtkState.PostAtk)
			{
				m_AtkOrder = 1;
				m_AtkAnim 		= "post-atk";
				m_TimeAnim 		= m_Animation[m_AtkAnim].length / m_Animation[m_AtkAnim].speed;
				DoAction(m_AtkAnim, WrapMode.Once, false);
			}
		}
	}
	
	public virtual bool IsEnable()
	{
		if((CState == CharState.Dead) || 
		   (Status & StatusEffect.Stun) == StatusEffect.Stun ||
		   paused)
			return false;
		else
			return true;
	}
	
	IEnumerator YouCantHurtMeAnymore()
	{
		// Adds 2 seconds to the shared invulnerability counter.
		m_Invulnerable ++ ;
		yield return new WaitForSeconds(2);
		m_Invulnerable -- ;
	}
	
	protected void PlayWalkingEffect(bool value)
	{
		if(value)
		{
			// Starts only when the footsteps are silent, so repeated calls don't restart the
			// sound; stopping always happens.
			if(!m_GOAudioFootsteps.isPlaying)
			{
				m_GOAudioFootsteps.Play();
				m_WalkingEffect.Play ();
			}
		}
		else
		{
			m_GOAudioFootsteps.Stop();
			m_WalkingEffect.Stop();
		}
	}
	#endregion SET_GET
	
	#region  ---------- EQUIP_AND_SKIN ----------
	#region REFERENCE
	public virtual PlayerData GetSetting()
	{
		// Stats are read fresh on every call, so any change to the config shows up immediately.
		return Account.Instance.CurrentCharacter.Character.CurrentConfig;
	}
	
	public virtual ModelSkill GetDataSkills()
	{
		return Account.Instance.CurrentCharacter.Skills;
	}
	
	/// <summary>
	/// Maps a slot name to the equipped item; any other name returns null.
	/// </summary>
	protected virtual Item GetItem(string type)
	{
		switch (type)
		{			
		case "weapon": 	return Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped;
		case "armor":	return Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped;
		case "amulet":	return Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped;
		case "helmet":	return Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped;
		case "shoes":	return Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped;
		default:											  return null;
		}
	}
	#endregion REFERENCE
	
	protected virtual void LoadWeapon()
	{
		GameObject weaponObject = null;
		try
		{
			// The prefab path is built from the class and the converted weapon name; weapons of 4
			// stars or more get a rarity effect as a child, and at exactly 4 stars the effect
			// takes the weapon's mesh.
			weaponObject = Instantiate(Resources.Load("Prefabs/Weapons/" + CharClass + "/" + GetItem("weapon").data.Name.ConvertName(), typeof(GameObject))) as GameObject;
			if(GetItem("weapon").Star >= 4)
			{
				GameObject effectPrefab= Resources.Load("Prefabs/WeaponEffects/" + CharClass + "/" + GetItem("weapon").Star.ConvertStarToRarityNoColor()) as GameObject; 
				if(effectPrefab!=null)
				{
					GameObject effect = NGUITools.AddChild(weaponObject, effectPrefab);
					effect.transform.localRotation=effectPrefab.transform.localRotation;
					effect.transform.localPosition= effectPrefab.transform.localPosition;
					if(GetItem("weapon").Star == 4)
					{
						effect.GetComponent<MeshFilter>().mesh=weaponObject.GetComponent<MeshFilter>().mesh;
					}
				}
			}
		}
		catch(System.Exception)
		{
			Debug.LogError(Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped);
			Debug.LogError(GetItem("weapon").data.Name);
		}
			
		weapon = weaponObject.transform;
		weapon.parent = WeaponParent;
		// The prefab's own world position and rotation become local offsets under WeaponParent.
		weapon.localPosition = weapon.position;
		weapon.localRotation = weapon.rotation;
		weapon.localScale = Vector3.one;
		
		m_WeaponAudio	= weapon.audio;
		
	}
	
	protected virtual void LoadPassive()
	{
		// Passive skills load first, then item passives, into a new PassiveSetting.
		m_Passive = new PassiveSetting();
		m_Passive.LoadPassive(Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills);
		m_Passive.LoadPlayerItemPassive();
	}
	
	protected virtual void LoadAvatar()
	{
		m_Skin.GetComponent<PlayerAvatarLoader>().LoadAvatar(Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped);
	}
	
	#endregion EQUIP_AND_SKIN
	
	#region  ---------- PROPERTIES ----------
	/// <summary>
	/// e.g. (500 HP + 100 amulet) × (1 + 0.2) × 1 = 720, truncated to int.
	/// </summary>
	public override int	MaxHP		{get	{return (int)((GetSetting().HP + m_AmuletValue) * (1f + m_Passive.HP) * m_HPFactor);}}
	public int	MaxMP		{get	{return (int)(GetSetting().MP * (1f + m_Passive.MP));}}
	
	/// <summary>
	/// Armor scales with item passives, and the sum is scaled by the defence buff.
	/// </summary>
	public float RawDef			{get {return (GetSetting().Def * m_DefFactor + m_ArmorValue * (1f + m_Passive.Def_Item)) * m_Passive.BuffDef;}}
	
	public float BreakRate	{get	{return GetSetting().BreakRate + m_Passive.BreakRate + m_BreakRateBonus;}}
	//Chance that character can't get break ?
	public float UnbreakRate{get	{return GetSetting().BreakImmunity + m_Passive.BreakImmunity + m_UnbreakRateBonus;}}

	/// <summary>
	/// e.g. (20 + 30 × 1.1) × 1 × 1 × 1 = 53.
	/// </summary>
	public float RawDamage		{get {return (GetSetting().AttackDamage + GetItem("weapon").GetItemValue() * (1f + m_Passive.WeaponAtk)) * (1f + m_Passive.BuffAtk) * m_ChaosDamage * m_AtkFactor;}}
	/// <summary>
	/// e.g. 100 / (100 + 50 × 2) = 0.5 reduction against a level-2 enemy.
	/// </summary>
	public float DamageReduction{get {return RawDef / (RawDef + 50 * m_EnemyLv);}}

	
	#endregion PROPERTIES
}

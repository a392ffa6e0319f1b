/// <summary>
/// Boss that fires a fan of seven pooled black-hole projectiles per attack and switches between
/// running and walking using cooldown timers. _Update counts the delays down before the base
/// update. ControlMove forces Run whenever the target is far, and otherwise switches state only
/// once the opposite delay has expired. The projectiles are spawned once in _Start at m_InitPos,
/// launched together from the weapon when elapsed attack time passes 0.67 s, and returned there
/// after exploding.
/// </summary>
public class BossMoto : Boss {
	
	//Shooting Ability
	private UnityEngine.Transform[] m_Projectiles;
	private WeaponProjectile[] m_Triggers;
	private UnityEngine.Vector3 m_InitPos 	= new UnityEngine.Vector3 (77, 77, 77);
	
	#region - CONTROL -
	protected float m_DelayToRun;
	protected float m_DelayToWalk;
	protected float TIME_RUN;
	protected float TIME_WALK;
	#endregion
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		m_Projectiles		= new UnityEngine.Transform[7];
		m_Triggers			= new WeaponProjectile[7];
		AttackTime			= m_Animation["attack"].length + m_Animation["idle"].length;
		m_TimeAttackPoint	= 0.67f;
		m_FieldOfAttack 	= 45;
		
		//Control
		m_DelayToRun	= m_DelayToWalk = 0;
	}
	
	protected override void _Start ()
	{
		base._Start ();
		
		UnityEngine.Transform _proj		= UnityEngine.Resources.Load (Constants.EFFECT_PREFABS + "BlackHole", typeof(UnityEngine.Transform)) as UnityEngine.Transform;
		for (int i=0; i<m_Projectiles.Length; i++) {
			m_Projectiles [i]		= UnityEngine.Object.Instantiate (_proj, m_InitPos, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
			m_Triggers [i]	= m_Projectiles[i].GetComponent<WeaponProjectile>();
			m_Triggers [i].user = this;
		}
		
		//Control
		TIME_RUN	= m_Animation["run"].length;
		TIME_WALK	= m_Animation["walk"].length;
	}
	
	//Update
	public override void _Update ()
	{
		//Control		
		if (m_DelayToRun > 0)
			m_DelayToRun 	-= UnityEngine.Time.deltaTime;
		if (m_DelayToWalk > 0)
			m_DelayToWalk 	-= UnityEngine.Time.deltaTime;
		
		base._Update ();
	}
	
	protected override void ControlMove ()
	{
		//Check Boss State
		if ((TargetPosition - CurrentPosition).sqrMagnitude > 49) {
			if (CState == CharState.Walk)
				m_DelayToWalk		= TIME_RUN;		//Don't walk for sec
			SetState(CharState.Run);
		}
		else if (m_DelayToWalk <= 0) {
			if (CState == CharState.Run)
				m_DelayToRun		= TIME_WALK;
			SetState(CharState.Walk);
		}
		else if (m_DelayToRun <= 0) {
			if (CState == CharState.Walk)
				m_DelayToWalk		= TIME_RUN;
			SetState(CharState.Run);
		}
	}
	
	public override void ApplyAtkSpeed ()
	{
		m_Animation["attack"].speed 	= AttackSpeed;
	}
	
	protected override void ControlSkill ()
	{
		//Find a Skill to use
		if (DistanceToTPos < 16) {
			Skills.PreSkill ("melee");
		}
		
		if (DistanceToTPos < 200) {
			Skills.PreSkill ("range");
		}
	}
	
	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Dadamoto", Level);
	}
	
	#region - FUNCTIONS -
	protected override void AttackTrigger ()
	{
		// Fires once per attack, when AttackTime minus CurrentAttackTime exceeds 0.67 s.
		if (!m_DidAttack && CurrentAttackTime < AttackTime - m_TimeAttackPoint) {
			//Change Attack State
			m_DidAttack							= true;
			
			int side				= -1;
			for (int i=0; i<m_Projectiles.Length; i++) {
				//Spawn Projectile
				side					*= -1;	//1 is Left and -1 is Right
				m_Projectiles[i].localPosition	= weapon.position;
				if (i == 0) {
					StartCoroutine (Shot (i, 3f, CurrentDirection * 0.1f));			//Shot Middle
				} else {
					// Integer division pairs the side shots, so indexes 1 to 6 get yaws of -20,
					// 20, -40, 40, -60 and 60 degrees around the centre shot.
					StartCoroutine (Shot (i, 3f, UnityEngine.Quaternion.Euler (0,side * ((i-1)/2 * 20 + 20),0) * CurrentDirection  * 0.1f));
				}
			}
			
			//Play Sound
			m_Audio.PlayOneShot (m_AudioAttack);
		}
	}
	
	System.Collections.IEnumerator Shot (int index, float time, UnityEngine.Vector3 direction)
	{	
		m_Triggers[index].isTrigger	= false;
		// Each shot travels 0.1 of the facing vector per fixed step for up to 3 s, or until its
		// trigger flag is set, then explodes where it stopped and is parked again.
		while (time > 0 && !m_Triggers[index].isTrigger)
		{
			Extensions.Move (m_Projectiles[index], direction, true);
			time 	-= UnityEngine.Time.fixedDeltaTime;
			yield return new UnityEngine.WaitForFixedUpdate ();
		}
		
		Explode (m_Projectiles[index].localPosition);
		m_Projectiles [index].position	= m_InitPos;
	}
		
	void Explode (UnityEngine.Vector3 pos)
	{
		for (int i=0; i<Global.m_Players.Count; i++)
		{
			// Same blast as the thrown balls: a squared radius of 5, skipping missing or
			// invulnerable players.
			if (Global.m_Players[i])
				if (!Global.m_Players[i].isInvulnerable)
				if ((pos - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude <= 5)
				{
					Global.m_Players[i].ApplyDamage(CalculateDamage ());
					
					if (UnityEngine.Random.Range (0f, 1f) <= GetSetting().Break)
					{
						Global.m_Players[i].Break (m_Transform.localPosition);
					}
				}
		}
	}
	#endregion
}

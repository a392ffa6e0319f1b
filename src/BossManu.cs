/// <summary>
/// Boss that throws two pooled energy balls per attack, one from each hand, over a six-clip
/// sequence. _Awake sums the clip lengths into AttackTime, and _Start derives the throw windows
/// from the same clips and spawns the balls parked at m_InitPos. AttackTrigger launches ball 0 and
/// ball 1 at the elapsed times where attack-1 and attack-2 begin in the unscaled sequence.
/// FireProjectile flies a ball until it times out or its trigger reports contact, then Explode
/// damages nearby players and the ball returns to the parking spot.
/// </summary>
public class BossManu : Boss {
	
	public UnityEngine.Transform m_HandLeft;
	public UnityEngine.Transform m_HandRight;
	private UnityEngine.Transform[] m_Balls;
	private WeaponProjectile[] m_Triggers;
	private UnityEngine.Quaternion[] m_Quaternions;
	/// <summary>
	/// Parking spot where the balls sit between throws; each ball is moved back here after it
	/// explodes.
	/// </summary>
	private UnityEngine.Vector3 m_InitPos 	= new UnityEngine.Vector3 (77, 77, 77);
	private float m_TimeAtkBackswing;
	private float m_TimeAtkAgain;
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		m_Balls 		= new UnityEngine.Transform[2];
		m_Triggers 		= new WeaponProjectile[2];
		m_Quaternions 	= new UnityEngine.Quaternion[2];
		AttackTime		= m_Animation["pre-atk-1"].length + m_Animation["pre-atk-2"].length
			+ m_Animation["attack-1"].length + m_Animation["attack-2"].length
				+ m_Animation["post-atk"].length + m_Animation["idle"].length;
		m_FieldOfAttack 	= 45;
	}
	
	protected override void _Start ()
	{
		base._Start ();
		
		// The elapsed-time windows follow the queued order pre-atk-1, attack-1, pre-atk-2. For
		// example, clips of 0.5, 0.4 and 0.6 s give a first throw between 0.5 and 0.9 s, a re-arm
		// between 0.9 and 1.5 s, and a second throw after 1.5 s.
		m_TimeAttackPoint 	= m_Animation["pre-atk-1"].length;
		m_TimeAtkBackswing 	= m_Animation["pre-atk-1"].length + m_Animation ["attack-1"].length;
		m_TimeAtkAgain 		= m_Animation["pre-atk-1"].length + m_Animation["pre-atk-2"].length 
			+ m_Animation ["attack-1"].length;	
		
			UnityEngine.Transform _proj		= UnityEngine.Resources.Load (Constants.EFFECT_PREFABS + "EnergyBall", typeof(UnityEngine.Transform)) as UnityEngine.Transform;
		for (int i=0; i<2; i++) {
			m_Balls [i]		= UnityEngine.Object.Instantiate (_proj, m_InitPos, _proj.rotation) as UnityEngine.Transform;
			m_Triggers [i]	= m_Balls[i].GetComponent<WeaponProjectile>();
			m_Triggers [i].user = this;
			// Keeps the prefab rotation so each throw can combine it with the boss's current
			// facing.
			m_Quaternions [i]	= _proj.rotation;
		}
	}
	
	public override void Attack ()
	{
		if (CurrentAttackTime <= 0) {
			CurrentAttackTime 				= AttackTime;
			m_Animation.Stop ();
			m_DidAttack						= false;
			m_Animation.wrapMode 			= UnityEngine.WrapMode.Once;
			m_Animation.Play ("pre-atk-1");
			m_Animation.PlayQueued ("attack-1");
			m_Animation.PlayQueued ("pre-atk-2");
			m_Animation.PlayQueued ("attack-2");
			m_Animation.PlayQueued ("post-atk");
			m_Animation.PlayQueued ("idle");
		}
	}
	
	protected override void AttackTrigger ()
	{
		if (!m_DidAttack) {
			if (CurrentAttackTime < AttackTime - m_TimeAttackPoint 
				&& CurrentAttackTime > AttackTime - m_TimeAtkBackswing
			){
				//Throw
				m_Balls[0].localPosition	= m_HandLeft.position;
				m_Balls[0].localRotation	= m_Transform.localRotation * m_Quaternions[0];
				// The ball flies a quarter of the facing vector per fixed step, for up to 1.5 s.
				StartCoroutine (FireProjectile(0,1.5f, CurrentDirection * 0.25f));
				
				m_Audio.PlayOneShot (m_AudioAttack);
				
				//Change State
				m_DidAttack		= true;
			}
			else if (CurrentAttackTime < AttackTime - m_TimeAtkAgain) {
				//Throw
				m_Balls[1].localPosition	= m_HandRight.position;
				m_Balls[1].localRotation	= m_Transform.localRotation * m_Quaternions[1];
				StartCoroutine (FireProjectile(1,1.5f, CurrentDirection * 0.25f));
				
				m_Audio.PlayOneShot (m_AudioAttack);
				
				//Change State
				m_DidAttack		= true;
			}
		}
		else {
			if (CurrentAttackTime < AttackTime - m_TimeAtkBackswing
				&& CurrentAttackTime > AttackTime - m_TimeAtkAgain)
				m_DidAttack		= false;
		}
	}
	
	protected override void ControlSkill ()
	{
		//Find a Skill to use
		if (DistanceToTPos < 15) {
			Skills.PreSkill ("melee");
		}
		
		if (DistanceToTPos < 150) {
			Skills.PreSkill ("range");
		}
	}
	
	public override void ApplyAtkSpeed ()
	{
		//Attack
		m_Animation["attack-1"].speed 			= AttackSpeed;
		m_Animation["attack-2"].speed 			= AttackSpeed;
		m_Animation["pre-atk-1"].speed 			= AttackSpeed;
		m_Animation["pre-atk-2"].speed 			= AttackSpeed;
		m_Animation["post-atk"].speed 			= AttackSpeed;
	}
	
	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Manu", Level);
	}
	
	#region - FUNCTIONS -
	System.Collections.IEnumerator FireProjectile (int index, float time, UnityEngine.Vector3 direction)
	{	
		// Clearing the flag first stops a hit from an earlier flight from ending this one at once.
		// The flight ends when time runs out or isTrigger turns true; for example, 1.5 s at a 0.02
		// s fixed step is 75 steps.
		m_Triggers[index].isTrigger	= false;
		while (time > 0 && !m_Triggers[index].isTrigger)
		{
			Extensions.Move (m_Balls[index], direction, true);
			time 	-= UnityEngine.Time.fixedDeltaTime;
			yield return new UnityEngine.WaitForFixedUpdate ();
		}

		Explode (m_Balls[index].localPosition);
		m_Balls [index].position	= m_InitPos;
	}
	
	void Explode (UnityEngine.Vector3 pos)
	{
		// Each present, vulnerable player within squared distance 5 (about 2.24 units) takes a
		// fresh CalculateDamage. The break roll succeeds when a value in 0..1 is at most Break,
		// and the push comes from the boss position rather than from the blast.
		for (int i=0; i<Global.m_Players.Count; i++)
		{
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

	public override void SetCoopComponent ()
	{
		base.SetCoopComponent ();
	}
}

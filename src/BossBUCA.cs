/*
 * Boss whose basic attack is an energy ball dropped from above the player. One projectile and one
 * explosion effect are instantiated in _Start and parked at a far-off position. AttackTrigger
 * moves the ball over the player and Shot lowers it every fixed step; Explode then damages nearby
 * players, and the ball is parked again. Skill ranges and the config key differ from the base
 * boss.
 */
using UnityEngine;
using System.Collections;

public class BossBuca : Boss {
	public Transform m_EnergyBall;
    public Transform m_Explosion;

	//sound
	public AudioClip m_AudioExplode;
	
	private Transform m_Projectile;
	private Transform m_EffTrans;
	private ParticleSystem m_Eff;
	/// <summary>
	/// Parking spot for the reused projectile and explosion between shots.
	/// </summary>
	private Vector3 m_InitPos = new Vector3(77f, 77f, 77f);

	protected override void _Awake(){
		base._Awake();

		AttackTime = m_Animation["attack"].length + m_Animation["idle"].length; // depend on the attack animation clip
		// Delay, in seconds of the attack timer, before the ball is dropped.
		m_TimeAttackPoint = 0.3f;
		m_FieldOfAttack = 45f; // limit 45 degrees for current sight
	}

	protected override void _Start(){
		base._Start();

		m_Projectile = Instantiate (m_EnergyBall) as Transform;
		m_Projectile.localPosition = m_InitPos;
		m_EffTrans = Instantiate(m_Explosion) as Transform;
		m_EffTrans.localPosition = m_InitPos;
		m_Eff = m_EffTrans.GetComponent<ParticleSystem>();
	}

	public override void ApplyAtkSpeed() {
		m_Animation["attack"].speed = AttackSpeed;
	}

	protected override void ControlSkill(){
		if (DistanceToTPos < 16)
		{
			Skills.PreSkill("melee");
		}
		
		// cast spell
		if (DistanceToTPos < 200)
		{
			Skills.PreSkill("range");
		}
	}

	public override BossData GetBossSetting() {
		return ModelEnemy.GetBossConfig ("Buca",Level);
	}

	protected override void AttackTrigger ()
	{
		// Fires once per swing after CurrentAttackTime has fallen more than m_TimeAttackPoint
		// below AttackTime; for example, with AttackTime 2.0 it fires once the timer is under 1.7.
		if(!m_DidAttack && CurrentAttackTime < AttackTime - m_TimeAttackPoint)
		{
			m_DidAttack = true;

			m_Projectile.localPosition = new Vector3(PlayerComp.CurrentPosition.x, 17f, PlayerComp.CurrentPosition.z);
			// Speed is per fixed step: with a fixedDeltaTime of 0.02 the ball falls 0.6 per step,
			// reaching height 1 from 17 in about 27 steps (0.54 s), inside the 1 s limit.
			StartCoroutine(Shot(1f, -30f * Time.fixedDeltaTime));
			m_Audio.PlayOneShot(m_AudioAttack);
		}

	}

	/// <summary>
	/// Stops at whichever comes first, the time budget or the ball falling below height 1, and
	/// explodes wherever the ball then is.
	/// </summary>
	IEnumerator Shot (float time, float speed){
		while (time > 0 && m_Projectile.localPosition.y > 1f) {
			m_Projectile.localPosition = new Vector3 (m_Projectile.localPosition.x, m_Projectile.localPosition.y + speed, m_Projectile.localPosition.z);
			time -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate(); 
		}
		//show the effect
		m_EffTrans.localPosition = m_Projectile.localPosition;
		m_Eff.Play ();
		m_Audio.PlayOneShot(m_AudioExplode);

		//check if player or ally near the ball
		Explode (m_Projectile.localPosition);

		//return the ball in the position
		m_Projectile.localPosition = m_InitPos;
	}

	void Explode(Vector3 pos){

		for (int i=0; i <  Global.m_Players.Count; i++)
		{
			// Null entries and invulnerable players are skipped.
			if (Global.m_Players[i] && !Global.m_Players[i].isInvulnerable)
			{
				// Squared distance 3 means a radius of about 1.73 units, measured in 3D including
				// height.
				if ((pos - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude <= 3f){

					Global.m_Players[i].ApplyDamage(CalculateDamage());
					// The roll uses <=, so a Break value of 1 always staggers the player.
					if (Random.Range(0f, 1f) <= GetSetting().Break)
					{
						Global.m_Players[i].Break(m_Transform.localPosition);
					}
				}
			}
		}
	 
	}

	public override void Die(string AnimationName)
	{
		base.Die(AnimationName);
		m_Shadow.position = m_InitPos;
	}
}

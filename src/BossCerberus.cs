/*
 * Boss that switches between running and walking while it chases. _Update counts two delay timers
 * down, and ControlMove forces running when the target is far. Otherwise ControlMove only changes
 * gait once the matching delay has expired; each delay is seeded from the run or walk clip length.
 */
using UnityEngine;

public class BossCerberus : Boss
{
	protected float m_DelayToRun;
	protected float m_DelayToWalk;
	protected float TIME_RUN;
	protected float TIME_WALK;
	
	protected override void _Awake()
	{
		base._Awake();
		AttackTime = m_Animation["attack"].length + m_Animation["idle"].length; // depend on the attack animation clip
		m_TimeAttackPoint = 0.75f;
		m_DelayToRun=m_DelayToWalk=0;
	}

	protected override void _Start()
	{
		base._Start();
		TIME_RUN=m_Animation["run"].length;
		TIME_WALK=m_Animation["walk"].length;
	}

	public override void _Update() {

		if (m_DelayToRun>0)
			m_DelayToRun-=Time.deltaTime;
		if (m_DelayToWalk>0)
			m_DelayToWalk-=Time.deltaTime;

		base._Update ();
	}
	protected override void ControlMove(){
		// Squared distance above 10, about 3.16 units, always forces running.
		if ( (TargetPosition-CurrentPosition).sqrMagnitude>10)
		{
			// Switching from Walk to Run sets m_DelayToWalk to one run clip, so the boss cannot
			// drop back to walking sooner.
			if (CState== CharState.Walk) m_DelayToWalk=TIME_RUN;
			SetState(CharState.Run);
		}
		else if (m_DelayToWalk <=0 ){
			// Switching from Run to Walk sets m_DelayToRun to one walk clip; the next branch is
			// reached only while m_DelayToWalk is still positive.
			if (CState == CharState.Run) m_DelayToRun = TIME_WALK;
			SetState(CharState.Walk);
		}
		else if (m_DelayToRun <=0 ) {
			if (CState == CharState.Walk) m_DelayToWalk = TIME_RUN;
			SetState(CharState.Run);
		}

	}

	public override void Attack(){
		if(CurrentAttackTime <= 0)
		{
			CurrentAttackTime = AttackTime;
			m_Animation.Stop();
			m_DidAttack = false;
			m_Animation.wrapMode = WrapMode.Once;
			m_Animation.Play("attack");
			// Unlike the base boss, idle is cross-faded in after the attack instead of cut to.
			m_Animation.CrossFadeQueued("idle");
		}
	}

	public override void ApplyAtkSpeed() {
		m_Animation["attack"].speed = AttackSpeed;

	}

	protected override void ControlSkill()
	{
		if (DistanceToTPos < 10)
		{
			Skills.PreSkill("melee");
		}
		
		// cast spell
		if (DistanceToTPos < 125)
		{
			Skills.PreSkill("range");
		}
	}

	public override BossData GetBossSetting() {
		return ModelEnemy.GetBossConfig ("Cerberus", Level);
	}
}

/// <summary>
/// Boss that alternates a moving walk phase with a stationary run phase, each lasting one clip
/// length; its SetState hands Walk and Run requests to that cycle instead of applying them.
/// </summary>
public class BossGiuda : Boss {
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		AttackTime 				= m_Animation ["attack"].length + m_Animation ["idle"].length;
		m_TimeAttackPoint 		= 1.8f;
		
		TURNING_SPEED 			= 200;//For Player Direction Change
	}
	
	protected override void _Start ()
	{
		base._Start ();
	}
	
	public override void Attack ()
	{
		if (CurrentAttackTime <= 0) {
			CurrentAttackTime 				= AttackTime;
			m_Animation.Stop ();
			m_DidAttack						= false;
			m_Animation.wrapMode 			= UnityEngine.WrapMode.Once;
			m_Animation.CrossFade ("attack");
			m_Animation.PlayQueued ("idle");
		}
	}
	
	/// <summary>
	/// Only the attack clip speeds up; AttackTime was fixed in _Awake from unscaled clip lengths.
	/// </summary>
	public override void ApplyAtkSpeed ()
	{
		m_Animation ["attack"].speed 	= AttackSpeed;
	}
	
	protected override void ControlSkill ()
	{
		//Find a Skill to use
		if (DistanceToTPos < 30) {
			Skills.PreSkill ("melee");
		}
		
		if (DistanceToTPos < 250) {
			Skills.PreSkill ("range");
		}
	}
	
	/// <summary>
	/// Cycle: outside Walk, once TimeToMove is zero or below, it starts walking with physics on;
	/// once the walk time is spent it switches to Run, stops and turns kinematic; the next spent
	/// timer from Run returns it to Walk. If the walk clip length were zero, both branches would
	/// fire in one call.
	/// </summary>
	protected override void ControlMove ()
	{
		//Check Boss State
		if (CState != CharState.Walk && TimeToMove <= 0) {
			TimeToMove						= m_Animation ["walk"].length;
			CState 							= CharState.Walk;
			DoAction ("walk", UnityEngine.WrapMode.Once);
			m_Motor.m_Rigidbody.isKinematic = false;
		}
		
		if (CState == CharState.Walk && TimeToMove <= 0) {
			TimeToMove						= m_Animation ["run"].length;
			CState 							= CharState.Run;
			DoAction ("run", UnityEngine.WrapMode.Once, true);
			Stop(false);
			m_Motor.m_Rigidbody.isKinematic = true;
		}
		
		//Do Enemy Action based on State
		if (CState == CharState.Walk) {
			Move (CurrentDirection, GetSetting().SpeedWalk * SpeedFactor);
		} else if (CState == CharState.Run) {
			Move (CurrentDirection, 0);	//Stop Player, but controling rotation
		}
	}
	
	public override void SetState (CharState state)
	{
		if (state == CharState.Walk || state == CharState.Run) {
			if (CState != CharState.Dead) {
				ControlMove ();
			}
		}
		else {
			base.SetState (state);
		}
	}

	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Giuda", Level);
	}
}

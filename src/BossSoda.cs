/// <summary>
/// Boss with the same run/walk cooldown switching as the black-hole boss, but with a tighter run
/// distance, a hit point at 0.85 s, and a sub-weapon that becomes a co-op projectile.
/// </summary>
public class BossSoda : Boss {
	public UnityEngine.Transform m_SubWeapon;
	public UnityEngine.ParticleSystem m_Slide;
	
	#region - CONTROL -
	protected float m_DelayToRun;
	protected float m_DelayToWalk;
	protected float TIME_RUN;
	protected float TIME_WALK;
	#endregion
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		//Control
		m_DelayToRun	= m_DelayToWalk = 0;
		m_TimeAttackPoint	= 0.85f;
	}
	
	protected override void _Start ()
	{
		base._Start ();
		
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
		if ((TargetPosition - CurrentPosition).sqrMagnitude > 10) {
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
	
	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Soda", Level);
	}

	public override void SetCoopComponent ()
	{
		base.SetCoopComponent ();
		
		// The basic weapon script is removed before the co-op projectile is added, and user points
		// the projectile back at this boss.
		UnityEngine.Object.Destroy (m_SubWeapon.GetComponent (typeof(EwpBasic)));
		
		//Add Script
		m_SubWeapon.gameObject.AddComponent<CoopEnemyProjectile>().user	= this;
	}
}

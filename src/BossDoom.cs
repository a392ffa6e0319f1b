/// <summary>
/// Two-hit boss built on BossDoubleStrike. _Awake keeps the base AttackTime, which is the attack
/// clip plus the idle clip, and sets the windows AttackTrigger reads, so the first hit lands
/// 0.583–0.792 s into the attack and the second after 1.167 s. ControlSkill requests skills by
/// squared target distance, SetState ties the foot particles to walking, and Die picks a random
/// death clip.
/// </summary>
public class BossDoom : BossDoubleStrike {
	public UnityEngine.Transform m_HandLeft;
	public UnityEngine.Transform m_HandRight;
	public UnityEngine.ParticleSystem m_FootLeft;
	public UnityEngine.ParticleSystem m_FootRight;
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		m_TimeAttackPoint = 0.583f;
		m_TimeAtkBackswing = 0.792f;
		m_TimeAtkAgain = 1.167f;
	}
	
	protected override void ControlSkill ()
	{
		//Find a Skill to use
		if (DistanceToTPos < 30 && !m_Animation.IsPlaying ("attack")) {
			Skills.PreSkill ("melee");
		}
		
		if (DistanceToTPos < 225 && !m_Animation.IsPlaying ("attack")) {
			Skills.PreSkill ("range");
		}
	}
	
	public override void Attack ()
	{
		if (CurrentAttackTime <= 0) {
			CurrentAttackTime = AttackTime;
			m_Animation.Stop ();
			m_DidAttack = false;
			m_Animation.wrapMode = UnityEngine.WrapMode.Once;
			m_Animation.Play ("attack");
			m_Animation.CrossFadeQueued ("idle");
		}
	}
	
	public override void SetState (CharState state)
	{
		base.SetState (state);
		if (state == CharState.Walk) {
			if (!m_FootLeft.isPlaying)
				m_FootLeft.Play ();
			if (!m_FootRight.isPlaying)
				m_FootRight.Play ();
		} else {
			if (!m_FootLeft.isStopped)
				m_FootLeft.Stop ();
			if (!m_FootRight.isStopped)
				m_FootRight.Stop ();
		}
	}
	
	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Doom", Level);
	}

	public override void Die (string AnimationName)
	{
		// Integer Random.Range excludes the upper bound, so this plays die-1 or die-2 and the
		// passed name is not used.
		base.Die ("die-" + UnityEngine.Random.Range (1, 3));
	}

}

/// <summary>
/// Two-hit boss using the BossDoubleStrike windows (0.417, 0.6 and 0.958 s), with distance-banded
/// skills and a sub-weapon swapped for a co-op projectile.
/// </summary>
public class BossKos : BossDoubleStrike {
	public UnityEngine.Transform m_SubWeapon;
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		m_TimeAttackPoint 	= 0.417f;
		m_TimeAtkBackswing 	= 0.6f;
		m_TimeAtkAgain 		= 0.958f;
	}
	
	protected override void ControlSkill ()
	{
		//Find a Skill to use
		if (DistanceToTPos < 100 && DistanceToTPos > 13 && !m_Animation.IsPlaying ("attack")) {
			Skills.PreSkill ("melee");
		}
		
		if (DistanceToTPos > 25 && !m_Animation.IsPlaying ("attack")) {
			Skills.PreSkill ("range");
		}
	}
	
	public override BossData GetBossSetting ()
	{
		return ModelEnemy.GetBossConfig ("Kos", Level);
	}
	
	public override void SetCoopComponent ()
	{
		base.SetCoopComponent ();
		
		UnityEngine.Object.Destroy (m_SubWeapon.GetComponent (typeof(EwpBasic)));
		
		//Add Script
		m_SubWeapon.gameObject.AddComponent<CoopEnemyProjectile>().user	= this;
	}
}

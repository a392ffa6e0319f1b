/// <summary>
/// Adds a second hit to one attack. AttackTrigger reads elapsed time as AttackTime minus
/// CurrentAttackTime: it hits once past m_TimeAttackPoint but before m_TimeAtkBackswing, re-arms
/// m_DidAttack between m_TimeAtkBackswing and m_TimeAtkAgain, then hits again past m_TimeAtkAgain;
/// subclasses set the three times after base._Awake.
/// </summary>
public class BossDoubleStrike : Boss {
	protected float m_TimeAtkBackswing;
	protected float m_TimeAtkAgain;
	
	protected override void _Awake ()
	{
		base._Awake ();
		
		// The cooldown covers one attack clip plus one idle clip.
		AttackTime	= m_Animation ["attack"].length + m_Animation ["idle"].length;
	}
	
	//Handle Multi attack
	protected override void AttackTrigger ()
	{
		if (!m_DidAttack) {
			if (CurrentAttackTime < AttackTime - m_TimeAttackPoint 
				&& CurrentAttackTime > AttackTime - m_TimeAtkBackswing
			) {
				for (int i=0; i< m_WeaponEffect.Length; i++) {
					m_WeaponEffect [0].Play ();
					m_Audio.PlayOneShot (m_AudioAttack);
				}
				
				DealDamage ();
				
				m_DidAttack		= true;
			}
			else if (CurrentAttackTime < AttackTime - m_TimeAtkAgain) {
				for (int i=0; i< m_WeaponEffect.Length; i++) {
					m_WeaponEffect [1].Play ();
					m_Audio.PlayOneShot (m_AudioAttack);
				}
				
				DealDamage ();
				
				m_DidAttack		= true;
			}
		}
		else {
			if (CurrentAttackTime < AttackTime - m_TimeAtkBackswing
			    && CurrentAttackTime > AttackTime - m_TimeAtkAgain)
				m_DidAttack		= false;
		}
	}
}

/// <summary>
/// Boss whose attack cooldown is the attack clip alone and whose Idle state also re-enables
/// attacking; once it is dead, this SetState ignores every further state change.
/// </summary>
public class BossDote : Boss {

	protected override void _Awake ()
	{
		base._Awake ();
		
		m_TimeAttackPoint 	= 0.55f;
		AttackTime 			= m_Animation ["attack"].length;
	}
	
	public override void SetState (CharState state)
	{
		if (CState != CharState.Dead) {
			switch (state) {
				case (CharState.Idle):
					CState 						= state;
					EnableAttack 				= true;
					Stop (false);
					DoAction ("idle", UnityEngine.WrapMode.Loop);
					m_Motor.m_Rigidbody.isKinematic 		= true;
					break;
					
				default:
					base.SetState (state);
					break;
			}
		}
	}

}

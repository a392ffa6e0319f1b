/*
 * Delegates hit resolution entirely to the attached TaoistController's DealDamage.
 */
using UnityEngine;

public class OpponentTaoist : Opponent
{
	public TaoistController m_Taoist;
	
	protected override void DealDamage()
	{
		m_Taoist.DealDamage();
	}
}

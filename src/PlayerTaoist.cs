/*
 * Taoist player whose hit detection is handled by a TaoistController.
 */
using UnityEngine;

public class PlayerTaoist : Player
{
	public TaoistController m_Taoist;
	
	protected override void DealDamage()
	{
		m_Taoist.DealDamage();
	}
}

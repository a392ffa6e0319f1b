/*
 * Ally whose damage step is handed entirely to its linked Taoist controller.
 */
using UnityEngine;

public class AllyTaoist : AllyPlayer {
	public TaoistController m_Taoist;

	protected override void DealDamage ()
	{
		m_Taoist.DealDamage ();
	}
}

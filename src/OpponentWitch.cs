/*
 * An Opponent whose attack effect and weapon come from an attached WitchController.
 */
using UnityEngine;

public class OpponentWitch : Opponent
{
	public WitchController m_Witch;
	
	protected override void ActivateAttackEffect()
	{
		m_Witch.ActiveEffect();
	}
	
	protected override void OnAttackState()
	{
		m_Motor.FreezeRotation();
		// Backs away from CurrentDirection while rotation is frozen.
		Move(-CurrentDirection, 1f, false, Vector3.zero);
	}
	
	protected override void LoadWeapon()
	{
		m_Witch.LoadOrbs(GetItem("weapon"));
		m_WeaponAudio = m_Witch.m_HandLeft.audio;
	}
}

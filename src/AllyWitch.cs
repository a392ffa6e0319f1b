/*
 * Ally that sends attack effects and weapon loading to a Witch controller and moves backward while
 * attacking.
 */
using UnityEngine;

public class AllyWitch : AllyPlayer {
	public WitchController m_Witch;

	protected override void ActivateAttackEffect(){
		m_Witch.ActiveEffect ();
	}

	protected override void OnAttackState ()
	{
		m_Motor.FreezeRotation ();
		// Rotation is frozen first, so the witch steps back along her facing and does not turn
		// around.
		Move (-CurrentDirection, 1f, false, Vector3.zero);
	}

	protected override void LoadWeapon ()
	{
		m_Witch.LoadOrbs(GetItem("weapon"));
		m_WeaponAudio = m_Witch.m_HandLeft.audio;
	}
}

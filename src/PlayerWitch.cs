/*
 * Witch player that hands attack effects and weapon loading to a WitchController.
 */
using UnityEngine;

public class PlayerWitch : Player
{
	#region PUBLIC_MENBERS
	public WitchController m_Witch;
	#endregion PUBLIC_MENBERS
 	
	#region PRIVATE_MENBERS
 	#endregion PRIVATE_MENBERS
	
	#region UNITYFUNCTION 	
 	#endregion UNITYFUNCTION
	
	#region COMBAT_METHOD
	/// <summary>
	/// Replaces the base effect-plus-DealDamage step, so swing damage depends on ActiveEffect.
	/// </summary>
	protected override void ActivateAttackEffect()
	{
		m_Witch.ActiveEffect();
	}
	
	/// <summary>
	/// Steps backward at speed 1 with rotation frozen, instead of lunging.
	/// </summary>
	protected override void OnAttackState()
	{
		m_Motor.FreezeRotation();
		Move(-CurrentDirection, 1f, false, Vector3.zero);
	}
	#endregion COMBAT_METHOD
	
	#region  ---------- SET_GET ----------
 	#endregion SET_GET
	
	#region  ---------- EQUIP_AND_SKIN ----------
	/// <summary>
	/// No weapon prefab is spawned; slash sounds come from the left hand.
	/// </summary>
	protected override void LoadWeapon()
	{
		m_Witch.LoadOrbs(GetItem("weapon"));
		m_WeaponAudio 	= m_Witch.m_HandLeft.audio;
	}
 	#endregion EQUIP_AND_SKIN
}

/*
 * Shows a weapon-attached effect for the length of the skill animation. Activate locks the facing
 * toward the target and enables the effect; Deactivate hides it again.
 */
using UnityEngine;

public class SCFlyingSword : PlayerSkillComponent
{	
	public override void Generate()
	{
		base.Generate();
		// Parented to the weapon with zero offset and unit scale, so the effect moves with the
		// blade.
		m_MainEffect.parent = user.weapon;
		m_MainEffect.localPosition = Vector3.zero;
		m_MainEffect.localRotation = Quaternion.identity;
		m_MainEffect.localScale = Vector3.one;
		m_MainEffect.gameObject.SetActive(false);
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override void Activate()
	{
		base.Activate();
		
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.facingDirection = m_SkillDirection;
		motor.Freeze();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		
		m_MainEffect.gameObject.SetActive(true);
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		
		m_MainEffect.gameObject.SetActive(false);
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
}

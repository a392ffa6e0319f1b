/*
 * Dashes the user toward the target with a weapon effect and looping audio until Deactivate.
 * Activate raises the rigidbody mass to 777 and sets BreakRateBonus to 1. Deactivate resets the
 * motor, restores mass 10 and bonus 0, and stops the audio, so the two calls must come in pairs.
 */
using UnityEngine;

public class SCFastSword : PlayerSkillComponent
{
	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.weapon;
		// The effect follows the weapon, offset half a unit back along its local z.
		m_MainEffect.localPosition = new Vector3(0, 0, -0.5f);
		m_MainEffect.localRotation = Quaternion.identity;
		m_MainEffect.localScale = Vector3.one;
		m_MainEffect.gameObject.SetActive(false);
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override float GetDuration()
	{
		// The action loops, so the duration is a fixed one second rather than an animation length.
		return 1;
	}
	
	public override void Activate()
	{
		user.m_Audio.clip = m_MainAudio;
		user.m_Audio.loop = true;
		user.m_Audio.Play();
		
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.FreezeRotation();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Loop);
		user.Move(m_SkillDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult, true);
		motor.m_Rigidbody.mass = 777;
		user.BreakRateBonus = 1;
		m_MainEffect.gameObject.SetActive(true);
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		motor.Reset();
		motor.m_Rigidbody.mass = 10;
		user.BreakRateBonus = 0;
		m_MainEffect.gameObject.SetActive(false);
		user.m_Audio.loop = false;
		user.m_Audio.Stop();
	}
}

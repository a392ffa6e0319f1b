/*
 * Slides the user toward the target with a weapon effect and a second particle effect attached to
 * the user. Activate raises mass to 777 and BreakRateBonus to 1 for the half second slide.
 * Deactivate resets the motor, restores mass 10 and bonus 0, and hides both effects.
 */
using UnityEngine;

public class SCSlideSword : PlayerSkillComponent
{
	private ParticleSystem m_sEff;
	
	public override void Generate()
	{
		base.Generate();
		
		m_MainEffect.parent = user.weapon;
		m_MainEffect.localPosition = Vector3.zero;
		m_MainEffect.localRotation = m_OriginalQuaternion;
		m_MainEffect.gameObject.SetActive(false);
		
		// The second prefab is named from the skill name plus "_Sub". Its own local position is
		// reused as the offset from the user.
		GameObject subPrefab = Resources.Load(Constants.EFFECT_PREFABS + "Skills/" + m_SkillName + "_Sub") as GameObject;
		m_SubEffect = Instantiate(subPrefab.transform) as Transform;
		m_SubEffect.parent = user.m_Transform;
		m_SubEffect.localPosition = subPrefab.transform.localPosition;
		m_sEff = m_SubEffect.particleSystem;
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override float GetDuration()
	{
		// Fixed half second slide, independent of the animation length.
		return 0.5f;
	}
	
	public override void Activate()
	{
		base.Activate();
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.FreezeRotation();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		user.Move(m_SkillDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult, true);
		motor.m_Rigidbody.mass = 777;
		user.BreakRateBonus = 1;
		
		m_MainEffect.gameObject.SetActive(true);
		m_sEff.Play();
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		motor.Reset();
		motor.m_Rigidbody.mass = 10;
		user.BreakRateBonus = 0;
		
		m_MainEffect.gameObject.SetActive(false);
		m_sEff.Stop();
	}
}

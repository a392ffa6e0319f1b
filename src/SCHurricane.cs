/*
 * Charges the user toward the target with a weapon collider and particles enabled, and places a
 * dash effect where the charge starts. Prepare freezes movement and already runs base.Activate
 * during aiming. Activate moves the user at run speed times the skill multiplier, with mass 777.
 * Deactivate restores mass 10, disables the collider, stops both effects and returns the dash
 * effect to m_FarAwayPosition.
 */
using UnityEngine;

public class SCHurricane : PlayerSkillComponent
{
	private Collider m_MainCollider;
	private ParticleSystem m_MainParticle, m_SubParticle;
	
	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.weapon;
		m_MainEffect.localPosition = Vector3.zero;
		m_MainEffect.localRotation = m_OriginalQuaternion;
		
		m_MainCollider = m_MainEffect.collider;
		// The collider stays off outside the charge, so the weapon effect only collides while the
		// skill is active.
		m_MainCollider.enabled = false;
		
		m_MainParticle = m_MainEffect.GetChild(0).GetComponent<ParticleSystem>();
		
		m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Dash", typeof(Transform))) as Transform;
		m_SubEffect.localPosition = m_FarAwayPosition;
		m_SubEffect.parent = transform;
		m_SubParticle = m_SubEffect.GetComponent<ParticleSystem>();
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
		
		base.Activate();
	}
	
	public override float GetDuration()
	{
		return 0.5f;
	}
	
	public override void Activate()
	{
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.FreezeRotation();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		user.Move(m_SkillDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult, true);
		motor.m_Rigidbody.mass = 777;
		
		m_MainCollider.enabled = true;
		m_MainParticle.Play();
		
		// The dash effect takes the user's position and facing at the moment the charge starts.
		m_SubEffect.localPosition = user.CurrentPosition;
		m_SubEffect.localRotation = user.m_Transform.localRotation;
		m_SubParticle.Play();
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		motor.Reset();
		motor.m_Rigidbody.mass = 10;
		
		m_MainCollider.enabled = false;
		m_MainParticle.Stop();
		// Clear(false) clears only this particle system and leaves its children alone.
		m_MainParticle.Clear(false);
		
		m_SubEffect.localPosition = m_FarAwayPosition;
		m_SubParticle.Stop();
		user.m_Audio.Stop();
	}
}

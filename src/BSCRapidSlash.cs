/*
 * A forward dash that uses BossSoda's sub-weapon collider and slide effect instead of a loaded
 * prefab. For that reason, Generate skips base.Generate and only sets the name and these two
 * references. Activate faces the target, enables physics and the collider, and moves the boss
 * forward. Deactivate undoes each step. The duration is fixed at 1 s.
 */
using UnityEngine;

public class BSCRapidSlash : BossSkillComponent
{
	private Collider m_SubWeapon;
	private ParticleSystem m_Effect;

	public override void Generate()
	{
		m_SkillName = m_Data.Name.ConvertName();
		m_SubWeapon = user.gameObject.GetComponent<BossSoda>().m_SubWeapon.collider;
		m_Effect = user.gameObject.GetComponent<BossSoda>().m_Slide;
	}

	public override void Activate()
	{
		base.Activate();
		user.m_Transform.LookAtTarget(target.CurrentPosition);
		motor.m_Rigidbody.isKinematic = false;
		motor.FreezeRotation();
		user.EnableController = true;
		m_SubWeapon.enabled = true;
		m_Effect.Play();
		user.DoAction(m_SkillName, WrapMode.Once, false);
		// The speed is run speed times SpeedMovement, so a run speed of 4 and a SpeedMovement of 3
		// give 12.
		user.Move(user.m_Transform.forward, user.GetSetting().SpeedRun * m_Data.SpeedMovement, false);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		motor.m_Rigidbody.isKinematic = true;
		user.EnableController = false;
		m_SubWeapon.enabled = false;
		m_Effect.Stop();
	}

	public override float GetDuration()
	{
		return 1f;
	}
}

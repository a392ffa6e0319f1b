/*
 * A forward dash. Generate parents the effect to the parent of BossKos's sub-weapon and keeps that
 * weapon's collider. Activate faces the target, makes the rigidbody non-kinematic with rotation
 * frozen, enables the collider and moves the boss forward at five times its run speed. Deactivate
 * undoes each of these steps.
 */
using UnityEngine;

public class BSCOmnislash : BossSkillComponent
{
	private Collider m_SubWeapon;
	private ParticleSystem m_Eff;

	public override void Generate()
	{
		base.Generate();
		m_SubWeapon = user.gameObject.GetComponent<BossKos>().m_SubWeapon.collider;
		m_MainEffect.parent = user.gameObject.GetComponent<BossKos>().m_SubWeapon.parent;
		m_MainEffect.localPosition = m_MainEffect.position;
		m_MainEffect.localRotation = m_OriginalQuaternion;
		m_Eff = m_MainEffect.particleSystem;
	}

	public override void Activate()
	{
		base.Activate();
		user.m_Transform.LookAtTarget(target.CurrentPosition);
		motor.m_Rigidbody.isKinematic = false;
		motor.FreezeRotation();
		user.EnableController = true;
		m_SubWeapon.enabled = true;
		m_Eff.Play();
		user.DoAction(m_SkillName, WrapMode.Once, false);
		// For example, a run speed of 4 gives a dash speed of 20.
		user.Move(user.m_Transform.forward, user.GetSetting().SpeedRun * 5f, false);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		motor.m_Rigidbody.isKinematic = true;
		user.EnableController = false;
		m_SubWeapon.enabled = false;
		m_Eff.Stop();
		// Clear removes particles already emitted, in addition to stopping emission.
		m_Eff.Clear();
	}
}

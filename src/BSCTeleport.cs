/*
 * The effect is parented to the boss and plays on Activate. On Deactivate, if the boss is still in
 * the Skill state, it moves to a random point within 10 units on X and Z, kept inside the scene
 * bounds.
 */
using UnityEngine;

public class BSCTeleport : BossSkillComponent
{
	private ParticleSystem m_Eff;
	/// <summary>
	/// These are scratch bounds that Teleport rewrites on every call.
	/// </summary>
	private float posX, posZ, negX, negZ;

	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.m_Transform;
		m_MainEffect.localPosition = Vector3.zero;
		m_Eff = m_MainEffect.particleSystem;
	}

	public override void Activate()
	{
		base.Activate();
		motor.m_Rigidbody.isKinematic = true;
		user.DoAction(m_SkillName, WrapMode.Once, false);
		m_Eff.Play();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_Eff.Stop();
		// If the state has already changed from Skill, the boss stays where it is.
		if (user.CState == CharState.Skill)
		{
			user.m_Transform.MoveTo(Teleport());
		}
	}

	private Vector3 Teleport()
	{
		Vector3 destination = Vector3.zero;
		posX = user.CurrentPosition.x + 10;
		negX = user.CurrentPosition.x - 10;
		posZ = user.CurrentPosition.z + 10;
		negZ = user.CurrentPosition.z - 10;
		// Any bound that comes within 2 units of an edge is pulled back to 3 units inside it. For
		// example, with maxX 20 and the boss at x 15, posX becomes 25, which is clamped to 17, so
		// X is drawn from 5 to 17.
		if (posX >= GameScene.Instance.maxX - 2)
		{
			posX = GameScene.Instance.maxX - 3;
		}
		if (posZ >= GameScene.Instance.maxZ - 2)
		{
			posZ = GameScene.Instance.maxZ - 3;
		}
		if (negX <= GameScene.Instance.minX + 2)
		{
			negX = GameScene.Instance.minX + 3;
		}
		if (negZ <= GameScene.Instance.minZ + 2)
		{
			negZ = GameScene.Instance.minZ + 3;
		}
		// Y is left at 0.
		destination.x = Random.Range(negX, posX);
		destination.z = Random.Range(negZ, posZ);
		return destination;
	}
}

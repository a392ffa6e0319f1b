/*
 * Fires three waves in a fan. Generate loads three copies of the skill prefab under this component
 * instead of calling base.Generate, and uses the first copy's rotation as the base rotation.
 * Activate starts a Release for each wave, starting 5 units in front of the boss. Each Release
 * moves its wave for one second and then parks it. AddTrigger replaces each wave's EwpProjectile
 * with a CoopEnemyProjectile.
 */
using UnityEngine;
using System.Collections;

public class BSCWorldBreaker : BossSkillComponent
{
	private Transform[] m_Trans;
	private ParticleSystem[] m_Effects;

	public override void Generate()
	{
		m_SkillName = m_Data.Name.ConvertName();
		m_Trans = new Transform[3];
		m_Effects = new ParticleSystem[3];
		for (int i = 0; i < m_Trans.Length; i++)
		{
			m_Trans[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "BossSkills/" + m_SkillName, typeof(Transform))) as Transform;
			m_Trans[i].parent = transform;
			m_Trans[i].localPosition = m_FarAwayPosition;
			m_Effects[i] = m_Trans[i].particleSystem;
			m_Trans[i].GetComponent<EwpProjectile>().user = user;
		}
		m_OriginalQuaternion = m_Trans[0].localRotation;
	}

	public override void Activate()
	{
		base.Activate();
		motor.Freeze();
		user.DoAction(m_SkillName, WrapMode.Once, false);
		for (int i = 0; i < m_Trans.Length; i++)
		{
			// The angles come out as -30, 0 and 30 degrees for indices 0, 1 and 2.
			StartCoroutine(Release(i, 1f, user.CurrentPosition + user.m_Transform.forward * 5f, -30 + 30 * i));
		}
		CamShake.Instance.DoShake();
	}

	public override void AddTrigger()
	{
		for (int i = 0; i < m_Trans.Length; i++)
		{
			// Destroy removes the component at the end of the frame, so both components exist
			// briefly.
			Destroy(m_Trans[i].GetComponent(typeof(EwpProjectile)));
			m_Trans[i].gameObject.AddComponent<CoopEnemyProjectile>().user = user;
		}
	}

	private IEnumerator Release(int index, float time, Vector3 initPosition, float angle)
	{
		m_Trans[index].localPosition = initPosition;
		m_Trans[index].localRotation = user.m_Transform.rotation * m_OriginalQuaternion;
		// The turn by angle is added after the boss rotation, so each wave points its own way.
		m_Trans[index].Rotate(Vector3.up, angle, Space.Self);
		m_Effects[index].Play();
		// The step is a third of the wave's left direction in world space, taken after the
		// rotation so each wave travels along its own angle.
		initPosition = -m_Trans[index].right / 3f;
		while (time > 0)
		{
			m_Trans[index].Translate(initPosition, Space.World);
			// One second of fixed steps; with a 0.02 s step, that is 50 moves of a third of a
			// unit.
			time -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		m_Trans[index].localPosition = m_FarAwayPosition;
		m_Effects[index].Stop();
	}
}

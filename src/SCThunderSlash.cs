/*
 * Dashes with the weapon collider on and plays three effects in turn: the first at activation, the
 * second after 0.542 s, and the third, an area hit, once the animation finishes. The first two are
 * attached to the user, above and behind it. The third stays under this component and is moved in
 * front of the weapon at impact, keeping its prefab height. Deactivate turns off the collider and
 * audio, clears BreakRateBonus and freezes the motor.
 */
using UnityEngine;
using System.Collections;

public class SCThunderSlash : PlayerSkillComponent
{
	private Collider m_MainCollider;
	private ParticleSystem[] m_Eff = new ParticleSystem[3];
	/// <summary>
	/// Impact position. Its y is filled once in Generate, and x and z are filled on every cast.
	/// </summary>
	private Vector3 target = Vector3.zero;
	
	public override void Generate()
	{
		base.Generate();
		m_MainEffect.parent = user.weapon;
		m_MainEffect.localPosition = Vector3.zero;
		m_MainEffect.localRotation = m_OriginalQuaternion;
		m_MainCollider = m_MainEffect.collider;
		m_MainCollider.enabled = false;
		
		for (int i = 0; i < m_Eff.Length; i++)
		{
			m_Eff[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/ThunderSlash" + (i + 1), typeof(ParticleSystem))) as ParticleSystem;
			if (i < 2)
			{
				// The rotation is set before parenting, so the prefab rotation is combined with
				// the user's rotation at that moment and keeps its world orientation when the
				// parent changes.
				m_Eff[i].transform.localRotation = user.m_Transform.localRotation * m_Eff[i].transform.localRotation;
				m_Eff[i].transform.parent = user.m_Transform;
				// After parenting, the effect sits 1.67 up and 2.3 behind the user in its local
				// space.
				m_Eff[i].transform.localPosition = new Vector3(0, 1.67f, -2.3f);
			}
			else
			{
				target.y = m_Eff[i].transform.localPosition.y;
				m_Eff[i].transform.localPosition = m_FarAwayPosition;
				m_Eff[i].transform.parent = transform;
			}
		}
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override void Activate()
	{
		base.Activate();
		motor.FreezeRotation();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Loop);
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		// No skill speed multiplier is applied here; the dash uses plain run speed.
		user.Move(m_SkillDirection, user.GetSetting().SpeedRun, true);
		user.BreakRateBonus = 0.3f;
		m_MainCollider.enabled = true;
		m_Eff[0].Play();
		
		StartCoroutine(ThunderSlash1());
		StartCoroutine(ThunderSlash2());
	}
	
	public override void Deactivate() 
	{
		base.Deactivate();
		m_MainCollider.enabled = false;
		user.m_Audio.Stop();
		user.BreakRateBonus = 0;
		motor.Freeze();
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
	
	IEnumerator ThunderSlash1()
	{
		yield return new WaitForSeconds(0.542f);
		m_Eff[1].Play();
	}
	
	IEnumerator ThunderSlash2()
	{
		yield return new WaitForSeconds(GetDuration());
		// The impact is one unit ahead of the weapon along the user's forward, the same centre
		// PowerExplode measures from.
		target.x = user.weapon.position.x + user.m_Transform.forward.x;
		target.z = user.weapon.position.z + user.m_Transform.forward.z;
		m_Eff[2].transform.localPosition = target;
		m_Eff[2].Play();
		
		PowerExplode(4);
	}
	
	void PowerExplode(float radius)
	{
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null && !targets[i].isInvulnerable)
			{
				// A radius of 4 accepts squared distances up to 16 from that point.
				if ((user.weapon.position + user.m_Transform.forward - targets[i].m_Transform.localPosition).sqrMagnitude <= radius * radius)
				{
					DamageSystem.PlayerDealDamage(user, targets[i]);
					targets[i].Break(user.m_Transform.localPosition);
				}
			}
		}
	}
}

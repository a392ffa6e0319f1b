/*
 * Base class for player skills. Generate loads the effect prefab named m_SkillName from the Skills
 * folder, parks it under this component, records its rotation, lowercases the name and tags the
 * effect after the user's tag. m_SkillName must be set, for example by ConfigName, before Generate
 * runs. Activate also plays the main audio clip if one is set, and AddTrigger adds a Weapon to the
 * effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSkillComponent : SkillComponent
{
	[HideInInspector] public Player user;
	[HideInInspector] public List<Character> targets;

	protected PlayerSkillData m_Data;
	public PlayerSkillData Data
	{
		set { m_Data = value; }
	}
	
	public override void Generate()
	{
		m_MainEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/" + m_SkillName, typeof(Transform))) as Transform;
		m_MainEffect.parent = transform;
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_OriginalQuaternion = m_MainEffect.rotation;
		// The name is lowercased only after the prefab load, which uses the original casing.
		m_SkillName = m_SkillName.ToLower();
		SetTag(m_MainEffect.gameObject);
	}
	
	public override void Activate()
	{
		base.Activate();
		if (m_MainAudio != null)
		{
			user.m_Audio.PlayOneShot(m_MainAudio);
		}
	}
	
	public override float GetDuration()
	{
		return m_Data.SkillDuration;
	}

	public void ConfigName()
	{
		// Removes spaces, so "Fire Ball" becomes "FireBall".
		m_SkillName = m_Data.SpriteName.Replace(" ", string.Empty);
	}

	protected void SetTag(GameObject effect)
	{
		// For example, a user tagged "Player" gives "PlayerSkill", and Unity requires that tag to
		// be defined.
		effect.tag = user.tag + "Skill";
	}

	public override void AddTrigger()
	{
		if (m_MainEffect != null)
		{
			m_MainEffect.gameObject.AddComponent<Weapon>().user = user;
		}
	}
}

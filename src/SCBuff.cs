/*
 * Base for self-buff skills. Generate loads an aura prefab named from the lowercased skill name
 * and a shared particle effect attached to the user. Activate shows the aura, plays the animation
 * and hits nearby targets once through PowerExplode. Update then counts m_BuffTime down while
 * keeping the aura on the user. When the time runs out, Update calls the virtual Remove, which
 * subclasses extend to undo their stat change.
 */
using UnityEngine;

public class SCBuff : PlayerSkillComponent
{	
	protected ParticleSystem m_BuffParticles;
	protected float m_BuffTime;
	
	public override void Generate()
	{
		// Lowercased here so the prefab path, DoAction and the animation lookup in GetDuration all
		// use the same name.
		m_SkillName = m_SkillName.ToLower();
		m_MainEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Buff-" + m_SkillName, typeof(Transform))) as Transform;	
		m_MainEffect.localPosition = m_FarAwayPosition;
		m_MainEffect.parent = transform;
		m_MainEffect.gameObject.SetActive(false);
		
		m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Buff_Eff", typeof(Transform))) as Transform;
		m_SubEffect.parent = user.m_Transform;
		m_SubEffect.localPosition = Vector3.zero;
		m_BuffParticles = m_SubEffect.particleSystem;
	}
	
	public override void Activate()
	{
		base.Activate();
		
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		
		m_BuffTime = m_Data.SkillDuration;
		m_MainEffect.gameObject.SetActive(true);
		m_MainEffect.localPosition = user.CurrentPosition;
		m_BuffParticles.Play();
		
		PowerExplode(6.5f);
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
	
	void Update()
	{
		if (m_BuffTime > 0)
		{
			m_BuffTime -= Time.deltaTime;
			m_MainEffect.localPosition = user.CurrentPosition;
		}
		else if (m_MainEffect != null && m_MainEffect.gameObject.activeSelf)
		{
			// Only runs while the aura is still active, so Remove fires once per cast rather than
			// every frame after the time is up.
			Remove();
		}
	}
	
	protected virtual void Remove()
	{
		m_MainEffect.gameObject.SetActive(false);
	}
	
	void PowerExplode(float radius)
	{
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null && !targets[i].isInvulnerable)
			{
				// Compares squared distances, so a radius of 6.5 accepts targets within 42.25
				// squared units.
				if ((user.m_Transform.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= radius * radius)
				{
					DamageSystem.PlayerDealDamage(user, targets[i]);
					targets[i].Break(user.m_Transform.localPosition);
				}
			}
		}
	}
}

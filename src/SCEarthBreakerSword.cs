/*
 * Raises a row of sword effects one after another in front of the user; each sword that appears
 * damages, breaks and stuns targets within 2 units of it. Generate caches each child sword's
 * transform, its particles, and the animation on its first child. Activate locks the facing and
 * aligns the effect with the user. The Play coroutine then walks the swords in child order. The
 * hits list is shared by all swords of one cast, so a target is struck at most once, and it is
 * cleared when the cast ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SCEarthBreakerSword : PlayerSkillComponent
{
	private Transform[] m_SwordTrans;
	private Animation[] m_SwordAni;
	private ParticleSystem[] m_SwordPS;
	private readonly Vector3 swordDir = new Vector3(0, 0, 1);
	private List<Character> hits = new List<Character>();
	
	public override void Generate()
	{
		base.Generate();
		m_SwordTrans = new Transform[m_MainEffect.childCount];
		m_SwordAni = new Animation[m_SwordTrans.Length];
		m_SwordPS = new ParticleSystem[m_SwordTrans.Length];
		for (int i = 0; i < m_SwordTrans.Length; i++)
		{
			m_SwordTrans[i] = m_MainEffect.GetChild(i);
			m_SwordAni[i] = m_SwordTrans[i].GetChild(0).animation;
			m_SwordPS[i] = m_SwordTrans[i].particleSystem;
		}
	}
	
	public override void Prepare()
	{
		user.EnableController = true;
		motor.FreezeMovement();
	}
	
	public override void Activate()
	{
		m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
		motor.freezeRotation = true;
		motor.facingDirection = m_SkillDirection;
		motor.Freeze();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		
		m_MainEffect.localPosition = user.m_Transform.localPosition;
		m_MainEffect.localRotation = user.m_Transform.localRotation * m_OriginalQuaternion;
		StartCoroutine(Play());
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
	
	IEnumerator Play() 
	{
		int factor = 1;
		for (int i = 0; i < m_SwordTrans.Length; i++)
		{
			// factor flips sign for each sword, so the tilts alternate sides. Random.Range(1, 4)
			// yields 1, 2 or 3, giving 5, 10 or 15 degrees.
			factor *= -1;
			m_SwordTrans[i].localRotation = Quaternion.identity;
			m_SwordTrans[i].Rotate(swordDir, factor * Random.Range(1, 4) * 5);
			
			m_SwordAni[i].Play();
			m_SwordPS[i].Play();
			user.m_Audio.PlayOneShot(m_MainAudio);
			// Each sword waits 0.075 s before checking hits. For example, 8 child swords finish in
			// about 0.6 s.
			yield return new WaitForSeconds(0.075f);
			for (int j = 0; j < targets.Count; j++)
			{
				if (targets[j] != null && !targets[j].isInvulnerable)
				{
					// Squared distance 4 means a 2 unit radius. Targets already stunned, or
					// already hit earlier in this cast, are skipped.
					if ((m_SwordTrans[i].position - targets[j].m_Transform.localPosition).sqrMagnitude <= 4
						&& (targets[j].Status & StatusEffect.Stun) != StatusEffect.Stun
						&& hits.IndexOf(targets[j]) < 0)
					{
						hits.Add(targets[j]);
						DamageSystem.PlayerDealDamage(user, targets[j]);
						targets[j].Break(m_TargetObj.position);
						StartCoroutine(MonoSingleton<StatusManagerSystem>.Instance.Stun(targets[j], m_Data.SkillDuration));
					}
				}
			}
		}
		hits.Clear();
	}
}

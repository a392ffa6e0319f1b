/* 
 * Nothing can hide this. Legendary attack. There are sword. More sword. You get the idea.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// After the cast animation, sends swords one at a time after the nearest living target. Each sword
/// sits under its own parent, and the parents fan out around the user. Only the sword at swordIndex
/// is detached and steered. The coroutine moves on to the next sword after a hit, or when no target
/// remains.
/// </summary>
public class SCGhostSword : PlayerSkillComponent
{
	/// <summary>
	/// Seconds after launch during which a sword keeps flying along transform.up before it turns
	/// toward the target.
	/// </summary>
	private const float ACTIVE_DELAY = 0.2f;
	private Transform[] m_Parents, m_Trans;
	private TrailRenderer[] m_Trails;
	private float duration, delayActive;
	private Character m_Target;
	private Vector3 m_TargetDirection;
	private int swordIndex;
	private Vector3 m_OriginalPosition;
	private readonly Vector3 swordDir = new Vector3(0, 1, 0);
	
	public override void Generate()
	{
		m_SkillName = m_SkillName.ToLower();
		// Sword count grows with level through integer division: level 0 or 1 gives 3 swords,
		// level 4 gives 5.
		m_Parents = new Transform[3 + m_Data.Level / 2];
		m_Trans = new Transform[m_Parents.Length];
		m_Trails = new TrailRenderer[m_Parents.Length];
		
		int factor = 1;
		for (int i = 0; i < m_Parents.Length; i++)
		{
			factor *= -1;
			m_Parents[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/GhostParent", typeof(Transform))) as Transform;
			m_Parents[i].parent = user.m_Transform;
			m_Parents[i].localPosition = Vector3.zero;
			// Angles alternate sides and widen in pairs: index 0 gets -7.5 degrees, 1 gets +7.5, 2
			// gets -22.5 and 3 gets +22.5, around y.
			m_Parents[i].Rotate(swordDir, factor * (i / 2 * 15 + 7.5f));
			
			m_Trans[i] = m_Parents[i].GetChild(0);
			m_Trails[i] = m_Trans[i].GetComponent<TrailRenderer>();
			// Only the first sword's local pose is stored; every sword is reset to it when the
			// skill ends.
			if (m_OriginalPosition == Vector3.zero)
			{
				m_OriginalPosition = m_Trans[i].localPosition;
				m_OriginalQuaternion = m_Trans[i].localRotation;
			}
			m_Parents[i].gameObject.SetActive(false);
		}
	}
	
	public override void Activate()
	{
		base.Activate();
		user.EnableController = false;
		user.DoAction(m_SkillName, WrapMode.Once);
		
		for (int i = 0; i < m_Parents.Length; i++)
		{
			m_Parents[i].gameObject.SetActive(true);
			m_Trails[i].enabled = false;
		}
		
		m_Target = DetectTarget();
		m_SkillDirection = transform.up;
		
		StartCoroutine(WeComeToSlay());
	}
	
	public override float GetDuration()
	{
		return user.m_Animation[m_SkillName].length;
	}
	
	IEnumerator WeComeToSlay() 
	{
		duration = m_Data.SkillDuration;
		swordIndex = -1;
		
		// Nothing launches until the cast animation ends. swordIndex starts at -1, so the first
		// TakeTheNextSword selects sword 0.
		yield return new WaitForSeconds(GetDuration());
		
		TakeTheNextSword();
		
		while (duration > 0 && user.CState != CharState.Dead)
		{
			yield return new WaitForSeconds(Time.deltaTime);
			duration -= Time.deltaTime;
			if (m_Target == null || m_Target.CState == CharState.Dead) m_Target = DetectTarget();
			
			// With no target, the current sword is sent away once its launch delay has passed and
			// the next one takes over. When no swords remain, the loop ends early.
			if (m_Target == null)
			{
				if (delayActive <= 0)
				{
					ComeBack();
					if (!TakeTheNextSword()) break;
				}
				else delayActive -= Time.deltaTime;
			}
			else
			{
				m_TargetDirection = m_Target.CurrentPosition - m_Trans[swordIndex].localPosition;
				// After the launch delay, the heading is blended halfway toward the target every
				// frame, which gives a curving homing path.
				if (delayActive <= 0) m_SkillDirection = (m_SkillDirection + m_TargetDirection.normalized).normalized;
				m_Trans[swordIndex].LookAt(m_Trans[swordIndex].localPosition + m_SkillDirection);
				// Speed is 20 units per second.
				m_Trans[swordIndex].Move(m_SkillDirection.normalized * 20 * Time.deltaTime);
				if (Slay()) if (!TakeTheNextSword()) break;
				if (delayActive > 0) delayActive -= Time.deltaTime;
			}
		}
		
		// enough is enough, timing has ran out, back with the others and try not to get lost next time.
		for (int i = 0; i < m_Parents.Length; i++)
		{
			m_Parents[i].gameObject.SetActive(false);
			m_Trans[i].parent = m_Parents[i];
			m_Trans[i].localPosition = m_OriginalPosition;
			m_Trans[i].localRotation = m_OriginalQuaternion;
		}
	}
	
	Character DetectTarget()
	{
		if (user.CState == CharState.Dead) return null;
		// 7777 is a squared distance, so targets farther than about 88 units are never picked.
		float closest = 7777;
		int closestIndex = -1;
		for (int j = 0; j < targets.Count; j++)
		{
			if (targets[j] == null || targets[j].CState == CharState.Dead) continue;
			
			float dis = (user.CurrentPosition - targets[j].CurrentPosition).sqrMagnitude;
			
			if (dis < closest)
			{
				closest = dis;
				closestIndex = j;
			}
		}
		
		if (targets.Count == 0 || closestIndex < 0) return null;
		return targets[closestIndex];
	}
	
	bool Slay()
	{
		// m_TargetDirection is refreshed each frame before Slay runs. A hit needs its squared
		// length below 2 plus the target's Size.
		if (m_TargetDirection.sqrMagnitude < 2 + m_Target.Size)
		{
			// Damage is the user's raw damage scaled by the skill multiplier; for example, 100 ×
			// 1.5 gives 150.
			DamageSystem.PlayerDealDamage(user, m_Target, -1, (int)(user.RawDamage * m_Data.DamageMult));
			m_Target.Break(m_Trans[swordIndex].localPosition);
			
			ComeBack();
			return true;
		}
		return false;
	}
	
	bool TakeTheNextSword()
	{
		// Every new sword starts out heading along transform.up.
		m_SkillDirection = transform.up;
		swordIndex++;
		if (swordIndex >= m_Parents.Length) return false;
		
		// Reparented to this component, so the sword moves separately from its fanned-out parent.
		m_Trans[swordIndex].parent = transform;
		m_Trails[swordIndex].enabled = true;
		delayActive = ACTIVE_DELAY;
		return true;
	}
	
	void ComeBack()
	{
		// The spent sword is parked far away with its trail off, so it leaves no streak.
		m_Trans[swordIndex].localPosition = m_FarAwayPosition;
		m_Trails[swordIndex].enabled = false;
	}
}

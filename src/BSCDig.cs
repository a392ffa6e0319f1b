/*
 * The boss sinks out of sight and then erupts under its player. Prepare starts HideInTheShadow,
 * which after two seconds hides the shadow and collider, moves the user from the enemy list to the
 * immortal list and then runs the base activation. Activate moves the boss and the main effect to
 * the player's position and starts DangerDownUnder, which damages and breaks nearby players.
 * Deactivate restores the shadow, the collider and the list membership. The duration is the base
 * duration plus 0.5 s.
 */
using UnityEngine;
using System.Collections;

public class BSCDig : BossSkillComponent
{
	public override void Generate()
	{
		base.Generate();
		// The effect waits at the far-away position until Activate moves it.
		m_MainEffect.localPosition = m_FarAwayPosition;
	}

	public override void Prepare()
	{
		base.Prepare();
		StartCoroutine(HideInTheShadow());
	}

	public override void Activate()
	{
		Vector3 position = user.m_Player.transform.localPosition;
		user.m_Transform.localPosition = position;
		// The boss gets the player's full position, but the effect is set at a fixed height of
		// 0.1.
		position.y = 0.1f;
		m_MainEffect.localPosition = position;
		StartCoroutine(DangerDownUnder());
	}

	public override void Deactivate()
	{
		base.Deactivate();
		user.m_Shadow.renderer.enabled = true;
		user.m_Collider.enabled = true;
		Global.m_Enemies.Add(user);
		Global.m_Immortals.Remove(user);
	}

	public override float GetDuration()
	{
		return base.GetDuration() + 0.5f;
	}
	
	private IEnumerator HideInTheShadow()
	{
		yield return new WaitForSeconds(2f);
		user.m_Shadow.renderer.enabled = false;
		user.m_Collider.enabled = false;
		Global.m_Immortals.Add(user);
		Global.m_Enemies.Remove(user);
		base.Activate();
	}
	
	private IEnumerator DangerDownUnder()
	{
		yield return new WaitForSeconds(0.5f);
		user.DoAction(m_SkillName, WrapMode.Once, true);
		// The hit lands 0.5 + 0.875 = 1.375 s after Activate.
		yield return new WaitForSeconds(0.875f); // to break
		for (int i = 0; i < Global.m_Players.Count; i++)
		{
			if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
			{
				// Squared distance under 9 means within 3 units.
				if ((user.m_Transform.localPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < 9)
				{
					Global.m_Players[i].ApplyDamage(user.CalculateDamage());
					Global.m_Players[i].ForceBreak(user.m_Transform.localPosition);
				}
			}
		}
		CamShake.Instance.DoShake();
		// After the hit, the effect goes back to the far-away position.
		m_MainEffect.localPosition = m_FarAwayPosition;
	}
}

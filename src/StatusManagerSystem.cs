using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Timed status effects on characters: slow, stun and poison. The timing runs on this object, so an
/// effect still ends when the component that started it is gone. A new hit on a target that already has
/// the effect extends it (and a slow keeps the stronger factor) instead of stacking.
/// </summary>
public class StatusManagerSystem : MonoSingleton<StatusManagerSystem> {
	private Dictionary<Character, float> m_SlowEnd = new Dictionary<Character, float>();
	// Speed taken off each slowed target, given back when the slow ends.
	private Dictionary<Character, float> m_SlowAmount = new Dictionary<Character, float>();
	private Dictionary<Character, float> m_StunEnd = new Dictionary<Character, float>();
	private Dictionary<Character, float> m_PoisonEnd = new Dictionary<Character, float>();

	/// <summary>
	/// Moves the target at factor times its speed (0.2 = a fifth) for duration seconds.
	/// </summary>
	public IEnumerator Slow(Character target, float duration, float factor) {
		yield return StartCoroutine(SlowFor(target, duration, factor));
	}

	public IEnumerator Stun(Character target, float duration) {
		yield return StartCoroutine(StunFor(target, duration));
	}

	/// <summary>
	/// Takes fraction of the target's max HP every second for duration seconds; poison never kills.
	/// </summary>
	public void InfectPoison(Character target, float duration, float fraction) {
		if (!IsAffectable(target)) {
			return;
		}
		float end = Time.time + duration;
		float oldEnd;
		if (m_PoisonEnd.TryGetValue(target, out oldEnd)) {
			m_PoisonEnd[target] = Mathf.Max(oldEnd, end);
			return;
		}
		m_PoisonEnd[target] = end;
		StartCoroutine(Poison(target, fraction));
	}

	private IEnumerator SlowFor(Character target, float duration, float factor) {
		if (!IsAffectable(target)) {
			yield break;
		}
		float end = Time.time + duration;
		float oldAmount;
		bool slowed = m_SlowAmount.TryGetValue(target, out oldAmount);
		// Measured from the unslowed speed, so other additive changes (chaos form) survive.
		float amount = (target.SpeedFactor + oldAmount) * (1f - factor);
		if (slowed) {
			m_SlowEnd[target] = Mathf.Max(m_SlowEnd[target], end);
			if (amount > oldAmount) {
				m_SlowAmount[target] = amount;
				SetSpeed(target, target.SpeedFactor + oldAmount - amount);
			}
			yield break;
		}
		m_SlowEnd[target] = end;
		m_SlowAmount[target] = amount;
		SetSpeed(target, target.SpeedFactor - amount);
		while (IsAffectable(target) && Time.time < m_SlowEnd[target]) {
			yield return null;
		}
		if (target != null) {
			SetSpeed(target, target.SpeedFactor + m_SlowAmount[target]);
		}
		m_SlowEnd.Remove(target);
		m_SlowAmount.Remove(target);
	}

	private IEnumerator StunFor(Character target, float duration) {
		if (!IsAffectable(target)) {
			yield break;
		}
		float end = Time.time + duration;
		float oldEnd;
		if (m_StunEnd.TryGetValue(target, out oldEnd)) {
			m_StunEnd[target] = Mathf.Max(oldEnd, end);
			yield break;
		}
		m_StunEnd[target] = end;
		// A stunned character skips its control update (Character.Update), so it also stops here.
		target.Status |= StatusEffect.Stun;
		target.Stop();
		while (IsAffectable(target) && Time.time < m_StunEnd[target]) {
			yield return null;
		}
		if (target != null) {
			target.Status &= ~StatusEffect.Stun;
		}
		m_StunEnd.Remove(target);
	}

	private IEnumerator Poison(Character target, float fraction) {
		// Ticks once a second; duration 5 gives five ticks.
		while (IsAffectable(target) && Time.time + 0.5f < m_PoisonEnd[target]) {
			yield return new WaitForSeconds(1f);
			if (!IsAffectable(target)) {
				break;
			}
			int drain = (int)(target.MaxHP * fraction);
			int hp = target.CurrentHP - (drain > 1 ? drain : 1);
			if (hp < 1) {
				hp = 1;
			}
			int lost = target.CurrentHP - hp;
			if (lost > 0) {
				target.CurrentHP = hp;
				target.HPChange(-lost);
			}
		}
		m_PoisonEnd.Remove(target);
	}

	private static void SetSpeed(Character target, float speedFactor) {
		target.SpeedFactor = speedFactor;
		target.ApplyMovementSpeed(speedFactor);
	}

	// Effects end early on death or when the character is put back in its pool.
	private static bool IsAffectable(Character target) {
		return target != null && target.CState != CharState.Dead && target.gameObject.activeInHierarchy;
	}
}

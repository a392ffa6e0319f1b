using UnityEngine;

/// <summary>
/// Drives a computer-controlled fighter (arena opponent, co-op ally): runs at m_Target and keeps
/// attacking while it is in reach; stands still without a living target or outside a running game.
/// </summary>
public class AIController : MonoBehaviour {
	// Squared reach, as Player.DealDamage and Opponent.DealDamage measure a hit (10), less a margin.
	private const float ATTACK_RANGE = 9f;

	public Character m_Target;

	private Player m_Self;

	void Awake() {
		m_Self = GetComponent<Player>();
	}

	void Update() {
		if (m_Self.isPaused || !m_Self.IsEnable() || !m_Self.EnableController) {
			return;
		}
		CharState state = m_Self.CState;
		// Hits, slides and skills run their own course.
		if (state != CharState.Idle && state != CharState.Walk && state != CharState.Run && state != CharState.Attack) {
			return;
		}
		if (m_Target == null || m_Target.CState == CharState.Dead || MonoSingleton<GameScene>.Instance.State != GameState.Running) {
			m_Self.isHolding = false;
			if (state != CharState.Idle) {
				m_Self.SetState(CharState.Idle);
			}
			return;
		}
		Vector3 toTarget = m_Target.CurrentPosition - m_Self.CurrentPosition;
		toTarget.y = 0;
		if (toTarget.sqrMagnitude <= ATTACK_RANGE) {
			m_Self.isHolding = false;
			if (state != CharState.Attack) {
				PlayerController.AttackToward(m_Self, toTarget);
			}
			return;
		}
		// Holding keeps the run going (Player._Update) until the target is reached.
		m_Self.isHolding = true;
		m_Self.CurrentDirection = toTarget.normalized;
		m_Self.TargetPosition = m_Target.CurrentPosition;
		if (state != CharState.Run) {
			m_Self.SetState(CharState.Run);
		} else {
			m_Self.Move(m_Self.CurrentDirection, m_Self.GetSetting().SpeedRun * m_Self.SpeedFactor, true, Vector3.zero);
		}
	}
}

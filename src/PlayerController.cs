using UnityEngine;

/// <summary>
/// Turns the InputManager's touches into the local hero's moves: a tap runs to the touched ground point and a hold
/// keeps running while held; a swipe slides toward it. Once the run may attack (Player._Update sets EnableAttack), a
/// foe within reach is faced and attacked until none is left in reach.
/// </summary>
public class PlayerController : MonoBehaviour {
	// Squared reach, as Player.DealDamage measures a hit.
	private const float ATTACK_RANGE = 10f;

	private Player m_Player;

	void Awake() {
		m_Player = GetComponent<Player>();
	}

	void Update() {
		CharState state = m_Player.CState;
		if (MonoSingleton<GameScene>.Instance.State != GameState.Running || !m_Player.IsEnable() || !m_Player.EnableController
		    || (state != CharState.Idle && state != CharState.Walk && state != CharState.Run && state != CharState.Attack)) {
			return;
		}
		InputManager input = MonoSingleton<InputManager>.Instance;
		Vector3 point = input.LastClickPosition;
		point.y = m_Player.CurrentPosition.y;
		Vector3 toPoint = point - m_Player.CurrentPosition;
		PlayerData setting = m_Player.GetSetting();

		if (input.ClickState == InputState.Slide) {
			m_Player.SlideDirection = toPoint.normalized;
			m_Player.TimeToMove = setting.DistanceSlide / setting.SpeedSlide;
			m_Player.SetState(CharState.Slide);
			return;
		}
		m_Player.isHolding = input.ClickState == InputState.Hold;
		if (input.ClickState != InputState.Idle && toPoint.sqrMagnitude > setting.DistanceStopRun) {
			m_Player.CurrentDirection = toPoint.normalized;
			m_Player.TargetPosition = point;
			m_Player.TimeToMove = toPoint.magnitude / (setting.SpeedRun * m_Player.SpeedFactor);
			if (state != CharState.Run) {
				m_Player.SetState(CharState.Run);
			} else {
				m_Player.Move(m_Player.CurrentDirection, setting.SpeedRun * m_Player.SpeedFactor, true, Vector3.zero);
			}
			return;
		}
		if (state == CharState.Run || state == CharState.Walk) {
			// The distance left is measured again as the hero moves.
			m_Player.TargetPosition = m_Player.TargetPosition;
		}

		Character foe = FoeInReach();
		if (foe != null && (state == CharState.Attack || m_Player.EnableAttack)) {
			Vector3 toFoe = foe.CurrentPosition - m_Player.CurrentPosition;
			toFoe.y = 0;
			// Starts the attack facing the foe, and turns to the next foe in reach once it is out of the hit cone.
			if (state != CharState.Attack || Vector3.Angle(toFoe, m_Player.m_Transform.forward) >= 60f) {
				AttackToward(m_Player, toFoe);
			}
		} else if (state == CharState.Attack) {
			m_Player.SetState(CharState.Idle);
		}
	}

	/// <summary>
	/// Faces the hero (or an AI-driven player) along toFoe, so the attack's hit cone and lunge point at the foe, and
	/// starts the attack.
	/// </summary>
	public static void AttackToward(Player player, Vector3 toFoe) {
		if (toFoe != Vector3.zero) {
			player.CurrentDirection = toFoe.normalized;
			player.m_Transform.rotation = Quaternion.LookRotation(toFoe);
		}
		// A first combo, or one after a skill, starts as after a finished combo (Player.Attack has no step from NotAtk).
		if (player.AState == AtkState.NotAtk) {
			player.AState = AtkState.PostAtk;
		}
		player.SetState(CharState.Attack);
	}

	Character FoeInReach() {
		Character nearest = null;
		float best = ATTACK_RANGE;
		foreach (Character enemy in Global.m_Enemies) {
			if (enemy != null && enemy.CState != CharState.Dead) {
				Vector3 offset = enemy.CurrentPosition - m_Player.CurrentPosition;
				offset.y = 0;
				if (offset.sqrMagnitude <= best) {
					best = offset.sqrMagnitude;
					nearest = enemy;
				}
			}
		}
		return nearest;
	}
}

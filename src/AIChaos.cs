/*
 * Tracks chaos points for an AI-controlled Player and turns on a timed chaos form once 100 points
 * are collected. AbsorbChaosPower adds points, or adds time while the form is active. Update
 * counts the timer down and switches the form on or off. Activate and Deactivate apply and then
 * undo the movement, damage and attack-speed changes, so the form is meant to go on and off in
 * pairs.
 */
using UnityEngine;

public class AIChaos : MonoBehaviour {

	public Player m_AI;

	private float m_ChaosPoint;
	private float m_ChaosTimer;
	private bool isChaos;
	/// <summary>
	/// Attack speed saved at activation, so that deactivation restores it exactly instead of
	/// dividing the multiplier back out.
	/// </summary>
	private float m_OldSpeedAttack;

	// Update is called once per frame
	void Update () {

		// While the AI is paused or dead the timer freezes and no switch happens.
		if (m_AI.isPaused || m_AI.CState == CharState.Dead) {
			return;
		}

		if (m_ChaosTimer > 0) {
			m_ChaosTimer -= Time.deltaTime;
		} else {
			if (isChaos) {
				DeactivateChaosForm();
			}
		}

		if (!isChaos && m_ChaosPoint >= 100) {
			ActivateChaosForm();
		}
	}

	public void ActivateChaosForm() {

		m_AI.m_Audio.PlayOneShot(m_AI.Sound.audioChaos);

		isChaos = true;

		m_ChaosTimer = ModelChaos.Duration;

		m_ChaosPoint = 0;

		m_AI.Chaos.Play();
		
		m_OldSpeedAttack = m_AI.AttackSpeed;

		// Adds the multiplier's excess over 1, so a multiplier of 1.5 adds 0.5; deactivation
		// subtracts the same amount.
		m_AI.SpeedFactor += ModelChaos.SpeedMovementMult - 1;

		m_AI.ChaosDamage = ModelChaos.DamageMult + m_AI.Passive.ChaosDamage;

		m_AI.AttackSpeed *= ModelChaos.SpeedAttackMult;

		m_AI.ApplyAtkSpeed();
	}

	public void DeactivateChaosForm() {
		isChaos = false;

		m_ChaosTimer = 0;
		
		m_AI.Chaos.Stop();
		m_AI.Chaos.Clear();
	
		m_AI.SpeedFactor -= ModelChaos.SpeedMovementMult - 1;
		m_AI.ChaosDamage = 1;
		m_AI.AttackSpeed = m_OldSpeedAttack;

		m_AI.ApplyAtkSpeed();
	}

	public void AbsorbChaosPower(int chaosPoint) {
		if (isChaos) {
			// Each point adds a third of a second, capped at Duration; for example, 30 points add
			// 10 seconds.
			m_ChaosTimer += (float) chaosPoint / 3;
			
			if (m_ChaosTimer > ModelChaos.Duration) {
				m_ChaosTimer = ModelChaos.Duration;
			}
		} else {
			m_ChaosPoint += chaosPoint;
		}
	}
}

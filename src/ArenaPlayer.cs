/*
 * Handles hits on the arena player from trigger colliders tagged EnemyWeapon or EnemySkill. Each
 * hit applies the opponent's calculated damage, shows a red damage label and may break the player,
 * with the chance set by the opponent's BreakRate. Weapon hits also let the opponent drain the HP
 * that was lost. A collider whose name starts with "Stun" also stuns the player for the number
 * given as the second word of its name.
 */
using UnityEngine;

public class ArenaPlayer : MonoBehaviour {
	
	public Player m_Player;
	public Opponent m_Op;
	
	void OnTriggerEnter(Collider pWeapon) {

		if (pWeapon != null) {
			if (m_Player.CState == CharState.Dead) {
				return;
			}
			
			if (pWeapon.CompareTag("EnemyWeapon")) {
				m_Player.ApplyDamage(m_Op.CalculateDamage());
				
				if (m_Player.QuantityOfHpChange > 0) {
					MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ff0000]" + m_Player.QuantityOfHpChange + "[-]", m_Player.m_Transform.localPosition, 1);
					m_Op.Drain(m_Player.QuantityOfHpChange);
				}
				
				// A weapon hit knocks the player back from the opponent's position, while a skill
				// hit below uses the skill collider's own position.
				if (Random.Range(0f, 1f) <= m_Op.BreakRate) {
					m_Player.UnbreakRateBonus = 0;
					m_Player.Break(m_Op.m_Transform.localPosition);
				}
			}
			
			if (pWeapon.CompareTag("EnemySkill")) {
				
				m_Player.ApplyDamage(m_Op.CalculateDamage());
				
				if (m_Player.QuantityOfHpChange > 0) {
					MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ff0000]" + m_Player.QuantityOfHpChange + "[-]", m_Player.m_Transform.localPosition, 1);
				}
				
				if (Random.Range(0f, 1f) <= m_Op.BreakRate) {
					m_Player.UnbreakRateBonus = 0;
					m_Player.Break(pWeapon.transform.position);
				}
			}
			
			if (pWeapon.name.StartsWith("Stun")) {
				
				if (pWeapon.CompareTag("EnemyWeapon") || pWeapon.CompareTag("EnemySkill")) {
					string[] words = pWeapon.name.Split(new char[] { ' ' });
					
					// A name such as "Stun 1.5" gives a 1.5 second stun. The invariant culture
					// keeps the decimal point readable under a comma-decimal locale.
					StartCoroutine(MonoSingleton<StatusManagerSystem>.Instance.Stun(m_Player, float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
				}
			}
		}
	}
}

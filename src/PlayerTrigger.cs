/*
 * Applies enemy slow effects and summon damage to m_Player when a collider enters this trigger,
 * reading amounts from the collider's name.
 */
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
    public Player m_Player;

    void OnTriggerEnter(Collider pWeapon)
    {
        if ((pWeapon != null) && (m_Player.CState != CharState.Dead))
        {
            if (pWeapon.name.StartsWith("Slow"))
            {
                if (pWeapon.CompareTag("EnemyWeapon") || pWeapon.CompareTag("EnemySkill"))
                {
                    string[] info = pWeapon.name.Split(' ');
                    StartCoroutine(StatusManagerSystem.Instance.Slow(m_Player, float.Parse(info[1], System.Globalization.CultureInfo.InvariantCulture), 0.2f));
                }
            }

            if (pWeapon.CompareTag("Weapon") && pWeapon.name.StartsWith("SummonEnemy"))
            {
                string[] info = pWeapon.name.Split(' ');
                // For example, a Weapon-tagged collider named "SummonEnemy 30" deals 30 damage.
                m_Player.ApplyDamage(int.Parse(info[1]));
            }
        }
    }
}

/*
 * Applies player hits and status effects to the enemy Character in user when a collider enters
 * this trigger. Skill damage comes from the referenced Player, while slow, stun and summon amounts
 * are read from the entering collider's name. The checks are not exclusive, so one collider can
 * set off several of them.
 */
using UnityEngine;

public class EnemyTrigger : MonoBehaviour
{
    public Player player;
    public Character user;
    
    /// <summary>
    /// Collider names encode effects as "Kind value", with the number after the first space,
    /// written with a point whatever the device's language.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        // Once user is Dead, no damage or effect is applied.
        if (other != null && user.CState != CharState.Dead)
        {
            if (other.CompareTag("PlayerSkill"))
            {
                user.ApplyDamage(player.CalculateDamage());
                // Break is given the hitting collider's position, not the enemy's.
                user.Break(other.transform.position);
            }

            if (other.name.StartsWith("Slow"))
            {
                if (other.CompareTag("PlayerWeapon") || other.CompareTag("PlayerSkill"))
                {
                    string[] info = other.name.Split(' ');
                    // A collider named "Slow 0.5" passes 0.5 as the slow amount, and 0.2f is a
                    // fixed second argument.
                    StartCoroutine(StatusManagerSystem.Instance.Slow(user, float.Parse(info[1], System.Globalization.CultureInfo.InvariantCulture), 0.2f));
                }
            }

            if (other.name.StartsWith("Stun"))
            {
                if (other.CompareTag("PlayerWeapon") || other.CompareTag("PlayerSkill"))
                {
                    string[] info = other.name.Split(' ');
                    StartCoroutine(StatusManagerSystem.Instance.Stun(user, float.Parse(info[1], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }

            if (other.CompareTag("Weapon") && other.name.StartsWith("SummonPlayer"))
            {
                string[] info = other.name.Split(' ');
                // For example, a Weapon-tagged collider named "SummonPlayer 25" deals 25 damage;
                // this check uses the plain Weapon tag.
                user.ApplyDamage(int.Parse(info[1]));
            }
        }
    }
}

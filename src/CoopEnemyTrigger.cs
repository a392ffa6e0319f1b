/*
 * Applies hits on an enemy's trigger to that enemy while it is alive. A "PlayerSkill" collider is
 * credited to the player named "0", "1" or "2", which deals damage and plays a break effect.
 * Collider names starting "Slow", "Stun" or "SummonPlayer" carry a number after the first space.
 */
using UnityEngine;

public class CoopEnemyTrigger : MonoBehaviour
{
    public Enemy user;
    /// <summary>
    /// Index into Global.m_Players; a name other than "0" to "2" keeps the value from the previous
    /// hit.
    /// </summary>
    int playerOrder;
    void OnTriggerEnter(Collider other)
    {
        if (other != null)
        {
            if (user.CState == CharState.Dead)
                return;

            if (other.CompareTag("PlayerSkill"))
            {
                // CoopManager names each player after its list index, so this maps the hit back to
                // that slot.
                switch (other.GetComponent<Weapon>().user.name)
                {
                    case "0":
                        playerOrder = 0;
                        break;
                    case "1":
                        playerOrder = 1;
                        break;
                    case "2":
                        playerOrder = 2;
                        break;
                }
                if (Global.m_Players[playerOrder] != null)
                {
                    DamageSystem.PlayerDealDamage(Global.m_Players[playerOrder], user, playerOrder, 0);
                    user.Break(other.transform.position);
                }
            }

            //when hitting by "Slow" effect
            if (other.name.StartsWith("Slow") && other.CompareTag("PlayerSkill"))
            {
                // "Slow 0.5" splits into ["Slow", "0.5"]; invariant culture reads the dot as a
                // decimal point on every locale.
                string[] SlowInfo = other.name.Split(' ');
                StartCoroutine(MonoSingleton<StatusManagerSystem>.Instance.Slow(user, float.Parse(SlowInfo[1], System.Globalization.CultureInfo.InvariantCulture), 0.2f));
            }
            //when hitting by "Stun" effect
            if (other.name.StartsWith("Stun") && other.CompareTag("PlayerSkill"))
            {
                string[] StunInfo = other.name.Split(' ');
                StartCoroutine(MonoSingleton<StatusManagerSystem>.Instance.Stun(user,float.Parse(StunInfo[1], System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (other.CompareTag("Weapon") && other.name.StartsWith("SummonPlayer"))
            {
                string[] summonInfo = other.name.Split(' ');
                // "SummonPlayer 25" applies 25 damage directly, without crediting a player index.
                user.ApplyDamage(int.Parse(summonInfo[1]));
            }
        }
    }
}

/*
 * Applies a player's hit to a character, using the player's calculated damage when no damage is
 * given, and in co-op also turns the target toward the player and reports boss health loss to the
 * co-op manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageSystem
{
    /// <summary>
    /// Static and shared by every call; while false, only damage is applied.
    /// </summary>
    public static bool isCoop = false;

    public static void PlayerDealDamage(Player player, Character target, int pOrder = -1, int damage = 0)
    {
        if (isCoop)
        {
            target.SetTarget(player);
            if (damage == 0)
            {
                target.ApplyDamage(player.CalculateDamage());
            }
            else
            {
                target.ApplyDamage(damage);
            }
            if (target.CType == CharType.Boss)
            {
                // Player name "1" gives order 1; any other unlisted name leaves -1.
                if (pOrder == -1)
                {
                    switch (player.name)
                    {
                        case "0":
                            pOrder = 0;
                            break;
                        case "1":
                            pOrder = 1;
                            break;
                        case "2":
                            pOrder = 2;
                            break;
                    }
                }
                // Reads the health change only after ApplyDamage has run.
                MonoSingleton<CoopManager>.Instance.DealDamage(pOrder, target.QuantityOfHpChange);
            }
        }
        else if (damage == 0)
        {
            target.ApplyDamage(player.CalculateDamage());
        }
        else
        {
            target.ApplyDamage(damage);
        }
    }
}

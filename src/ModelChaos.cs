/*
 * Shared static duration and speed and damage multipliers for chaos play.
 */
using UnityEngine;
using Kernys.Bson;

public class ModelChaos
{
    public static float Duration;
    public static float SpeedMovementMult;
    public static float SpeedAttackMult;
    public static float DamageMult;
}

/*
 * Melee mob whose stats come from the Lizard config at its Level.
 */
using UnityEngine;

public class EnemyLizard : Mob
{
	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("Lizard", Level);
	}
}

/*
 * Melee mob whose stats come from the Imp config at its Level.
 */
using UnityEngine;

[AddComponentMenu("3War/Character/EnemyImp")]
public class EnemyImp : Mob
{
	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("Imp", Level);
	}
}

/*
 * Melee mob whose stats come from the YoungBuffalo config at its Level.
 */
using UnityEngine;

[AddComponentMenu("3War/Character/EnemyYoung")]
public class EnemyYoung : Mob
{
	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("YoungBuffalo", Level);
	}
}

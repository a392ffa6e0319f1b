/*
 * Melee mob with the Mummy config that also poisons the player each time AttackEffect runs.
 */
using UnityEngine;

[AddComponentMenu("3War/Character/EnemyMummy")]
public class EnemyMummy : Mob
{
	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("Mummy", Level);
	}

	protected override void AttackEffect()
	{
		base.AttackEffect();
		MonoSingleton<StatusManagerSystem>.Instance.InfectPoison(PlayerComp, 5f, 0.02f);
	}
}

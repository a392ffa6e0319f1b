/// <summary>
/// Melee mob whose stats come from the DemonBoar config at its Level.
/// </summary>
public class EnemyBoar : Mob
{
	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("DemonBoar", Level);
	}
}

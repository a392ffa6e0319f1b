// What a stage's mobs go after.
public enum EnemyTarget
{
	Player, Carriage
}

// Phase of a boss or hero attack.
public enum AtkState
{
	NotAtk, PreAtk, Attack, PostAtk
}

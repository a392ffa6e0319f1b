// Kind of character.
public enum CharType
{
	Player, Mob, Boss, Opponent, Ally
}

// Status flags on a character.
[System.Flags]
public enum StatusEffect
{
	None = 0, Stun = 1
}

// Hero class: names are the server's upper-cased class names; 0..n-1 index the create-screen avatars.
public enum CharacterClassType
{
	WARRIOR, WITCH, TAOIST, ASSASSIN
}

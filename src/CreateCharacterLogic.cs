/*
 * Stores the class currently picked on the character creation screen.
 */
using UnityEngine;

public class CreateCharacterLogic : MonoBehaviour 
{
    public static CharacterClassType CurrentCharacterType = CharacterClassType.ASSASSIN;
}

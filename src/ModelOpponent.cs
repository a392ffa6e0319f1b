/*
 * Holds one lazily created, shared opponent record and fills it from a JSON description.
 * PopulateOpponent sets the name and experience, then parses the class from its English name, and
 * from the class and experience it reloads the character's level data. Finally it hands the item,
 * avatar and skill sections to their own populate methods.
 */
using UnityEngine;
using Kernys.Bson;

public class ModelOpponent
{
    public CharacterStruct Opponent = new CharacterStruct();

    #region instance
    private static ModelOpponent _instance = null;
    public static ModelOpponent Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ModelOpponent();
            }
            return _instance;
        }
    }
    #endregion

    public void PopulateOpponent(JSONObject opponentJSON)
    {
        Opponent.Name = opponentJSON["name"].str;
        Opponent.EXP = (int)opponentJSON["exp"].f;
        // The English class name is upper-cased to match the enum member names; a name with no
        // matching member makes Enum.Parse throw.
        Opponent.ClassType = (CharacterClassType)(int)System.Enum.Parse(typeof(CharacterClassType),
            opponentJSON["class_type"]["en"].str.ToUpper());
        // Level is derived from experience, so EXP must be set first.
        Opponent.Character.ReloadCurrentData(Opponent.ClassType, ModelCharacter.CalculateLevelFromEXP(Opponent.EXP));
        Opponent.Items.PopulateCharacterItems(opponentJSON["items"]);
        Opponent.Items.PopulateCharacterAvatars(opponentJSON["avatars"]);
        Opponent.Skills.PopulateCharacterSkills(opponentJSON["skills"]);
    }
}

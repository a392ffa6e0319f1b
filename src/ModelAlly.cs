/*
 * Keeps one shared list of ally characters and refreshes them from a JSON array. PopulateAllies
 * matches each incoming entry to an existing ally by id. It then overwrites that ally's name and
 * experience, reloads its stats for the level that experience gives, and passes the items, avatars
 * and skills sub-objects to the ally's own models.
 */
using System.Collections.Generic;

public class ModelAlly
{
    private static ModelAlly _instance= null;
    /// <summary>
    /// The instance is created on the first read of Instance, and every later read returns that
    /// same object.
    /// </summary>
    public static ModelAlly Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ModelAlly();
            }
            return _instance;
        }
    }

    public List<CharacterStruct> Allies = new List<CharacterStruct>();

    public int BoostHealth;
    public int BoostAttack;

    /// <summary>
    /// This only updates entries already in Allies and never adds new ones; an ally not in the
    /// list is skipped.
    /// </summary>
    public void PopulateAllies(JSONObject alliesJSON)
    {
        for (int i = 0; i < alliesJSON.list.Count; ++i)
        {
            JSONObject allyJSON = alliesJSON[i];

            //find if the alllies already in your list
            int index = -1;
            // This is a linear search, so if Allies holds two entries with one id, only the first
            // is updated; two JSON entries with the same id update the same ally, and the later
            // one wins.
            for (int j = 0; j < Allies.Count; j++)
            {
                if (Allies[j].CharacterID == allyJSON["id"].str)
                {
                    index = j;
                    break;
                }
            }
            if (index < 0)
                continue;

            Allies[index].Name = allyJSON["name"].str;
            Allies[index].EXP = (int)allyJSON["exp"].f;
            // CalculateLevelFromEXP also adds Account.Instance.tmpEXP, so the current account's
            // pending experience shifts the level used for the ally.
            Allies[index].Character.ReloadCurrentData(Allies[index].ClassType, ModelCharacter.CalculateLevelFromEXP(Allies[index].EXP));
            Allies[index].Items.PopulateCharacterItems(allyJSON["items"]);
            Allies[index].Items.PopulateCharacterAvatars(allyJSON["avatars"]);
            Allies[index].Skills.PopulateCharacterSkills(allyJSON["skills"]);
        }
    }

    /// <summary>
    /// Each id is followed by a space, so allies "a" and "b" give "a b " with a trailing space, and
    /// an empty list gives an empty string.
    /// </summary>
    public string ToString()
    {
        string text = string.Empty;
        foreach (CharacterStruct ally in Allies)
        {
            text += ally.CharacterID + " ";
        }
        return text;
    }
}

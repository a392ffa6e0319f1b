/*
 * Defines the per-character record and the Account singleton that owns a list of them.
 * PopulateCharacterList replaces that list from a JSON array and builds each character's fields,
 * current stamina and sub-models. CurrentCharacter then reads or replaces the entry at
 * CurrentCharacterIndex. Experience earned in play collects in tmpEXP, which CalculateLevelFromEXP
 * adds to any experience it is given, until SaveEXP moves it into the current character.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

//Methods and struct that build object of orginial data from Json
public class CharacterStruct
{
    public ModelCharacter Character = new ModelCharacter();
    public ModelSkill Skills = new ModelSkill();
    public ModelItem Items = new ModelItem();
    public ModelMiscItem Misc = new ModelMiscItem();
    public JSONObject CharacterSceneModes = new JSONObject();

    public string CharacterID;
    public string Name;
    public float EXP;
    public CharacterClassType ClassType;
    public int Stamina; // stamina without the bonus stamina
    public int BonusStamina;
    public int AvailableBuyStamina;
    public System.DateTime RefillTime;
    public int Rank;
    public int ItemSlotCap;
    public int AvailableFreeRefreshBossCave;
    public int ArenaGamePlayed;
    public int ArenaGameAvailable;
    public int BossCaveGamePlayed;
    public int BossCaveGameAvailable;
    public int BP;
    public bool isFriendOrRequested;
}

public class Account
{
    private static Account instanceAccount;  // Use the SingleTon Pattern

    public List<CharacterStruct> AllCharactersInfo = new List<CharacterStruct>();
    private int m_currentCharacterIndex; // The Index of the character in the list that you are using
 	public string ID;
    public int Gold;
    public int Gem;
    public int Honor;
    public string AuthenticationToken;
    public string email;
    public bool canReceiveLoginGift;
    public int loginGiftDay = 1;
    public bool isGuest;
    public bool rated;

    /// <summary>
    /// Holds experience not yet added to the current character; SaveEXP adds it to EXP and resets
    /// it to 0.
    /// </summary>
    public float tmpEXP;

    /// <summary>
    /// This offset in seconds is added to DateTime.UtcNow when stamina is computed. It starts as
    /// NaN, so it needs a real value before PopulateCharacterList uses it.
    /// </summary>
    public static double TimeDiff = double.NaN;

    public int CurrentCharacterIndex
    {
        set { m_currentCharacterIndex = value; }
        get { return m_currentCharacterIndex; }
    }

    public static Account Instance
    {
        get
        {
            if (instanceAccount == null)
            {
                instanceAccount = new Account();
            }
            return instanceAccount;
        }
    }

    //IMPORTANT: Must call this method before you use any data because it is initialized there
    public void PopulateCharacterList(JSONObject characterListJSON)
    {
        // All characters are replaced, but CurrentCharacterIndex is not reset, so it must still
        // point inside the new list.
        AllCharactersInfo.Clear();
        foreach (JSONObject characterJSON in characterListJSON.list)
        {
            CharacterStruct tempcharacter = new CharacterStruct();
            tempcharacter.CharacterID = characterJSON["id"].str;
            tempcharacter.Name = characterJSON["name"].str;
            tempcharacter.EXP = characterJSON["exp"].f;
            // The class is parsed from the English name in capitals, so it must match a
            // CharacterClassType member spelled that way; Enum.Parse throws otherwise.
            tempcharacter.ClassType = (CharacterClassType) System.Enum.Parse(typeof(CharacterClassType), characterJSON["class_type"]["en"].str.ToUpper());
		    // The refill time is built as a UTC DateTime from separate JSON fields; a part that is
		    // out of range makes the constructor throw.
		    tempcharacter.RefillTime = new System.DateTime((int)characterJSON["energy_will_be_full_at"]["year"].f, (int)characterJSON["energy_will_be_full_at"]["month"].f, (int)characterJSON["energy_will_be_full_at"]["day"].f, (int)characterJSON["energy_will_be_full_at"]["hour"].f, (int)characterJSON["energy_will_be_full_at"]["min"].f,(int)characterJSON["energy_will_be_full_at"]["sec"].f, System.DateTimeKind.Utc);
            tempcharacter.BonusStamina = (int)characterJSON["bonus_energy"].f;
            // Calculate the current stamina
            double secondRemainToFull = tempcharacter.RefillTime.Subtract(System.DateTime.UtcNow.AddSeconds(Account.TimeDiff)).TotalSeconds;
		    // Stamina is the base plus 2 per level, minus one for each started refill interval
		    // still ahead. With an interval of 300 and 450 seconds left, 450/300 gives 1, plus 1
		    // makes 2 missing. Once the refill time is past, nothing is subtracted.
		    tempcharacter.Stamina = Constants.ENERGY_BASE + ModelCharacter.CalculateLevelFromEXP(tempcharacter.EXP) * 2 - (secondRemainToFull > 0 ? (int)(secondRemainToFull / Constants.ENERGY_INTERVAL)+ 1 : 0) ;
            tempcharacter.AvailableBuyStamina = (int)characterJSON["energy_turn_available"].f;
	    	tempcharacter.Rank = (int)characterJSON["rank"].f;
            tempcharacter.ArenaGamePlayed = (int)characterJSON["rank_game_played"].f;
            tempcharacter.ArenaGameAvailable = (int)characterJSON["rank_game_available"].f;
            tempcharacter.ItemSlotCap = (int)characterJSON["item_slots"].f;

            tempcharacter.Skills.PopulateCharacterSkills(characterJSON["skills"]);
            tempcharacter.Items.PopulateCharacterItems(characterJSON["items"]);
            tempcharacter.Items.PopulateCharacterAvatars(characterJSON["avatars"]);
            tempcharacter.Misc.PopulateMaterialData(characterJSON["materials"]);
            tempcharacter.Misc.PopulateCharacterSoulStone(characterJSON["soul_stones"]);
            tempcharacter.CharacterSceneModes = characterJSON["character_scene_modes"];

            AllCharactersInfo.Add(tempcharacter);
        }
    }

    public CharacterStruct CurrentCharacter
    {
        // The list is indexed directly, so PopulateCharacterList must first have added an entry at
        // this index.
        get { return AllCharactersInfo[m_currentCharacterIndex]; }
        set { AllCharactersInfo[m_currentCharacterIndex] = value; }
    }

    public void SaveEXP()
    {
        // tempC is the same object as the list entry. Adding tmpEXP and then zeroing it makes sure
        // the pending amount is counted only once.
        CharacterStruct tempC = CurrentCharacter;
        tempC.EXP += tmpEXP;
        CurrentCharacter = tempC;
        tmpEXP = 0;
    }
}

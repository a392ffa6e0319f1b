/*
 * Derives a character level from experience using a shared table of thresholds. It also fills a
 * PlayerData record with that level's stats from a per-class BSON config. ReloadCurrentPlayerData
 * works on the account's current character and also sets the experience range of its level.
 * ReloadCurrentData takes a class and a level directly.
 */
using UnityEngine;
using Kernys.Bson;

public class ModelCharacter
{
    public static BSONObject AllCharacterConfigs = null;
    public static BSONObject CharacterExpArray = null;
    public PlayerData CurrentConfig = new PlayerData();

    public void ReloadCurrentPlayerData()
    {
        CurrentConfig.Level = CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP);
        // MaxEXP is the threshold at index Level and MinEXP the threshold before it. With
        // thresholds [100, 250, 500] and level 1, the range runs from 100 to 250; level 0 starts
        // at 0.
        CurrentConfig.MaxEXP = CharacterExpArray["" + CurrentConfig.Level].int32Value;
        if (CurrentConfig.Level > 0)
        {
            CurrentConfig.MinEXP = CharacterExpArray["" + (CurrentConfig.Level - 1)].int32Value;
        }
        else
        {
            CurrentConfig.MinEXP = 0;
        }
            
        GetConfig(Account.Instance.CurrentCharacter.ClassType, CurrentConfig.Level, ref CurrentConfig);
    }
    public void ReloadCurrentData(CharacterClassType type, int level)
    {
        GetConfig(type, level, ref CurrentConfig);
    }
    /// <summary>
    /// Returns the first index whose threshold exceeds exp plus the account's tmpEXP. With [100,
    /// 250, 500], 120 gives 1; 600 exceeds none, so the last index, 2, is returned.
    /// </summary>
    public static int CalculateLevelFromEXP(float exp)
    {
        for (int i = 0; i < CharacterExpArray.Keys.Count; ++i)
        {
            if (exp + Account.Instance.tmpEXP <  CharacterExpArray["" + i].int32Value)
            {
                return i;
            }
        }
            
        return CharacterExpArray.Keys.Count - 1;
    }

	private static void GetConfig(CharacterClassType type, int level, ref PlayerData pd)
	{
        // The key is the class name in lowercase. The info array counts from zero while levels
        // count from 1, so level must be at least 1.
        BSONValue config = AllCharacterConfigs[type.ToString().ToLower()]["info"][level - 1];

        pd.Level = level;
        pd.HP = config["hp"].int32Value;
        pd.MP = config["mana"].int32Value;
        pd.Def = config["defend"].int32Value;
        pd.AttackDamage = config["attack_damage"].int32Value;
        pd.DodgeRate = (float)config["dodge"].doubleValue;
        pd.CritRate = (float)config["critical_rate"].doubleValue;
        pd.CritMult = (float)config["critical_mult"].doubleValue;
        pd.SpeedSlide = (float)config["slide_speed"].doubleValue;
        pd.BreakRate = (float)config["break"].doubleValue;
        pd.BreakImmunity = (float)config["unbreak"].doubleValue;
        pd.DistanceStopMove = (float)config["stop_move_distance"].doubleValue;
        pd.DistanceStopRun = (float)config["stop_run_distance"].doubleValue;
        pd.DistanceSlide = (float)config["slide_distance"].doubleValue;
        pd.SpeedWalk = (float)config["speed_walk"].doubleValue;
        pd.SpeedRun = (float)config["speed_run"].doubleValue;
	}
}

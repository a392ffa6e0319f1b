/*
 * Holds three plain data records: skill stats with current and next-level values, passive stats
 * whose value moves forward on upgrade, and base player stats. PassiveData is the only one that
 * changes its own state, through UpdateData. The two ToString overrides build debug text from the
 * fields.
 */
using UnityEngine;

public class PlayerSkillData{
    public string Name;
    public string SpriteName;
    public string Description;
    public string CurrencyType;
    
    public string ID;
    public string TypeID;
    public string SkillType;
    public int Level;
    public int NextUnlockLevel;
    public float SkillDuration;
    public float SkillCooldown;
    public float SkillSpeedMovementMult;
    public float DamageMult;  //Add damage
    public float DefMult; //Add Defense
    public float NextDamageMult; //Damage at next level
    public float NextDefMult; //Def at next level
    public float NextSkillColldown;
    public int MPCost;
    public int UpgradeCost;
    public int NextMPCost;
    public bool IsLevelMin = false;
    public bool IsLevelMax = false;
    public int Order;
    
    /// <summary>
    /// Lists the name, description and numeric stats one per line; the IDs, sprite, currency, skill
    /// type, level flags and Order are left out.
    /// </summary>
    public override string ToString(){
        return "Name: " + Name + "\nDes: " + Description + "\nLevel: " + Level + "\nNextUnLockLevel: " + NextUnlockLevel +
                "\nSkillDuration: " + SkillDuration + "\nSkillCooldown: " + SkillCooldown + "\nSkillMovement: " + SkillSpeedMovementMult +
                "\nDamage" + DamageMult + "\nNextDamage: " + NextDamageMult + "\nDef" + DefMult + "\nNextDef: " + NextDefMult +
                "\nNextSkillCooldown: " + NextSkillColldown + "\nMP: " + MPCost + "\nUpCost: " + UpgradeCost + "\nNextMPCost: " + NextMPCost;
    }
}

public class PassiveData{
    public string Name = string.Empty;
    public string Effect = string.Empty;
    public string ID;
    public string TypeID;
    public string SpriteName;
    
    public int Level;
    public int NextUnlockLevel;
    public int cost;
    
    public float value;
    public float nextValue;
    
    public bool IsLevelMin = false;
    public bool IsLevelMax = false;
    
    /// <summary>
    /// Moves the stored next-level value into value, then stores the following level's value and
    /// cost, so each call moves forward by one level. Example: value 5 and nextValue 8, then
    /// UpdateData(12, 300), leaves value 8, nextValue 12 and cost 300. Level and the level flags
    /// are not touched.
    /// </summary>
    public void UpdateData(float pNextValue, int pCost){
        value = nextValue;
        nextValue = pNextValue;
        cost = pCost;
    }
    
    /// <summary>
    /// One-line summary for logs that leaves out ID, TypeID, SpriteName and the level flags.
    /// </summary>
    public override string ToString(){
        return "Name: " + Name + " Lv: " + Level + " UnlockLv: " + NextUnlockLevel + " Value: " + value + " NextValue: " + nextValue + " Cost: " +
            cost + " Des: " + Effect;
    }
}

/// <summary>
/// Base stat block for the player; every numeric field starts at zero except ChaosLevel, which
/// starts at 1.
/// </summary>
public class PlayerData{
	public string PlayedSceneID;
	
	public string ID;
	public int Level = 0;
	public int MinEXP = 0;
	public int MaxEXP = 0;
	public int HP = 0;
	public int MP = 0;
	public int Def = 0;
	public int AttackDamage = 0;
	public float BreakImmunity = 0f;
	public float DodgeRate = 0f;
	public float CritRate = 0f;
	public float BreakRate = 0f;
	public float CritMult = 0f;
	public float DistanceStopMove = 0f;
	public float DistanceStopRun = 0f;
	public float DistanceSlide = 0f;
	public float SpeedWalk = 0f;
	public float SpeedRun = 0f;
	public float SpeedRotate = 0f;
	public float SpeedSlide = 0f;
	public int ChaosLevel = 1;
}

/*
 * Describes a scene as a list of waves plus its rewards, chest ratios and carriage settings. It
 * tracks progress through the waves with one zero-based cursor. CurrentWaveIndex shows that cursor
 * one-based, CurrentWave reads or replaces the wave at the cursor, GetNextWave moves the cursor
 * forward, and IsFinalWave checks it. The boss queries scan the enemy entries of every wave for
 * Type "boss" and count each matching entry Number times.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is a value type, so entries read from EnemyNumber or stored in the boss array are
/// independent copies.
/// </summary>
public struct WaveEnemyInfo{
    public string Type;
    public string ID;
    public string Name;
    public int Level;
    public int Number;
	
	public WaveEnemyInfo(string type, string id, string name, int level, int number){
		this.Type = type;
		this.ID = id;
		this.Name = name;
		this.Level = level;
		this.Number = number;
	}
}

public class SceneData
{
    public string Name;
    public string Type;
    
    /// <summary>
    /// The cursor starts at 0, so the first wave is already current before any call to GetNextWave.
    /// </summary>
    int m_CurrentWave;
    
    public int CurrentWaveIndex
    {
        get{
            // Example: cursor 0 reads as 1, and setting 3 moves the cursor to 2.
            return m_CurrentWave + 1;
        }
        set{
            m_CurrentWave = value - 1;
        }
    }
    
    public int MaxEnemyAtTime;
    public int RewardGold;
    public List<WaveData> WaveInfo = new List<WaveData>();
    public int TimeMode;
    public int PlayedMode;
    public int Order;
    public float WaveDelay;
    public float SpeedSpeech;
    public Dictionary<string, string> BossScript = new Dictionary<string, string>();
    public float ChestRatioWeapon;
    public float ChestRatioArmor;
    public float ChestRatioAmulet;
    public float ChestRatioGem;
    public float ChestRatioGold = 0;
    public int ChestWeaponID = 0;
    public int ChestArmorID = 0;
    public int ChestAmuletID = 0;
    public int ChestGold = 0;
    public string ChestWeaponName;
    public string ChestArmorName;
    public string ChestAmuletName;
    public bool IsMaxScene = false;
    
    public int CarriageHP;
    public float CarriageSpeed;
    public float CarriageFreezeTime;

    public WaveData CurrentWave{
        get{
            // Past the last wave this returns null. The setter has no such check, so it needs the
            // cursor to be inside WaveInfo.
            if(m_CurrentWave >= WaveInfo.Count) {
                return null;
            }
            return WaveInfo[m_CurrentWave];
        }
        set{
            WaveInfo[m_CurrentWave] = value;
        }
    }

    public WaveData GetNextWave()
    {
        // The cursor moves before the read, so the first call returns WaveInfo[1], not wave 0.
        // Once past the end, the cursor keeps growing and every call returns null.
        m_CurrentWave++;
        if (m_CurrentWave >= WaveInfo.Count) {
            return null;
        }
        
        WaveData wave = WaveInfo[m_CurrentWave];
        return wave;
    }
    
    public bool IsFinalWave(){
        // True only when the cursor is exactly on the last wave; an empty WaveInfo would need a
        // cursor of -1.
        return m_CurrentWave == WaveInfo.Count - 1; 
    }
    
    public int GetBossNumber(){
        int total = 0;
        for(int i = 0; i < WaveInfo.Count; i++){
           // Adds Number for each boss entry: two boss entries with Number 2 and 1 give 3.
           for(int j = 0; j< WaveInfo[i].EnemyNumber.Count; j++){
               if(WaveInfo[i].EnemyNumber[j].Type == "boss"){
                   total+= WaveInfo[i].EnemyNumber[j].Number;
               }
           }
        }
        return total;
    }
    
    public WaveEnemyInfo[] GetBossNames(){
        // The array length comes from GetBossNumber, so the loop below must use the same boss test
        // to fill every slot exactly.
        WaveEnemyInfo[] infos = new WaveEnemyInfo[GetBossNumber()];
        int k = 0;
        for(int i = 0; i < WaveInfo.Count; i++){
           for(int j = 0; j< WaveInfo[i].EnemyNumber.Count; j++){
               if(WaveInfo[i].EnemyNumber[j].Type == "boss"){
                   // Each boss entry fills Number slots with the same values: an entry with Number
                   // 2 takes two slots.
                   for(int l = 0; l < WaveInfo[i].EnemyNumber[j].Number; l++){
                        infos[k] = WaveInfo[i].EnemyNumber[j];
                        k++;
                   }
               }
           }
        }
        return infos;
    }
}

public class SceneSummaryData{
    public string Name;
    public string Type;
    public string ID;
    public int Order;
    public int ModePlayed;
    public string Environment;
}

/// <summary>
/// One wave: a minimum and maximum delay plus enemy entries and a count for each item key.
/// </summary>
public class WaveData{
    public float TimeDelayMin;
    public float TimeDelayMax;
    public List<WaveEnemyInfo> EnemyNumber = new List<WaveEnemyInfo>();
    public Dictionary<string, int> ItemNumber = new Dictionary<string, int>();
}

/*
 * Stat records for ordinary enemies and bosses. BossData adds a Skills list to EnemyData, and that
 * list starts null because it has no initializer.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyData{
    public string ID;
    public int HP;
    public int Damage;
    public int Defend;
    public int ChaosPoint;
    public int EXP;
    public float SpeedAttack;
    public float SpeedWalk;
    public float SpeedRun;
    public float SpeedRotate;
    public float Range;
    public float CritRate;
    public float Dodge;
    public float Break;
    public float UnBreak;
    public float CritMult;
    
    /// <summary>
    /// Debug summary of the combat stats that leaves out ID, EXP, ChaosPoint, range and the speeds.
    /// </summary>
    public string ToString(){
        return "HP: " + HP + " Dam: " + Damage + " Def: " + Defend + " CritRate: " + CritRate + " Dodge: " + Dodge + " Break: " + Break +
            " UnBreak: " + UnBreak + " CritMult: " + CritMult;
    }
}

public class BossData : EnemyData{
    public List<BossSkillData> Skills;
}

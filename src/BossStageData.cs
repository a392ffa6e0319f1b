/*
 * Plain data record for one boss stage: its level, count and reward values plus lists of boss and
 * enemy entries, with no behavior.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossStageData {
    public string ID;
    public int Order;
    public int BossLevel;
    public int BossCount;
    public int MaxEnemyCount;
    public int EnemyLevel;
    public int BP;
    public int Gold;
    public List<string> BossesData = new List<string>();
	public List<string> EnemiesData = new List<string>();
}

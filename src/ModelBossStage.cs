/*
 * Loads one boss stage from a BSON config whose entries are keyed "0", "1" and so on, and stores
 * it in the shared BossStage record. Loading copies the stage's numeric fields and registers each
 * listed boss and enemy id at the stage's level in ModelEnemy's tables, using null placeholders.
 * It then calls ModelEnemy's reload methods and rebuilds the stage's name lists from the ids.
 * MaxBossStage holds a stage id, which GetMaxStageOrder turns into an order number.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

public class ModelBossStage
{
    public static BSONObject AllBossStageConfig;
    public static BossStageData BossStage = new BossStageData();
    public static string MaxBossStage = null;

    /// <summary>
    /// The loop scans keys "0" to Count-1 for an entry whose "stage" equals order. If none matches,
    /// a warning is logged and BossStage keeps its previous values.
    /// </summary>
    public static void ReloadBossStageData(int order)
    {
        BSONObject tempBoss = null;
        for (int i = 0; i < AllBossStageConfig.Count; ++i)
        {
            BSONObject stageConfig = (BSONObject)AllBossStageConfig["" + i];
            if (stageConfig["stage"].int32Value == order)
            {
                tempBoss = stageConfig;
                break;
            }
        }
        if (tempBoss == null)
        {
            Debug.LogWarning("Wrong Boss Stage ID");
            return;
        }

        BossStage.ID = tempBoss["id"].stringValue;
        BossStage.Order = tempBoss["stage"].int32Value;
        BossStage.BossLevel = tempBoss["boss_level"].int32Value;
        BossStage.BossCount = tempBoss["boss_count"].int32Value;
        BossStage.MaxEnemyCount = tempBoss["max_enemy_count"].int32Value;
        BossStage.EnemyLevel = tempBoss["enemy_level"].int32Value;
        BossStage.BP = tempBoss["boss_point"].int32Value;
        BossStage.Gold = tempBoss["gold"].int32Value;
        foreach (BSONValue bossID in (BSONArray)tempBoss["bosses"])
        {
            if (!ModelEnemy.BossInfo.ContainsKey(bossID.stringValue))
            {
                ModelEnemy.BossInfo.Add(bossID.stringValue, new Dictionary<int, BossData>());
            }
            // Placeholders are added only when the id or the level is missing, so loading the same
            // stage again leaves existing entries and their data as they are.
            if (!ModelEnemy.BossInfo[bossID.stringValue].ContainsKey(BossStage.BossLevel))
            {
                ModelEnemy.BossInfo[bossID.stringValue].Add(BossStage.BossLevel, null);
            }
        }

        foreach (BSONValue enemyID in (BSONArray)tempBoss["enemies"])
        {
            if (!ModelEnemy.EnemyInfo.ContainsKey(enemyID.stringValue))
            {
                ModelEnemy.EnemyInfo.Add(enemyID.stringValue, new Dictionary<int, EnemyData>());
            }
            if (!ModelEnemy.EnemyInfo[enemyID.stringValue].ContainsKey(BossStage.EnemyLevel))
            {
                ModelEnemy.EnemyInfo[enemyID.stringValue].Add(BossStage.EnemyLevel, null);
            }
        }

        // These reloads run after registration, so every id and level pair this stage needs is
        // already a key in ModelEnemy's tables.
        ModelEnemy.ReloadBossData();
        ModelEnemy.ReloadEnemyData();

        // The lists are cleared so they hold only this stage's bosses and enemies, in config
        // order.
        BossStage.BossesData.Clear();
        BossStage.EnemiesData.Clear();
        foreach (BSONValue bossID in (BSONArray)tempBoss["bosses"])
        {
            BossStage.BossesData.Add(ModelEnemy.GetNameByID(bossID.stringValue));
        }
        foreach (BSONValue enemyID in (BSONArray)tempBoss["enemies"])
        {
            BossStage.EnemiesData.Add(ModelEnemy.GetNameByID(enemyID.stringValue));
        }
    }
    /// <summary>
    /// Works like ReloadBossStageData, but always takes the entry under key "0" and does not
    /// compare its stage value.
    /// </summary>
    public static void ReloadFirstBossStageData()
    {
        BSONObject tempBoss = null;
        tempBoss = (BSONObject)AllBossStageConfig["" + 0];
        BossStage.BossesData.Clear();
        BossStage.EnemiesData.Clear();
        BossStage.ID = tempBoss["id"].stringValue;
        BossStage.Order = tempBoss["stage"].int32Value;
        BossStage.BossLevel = tempBoss["boss_level"].int32Value;
        BossStage.BossCount = tempBoss["boss_count"].int32Value;
        BossStage.MaxEnemyCount = tempBoss["max_enemy_count"].int32Value;
        BossStage.EnemyLevel = tempBoss["enemy_level"].int32Value;
        BossStage.BP = tempBoss["boss_point"].int32Value;
        BossStage.Gold = tempBoss["gold"].int32Value;
        foreach (BSONValue bossID in (BSONArray)tempBoss["bosses"])
        {
            if (!ModelEnemy.BossInfo.ContainsKey(bossID.stringValue))
            {
                ModelEnemy.BossInfo.Add(bossID.stringValue, new Dictionary<int, BossData>());
            }
            if (!ModelEnemy.BossInfo[bossID.stringValue].ContainsKey(BossStage.BossLevel))
            {
                ModelEnemy.BossInfo[bossID.stringValue].Add(BossStage.BossLevel, null);
            }
        }

        foreach (BSONValue enemyID in (BSONArray)tempBoss["enemies"])
        {
            if (!ModelEnemy.EnemyInfo.ContainsKey(enemyID.stringValue))
            {
                ModelEnemy.EnemyInfo.Add(enemyID.stringValue, new Dictionary<int, EnemyData>());
            }
            if (!ModelEnemy.EnemyInfo[enemyID.stringValue].ContainsKey(BossStage.EnemyLevel))
            {
                ModelEnemy.EnemyInfo[enemyID.stringValue].Add(BossStage.EnemyLevel, null);
            }
        }

        ModelEnemy.ReloadBossData();
        ModelEnemy.ReloadEnemyData();

        BossStage.BossesData.Clear();
        BossStage.EnemiesData.Clear();
        foreach (BSONValue bossID in (BSONArray)tempBoss["bosses"])
        {
            BossStage.BossesData.Add(ModelEnemy.GetNameByID(bossID.stringValue));
        }
        foreach (BSONValue enemyID in (BSONArray)tempBoss["enemies"])
        {
            BossStage.EnemiesData.Add(ModelEnemy.GetNameByID(enemyID.stringValue));
        }
    }

    /// <summary>
    /// Returns 0 when MaxBossStage is null or when no entry has that id; otherwise it returns the
    /// matching entry's "stage", so an entry with stage 4 gives 4.
    /// </summary>
    public static int GetMaxStageOrder()
    {
        if(MaxBossStage == null)return 0;
        for (int i = 0; i < AllBossStageConfig.Count; ++i)
        {
            BSONObject stageConfig = (BSONObject)AllBossStageConfig["" + i];
            if(stageConfig["id"].stringValue == MaxBossStage)
                return stageConfig["stage"].int32Value;
        }
        return 0;
    }

    /// <summary>
    /// This treats orders as counting from 1 to Count, so with 10 entries, order 10 reports true.
    /// </summary>
    public static bool IsMaxBossState()
    {
        return BossStage.Order == AllBossStageConfig.Count;
    }
}

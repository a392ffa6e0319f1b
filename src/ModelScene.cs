/*
 * Reads scene configuration from the shared AllSceneConfigs BSON object, whose entries are keyed
 * by the strings "0", "1" and so on. GetSceneSummary and GetSceneOrder find a scene by its order
 * or by its ID. ReloadSceneData fills the static Scene with one scene's settings, waves, items and
 * boss scripts. It also registers each enemy and boss ID and level it meets in ModelEnemy's
 * dictionaries, then has ModelEnemy reload enemy and boss data. AllSceneConfigs must be assigned
 * before any of these methods are called.
 */
using System.Collections.Generic;
using UnityEngine;
using Kernys.Bson;

public class ModelScene
{
    public static BSONObject AllSceneConfigs;

    public ModelScene() {}

    public static SceneData Scene = new SceneData();

    public static SceneSummaryData GetSceneSummary(int sceneOrder)
    {
        SceneSummaryData sceneSummary = new SceneSummaryData();
        // Scenes are scanned by index up to Count, so the keys must run without gaps from "0".
        for (int i = 0; i < AllSceneConfigs.Count; i++)
	    {
            BSONObject scene = (BSONObject)AllSceneConfigs[i.ToString()];
            if (scene["scene_order"].int32Value == sceneOrder)
            {
                sceneSummary.ID = scene["id"].stringValue;
                sceneSummary.Name = scene["name"][Localization.Get("lang")].stringValue;
                sceneSummary.Type = scene["scene_type"].stringValue;
                sceneSummary.Order = scene["scene_order"].int32Value;
                sceneSummary.Environment = scene["scene_environment"].stringValue;
                // A "Demon" environment is reported as "Death"; all other values pass through
                // unchanged.
                if (sceneSummary.Environment == "Demon")
                {
                    sceneSummary.Environment = "Death";
                }
                return sceneSummary;
            }	 
	    }
        // Returns null when no scene has this order, so callers must check for null.
        return null;
    }

    public static void ReloadSceneData(string sceneID)
    {
        BSONObject sceneConfig = null;
        for (int i = 0; i < AllSceneConfigs.Count; i++)
        {
            BSONObject scene = (BSONObject)AllSceneConfigs[i.ToString()];
            if (scene["id"].stringValue == sceneID)
            {
                sceneConfig = scene;
                break;
            }
        }
        // When the ID is unknown, Scene keeps whatever data it held before, and no wave, enemy or
        // boss data is changed.
        if (sceneConfig == null)
        {
            Debug.LogWarning("Wrong Scene ID");
            return;
        }

        Scene.Name = sceneConfig["name"][Localization.Get("lang")].stringValue;
        Scene.Type = sceneConfig["scene_type"].stringValue;
        Scene.MaxEnemyAtTime = sceneConfig["max_enemy_at_time"].int32Value;
        Scene.TimeMode = sceneConfig["time_mode"].int32Value;
        Scene.WaveDelay = (float)sceneConfig["wave_delay"].doubleValue;
        Scene.SpeedSpeech = (float)sceneConfig["speed_speech"].doubleValue;
        Scene.Order =sceneConfig["scene_order"].int32Value;

        // Only Escort scenes read carriage settings, and only from the first carriage; in other
        // scene types, the carriage fields keep their previous values.
        if (Scene.Type == SceneType.Escort.ToString())
        {
            Scene.CarriageHP = sceneConfig["carriages"][0]["hp"].int32Value;
            Scene.CarriageSpeed = (float)sceneConfig["carriages"][0]["movement_speed"].doubleValue;
            Scene.CarriageFreezeTime = (float)sceneConfig["carriages"][0]["freeze_time"].doubleValue;
        }

        // Waves and boss scripts are rebuilt from scratch on every reload, while the scalar fields
        // above are simply overwritten.
        Scene.WaveInfo.Clear();
        Scene.BossScript.Clear();
        foreach(BSONObject waveInfo in (BSONArray)sceneConfig["scene_waves"])
        {
            WaveData wave = new WaveData();
            wave.TimeDelayMin = (float)waveInfo["min_delay_time"].doubleValue;
            wave.TimeDelayMax = (float)waveInfo["max_delay_time"].doubleValue;
            foreach(BSONObject enemyNum in (BSONArray)waveInfo["scene_wave_enemies"])
            {
                string enemyID = enemyNum["enemy_id"].stringValue;
                string enemyName = enemyNum["enemy_name"].stringValue;
                int number = enemyNum["number"].int32Value;
                int level = enemyNum["level"].int32Value;
                // Enemy and boss entries share one list and are told apart by the "enemy" or
                // "boss" tag.
                wave.EnemyNumber.Add(new WaveEnemyInfo("enemy", enemyID, enemyName, level, number));

                // Each enemy ID and level pair is registered with a null data slot. The inner
                // dictionary is created the first time an ID is seen, and a level already present
                // is left untouched, including its data.
                if (ModelEnemy.EnemyInfo.ContainsKey(enemyID))
                {
                    if (!ModelEnemy.EnemyInfo[enemyID].ContainsKey(level))
                    {
                        ModelEnemy.EnemyInfo[enemyID].Add(level, null);
                    }
                }
                else
                {
                    ModelEnemy.EnemyInfo.Add(enemyID, new Dictionary<int, EnemyData>());
                    ModelEnemy.EnemyInfo[enemyID].Add(level, null);
                }
            }
            foreach (BSONObject bossNum in (BSONArray)waveInfo["scene_wave_bosses"])
            {
                string bossID = bossNum["boss_id"].stringValue;
                string bossName = bossNum["boss_name"].stringValue;
                int number = bossNum["number"].int32Value;
                int level = bossNum["level"].int32Value;
                wave.EnemyNumber.Add(new WaveEnemyInfo("boss", bossID, bossName, level, number));

                if (ModelEnemy.BossInfo.ContainsKey(bossID))
                {
                    if (!ModelEnemy.BossInfo[bossID].ContainsKey(level))
                    {
                        ModelEnemy.BossInfo[bossID].Add(level, null);
                    }
                }
                else
                {
                    ModelEnemy.BossInfo.Add(bossID, new Dictionary<int, BossData>());
                    ModelEnemy.BossInfo[bossID].Add(level, null);
                }
            }
            foreach (BSONObject itemNum in (BSONArray)waveInfo["scene_wave_items"])
            {
                string itemName = itemNum["item_name"].stringValue;
                int number = itemNum["number"].int32Value;
                // The chest is dropped when the character's level exceeds the scene order by more
                // than 10; for example, level 25 in scene order 12 gives 13, so no chest is added
                // to this wave.
                if(Account.Instance.CurrentCharacter.Character.CurrentConfig.Level - Scene.Order>10
                    && itemName=="Chest")
                {
                    continue;
                }
                wave.ItemNumber.Add(itemName, number);
            }
            Scene.WaveInfo.Add(wave);
        }
        foreach(BSONObject bossScript in (BSONArray)sceneConfig["boss_speaking_scripts"])
        {
            string bossID = bossScript["boss_id"].stringValue;
            string script = bossScript["script"].stringValue;
            // One script is stored per boss ID.
            Scene.BossScript.Add(bossID, script);
        }
        // These run only after every wave has registered its IDs and levels, so both reloads see
        // the full set for this scene.
        ModelEnemy.ReloadEnemyData();
        ModelEnemy.ReloadBossData();
    }

    public static int GetSceneOrder(string sceneID)
    {
        BSONObject sceneConfig = null;
        for (int i = 0; i < AllSceneConfigs.Count; i++)
        {
            BSONObject scene = (BSONObject)AllSceneConfigs[i.ToString()];
            if (scene["id"].stringValue == sceneID)
            {
                sceneConfig = scene;
                break;
            }
        }
        if (sceneConfig == null)
        {
            Debug.LogWarning("Wrong Scene ID");
            // -1 marks an unknown scene ID, since real orders come from the config.
            return -1;
        }
        return sceneConfig["scene_order"].int32Value;
    }
}

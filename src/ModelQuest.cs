/*
 * Keeps the global quest list, built in two stages: quest type definitions from BSON
 * configuration, then per-player quest state from JSON. PopulateQuestTypes rebuilds the list from
 * the type configs. PopulateQuests then attaches IDs, states and progress by matching the type ID,
 * and PopulateSomeQuests updates entries already matched by quest ID. Setting Progress can move a
 * quest to Completed and notify the quest system, so the state must be set before the progress.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Kernys.Bson;
public class Quest
{
    public string ID;
    public string TypeID;
    public QuestState State;
    public int LevelRequired;
    public string Name;
    public string Description;
    public int Unit;
    public int Reward;
    public string RewardType;
    public QuestType Type;
    public string Target;
    public JSONObject Hash;
    /// <summary>
    /// Reset to 0 whenever server progress is applied.
    /// </summary>
    public int tempProgress;
    private int _progress;
    public int Progress
    {
        get { return _progress; }
        // Completion happens only from the Inprogress state: with Unit 10 and progress set to 12,
        // the state becomes Completed and progress is clamped to 10. In any other state, the value
        // is stored unclamped.
        set
        {
            _progress = value;
            if (State == QuestState.Inprogress && _progress >= Unit)
            {
                State = QuestState.Completed;
                _progress = Unit;                
                // The notification is skipped when no QuestSystem exists yet, for example during
                // loading, but the state still changes.
                if(MonoSingleton<QuestSystem>.isInstanced)
                    MonoSingleton<QuestSystem>.Instance.NewQuestAchieve(Name);
            }
        }
    }
}
public static class ModelQuest
{
    public static List<Quest> Quests = new List<Quest>();
    public static void PopulateQuestTypes(BSONArray questsJSON)
    {
        // Discards all existing quests, including any IDs and progress from earlier server data.
        Quests.Clear();
        foreach(BSONObject typeConfig in questsJSON)
        {
            Quest quest = new Quest();
            quest.TypeID = typeConfig["id"].stringValue;
            quest.Unit = typeConfig["unit"].int32Value;
            // Name and description are picked by the current language code from Localization.
            quest.Name = typeConfig["name"][Localization.Get("lang")].stringValue;
            quest.LevelRequired = typeConfig["level_require"].int32Value;
            quest.Description = typeConfig["description"][Localization.Get("lang")].stringValue;
            quest.Reward = typeConfig["reward"].int32Value;
            quest.RewardType = typeConfig["reward_unit"].stringValue;
            quest.Type = (QuestType)(int)System.Enum.Parse(typeof(QuestType), typeConfig["type"].stringValue);
            // Target is optional and stays null when the config has no target field.
            if (!typeConfig["target"].isNone)
            {
                quest.Target = typeConfig["target"].stringValue;
            }
            Quests.Add(quest);
        }
    }

    public static void PopulateQuests(JSONObject questsJSON)
    {
        foreach(JSONObject questData in questsJSON.list)
        {
            for(int i=0; i<Quests.Count; i++)
            {
                Quest quest = Quests[i];

                // Only the first quest with the matching type receives the data, and server
                // entries with an unknown type are ignored.
                if(quest.TypeID == questData["quest_type"].str)
                {
                    quest.ID = questData["id"].str;
                    // Spaces are stripped so a server state such as "In progress" matches the enum
                    // member Inprogress.
                    quest.State = (QuestState)(int)System.Enum.Parse(typeof(QuestState), questData["state"].str.Replace(" ", string.Empty));
                    quest.Hash = questData["hash"];
                    // Progress is assigned after State so the setter sees the new state when
                    // deciding on completion.
                    quest.Progress = (int)questData["progress"].f;
                    quest.tempProgress = 0;
                    Quests[i] = quest;
                    break;
                }
            }
        }
    }
    public static void PopulateSomeQuests(JSONObject questsJSON)
    {
        foreach(JSONObject questData in questsJSON.list)
        {
            for(int i=0; i<Quests.Count; i++)
            {
                Quest quest = Quests[i];
                // This matches by quest ID, so it only updates quests that PopulateQuests has
                // already linked to server IDs.
                if(quest.ID == questData["id"].str)
                {
                    quest.State = (QuestState)(int)System.Enum.Parse(typeof(QuestState), questData["state"].str.Replace(" ", string.Empty));
                    quest.Hash = questData["hash"];
                    quest.Progress = (int)questData["progress"].f;
                    quest.tempProgress = 0;
                    Quests[i] = quest;
                    break;
                }
            }
        }
    }
    public static void RewardedQuest(string id)
    {
        for(int i=0; i<Quests.Count; i++)
        {
            Quest quest = Quests[i];
            // Every quest with this ID is marked Rewarded, and the loop does not stop at the first
            // match.
            if(quest.ID == id)
            {
                quest.State = QuestState.Rewarded;
            }
            Quests[i] = quest;
        }
    }

    /// <summary>
    /// Reports whether at least one quest is Completed but not yet rewarded.
    /// </summary>
    public static bool IsHasCompleted()
    {
        bool found = false;
        for(int i=0; i<Quests.Count; i++)
        {
            if(Quests[i].State == QuestState.Completed)
            {
                found = true;
                break;
            }
        }
        return found;
    }
}

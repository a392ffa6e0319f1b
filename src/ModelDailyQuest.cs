/*
 * Keeps the shared list of daily quests. PopulateDailyQuestTypes rebuilds the list from BSON type
 * definitions, choosing the name and description by the language code that Localization returns.
 * PopulateDailyQuests then matches player quest records to those types and sets their id, state
 * and progress, so the types must be loaded first. The remaining methods pick uncompleted quests
 * by target, raise progress, mark quests rewarded and check for any completed quest.
 */
using System.Collections.Generic;
using Kernys.Bson;
using System.Collections;

public static class ModelDailyQuest
{
    public static List<DailyQuest> DailyQuests = new List<DailyQuest>();

    // This variable is true when there's daily quest of type BossRaid
    // and boss cave scene has started.
    // This is needed to increment progress whenever player reach a boss raid checkpoint with no rewards
    // called from GameScene.CheckPoint;
    public static bool isBossRaidStarted = false;

    public static void PopulateDailyQuestTypes(BSONArray dailyJSON)
    {
        DailyQuests.Clear();
        foreach (BSONObject dailyQuestJSON in dailyJSON)
        {
            DailyQuest quest = new DailyQuest();
            quest.TypeID = dailyQuestJSON["id"].stringValue;
            quest.Name = dailyQuestJSON["name"][Localization.Get("lang")].stringValue;
            quest.Description = dailyQuestJSON["description"][Localization.Get("lang")].stringValue;
            quest.Unit = dailyQuestJSON["unit"].int32Value;
            quest.Reward = dailyQuestJSON["reward"].int32Value;
            quest.RewardUnit = dailyQuestJSON["reward_unit"].stringValue;
            quest.Target = dailyQuestJSON["target"].stringValue;
            DailyQuests.Add(quest);
        }
    }

    /// <summary>
    /// Records whose daily_quest_type matches no loaded type are skipped. The inner loop does not
    /// stop at a match, so if two types shared an id, the last one would be updated.
    /// </summary>
    public static void PopulateDailyQuests(JSONObject dailyJSON)
    {
        foreach (JSONObject dailyQuestJSON in dailyJSON.list)
        {
            DailyQuest matchingQuest = null;
            foreach (DailyQuest quest in DailyQuests)
            {
                if (quest.TypeID == dailyQuestJSON["daily_quest_type"].str)
                {
                    matchingQuest = quest;
                }
            }
            if (matchingQuest == null)
            {
                continue;
            }
            matchingQuest.ID = dailyQuestJSON["id"].str;
            // Spaces are removed before parsing, so a two-word state maps to the enum member
            // written as one word; Enum.Parse throws on any text that matches no member.
            matchingQuest.State = (DailyQuestState) System.Enum.Parse(typeof(DailyQuestState), dailyQuestJSON["state"].str.Replace(" ", string.Empty));

            matchingQuest.Progress = (int) dailyQuestJSON["progress"].f;
        }
    }

    // return: list of daily quests
    // target: targeted game tate
    public static ArrayList GameStatistic(string target)
    {
        ArrayList activeDailyQuests = new ArrayList();
        // Only quests that are still Uncompleted and whose Target equals the argument are
        // returned, in list order; if none match, the list is empty.
        foreach (DailyQuest quest in DailyQuests)
        {
            if (quest.State != DailyQuestState.Uncompleted)
            {
                continue;
            }
            if(quest.Target == target)
            {
                activeDailyQuests.Add(quest);
            }
        }
        return activeDailyQuests;
    }

    // targer progress quest index to value
    public static void UpdateQuestProgress(string questID, int value)
    {
        // Progress only rises here: with progress 3, a value of 2 is ignored and 5 is stored.
        // Quests that are not Uncompleted are left as they are.
        for (int i = 0; i < DailyQuests.Count; ++i)
        {
            DailyQuest quest = DailyQuests[i];
            if (quest.ID == questID && quest.State == DailyQuestState.Uncompleted)
            {
                if (quest.Progress < value)
                {
                    quest.Progress = value;
                }
            }
            DailyQuests[i] = quest;
        }
    }

    /// <summary>
    /// Every quest with this id becomes Rewarded, whatever its current state.
    /// </summary>
    public static void RewardedQuest(string id)
    {
        for (int i = 0; i < DailyQuests.Count; ++i)
        {
            DailyQuest quest = DailyQuests[i];
            if (quest.ID == id)
            {
                quest.State = DailyQuestState.Rewarded;
            }
            DailyQuests[i] = quest;
        }
    }

    /// <summary>
    /// Returns true at the first Completed quest; an empty list gives false.
    /// </summary>
    public static bool IsHasCompleted()
    {
        bool completed = false;
        for (int i = 0; i < DailyQuests.Count; ++i)
        {
            if (DailyQuests[i].State == DailyQuestState.Completed)
            {
                completed = true;
                break;
            }
        }
        return completed;
    }
}

/*
 * Holds one daily quest's data; setting Progress on a New quest to Unit or more marks it
 * Completed.
 */
using System;

public class DailyQuest
{
    public string ID;
    public string TypeID;
    public DailyQuestState State;
    public string Name;
    public string Description;
    public int Unit;
    public int Reward;
    public string RewardUnit;
    public string Target;

    private int _progress = 0;
    public int Progress
    {
        get
        {
            return _progress;
        }
        set
        {
            _progress = value;
            // For example, with Unit 5, setting 7 gives Completed and Progress 5; quests not in
            // the New state store any value uncapped.
            if (State == DailyQuestState.New && _progress >= Unit)
            {
                State = DailyQuestState.Completed;
                _progress = Unit;
            }
        }
    }
}

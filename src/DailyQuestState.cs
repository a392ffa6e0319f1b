// Daily quest progress; names are the server's "state" without spaces.
public enum DailyQuestState
{
	New, Inprogress, Uncompleted, Completed, Rewarded
}

// Quest progress; names are the server's "state" without spaces.
public enum QuestState
{
	Locked, Inprogress, Completed, Rewarded
}

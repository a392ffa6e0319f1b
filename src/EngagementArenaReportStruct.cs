// One arena game in the report list, seen from the player's side.
public struct EngagementArenaReportStruct
{
	public bool isAttacked;
	public bool isWon;
	public string OpponentID;
	public string OpponentName;
	public int PlayerRank;
	public int OpponentRank;
	public bool canRevenge;
}

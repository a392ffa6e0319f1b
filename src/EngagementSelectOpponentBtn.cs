/*
 * Stores the opponent's rank in Global, then starts an arena game against that opponent.
 */
using UnityEngine;

public class EngagementSelectOpponentBtn : MonoBehaviour
{
    public string OpponentID;
    public int OpponentRank;

    void OnClick()
    {
        Global.OpponentRank = OpponentRank;
        MonoSingleton<EngagementScene>.Instance.StartArenaGame(OpponentID);
    }
}

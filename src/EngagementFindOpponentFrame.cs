/*
 * Fills a fixed set of opponent rows from a broadcast opponent list. Each row up to the list's
 * length is shown with level, name, rank and localized class, and its select button gets the
 * opponent's id and rank. Any extra rows are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class EngagementFindOpponentFrame : MonoBehaviour 
{
    public List<GameObject> m_OpponentRows;

	void Awake () 
    {
        // The listener is registered in Awake, which runs as soon as the frame is first shown, so
        // the search result broadcast right after showing it reaches the rows.
        Messenger.AddListener<JSONObject>(Constants.NOTIFICATION_ENGAGEMENT_POPULATE_OPPONENT_ROW, PopulateOpponentRows);
	}

    void PopulateOpponentRows( JSONObject opponentJSON)
    {
        for ( int i=0; i<m_OpponentRows.Count; ++i )
        {
            // With 5 rows and 3 opponents, rows 0 to 2 are filled and rows 3 and 4 hidden;
            // opponents beyond the row count are dropped.
            if ( i >= opponentJSON.list.Count )
            {
                m_OpponentRows[i].SetActive(false);
            }
            else
            {
                m_OpponentRows[i].SetActive(true);
                m_OpponentRows[i].transform.FindChild("lb-level").GetComponent<UILabel>().text = opponentJSON.list[i]["level"].f.ToString();
                m_OpponentRows[i].transform.FindChild("lb-Name").GetComponent<UILabel>().text = opponentJSON.list[i]["name"].str;
                m_OpponentRows[i].transform.FindChild("lb-rank").GetComponent<UILabel>().text = opponentJSON.list[i]["rank"].f.ToString();
                // The class label localizes the lowercase English class name sent by the server.
                m_OpponentRows[i].transform.FindChild("lb-class").GetComponent<UILabel>().text = Localization.Get(opponentJSON.list[i]["class_type"]["en"].str.ToLower());

                m_OpponentRows[i].transform.FindChild("btn-select").GetComponent<EngagementSelectOpponentBtn>().OpponentID = opponentJSON.list[i]["id"].str;
                m_OpponentRows[i].transform.FindChild("btn-select").GetComponent<EngagementSelectOpponentBtn>().OpponentRank = (int)opponentJSON.list[i]["rank"].f;
            }
        }
    }
}

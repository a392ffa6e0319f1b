/*
 * Fills one leaderboard row with its position, name, a value shown in the level label, a class
 * icon, and the player id for its check-info button.
 */
using UnityEngine;

public class EngagementLeaderBroadItem : MonoBehaviour 
{
    public void Populate(string id, string name, string value, string classType, int index)
    {
        UILabel rankLabel = transform.FindChild("lb-rank").GetComponent<UILabel>();
        UILabel levelLabel = transform.FindChild("lb-level").GetComponent<UILabel>();
        UILabel nameLabel = transform.FindChild("lb-name").GetComponent<UILabel>();
        UISprite classIcon = transform.FindChild("icon-class").GetComponent<UISprite>();

        // index is zero-based, so index 0 shows as 1. The top three positions get a color and an
        // ordinal suffix, so index 1 shows 2 with "nd".
        string rankText = (index+1).ToString();
        if ( index == 0 )
        {
            rankText = "[c600ff]" + rankText + "[sub]st[/sub][-]";
        }
        else if ( index == 1 )
        {
            rankText = "[ff9600]" + rankText + "[sub]nd[/sub][-]";
        }
        else if ( index == 2 )
        {
            rankText = "[00f0ff]" + rankText + "[sub]rd[/sub][-]";
        }
        rankLabel.text = rankText;
        nameLabel.text = name;
        levelLabel.text = value; 
        classIcon.spriteName = "Layout/icon-" + classType.ConvertName();

        transform.FindChild("btn-check-info").GetComponent<EngagementCheckInfoButton>().m_ID = id;
    }
}

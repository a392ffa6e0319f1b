/*
 * Shows the friend list for picking boss cave allies when the friend-allies notification arrives
 * with a JSON payload. It opens and animates the panel, destroys the previous rows, and builds one
 * BossCaveWorldCharacter row per listed ally.
 */
using UnityEngine;

public class BossCaveFriend : MonoBehaviour
{
    public GameObject m_Parent;
    public GameObject m_Prefab;
    public GameObject m_Child;

    private void Start()
    {
        Messenger.AddListener<JSONObject>(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_FRIEND_ALLIES, UpdateFriendCharacter);
    }

    public void OnClose()
    {
        m_Child.SetActive(false);
    }

    void UpdateFriendCharacter(JSONObject friendJSON)
    {
        m_Child.SetActive(true);

        UITweener[] t = m_Child.GetComponents<UITweener>();
        foreach (UITweener ui in t)
        {
            ui.ResetToBeginning();
            ui.PlayForward();
        }
        // Children are deactivated before Destroy so they disappear this frame, because Destroy
        // only takes effect at the end of the frame.
        for (int i = m_Parent.transform.childCount - 1; i >= 0; i--)
        {
            m_Parent.transform.GetChild(i).gameObject.SetActive(false);
            Destroy(m_Parent.transform.GetChild(i).gameObject);
        }

        foreach( JSONObject item in friendJSON["allies"].list )
        {
            foreach( CharacterStruct stillAllies in ModelAlly.Instance.Allies )
            {
                if( stillAllies.CharacterID == item["id"].str )
                {
                    // Allies already in the party are marked selected, so their row is shown
                    // disabled.
                    item.AddField("selected",true);
                    break;
                }
            }
            GameObject instance = NGUITools.AddChild(m_Parent, m_Prefab);

            // Every friend entry is flagged friend_requested_to, and the row keeps that flag for
            // the ally it adds.
            item.AddField("friend_requested_to", true);
            
            instance.GetComponent<BossCaveWorldCharacter>().PopulateCharacter(item);
            instance.GetComponent<BossCaveWorldCharacter>().m_Parent = m_Child;
        }

        m_Parent.GetComponent<UITable>().repositionNow = true;
    }
}

/*
 * One selectable row for a candidate ally. PopulateCharacter shows the ally's name, class, level
 * and party uses from JSON, and keeps the id, class and friend flag. OnSelectBtnClicked adds those
 * to the party if it has room.
 */
using UnityEngine;

public class BossCaveWorldCharacter : MonoBehaviour
{
    public UILabel m_CharName;
    public UILabel m_Class;
    public UILabel m_Level;
    public UILabel m_Party;
    public UIButton m_Btn;

    public GameObject m_Parent;

    string ID;
    CharacterClassType ClassType;
    bool isFriendOrRequested = false;

    public void PopulateCharacter(JSONObject charJSON)
    {
        gameObject.SetActive(true);

        ID = charJSON["id"].str;
        // The English class name is upper-cased to match a CharacterClassType member, and
        // Enum.Parse throws if none matches.
        ClassType = (CharacterClassType)System.Enum.Parse(typeof(CharacterClassType), charJSON["class_type"]["en"].str.ToUpper());
        isFriendOrRequested = charJSON["friend_requested_to"].b;

        m_CharName.text = charJSON["name"].str;
        m_Class.text = Localization.Get(ClassType.ToString().ToLower());
        m_Level.text = Localization.Get("Level") + " " + charJSON["level"].f;
        // Shows parties used today out of 3, e.g. 1 available reads Party 2/3.
        m_Party.text = "Party " + (3-charJSON["party_per_day_available"].f) + "/3";

        //if its already selected, no need to recheck, just disable it
        if ( (charJSON.HasField("selected") && charJSON["selected"].b) || charJSON["party_per_day_available"].f == 0)
        {
            m_Btn.SetState(UIButtonColor.State.Disabled,true);
            m_Btn.collider.enabled = false;
        }
        else
        {
            m_Btn.SetState(UIButtonColor.State.Normal, true);
            m_Btn.collider.enabled = true;
        }
    }

    public void ClearCharacter()
    {
        gameObject.SetActive(false);
    }

    public void OnSelectBtnClicked()
    {
        if (ModelAlly.Instance.Allies.Count >= 2)
        {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Bosscave full party"));
            return;
        }
        
        CharacterStruct ally = new CharacterStruct();
        ally.CharacterID = ID;
        ally.ClassType = ClassType;
        ally.isFriendOrRequested = isFriendOrRequested;
        ModelAlly.Instance.Allies.Add(ally);


        // After adding, the scene's search results and the party icons are refreshed and the panel
        // held in m_Parent is hidden.
        BossCaveScene.Instance.RefreshSearchedAllies();
        Messenger.Broadcast(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_PARTY);

        m_Parent.SetActive(false);
    }
}

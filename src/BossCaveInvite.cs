/*
 * Shows the party as up to three class icons, with the player's own first, and opens the invite
 * frame while the party has room. Start empties the ally list and subscribes to party updates.
 * From then on UpdateParyIcon shows icons for the first two allies.
 */
using UnityEngine;

public class BossCaveInvite : MonoBehaviour
{
    public UISprite m_Icon1;
    public UISprite m_Icon2;
    public UISprite m_Icon3;

    public GameObject m_InviteFrame;

    private void Start()
    {
        m_Icon1.spriteName = "icon-" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower();
        ModelAlly.Instance.Allies.Clear();
        Messenger.AddListener(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_PARTY, UpdateParyIcon);
    }

    void OnClick()
    {
        // A party holds at most two allies besides the player, so a click on a full party is
        // ignored.
        if (ModelAlly.Instance.Allies.Count >= 2) return;

        m_InviteFrame.SetActive(true);
        UITweener[] t = m_InviteFrame.GetComponents<UITweener>();
        foreach (UITweener ui in t)
        {
            ui.ResetToBeginning();
            ui.PlayForward();
        }
    }

    void UpdateParyIcon()
    {
        // Counts above 2 match no case and leave the icons as they are.
        switch (ModelAlly.Instance.Allies.Count)
        {
            case 0:
                m_Icon2.gameObject.SetActive(false);
                m_Icon3.gameObject.SetActive(false);
                break;
            case 1:
                m_Icon3.gameObject.SetActive(false);
                m_Icon2.gameObject.SetActive(true);
                m_Icon2.spriteName = "icon-" + ModelAlly.Instance.Allies[0].ClassType.ToString().ToLower();
                break;
            case 2:
                m_Icon2.gameObject.SetActive(true);
                m_Icon3.gameObject.SetActive(true);
                m_Icon2.spriteName = "icon-" + ModelAlly.Instance.Allies[0].ClassType.ToString().ToLower();
                m_Icon3.spriteName = "icon-" + ModelAlly.Instance.Allies[1].ClassType.ToString().ToLower();
                break;
        }
    }
}

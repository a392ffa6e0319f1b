/*
 * One entry in the skill list. It shows an active or passive skill's name, level and icon, with a
 * locked icon variant below the unlock level. Clicking it highlights this entry only and hands it
 * to SkillsSys as m_SIV before refreshing the skill info and equip state.
 */
using UnityEngine;

public class SkillInfoView : MonoBehaviour
{
    public GameObject BG;
    public GameObject Exclamation;
    public UISprite Icon;
    public UILabel SkillName;
    public UILabel Level;
    public ParticleSystem LvUp;
    [HideInInspector]
    public int m_SkillIndex;
    [HideInInspector]
    public bool m_Lock;

    public void OnClick()
    {
        // Clears the highlight on every sibling that has a SkillInfoView, then sets this one, so
        // only one stays highlighted.
        foreach (Transform child in transform.parent)
        {
            SkillInfoView sv = child.GetComponent<SkillInfoView>();
            if (sv == null)
            {
                continue;
            }

            sv.BG.SetActive(false);
        }
        BG.SetActive(true);
        Exclamation.SetActive(false);

        SkillsSys.Instance.m_SIV = this;
        SkillsSys.Instance.GetSkillInfo();
        SkillsSys.Instance.CheckEquip();
    }

    public void SetSkillInfo(int id, PlayerSkillData data)
    {
        m_SkillIndex = id;
        // A two-digit index prefix, such as "03 Fireball" for id 3.
        name = string.Format("{0:00}", id) + " " + data.Name;
        SkillName.text = data.Name;
        Level.text = Localization.Get("Level") + " " + data.Level;

        // Locked only while the skill is at its minimum level and the character is below
        // NextUnlockLevel. Locked skills use the "-cd" icon variant.
        if (data.IsLevelMin && Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < data.NextUnlockLevel)
        {
            Icon.spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + data.SpriteName.ConvertName() + "-cd";
            m_Lock = true;
        }
        else
        {
            Icon.spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + data.SpriteName.ConvertName();
            m_Lock = false;
            // The new-skill mark depends on a per-character "hasNewSkill-" preference and on the
            // character having reached the unlock level.
            if (PlayerPrefsX.GetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false) && Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= data.NextUnlockLevel)
            {
                Exclamation.SetActive(true);
            }
        }
    }

    public void SetPassiveInfo(int id, PassiveData data)
    {
        m_SkillIndex = id;
        name = string.Format("{0:00}", id) + " " + data.Name;
        SkillName.text = data.Name;
        Level.text = Localization.Get("Level") + " " + data.Level;

        // Same lock rule as active skills, but the locked passive icon uses the "-disable" variant
        // and has no class folder.
        if (data.IsLevelMin && Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < data.NextUnlockLevel)
        {
            Icon.spriteName = "Passive/" + data.SpriteName.ConvertName() + "-disable";
            m_Lock = true;
        }
        else
        {
            Icon.spriteName = "Passive/" + data.SpriteName.ConvertName();
            m_Lock = false;
            if (PlayerPrefsX.GetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false) && Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= data.NextUnlockLevel)
            {
                Exclamation.SetActive(true);
            }
        }
    }
}

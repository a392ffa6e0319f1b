/*
 * One equip slot in the skill bar. SetSkill shows the character's active skill icon, or a blank
 * sprite when the index is negative. Clicking records the slot as selected and rechecks equip
 * state.
 */
using UnityEngine;

public class SkillSlot : MonoBehaviour
{
    [HideInInspector]
    public int m_Order;

    [HideInInspector]
    public int SkillIndex;

    public void SetSkill(int id)
    {
        SkillIndex = id;
        // Any negative index means an empty slot. Other values must be valid indices into
        // CharacterActiveSkills.
        if (SkillIndex < 0)
        {
            GetComponent<UISprite>().spriteName = "bg-black";
        }
        else
        {
            GetComponent<UISprite>().spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[SkillIndex].SpriteName.ConvertName();
        }
    }

    void OnClick()
    {
        SkillsSys.Instance.m_SelectedSlot = m_Order;
        SkillsSys.Instance.CheckEquip();
    }
}

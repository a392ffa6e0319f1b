/*
 * Routes a click to SkillsSys by m_Function: "upgrade" or "equip". Any other value does nothing.
 */
using UnityEngine;

public class SkillPanelButton : MonoBehaviour
{
    public string m_Function;

    void OnClick()
    {
        if (m_Function == "upgrade")
        {
            SkillsSys.Instance.UpgradeSkill();
        }
        else if (m_Function == "equip")
        {
            SkillsSys.Instance.EquipSkill();
        }
    }
}

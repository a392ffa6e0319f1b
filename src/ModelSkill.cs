/*
 * Builds a character's active and passive skill lists from server JSON and fills each skill's
 * stats from the shared BSON skill configs. PopulateCharacterSkills clears all three lists and
 * looks up each skill by type ID and level. It also converts equip slots into an ordered list of
 * indices into CharacterActiveSkills. ReloadSkillData rebuilds one entry from config after its
 * level changes, keeping the server ID and slot. The two config lookups index their per-level
 * "info" arrays differently: active skills treat level 0 as not learned, while passive skills have
 * an entry for level 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Kernys.Bson;

public class ModelSkill
{
	public static BSONArray AllActiveSkillConfigs;
    public static BSONArray AllPassiveSkillConfigs;

    public ModelSkill() { }

    public List<PlayerSkillData> CharacterActiveSkills = new List<PlayerSkillData>();
    /// <summary>
    /// Holds indices into CharacterActiveSkills in slot order, with empty slots left out.
    /// </summary>
    public List<int> EquippedSkillOrder = new List<int>();
    public List<PassiveData> CharacterPassiveSkills = new List<PassiveData>();

    public void PopulateCharacterSkills(JSONObject characterSkills)
    {
        CharacterActiveSkills.Clear();
        CharacterPassiveSkills.Clear();
        EquippedSkillOrder.Clear();

        JSONObject activeSkills = characterSkills["active_skills"];
        JSONObject passiveSkills = characterSkills["passive_skills"];
        // There are five equip slots, and -1 marks an empty slot.
        int[] orderSkills = new int[] { -1, -1, -1, -1, -1 };

        for (int i = 0; i < activeSkills.list.Count; i++)
        {
            JSONObject skill = activeSkills.list[i];
            PlayerSkillData data = GetCharacterActiveSkillData(skill["active_skill_type_id"].str, (int)skill["level"].n);
            data.ID = skill["id"].str;
            data.Order = (int)skill["equip_order"].n;
            // equip_order runs from 1 to 5, and 0 means unequipped. For example, skills A (order
            // 2), B (0) and C (1) give slots [2, 0, -1, -1, -1], so EquippedSkillOrder becomes [2,
            // 0].
            if (data.Order > 0)
            {
                orderSkills[data.Order - 1] = i;
            }
            CharacterActiveSkills.Add(data);
        }
        for (int i = 0; i < 5; i++)
        {
            if (orderSkills[i] >= 0)
            {
                EquippedSkillOrder.Add(orderSkills[i]);
            }
        }
        for (int i = 0; i < passiveSkills.list.Count; i++)
        {
            JSONObject skill = passiveSkills.list[i];
            PassiveData data = GetCharacterPassiveSkillData(skill["passive_skill_type_id"].str, (int)skill["level"].n);
            data.ID = skill["id"].str;
            CharacterPassiveSkills.Add(data);
        }
    }

    public void ReloadSkillData(string skillType, int index)
    {
        // Any value other than "active" is treated as passive.
        if(skillType == "active")
        {
            // The entry is rebuilt from its current TypeID and Level, and ID and Order are copied
            // across because the config lookup does not supply them.
            PlayerSkillData skillData = GetCharacterActiveSkillData(CharacterActiveSkills[index].TypeID,
                CharacterActiveSkills[index].Level);
            skillData.ID = CharacterActiveSkills[index].ID;
            skillData.Order = CharacterActiveSkills[index].Order;
            CharacterActiveSkills[index] = skillData;
        }
        else
        {
            PassiveData skillData = GetCharacterPassiveSkillData(CharacterPassiveSkills[index].TypeID,
                    CharacterPassiveSkills[index].Level);
            skillData.ID = CharacterPassiveSkills[index].ID;
            CharacterPassiveSkills[index] = skillData;
        }
    }

    private static PlayerSkillData GetCharacterActiveSkillData(string skillID, int level)
	{
		BSONObject skillConfig = null;
		// Returns the first config whose ID matches, or null if none does.
		foreach(BSONObject skill in AllActiveSkillConfigs) 
		{
			if(skill["id"].stringValue == skillID)
			{
				skillConfig = skill;
				break;
			}
		}
		if(skillConfig == null) 
		{
			return null;
		}
		
        PlayerSkillData skillData = new PlayerSkillData();
        skillData.TypeID = skillID;
		skillData.Name = skillConfig["name"][Localization.Get("lang")].stringValue;
        // The English name doubles as the sprite name, whatever the display language is.
        skillData.SpriteName = skillConfig["name"]["en"].stringValue;
		skillData.Description = skillConfig["description"][Localization.Get("lang")].stringValue;
		skillData.CurrencyType = skillConfig["currency"].stringValue;
		skillData.SkillType = skillConfig["skill_type"].stringValue;
		skillData.Level = level;

		// Level 0 means the skill is not yet learned: it has no current stats, and the upgrade
		// fields describe the first entry, info[0].
		if(level == 0) 
		{
			skillData.IsLevelMin = true;
			skillData.UpgradeCost = skillConfig["info"][0]["upgrade_cost"].int32Value;
			skillData.NextUnlockLevel = skillConfig["info"][0]["unlock_level"].int32Value;
			skillData.NextDamageMult = (float)skillConfig["info"][0]["damage_percent"].doubleValue;
            skillData.NextDefMult = (float)skillConfig["info"][level]["def_percent"].doubleValue;
			skillData.NextSkillColldown = (float)skillConfig["info"][0]["cooldown"].doubleValue;
			skillData.NextMPCost = skillConfig["info"][0]["mp"].int32Value;
		} 
		else 
		{
			// Level n reads its current stats from info[n-1] and, unless it is the last entry, its
			// next-level stats from info[n]. For example, with 3 entries, level 2 uses info[1] now
			// and info[2] next, and level 3 is the maximum.
			skillData.SkillDuration = (float)skillConfig["info"][level - 1]["duration"].doubleValue;
			skillData.SkillCooldown = (float)skillConfig["info"][level - 1]["cooldown"].doubleValue;
			skillData.SkillSpeedMovementMult = (float)skillConfig["info"][level - 1]["movement_speed_factor"].doubleValue;
			skillData.DamageMult = (float)skillConfig["info"][level - 1]["damage_percent"].doubleValue;
            skillData.DefMult = (float)skillConfig["info"][level - 1]["def_percent"].doubleValue;
			skillData.MPCost = skillConfig["info"][level - 1]["mp"].int32Value;
			if(level == ((BSONArray)skillConfig["info"]).Count) 
			{
				skillData.IsLevelMax = true;
			} 
			else 
			{
				skillData.UpgradeCost = skillConfig["info"][level]["upgrade_cost"].int32Value;
				skillData.NextUnlockLevel = skillConfig["info"][level]["unlock_level"].int32Value;
				skillData.NextDamageMult = (float)skillConfig["info"][level]["damage_percent"].doubleValue;
                skillData.NextDefMult = (float)skillConfig["info"][level]["def_percent"].doubleValue;
				skillData.NextSkillColldown = (float)skillConfig["info"][level]["cooldown"].doubleValue;
				skillData.NextMPCost = skillConfig["info"][level]["mp"].int32Value;
			}
		}
		return skillData;
	}

	private static PassiveData GetCharacterPassiveSkillData(string skillID, int level)
	{
		BSONObject skillConfig = null;
		foreach(BSONObject skill in AllPassiveSkillConfigs) 
		{
			if(skill["id"].stringValue == skillID)
			{
				skillConfig = skill;
				break;
			}
		}
        if (skillConfig == null)
        {
            return null;
        }
		
        PassiveData skillData = new PassiveData();
        skillData.TypeID = skillID;
        skillData.Name = skillConfig["name"][Localization.Get("lang")].stringValue;
        skillData.SpriteName = skillConfig["name"]["en"].stringValue;
		skillData.Effect = skillConfig["effect"][Localization.Get("lang")].stringValue;
        skillData.Level = level;
        // Passive info is indexed by level directly, so level 0 has its own value.
        skillData.value = (float)skillConfig["info"][level]["value"].doubleValue;

        if (level == 0)
        {
            skillData.IsLevelMin = true;
        }

        // The maximum passive level is one less than the entry count; for example, with 4 entries,
        // level 3 is the maximum and has no cost or next values.
        if (level == ((BSONArray)skillConfig["info"]).Count - 1)
        {
            skillData.IsLevelMax = true;
        }
        else
        {
            // The cost, next value and unlock level all come from the following entry, info[level
            // + 1].
            skillData.cost = skillConfig["info"][level + 1]["upgrade_cost"].int32Value;
            skillData.nextValue = (float)skillConfig["info"][level + 1]["value"].doubleValue;
            skillData.NextUnlockLevel = skillConfig["info"][level + 1]["level_required"].int32Value;
        }
		
		return skillData;
	}
}

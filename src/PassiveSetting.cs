/*
 * Gathers passive stat bonuses from two sources, skill passives matched by effect text and
 * equipped-item effects matched by enum, into private per-source fields, and sums each pair into
 * the public totals. LoadPassive overwrites the skill fields, while LoadPlayerItemPassive zeroes
 * the item fields, adds up the six equipped slots and then calls CalculateValue. LoadPassive does
 * not call CalculateValue, so the public totals stay stale until it runs. ChaosDamage and
 * BreakRate are written directly and never pass through CalculateValue.
 */
using System;
using System.Collections.Generic;

public class PassiveSetting {
	
	public float WeaponAtk;
	public float CritRate;
	public float DodgeRate;
	public float BreakImmunity;
	public float BreakRate;
	public float ChaosDamage;
	public float CritDamage;
	
	public float BuffAtk;
	public float BuffDef;
	public float HP;
	public float MP;
	
	private float WeaponAtk_Skill;
	private float CritRate_Skill;
	private float DodgeRate_Skill;
	private float BreakImmunity_Skill;
	private float HP_Skill;
	private float MP_Skill;
	private float CritDamage_Skill;
	
	public float LifeDrain_Item;
	public float ManaDrain_Item;
	public float Def_Item;
	private float WeaponAtk_Item;
	private float CritRate_Item;
	private float DodgeRate_Item;
	private float BreakImmunity_Item;
	private float CritDamage_Item;
	private float HP_Item;
	private float MP_Item;
	
	public PassiveSetting(){
	}
	
	public void LoadPassive(List<PassiveData> passives)
	{
		foreach(PassiveData p in passives)
		{
			// Each matching effect is assigned, not added, so when two passives share an effect
			// the later one wins. Unmatched effect strings are ignored.
			switch(p.Effect)
			{
			case "weapon attack":
				WeaponAtk_Skill = p.value;
				break;
			case "critical chance":
				CritRate_Skill = p.value;
				break;
			case "dodge chance":
				DodgeRate_Skill = p.value;
				break;
			case "break immunity":
				BreakImmunity_Skill = p.value;
				break;
			case "hp":
				HP_Skill = p.value;
				break;
			case "mp":
				MP_Skill = p.value;
				break;
			case "chaos power":
				ChaosDamage = p.value;
				break;
			case "critical damage":
				CritDamage_Skill = p.value;
				break;
			}
		}
		// These two are set on every load, whatever the list holds, even when it is empty.
		BuffAtk = 0;
		BuffDef = 1;
	}
	
	public void LoadPlayerItemPassive()
	{
		// The item fields are built up with +=, so without this reset each reload would count
		// every item again.
		ResetItemPassive();
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped);
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped);
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped);
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped);
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped);
		// The overload used depends on this slot's compile-time type.
		LoadItemPassive(Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped);
		CalculateValue();
	}
	
	public void LoadItemPassive(Item item)
	{
		// A null slot adds nothing.
		if(item != null)
		{
			foreach(ItemEffect ie in item.Passive){
				switch(ie.Type)
				{
				case ItemEffectType.Weapon_Attack:
					WeaponAtk_Item += ie.Value;
					break;
				case ItemEffectType.Critical_Damage:
					CritDamage_Item += ie.Value;
					break;
				case ItemEffectType.Critical_Rate:
					CritRate_Item += ie.Value;
					break;
				case ItemEffectType.Dodge_Rate:
					DodgeRate_Item += ie.Value;
					break;
				case ItemEffectType.Break_Rate:
					// BreakRate has no skill part, so it is summed straight into the public field
					// and is cleared only by ResetItemPassive.
					BreakRate += ie.Value;
					break;
				case ItemEffectType.Life_Drain:
					LifeDrain_Item += ie.Value;
					break;
				case ItemEffectType.Mana_Drain:
					ManaDrain_Item += ie.Value;
					break;
				case ItemEffectType.UnBreak_Rate:
					BreakImmunity_Item += ie.Value;
					break;
				case ItemEffectType.Life:
					HP_Item += ie.Value;
					break;
				case ItemEffectType.Mana:
					MP_Item += ie.Value;
					break;
				}
			}
		}
	}
	/// <summary>
	/// This mirrors the Item overload but also handles Def, which the Item overload ignores.
	/// </summary>
	public void LoadItemPassive(AvatarItem avatarData)
	{
		if(avatarData != null)
		{
			for (int i = 0; i < avatarData.Passive.Count; i++) {
				switch(avatarData.Passive[i].Type)
				{
				case ItemEffectType.Weapon_Attack:
					WeaponAtk_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Critical_Damage:
					CritDamage_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Critical_Rate:
					CritRate_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Dodge_Rate:
					DodgeRate_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Break_Rate:
					BreakRate += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Life_Drain:
					LifeDrain_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Mana_Drain:
					ManaDrain_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.UnBreak_Rate:
					BreakImmunity_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Life:
					HP_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Mana:
					MP_Item += avatarData.Passive[i].Value;
					break;
				case ItemEffectType.Def:
					Def_Item += avatarData.Passive[i].Value;
					break;
				}
			}
		}
	}
	public void ResetItemPassive()
	{
		// The chained assignment sets all of these fields to 0.
		WeaponAtk_Item = CritRate_Item = DodgeRate_Item = BreakImmunity_Item = BreakRate = HP_Item = LifeDrain_Item = ManaDrain_Item = CritDamage_Item = MP_Item = Def_Item = 0;
	}
	
	public void CalculateValue()
	{
		// Each total is skill plus item, for example a skill value of 5 plus item values of 3
		// gives 8.
		WeaponAtk = WeaponAtk_Skill + WeaponAtk_Item;
		CritRate = CritRate_Skill + CritRate_Item;
		DodgeRate = DodgeRate_Skill + DodgeRate_Item;
		BreakImmunity = BreakImmunity_Skill + BreakImmunity_Item;
		CritDamage = CritDamage_Skill + CritDamage_Item;
		HP = HP_Skill + HP_Item;
		MP = MP_Skill + MP_Item;
		//Round
		DodgeRate = (float) Math.Round(DodgeRate, 3);
	}
}

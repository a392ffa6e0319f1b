/*
 * Renders nine combat stats into one UILabel and previews how equipping an item or avatar would
 * change them. m_Stats holds the shown character's current values. A player-info broadcast swaps
 * the character, and a reset broadcast or enabling the object recomputes. A stat-update broadcast
 * with a candidate builds a second PlayerStats with that candidate swapped in, then prints each
 * stat with a green gain or red loss. The nested PlayerStats derives values from character config,
 * equipped gear and passive bonuses.
 */
using System;
using UnityEngine;

public class PlayerInfoPanel : MonoBehaviour
{
	/// <summary>
	/// Baseline stats for the shown character; every preview is compared against these values.
	/// </summary>
	private PlayerInfoPanel.PlayerStats m_Stats;

	private void Awake()
	{
		// Awake runs before OnEnable and Start, so m_Stats exists when OnEnable calls Reset and
		// before any broadcast arrives.
		this.m_Stats = new PlayerInfoPanel.PlayerStats();
		this.UpdatePlayerStat(null, null);
	}

	private void Start()
	{
		Messenger.AddListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, new Callback<CharacterStruct>(this.SetCharacter));
		Messenger.AddListener<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, new Callback<Item, AvatarItem>(this.UpdatePlayerStat));
		Messenger.AddListener(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET, new Callback(this.Reset));
	}

	private void OnEnable()
	{
		// Recomputes each time the panel is shown, so gear changes made while it was hidden are
		// reflected.
		this.Reset();
	}

	private void OnDestroy()
	{
		// Fresh delegates still remove the listeners added in Start, since delegates with the same
		// target and method compare equal.
		Messenger.RemoveListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, new Callback<CharacterStruct>(this.SetCharacter));
		Messenger.RemoveListener<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, new Callback<Item, AvatarItem>(this.UpdatePlayerStat));
		Messenger.RemoveListener(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET, new Callback(this.Reset));
	}

	private void SetCharacter(CharacterStruct character)
	{
		this.m_Stats.CharacterData = character;
		this.Reset();
	}

	private void Reset()
	{
		// LoadData reloads passives and gear values before ResetValues recomputes the stats from
		// them.
		this.m_Stats.LoadData();
		this.m_Stats.ResetValues();
		this.UpdatePlayerStat(null, null);
	}

	private void UpdatePlayerStat(Item ipd, AvatarItem avt)
	{
		UILabel label = base.gameObject.GetComponent<UILabel>();
		if (ipd == null && avt == null)
		{
			// Baseline view has one line per stat in the order HP, MP, Attack, Defense, CritRate,
			// CritDam, Dodge, Break, Unbreak. The first four are whole numbers and the rest show
			// one decimal, so a CritRate of 12.5 shows "12.5%".
			label.text = string.Concat(new object[]
			{
				this.m_Stats.HP,
				"\n",
				this.m_Stats.MP,
				"\n",
				this.m_Stats.Attack,
				"\n",
				this.m_Stats.Defense,
				"\n",
				this.m_Stats.CritRate.ToString("n1"),
				"%\n",
				this.m_Stats.CritDam.ToString("n1"),
				"%\n",
				this.m_Stats.Dodge.ToString("n1"),
				"%\n",
				this.m_Stats.Break.ToString("n1"),
				"%\n",
				this.m_Stats.Unbreak.ToString("n1"),
				"%"
			});
		}
		else
		{
			// A fresh PlayerStats begins from the shown character's gear; SetItem then swaps in
			// the candidate in that item's slot.
			PlayerInfoPanel.PlayerStats playerStats = new PlayerInfoPanel.PlayerStats();
			// Copies the character before LoadData so the preview uses the same gear as the
			// baseline, not the account's current character that the constructor picked.
			playerStats.CharacterData = this.m_Stats.CharacterData;
			playerStats.LoadData();
			// An item wins over an avatar if both are passed.
			if (ipd != null)
			{
				playerStats.SetItem(ipd);
			}
			else if (avt != null)
			{
				playerStats.SetItem(avt);
			}
			string text = string.Empty;
			// Whole-number stats show the new value and the truncated change: HP going from 1150
			// to 1200 gives "[00ff00]1200 (+50)[-]". A drop shows in red with its minus sign, and
			// no change shows the plain value.
			float diff = (float)playerStats.HP - (float)this.m_Stats.HP;
			if (diff > 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[00ff00]",
					playerStats.HP,
					" (+",
					(int)diff,
					")[-]\n"
				});
			}
			else if (diff < 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[ff0000]",
					playerStats.HP,
					" (",
					(int)diff,
					")[-]\n"
				});
			}
			else
			{
				text = text + playerStats.HP + "\n";
			}
			diff = (float)playerStats.MP - (float)this.m_Stats.MP;
			if (diff > 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[00ff00]",
					playerStats.MP,
					" (+",
					(int)diff,
					")[-]\n"
				});
			}
			else if (diff < 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[ff0000]",
					playerStats.MP,
					" (",
					(int)diff,
					")[-]\n"
				});
			}
			else
			{
				text = text + playerStats.MP + "\n";
			}
			diff = (float)playerStats.Attack - (float)this.m_Stats.Attack;
			if (diff > 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[00ff00]",
					playerStats.Attack,
					" (+",
					(int)diff,
					")[-]\n"
				});
			}
			else if (diff < 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[ff0000]",
					playerStats.Attack,
					" (",
					(int)diff,
					")[-]\n"
				});
			}
			else
			{
				text = text + playerStats.Attack + "\n";
			}
			diff = (float)playerStats.Defense - (float)this.m_Stats.Defense;
			if (diff > 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[00ff00]",
					playerStats.Defense,
					" (+",
					(int)diff,
					")[-]\n"
				});
			}
			else if (diff < 0f)
			{
				text = string.Concat(new object[]
				{
					text,
					"[ff0000]",
					playerStats.Defense,
					" (",
					(int)diff,
					")[-]\n"
				});
			}
			else
			{
				text = text + playerStats.Defense + "\n";
			}
			// Percentage changes are rounded to whole numbers by "{0:0}": CritRate going from 12.2
			// to 15.0 gives "15.0% (+3)".
			diff = playerStats.CritRate - this.m_Stats.CritRate;
			if (diff > 0f)
			{
				text = text + "[00ff00]" + playerStats.CritRate.ToString("n1") + "% (+" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else if (diff < 0f)
			{
				text = text + "[ff0000]" + playerStats.CritRate.ToString("n1") + "% (" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else
			{
				text = text + playerStats.CritRate.ToString("n1") + "%\n";
			}
			diff = playerStats.CritDam - this.m_Stats.CritDam;
			if (diff > 0f)
			{
				// CritDam instead truncates the change with an int cast, so a 2.8 gain shows "+2".
				text = text + "[00ff00]" + playerStats.CritDam.ToString("n1") + "% (+" + (int)diff + ")[-]\n";
			}
			else if (diff < 0f)
			{
				text = text + "[ff0000]" + playerStats.CritDam.ToString("n1") + "% (" + (int)diff + ")[-]\n";
			}
			else
			{
				text = text + playerStats.CritDam.ToString("n1") + "%\n";
			}
			diff = playerStats.Dodge - this.m_Stats.Dodge;
			if (diff > 0f)
			{
				text = text + "[00ff00]" + playerStats.Dodge.ToString("n1") + "% (+" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else if (diff < 0f)
			{
				text = text + "[ff0000]" + playerStats.Dodge.ToString("n1") + "% (" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else
			{
				text = text + playerStats.Dodge.ToString("n1") + "%\n";
			}
			diff = playerStats.Break - this.m_Stats.Break;
			if (diff > 0f)
			{
				text = text + "[00ff00]" + playerStats.Break.ToString("n1") + "% (+" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else if (diff < 0f)
			{
				text = text + "[ff0000]" + playerStats.Break.ToString("n1") + "% (" + string.Format("{0:0}", diff) + ")[-]\n";
			}
			else
			{
				text = text + playerStats.Break.ToString("n1") + "%\n";
			}
			diff = playerStats.Unbreak - this.m_Stats.Unbreak;
			if (diff > 0f)
			{
				// The last line has no trailing newline.
				text = text + "[00ff00]" + playerStats.Unbreak.ToString("n1") + "% (+" + string.Format("{0:0}", diff) + ")[-]";
			}
			else if (diff < 0f)
			{
				text = text + "[ff0000]" + playerStats.Unbreak.ToString("n1") + "% (" + string.Format("{0:0}", diff) + ")[-]";
			}
			else
			{
				text = text + playerStats.Unbreak.ToString("n1") + "%";
			}
			label.text = text;
		}
	}

	/// <summary>
	/// Computes one set of stats for CharacterData. LoadData reads the equipped gear and passives,
	/// SetItem swaps one candidate into its slot, and ResetValues recomputes the stats from the
	/// current gear values and passive totals.
	/// </summary>
	protected class PlayerStats
	{
		public CharacterStruct CharacterData;

		public int HP;

		public int MP;

		public int Attack;

		public int Defense;
		
		public float AttackSpeed;

		public float CritRate;

		public float CritDam;

		public float Dodge;

		public float Break;

		public float Unbreak;

		private PassiveSetting passive;

		/// <summary>
		/// Summed value of armor, helmet and shoes; amuletValue and weaponValue hold the amulet's
		/// and the weapon's values.
		/// </summary>
		private float armorValue;

		private float amuletValue;

		private float weaponValue;

		public PlayerStats()
		{
			// CharacterData is null at this point in a new object, so a new PlayerStats always
			// starts from the account's current character. To use another, callers set
			// CharacterData and call LoadData again.
			if (this.CharacterData == null)
			{
				this.CharacterData = Account.Instance.CurrentCharacter;
			}
			this.passive = new PassiveSetting();
			this.LoadData();
		}

		public void LoadData()
		{
			// Skill passives and equipped-item passives are loaded before the stats below read the
			// passive totals.
			this.passive.LoadPassive(this.CharacterData.Skills.CharacterPassiveSkills);
			this.passive.LoadPlayerItemPassive();
			// Cleared first so an empty armor, helmet, shoes or amulet slot adds nothing;
			// weaponValue is simply overwritten below.
			this.armorValue = 0f;
			this.amuletValue = 0f;
			if (this.CharacterData.Items.CharacterArmorEquipped != null)
			{
				this.armorValue += this.CharacterData.Items.CharacterArmorEquipped.GetItemValue();
			}
			if (this.CharacterData.Items.CharacterHelmetEquipped != null)
			{
				this.armorValue += this.CharacterData.Items.CharacterHelmetEquipped.GetItemValue();
			}
			if (this.CharacterData.Items.CharacterShoesEquipped != null)
			{
				this.armorValue += this.CharacterData.Items.CharacterShoesEquipped.GetItemValue();
			}
			if (this.CharacterData.Items.CharacterAmuletEquipped != null)
			{
				this.amuletValue = this.CharacterData.Items.CharacterAmuletEquipped.GetItemValue();
			}
			// Expects an equipped weapon, which is read here and for AttackSpeed without a null
			// check.
			this.weaponValue = this.CharacterData.Items.CharacterWeaponEquipped.GetItemValue();
			// The passive HP bonus scales base HP plus the amulet: 1000 base, 200 amulet and a 0.1
			// bonus give (int)(1200 * 1.1) = 1320.
			this.HP = (int)((this.CharacterData.Character.CurrentConfig.HP + amuletValue) * (1f + this.passive.HP));
			this.MP = (int)(this.CharacterData.Character.CurrentConfig.MP * (1f + this.passive.MP));
			// Only the gear part is scaled, and adding 0.5 before truncation rounds: base 50,
			// weapon 30 and WeaponAtk 0.25 give (int)(50 + 37.5 + 0.5) = 88. Defense follows the
			// same pattern with armorValue and Def_Item.
			this.Attack = (int)(this.CharacterData.Character.CurrentConfig.AttackDamage + this.weaponValue * (1f + this.passive.WeaponAtk) + 0.5f);
			this.Defense = (int)(this.CharacterData.Character.CurrentConfig.Def + this.armorValue * (1f + this.passive.Def_Item) + 0.5f);
			this.AttackSpeed = this.CharacterData.Items.CharacterWeaponEquipped.data.Speed;
			// Rates are stored as fractions and kept here as percents: 0.05 base plus 0.02 passive
			// gives 7.
			this.CritRate = (this.CharacterData.Character.CurrentConfig.CritRate + this.passive.CritRate) * 100f;
			this.CritDam = (this.CharacterData.Character.CurrentConfig.CritMult + this.passive.CritDamage) * 100f;
			this.Dodge = (this.CharacterData.Character.CurrentConfig.DodgeRate + this.passive.DodgeRate) * 100f;
			this.Break = (this.CharacterData.Character.CurrentConfig.BreakRate + this.passive.BreakRate) * 100f;
			this.Unbreak = (this.CharacterData.Character.CurrentConfig.BreakImmunity + this.passive.BreakImmunity) * 100f;
		}

		public void SetItem(Item item)
		{
			// Item passives are rebuilt from scratch from the candidate, the four other equipped
			// gear pieces and the avatar, leaving out whatever currently sits in the candidate's
			// slot.
			this.passive.ResetItemPassive();
			this.passive.LoadItemPassive(item);
			// Only the value field for the candidate's slot changes. For armor pieces, armorValue
			// becomes the candidate plus the other two pieces, with an empty one counting 0, so a
			// 40 helmet with 60 armor and 30 shoes gives 130.
			switch (item.data.Type)
			{
			case "weapon":
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAmuletEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterArmorEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterHelmetEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterShoesEquipped);
				this.weaponValue = item.GetItemValue();
				break;
			case "armor":
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterWeaponEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAmuletEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterHelmetEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterShoesEquipped);
				this.armorValue = item.GetItemValue() + ((this.CharacterData.Items.CharacterHelmetEquipped == null) ? 0f : this.CharacterData.Items.CharacterHelmetEquipped.GetItemValue()) + ((this.CharacterData.Items.CharacterShoesEquipped == null) ? 0f : this.CharacterData.Items.CharacterShoesEquipped.GetItemValue());
				break;
			case "amulet":
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterWeaponEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterArmorEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterHelmetEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterShoesEquipped);
				this.amuletValue = item.GetItemValue();
				break;
			case "helmet":
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterWeaponEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterArmorEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAmuletEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterShoesEquipped);
				this.armorValue = item.GetItemValue() + ((this.CharacterData.Items.CharacterArmorEquipped == null) ? 0f : this.CharacterData.Items.CharacterArmorEquipped.GetItemValue()) + ((this.CharacterData.Items.CharacterShoesEquipped == null) ? 0f : this.CharacterData.Items.CharacterShoesEquipped.GetItemValue());
				break;
			case "shoes":
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterWeaponEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterArmorEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAmuletEquipped);
				this.passive.LoadItemPassive(this.CharacterData.Items.CharacterHelmetEquipped);
				this.armorValue = item.GetItemValue() + ((this.CharacterData.Items.CharacterArmorEquipped == null) ? 0f : this.CharacterData.Items.CharacterArmorEquipped.GetItemValue()) + ((this.CharacterData.Items.CharacterHelmetEquipped == null) ? 0f : this.CharacterData.Items.CharacterHelmetEquipped.GetItemValue());
				break;
			}
			// A type outside these cases loads only the candidate's and the avatar's passives and
			// keeps every gear value.
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAvatarEquipped);
			// CalculateValue must run after all passives are loaded and before ResetValues reads
			// the totals.
			this.passive.CalculateValue();
			this.ResetValues();
		}

		public void SetItem(AvatarItem avatarData)
		{
			// The candidate avatar replaces the equipped one in the passive set, with all five
			// equipped items kept. Gear values are untouched, so only passive-driven stats change.
			this.passive.ResetItemPassive();
			this.passive.LoadItemPassive(avatarData);
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterWeaponEquipped);
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterArmorEquipped);
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterAmuletEquipped);
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterHelmetEquipped);
			this.passive.LoadItemPassive(this.CharacterData.Items.CharacterShoesEquipped);
			this.passive.CalculateValue();
			this.ResetValues();
		}

		/// <summary>
		/// Uses the same formulas as LoadData, minus AttackSpeed, without reloading gear or
		/// passives, so the values set by SetItem survive.
		/// </summary>
		public void ResetValues()
		{
			this.HP = (int)((this.CharacterData.Character.CurrentConfig.HP + this.amuletValue) * (1f + this.passive.HP));
			this.MP = (int)(this.CharacterData.Character.CurrentConfig.MP * (1f + this.passive.MP));
			this.Attack = (int)(this.CharacterData.Character.CurrentConfig.AttackDamage + this.weaponValue * (1f + this.passive.WeaponAtk) + 0.5f);
			this.Defense = (int)(this.CharacterData.Character.CurrentConfig.Def + this.armorValue * (1f + this.passive.Def_Item) + 0.5f);
			this.CritDam = (this.CharacterData.Character.CurrentConfig.CritMult + this.passive.CritDamage) * 100f;
			this.CritRate = (this.CharacterData.Character.CurrentConfig.CritRate + this.passive.CritRate) * 100f;
			this.Dodge = (this.CharacterData.Character.CurrentConfig.DodgeRate + this.passive.DodgeRate) * 100f;
			this.Break = (this.CharacterData.Character.CurrentConfig.BreakRate + this.passive.BreakRate) * 100f;
			this.Unbreak = (this.CharacterData.Character.CurrentConfig.BreakImmunity + this.passive.BreakImmunity) * 100f;
		}
	}
}

/*
 * Builds static item catalogs from the BSON item configs, split into weapon, armor, amulet, helmet
 * and shoes lists, and keeps one character's owned items, avatars and equipped slots as instance
 * state. LoadItemData must run first, because GetItemByJSON and GetItemByID find an item's type ID
 * by searching those lists in that fixed order, and the first hit wins. The populate methods clear
 * the character's lists and slots, then pass each JSON entry through the Add methods, which also
 * fill the equipped slot for flagged entries.
 */
using System;
using System.Collections.Generic;
using Kernys.Bson;
using UnityEngine;

public class ModelItem
{
	/// <summary>
	/// Each member, whatever its key, becomes one ItemType in LoadItemData.
	/// </summary>
	public static BSONObject AllItemConfigs;

	/// <summary>
	/// Equipped slots, where null means the slot is empty. Within this class they are set by the
	/// Add methods and reset by the populate methods.
	/// </summary>
	public Item CharacterWeaponEquipped = null;
	public Item CharacterArmorEquipped = null;
	public Item CharacterAmuletEquipped = null;
	public Item CharacterHelmetEquipped = null;
	public Item CharacterShoesEquipped = null;
	public AvatarItem CharacterAvatarEquipped = null;

	public List<Item> CharacterItems = new List<Item>();
	public List<AvatarItem> CharacterAvatar = new List<AvatarItem>();

	/// <summary>
	/// Static catalogs shared by all ModelItem instances, one for each known item_type value. Each
	/// LoadItemData call rebuilds them from scratch.
	/// </summary>
	public static List<ItemType> WeaponType = new List<ItemType>();
	public static List<ItemType> ArmorType = new List<ItemType>();
	public static List<ItemType> AmuletType = new List<ItemType>();
	public static List<ItemType> HelmetType = new List<ItemType>();
	public static List<ItemType> ShoesType = new List<ItemType>();

	public static void LoadItemData()
	{
		ModelItem.WeaponType.Clear();
		ModelItem.ArmorType.Clear();
		ModelItem.AmuletType.Clear();
		ModelItem.HelmetType.Clear();
		ModelItem.ShoesType.Clear();

		foreach(string key in AllItemConfigs.Keys)
		{
			BSONObject itemConfigData = (BSONObject)AllItemConfigs[key + string.Empty];
			
			ItemType data = new ItemType();
			
			data.ID = itemConfigData["id"].stringValue;
			data.Name = itemConfigData["name"].stringValue;
			data.Type = itemConfigData["item_type"].stringValue;
			data.LevelRequired = itemConfigData["level_required"].int32Value;
			data.Price = itemConfigData["cost"].int32Value;
			data.CurrencyType = itemConfigData["currency"].stringValue;
			// The value returned by Localization.Get("lang") picks which member of the localized
			// description object is read.
			data.Description = itemConfigData["description"][Localization.Get ("lang")].stringValue;
			data.AmountEvolutionMaterial = itemConfigData["evolve_mat_count"].int32Value;
			
			// A class string that matches no case leaves CharacterClass at its default value.
			switch (itemConfigData["character_class"].stringValue)
			{
			case "warrior":
				data.CharacterClass = CharacterClassType.WARRIOR;
				break;
			case "witch":
				data.CharacterClass = CharacterClassType.WITCH;
				break;
			case "taoist":
				data.CharacterClass = CharacterClassType.TAOIST;
				break;
			}
			
			// Only the stats that matter for the type are read. Types outside the five known ones
			// are logged and kept out of every catalog, so GetItemByID returns null for their IDs.
			switch(data.Type)
			{
			case "weapon":
				data.Damage = itemConfigData["damage"].int32Value;
				data.Speed = (float)itemConfigData["attack_speed"].doubleValue;
				data.Range = (float)itemConfigData["weapon_range"].doubleValue;
				WeaponType.Add(data);
				break;
			case "armor":
				data.Defense = itemConfigData["defend"].int32Value;
				ArmorType.Add(data);
				break;
			case "amulet":
				data.Health = itemConfigData["health"].int32Value;
				AmuletType.Add(data);
				break;
			case "helmet":
				data.Defense = itemConfigData["defend"].int32Value;
				HelmetType.Add(data);
				break;
			case "shoes":
				data.Defense = itemConfigData["defend"].int32Value;
				ShoesType.Add(data);
				break;
			default:
				Debug.LogWarning("Invalid item Type: " + data.Type + " id: " + data.ID);
				break;
			}
		}
	}

	/// <summary>
	/// Clears the item list and all five equipment slots before re-adding. A slot that the new JSON
	/// does not fill therefore ends up null instead of keeping a stale item.
	/// </summary>
	public void PopulateCharacterItems(JSONObject characterItemsJSON)
	{
		CharacterItems.Clear();

		CharacterWeaponEquipped = CharacterArmorEquipped = CharacterAmuletEquipped = CharacterHelmetEquipped = CharacterShoesEquipped = null;

		foreach(JSONObject itemJSON in characterItemsJSON.list)
		{
			AddCharacterItem(itemJSON);
		}
	}

	/// <summary>
	/// Same reset-then-add pattern for avatars.
	/// </summary>
	public void PopulateCharacterAvatars(JSONObject characterAvatarJSON)
	{
		CharacterAvatar.Clear();

		CharacterAvatarEquipped = null;

		foreach(JSONObject avatarJSON in characterAvatarJSON.list)
		{
			AddCharacterAvatar(avatarJSON);
		}
	}

	public Item AddCharacterItem(JSONObject itemJSON)
	{
		Item item = GetItemByJSON(itemJSON, null);

		// If several items of one slot are flagged as equipped, the last one read wins; an item
		// whose type is in no slot catalog fills no slot.
		if(item.IsEquipped && item.data != null)
		{
			switch(item.data.Type)
			{
			case "weapon":
				CharacterWeaponEquipped = item;
				break;
			case "armor":
				CharacterArmorEquipped = item;
				break;
			case "amulet":
				CharacterAmuletEquipped = item;
				break;
			case "helmet":
				CharacterHelmetEquipped = item;
				break;
			case "shoes":
				CharacterShoesEquipped = item;
				break;
			}
		}

		// Every item is kept, including unequipped ones and ones whose type was not found.
		CharacterItems.Add(item);

		return item;
	}

	public AvatarItem AddCharacterAvatar(JSONObject avatarJSON)
	{
		AvatarItem char_avatar = new AvatarItem();
		
		char_avatar.ID = avatarJSON["id"].str;
		// Name follows the active language, while SpriteName always comes from the English name,
		// so the sprite lookup is the same in every language.
		char_avatar.Name = avatarJSON["name"][Localization.Get ("lang")].str;
		char_avatar.SpriteName = avatarJSON["name"]["en"].str.ConvertName();
		char_avatar.IsDefaultAvatar = avatarJSON["is_defaut_avatar"].b;
		char_avatar.IsEquipped = avatarJSON["is_equipped"].b;
		
		// Uppercasing maps config values such as "taoist" onto TAOIST. Enum.Parse throws
		// ArgumentException for a class with no matching member.
		char_avatar.CharClass = (CharacterClassType)Enum.Parse(typeof(CharacterClassType), avatarJSON["character_class"].str.ToUpper());
		
		char_avatar.SellPrice = (int)avatarJSON["sell_price"].f;
		char_avatar.SellCurrency = avatarJSON["sell_currency"].str;
		
		foreach(JSONObject eff in avatarJSON["effects"].list)
		{
			AvatarEffect e = new AvatarEffect();
		
			e.Name = eff["name"].str;
			// Effect types are parsed without a case change, so the config spelling must match an
			// ItemEffectType name exactly.
			e.Type = (ItemEffectType)Enum.Parse(typeof(ItemEffectType), eff["type"].str);
			e.Value = eff["percent"].f;
			
			char_avatar.Passive.Add(e);
		}
		
		// As with items, a later equipped avatar replaces an earlier one.
		if(char_avatar.IsEquipped)
		{
			CharacterAvatarEquipped = char_avatar;
		}
		
		CharacterAvatar.Add(char_avatar);

		return char_avatar;
	}

	/// <summary>
	/// Fills a fresh Item, or the one passed in, from owned-item JSON. When the type ID matches no
	/// catalog, data stays as it was: null for a new Item, the previous type for a reused one.
	/// Effects are cleared first, so reuse replaces them rather than appending.
	/// </summary>
	public static Item GetItemByJSON(JSONObject itemJSON, Item item = null)
	{
		if(item == null)
			item = new Item ();

		item.IsEquipped = itemJSON["is_equipped"].b;
		item.ID = itemJSON["id"].str;

		item.Star = (int)itemJSON["star"].f;
		item.EXP = (int)itemJSON["exp"].f;
		item.isNoReqLevel = itemJSON["no_required_level"].b;

		bool hasFound = false;

		// A non-negative index is a hit. The hasFound flag stops the search at the first catalog
		// that contains the ID.
		int i = Extensions.ContainsItem(WeaponType, itemJSON["item_type_id"].str);

		if(i >= 0)
		{
			item.data = ModelItem.WeaponType[i];
			hasFound = true;
		}
		
		if(!hasFound)
		{
			i = Extensions.ContainsItem(ArmorType, itemJSON["item_type_id"].str);
			
			if(i >= 0)
			{
				item.data = ModelItem.ArmorType[i];
				hasFound = true;
			}
		}

		if(!hasFound)
		{
			i = Extensions.ContainsItem(AmuletType, itemJSON["item_type_id"].str);
			
			if(i >= 0)
			{
				item.data = ModelItem.AmuletType[i];
				hasFound = true;
			}
		}

		if(!hasFound)
		{
			i = Extensions.ContainsItem(HelmetType, itemJSON["item_type_id"].str);
			
			if(i >= 0)
			{
				item.data = ModelItem.HelmetType[i];
				hasFound = true;
			}
		}

		if(!hasFound)
		{
			i = Extensions.ContainsItem(ShoesType, itemJSON["item_type_id"].str);

			if(i >= 0)
			{
				item.data = ModelItem.ShoesType[i];
				hasFound = true;
			}
		}

		item.Passive.Clear();
		foreach(JSONObject efX in itemJSON["item_effects"].list)
		{
			ItemEffect e = new ItemEffect();

			e.Name = efX["name"][Localization.Get ("lang")].str;
			e.Type = (ItemEffectType)Enum.Parse(typeof(ItemEffectType), efX["type"].str);
			e.Value = efX["value"].f;
			e.Level = (int)efX["level"].f;

			item.Passive.Add(e);
		}

		return item;
	}

	/// <summary>
	/// Same ordered search without building an owned item. Returns null when no catalog holds the
	/// ID.
	/// </summary>
	public static ItemType GetItemByID(string itemID)
	{
		int i = Extensions.ContainsItem(WeaponType, itemID);
		
		if(i >= 0)
		{
			return WeaponType[i];
		}
		
		i = Extensions.ContainsItem(ArmorType, itemID);
		
		if(i >= 0)
		{
			return ArmorType[i];
		}
		
		i = Extensions.ContainsItem(AmuletType, itemID);
		
		if(i >= 0)
		{
			return AmuletType[i];
		}

		i = Extensions.ContainsItem(HelmetType, itemID);

		if(i >= 0)
		{
			return HelmetType[i];
		}

		i = Extensions.ContainsItem(ShoesType, itemID);

		if(i >= 0)
		{
			return ShoesType[i];
		}

		return null;
	}
}

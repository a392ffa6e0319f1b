/*
 * Holds static shop catalogs of reward boxes and materials plus the soul stone template, and one
 * character's owned materials and soul stones as lists of instance IDs. The catalogs must be
 * filled first: owned materials are matched to AllMaterials by English name, and owned soul stones
 * reuse the SoulStone template. Owned materials are grouped under their catalog MiscItem, so one
 * key holds every ID of that material the character owns.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

public class ModelMiscItem
{
	public static List<MiscItem> ShopBoxes = new List<MiscItem>();
	public static List<MiscItem> AllMaterials = new List<MiscItem>();
	/// <summary>
	/// Shared template for all soul stones; it stays null until PopulateSoulStone runs.
	/// </summary>
	public static MiscItem SoulStone;

	public Dictionary<MiscItem, List<string>> CharacterBoxes = new Dictionary<MiscItem, List<string>>();
	/// <summary>
	/// Keys are catalog MiscItem objects from AllMaterials, and values are the owned instance IDs.
	/// Three owned copies of one material give one key with three IDs.
	/// </summary>
	public Dictionary<MiscItem, List<string>> CharacterMaterials = new Dictionary<MiscItem, List<string>>();
	public List<string> CharacterSoulStone = new List<string>();

	public static void PopulateShopBoxes(JSONObject shopBoxJSON)
	{
		ShopBoxes.Clear();
		foreach(JSONObject boxJSON in shopBoxJSON.list)
		{
			AddShopBoxes(boxJSON);
		}
	}

	public static MiscItem AddShopBoxes(JSONObject boxJSON)
	{

		MiscItem miscItem = new MiscItem();
		miscItem.Goods = new GoodsData();
		
		miscItem.ID = boxJSON["type_id"].str;
		miscItem.Name = boxJSON["name"][Localization.Get ("lang")].str;
		miscItem.SpriteName = boxJSON["name"]["en"].str;
		miscItem.Price = (int)boxJSON["costx1"].f;
		miscItem.PriceX10 = (int)boxJSON["costx10"].f;
		miscItem.Currency = boxJSON["currency"].str;
		miscItem.Description = boxJSON["description"].str;
		miscItem.SpecialDes = boxJSON["special_description"].str;
		miscItem.Value = 0;
		miscItem.SellPrice = 0;
		miscItem.SellCurrency = null;
		miscItem.MiscType = "box";
		
		miscItem.Goods.Gold = (int)boxJSON["goods"]["gold"].f;
		miscItem.Goods.Gem = (int)boxJSON["goods"]["gem"].f;
		miscItem.Goods.Stone = boxJSON["goods"]["material"].str;
		// The goods item array is a star range: element 0 is the minimum and element 1 the
		// maximum.
		miscItem.Goods.MinStar = (int)boxJSON["goods"]["item"][0].f;
		miscItem.Goods.MaxStar = (int)boxJSON["goods"]["item"][1].f;

		ShopBoxes.Add(miscItem);
		return miscItem;
	}

	/// <summary>
	/// Clears the grouping and rebuilds it from entries that each carry a name and an ids array.
	/// </summary>
	public void PopulateMaterialData(JSONObject characterMaterialJSON)
	{
		CharacterMaterials.Clear();

		foreach(JSONObject matJSON in characterMaterialJSON.list)
		{
			AddCharacterMaterials(matJSON);
		}
	}

	public static void PopulateAllMaterial(BSONArray allMaterialJSON)
	{
		AllMaterials.Clear();
		foreach(BSONObject matJSON in allMaterialJSON)
		{
			MiscItem miscItem = new MiscItem();
			miscItem.ItemTypes = new List<string>();
			
			miscItem.ID = matJSON["type_id"].stringValue;
			miscItem.Name = matJSON["name"][Localization.Get ("lang")].stringValue;
			// SpriteName keeps the English name, which AddCharacterMaterial and
			// AddCharacterMaterials match owned entries against.
			miscItem.SpriteName = matJSON["name"]["en"].stringValue;
			miscItem.Price = matJSON["price"].int32Value;
			miscItem.Currency = matJSON["currency"].stringValue;
			miscItem.Description = matJSON["description"][Localization.Get ("lang")].stringValue;
			
			miscItem.Value = 0;
			miscItem.SellPrice = matJSON["sell_price"].int32Value;
			miscItem.SellCurrency = matJSON["sell_currency"].stringValue;
			
			miscItem.MiscType = "material";
			
			for(int i = 0; i < ((BSONArray)matJSON["item_type"]).Count; i++)
			{
				miscItem.ItemTypes.Add(matJSON["item_type"][i].stringValue);
			}

			AllMaterials.Add(miscItem);
		}
	}

	/// <summary>
	/// Adds one owned material ID from JSON whose name is a localized object with an "en" member.
	/// An existing group with the same SpriteName takes the ID; otherwise the catalog entry is
	/// looked up and a new group started. A name absent from AllMaterials is logged, returns null,
	/// and the ID is not recorded.
	/// </summary>
	public MiscItem AddCharacterMaterial(JSONObject matJSON)
	{
		string matName = matJSON["name"]["en"].str;
		foreach(MiscItem mi in CharacterMaterials.Keys)
		{
			if(mi.SpriteName == matName)
			{
				CharacterMaterials[mi].Add(matJSON["id"].str); 
				return mi;
			}
		}
		
		MiscItem matItem = null;
		
		for(int i = 0; i < ModelMiscItem.AllMaterials.Count; i++)
		{
			if(ModelMiscItem.AllMaterials[i].SpriteName == matName)
			{
				matItem = ModelMiscItem.AllMaterials[i];
				break;
			}
		}
		
		if(matItem == null)
		{
			Debug.LogError("Material NULL " + matName);
			return null;
		}
		
		CharacterMaterials.Add(matItem, new List<string>());
		CharacterMaterials[matItem].Add(matJSON["id"].str); 
		
		return matItem;
	}
	
	/// <summary>
	/// Bulk version of AddCharacterMaterial. Here name is a plain string, and every ID in "ids"
	/// joins one group, so an entry with ids ["a","b"] adds two IDs under the same key.
	/// </summary>
	public MiscItem AddCharacterMaterials(JSONObject matsJSON)
	{
		string matName = matsJSON["name"].str;
		foreach(MiscItem mi in CharacterMaterials.Keys)
		{
			if(mi.SpriteName == matName)
			{
				for(int i = 0; i < matsJSON["ids"].list.Count; i++)
				{
					CharacterMaterials[mi].Add(matsJSON["ids"].list[i].str); 
				}
				return mi;
			}
		}
		
		MiscItem matItem = null;
		
		for(int i = 0; i < ModelMiscItem.AllMaterials.Count; i++)
		{
			if(ModelMiscItem.AllMaterials[i].SpriteName == matName)
			{
				matItem = ModelMiscItem.AllMaterials[i];
				break;
			}
		}
		
		if(matItem == null)
		{
			Debug.LogError("Material NULL " + matName);
			return null;
		}
		
		CharacterMaterials.Add(matItem, new List<string>());
		for(int i = 0; i < matsJSON["ids"].list.Count; i++)
		{
			CharacterMaterials[matItem].Add(matsJSON["ids"].list[i].str); 
		}
		return matItem;
	}
	
	/// <summary>
	/// Builds a standalone material from JSON without touching the catalog or the character's
	/// groups.
	/// </summary>
	public MiscItem GetMaterialByJSON(JSONObject matJSON)
	{
		MiscItem miscItem = new MiscItem();
		miscItem.ItemTypes = new List<string>();
		
		miscItem.ID = matJSON["id"].str;
		miscItem.Name = matJSON["name"][Localization.Get ("lang")].str;
		miscItem.SpriteName = matJSON["name"]["en"].str;
		
		miscItem.Value = 0;
		miscItem.Price = (int)matJSON["price"].f;
		miscItem.Currency = matJSON["currency"].str;
		miscItem.SellPrice = (int)matJSON["sell_price"].f;
		miscItem.SellCurrency = matJSON["sell_currency"].str;
		miscItem.Description = matJSON["description"][Localization.Get ("lang")].str;
		
		miscItem.MiscType = "material";
		
		for(int i = 0; i < matJSON["item_type"].Count; i++)
		{
			miscItem.ItemTypes.Add(matJSON["item_type"][i].str);
		}

		return miscItem;
	}

	public void PopulateCharacterSoulStone(JSONObject characterSoulStoneJSON)
	{
		CharacterSoulStone.Clear();

		foreach(JSONObject stoneJSON in characterSoulStoneJSON.list)
		{
			AddCharacterSoulStones(stoneJSON);
		}
	}

	/// <summary>
	/// Replaces the template. The name is fetched through Localization once, when this runs, and
	/// stored as a plain string.
	/// </summary>
	public static void PopulateSoulStone(BSONObject soulJSON)
	{
		SoulStone = new MiscItem();
		
		SoulStone.ID = soulJSON["type_id"].stringValue;
		SoulStone.Name = Localization.Get ("Soul Stone");
		SoulStone.SpriteName = "soulstone";
		
		SoulStone.Value = 0;
		SoulStone.Price = soulJSON["price"].int32Value;
		SoulStone.Currency = soulJSON["currency"].stringValue;
		SoulStone.SellPrice = soulJSON["sell_price"].int32Value;
		SoulStone.SellCurrency = soulJSON["sell_currency"].stringValue;
		SoulStone.Description = soulJSON["description"][Localization.Get ("lang")].stringValue;
		
		SoulStone.MiscType = "soulstone";
	}

	/// <summary>
	/// Records one owned ID and returns an item built from the template with that ID.
	/// PopulateSoulStone must have run first.
	/// </summary>
	public MiscItem AddCharacterSoulStone(JSONObject soulJSON)
	{
		MiscItem soulItem = new MiscItem(SoulStone);
		soulItem.ID = soulJSON["id"].str;
		
		CharacterSoulStone.Add(soulJSON["id"].str);
		
		return soulItem;
	}

	/// <summary>
	/// Records every ID in "ids" and returns the shared template itself, not a per-ID copy.
	/// </summary>
	public MiscItem AddCharacterSoulStones(JSONObject soulsJSON)
	{		
		for(int i = 0; i < soulsJSON["ids"].list.Count; i++)
		{
			CharacterSoulStone.Add(soulsJSON["ids"].list[i].str);
		}
		
		return SoulStone;
	}

	/// <summary>
	/// Standalone soul stone built from JSON. Unlike the template, its name is the fixed string
	/// rather than a localized one.
	/// </summary>
	public MiscItem GetSoulStoneByJSON(JSONObject matJSON)
	{
		MiscItem miscItem = new MiscItem();
		
		miscItem.ID = matJSON["id"].str;
		miscItem.Name = "Soul Stone";
		miscItem.SpriteName = "soulstone";
		
		miscItem.Value = 0;
		miscItem.Price = (int)matJSON["price"].f;
		miscItem.Currency = matJSON["currency"].str;
		miscItem.SellPrice = (int)matJSON["sell_price"].f;
		miscItem.SellCurrency = matJSON["sell_currency"].str;
		miscItem.Description = matJSON["description"][Localization.Get ("lang")].str;
		
		miscItem.MiscType = "soulstone";
		return miscItem;
	}
}

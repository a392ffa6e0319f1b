/*
 * Maps in-game item names to indicator values read from the BSON config.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

public class ModelItemInGame
{
	public static Dictionary<string, int> ItemIndicator = new Dictionary<string, int>();

	public static void PopulateItemInGame(BSONObject itemIGJSON)
	{
		ItemIndicator.Clear();
		for(int i = 0; i < itemIGJSON.Count; i++)
		{
			BSONObject item = (BSONObject)itemIGJSON[i + string.Empty];
			// A missing indicator counts as 0, and Dictionary.Add throws on a repeated name.
			ItemIndicator.Add(item["name"].stringValue, (item["indicator"].isNone) ? 0 : item["indicator"].int32Value);
		}
	}
}

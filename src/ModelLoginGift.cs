/*
 * Rebuilds the login gift list from a BSON array, one entry per element, in array order.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

public class ModelLoginGift
{
	public static List<LoginGiftStruct> LoginGifts = new List<LoginGiftStruct>();

	public static void PopulateLoginGift(BSONArray loginGiftsJSON)
	{
		LoginGifts.Clear();
		foreach(BSONObject item in loginGiftsJSON)
		{
			LoginGiftStruct lg = new LoginGiftStruct();	
			lg.Type = item["type"].stringValue;
			lg.Amount = item["amount"].int32Value;
			lg.Day = item["day"].int32Value;
			// Only the English name is read, and gifts without a name key keep Name null.
			if(item.ContainsKey("name"))
				lg.Name = item["name"]["en"].stringValue;
			else lg.Name = null;
			LoginGifts.Add(lg);
		}
	}
}

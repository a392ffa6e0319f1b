/*
 * Holds event bonuses: an experience multiplier and per-item shop discounts, both rebuilt by
 * PopulateEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaleOffValue
{
	public float x1SaleOff;
	public float x10SaleOff;

	public SaleOffValue(float x1, float x10)
	{
		// The factors are price multipliers turned into percent off: 0.8 gives about 20.
		x1SaleOff = (1-x1) * 100;
		x10SaleOff = (1-x10) * 100;
	}
}

public class ModelEvent 
{
	public static int EventMultipleExp = 1;
	public static Dictionary<string, SaleOffValue> EventShop = new Dictionary<string, SaleOffValue>();

	public static void PopulateEvent(JSONObject eventJSON)
	{
		if(!eventJSON)
			return;

		EventShop.Clear();

		// A missing event_exp resets the multiplier to 1. A present value is truncated, so 1.5
		// gives 1.
		if(eventJSON["event_exp"])
			EventMultipleExp = (int)eventJSON["event_exp"].f;
		else
			EventMultipleExp = 1;
	
		foreach (JSONObject eventitem in eventJSON["event_shop"].list)
		{
			SaleOffValue saleOff = new SaleOffValue(eventitem["x1_factor"].f, eventitem["x10_factor"].f);

			EventShop.Add(eventitem["id"].str, saleOff);
		}
	}
}

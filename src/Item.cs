/*
 * An owned item instance that wraps a shared ItemType template and adds its own star, experience,
 * shop and flag data. Level is derived from EXP. The two value methods scale the template's base
 * stat by star count and by a forge bonus.
 */
using UnityEngine;
using System.Collections.Generic;

public class Item 
{
    public ItemType data;

    //Item's ID, have to different, used for item list of player
    public string ID;
    
    public int Star = 0;
    public int shopPrice = 0;
    public int EXP = 0;
    public string shopCurrency;
    public bool IsEquipped = false;
    public bool isNewItem = false;
    public bool isNoReqLevel = false;

    public List<ItemEffect> Passive =  new List<ItemEffect>();

    public int Level{
        get{
            // Integer division turns every 100 EXP into one level: EXP 250 gives Level 2, and
            // anything under 100 gives 0.
            return EXP / 100;
        }
    }
    public Item(){}

    public Item(string pID, ItemType pData)
    {
        data = pData;
        this.ID = pID;
    }

    public Item(Item source){
        data = source.data;
        ID = source.ID;
        Star = source.Star;
        EXP = source.EXP;
        IsEquipped = source.IsEquipped;
        isNewItem = source.isNewItem;
        shopPrice = source.shopPrice;
        shopCurrency = source.shopCurrency;
        isNoReqLevel = source.isNoReqLevel;
        // GetRange builds a new list, so adding to or removing from the copy's Passive leaves the
        // source's list unchanged; data stays shared.
        Passive = source.Passive.GetRange(0,source.Passive.Count);
    }

    public float GetItemValue()
    {
        int total = 0;
        // Forge bonus in percent is the sum of i+4 for i from 1 to Level; Level 3 gives 5+6+7 =
        // 18.
        for(int i=1;i<=Level;i++){
            total+= (i + 4);
        }

        float value;
        // Weapons use Damage, amulets use Health, and any other Type falls back to Defense.
        if (data.Type == "weapon")
        {
            value = data.Damage;
        }
        else if (data.Type == "amulet")
        {
            value = data.Health;
        }
        else
        {
            value = data.Defense;
        }

        if (Star > 0)
        {
            // Example: base 100, Star 3 and Level 3 give 100 * 1.2 * 1.18 = 141.6. With Star 0 or
            // below, the raw base is returned.
            return value * (1 + (Star - 1) * 0.1f) * (1 + total * 0.01f);
        }

        return value;
    }

    /// <summary>
    /// Uses the same formula as GetItemValue, but takes the forge count as an argument instead of
    /// the Level derived from EXP.
    /// </summary>
    public float GetItemValueByForge(int forge)
    {
        int total = 0;
        for(int i=1;i<=forge;i++){
            total+= (i + 4);
        }
        
        float value;
        if (data.Type == "weapon")
        {
            value = data.Damage;
        }
        else if (data.Type == "amulet")
        {
            value = data.Health;
        }
        else
        {
            value = data.Defense;
        }
        
        if (Star > 0)
        {
            return value * (1 + (Star - 1) * 0.1f) * (1 + total * 0.01f);
        }
        
        return value;
    }
}

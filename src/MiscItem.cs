using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shop or consumable entry described by a MiscType string.
/// </summary>
public class MiscItem  
{
    //Item ID
    public string ID;

    //Item's name
    public string Name;

    //Item's Sprite name
    public string SpriteName;

    //Currency - Price - BuyString - Price X 10 - BuyX10String
    public string Currency;

    //Sell currency
    public string SellCurrency;

    //Sell price
    public int SellPrice = 0;

    //Buy price
    public int Price = 0;

    //Price x 10
    public int PriceX10 = 0;

    /// <summary>
    /// Meaning depends on MiscType.
    /// </summary>
    public float Value = 0;

    //Item description
    public string Description;

    //Misc Type ( Forge_Buy_Gold, Forge_Climb_Support...)
    public string MiscType;

    //Item types, use for sub item popup
    public List<string> ItemTypes;

    //Goods item
    public GoodsData Goods;

    public string SpecialDes = string.Empty;
    public int TotalFree = 0;
    public int OpenedFree =0;
    public int FreeIn=0;

    public MiscItem()
    {
    }

    /// <summary>
    /// Copies only the core fields; ItemTypes, Goods, SpecialDes and the free-open counters keep
    /// their defaults.
    /// </summary>
    public MiscItem(MiscItem source){
        ID = source.ID ;
        Name = source.Name ;
        SpriteName = source.SpriteName;        
        Currency = source.Currency;
        SellCurrency = source.SellCurrency;
        Price = source.Price;
        PriceX10 = source.PriceX10;
        SellPrice = source.SellPrice;
        Value = source.Value;
        Description = source.Description;
        MiscType = source.MiscType;
    }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Equippable avatar whose Passive list holds the avatar effects.
/// </summary>
public class AvatarItem {
    //id
    public string ID;
    //name
    public string Name;
    //Sprite
    public string SpriteName;
    //Is equipped
    public bool IsEquipped = false;
    //Is default avatar
    public bool IsDefaultAvatar = false;
    //Avatar effects
    public List<AvatarEffect> Passive = new List<AvatarEffect>();
    //Sell price
    public int SellPrice;
    //sell currency
    public string SellCurrency;
    //is new
    public bool IsNew = false;
    //class
    public CharacterClassType CharClass;
}

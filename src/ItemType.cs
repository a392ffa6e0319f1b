/*
 * Shared item template holding base stats, price and class; Item reads Damage, Health or Defense
 * from it according to Type.
 */
using UnityEngine;

public  class ItemType
{
    public string ID;
    public string Type;
    public int Damage            = 0;
    public int LevelRequired     = 0;
    public int Price             = 0;
    public int Health            = 0;
    public int Defense            = 0;
    public string Name;
    public float Range           = 0;
    public float Speed           = 0;
    public string CurrencyType;
    
    public string Description;

    public CharacterClassType CharacterClass;

    public int AmountEvolutionMaterial;
}

/*
 * Reward amounts and a star range, stored as plain fields with no behavior.
 */
using UnityEngine;

// Misc Data
public class GoodsData
{
    public string Stone;
    public int Gold;
    public int Gem;
    public int Honor;
    public int MinStar;
    public int MaxStar;
}

/*
 * Provides extension helpers for moving Transforms and Rigidbodies on the ground plane,
 * normalising name strings, finding items by ID, and turning star counts into rarity text. Most
 * movement helpers keep the current y, so objects move only in x and z. The rarity and name
 * helpers wrap text in "[rrggbb]...[-]" color tags, the markup NGUI labels use for colored text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    public static int gridOffsetX;
    public static int gridOffsetZ;

    public static void SetPositionX (this Transform t, float newX) { t.position = new Vector3 (newX, t.position.y, t.position.z); }
    public static void SetPositionY (this Transform t, float newY) { t.position = new Vector3 (t.position.x, newY, t.position.z); }
    public static void SetPositionZ (this Transform t, float newZ) { t.position = new Vector3 (t.position.x, t.position.y, newZ);
    }
    /// <summary>
    /// Adds the offset to localPosition, not world position. With lockY true, newV.y is ignored;
    /// for example (1,5,2) added to (0,0,0) gives (1,0,2).
    /// </summary>
    public static void Move (this Transform t, Vector3 newV, bool lockY = true) { 
		if (lockY) 
			t.localPosition = new Vector3 (t.localPosition.x + newV.x, t.localPosition.y, t.localPosition.z + newV.z);
		else
			t.localPosition = new Vector3 (t.localPosition.x + newV.x, t.localPosition.y + newV.y, t.localPosition.z + newV.z);
	}

    /// <summary>
    /// Sets the position directly and drops dir.y, so only x and z change.
    /// </summary>
    public static void Move (this Rigidbody r, Vector3 dir) { 
        r.position = new Vector3 (r.position.x + dir.x, r.position.y, r.position.z + dir.z);
    }

    /// <summary>
    /// Copies only x and z from newPos; the Transform keeps its own height.
    /// </summary>
    public static void MoveTo (this Transform t, Vector3 newPos) { t.position = new Vector3 (newPos.x, t.position.y, newPos.z); }
	public static void LocalMoveTo (this Transform t, Vector3 newPos) { t.localPosition = new Vector3 (newPos.x, t.localPosition.y, newPos.z); }
    public static float GetPositionX(this Transform t){ return t.position.x; }
    public static float GetPositionY(this Transform t){ return t.position.y; }
    public static float GetPositionZ(this Transform t){ return t.position.z; }
    /// <summary>
    /// The implicit Vector3 to Vector2 conversion keeps x and y, so z is lost here.
    /// </summary>
    public static Vector2 GetPosition(this Transform t){ return t.position; }

    public static void LookAtTarget (this Transform t, Vector3 target) {
        // The target is flattened to the Transform's own height, so it turns only around the
        // vertical axis.
        t.LookAt (new Vector3 (target.x, t.position.y, target.z));
    }

    public static string ConvertName(this string s){
        // Lowercases the string, then removes spaces and apostrophes; "Knight's Sword" becomes
        // "knightssword".
        return (s.ToLower().Replace(" ", string.Empty).Replace("'", string.Empty));   
    }

    /// <summary>
    /// Returns the index of the first item whose ID equals id, or -1 if none matches or the list is
    /// empty.
    /// </summary>
    public static int ContainsItem(this List<ItemType> listItem, string id){
        for (int i = 0; i < listItem.Count; i++){
            if (listItem[i].ID == id){
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Stars 3 to 6 get colored names and 2 gives plain "Common"; any other value, such as 0, 1 or
    /// 7, gives grey "Trash".
    /// </summary>
    public static string ConvertStarToRarity(this int star){
        if (star == 3){
            return "[22ac38]Uncommon[-]";
        } else if (star == 4) {
            return "[0875fb]Rare[-]";
        } else if (star == 5) {
            return "[ffba00]Holy[-]";
        } else if (star == 6) {
            return "[c600ff]Legend[-]";
        } else if (star == 2){
            return "Common";
        } else {
            return "[808080]Trash[-]";
        }
            
    }

    /// <summary>
    /// Uses the same star mapping as ConvertStarToRarity, but without color tags.
    /// </summary>
    public static string ConvertStarToRarityNoColor(this int star){
        if (star == 3){
            return "Uncommon";
        } else if (star == 4) {
            return "Rare";
        } else if (star == 5) {
            return "Holy";
        } else if (star == 6) {
            return "Legend";
        } else if (star == 2){
            return "Common";
        } else {
            return "Trash";
        }

    }

    /// <summary>
    /// Stars 5 and 6 also put "Holy" or "Legend" before the name. Star 1 is grey, and 2 or any
    /// other value returns the name unchanged.
    /// </summary>
    public static string DisplayNameWithRarity(this string itemName, int star){
        if (star == 3){
            return "[22ac38]" + itemName + "[-]";
        } else if (star == 4) {
            return "[0875fb]" + itemName + "[-]";
        } else if (star == 5) {
            return "[ffba00]Holy " + itemName + "[-]";
        } else if (star == 6) {
            return "[c600ff]Legend " + itemName + "[-]";
        } else if (star == 1){
            return "[808080]" + itemName + "[-]";
        } else {
            return itemName;
        }
    }

    /// <summary>
    /// Uses the same colors as DisplayNameWithRarity, but never adds a prefix to the name.
    /// </summary>
    public static string DisplayNameWithColor(this string itemName, int star){
        if (star == 3) {
            return "[22ac38]" + itemName + "[-]";
        } else if (star == 4) {
            return "[0875fb]" + itemName + "[-]";
        } else if (star == 5) {
            return "[ffba00]" + itemName + "[-]";
        } else if (star == 6) {
            return "[c600ff]" + itemName + "[-]";
        } else if (star == 1) {
            return "[808080]" + itemName + "[-]";
        } else {
            return itemName;
        }
    }

    public static string DisplayMiscName(this string miscName){
        return "[00e32b]" + miscName + "[-]";
    }
}

// Stand-in for the project's PlayerPrefsX helper: bools (as 0/1), ints and strings kept in PlayerPrefs.
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
    public static bool GetBool(string key) { return GetBool(key, false); }
    public static bool GetBool(string key, bool defaultValue) { return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue; }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static int GetInt(string key, int defaultValue) { return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue; }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
    public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
    public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
}

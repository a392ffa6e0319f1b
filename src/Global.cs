/*
 * Holds static state that any script can read or change across scenes: character lists, scene
 * names, flags and identifiers.
 */
using System.Collections.Generic;

public static class Global
{
	public static List<Character> m_Enemies;
    public static List<Player> m_Players;
    public static List<Character> m_Immortals;
    public static string nextScene;
    public static string sceneEnvironment;
    public static bool DestroyLoadingImmediate = true;
    public static bool tutorialIsDisplayed;
    public static int OpponentRank;
    public static string UID;
    public static string PaymentState = "payment";    
}

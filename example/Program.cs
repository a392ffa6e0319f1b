// The start: plays the Unity player's part for the first scene, Login, against the server at GAME_SERVER_URL,
// taps "touch to start" when it shows, follows the scene loads until a scene that is not built here, and prints
// what happened.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        LoginLogic logic = null;
        string reached = null;
        Host.Reset();
        Host.OnSceneLoad = delegate(string scene) {
            if (scene == "Login") logic = SceneObjects.Login();
            else reached = scene;
        };
        Console.WriteLine("Server: " + Constants.SERVER_URL + ", data: " + Application.persistentDataPath);
        Application.LoadLevel(0);
        bool tapped = false;
        Host.RunUntil(delegate() {
            if (logic && logic.m_TouchObj.activeInHierarchy && !tapped) {
                tapped = true;
                logic.m_TouchObj.SendMessage("OnClick");
            }
            return reached != null;
        }, 60f);
        AlertPopup alert = UnityEngine.Object.FindObjectOfType<AlertPopup>();
        if (alert && alert.m_Window.activeSelf) Console.WriteLine("Alert shown: " + alert.m_Text.text);
        Account account = Account.Instance;
        Console.WriteLine("Account: " + account.ID + " " + account.email + (account.isGuest ? " (guest)" : "")
            + ", gold " + account.Gold + ", gem " + account.Gem + ", characters " + account.AllCharactersInfo.Count);
        foreach (CharacterStruct c in account.AllCharactersInfo) Console.WriteLine("  " + c.Name + " " + c.ClassType);
        Console.WriteLine("Scene reached: " + (reached ?? Application.loadedLevelName) + (Global.nextScene != null ? " (next: " + Global.nextScene + ")" : ""));
        return reached != null ? 0 : 1;
    }
}

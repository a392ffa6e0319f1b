// The objects of the Login scene, built as the scene file would hold them (the Unity player's part).
using System;
using UnityEngine;

public static class SceneObjects
{
    /// <summary>A scene object with its components, inactive until the whole scene is built.</summary>
    public static GameObject Object(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent;
        foreach (Type t in components) go.AddComponent(t.Name);
        return go;
    }

    static GameObject Button(string name, Transform parent, EventDelegate.Callback onClick)
    {
        GameObject go = Object(name, parent, typeof(UIButton));
        EventDelegate.Add(go.GetComponent<UIButton>().onClick, onClick);
        go.SetActive(true);
        return go;
    }

    /// <summary>The alert popup every scene holds: a window with its text and OK / Yes / No / Cancel buttons.</summary>
    public static AlertPopup Alert()
    {
        GameObject root = Object("Alert", null, typeof(AlertPopup));
        AlertPopup popup = root.GetComponent<AlertPopup>();
        popup.m_Window = Object("Window", root.transform);
        popup.m_Window.SetActive(true);
        popup.m_Text = Object("Text", popup.m_Window.transform, typeof(UILabel)).GetComponent<UILabel>();
        popup.m_Text.gameObject.SetActive(true);
        popup.m_OkButton = Button("OK", popup.m_Window.transform, popup.OnOk);
        popup.m_YesButton = Button("Yes", popup.m_Window.transform, popup.OnYes);
        popup.m_NoButton = Button("No", popup.m_Window.transform, popup.OnNo);
        popup.m_CancelButton = Button("Cancel", popup.m_Window.transform, popup.OnCancel);
        return popup;
    }

    /// <summary>The LoadingHUD: a label child that showHUD/hideHUD turn on and off.</summary>
    public static LoadingHUD LoadingHud()
    {
        GameObject root = Object("LoadingHUD", null, typeof(LoadingHUD));
        LoadingHUD hud = root.GetComponent<LoadingHUD>();
        hud.label = Object("Label", root.transform, typeof(UILabel)).GetComponent<UILabel>();
        return hud;
    }

    /// <summary>The Login scene: ConfigLoader and LoginLogic on one object, the touch-to-start object, the quest-root
    /// prefab, the LoadingHUD, the alert popup and the error reporter. Returns LoginLogic.</summary>
    public static LoginLogic Login()
    {
        GameObject questRoot = Host.MakePrefab(new GameObject("QuestRoot"));
        QuestSystem quests = questRoot.AddComponent<QuestSystem>();
        GameObject banner = new GameObject("QuestBanner");
        banner.transform.parent = questRoot.transform;
        banner.AddComponent<TweenPosition>();
        quests.m_Quest = banner;
        quests.m_Label = banner.AddComponent<UILabel>();

        GameObject logicObj = Object("Login", null, typeof(ConfigLoader), typeof(LoginLogic));
        LoginLogic logic = logicObj.GetComponent<LoginLogic>();
        logic.m_QuestRoot = questRoot;
        logic.m_TouchObj = Object("TouchToStart", logicObj.transform, typeof(UIButton));
        EventDelegate.Add(logic.m_TouchObj.GetComponent<UIButton>().onClick, logic.Next);

        GameObject[] roots = { Alert().gameObject, LoadingHud().gameObject, Object("ErrorReporter", null, typeof(ErrorReporter)), logicObj };
        foreach (GameObject go in roots) go.SetActive(true);
        return logic;
    }
}

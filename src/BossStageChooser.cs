/*
 * Enables the boss stage buttons, whose children are named by stage number, up to one past the
 * highest stage order ModelBossStage reports. A click loads that stage's data and opens the info
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossStageChooser : MonoBehaviour
{
    public BossStageFrame m_Frame;

    Dictionary<int, GameObject> stageGameObject = new Dictionary<int, GameObject>();

    void Start()
    {
        int MaxStage = ModelBossStage.GetMaxStageOrder();
        foreach (Transform item in transform)
        {
            if (item == transform) continue;
            // Each child's name must parse as an integer or int.Parse throws, and a duplicate name
            // throws on Dictionary.Add.
            int stageOrder = int.Parse(item.name);
            if (stageOrder <= MaxStage + 1)
            {
                item.GetComponent<UIButton>().isEnabled = true;
            }
            else
            {
                item.GetComponent<UIButton>().isEnabled = false;
            }

            stageGameObject.Add(stageOrder, item.gameObject);
        }
    }

    public void StageClicked(string stageName)
    {
        int stageInt = int.Parse(stageName);
        ModelBossStage.ReloadBossStageData(stageInt);

        m_Frame.gameObject.SetActive(true);
        m_Frame.PopulateFrameInfo();
    }
}

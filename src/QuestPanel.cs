/*
 * Builds the quest window. On wake it adds one QuestItem row under the same parent for each quest
 * or daily quest that is in progress or completed. It keeps the two kinds in separate lists so
 * each tab can show one set and hide the other. It listens for claim notices from the rows to show
 * the reward popup and forget the claimed row, and it opens on the quest tab.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestPanel : MonoBehaviour {

	public GameObject m_Parent;
	public GameObject m_Prefab;
	[HideInInspector]
	public QuestBtn m_QBtn;
	public QuestClaimReward m_ClaimObject;
	private List<GameObject> m_Quests = new List<GameObject>();
	private List<GameObject> m_DailyQuests = new List<GameObject>();

	private void Awake()
	{
		Messenger.AddListener<string, int, GameObject>(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, DisplayClaimTreasure);
		Messenger.AddListener<MiscItem, GameObject>(Constants.NOTIFICATION_QUEST_CLAIM_MISC, DisplayClaimMisc);
		// Populate player quests
		foreach (Quest quest in ModelQuest.Quests) {
			// Quests in any other state get no row.
			if (quest.State == QuestState.Inprogress || quest.State == QuestState.Completed) {
				GameObject questItemGO = NGUITools.AddChild(m_Parent, m_Prefab);
				questItemGO.GetComponent<QuestItem>().PopulateQuestItem(quest);
				m_Quests.Add(questItemGO);
			}
		}

		// Populate player daily quests
		foreach (DailyQuest quest in ModelDailyQuest.DailyQuests) {
			if (quest.State == DailyQuestState.Inprogress || quest.State == DailyQuestState.Completed) {
				GameObject questItemGO = NGUITools.AddChild(m_Parent, m_Prefab);
				questItemGO.GetComponent<QuestItem>().PopulateDailyQuestItem(quest);
				m_DailyQuests.Add(questItemGO);
			}
		}

		OnQuestClicked();
	}

	private void Start()
	{
		// get claim treasure and disable it
		m_ClaimObject = transform.FindChild("QuestClaimReward").GetComponent<QuestClaimReward>();
		m_ClaimObject.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener<string, int, GameObject>(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, DisplayClaimTreasure);
		Messenger.RemoveListener<MiscItem, GameObject>(Constants.NOTIFICATION_QUEST_CLAIM_MISC, DisplayClaimMisc);
	}

	private void DisplayClaimTreasure(string currency, int value, GameObject qItem)
	{
		m_ClaimObject.gameObject.SetActive(true);
		m_ClaimObject.DisplayTreasure(currency, value);

		// Drops the claimed row from its tab list so later tab switches don't touch the destroyed
		// object.
		if (m_Quests.Contains(qItem)) m_Quests.Remove(qItem);
		if (m_DailyQuests.Contains(qItem)) m_DailyQuests.Remove(qItem);
	}

	private void DisplayClaimMisc(MiscItem misc, GameObject qItem)
	{
		m_ClaimObject.gameObject.SetActive(true);
		m_ClaimObject.DisplayMisc(misc);

		if (m_Quests.Contains(qItem)) m_Quests.Remove(qItem);
		if (m_DailyQuests.Contains(qItem)) m_DailyQuests.Remove(qItem);
	}

	public void OnCloseBtnClicked()
	{
		// perform animation first
		gameObject.GetComponent<TweenAlpha>().PlayReverse();
		// The 0.3 second delay on Destroy leaves the reversed fade time to play.
		m_QBtn.PanelExit();
		// then destory object second
		Destroy(gameObject, 0.3f);
	}

	public void OnQuestClicked()
	{
		// Rows of both kinds share m_Parent, so each tab activates its own list and deactivates
		// the other.
		for (int i = 0; i < m_Quests.Count; i++) {
			m_Quests[i].SetActive(true);
		}
		for (int i = 0; i < m_DailyQuests.Count; i++) {
			m_DailyQuests[i].SetActive(false);
		}

		// Resets the scroll view to its starting position and has the table lay out the visible
		// rows again on its next update.
		m_Parent.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		m_Parent.GetComponent<UITable>().repositionNow = true;
	}

	public void OnDailyQuestClicked()
	{
		for (int i = 0; i < m_Quests.Count; i++) {
			m_Quests[i].SetActive(false);
		}
		for (int i = 0; i < m_DailyQuests.Count; i++) {
			m_DailyQuests[i].SetActive(true);	
		}

		m_Parent.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		m_Parent.GetComponent<UITable>().repositionNow = true;
	}
}

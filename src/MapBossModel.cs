/*
 * Shows its first child model only while the map displays this object's chapter, following the
 * navigator broadcasts.
 */
using UnityEngine;

public class MapBossModel : MonoBehaviour {

	private int m_ChapterIndex;

	private GameObject m_Model;

	// Use this for initialization
	void Start () {
		Messenger.AddListener<int>(Constants.NOTIFICATION_MAP_NAVIGATOR_CLICKED, UpdateDisplay);

		// The parent's name is a 1-based stage order, with ten stages per chapter. Stages 1–10
		// give chapter 0, and stage 21 gives chapter 2.
		m_ChapterIndex = (int.Parse(transform.parent.name) - 1) / 10;
		m_Model = transform.GetChild(0).gameObject;
	}

	void UpdateDisplay(int curChapIndex) {
		if(m_ChapterIndex == curChapIndex) {
			m_Model.SetActive(true);
		}
		else {
			m_Model.SetActive(false);
		}

	}
}

/*
 * Previous and next chapter arrows. A click scrolls the map one 900-unit chapter, then shows or
 * hides this arrow's sprite according to the map's chapter state.
 */
using UnityEngine;

public class MapNavigatorButton : MonoBehaviour {

	public string m_Function;
	public MapChooser m_Map;
	public GameObject m_Sprite;

	void OnClick() {
		if(m_Function == "next") {
			// A negative offset moves to the next chapter in ScrollMap.
			m_Map.ScrollMap(-900);
		}
		else {
			m_Map.ScrollMap(900);
		}

		UpdateDisplay();
	}

	/// <summary>
	/// The "next" arrow shows at Begin or Middle, and the other arrow at End or Middle. OnlyOne
	/// hides both.
	/// </summary>
	public void UpdateDisplay () {
		if(m_Function == "next") {
			if(m_Map.CurrentChapterState == ChapterState.Begin || m_Map.CurrentChapterState == ChapterState.Middle) {
				m_Sprite.SetActive(true);
			}
			else {
				m_Sprite.SetActive(false);
			}
		}
		else {
			if(m_Map.CurrentChapterState == ChapterState.End || m_Map.CurrentChapterState == ChapterState.Middle) {
				m_Sprite.SetActive(true);
			}
			else {
				m_Sprite.SetActive(false);
			}
		}
	}
}

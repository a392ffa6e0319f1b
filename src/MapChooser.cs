/*
 * Builds the stage map. It indexes child village objects by their numeric names, activates those
 * the current character has reached, marks the next one with a flag, and slides the map to the
 * chapter holding it. activeVillages and CharacterSceneData are static, so they outlive the scene.
 * Start first reapplies their old state, then PopulateMapStage rebuilds them from the character's
 * scene modes. Chapters hold ten stages and are 900 units wide. ScrollMap moves one chapter per
 * call and is blocked until FinishScroll runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapChooser : MonoBehaviour {

	/// <summary>
	/// Keyed by each child's integer name, which is read as the stage order starting at 1.
	/// </summary>
	Dictionary<int, GameObject> villageGameObjects = new Dictionary<int, GameObject>();

	public MapStageInfoView m_StageInfo;
	public GameObject m_Flag;
	public GameObject m_TopBtns;

	public Transform m_VillageContainer;
	public UILabel m_TitleLb;

	TweenPosition m_Tween;
	int m_ChapterIndex;
	ChapterState m_CurChapterState;

	public static bool cacheDisplayLoginGift = false;

	/// <summary>
	/// Holds the scene-mode JSON for each stage order, whose "mode_played" value is the star count.
	/// </summary>
	private static Dictionary<int, JSONObject> CharacterSceneData = new Dictionary<int,JSONObject>();

	//list village order display
	private static List<int> activeVillages = new List<int>();

	// Use this for initialization
	void Start () {
		m_Tween = GetComponent<TweenPosition>();

		foreach(Transform child in m_VillageContainer) {
			if(child == m_VillageContainer) continue;
			// Each child name must parse as an int, otherwise int.Parse throws. A duplicate name
			// makes Add throw.
			int ord = int.Parse(child.name);

			child.gameObject.SetActive(false);
			villageGameObjects.Add(ord, child.gameObject);
		}

		// Reapplies the previous visit's state from the statics before PopulateMapStage rebuilds
		// it.
		foreach(int order in activeVillages) {
			villageGameObjects[order].SetActive(true);
			villageGameObjects[order].GetComponent<MapVillageButton>().Enable(true);
			villageGameObjects[order].GetComponent<MapVillageButton>().SetStar((int)CharacterSceneData[order]["mode_played"].f);

			if(order == activeVillages.Count) {
				m_Flag.transform.localPosition = villageGameObjects[activeVillages.Count].transform.localPosition;
				villageGameObjects[activeVillages.Count].GetComponent<MapVillageButton>().Enable(false);
			}
		}

		PopulateMapStage(Account.Instance.CurrentCharacter.CharacterSceneModes);
	}


	public ChapterState CurrentChapterState {
		get { return m_CurChapterState; }
	}

	void PopulateMapStage(JSONObject characterSceneMode) {
		//Deactivate all
		foreach(int order in activeVillages) {
			villageGameObjects[order].SetActive(false);
		}

		activeVillages.Clear();
		CharacterSceneData.Clear();

		foreach(JSONObject jsonmode in characterSceneMode.list) {
			// "scene_order" is a JSON number cast to the int key. A duplicate order makes Add
			// throw.
			int order = (int)jsonmode["scene_order"].f;
			CharacterSceneData.Add(order, jsonmode);
			villageGameObjects[order].SetActive(true);
			villageGameObjects[order].GetComponent<MapVillageButton>().Enable(true);
			villageGameObjects[order].GetComponent<MapVillageButton>().SetStar((int)CharacterSceneData[order]["mode_played"].f);

			activeVillages.Add(order);
		}

		// A tutorial spawns only when three things hold: the story flag is saved for this account,
		// no tutorial is showing, and this class's tutorial for the current stage count was not
		// fully passed. The stage count selects the tutorial data.
		if(PlayerPrefsX.GetBool(Account.Instance.ID + "story", false) == true
		   && Global.tutorialIsDisplayed == false && PlayerPrefsX.GetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType.ToString() + "Tut" + activeVillages.Count +"-passAllSavingPoint", false) == false) {

			if(activeVillages.Count == 1 
			   || activeVillages.Count == 2 
			   || activeVillages.Count == 3 
			   || activeVillages.Count == 4 
			   || activeVillages.Count == 7 
			   || activeVillages.Count == 8 
			   
			   	|| activeVillages.Count == 36
			   	|| activeVillages.Count == 37
			   
			   || activeVillages.Count == 42
			   || activeVillages.Count == 43
			   
			   ) {

				GameObject tut = Instantiate(Resources.Load("Prefabs/Tutorial")) as GameObject;
				tut.GetComponent<TutDataLoader>().SetTutDataIndex(activeVillages.Count);
				
				// Set whenever a tutorial spawns, which keeps the login gift from showing over it.
				cacheDisplayLoginGift = true;
			}
		}

		//Only display if it is not tutorial.
		if(Account.Instance.canReceiveLoginGift && !MapChooser.cacheDisplayLoginGift) {
			MonoSingleton<MapScene>.Instance.DisplayLoginGift();
		}

		// When every configured stage is unlocked, the flag sits on the last one. It is clamped to
		// the highest child order when there are fewer children than stages.
		if(activeVillages.Count == ModelScene.AllSceneConfigs.Count) {
			if(villageGameObjects.Count >= activeVillages.Count) {
				m_Flag.transform.localPosition = villageGameObjects[activeVillages.Count].transform.localPosition;
				villageGameObjects[activeVillages.Count].GetComponent<MapVillageButton>().Enable(false);
			}
			else {
				m_Flag.transform.localPosition = villageGameObjects[villageGameObjects.Count].transform.localPosition;
				villageGameObjects[villageGameObjects.Count].GetComponent<MapVillageButton>().Enable(false);

			}
		}
		else {
			// Otherwise the stage after the reached ones is opened, flagged, and stored with 0
			// stars so it counts as active. Example: with orders 1–3 active, stage 4 opens and
			// Count becomes 4.
			if(villageGameObjects.Count >= activeVillages.Count + 1) {
				//Active
				villageGameObjects[activeVillages.Count + 1].SetActive(true);

				//Display flag
				m_Flag.transform.localPosition = villageGameObjects[activeVillages.Count + 1].transform.localPosition;
				villageGameObjects[activeVillages.Count + 1].GetComponent<MapVillageButton>().Enable(false);
				
				CharacterSceneData[activeVillages.Count + 1] = JSONObject.Create("{\"mode_played\":0}");
				activeVillages.Add(activeVillages.Count + 1);

			}
			else {
				// When there is no child for the next stage, the flag goes to the highest-numbered
				// child.
				m_Flag.transform.localPosition = villageGameObjects[villageGameObjects.Count].transform.localPosition;
				villageGameObjects[villageGameObjects.Count].GetComponent<MapVillageButton>().Enable(false);
				
				// Counted once: with every child unlocked it is active already.
				if(!activeVillages.Contains(villageGameObjects.Count))
					activeVillages.Add(villageGameObjects.Count);
			}
		}

		// Count now names the flagged stage, which decides the chapter.
		CenterMap(villageGameObjects[activeVillages.Count]);
		// A new player, with only the unplayed first stage, sees no top buttons.
		if(CharacterSceneData[1]["mode_played"].f == 0 && activeVillages.Count == 1) {
			m_TopBtns.SetActive(false);
		}
		else {
			m_TopBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Reached through SendMessage from MapVillageButton with its parsed name. It copies the star
	/// count into the summary before showing the info panel.
	/// </summary>
	void VillageClicked(int order) {
		SceneSummaryData ssd = ModelScene.GetSceneSummary(order);
		ssd.ModePlayed = (int)CharacterSceneData[order]["mode_played"].f;
		m_StageInfo.DisplayStageInfo(ssd);
	}

	void CenterMap(GameObject maxStage) {
		// Example: 23 active stages give chapter 2, the title "chapter 3", and a tween to 1800
		// units left of the current position.
		m_ChapterIndex = (activeVillages.Count - 1) / 10;
		m_TitleLb.text = Localization.Get("chapter") + " " + (m_ChapterIndex + 1).ToString();
		m_Tween.from = transform.localPosition;
		m_Tween.to = transform.localPosition + new Vector3(-900 * m_ChapterIndex, 0.0f, 0.0f);
		m_Tween.ResetToBeginning();
		m_Tween.PlayForward();
		// A lone first chapter is OnlyOne. Otherwise the view starts on the last reached chapter,
		// End.
		if(m_ChapterIndex == 0) {
			m_CurChapterState = ChapterState.OnlyOne;
		}
		else {
			m_CurChapterState = ChapterState.End;
		}

		// After a quarter second, the boss models are told the chapter so they switch to it.
		StartCoroutine(HideBossModel());
	}

	bool isScrolling = false;
	/// <summary>
	/// A negative offset moves to the next chapter and a positive one to the previous, each bounded
	/// by the chapters reached. A blocked move returns without tweening. The tween is relative, so
	/// callers pass ±900, one chapter width.
	/// </summary>
	public void ScrollMap(float offset) {
		if(!isScrolling) {
			if(offset < 0 && m_ChapterIndex < ((activeVillages.Count - 1) / 10)) {
				m_ChapterIndex += 1;
			}
			else if(offset > 0 && m_ChapterIndex > 0) {
				m_ChapterIndex -= 1;
			}
			else return;
			
			isScrolling = true;
			// The flag is hidden during a scroll and shown again only on reaching the last
			// chapter.
			m_Flag.SetActive(false);
			Messenger.Broadcast<int>(Constants.NOTIFICATION_MAP_NAVIGATOR_CLICKED, m_ChapterIndex);
			
			// With OnlyOne, the bounds above already stop every move, so this state never changes.
			if(m_CurChapterState != ChapterState.OnlyOne) {
				if(m_ChapterIndex == ((activeVillages.Count - 1) / 10)) {
					m_CurChapterState = ChapterState.End;
					m_Flag.SetActive(true);
				}
				else if(m_ChapterIndex == 0) {
					m_CurChapterState = ChapterState.Begin;
				}
				else {
					m_CurChapterState = ChapterState.Middle;
				}
			}
			
			m_TitleLb.text = Localization.Get("chapter") + " " + (m_ChapterIndex + 1).ToString();
			m_Tween.from = transform.localPosition;
			m_Tween.to = transform.localPosition + new Vector3(offset, 0.0f, 0.0f);
			m_Tween.ResetToBeginning();
			m_Tween.PlayForward();
		}
	}

	public void FinishScroll() {
		// Until this is called after a scroll, ScrollMap ignores every call.
		isScrolling = false;
	}

	IEnumerator HideBossModel() {
		yield return new WaitForSeconds(0.25f);
		Messenger.Broadcast<int>(Constants.NOTIFICATION_MAP_NAVIGATOR_CLICKED, m_ChapterIndex);
	}
}

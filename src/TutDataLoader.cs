/*
 * Runs a click-driven tutorial for the current character's class, loaded from a JSON resource.
 * SetTutDataIndex picks a stage, resumes from a saved point and shows its first script. After
 * that, every click passes through OnClick. OnClick either finishes the typing text, switches to
 * an arrow that points at a target, waits for that target to be clicked, or moves on to the next
 * script. Save points and completion flags are kept in PlayerPrefsX under keys built from the
 * account ID, the class and the stage.
 */
using UnityEngine;
using System.Collections;

public class TutDataLoader : MonoBehaviour {

	public GameObject m_Warrior, m_Witch, m_Taoist, m_Veto, m_Tete, m_Dote, m_Manu, m_Soda, m_Kos, m_Moto, m_Collider, m_InnerCollider, m_Arrow, m_Frame;
	private GameObject m_Player;
	public UILabel m_Label;
	/// <summary>
	/// Reference UI size; positions in the tutorial data are authored for 1280x720.
	/// </summary>
	private float originWidth = 1280f, originHeight = 720f;
	private Vector3 m_CenterPoint;
	private JSONObject m_TutData, m_CurrentTutData;
	private int m_ScriptIndex;
	private bool m_isRunning;
	private string m_curText, m_clickedObjName;
	private int index;
	private float heightRatio;
	private JSONObject arrowObject;
	private int mTutLevel;
	
	void Awake () {
		Global.tutorialIsDisplayed = true;
		// Converts screen pixels to 720-high UI units, e.g. a 1080-pixel-high screen gives about
		// 0.667.
		heightRatio = originHeight / Camera.allCameras[0].pixelHeight;
		switch (Account.Instance.CurrentCharacter.ClassType) {
			case CharacterClassType.WARRIOR: m_Player = m_Warrior; break;
			case CharacterClassType.WITCH: m_Player = m_Witch; break;
			case CharacterClassType.TAOIST: m_Player = m_Taoist; break;
		}
		TextAsset tutJSON = Resources.Load("Others/tutorial-" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower()) as TextAsset;
		m_TutData = new JSONObject(tutJSON.text);
		// Screen centre in UI units, with y negative because UI positions here run downward from
		// the top.
		m_CenterPoint = new Vector3(Camera.allCameras[0].pixelWidth * heightRatio / 2, -originHeight / 2);
		// Routing every UI event to this object makes each click anywhere reach OnClick.
		UICamera.genericEventHandler = gameObject;
		// The tutorial survives scene loads until it destroys itself.
		DontDestroyOnLoad(gameObject);
		StartCoroutine(RunningText());
	}

	/// <summary>
	/// Finds the entry whose "stage" equals level. When none matches, the data is cleared, and the
	/// next OnClick ends the tutorial.
	/// </summary>
	public void SetTutDataIndex (int level) {
		foreach (JSONObject tut in m_TutData.list) {
			if (tut["stage"].f == level) {
				m_CurrentTutData = tut;
				mTutLevel = level;
				
				if (m_CurrentTutData.HasField("require-pass-next-stage")) {
					PlayerPrefsX.SetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType.ToString() + "tutRequireComplete" + mTutLevel, true);
				}
				StartFromSavePoint();
				// Clicks once so the first script shows straight away.
				OnClick();
				return;
			}
		}
		Debug.LogWarning("Cannot found tut");
		m_CurrentTutData = null;
	}
	
	/// <summary>
	/// Save index 0 means start from the beginning. Otherwise the index is advanced to the script
	/// whose "start-save-point" matches.
	/// </summary>
	void StartFromSavePoint () {
		int saveIndex = PlayerPrefsX.GetInt(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType + "Tut" + mTutLevel + "-save", 0);
		if (saveIndex == 0) {
			return;
		}
		// The post-increment starts the check at index 1. When nothing matches, the index ends at
		// Count: with 3 scripts it stops at 3, and the tutorial finishes on the next click.
		while (m_ScriptIndex++ < m_CurrentTutData["scripts"].Count-1) {
			if (m_CurrentTutData["scripts"][m_ScriptIndex].HasField("start-save-point") && (int)m_CurrentTutData["scripts"][m_ScriptIndex]["start-save-point"].f == saveIndex) {
				break;
			}
		}
	}

	/// <summary>
	/// Handles clicks in priority order: no data ends the tutorial, running text is completed, a
	/// pending arrow is shown, clicks off the arrow target are ignored, finished scripts end the
	/// tutorial, and otherwise the next script is shown.
	/// </summary>
	void OnClick() {
		if (m_CurrentTutData == null) {
			Global.tutorialIsDisplayed = false;
			Destroy(gameObject);
			return;
		}
		if (m_isRunning) {
			m_isRunning = false;
			m_Label.text = m_curText;
			return;
		}
		// A script with an "object" first hides the dialog and points the arrow at the target. The
		// inner collider is switched off to mark that waiting state.
		if (arrowObject != null) {
			m_InnerCollider.SetActive(false);
			m_Arrow.SetActive(true);
			m_Collider.transform.localPosition = CalculateTargetPosition(arrowObject);
			ShowArrow();
			if (arrowObject.HasField("name")) {
				m_clickedObjName = arrowObject["name"].str;
			}
			m_Player.SetActive(false);
			m_Tete.SetActive(false);
			m_Veto.SetActive(false);
			m_Dote.SetActive(false);
			m_Manu.SetActive(false);
			m_Soda.SetActive(false);
			m_Kos.SetActive(false);
			m_Moto.SetActive(false);
			m_Label.gameObject.SetActive(false);
			m_Frame.SetActive(false);
			arrowObject = null;
			return;
		}
		if (!m_InnerCollider.activeSelf) {
			// While the arrow is shown, clicks on "Outter" or on anything other than the named
			// target are ignored.
			if (UICamera.hoveredObject != null && UICamera.hoveredObject.name == "Outter") {
				return;
			}
			if (m_clickedObjName != null && (UICamera.hoveredObject == null || m_clickedObjName != UICamera.hoveredObject.name)) {
				return;
			}
			m_clickedObjName = null;
		}
		if (m_ScriptIndex >= m_CurrentTutData["scripts"].Count) {
			// Any exception raised while finishing is swallowed, and the method returns as usual.
			try {
				if (Account.Instance.canReceiveLoginGift && MapChooser.cacheDisplayLoginGift) {
					MonoSingleton<MapScene>.Instance.DisplayLoginGift();
				}
				MapChooser.cacheDisplayLoginGift = false;
				Global.tutorialIsDisplayed = false;
				Destroy(gameObject);
				// Completion is recorded only when the stage's require-complete flag was not set.
				if (!PlayerPrefsX.GetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType.ToString() + "tutRequireComplete" + mTutLevel)) {
					PlayerPrefsX.SetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType + "Tut" + mTutLevel + "-passAllSavingPoint", true);
				}
			} catch (System.Exception) {	
			}
			return;
		}
		NextScript();
	}
	
	/// <summary>
	/// Shows only the speaker named in "class". "Player" shows the class model and prints the
	/// character's name.
	/// </summary>
	void NextScript() {
		JSONObject script = m_CurrentTutData["scripts"][m_ScriptIndex];
		arrowObject = script["object"];
		m_Arrow.SetActive(false);
		m_InnerCollider.SetActive(true);
		string name = script["class"].str;
		switch (name) {
			
			case "Veto": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(true); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(false); break;
			case "Tete": m_Player.SetActive(false); m_Tete.SetActive(true); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(false); break;
			case "Player": m_Player.SetActive(true); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(false); name = Account.Instance.CurrentCharacter.Name; break;
			case "Dote": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(true); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(false); break;
			case "Manu": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(true); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(false); break;
			case "Soda": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(true); m_Kos.SetActive(false); m_Moto.SetActive(false); break;
			case "Kos": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(true); m_Moto.SetActive(false); break;
			case "Moto": m_Player.SetActive(false); m_Tete.SetActive(false); m_Veto.SetActive(false); m_Dote.SetActive(false); m_Manu.SetActive(false); m_Soda.SetActive(false); m_Kos.SetActive(false); m_Moto.SetActive(true); break;
		
		}
		m_Label.gameObject.SetActive(true);
		m_Frame.SetActive(true);
		m_isRunning = true;
		// Text is chosen by the language code from Localization.Get("lang"). Typing starts after
		// the name prefix, because index is set to the prefix length.
		m_curText = "[00b4ff]" + name + "[-]: " + script["text"][Localization.Get("lang")].str;
		m_Label.text = "[00b4ff]" + name + "[-]: ";
		index = m_Label.text.Length;
		// When this is the last script with "save", the stage is marked as passed. Otherwise this
		// script's save value becomes the resume point.
		if (script.HasField("save")) {
			int tempIndex = m_ScriptIndex;
			while (++tempIndex < m_CurrentTutData["scripts"].Count) {
				if (m_CurrentTutData["scripts"][tempIndex].HasField("save")) {
					break;
				}
			}
			if (tempIndex >= m_CurrentTutData["scripts"].Count && !PlayerPrefsX.GetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType.ToString() + "tutRequireComplete" + mTutLevel)) {
				PlayerPrefsX.SetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType + "Tut" + mTutLevel + "-passAllSavingPoint", true);
			} else {
				PlayerPrefsX.SetInt(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType + "Tut" + mTutLevel + "-save", (int)script["save"].f);
			}
		}
		m_ScriptIndex++;
	}
	
	/// <summary>
	/// Reveals one more character every 0.04 seconds, and stops once the label matches the full
	/// text.
	/// </summary>
	private IEnumerator RunningText() {
		while(true) {
			yield return new WaitForSeconds(0.04f);
			if(m_isRunning) {
				if (m_Label.text == m_curText) {
					index = 0;
					m_isRunning = false;
				} else {
					m_Label.text = m_curText.Substring(0, index++);
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps x for left anchors. Centre and right anchors are shifted by how far the screen's width
	/// in UI units differs from 1280. For example, 2400x1080 gives a width of 1600, so a centre
	/// anchor adds 160 to x.
	/// </summary>
	private Vector2 CalculateTargetPosition(JSONObject pObject) {
		Vector2 position = JSONTemplates.ToVector2(pObject["position"]);
		switch (pObject["anchor"].str) {
			case "TopLeft":
			case "Left":
			case "BotLeft":
				return position;
			case "TopCenter":
			case "Center":
			case "BotCenter":
				return position - new Vector2(originWidth / 2 - Camera.allCameras[0].pixelWidth * heightRatio / 2, 0);
			case "TopRight":
			case "Right":
			case "BotRight":
				return position - new Vector2(originWidth - Camera.allCameras[0].pixelWidth * heightRatio, 0);
			default:
				Debug.LogWarning("Invalid Anchor");
				return Vector2.zero;
		}
	}
	
	/// <summary>
	/// Rotates the arrow along the line from the target to the screen centre, then places it 115
	/// units from the target towards the centre, offset by m_CenterPoint.
	/// </summary>
	void ShowArrow() {
		var toCentre = m_CenterPoint - m_Collider.transform.localPosition;
		m_Arrow.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(toCentre.y, toCentre.x) * 180 / Mathf.PI + 90);
		m_Arrow.transform.localPosition = m_Collider.transform.localPosition + (toCentre.normalized * 115) - m_CenterPoint;
	}
}

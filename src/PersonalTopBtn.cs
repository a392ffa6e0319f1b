/*
 * Handles a top tab button on the personal screen. At start it shows its exclamation from
 * PlayerPrefs flags, and if it matches the static SelectedBtnName it clicks itself one frame
 * later. A click clears its flag, reloads the shop, bag and skill views, and selects the default
 * tab.
 */
using UnityEngine;
using System.Collections;

class PersonalTopBtn : MonoBehaviour {
    public string m_btnName;
    public UIToggle m_BtnSelected;
	public UIToggle m_DefaultTab;
    public GameObject m_ShopPanel;
    public GameObject m_bagPanel;
    public GameObject m_SkillPanel;
	public static string SelectedBtnName = string.Empty;
	private Transform exclamation;
	
    void Start () {
		exclamation = transform.FindChild("exclamation");
		if(exclamation != null){
			// Bag and skill flags are keyed by CharacterID, while the shop flag is shared by all
			// characters.
			if((m_btnName == "bag" && PlayerPrefsX.GetBool("hasNewItem-" + Account.Instance.CurrentCharacter.CharacterID, false))
				|| (m_btnName == "skill" && PlayerPrefsX.GetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false))
				|| (m_btnName == "shop" && PlayerPrefsX.GetBool("noti-shop", false))){
				exclamation.gameObject.SetActive(true);
			}
		}
        if ( m_btnName == SelectedBtnName) {
            StartCoroutine(DisplaySelectedPanel());
        }
    }

    void OnClick() {
		if(exclamation != null){
			exclamation.gameObject.SetActive(false);
			if(m_btnName == "bag"){
				PlayerPrefsX.SetBool("hasNewItem-" + Account.Instance.CurrentCharacter.CharacterID, false);
			}
			if(m_btnName == "shop"){
				PlayerPrefsX.SetBool("noti-shop", false);
			}
		}
        // Every click reloads all three views, whichever button this is, each after the next fixed
        // update.
        StartCoroutine(bagOnClick());
        StartCoroutine(shopClick());
        StartCoroutine(skillActiveTabClick());
		StartCoroutine(SetToDefaultTab());
    }
	
	IEnumerator shopClick(){
		yield return new WaitForFixedUpdate();
		MonoSingleton<ShopSys>.Instance.LoadShop();
	}

    IEnumerator bagOnClick(){
        yield return new WaitForFixedUpdate();
        MonoSingleton<BagSys>.Instance.LoadBagItems();
    }

    IEnumerator skillActiveTabClick(){
        yield return new WaitForFixedUpdate();
        // Clicking passive and then active leaves the active skill tab selected.
        m_SkillPanel.GetComponent<SkillsSys>().m_PassiveTab.GetComponent<TabSkillButton>().OnClick();
        m_SkillPanel.GetComponent<SkillsSys>().m_ActiveTab.GetComponent<TabSkillButton>().OnClick();
		// The skill flag is cleared only after the skill tabs reload, not in OnClick.
		if(exclamation != null && m_btnName == "skill"){
			PlayerPrefsX.SetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false);
		}
    }
	
	IEnumerator DisplaySelectedPanel(){
		m_BtnSelected.startsActive = true;
		yield return null;
		OnClick();
	}
	
	IEnumerator SetToDefaultTab(){
		yield return null;
		if(m_DefaultTab != null){
			m_DefaultTab.value = true;	
		}
	}
}

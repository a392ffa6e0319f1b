/*
 * Plays the box-opening reveal. Each Display method spawns a new unbox card, sets its sprite,
 * background and coloured name, and starts the scale and alpha tweens plus a timed effect.
 * StartGenerator clears the earlier results and lowers the scroll panel depth for a run of
 * reveals. DoneGenerator restores that depth and the exit button. When the run has more than one
 * reveal, each finished card moves into the scroll table under a name from a countdown.
 */
using UnityEngine;
using System.Collections;

public class OpenBoxPanel : MonoSingleton<OpenBoxPanel> {
	public GameObject m_ScrollParent;
	public GameObject m_ObjectUnbox;
	public GameObject m_BtnExit;
	public Transform m_Eff;
	public AudioClip m_AudioUnbox1;
	public AudioClip m_AudioUnbox2;
	public TweenRotation m_CameraTween;
	
	private Transform m_Unbox;
	private UILabel m_LbName;
	private UISprite m_Bg;
	private TweenScale m_TweenScale;
	private TweenRotation m_TweenRot;
	private TweenAlpha m_TweenAlpha;
	private bool isDone;
	private int m_Amount;
	/// <summary>
	/// Name for the next card filed in the table. It starts at amount minus one and drops by one
	/// per card.
	/// </summary>
	private int m_Order;
	
	public void DisplayTreasure(string currency, int value){
		ResetFromBeginning();
		m_Unbox.GetComponent<UISprite>().spriteName = "Consume/" + currency + "pack";
		m_Bg.spriteName = "Layout/bg-item-uncommon";
		if(currency == "gold"){
			// The brackets are NGUI colour markup; any currency other than gold is labelled as
			// gems.
			m_LbName.text = "[ffff00]" + value + " " + Localization.Get("Gold") + "[-]";
		}else{
			m_LbName.text = "[00ffff]" + value + " " + Localization.Get("Gem") + "[-]";
		}
	}
	
	public void DisplayMaterial(MiscItem mid){
		ResetFromBeginning();
		m_Unbox.GetComponent<UISprite>().spriteName = "Consume/Material/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
		m_Bg.spriteName = "Layout/bg-item-uncommon";
		m_LbName.text = "[00e32b]" + mid.Name + "[-]";
	}
	
	public void DisplaySoulStone(MiscItem mid){
		ResetFromBeginning();
		m_Unbox.GetComponent<UISprite>().spriteName = "Consume/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
		m_Bg.spriteName = "Layout/bg-item-uncommon";
		m_LbName.text = "[00e32b]" + mid.Name + "[-]";
	}
	
	public void DisplayItem(Item ipd){
		ResetFromBeginning();
		m_Unbox.GetComponent<UISprite>().spriteName = "Equip/" + ipd.data.Type + "/" + ipd.data.Name.ConvertName();
		string quality = ipd.Star.ConvertStarToRarityNoColor().ConvertName();
		// Trash quality uses the plain background; any other quality q gives Layout/bg-item-q.
		m_Bg.spriteName = "Layout/bg-item" + (quality == "trash" ? string.Empty : ("-" + quality));
		m_LbName.text = ipd.data.Name.DisplayNameWithRarity(ipd.Star);
	}
	
	public void DisplayAvatar(AvatarItem avt){
		ResetFromBeginning();
		m_Unbox.GetComponent<UISprite>().spriteName = "Equip/avatar/" + Account.Instance.CurrentCharacter.ClassType.ToString().ConvertName() + "/" + avt.SpriteName;
		m_Bg.spriteName = "Layout/bg-item-legend";
		m_LbName.text = avt.Name.DisplayNameWithColor(6);
	}
	
	public void StartGenerator(int amount){
		m_Amount = amount;
		m_Order = amount - 1;
		m_BtnExit.SetActive(false);
		// Depth drops by 4 here and rises by 4 in DoneGenerator, so each StartGenerator must be
		// paired with exactly one DoneGenerator.
		m_ScrollParent.transform.parent.GetComponent<UIPanel>().depth -= 4;
		for (int i = m_ScrollParent.transform.childCount - 1; i >= 0; i--){
			NGUITools.Destroy(m_ScrollParent.transform.GetChild(i).gameObject);
		}
		if(m_Unbox != null){
			NGUITools.Destroy(m_Unbox.gameObject);
		}
	}
	
	public void DoneGenerator(){
		m_BtnExit.SetActive(true);
		m_ScrollParent.transform.parent.GetComponent<UIPanel>().depth += 4;
	}
	
	private void ResetFromBeginning(){
		// Every display makes a new card. A lone reveal stays under this panel until the next
		// StartGenerator removes it.
		m_Unbox = NGUITools.AddChild(gameObject, m_ObjectUnbox).transform;
		m_Unbox.localScale = Vector3.one;
		m_Unbox.localPosition = new Vector3(0, 120, 0);
		m_LbName = m_Unbox.FindChild("lb-name").GetComponent<UILabel>();
		m_Bg = m_Unbox.FindChild("bg").GetComponent<UISprite>();
		audio.PlayOneShot(m_AudioUnbox1);
		m_TweenScale = m_Unbox.GetComponent<TweenScale>();
		m_TweenAlpha = m_Unbox.GetComponent<TweenAlpha>();
		m_TweenScale.ResetToBeginning();
		m_TweenAlpha.ResetToBeginning();
		m_TweenScale.PlayForward();
		m_TweenAlpha.PlayForward();
		
		StartCoroutine(RunEffect());
	}
	
	private IEnumerator RunEffect(){
		yield return new WaitForSeconds(.5f);
		audio.PlayOneShot(m_AudioUnbox2);
		m_Eff.GetComponent<ParticleSystem>().Play();
		UICamera.mainCamera.transform.rotation = Quaternion.identity;
		m_CameraTween.enabled = true;
		m_CameraTween.ResetToBeginning();
		m_CameraTween.PlayForward();
		
		yield return new WaitForSeconds(.5f);
		isDone = true;
		// With amount 3 the cards are named 2, 1 and 0 in reveal order. A lone reveal is left
		// where it was shown.
		if(m_Amount > 1){
			m_Unbox.name = m_Order + string.Empty;
			m_Unbox.parent = m_ScrollParent.transform;	
			m_Unbox.localPosition = Vector3.zero;
			m_Order--;
			// Depth drops by 2 on the card and on each child, so filed cards draw behind the next
			// reveal.
			m_Unbox.GetComponent<UIWidget>().depth -= 2;
			foreach(Transform child in m_Unbox){
				child.GetComponent<UIWidget>().depth -= 2;
			}
			m_ScrollParent.GetComponent<UITable>().repositionNow = true;
		}
	}
}

/*
 * Shows details for one shop box. Every time it is enabled, it fills the preview, description, x1
 * and x10 prices, currency icons and any event sale percentages from m_Box, so m_Box must be set
 * before the object is enabled. A reset-time notice for the same box refreshes the free-open
 * state.
 */
using UnityEngine;

public class ShopBoxInfo : MonoBehaviour {
	public UISprite m_IconCurrency1;
	public UISprite m_IconCurrency10;
	public UILabel m_LbCurrency1;
	public UILabel m_LbCurrency10;
	public UILabel m_LbSaleOff1;
	public UILabel m_LbSaleOff10;
	public UILabel m_LbDescription;
	
	public ShopBoxView m_ViewBox;
	public BoxGoodView[] m_Goods;

	[HideInInspector]
	public MiscItem m_Box;

	private void Awake()
	{
		Messenger.AddListener<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, ResetLabel);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, ResetLabel);
	}
	
	private void OnEnable()
	{
		m_ViewBox.SetBoxData(m_Box, -1);
		m_ViewBox.gameObject.SetActive(true);

		m_LbDescription.text = m_Box.Description;
		
		m_IconCurrency1.spriteName = "Layout/" + m_Box.Currency;
		m_IconCurrency10.spriteName = "Layout/" + m_Box.Currency;
		
		// Currency color
		if (m_Box.Currency == "gold") {
			m_LbCurrency1.text = "[ffff00]" + m_Box.Price + "[-]";
			m_LbCurrency10.text = "[ffff00]" + m_Box.PriceX10 + "[-]";
		} else if (m_Box.Currency == "gem") {
			m_LbCurrency1.text = "[00ffea]" + m_Box.Price + "[-]";
			m_LbCurrency10.text = "[00ffea]" + m_Box.PriceX10 + "[-]";
		} else if (m_Box.Currency == "honor") {
			m_LbCurrency1.text = "[ff8f38]" + m_Box.Price + "[-]";
			m_LbCurrency10.text = "[ff8f38]" + m_Box.PriceX10 + "[-]";
		}
		
		// The single-open price reads Free only when FreeIn is 0 and TotalFree is 0 or less or
		// differs from OpenedFree, e.g. TotalFree 3 with OpenedFree 3 keeps the price.
		if (m_Box.FreeIn == 0) {
			if (m_Box.TotalFree <= 0 || m_Box.TotalFree != m_Box.OpenedFree) {
				m_LbCurrency1.text = "[ffff00]" + Localization.Get("Free") + "[-]";
			}
		}
		
		if (ModelEvent.EventShop.ContainsKey(m_Box.ID)) {
			m_LbSaleOff1.gameObject.SetActive(true);
			m_LbSaleOff10.gameObject.SetActive(true);
			
			m_LbSaleOff1.text = ModelEvent.EventShop[m_Box.ID].x1SaleOff + "%";
			m_LbSaleOff10.text = ModelEvent.EventShop[m_Box.ID].x10SaleOff + "%";
		} else {
			m_LbSaleOff1.gameObject.SetActive(false);
			m_LbSaleOff10.gameObject.SetActive(false);
		}
	}
	
	public void Exit()
	{
		gameObject.SetActive(false);
	}
	
	public void SetGoods(JSONObject boxJSON)
	{
		int n = 0;
		// Fills preview slots in order and ignores previews beyond the number of slots.
		foreach (JSONObject goodJSON in boxJSON["preview"].list) {
			m_Goods[n].SetGood(goodJSON);
			n++;
			if (n >= m_Goods.Length) break;
		}
	}

	private void ResetLabel(string id, int time)
	{
		// Notices for other boxes are ignored.
		if (id != m_Box.ID) return;

		// A positive time stores the new wait and redraws everything through OnEnable; otherwise
		// only the single price switches to Free.
		if (time > 0) {
			m_Box.FreeIn = time;
			OnEnable();
		} else {
			m_LbCurrency1.text = "[ffff00]" + Localization.Get("Free") + "[-]";
		}
	}
}

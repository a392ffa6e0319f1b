/*
 * Fills one in-app purchase row from a JSON config. A click records the SKU and starts an OpenIAB
 * purchase.
 */
using UnityEngine;

public class PaymentItemUI : MonoBehaviour {
	public UILabel m_GemAmount;
	public UILabel m_Price;
	public UISprite m_Icon;	
	public UILabel m_lbName;
	public UILabel m_FakeGemAmount;
	public UILabel m_LbSale;
	public string SKU;
	
	void OnClick(){
		Debug.LogWarning(SKU);
		PaymentScene.lastSKU = SKU;
		OnePF.OpenIAB.purchaseProduct(SKU, string.Empty);
	}
	
	public void SetValue(JSONObject paymentItemConfig){
		m_FakeGemAmount.text = paymentItemConfig["gem_amount"].f + string.Empty;
		m_lbName.text = paymentItemConfig["name"].str;
		m_Icon.spriteName = "Consume/pack/" + paymentItemConfig["name"].str.Replace(" ", string.Empty).ToLower();
		
		foreach(JSONObject inventory in paymentItemConfig["inventories"].list){
			// The price comes from the inventory whose localization matches the current lang
			// string. If none match, the label keeps its old text; if several match, the last one
			// wins.
			if(inventory["localization"].str == Localization.Get("lang")){
				m_Price.text = inventory["currency"].str + inventory["price"].f;
			}
		}
		SKU = paymentItemConfig["sku"].str;
		m_LbSale.text = "+" + paymentItemConfig["sale"].f + "%";
		// The sale percent is added and the result truncated, so 200 gems at a sale of 50 shows
		// 300.
		m_GemAmount.text = (int)(paymentItemConfig["gem_amount"].f * (1 + paymentItemConfig["sale"].f / 100f)) + string.Empty;
	}
}

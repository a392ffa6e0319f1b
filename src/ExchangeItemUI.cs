/*
 * Fills one exchange offer row from a JSON config, asks the player to confirm on click, then sends
 * the exchange to the server. SetValue must run before any click, since OnClick and Exchange read
 * the stored config and ID.
 */
using UnityEngine;

public class ExchangeItemUI : MonoBehaviour {
	
	public string ID;
	public UILabel NameLb;
	public UISprite Icon;
	public UILabel TargetAmount;
	public UILabel BaseAmount;
	public UISprite TargetCurrency;
	public UISprite BaseCurrency;
	private JSONObject exchangeItemConfig;
	
	public void SetValue(JSONObject exJSON){
		exchangeItemConfig = exJSON;
		ID = exchangeItemConfig["id"].str;
		NameLb.text = exchangeItemConfig["name"].str;
		
		// The icon name is the offer name without spaces and in lower case, so "Gem Pack" becomes
		// Consume/pack/gempack.
		Icon.spriteName = "Consume/pack/" + exchangeItemConfig["name"].str.Replace(" ", string.Empty).ToLower();
		TargetAmount.text = exchangeItemConfig["target_amount"].f + string.Empty;
		BaseAmount.text = exchangeItemConfig["base_amount"].f + string.Empty;
		TargetCurrency.spriteName = "Layout/" + exchangeItemConfig["target_currency"].str;
		BaseCurrency.spriteName = "Layout/" + exchangeItemConfig["base_currency"].str;
	}
	
	void OnClick(){
		Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, "Are you sure to exchange " + exchangeItemConfig["base_amount"].f + " "
			+ exchangeItemConfig["base_currency"].str + " for " + exchangeItemConfig["target_amount"].f + " " + exchangeItemConfig["target_currency"].str,
			(()=>{Exchange();}));
	}
	
	void Exchange(){
		// On a connection error the notice's callback calls Exchange again, so the request repeats
		// each time the player dismisses it.
		MonoSingleton<ServerHelper>.Instance.Exchange(ID, (responeJSON, error) => {
			if(error != null){
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), 
					() => {Exchange();});
			}else if(responeJSON["status"].str != "success"){
				// A non-success status sets ForceStopRequesting and shows the server's errors
				// text; balances stay unchanged.
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, responeJSON["errors"].str);	
			}else{
				// The server sends balances as floats, which are truncated to int before they
				// replace the local values.
				Account.Instance.Gold = (int)responeJSON["gold"].f;
				Account.Instance.Gem = (int)responeJSON["gem"].f;
				Account.Instance.Honor = (int)responeJSON["honor"].f;
				Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
			}
		});
	}
}

/*
 * Currency shop buttons store their function as the payment state. Inside the Payment scene they
 * redisplay its items. Elsewhere they push the current scene on PrevScene and load Payment through
 * Loading.
 */
using UnityEngine;

public class MoneyStatsBtn : MonoBehaviour {

	public string Function;

	void OnSelect() {
		Global.PaymentState = Function;

		if(Application.loadedLevelName == "Payment") {
			MonoSingleton<PaymentScene>.Instance.DisplayItems();
		} else {
			PersonalBackButton.PrevScene.Add(Application.loadedLevelName);
			Global.nextScene = "Payment";
			Global.DestroyLoadingImmediate = false;
			Application.LoadLevelAsync("Loading");
		}
	}
}

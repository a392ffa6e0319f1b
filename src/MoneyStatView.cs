/*
 * Singleton currency bar whose labels show gold, gem, honor and stamina. They refresh at start, on
 * each refresh notification, and once more after a pending load ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoneyStatView : MonoSingleton<MoneyStatView> {

	public UILabel m_LbGold;
	public UILabel m_LbGem;
	public UILabel m_LbHonor;
	public UILabel m_LbEnergy;

	void Start() {
		Messenger.AddListener(Constants.NOTIFICATION_REFRESH_MONEY_STAT, RefreshMoneyStat);
		RefreshMoneyStat();
		
		if(Global.DestroyLoadingImmediate == false) {
			StartCoroutine(ReloadStat());
		}
	}

	void OnDestroy() {
		Messenger.RemoveListener(Constants.NOTIFICATION_REFRESH_MONEY_STAT, RefreshMoneyStat);
	}

	void RefreshMoneyStat() {
		m_LbGold.text = Account.Instance.Gold.ToString();

		m_LbGem.text = Account.Instance.Gem.ToString();
		m_LbHonor.text = Account.Instance.Honor.ToString();

		// Energy is stamina plus bonus over the maximum. Example: 30 + 5 with a max of 40 shows
		// "35/40".
		m_LbEnergy.text = (Account.Instance.CurrentCharacter.Stamina + Account.Instance.CurrentCharacter.BonusStamina) + "/" + MonoSingleton<StaminaSystem>.Instance.MaxStamina();
	}

	IEnumerator ReloadStat() {
		// Polls every fixed step until DestroyLoadingImmediate becomes true, then refreshes once.
		while(Global.DestroyLoadingImmediate == false) {
			yield return new WaitForFixedUpdate();
		}
		RefreshMoneyStat();
	}
}

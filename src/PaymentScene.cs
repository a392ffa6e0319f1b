using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Payment screen: lists the gem packs (bought through the store's billing) and the currency
/// exchanges from the server's GetPaymentItems; Global.PaymentState "payment" shows the packs, any
/// other state the exchanges. A paid pack is credited by the server (BuyPaymentItem: its gems with the sale
/// bonus), whose gem total is shown; a failed or cancelled purchase only tells the player.
/// </summary>
public class PaymentScene : MonoSingleton<PaymentScene> {
	/// <summary>
	/// SKU of the pack whose purchase is under way.
	/// </summary>
	public static string lastSKU;

	public GameObject m_PaymentItemPrefab;
	public GameObject m_PaymentGrid;
	public GameObject m_ExchangeItemPrefab;
	public GameObject m_ExchangeGrid;

	private JSONObject m_PaymentItems;

	void OnEnable() {
		OnePF.OpenIAB.purchaseSucceededEvent += OnPurchaseSucceeded;
		OnePF.OpenIAB.purchaseFailedEvent += OnPurchaseFailed;
	}

	void OnDisable() {
		OnePF.OpenIAB.purchaseSucceededEvent -= OnPurchaseSucceeded;
		OnePF.OpenIAB.purchaseFailedEvent -= OnPurchaseFailed;
	}

	void Start() {
		DisplayItems();
	}

	public void DisplayItems() {
		bool payment = Global.PaymentState == "payment";
		m_PaymentGrid.SetActive(payment);
		m_ExchangeGrid.SetActive(!payment);
		MonoSingleton<ServerHelper>.Instance.GetPaymentItems((requestJSON, error) => {
			// The loading screen that brought us here waits for this answer.
			Global.DestroyLoadingImmediate = true;
			if (error != null) {
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
					DisplayItems();
				});
				return;
			}
			if (requestJSON["status"].str != "success") {
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}
			m_PaymentItems = requestJSON["payment_items"];
			Fill(m_PaymentGrid, m_PaymentItemPrefab, m_PaymentItems, true);
			Fill(m_ExchangeGrid, m_ExchangeItemPrefab, requestJSON["exchanges"], false);
		});
	}

	private void Fill(GameObject grid, GameObject rowPrefab, JSONObject rows, bool payment) {
		List<GameObject> old = new List<GameObject>();
		foreach (Transform child in grid.transform) {
			old.Add(child.gameObject);
		}
		foreach (GameObject row in old) {
			NGUITools.Destroy(row);
		}
		for (int i = 0; i < rows.Count; i++) {
			GameObject row = NGUITools.AddChild(grid, rowPrefab);
			// The grid orders rows by name.
			row.name = i.ToString("000");
			if (payment) {
				row.GetComponent<PaymentItemUI>().SetValue(rows[i]);
			} else {
				row.GetComponent<ExchangeItemUI>().SetValue(rows[i]);
			}
		}
		grid.GetComponent<UIGrid>().repositionNow = true;
	}

	void OnPurchaseSucceeded(string sku) {
		// Only the purchase started here is credited, and only once.
		if (this == null || m_PaymentItems == null || sku != lastSKU) {
			return;
		}
		lastSKU = null;
		foreach (JSONObject pack in m_PaymentItems.list) {
			if (pack["sku"].str == sku) {
				// Same rounding as the pack's label: 100 gems at 15% sale give 115.
				int gems = (int)(pack["gem_amount"].f * (1 + pack["sale"].f / 100f));
				Credit(sku, gems);
				return;
			}
		}
	}

	// The server credits the paid pack and answers the account's gem total, which is shown.
	private void Credit(string sku, int gems) {
		MonoSingleton<ServerHelper>.Instance.BuyPaymentItem(sku, (requestJSON, error) => {
			if (error != null) {
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
					Credit(sku, gems);
				});
				return;
			}
			if (requestJSON["status"].str != "success") {
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}
			Account.Instance.Gem = (int)requestJSON["gem"].f;
			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, "+" + gems + " " + Localization.Get("Gem"));
		});
	}

	void OnPurchaseFailed(string error) {
		if (this == null) {
			return;
		}
		lastSKU = null;
		Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Purchase failed") + ": " + error);
	}
}

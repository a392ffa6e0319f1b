/*
 * Confirms and starts a box purchase of a fixed amount. The click first checks the balance through
 * ShopSys.CheckEnoughMoney. It then shows a yes/no alert, and its callback checks bag space before
 * calling ShopSys.BuyItem.
 */
using UnityEngine;

public class ShopBuyButton : MonoBehaviour
{
    public int amount;

    void OnClick()
    {
        bool isMoneyEnough = ShopSys.Instance.CheckEnoughMoney(amount);

        string alertMessage = string.Empty;
        if (isMoneyEnough)
        {
            if (ShopSys.Instance.m_Box != null)
            {
                // Appends "s" to the box name when more than one is bought. If no box is selected,
                // the confirmation shows an empty message.
                alertMessage = Localization.Get("Are you sure to buy") + " " + amount + " " + (ShopSys.Instance.m_Box.Name + (amount>1?"s":string.Empty)).DisplayMiscName();
            }
            Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, alertMessage, () =>
            {
                // Bag space is checked only after the player confirms, so a full bag ends the flow
                // with a notice and no purchase.
                if (!BagSys.Instance.CanAddItemsToBag())
                {
                    Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Full Bag"));
                    return;
                }
                ShopSys.Instance.BuyItem(amount);
            });
        }
        else
        {
            Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
        }
    }
}

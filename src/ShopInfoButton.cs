/*
 * Opens the info view for the selected slot in the item slot toggle group, checking item data
 * before misc data.
 */
using UnityEngine;

public class ShopInfoButton : MonoBehaviour
{
    void OnClick()
    {
        UIToggle selectedToggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
        if (selectedToggle != null)
        {
            ItemSlotView isv = selectedToggle.GetComponent<ItemSlotView>();
            if (isv.itemData != null)
            {
                ItemInfoView.Instance.SetItemInfo(isv.itemData);
            }
            else if (isv.miscItemData != null)
            {
                ItemInfoView.Instance.SetMiscInfo(isv.miscItemData);
            }
        }
    }
}

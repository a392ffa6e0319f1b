/*
 * Closes its panel by deactivating the button's parent object.
 */
using UnityEngine;

internal class EngagementCloseBtn : MonoBehaviour
{
    void OnClick()
    {
        transform.parent.gameObject.SetActive(false);
    }
}

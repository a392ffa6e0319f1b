/*
 * A button component whose OnClick handler has an empty body.
 */
using UnityEngine;

public class ChaosButton : MonoBehaviour
{
    private void OnClick()
    {
    }
}

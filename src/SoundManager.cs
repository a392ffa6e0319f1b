using UnityEngine;

/// <summary>
/// Empty sound manager stub with no behaviour yet.
/// </summary>
[AddComponentMenu("3War/Manager/SoundManager")]
public class SoundManager : MonoBehaviour
{
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
}

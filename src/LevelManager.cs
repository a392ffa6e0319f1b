using UnityEngine;

/// <summary>
/// Empty level manager stub with no behaviour yet.
/// </summary>
[AddComponentMenu("3War/Manager/LevelManager")]
public class LevelManager : MonoBehaviour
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

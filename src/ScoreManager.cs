using UnityEngine;

/// <summary>
/// Empty score manager stub with no behaviour yet.
/// </summary>
[AddComponentMenu("3War/Manager/ScoreManager")]
public class ScoreManager : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}

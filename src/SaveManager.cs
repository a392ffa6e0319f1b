using UnityEngine;

/// <summary>
/// Empty save manager stub with no behaviour yet.
/// </summary>
[AddComponentMenu("3War/Manager/SaveManager")]
public class SaveManager : MonoBehaviour {
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}

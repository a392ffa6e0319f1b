using UnityEngine;

/// <summary>
/// Empty menu manager stub with no behaviour yet.
/// </summary>
[AddComponentMenu("3War/Manager/MenuManager")]
public class MenuManager : MonoBehaviour {
	// Use this for initialization
	void Start ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}

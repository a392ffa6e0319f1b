/*
 * Turns off the object's UIDragScrollView at start when the tutorial flag is set, so dragging
 * cannot scroll during it.
 */
using UnityEngine;

public class DisableScrollViewIfPlayingTutorial : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		if(Global.tutorialIsDisplayed){
		
			UIDragScrollView _dragScrollView = GetComponent<UIDragScrollView>();
			
			if( _dragScrollView != null){
			
				_dragScrollView.enabled = false;
				
			}
		
		}
	}
}

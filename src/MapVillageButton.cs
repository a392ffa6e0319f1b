/*
 * One stage node on the map. It fills up to three stars for the modes played, shows or hides its
 * star group, and forwards clicks to the map using its numeric name. It shows its arrow when the
 * after-tutorial notification arrives.
 */
using UnityEngine;

public class MapVillageButton : MonoBehaviour {

	UISprite m_Flag;

	Transform m_Arrow;
	UISprite[] m_Stars = new UISprite[3];

	// Use this for initialization
	void Start () {
		m_Flag = GetComponent<UISprite>();
		m_Arrow = transform.FindChild("arrow");
		Messenger.AddListener(Constants.NOTIFICATION_SHOW_ARROW_AFTER_TUT, ShowArrow);

		// Star children are named "1" to "3", and the name minus one picks the array slot.
		foreach(Transform star in transform.FindChild("Stars")) {
			m_Stars[int.Parse(star.name) - 1] = star.GetComponent<UISprite>();
		}
	}

	public void Enable(bool isEnable) {
		// Enable can be called before Unity runs Start, because MapChooser calls it right after
		// activating the object. A null m_Flag shows that Start has not run yet, so it is run here
		// first.
		if(m_Flag == null) {
			Start();
		}

		if(isEnable) {
			transform.FindChild("Stars").gameObject.SetActive(true);
		}
		else {
			transform.FindChild("Stars").gameObject.SetActive(false);
		}
	}

	public void SetStar(int modePlayed) {
		// Stars below modePlayed are filled. Example: modePlayed 2 marks stars 1 and 2 completed
		// and leaves star 3 empty.
		for(int i = 0; i < 3; i++) {
			if(i < modePlayed) {
				m_Stars[i].spriteName = "star-completed";
			}
			else {
				m_Stars[i].spriteName = "star";
			}
		}
	}

	void OnClick() {
		int order = int.Parse(name);
		// Sends the order to the grandparent, where MapChooser's VillageClicked receives it. A
		// missing receiver is not an error.
		transform.parent.parent.gameObject.SendMessage("VillageClicked", order, SendMessageOptions.DontRequireReceiver);
	}

	void ShowArrow()
	{
		if(m_Arrow != null) {
			m_Arrow.gameObject.SetActive(true);
		}
	}
}

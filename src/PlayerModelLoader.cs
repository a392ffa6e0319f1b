/*
 * Spawns the personal-screen character model and its avatar. By default it uses the account's
 * current character; with isCheckInfo set, it uses the class in m_Class and the opponent's avatar.
 * LoadModel replaces any existing model, so calling it again switches models.
 */
using UnityEngine;

public class PlayerModelLoader : MonoSingleton<PlayerModelLoader> {
	public Transform m_PlayerAnchor;
	public Camera m_AnchorCamera;
	public bool isCheckInfo;
	[HideInInspector]
	public string m_Class = "warrior";

	private Transform m_Model;

	void Start(){
		if(m_Model == null){
			LoadModel();
		}
	}
	
	public void LoadModel(){
		if(m_Model != null){
			Destroy(m_Model.gameObject);
		}
		if(!isCheckInfo){
			m_Model = Instantiate(Resources.Load("Prefabs/CharacterPersonal/" + Account.Instance.CurrentCharacter.ClassType.ToString(), typeof(Transform))) as Transform;
		}else{
			m_Model = Instantiate(Resources.Load("Prefabs/CharacterPersonal/" + m_Class, typeof(Transform))) as Transform;
		}
		m_Model.parent = transform;
		
		ReloadAvatar();
		
		// The anchor's viewport point in the anchor camera is mapped back through this object's
		// camera, so the model lines up with the anchor on screen.
		m_Model.position = camera.ViewportToWorldPoint(m_AnchorCamera.WorldToViewportPoint(m_PlayerAnchor.position));
		if(isCheckInfo){
			TweenPosition tp = m_Model.gameObject.AddComponent<TweenPosition>();
			// In check-info mode the model slides in from local x 9 to its placed position over
			// half a second.
			tp.from = new Vector3(9, m_Model.localPosition.y, m_Model.localPosition.z);
			tp.to = m_Model.localPosition;
			tp.duration = .5f;
		}
	}
	
	public void DeleteModel(){
		Destroy(m_Model.gameObject);
	}

	public void ReloadAvatar(){
		if(!isCheckInfo){
			m_Model.GetComponent<PlayerAvatarLoader>().LoadAvatar(Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped);
		}else{
			m_Model.GetComponent<PlayerAvatarLoader>().LoadAvatar(ModelOpponent.Instance.Opponent.Items.CharacterAvatarEquipped);
		}
	}

	public void ReloadAvatar(AvatarItem avt){
		m_Model.GetComponent<PlayerAvatarLoader>().LoadAvatar(avt);
	}

}

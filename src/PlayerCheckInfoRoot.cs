/*
 * Shows an opponent's model and info. Enable activates the panel and, one frame after loading the
 * model, broadcasts the opponent so listening slots, labels and stats switch to it; Disable
 * removes the model first.
 */
using System.Collections;
using UnityEngine;

public class PlayerCheckInfoRoot : MonoSingleton<PlayerCheckInfoRoot>
{
	public PlayerModelLoader m_Model;
	
	public void Enable()
	{
		base.gameObject.SetActive(true);
		StartCoroutine(SetPlayerData());
	}
	
	public void Disable()
	{
		m_Model.DeleteModel();
		base.gameObject.SetActive(false);
	}	
	
	private IEnumerator SetPlayerData()
	{
		m_Model.m_Class = ModelOpponent.Instance.Opponent.ClassType.ToString();
		m_Model.LoadModel();
		yield return null;
		
		Messenger.Broadcast<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, ModelOpponent.Instance.Opponent);
	}
}

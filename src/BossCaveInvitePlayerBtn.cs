/*
 * Button handler for a boss cave invite panel: a click hides the parent panel, then either asks
 * the server for friend allies and broadcasts the reply, or broadcasts a notice to refresh world
 * allies.
 */
using UnityEngine;

public class BossCaveInvitePlayerBtn : MonoBehaviour {

	public string m_btnName;

	void OnClick()
	{
		transform.parent.gameObject.SetActive (false);

		switch (m_btnName) {

		case "friend":
			FindAllies (m_btnName);
			break;

		case "world":

			Messenger.Broadcast (Constants.NOTIFICATION_BOSS_CAVE_UPDATE_WORLD_ALLIES);
			break;
		}
	}

	void FindAllies(string type){

		MonoSingleton<ServerHelper>.Instance.FindAllies(
			Account.Instance.CurrentCharacter.CharacterID,
			type,
			JSONObject.nullJO,
			(JSONObject requestJSON, string error)=>{

				if (error != null)
				{
					// The alert's callback calls FindAllies again with the same type, retrying the
					// request.
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK,
						Localization.Get("Connection to server failed"), () => FindAllies(type));

					return;
				}

			if (requestJSON["status"].str != "success")
			{
				// A non-success status stops further requesting and shows the server's status
				// text.
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE,
					requestJSON["status"].str);
				return;
			}

			transform.parent.gameObject.SetActive (false);

			if (type == "friend") {

				Messenger.Broadcast<JSONObject> (Constants.NOTIFICATION_BOSS_CAVE_UPDATE_FRIEND_ALLIES, requestJSON);
			}
		});
	}
}

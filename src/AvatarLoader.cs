/*
 * Shows the current player's class avatar by picking a sprite named from the lowercased class.
 */
using UnityEngine;

public class AvatarLoader : MonoBehaviour {

    private UISprite m_Avatar;

    void Start() {
        m_Avatar = this.GetComponent<UISprite>();
        m_Avatar.spriteName = "avatar/avatar-" + MonoSingleton<GameScene>.Instance.getPlayer.CharClass.ToString().ToLower();
    }

}

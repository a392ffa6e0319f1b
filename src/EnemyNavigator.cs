using UnityEngine;
using System.Collections;

/// <summary>
/// Each enemy has its own arrow, and all arrows hang under one static parent above the player. The
/// parent is shown only while no enemy is on screen.
/// </summary>
public class EnemyNavigator : MonoBehaviour
{
    public Enemy Target;

	private Transform m_Navigator;
	/// <summary>
	/// The static fields are shared by all navigators and are built by the first OnEnable.
	/// </summary>
	private static Transform m_Player = null;
    private static Transform m_Parent;
    private static Quaternion m_NavQuat;

    /// <summary>
    /// This counts the enemies currently on screen and is shared by every navigator.
    /// </summary>
    private static int m_VisibleEnemies;
    private int VisibleEnemies
    {
        get {return m_VisibleEnemies; }
        set { m_VisibleEnemies = value; }
    }
    private bool m_IsInvisible = true;

    private void OnEnable()
    {
        // to avoid nullpointer
        if (m_Player == null)
        {
            // first thigs to do
            // setup player
            m_Player = GameScene.Instance.getPlayer.m_Transform;

            // setup parent
            m_Parent = new GameObject().transform;
            m_Parent.parent = m_Player;
            m_Parent.localPosition = Vector3.zero;
            m_Parent.SetPositionY(3.5f);

            // setup static vars
            VisibleEnemies = 0;
        }

        // Co not touch this code, 1.5 is fade in time, when the icon fade in change this together with reaching point time
        StartCoroutine(DisplayNavigator(true));

        if (m_Navigator == null)
        {
            // setup Navigator
            m_Navigator = PoolManager.Spawn(GameScene.Instance.m_ENavigator).transform;
            m_Navigator.parent = m_Parent;
            m_Navigator.localPosition = Vector3.zero;

            // setup Navigator rotation
            m_NavQuat = m_Navigator.rotation;
        }

		Target.Navigator = this;
    }

    private void Update()
    {
        if (m_Navigator != null && m_Parent.gameObject.activeSelf && Target.CState != CharState.Dead)
        {
            // rotate navigator to face the target
			m_Navigator.rotation = Quaternion.FromToRotation(m_Player.forward, Target.CurrentPosition - m_Player.localPosition) * m_Player.rotation * m_NavQuat;
        }
    }

    // enemy is visible to player, deactivate navigators
    private void OnBecameVisible()
    {
        // m_IsInvisible makes sure each enemy is counted at most once. Dead enemies never change
        // the count.
        if (m_IsInvisible && Target.CState != CharState.Dead)
        {
            m_IsInvisible = false;
            ++VisibleEnemies;
            StartCoroutine(DisplayNavigator(false));
        }
    }

    // enemy invisible to player, activate navigator
    private void OnBecameInvisible()
    {
        if (!m_IsInvisible && Target.CState != CharState.Dead)
        {
            m_IsInvisible = true;
            --VisibleEnemies;

            // The arrows come back only once no counted enemy remains on screen.
            if (m_Navigator != null && m_VisibleEnemies <= 0)
            {
                m_Parent.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns the arrow to the pool. If the enemy was still counted as on screen, it is uncounted
    /// and the arrows are reshown after the delay.
    /// </summary>
    public void Disable()
    {
        if (m_Navigator != null)
        {
            PoolManager.Despawn(m_Navigator.gameObject);
            m_Navigator = null;
        }

        if(!m_IsInvisible)
        {
            m_IsInvisible = true;        
            --VisibleEnemies;
            StartCoroutine(DisplayNavigator(true));
        }
    }
    // Fade in and out ..
    private IEnumerator DisplayNavigator(bool value)
    {
        if (value == true)
        {
            // The count is checked again after the wait, because another enemy may have come on
            // screen meanwhile.
            yield return new WaitForSeconds(1.5f);
            if(m_VisibleEnemies <= 0)
            {
                m_Parent.gameObject.SetActive(true);
            }
        }
        else
        {
            // The count is checked again after 0.75 s, because the enemy may have left the screen
            // meanwhile.
            yield return new WaitForSeconds(0.75f);
            if(m_VisibleEnemies > 0)
            {
                m_Parent.gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Turns TouchScript touch events into one InputState and a ground position that other scripts
 * poll. The touch callbacks set the state and the start time and position. Update promotes a
 * lasting Single press to Hold and clears the one-frame Slide and Double states. While a press is
 * active, UpdateClickPosition raycasts from the pointer to refresh LastClickPosition. Start
 * subscribes the handlers and OnDestroy removes them.
 */
using System;
using UnityEngine;
using TouchScript;

public enum InputState
{
    Idle,
    Single,
    Hold,
    Slide,
    Double
};

[AddComponentMenu("3War/Manager/InputManager")]
public class InputManager : MonoSingleton<InputManager>
{
	/// <summary>
	/// All three delays are in seconds and are compared against differences of Time.time.
	/// </summary>
	public static readonly float HOLD_DELAY = 0.1f;
	public static readonly float SLIDE_DELAY = 0.5f;
    public static readonly float DOUBLE_CLICK_DELAY = 0.2f;

    private InputState m_clickState;
    private Vector3 m_LastClickPosition;
    private Vector3 m_BeganClickPosition;
    private float m_BeganClickTime;
    private float m_PrevClickTime;

    private void Start()
    {
        // With multi-touch off, the handlers read a single pointer from Input.mousePosition.
        Input.multiTouchEnabled = false;
        TouchManager.shuttingDown = false;

        if (TouchManager.Instance != null)
        {
            TouchManager.Instance.TouchesBegan += OnTouchesBegan;
            TouchManager.Instance.TouchesEnded += OnTouchesEnded;
            TouchManager.Instance.TouchesMoved += OnTouchesMoved;
            TouchManager.Instance.TouchesCancelled += OnTouchesCancelled;
        }
    }

    private void OnDestroy()
    {
        if (TouchManager.Instance != null)
        {
            TouchManager.Instance.TouchesBegan -= OnTouchesBegan;
            TouchManager.Instance.TouchesEnded -= OnTouchesEnded;
            TouchManager.Instance.TouchesMoved -= OnTouchesMoved;
            TouchManager.Instance.TouchesCancelled -= OnTouchesCancelled;
        }

    }

    public InputState ClickState
    {
        get { return m_clickState; }
        set { m_clickState = value; }
    }

    public Vector3 LastClickPosition
    {
        get { return m_LastClickPosition; }
        set { m_LastClickPosition = value; }
    }

	public void Update ()
    {
        // The ground position follows the pointer on every frame a press is active, including the
        // one frame Slide or Double lasts.
        if (m_clickState != InputState.Idle)
        {
            UpdateClickPosition();
        }

        // For example, a press begun at 2.00s becomes Hold on the first frame after 2.10s.
        if (m_clickState == InputState.Single && Time.time - m_BeganClickTime > HOLD_DELAY)
        {
            m_clickState = InputState.Hold;
            UpdateClickPosition();
        }

        // Slide and Double last only until Update next runs, so other scripts see them for at most
        // one frame.
        if ((m_clickState == InputState.Slide) || (m_clickState == InputState.Double))
        {
            m_clickState = InputState.Idle;
        }
	}

    private void OnTouchesBegan(object sender, TouchScript.Events.TouchEventArgs e)
    {
        // A touch over an NGUI widget leaves the state Idle, so the game world ignores it.
        if (UICamera.hoveredObject == null)
        {
            m_BeganClickPosition = Input.mousePosition;
            m_clickState = InputState.Single;
            m_BeganClickTime = Time.time;
        }
    }
    private void OnTouchesMoved(object sender, TouchScript.Events.TouchEventArgs e) { }
    /// <summary>
    /// A touch that began over a widget (still Idle) ends as it began. Ended resets to Idle first;
    /// a later check may still upgrade it to Slide or Double, and Double wins when both hold.
    /// </summary>
    private void OnTouchesEnded(object sender, TouchScript.Events.TouchEventArgs e)
    {
        if (m_clickState == InputState.Idle)
            return;
        m_clickState = InputState.Idle;

        // A slide needs more than 100 pixels of travel within 0.5s, for example 150 pixels in
        // 0.3s.
        Vector3 offset = Input.mousePosition - m_BeganClickPosition;

        if (Time.time - m_BeganClickTime < SLIDE_DELAY && offset.magnitude > 100f)
        {
            m_clickState = InputState.Slide;
        }

        // This is measured from the previous release, so two releases under 0.2s apart give
        // Double.
        if (Time.time - m_PrevClickTime < DOUBLE_CLICK_DELAY)
        {
            m_clickState = InputState.Double;
        }

        m_PrevClickTime = Time.time;
    }
    private void OnTouchesCancelled(object sender, TouchScript.Events.TouchEventArgs e)
    {
        // A cancelled touch is classified the same way as a released one.
        OnTouchesEnded(sender, e);
    }

    /// <summary>
    /// Takes the nearest Ground hit; a Player hit in front of it stops the search and keeps the old
    /// position.
    /// </summary>
    private void UpdateClickPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits;
        // Hits farther than 100 units away are ignored.
        hits = Physics.RaycastAll(ray, 100);
        // RaycastAll returns its hits in no set order.
        System.Array.Sort(hits, delegate(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });

        foreach (RaycastHit hit in hits)
        {
            if (hit.transform.CompareTag("Player"))
            {
                break;
            }

            if (hit.transform.CompareTag("Ground"))
            {
                m_LastClickPosition = hit.point;
                break;
            }
        }
    }
}

// Stand-in for NGUI's UICamera: the event system's shared state (current touch, hovered/selected object, generic event handler, the UI camera) and delivery of a touch's OnPress/OnSelect/OnDrag/OnClick messages.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public GameObject current;
		// Set to None by a handler (e.g. on drag) to keep the touch's release from sending OnClick.
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	static List<UICamera> mList = new List<UICamera>();

	// The touch being handled while its messages are sent, else null.
	public static MouseOrTouch currentTouch;
	// Also receives every message sent to a touched object.
	public static GameObject genericEventHandler;
	// The object under the touch while its messages are sent.
	public static GameObject hoveredObject;
	// The object of the last press; it gets OnSelect(true), the one before OnSelect(false).
	static GameObject selectedObject;

	// The camera of the first enabled UICamera.
	public static Camera mainCamera
	{
		get
		{
			mList.RemoveAll(c => c == null);
			return mList.Count > 0 ? mList[0].GetComponent<Camera>() : null;
		}
	}

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }

	void OnDisable() { mList.Remove(this); }

	// Sends the message to go if it is active, and to genericEventHandler.
	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// What NGUI does for a touch on go: OnPress(true), selection (OnSelect), OnDrag per drag delta,
	// OnPress(false), then OnClick unless a handler set clickNotification to None.
	public static void Touch(GameObject go, params Vector2[] drags)
	{
		hoveredObject = go;
		currentTouch = new MouseOrTouch();
		currentTouch.current = go;
		Notify(go, "OnPress", true);
		if (selectedObject != go)
		{
			GameObject old = selectedObject;
			selectedObject = go;
			Notify(old, "OnSelect", false);
			Notify(go, "OnSelect", true);
		}
		foreach (Vector2 d in drags) Notify(go, "OnDrag", d);
		Notify(go, "OnPress", false);
		if (currentTouch.clickNotification != ClickNotification.None) Notify(go, "OnClick", null);
		currentTouch = null;
		hoveredObject = null;
	}
}

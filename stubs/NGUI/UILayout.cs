// Stand-ins for NGUI's layout parts: UIGrid and UITable (children placed in cells, sorted by name), UIScrollView and UIDragScrollView (the scrolled content's offset), UIAnchor (centred in the UI camera's view) and UIStretch (the UI camera it is set to).
using System.Collections.Generic;
using UnityEngine;

// Shared by UIGrid and UITable (NGUI's common base of both): a layout pass at Start and on the next Update
// after repositionNow is set. Here a UITable cell is cellWidth x cellHeight too (nothing is measured).
public abstract class UIWidgetContainer : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	protected void Start() { Reposition(); }

	protected void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public abstract void Reposition();

	// Places the active children, sorted by name, perLine to a line (0: one line): child i at column x,
	// line y is at (x * cellWidth, -y * cellHeight), lines running down; with !horizontal, x and y swap.
	protected void Layout(int perLine, bool horizontal)
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform t in transform)
			if (t.gameObject.activeSelf) children.Add(t);
		children.Sort(delegate(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); });
		for (int i = 0; i < children.Count; i++)
		{
			int x = perLine > 0 ? i % perLine : i, y = perLine > 0 ? i / perLine : 0;
			if (!horizontal) { int s = x; x = y; y = s; }
			Transform t = children[i];
			t.localPosition = new Vector3(x * cellWidth, -y * cellHeight, t.localPosition.z);
		}
	}
}

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;

	public override void Reposition() { Layout(maxPerLine, arrangement == Arrangement.Horizontal); }
}

public class UITable : UIWidgetContainer
{
	// Cells per row; 0 puts every child in one row.
	public int columns;

	public override void Reposition() { Layout(columns, true); }
}

public class UIScrollView : MonoBehaviour
{
	[System.NonSerialized] bool mHasStart;
	[System.NonSerialized] Vector3 mStart;

	void Awake() { Remember(); }

	void Remember()
	{
		if (mHasStart) return;
		mHasStart = true;
		mStart = transform.localPosition;
	}

	// Scrolls the content by the given offset.
	public void MoveRelative(Vector3 relative)
	{
		Remember();
		transform.localPosition += relative;
	}

	// Scrolls back to where the content started.
	public void ResetPosition()
	{
		Remember();
		transform.localPosition = mStart;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	// The scroll view dragged; when unset, the nearest one among the parents.
	public UIScrollView scrollView;

	void OnDrag(Vector2 delta)
	{
		if (!enabled) return;
		for (Transform t = transform; scrollView == null && t != null; t = t.parent) scrollView = t.GetComponent<UIScrollView>();
		if (scrollView != null) scrollView.MoveRelative(delta);
	}
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
	public bool runOnlyOnce = true;

	// Puts the object at the centre of uiCamera's view, keeping its distance in front of the camera;
	// stops after once when runOnlyOnce.
	void Update()
	{
		if (uiCamera != null)
		{
			float z = uiCamera.WorldToViewportPoint(transform.position).z;
			if (z > 0f) transform.position = uiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, z));
		}
		if (runOnlyOnce) enabled = false;
	}
}

public class UIStretch : MonoBehaviour
{
	public Camera uiCamera;
}

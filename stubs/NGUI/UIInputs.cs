// Stand-ins for NGUI's UIInput, UIProgressBar, UIPopupList and UITextList: the values they hold, and the label the input shows.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			if (label != null) label.text = mValue;
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mSelected;

	// The chosen item; choosing a different one runs onChange.
	public string value
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UITextList : MonoBehaviour
{
	[System.NonSerialized] List<string> mLines = new List<string>();

	// The lines shown, oldest first.
	public List<string> lines { get { return mLines; } }

	public void Add(string text)
	{
		mLines.Add(text);
	}

	public void Clear()
	{
		mLines.Clear();
	}
}

// Stand-ins for NGUI's UIInput, UIProgressBar, UIPopupList and UITextList: the values they hold and the label / foreground they show them on.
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
	// A sprite foreground is filled to the value.
	public UIWidget foregroundWidget;
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			mValue = Mathf.Clamp01(value);
			UIBasicSprite s = foregroundWidget as UIBasicSprite;
			if (s != null) s.fillAmount = mValue;
		}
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
	public UILabel textLabel;
	public int paragraphHistory = 100;
	[System.NonSerialized] List<string> mLines = new List<string>();

	// The lines shown, oldest first.
	public List<string> lines { get { return mLines; } }

	public void Add(string text)
	{
		mLines.Add(text);
		if (mLines.Count > paragraphHistory) mLines.RemoveAt(0);
		Show();
	}

	public void Clear()
	{
		mLines.Clear();
		Show();
	}

	void Show() { if (textLabel != null) textLabel.text = string.Join("\n", mLines.ToArray()); }
}

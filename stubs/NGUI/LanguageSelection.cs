// Stand-in for NGUI's LanguageSelection: fills a UIPopupList with the known languages and makes its choice the Localization language.
using UnityEngine;

public class LanguageSelection : MonoBehaviour
{
	void Awake()
	{
		UIPopupList list = GetComponent<UIPopupList>();
		list.items.Clear();
		list.items.AddRange(Localization.knownLanguages);
		list.value = Localization.language;
		EventDelegate.Add(list.onChange, delegate { Localization.language = list.value; });
	}
}

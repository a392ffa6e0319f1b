/*
 * Each tab button keeps its own plate list, created on the first click and passed to LoadSkils so
 * that later clicks reuse its plates.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabSkillButton : MonoBehaviour
{
	public bool isActiveTab;

	private List<GameObject> Skills;

	public void OnClick()
	{
		if (Skills == null)
		{
			Skills = new List<GameObject>();
		}
        MonoSingleton<SkillsSys>.Instance.LoadSkils(isActiveTab, Skills);
	}
}

using System;
using UnityEngine;

/// <summary>
/// Plays the current character's class intro: one texture, label and tween per panel, plus a title
/// label.
/// </summary>
public class IntroScene : MonoBehaviour
{
	public UITexture[] m_Textures;

	public UILabel[] m_Labels;

	public Texture[] m_Warrior;

	public Texture[] m_Witch;

	public Texture[] m_Taoist;

	public Vector2[] m_TweenFromPosWar;

	public Vector2[] m_TweenTargetPosWar;

	public Vector2[] m_TweenFromPosWit;

	public Vector2[] m_TweenTargetPosWit;

	public Vector2[] m_TweenFromPosTao;

	public Vector2[] m_TweenTargetPosTao;

	private string[] m_WarriorScripts;

	private string[] m_WitchScripts;

	private string[] m_TaoistScripts;

	private void Start()
	{
		Texture[] array = new Texture[3];
		// These defaults are used only if the class is none of the three handled below.
		string[] array2 = new string[4];
		Vector2[] array3 = new Vector2[3];
		Vector2[] array4 = new Vector2[3];

		// Each localized intro is split on '~': the first part is the title and part i+1 is the
		// caption for texture i, so it needs at least m_Textures.Length+1 parts.
		m_WarriorScripts = Localization.Get("intro-warrior").Split(new char[] { '~' });
		m_WitchScripts = Localization.Get("intro-witch").Split(new char[] { '~' });
		m_TaoistScripts = Localization.Get("intro-taoist").Split(new char[] { '~' });

		switch (Account.Instance.CurrentCharacter.ClassType)
		{
		case CharacterClassType.WARRIOR:
			array = m_Warrior;
			array2 = m_WarriorScripts;
			array3 = m_TweenFromPosWar;
			array4 = m_TweenTargetPosWar;
			break;
		case CharacterClassType.WITCH:
			array = m_Witch;
			array2 = m_WitchScripts;
			array3 = m_TweenFromPosWit;
			array4 = m_TweenTargetPosWit;
			break;
		case CharacterClassType.TAOIST:
			array = m_Taoist;
			array2 = m_TaoistScripts;
			array3 = m_TweenFromPosTao;
			array4 = m_TweenTargetPosTao;
			break;
		}
		
		m_Labels[0].text = array2[0];
		// Every per-class array must hold at least m_Textures.Length entries, and m_Labels one
		// more.
		for (int i = 0; i < m_Textures.Length; i++)
		{
			m_Textures[i].mainTexture = array[i];
			m_Labels[i + 1].text = array2[i + 1];
			TweenPosition component = m_Textures[i].GetComponent<TweenPosition>();
			// Panels without a TweenPosition keep their own placement.
			if (component != null)
			{
				component.from = array3[i];
				component.to = array4[i];
			}
		}
	}
}

/*
 * Sets up the class intro: the current character's class picks one set of textures, tween
 * positions and localized lines, which are copied onto the scene's textures and labels.
 */
using System;
using UnityEngine;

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
		Texture[] textures = new Texture[3];
		string[] scripts = new string[4];
		Vector2[] tweenFrom = new Vector2[3];
		Vector2[] tweenTo = new Vector2[3];

		// Each intro text is split on '~'. Part 0 goes to the first label and part i+1 to the
		// label for texture i, so "a~b~c~d" fills four labels for three textures.
		m_WarriorScripts = Localization.Get("intro-warrior").Split(new char[] { '~' });
		m_WitchScripts = Localization.Get("intro-witch").Split(new char[] { '~' });
		m_TaoistScripts = Localization.Get("intro-taoist").Split(new char[] { '~' });

		// Any other class keeps the new arrays created above, whose entries are null or zero.
		switch (Account.Instance.CurrentCharacter.ClassType)
		{
		case CharacterClassType.WARRIOR:
			textures = m_Warrior;
			scripts = m_WarriorScripts;
			tweenFrom = m_TweenFromPosWar;
			tweenTo = m_TweenTargetPosWar;
			break;
		case CharacterClassType.WITCH:
			textures = m_Witch;
			scripts = m_WitchScripts;
			tweenFrom = m_TweenFromPosWit;
			tweenTo = m_TweenTargetPosWit;
			break;
		case CharacterClassType.TAOIST:
			textures = m_Taoist;
			scripts = m_TaoistScripts;
			tweenFrom = m_TweenFromPosTao;
			tweenTo = m_TweenTargetPosTao;
			break;
		}
		
		m_Labels[0].text = scripts[0];
		// Each chosen array needs at least as many entries as m_Textures; scripts and m_Labels
		// need one more.
		for (int i = 0; i < m_Textures.Length; i++)
		{
			m_Textures[i].mainTexture = textures[i];
			m_Labels[i + 1].text = scripts[i + 1];
			TweenPosition tween = m_Textures[i].GetComponent<TweenPosition>();
			if (tween != null)
			{
				tween.from = tweenFrom[i];
				tween.to = tweenTo[i];
			}
		}
	}
}

/*
 * Shows the base stats and localized description of the class selected on the creation screen. It
 * renders once on Start and again whenever the stat-update notification fires, which the class
 * switch buttons send.
 */
using UnityEngine;
using Kernys.Bson;

public class DefaultCharacterStat : MonoBehaviour
{
    public UILabel m_StatLabel;
    public UILabel m_DescriptionLabel;

    void Start()
    {
        Messenger.AddListener(Constants.NOTIFICATION_UPDATE_CREATE_CHARACTER_STAT, UpdateCharacterStat);
        UpdateCharacterStat();
    }

    void UpdateCharacterStat()
    {
        BSONValue characterConfig = ModelCharacter.AllCharacterConfigs[CreateCharacterLogic.CurrentCharacterType.ToString().ToLower()];
        // Only the first info entry is shown, and the five rate fields are fractions scaled to
        // percentages, so a critical_rate of 0.05 shows as 5%.
        string statsText = characterConfig["info"][0]["hp"].doubleValue + "\n" 
                     + characterConfig["info"][0]["mana"].doubleValue + "\n" 
                     + characterConfig["info"][0]["attack_damage"].doubleValue + "\n" 
                     + characterConfig["info"][0]["defend"].doubleValue + "\n" 
                     + characterConfig["info"][0]["critical_rate"].doubleValue*100 + "%\n" 
                     + characterConfig["info"][0]["critical_mult"].doubleValue*100 + "%\n" 
                     + characterConfig["info"][0]["dodge"].doubleValue*100 + "%\n" 
                     + characterConfig["info"][0]["break"].doubleValue*100 + "%\n" 
                     + characterConfig["info"][0]["unbreak"].doubleValue*100 + "%";
        m_StatLabel.text = statsText;
        // The description is keyed by the localized "lang" string, so it follows the current
        // language.
        m_DescriptionLabel.text = characterConfig["description"][Localization.Get("lang")].stringValue;
    }
}

using UnityEngine;

/// <summary>
/// The current character's stamina (energy): its maximum, the new refill time a stage start returns,
/// and the regain over time, with the formula of Account.PopulateCharacterList.
/// </summary>
public class StaminaSystem : MonoSingleton<StaminaSystem> {
	private float m_NextCheck;

	public int MaxStamina() {
		return Constants.ENERGY_BASE + ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP) * 2;
	}

	/// <summary>
	/// Reads energy_will_be_full_at {year, month, day, hour, min, sec} (UTC) and bonus_energy from a
	/// StartScene answer.
	/// </summary>
	public void UpdateStamina(JSONObject response) {
		CharacterStruct character = Account.Instance.CurrentCharacter;
		JSONObject full = response["energy_will_be_full_at"];
		character.RefillTime = new System.DateTime((int)full["year"].f, (int)full["month"].f, (int)full["day"].f,
			(int)full["hour"].f, (int)full["min"].f, (int)full["sec"].f, System.DateTimeKind.Utc);
		character.BonusStamina = (int)response["bonus_energy"].f;
		Recalculate(character);
		Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
	}

	void Update() {
		// Stamina comes back one point per ENERGY_INTERVAL; checked once a second.
		if (Time.realtimeSinceStartup < m_NextCheck || Account.Instance.AllCharactersInfo.Count == 0 || double.IsNaN(Account.TimeDiff)) {
			return;
		}
		m_NextCheck = Time.realtimeSinceStartup + 1f;
		CharacterStruct character = Account.Instance.CurrentCharacter;
		int before = character.Stamina;
		Recalculate(character);
		if (character.Stamina != before) {
			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
		}
	}

	private void Recalculate(CharacterStruct character) {
		double secondRemainToFull = character.RefillTime.Subtract(System.DateTime.UtcNow.AddSeconds(Account.TimeDiff)).TotalSeconds;
		character.Stamina = MaxStamina() - (secondRemainToFull > 0 ? (int)(secondRemainToFull / Constants.ENERGY_INTERVAL) + 1 : 0);
	}
}

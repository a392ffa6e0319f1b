/*
 * Fills a chaos meter from absorbed points and, at 100, switches the player into a timed chaos
 * form with boosted movement, damage and attack speed. Update polls the meter and the timer each
 * frame. ActivateChaosForm and DeactivateChaosForm apply and undo the boosts, and AbsorbChaosPower
 * feeds either the meter or, during chaos, the remaining time.
 */
using UnityEngine;

[AddComponentMenu("3War/Systems/ChaosSystem")]
public class ChaosSystem : MonoSingleton<ChaosSystem>
{
	public float m_ChaosRatio = 0.0028f;
	public UISprite m_Bar;
	
	private Player m_Player;
	private AudioSource m_Audio;

	private float m_ChaosPoint;
	private float m_PreviousChaosPts;

	private float m_ChaosTimer;
	private bool isChaos;
	#region Store before chaos in case change it(another skill affects the status will override current status)
	private float m_OldSpeedAttack;
	#endregion

	void Start ()
    {
		m_Player = GameScene.Instance.getPlayer;
        m_PreviousChaosPts = m_ChaosPoint;
		m_Bar.fillAmount = m_ChaosPoint * 0.01f;
		m_Audio = audio;
	}

	void Update ()
    {
		// The timer runs only while the game state is Running; any other state, or the timer
		// reaching zero, ends an active chaos form.
		if (m_ChaosTimer > 0 && GameScene.Instance.State == GameState.Running)
        {
			m_ChaosTimer -= Time.deltaTime;
			m_Bar.fillAmount = m_ChaosTimer / ModelChaos.Duration;
		}
        else if (isChaos)
        {
            DeactivateChaosForm();
        }
		
		if (!isChaos) {
			if (m_ChaosPoint >= 100f)
            {
				m_ChaosPoint = 100f;
			}
			
			// Full points try again each frame, as activation waits for the game to run.
			if (m_ChaosPoint != m_PreviousChaosPts || m_ChaosPoint == 100f)
            {
				if (m_ChaosPoint == 100f)
                {
					ActivateChaosForm();
				}
				m_Bar.fillAmount = m_ChaosPoint * 0.01f;
				m_PreviousChaosPts = m_ChaosPoint;
			}
		}
	}

	public void ActivateChaosForm()
    {
		if (!isChaos && m_ChaosPoint == 100f && GameScene.Instance.State == GameState.Running)
        {
			m_Audio.PlayOneShot(m_Player.Sound.audioChaos);
			isChaos = true;
			m_ChaosTimer = ModelChaos.Duration;
			m_ChaosPoint = m_PreviousChaosPts = 0;
			m_Player.Chaos.Play();

			// Attack speed is restored from this saved value, while SpeedFactor is shifted by mult
			// - 1 and later shifted back, e.g. a 1.5 multiplier adds 0.5 and then removes 0.5.
			m_OldSpeedAttack = m_Player.AttackSpeed;
			m_Player.SpeedFactor += ModelChaos.SpeedMovementMult - 1;
			m_Player.ChaosDamage = ModelChaos.DamageMult + m_Player.Passive.ChaosDamage;
			m_Player.AttackSpeed *= ModelChaos.SpeedAttackMult;
			m_Player.ApplyAtkSpeed();
		}
	}

	public void DeactivateChaosForm()
    {
		isChaos = false;
		m_ChaosTimer = 0f;
		m_Bar.fillAmount = 0f;
		m_Player.Chaos.Stop();
		m_Player.Chaos.Clear();
        
		m_Player.SpeedFactor -= ModelChaos.SpeedMovementMult - 1;
		m_Player.ChaosDamage = 1f;
		m_Player.AttackSpeed = m_OldSpeedAttack;
		m_Player.ApplyAtkSpeed();
	}
	/// <summary>
	/// Absorbs the chaos power.
	/// </summary>
	/// <param name="chaosPoint">Chaos point.</param>
	public void AbsorbChaosPower(int chaosPoint)
    {
		if (isChaos)
        {
			// Each point extends the form by a third of a second, capped at the full duration: 6
			// points add 2 s.
			m_ChaosTimer += chaosPoint / 3f;
			if (m_ChaosTimer > ModelChaos.Duration)
				m_ChaosTimer = ModelChaos.Duration;
		}
        else
        {
			// Any overflow past 100 is clamped in Update.
			m_ChaosPoint += chaosPoint;
		}
	}

    public void Exit()
    {
        m_Player.SpeedFactor = 1f;
    }
}

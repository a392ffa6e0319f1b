/*
 * Escorted carriage that moves along +Z toward a finish object. A small state machine is driven by
 * the "carriage state changer" messenger event: OnStateChanged stops the running state coroutine
 * and starts Walk, Hit or Die. Walking moves the rigidbody every fixed step while not paused and
 * updates the road bar; coming within 1 unit of the finish sets the win state. Damage lowers HP
 * and the health bar and broadcasts Die at zero, while Hit freezes the carriage for
 * CarriageFreezeTime and then broadcasts Walk. Revive restores HP and walking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Carriage : MonoBehaviour
{
	public Transform m_FinishObject;
	private Vector3 Direction = new Vector3(0, 0, 1);
	public AudioClip m_AudioWalk;
	public AudioClip m_AudioHit;
	public AudioClip m_AudioDie;
	public GameObject m_ShadowCarriage;
	public GameObject m_ShadowPangolin;

	[HideInInspector] public Transform m_Transform;
	[HideInInspector] public Animation m_Animation;
	[HideInInspector] public Collider m_Collider;
	[HideInInspector] public AudioSource m_Audio;

	private Rigidbody m_Rigidbody;

	private int m_CurrentHP;
	private CarriageState m_State;
	private float carriageHorizontalSize;
	private float carriageVerticalSize;
	private bool m_HitPlayed = false;
	private bool m_IsDie = false;
	private bool m_IsWon = false;
	/// <summary>
	/// Starts true, so the carriage does not move until OnResumeGame is called.
	/// </summary>
	private bool paused = true;
	private float m_FreezeTime;

	private float m_RoadLength;

	void Start ()
	{
		m_Transform = transform;
		m_Animation = animation;
		m_Collider = collider;
		m_Audio = audio;
		m_Rigidbody = rigidbody;

		m_Animation.wrapMode = WrapMode.PingPong;
		m_Animation.Play("walk");
		m_Animation ["walk"].speed = 0.8f;
		carriageVerticalSize = m_Collider.bounds.size.z / 2;
		carriageHorizontalSize = m_Collider.bounds.size.x / 2;
		
		// The listener is registered before the first broadcast, so the initial Walk reaches
		// OnStateChanged.
		Messenger.AddListener<CarriageState>("carriage state changer",OnStateChanged);
		Messenger.Broadcast("carriage state changer", CarriageState.Walk);
		m_CurrentHP = ModelScene.Scene.CarriageHP;

		// Straight-line distance from start to finish, used as the denominator for the road bar.
		m_RoadLength = (m_FinishObject.localPosition - m_Transform.localPosition).magnitude;
	}

	void OnDestroy ()
	{
	}

	public float GetDistanceToBound(Vector3 pEnemy) {
		return 1.4f;
	}

	public float GetDistanceToBound() {
		return 1.4f;
	}

	public void Revive() {
		m_IsDie = false;
		m_Rigidbody.isKinematic = false;
		Messenger.Broadcast("carriage state changer", CarriageState.Walk);
		m_CurrentHP = ModelScene.Scene.CarriageHP;
	}

	private void OnPauseGame() {
		paused = true;
	}

	private void OnResumeGame() {
		paused = false;
	}

	public void ApplyDamage(int pDamage) {
		m_CurrentHP -= pDamage; 
		// Fraction of full HP; for example, 30 of 120 gives 0.25.
		MonoSingleton<CarriageHealthBar>.Instance.Adjust((float)m_CurrentHP/ModelScene.Scene.CarriageHP);
		if (m_CurrentHP <= 0) {
			Messenger.Broadcast("carriage state changer", CarriageState.Die);
		}
	}

	void OnStateChanged(CarriageState pState) {
		// Once dead (until Revive) or won, further state broadcasts are ignored.
		if(m_IsDie || m_IsWon) {
			return;
		}
		// StopCoroutine with a string only stops coroutines started by name, which is why all
		// three are started with strings.
		StopCoroutine("OnWalkState");
		StopCoroutine("OnHitState");
		StopCoroutine("OnDieState");
		m_State = pState;
		switch (pState) {
		case CarriageState.Walk:
			StartCoroutine("OnWalkState");
			break;
		case CarriageState.Die:
			StartCoroutine("OnDieState");
			break;
		case CarriageState.Hit:
			m_FreezeTime = ModelScene.Scene.CarriageFreezeTime;
			// Each Hit resets the freeze timer and replays the break animation.
			m_HitPlayed = false;
			StartCoroutine("OnHitState");
			break;
		default:
			break;
		}
	}

	IEnumerator OnWalkState() {
		if (!m_Animation.IsPlaying ("walk")) {
			m_Animation.wrapMode = WrapMode.PingPong;
			m_Animation.Play ("walk");
			m_Animation ["walk"].speed = 0.8f;
			m_Audio.clip = m_AudioWalk;
			m_Audio.loop = true;
			m_Audio.Play();
		}

		while (m_State == CarriageState.Walk) {
			yield return new WaitForFixedUpdate ();
			// While paused the loop keeps yielding, so movement resumes from the same place.
			if(paused) continue;
			
			m_Rigidbody.Move (Direction * Time.fixedDeltaTime * ModelScene.Scene.CarriageSpeed);
			// The road bar gets remaining distance over total distance: 1 at the start, near 0 at
			// the finish.
			MonoSingleton<CarriageRoadBar>.Instance.Adjust((m_Transform.localPosition - m_FinishObject.localPosition).magnitude / m_RoadLength);

			if ((m_Transform.localPosition - m_FinishObject.localPosition).magnitude < 1f) {
				m_IsWon = true;
				MonoSingleton<GameScene>.Instance.State = GameState.Win;
				// Called before PauseGameAfterWin is started, so that coroutine keeps running;
				// this walk loop ends at its next yield.
				StopAllCoroutines();
				StartCoroutine(MonoSingleton<GameScene>.Instance.PauseGameAfterWin(5f));
				m_Animation.Stop ();
				yield return 0;
			}
		}
	}

	IEnumerator OnHitState(){
		if (!m_HitPlayed) {
			m_Animation.wrapMode = WrapMode.Once;
			m_Animation.PlayQueued ("break");
			m_Animation.PlayQueued ("stop2walk");
			m_Audio.clip = null;
			m_Audio.PlayOneShot (m_AudioHit);
			m_HitPlayed = true;
		}
		while (m_State == CarriageState.Hit) {
			yield return new WaitForFixedUpdate();
			// Once the freeze runs out, Walk is broadcast, and OnStateChanged stops this coroutine
			// by name.
			if (m_FreezeTime < 0f) {
				Messenger.Broadcast ("carriage state changer", CarriageState.Walk);
			}else{
				m_FreezeTime -= Time.fixedDeltaTime;
			}
		}
	}

	IEnumerator OnDieState(){
		// Kinematic stops the rigidbody from moving, and m_IsDie blocks further state broadcasts
		// until Revive.
		m_Rigidbody.isKinematic = true;
		m_IsDie = true;
		yield return new WaitForFixedUpdate();
		m_Audio.PlayOneShot (m_AudioDie);
		if (!m_Animation.IsPlaying ("die")) {
			m_Animation.wrapMode = WrapMode.ClampForever;
			m_Animation.Play ("die");
			m_Animation ["die"].speed = 0.8f;

			Destroy(m_ShadowCarriage);
			Destroy(m_ShadowPangolin);

			m_Audio.clip = null;

			yield return new WaitForSeconds(2f);
			// Two seconds after the die animation starts, the tagged Player is set to Idle and the
			// game is set to Lose.
			GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().SetState(CharState.Idle);
			MonoSingleton<GameScene>.Instance.State = GameState.Lose;
		}
	}
}

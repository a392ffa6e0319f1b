/*
 * Abstract base for characters. Unity's Awake caches components and calls the _Awake hook, and
 * Start clears status effects and calls _Start. Update keeps the shadow under the body and, unless
 * paused, runs BeforeUpdate (only while alive and not stunned) and then _Update. State changes go
 * through SetState, whose CState setter records the previous differing state; movement goes
 * through a MovementMotor via Move and Stop, and target distance is kept as a squared value that
 * subclasses compare against their thresholds.
 */
using UnityEngine;

[AddComponentMenu ("3War/Character/Character")]
public abstract class Character : MonoBehaviour {
	
	#region - STATE MACHINES -	
	/// <summary>
	/// Only the CState setter writes this, and only when the value changes, so setting the same
	/// state twice keeps the older previous state.
	/// </summary>
	protected CharState m_CPreViousState;
	public CharState m_CState;
	public AtkState m_AState;
	#endregion
	
	#region - ATTRIBUTES -
	public int Level 				= 1;
	#endregion
	
	#region - PUBLIC VARIABLES - 
	public SkinnedMeshRenderer m_Skin;
	public Transform m_HeadPos;
	public Transform m_BodyPos;
	public Transform m_Shadow;
	public Transform weapon;
	[HideInInspector]public string TargetTag;
	
	//Cached Objects
	[HideInInspector]public Transform m_Transform;
	[HideInInspector]public Animation m_Animation;
	[HideInInspector]public Collider m_Collider;
	[HideInInspector]public AudioSource m_Audio;
	[HideInInspector]public Camera m_Camera;
	#endregion
	
	#region - PRIVATE VARIABLES - 
	protected CharType m_CharType;
	
	//Backward Direction - When Receive Damage
	protected Vector3 m_BackwardDirection			= Vector3.zero;
	
	//Speed Factor - When Slow
	protected float m_SpeedFactor					= 1;
	
	protected StatusEffect m_Status;
	protected MovementMotor m_Motor;
	protected Vector3 m_CurDirection;
	protected Vector3 m_TargetPosition;
	protected float m_DistanceToTPos;
	protected float m_DisableAttackTime;
	protected float m_TimeToMove;
	protected float m_AttackSpeed;
	protected float m_AttackTime;
	protected bool paused;
	protected bool m_EnableAttack;
	protected bool m_EnableControl					= true;
	protected bool m_Dodge							= false;
	protected int m_CurMP;
	protected int m_CurHP;
	protected int m_QuantityOfHpChange;		//It could be Dmg or Heal
	protected int m_Invulnerable;
	
	/*CoOp Sync-----------------------------------*/
	protected float m_Size;
	
	#endregion	
	
	#region - PROPERTIES -
	public CharState CState {
		get {
			return m_CState;
		}
		
		set {
			if (m_CState != value) {
				m_CPreViousState	= m_CState;
			}
			
			m_CState	= value;
		}
	}
	
	public AtkState AState {
		get {
			return m_AState;
		}
		set {
			m_AState	= value;
		}
	}
	
	public StatusEffect Status {
		get {
			return m_Status;
		}
		
		set {
			m_Status	= value;
		}
	}
	
	public Vector3 CurrentPosition {
		get {
			return m_Transform.localPosition;
		}
		
		set {
			m_Transform.localPosition	= value;
		}
	}

	/// <summary>
	/// The direction is flattened onto the ground plane: setting (1, 2, 0) stores (1, 0, 0), and
	/// the length is not normalized.
	/// </summary>
	public Vector3 CurrentDirection {
		get {
			return m_CurDirection;
		}
		
		set {
			m_CurDirection	= value;
			m_CurDirection.y	= 0;
		}
	}
	
	public Vector3 BackwardDirection {
		get {
			return m_BackwardDirection;
		}
		
		set {
			m_BackwardDirection	= value;
			m_BackwardDirection.y	= 0;
		}
	}
	
	/// <summary>
	/// Setting the target also refreshes DistanceToTPos through GetDistance, which gives a squared
	/// distance: a target 3 and 4 units off on x and z gives 25.
	/// </summary>
	public virtual Vector3 TargetPosition {
		get {
			return m_TargetPosition;
		}
		
		set {
			m_TargetPosition	= value;
			//Update Distance
			m_DistanceToTPos 	= GetDistance (m_TargetPosition);
		}
	}
	
	public virtual float DistanceToTPos {
		get {
			return m_DistanceToTPos;
		}
		
		set {
			m_DistanceToTPos	= value;
		}
	}
	
	public virtual float TimeToMove {
		get {
			return m_TimeToMove;
		}

		set {
			m_TimeToMove	= value;
		}
	}
	
	public virtual float AttackSpeed {
		get {
			return m_AttackSpeed;
		}

		set {
			m_AttackSpeed	= value;
		}
	}
	
	public virtual float AttackTime {
		get {
			return m_AttackTime;
		}

		set {
			m_AttackTime	= value;
		}
	}
	
	public virtual bool EnableAttack {
		get {
			return m_EnableAttack;
		}
		
		set {
			m_EnableAttack	= value;
		}
	}
	
	public virtual bool EnableController {
		get {
			return m_EnableControl;
		}
		
		set {
			m_EnableControl	= value;
		}
	}
	
	public virtual float DisableAttackTime {
		get {
			return m_DisableAttackTime;
		}
		
		set {
			m_DisableAttackTime	= value;
		}
	}
	
	public virtual int CurrentHP {
		get {
			return m_CurHP;
		}

		set {
			m_CurHP	= value;
		}
	}
	
	/// <summary>
	/// The setter truncates toward zero, so 7.9 stores 7.
	/// </summary>
	public virtual float CurrentMP {
		get {
			return m_CurMP;
		}

		set {
			m_CurMP	= (int)value;
		}
	}
	
	public int QuantityOfHpChange {
		get {
			return m_QuantityOfHpChange;
		}
	}
	
	/// <summary>
	/// Any positive invulnerability count, death, or a game scene that is not in the Running state
	/// makes the character unhittable.
	/// </summary>
	public virtual bool isInvulnerable {
		get {
			if (m_Invulnerable > 0 
			    || CState == CharState.Dead 
			    || GameScene.Instance.State != GameState.Running)
				return true;
			return false;
		}
	}
	
	public bool isPaused {
		get {
			return paused;
		}
	}
	
	public MovementMotor Motor {
		get {
			return m_Motor;
		}
	}
	
	public float SpeedFactor {
		get {
			return m_SpeedFactor;
		}
		set {
			m_SpeedFactor = value;
		}
	}
	
	public CharType CType {
		get {
			return m_CharType;
		}
	}
	
	public float Size {
		get {
			return m_Size;
		}
	}
	#endregion
	
	#region - FUNCTIONS -
	// Use this for initialization
	protected void Awake () {
		// A missing MovementMotor makes the next line throw, and a missing CapsuleCollider makes
		// the size read throw.
		m_Motor				= GetComponent<MovementMotor>();
		m_Motor.m_Rigidbody		= rigidbody;
		m_Transform			= transform;
		m_Animation			= animation;
		m_Collider			= collider;
		m_Audio				= audio;
		m_Camera			= camera;
		m_Size				= GetComponent<CapsuleCollider> ().radius;
		
		// The hook runs after the caches are filled, so subclasses can read clip lengths from
		// m_Animation in their _Awake.
		_Awake ();
	}
	
	void Start () {
		m_Status		= StatusEffect.None;
		
		_Start ();
	}
	protected virtual void OnPauseGame ()
	{
		paused = true;
		// Pausing makes the body kinematic; resuming sets it non-kinematic whatever the current
		// state had chosen.
		m_Motor.m_Rigidbody.isKinematic = true;
	}
	
	protected void OnResumeGame ()
	{
		paused = false;
		m_Motor.m_Rigidbody.isKinematic = false;
	}
	
	public void Enable ()
	{
		// Both Enable and Disable drop to Idle, so toggling control also stops movement and plays
		// the idle clip.
		m_EnableControl	= true;
		
		SetState (CharState.Idle);
	}
	
	public void Disable ()
	{
		m_EnableControl	= false;
		
		SetState (CharState.Idle);
	}

	//Use this for initialization
	protected virtual void _Awake ()	{}
	protected virtual void _Start ()	{}

	public virtual void Update ()	
	{	
		// The shadow follows the body every frame, even while paused or dead.
		Extensions.MoveTo (m_Shadow, m_BodyPos.position);
		
		if (!paused) {
			// Stun is tested as a flag bit, so it blocks BeforeUpdate even when combined with
			// other effects; _Update still runs.
			if (CState != CharState.Dead && (Status & StatusEffect.Stun) != StatusEffect.Stun)
				BeforeUpdate ();
			_Update ();
		}
	}
	
	protected virtual void BeforeUpdate ()	{}
	public virtual void _Update ()	{}
	
	public void Move (Vector3 Direction, float Speed, bool Rotation = true, Vector3 RotateTo = default(Vector3)) {
		// A zero direction falls back to CurrentDirection; with the default RotateTo, the motor is
		// given a zero facing direction.
		if (Direction == Vector3.zero)
			Direction 				= CurrentDirection;
		
		m_Motor.movementDirection	= Direction;
		m_Motor.movementSpeed		= Speed;
		
		if (Rotation)
			m_Motor.facingDirection 	= RotateTo;
	}
	
	public void Stop (bool freezeRotation = true) {
		// Only speed is cleared; the movement direction stays, and rotation is frozen unless false
		// is passed.
		m_Motor.movementSpeed		= 0;
		m_Motor.freezeRotation		= freezeRotation;
	}
	
	public void DoAction (string nameOfAnimation, WrapMode mode, bool isFade = false) {
		m_Animation.wrapMode	= mode;
		
		if (isFade)
			m_Animation.CrossFade (nameOfAnimation);
		else
			m_Animation.Play (nameOfAnimation);
	}

	public virtual void SetState (CharState state) {
		// Idle and Dead get extra work. Idle stops without freezing rotation, cross-fades the
		// looping idle clip and makes the body kinematic; Dead instead turns off control and the
		// collider and makes the body kinematic. Other states only record CState.
		CState	= state;
		
		if (CState == CharState.Idle) {
			Stop (false);
			DoAction ("idle", WrapMode.Loop, true);
			m_Motor.m_Rigidbody.isKinematic				= true;
		}
		
		if (CState == CharState.Dead) {
			m_EnableControl					= false;
			m_Collider.enabled				= false;
			m_Motor.m_Rigidbody.isKinematic	= true;
		}
	}
	
	public virtual void SetTarget (Player player)
	{
	}
	
	public virtual void ApplyMovementSpeed (float factor)
	{		
		// The idle and walk clips must exist; run is optional and is skipped when the indexer
		// returns null.
		m_Animation["idle"].speed		= factor;
		m_Animation["walk"].speed		= factor;
		if (m_Animation["run"] != null)
			m_Animation["run"].speed	= factor;
	}
	
	public virtual void ApplyAtkSpeed ()
	{
	}
	
	public virtual bool CheckSkillEnable (int mpCost)
	{
		// Stun, disabled control, getting hit, any skill phase or death all block skills before MP
		// is checked.
		if ((Status & StatusEffect.Stun) == StatusEffect.Stun
			|| !m_EnableControl 
			|| CState == CharState.GetHit 
			|| CState == CharState.Skill 
			|| CState == CharState.PreSkill
			|| CState == CharState.AfterSkill
			|| CState == CharState.Dead)
			return false;
		
		// Equal MP is enough: 25 MP allows a cost of 25 but not 26.
		if (CurrentMP < mpCost)
			return false;
		
		return true;
	}
	
	#region - SKILL -
	//return The Time Takes to Prepare for This Action
	public virtual float PrepareSkill (int pSkillIndex)
	{
		return 0;
	}
	
	public virtual void ReleaseSkill ()
	{
	}
	
	public virtual void FinishSkill ()
	{
	}
	#endregion
	
	public virtual void CheckAttackState ()
	{
	}
	
	public virtual void Attack ()
	{
	}

	public virtual int CalculateDamage ()
	{	
		return 0;
	}
	
	public virtual void DealDamage (string objTag)
	{
	}

	public virtual void CancelAttack ()
	{
		SetState (CharState.Idle);
	}
	
	protected virtual void DealDamage ()
	{
	}
	
	public virtual void ReduceMP(int mpCost)
	{
	}
	
	#region - CONTROL -
	public abstract void ApplyDamage (int Damage);

	public virtual void HPChange(int factor)
	{	
	}
	
	public abstract void Break (UnityEngine.Vector3 AttackerPos);	
	#endregion
	#region - BAR UI -
	public virtual void UpdateHpBar()
	{
	}

	public virtual int MaxHP { get { return 0; } }
	#endregion
	public virtual void Die()
	{
	}

	public virtual float GetDistance (Vector3 Position)
	{
		// A squared distance avoids a square root, so callers must compare it against squared
		// thresholds, for example 49 for 7 units.
		return (m_Transform.localPosition - Position).sqrMagnitude;
	}
	
	#endregion
}

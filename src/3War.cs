/*
 * Keeps a top-down camera over a target inside bounds taken from the walls, with a mode that runs
 * on unscaled time and then sets the time scale back to 1. Also holds a shake triggered by a
 * rotation tween and several 2D helpers: sprite-sheet UV animation, frame-swapping planes, texture
 * scrolling, and GUIText and GUITexture wrappers. The texture wrapper tweens its own scale and
 * builds its pixel rect when its FixedUpdate is called. An avatar loader puts a prefab's mesh and
 * material on an existing skinned renderer and reorders that renderer's bones to match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region 3War/Camera
[AddComponentMenu("3War/Camera/Cam")]
public class Cam : MonoSingleton<Cam> {	
	/// <summary>
	/// When zero, the follow uses Time.deltaTime times moveSpeedCam (or the unscaled delta in
	/// Update) as the SmoothDamp smooth time; when non-zero it is used as is.
	/// </summary>
	[HideInInspector]	public float smoothTime;
	
	private Transform m_Target;
	private Transform m_Trans;
	/// <summary>
	/// Camera height, which also sets how far the camera sits behind the target on z.
	/// </summary>
	public float depthY = 10;
	private float moveSpeedCam = 4 ;
	private Vector3 velocity = Vector3.zero;
	
	// camPos
	private Vector3 targetCamPos;
	/// <summary>
	/// The bounds stay 0 unless Start finds matching walls, and with no walls at all the clamps pin
	/// the camera to x = 0, z = 0.
	/// </summary>
	private float minX;
	private float minZ;
	private float maxX;
	private float maxZ;
	
	/// <summary>
	/// Holds 1/depthY from Start, so depthY * m_OriginalY is 1 until depthY changes. With depthY 10
	/// the z offset is 6, and raising depthY to 20 later makes it 12.
	/// </summary>
	private float m_OriginalY;
	private bool ignoreTimeScale;
	private float m_Duration;
	
	public Transform target{
		set{ m_Target = value; }
	}
	
	void Start () {
		m_Target = MonoSingleton<GameScene>.Instance.getPlayer.m_Transform;
		m_Trans = transform;
		
		// depthY must be non-zero here, or the ratio becomes infinite.
		m_OriginalY = (1 / depthY);
		
		// calculate limited (focused) camera
		foreach( GameObject wall in GameObject.FindGameObjectsWithTag("Wall"))
		{
			// TOP
			if(wall.transform.localPosition.x == 0 )
			{
				// Only walls at exactly x == 0 set the z bounds. A wall at z = 50 gives maxZ = 30,
				// and a wall at z = -50 gives minZ = -47.
				if(wall.transform.localPosition.z > 0){
					maxZ = wall.transform.localPosition.z - 20;
				}
				if(wall.transform.localPosition.z < 0){
					minZ = wall.transform.localPosition.z + 3;
				}				
			}
			
			// Left
			if(wall.transform.localPosition.z == 0 )
			{
				// Only walls at exactly z == 0 set the x bounds, with a 14-unit margin on each
				// side.
				if(wall.transform.localPosition.x > 0){
					maxX = wall.transform.localPosition.x - 14;
				}
				if(wall.transform.localPosition.x < 0){
					minX = wall.transform.localPosition.x + 14;
				}				
			}
			
		}
		
		// Snaps straight to the clamped spot so the first smoothed frames do not sweep across the
		// level.
		m_Trans.localPosition = getTargetCamPos();
		
		if(Global.sceneEnvironment != null)
		{
			// The child named Snow is removed in every environment whose name does not contain
			// "Ice".
			if(!Global.sceneEnvironment.Contains("Ice"))
			{
				Transform snow = m_Trans.FindChild("Snow"); 
				if(snow != null)
					Destroy(snow.gameObject);
			}
		}
	}
	
	
	/// <summary>
	/// Writes the field targetCamPos as well as returning it, and FixedUpdate and Update read the
	/// field after calling this.
	/// </summary>
	Vector3 getTargetCamPos(){
		targetCamPos = m_Target.localPosition;
		targetCamPos.y = depthY;
		targetCamPos.z -= (6 * (depthY * m_OriginalY)) ;
		
		// The min clamps run before the max clamps, so if a min is above a max, the max wins.
		if(targetCamPos.x < minX)targetCamPos.x = minX;
		if(targetCamPos.z < minZ)targetCamPos.z = minZ;
		if(targetCamPos.x > maxX)targetCamPos.x = maxX;
		if(targetCamPos.z > maxZ)targetCamPos.z = maxZ;
		
		return targetCamPos;
	}
	
	/// <summary>
	/// Normal follow runs at the physics step, and only while the unscaled mode is off.
	/// </summary>
	void FixedUpdate () {
		
		if(!ignoreTimeScale)
		{
			getTargetCamPos();
			if(smoothTime == 0)
				m_Trans.localPosition = Vector3.SmoothDamp(m_Trans.localPosition, targetCamPos , ref velocity, Time.deltaTime * moveSpeedCam );
			else
				m_Trans.localPosition = Vector3.SmoothDamp(m_Trans.localPosition, targetCamPos , ref velocity, smoothTime );
		}
		
	}
	
	/// <summary>
	/// The unscaled mode passes Time.unscaledDeltaTime as SmoothDamp's delta, so the camera still
	/// moves when Time.timeScale is low or 0.
	/// </summary>
	void Update () {
		
		if(ignoreTimeScale)
		{
			getTargetCamPos();
			
			if(smoothTime == 0)
			m_Trans.localPosition = Vector3.SmoothDamp(m_Trans.localPosition, targetCamPos , 
			                                           ref velocity, Time.unscaledDeltaTime * moveSpeedCam ,Mathf.Infinity , Time.unscaledDeltaTime);
			else
				m_Trans.localPosition = Vector3.SmoothDamp(m_Trans.localPosition, targetCamPos , 
				                                           ref velocity, smoothTime ,Mathf.Infinity , Time.unscaledDeltaTime);
			
			// Once the countdown has run out, the mode ends only when the camera is within about
			// 0.7 units of the target (squared distance < 0.5). It then follows the player again,
			// goes back to the default smoothing and sets Time.timeScale to 1.
			if(m_Duration < 0)
			{
				if((m_Trans.localPosition - targetCamPos).sqrMagnitude < 0.5f)
				{	
					ignoreTimeScale = false;
					target = MonoSingleton<GameScene>.Instance.getPlayer.m_Transform;
					smoothTime = 0;
					Time.timeScale = 1.0f;
				}
			}
			else{
				m_Duration -= Time.unscaledDeltaTime;
			}
			
		}
	}
	
	
	/// <summary>
	/// Starts the unscaled mode. It keeps whatever target and smoothTime were set, and the mode
	/// ends as described in Update once duration seconds have passed.
	/// </summary>
	public void MoveCamUnscale(float duration) {
		ignoreTimeScale = true;
		m_Duration = duration;
	}
		
}

[AddComponentMenu("3War/Camera/CamShake")]
public class CamShake : MonoSingleton<CamShake> {
	
	/// <summary>
	/// Set while a shake runs, and further DoShake calls are ignored until it clears.
	/// </summary>
	public bool Shaking ;
	
	private TweenRotation m_Tween;
	private float ShakeDuration = 0.1f;
	private float ShakeIntensity ;
	private float ShakeRatio = 20;
	
	private float _ratio = 1;
	
	private Quaternion OriginalRot;
	
	private Transform m_Trans ;
	
	void Awake () {
		m_Trans = transform ;
		// A TweenRotation must be on the same object, or DoShake fails.
		m_Tween = GetComponent<TweenRotation>() ;
		Shaking = false ;
    }

    IEnumerator Shake () {
        // Clears the flag after one tween length, which lets the next shake start.
        yield return new WaitForSeconds (m_Tween.duration);
        Shaking = false;
    }

    public void DoShake () {
        if (!Shaking) {
	        ShakeIntensity = ShakeDuration;
	        Shaking = true;
	        // Rewinds before playing so each shake starts from the first pose.
	        m_Tween.ResetToBeginning();
	        m_Tween.PlayForward();
	        StartCoroutine (Shake ());
        }
    }
	
	
	
	
	
	
	
	
}

#endregion

#region 3War/2D
[AddComponentMenu("3War/2D/AnimatedTextureExtendedUV")]
public class AnimatedTextureExtendedUV : MonoBehaviour {
	public int colCount = 4;
	public int rowCount = 4;
	public int rowNumber = 0; //Zero Indexed
	public int colNumber = 0; //Zero Indexed
	public int totalCells = 4;
	public int fps = 10;
	
	Renderer m_Rend;
	void Awake(){
	  
		m_Rend = GetComponent<Renderer>();
	}
	void Start () {
	  
		// The same settings are applied every frame in Update until Stop is called.
		SetSpriteAnimation(colCount, rowCount, rowNumber, colNumber, totalCells,fps); //You can call SetSpriteAnimation in Update to quickly test different values.
	}
	Vector2 offset;
	bool isStop = false;
	void Update(){
		if(!isStop)
			SetSpriteAnimation( colCount,  rowCount,  rowNumber,  colNumber,  totalCells,  fps);
	}

	/// <summary>
	/// index = floor(Time.time * fps) % totalCells, so totalCells and colCount must be non-zero.
	/// Example: 4 columns, 4 rows, totalCells 8, fps 10, time 0.65 s gives index 6, column 2, row
	/// 1, offset (0.5, 0.5) and scale (0.25, 0.25).
	/// </summary>
	void SetSpriteAnimation(int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps)
	{
			  
		int index = (int)(Time.time * fps);
		index = index % totalCells;
		
		float sizeU  = 1.0f / colCount;
		float sizeV  = 1.0f / rowCount;
		Vector2 size = new Vector2( sizeU, sizeV );
		
		var colIndex = index % colCount;
		var rowIndex = index / colCount ;
		
		float offsetU = (colIndex + colNumber) * size.x;
		// V is counted down from the top edge, because texture V grows upward.
		float offsetV = (1.0f - size.y) - (rowIndex + rowNumber) * size.y;
		Vector2 offset = new Vector2( offsetU, offsetV ); 
		
		// Renderer.material gives this renderer its own material copy, so other objects are not
		// changed.
		m_Rend.material.SetTextureOffset( "_MainTex", offset );
		m_Rend.material.SetTextureScale( "_MainTex", size );
	}
	
	public void Play(){
		isStop = false;	
		m_Rend.enabled = true;
	}

	/// <summary>
	/// Hides the renderer and stops the per-frame offset updates. Play restarts from the frame that
	/// fits the current time.
	/// </summary>
	public void Stop(){
		isStop = true;
		 m_Rend.enabled = false;;
	}
	
}

[AddComponentMenu("3War/2D/AnimationPlane")]
public class AnimationPlane :MonoBehaviour {
    public float secondsToWait;     // animation framerate
    public bool Loop;               //if the animation repeats
    public bool PlayOnAwake;        //Plays the animation on awake
    public bool DestroyAfterPlay;   //if the game object should destroy after the animation is done playing
    public Texture[] frames;        // frames for the animation
	
    private int currentFrame;       // keeps track of which is the current frame
    private Renderer m_Renderer;     // plane renderer
    private Transform m_Transform;  // plane transform
	
	
	
    void  Awake () {
        m_Renderer = renderer; // caches the renderer
        m_Transform = transform; //caches the transform
        if(PlayOnAwake)
            StartAnimation(); // starts the animation
        else
            m_Renderer.enabled = false; // makes the plane invisible
    }

    public void StartAnimation () {
        currentFrame = 0; //resests the frame count to 0
        m_Renderer.enabled = true; // make the plane visibble
        // Each call starts another coroutine, and any that are already running keep going and
        // share currentFrame.
        StartCoroutine(Animate ()); // starts the coroutine
    }

    public void StartAnimationSlash () {
        currentFrame = 0; //resests the frame count to 0
        m_Renderer.enabled = true; // make the plane visibble
		// Random.Range with ints leaves out the top value, so this is 0 or 1, each about half the
		// time. The ±90° turns about world Y add up over repeated calls.
		int plusmins = Random.Range(0,2);
		if(plusmins < 1)
			m_Transform.Rotate(new Vector3(0,1,0), 90,Space.World); // rotates the object
		else
			m_Transform.Rotate(new Vector3(0,1,0), -90,Space.World); // rotates the object
			
        StartCoroutine(Animate ()); // starts the coroutine
    }
	
    // changes the color is the tintColor property of the shader exist
    // if you have a tintcolor property but you don't see a matching texture change, check that you have Point filtering
    public void SetColor(Color color) {
        // Changes the shared material, so every renderer using it gets the colour.
        m_Renderer.sharedMaterial.SetColor("_TintColor",color);
    }

    IEnumerator Animate () {
        bool stop  = false;
        while(!stop) {
            // if it reached the end of the animation
            if(currentFrame >= frames.Length) {
                if(!Loop) {// if the animation doesn't loop
                    stop = true; // tell it to stop
                    m_Renderer.enabled = false; // removes the plane
                    if(DestroyAfterPlay)
                        Destroy(gameObject); // destroy the gameobject if DestroyAfterPlay is true
                }
                currentFrame = 0; // reset the frame count
                // The shared material goes back to the first frame even when the plane stops.
                m_Renderer.sharedMaterial.mainTexture = frames[0];
            }
			
            if(!stop) {
                m_Renderer.sharedMaterial.mainTexture = frames[currentFrame]; // change the texture to display the animation
                currentFrame++; // increment frame count
                yield return new WaitForSeconds(secondsToWait); // wait until the time we reach the animation framerate
            }
        }
    }
}

public class AnimationTextureScroll : MonoBehaviour {
	public float Speed = 0.25f;
	private Vector2 offset = Vector2.zero;
	
	void Update () {
		// Uses total elapsed time rather than a running sum, so the scroll rate does not depend on
		// frame rate.
		offset.y = Time.time * -Speed;
		renderer.material.mainTextureOffset = offset;
	}
}

[AddComponentMenu("3War/2D/LabelObj")]
public class LabelObj : Obj {
	
	/// <summary>
	/// The text sits at the given position once SetText and SetPosition are called.
	/// </summary>
	public LabelObj(string pName){
		m_GO = new GameObject(pName);
		m_GO.AddComponent("GUIText");
		m_GO.guiText.enabled = true;
	}
	
	public void SetText(string text){
		m_GO.guiText.text = text;
	}
	
	public void SetFont(string font){
		m_GO.guiText.font = Resources.Load(font) as Font;
	}
	
	public void SetFont(Font font){
		m_GO.guiText.font = font;
	}
	
	public void SetColor(Color c){
		// Changes the font's material, not a setting of this label alone.
		m_GO.guiText.font.material.color = c;
	}
	
	public void SetFontSize(int size){
		m_GO.guiText.fontSize = size;
	}
	
	public void SetPosition(float pX, float pY){
		m_GO.transform.position = new Vector3(pX, pY , 0);
	}
	
	public void SetPosition(Vector2 pos){
		m_GO.transform.position = new Vector3(pos.x, pos.y , 0);
	}
	
	public void SetAnchor(TextAnchor ta){
		m_GO.guiText.anchor = ta;
	}
	
	public void SetLineSpacing(float spacing){
		m_GO.guiText.lineSpacing = spacing;
	}
	
	public Vector2 GetPosition(){
		// The z value is dropped when the position is converted to a Vector2.
		return m_GO.transform.position;
	}
	
	public void EnableRichText(bool enable){
		m_GO.guiText.richText = enable;
	}
	
	public void EnableText(bool v){
		m_GO.guiText.enabled = v;
	}

}

[AddComponentMenu("3War/2D/Obj")]
public class Obj {
	protected GameObject m_GO;
	
	protected bool hasParent = false;
	
	/// <summary>
	/// hasParent makes TextureObj.GetMidPoint add the parent's position.
	/// </summary>
	public void SetParent(GameObject pParent){
		m_GO.transform.parent = pParent.transform;
		hasParent = true;
	}
	
	/// <summary>
	/// Changes only z, which sets the draw order of GUI elements.
	/// </summary>
	public void SetDepth(float pDepth){
		Vector3 p = m_GO.transform.position;
		p.z = pDepth;
		m_GO.transform.position = p;
	}
	
	public void Destroy(){
		GameObject.Destroy(m_GO);
	}
}
[AddComponentMenu("3War/2D/Quad2D")]
public class Quad2D : MonoBehaviour{
	
	public enum ANIMATION_TYPE{
		TEXTURE,
		UV,	
	};
	
	public ANIMATION_TYPE AnimationType;
	public Texture2D[] TextureFrames;
	public Vector2[] UVFrames;
	private int currentFrame = 0;
	public float FrameTime = 0.1f;
	public bool Playing;
	public bool Loop;
	
	
	void Start () {
		// The coroutine is started by name so StopCoroutine by name can end it. With Playing false
		// it ends at once.
		StartCoroutine("DoAnim");
	}
	
	public void Stop()
	{
		Playing = false;
		StopCoroutine("DoAnim");
		currentFrame =0;
	}
	
	public void Pause()
	{
		Playing = false;	
		StopCoroutine("DoAnim");
	}
	
	public void Play()
	{
		Playing=true;
		// One run at a time, so frames never advance twice per step.
		StopCoroutine("DoAnim");
		StartCoroutine("DoAnim");
	}
	
	IEnumerator DoAnim(){
		while(Playing)
		{
			switch(AnimationType)
			{
				case ANIMATION_TYPE.TEXTURE:
					if(TextureFrames.Length > 0){
						if(TextureFrames.Length > currentFrame)
							renderer.material.SetTexture("_MainTex", TextureFrames[currentFrame]);
						
						// Without Loop the last frame stays shown, and the loop keeps waking every
						// FrameTime until Stop or Pause.
						if(currentFrame >= TextureFrames.Length - 1)
						{
							if(Loop)
								currentFrame = 0;
						}else{
							currentFrame ++;
						}
					}
					break;
				case ANIMATION_TYPE.UV:
					if(UVFrames.Length > 0){
						
						 Debug.Log(currentFrame.ToString() + " / " + UVFrames.Length.ToString());
						
						if(UVFrames.Length > currentFrame)
							renderer.material.SetTextureOffset("_MainTex", UVFrames[currentFrame]);
						
						
						if(currentFrame >= UVFrames.Length - 1)
						{
							if(Loop)
								currentFrame = 0;
						}else
						{
							currentFrame ++;
						}
					}
					break;
				
			}
			
			yield return new WaitForSeconds(FrameTime);
		}
	}
	
	void Update () {
	
	}
}
[AddComponentMenu("3War/2D/TextureObj")]
public class TextureObj : Obj {
	
	/// <summary>
	/// Position, anchor and size are screen fractions that GetRect multiplies by the screen size.
	/// </summary>
	private Vector2 m_Pos;
	private Vector2 m_Anchor;
	private Vector2 m_MidPoint;
	private float m_Width;
	private float m_Height;
	private float m_Duration;
	private float m_DeltaScale;
	
	private bool m_IsScaleX;
	private bool m_IsScaleY;
	
	private float m_ScaleX = 1;
	private float m_ScaleY = 1;
	
	
	public TextureObj(string pName)
	{
		m_GO = new GameObject(pName);
		m_GO.AddComponent("GUITexture");
		m_GO.guiTexture.enabled = true;
		// A zero scale makes the GUITexture's size come only from pixelInset, which ApplyRect
		// sets.
		m_GO.transform.localScale = Vector3.zero;
	}
	
	public void SetTexture(string path)
	{
		m_GO.guiTexture.texture = Resources.Load(path) as Texture;
	}
	
	public void SetTexture(Texture2D tex)
	{
		m_GO.guiTexture.texture = tex;
	}
	
	public void SetPosition(float pX, float pY)
	{
		m_Pos.x = pX;
		m_Pos.y = pY;
	}
	
	public void SetPosition(Vector2 pPos)
	{
		m_Pos.x = pPos.x;
		m_Pos.y = pPos.y;
	}
	
	public void SetAnchor(float pX, float pY)
	{
		m_Anchor.x = pX;
		m_Anchor.y = pY;	
	}
	
	public void SetContentSize(float pW, float pH)
	{
		m_Width = pW;
		m_Height = pH; 	
	}
	
	public void SetScale(float pScale)
	{
		m_ScaleX = pScale;
		m_ScaleY = pScale;
	}
	
	public void SetScale(float pX, float pY){
		m_ScaleX  = pX;
		m_ScaleY  = pY;
	}
	
	
	public void EnableTexture(bool v)
	{
		m_GO.guiTexture.enabled = v;
	}
	
	public bool IsEnable(){
		return m_GO.guiTexture.enabled;
	}
	
	public Vector2 GetPosition()
	{
		return m_Pos;
	}
	
	public Vector2 GetContentSize()
	{
		return new Vector2(m_Width , m_Height);
	}
	
	public bool IsScale(){
		return m_IsScaleX && m_IsScaleY;
	}
	
	public bool IsScaleX(){
		return m_IsScaleX;
	}
	
	public bool IsScaleY(){
		return m_IsScaleY;
	}
	
	public void setStopScale(){
		m_IsScaleX = m_IsScaleY = false;
	}
	
	public void setStopScaleX(){
		m_IsScaleX = false;
	}
	
	public void setStopScaleY(){
		m_IsScaleY = false;
	}
	
	/// <summary>
	/// midpoint = position - anchor * size * scale, plus the parent position if there is one. An
	/// anchor of (0, 0) makes the position the centre.
	/// </summary>
	public Vector2 GetMidPoint(){
		if(hasParent)
		{
			m_MidPoint = new Vector2(m_Pos.x - m_Anchor.x * m_Width * m_ScaleX + m_GO.transform.parent.position.x , m_Pos.y - m_Anchor.y * m_Height * m_ScaleY + m_GO.transform.parent.position.y);
		}else{
			m_MidPoint = new Vector2(m_Pos.x - m_Anchor.x * m_Width * m_ScaleX , m_Pos.y - m_Anchor.y * m_Height * m_ScaleY);
		}
		
		return m_MidPoint;
	}
	
	/// <summary>
	/// Reads the cached m_MidPoint, so GetMidPoint or ApplyRect must run first. On an 800x600
	/// screen with midpoint (0.5, 0.5), width 0.25 and scale 1, the rect starts at x 300 and is 200
	/// wide.
	/// </summary>
	public Rect GetRect()
	{	
		Rect rRect = new Rect((Screen.width * (m_MidPoint.x - ((m_Width / 2) * m_ScaleX ))),
								(Screen.height * (m_MidPoint.y - ((m_Height / 2) * m_ScaleY))),
								(Screen.width * m_Width * m_ScaleX),
								(Screen.height * m_Height * m_ScaleY));
		
		return rRect;
		
	}
	
	public Rect GetRectReverse()
	{	
		// Flips y (1 - midpoint) for coordinates that count down from the top.
		Rect rRect = new Rect(Screen.width * (m_MidPoint.x - (m_Width / 2) * m_ScaleX),
								Screen.height * (1 - m_MidPoint.y - ((m_Height / 2) * m_ScaleY)),
								Screen.width * m_Width * m_ScaleX,
								Screen.height * m_Height * m_ScaleY);
		
		return rRect;
		
	}
	
	/// <summary>
	/// Linear tween: delta = (from - to) / duration, taken off each fixed step. From 1 to 0.5 over
	/// 0.5 s loses 1 per second, and the scale ends near 0.5 without being set to it exactly.
	/// pDuration must be positive.
	/// </summary>
	public void Scale(float pFrom , float pTo , float pDuration){
		if(!m_IsScaleX && !m_IsScaleY){
			m_Duration = pDuration;
			m_ScaleX = pFrom;
			m_ScaleY = pFrom;
			m_DeltaScale = (pFrom - pTo) / pDuration;
			m_IsScaleX = true;
			m_IsScaleY = true;
		}
	}
	
	public void ScaleX(float pFrom , float pTo , float pDuration){
		if(!m_IsScaleX){
			m_Duration = pDuration;
			m_ScaleX = pFrom;
			// Duration and delta are shared between the axes, so the last ScaleX or ScaleY call
			// sets both.
			m_DeltaScale = (pFrom - pTo) / pDuration;
			m_IsScaleX = true;
		}
	}
	
	public void ScaleY(float pFrom , float pTo , float pDuration){
		if(!m_IsScaleY){
			m_Duration = pDuration;
			m_ScaleY = pFrom;
			m_DeltaScale = (pFrom - pTo) / pDuration;
			m_IsScaleY = true;
		}
	}
	
	/// <summary>
	/// TextureObj is not a MonoBehaviour, so its owner has to call this every physics step to tween
	/// the scale and re-apply the rect.
	/// </summary>
	public void FixedUpdate() {
		if(m_Duration > 0)
		{
			m_Duration -= Time.fixedDeltaTime;
			if(m_IsScaleX)
			m_ScaleX -= m_DeltaScale * Time.fixedDeltaTime;
			if(m_IsScaleY)
			m_ScaleY -= m_DeltaScale *Time.fixedDeltaTime;
		}else{
			m_IsScaleX = false;
			m_IsScaleY = false;
		}
		ApplyRect();
		
	}
	
	public void ApplyRect(){
		GetMidPoint();
		m_GO.guiTexture.pixelInset = GetRect();
	}
	
	public void ResetTransformPosition()
	{
		// Zeroes x and y and keeps z, so the draw order is kept.
		Vector3 pos = new Vector3(0,0,m_GO.transform.position.z);
		m_GO.transform.position = pos;
	}
	
}


#endregion

#region 3War
public class PlayerAvatarLoader :MonoBehaviour {
	public SkinnedMeshRenderer m_OriginalSkin;
	private Transform[] swapBones;
    private List<string> bones;
	private SkinnedMeshRenderer m_AvatarSkin;
	
	/// <summary>
	/// Falls back to the renderer on this object when none is assigned.
	/// </summary>
	void Awake () {
		if(m_OriginalSkin == null)
			m_OriginalSkin = GetComponent<SkinnedMeshRenderer>();
    }
	
	public void LoadAvatar(AvatarItem charAvatar)
	{
		GameObject spritePrefab = Resources.Load("Prefabs/Avatar/" + charAvatar.CharClass.ToString() + "/" + charAvatar.SpriteName,typeof(GameObject)) as GameObject;
		// Returns without changes when the prefab or a child with the same name as the skin is
		// missing.
		if(spritePrefab == null || spritePrefab.transform.FindChild(m_OriginalSkin.name) == null)
		{
			return;
		}
		
		m_AvatarSkin = spritePrefab.transform.FindChild(m_OriginalSkin.name).GetComponent<SkinnedMeshRenderer>();
		
		bones = new List<string>();
        // The new bone array has as many slots as the original skin, so the avatar's mesh must not
        // use more bones than the original has.
        swapBones = new Transform[m_OriginalSkin.bones.Length];

        for(int i = 0;i < m_AvatarSkin.bones.Length; i++)
        {
            bones.Add(m_AvatarSkin.bones[i].name);
        }

        int DangleBones = 1; //dangle bones count add on list end

        // Each original bone is put at the index of the bone with the same name in the avatar
        // mesh, because the mesh's weights point into the array by index. Bones with no match fill
        // the array from the end. Example: original [Hip, Spine, Tail] and avatar [Spine, Hip]
        // give [Spine, Hip, Tail].
        for(int i = 0; i < swapBones.Length; i++)
        {
            int boneID = bones.IndexOf(m_OriginalSkin.bones[i].name);
            if(boneID < 0)//not found in parts mesh
            {
                swapBones[swapBones.Length - DangleBones] = m_OriginalSkin.bones[i]; //add to end
                DangleBones ++;
            }
            else
            {
                swapBones[boneID] = m_OriginalSkin.bones[i]; //replace with original
            }

        }

        m_OriginalSkin.bones = swapBones;
		// The bones are swapped first so the new mesh binds with indices that match.
		m_OriginalSkin.sharedMesh = m_AvatarSkin.sharedMesh;
        m_OriginalSkin.sharedMaterial = m_AvatarSkin.sharedMaterial;
	}
}
#endregion

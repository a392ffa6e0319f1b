/*
 * Runs one battle scene. Awake spawns the player prefab and sets up by GameMode; in Normal mode it
 * also reads the wall positions into spawn bounds, builds hidden bosses and starts a short start
 * hold. Update then runs a state machine: Begin counts down to Running, Running (Normal mode only)
 * either spawns wave enemies or plays a boss speech, and Win or Lose pause every character and
 * switch the music once. Characters are paused and resumed through OnPauseGame and OnResumeGame
 * messages. Coroutines lift each new enemy out of the ground and register it, and freeze time on a
 * boss's entrance to start its speech. Shared state lives in the Global lists, ModelScene.Scene
 * and Time.timeScale.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[AddComponentMenu("3War/Scene/GameScene")]
public class GameScene : MonoSingleton<GameScene> {
    /// <summary>
    /// Length in seconds of the Begin countdown. It is also the first value of m_DeltaCount.
    /// </summary>
    private const float DELAY_FOR_FIGHT = 2f;
    public static readonly float DELAY_TEXT_LABEL = 1.5f;
    /// <summary>
    /// Half-width of the z band around the carriage in which escort enemies spawn: a carriage at z
    /// = -60 gives a band from -75 to -45.
    /// </summary>
    private static readonly float DELTA_POSITION_CARRIAGE = 15f;
    /// <summary>
    /// The start state makes Update run the Begin countdown before anything spawns.
    /// </summary>
    private GameState m_State = GameState.Begin;

    public EnemyTarget EnemyTargetType;
    public GameMode Mode;
    public AudioSource mainAudio { get { return m_Audio; } }
    public Player getPlayer { get { return m_PlayerComp; } }
    public Transform EnemyObjParent;
    public GameObject CharSpeakingParent;
    public UILabel m_BreakLB;
    public UILabel m_TimerLabel;
    public GameState State{
        get{ return m_State;}
        set{ m_State = value; } }
    /// <summary>
    /// Count of spawned enemies still in play. This class only raises it; it must get back to 0
    /// before GenerateEnemy loads the next wave or the Win handling in Update runs.
    /// </summary>
    public int m_CurNumberEnemy;
    /// <summary>
    /// One-shot guard that Update and PauseGameAfterWin share. It is set while the center label
    /// shows, cleared on entering Running, and set again once the Win or Lose handling has run.
    /// </summary>
    public bool m_RunActionOneTime;
    [HideInInspector]
    public string m_BossAppearID;
    
	/// <summary>
	/// Write-only. Once a boss speech has finished (isSpoke), later writes are ignored, so only the
	/// first boss to appear gets a speech.
	/// </summary>
	public bool BossIsAppeared{
		set{
            if (!isSpoke)
			    m_BossIsAppeared = value;
		} 
	}
    
    /// <summary>
    /// Spawn bounds, taken in Awake from the wall positions and inset by 2 units.
    /// </summary>
    [HideInInspector] public float minX;
    [HideInInspector] public float minZ;
    [HideInInspector] public float maxX;
    [HideInInspector] public float maxZ;

    public UILabel m_WaveLabel;
    public GameObject m_CenterLabel;
    public GameObject m_PauseLb;
    public GameObject m_CenterAnchor;
    public GameObject m_BarAnchor;

    public GameObject m_EHBar;
    public GameObject m_ENavigator;

    private Player m_PlayerComp;
    private UISprite m_MessageBoxSprite;
    private UILabel m_MessageLabel;   
    private WaveData m_CurWave;
    private Transform m_Carriage;
    private GameObject m_Tutorial;
    private TweenScale m_DCBTween;
    private AudioSource m_Audio;
    private Enemy[] m_Bosses;

    /// <summary>
    /// Counts down twice over: first the Begin delay in Update, then the gap between spawns or
    /// waves in GenerateEnemy. It is already below zero on entering Running, so the first spawn
    /// comes at once.
    /// </summary>
    private float m_DeltaCount;
    private float m_MessageTime;
    private float m_labelTimer;
    private bool m_EnableTimer;
    /// <summary>
    /// True while a start coroutine holds the Begin countdown.
    /// </summary>
    private bool m_DelayStart;

    private bool m_BossIsAppeared;
    private bool isSpoke;
    private string m_messageStr = string.Empty;

    /// <summary>
    /// Boss HP bar transforms, index-matched to m_Bosses. GetBoss relies on bar i belonging to boss
    /// i.
    /// </summary>
    private List<Transform> m_BossHpBar = new List<Transform>();
    protected void Awake() {
        // Scene data must be reloaded before anything below reads ModelScene.Scene.
        ModelScene.ReloadSceneData(Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID);

        //Load Character
        GameObject tmpObj =
            Instantiate(Resources.Load(Constants.CHARACTER_PREFAS + Account.Instance.CurrentCharacter.ClassType, typeof(GameObject))) as GameObject;

        // The start position depends on the mode: Escort in Normal mode starts the player back at
        // z = -65, Coop at z = -10, and any other case at the origin.
        if (ModelScene.Scene.Type == "Escort" && Mode == GameMode.Normal) {
            tmpObj.transform.localPosition = new Vector3(-3, 0, -65f);
        }
        else {
            if (Mode == GameMode.Coop) {
                tmpObj.transform.localPosition = new Vector3(0, 0f, -10);
            }
            else {
                tmpObj.transform.localPosition = Vector3.zero;
            }
        }

        m_PlayerComp = tmpObj.GetComponent<Player>();
        tmpObj.AddComponent<PlayerTrigger>().m_Player = m_PlayerComp;
        // Primes the Begin countdown that Update runs.
        m_DeltaCount = DELAY_FOR_FIGHT;

        // Fresh lists per scene. Enemies enter Global.m_Enemies only when RaiseFromTheDark
        // finishes lifting them.
        Global.m_Enemies = new List<Character>();
        Global.m_Immortals = new List<Character>();

        m_CurNumberEnemy = 0;

        if (Mode == GameMode.Normal) {
            // Must run before the timer check at the end of Awake, because it is what sets
            // m_EnableTimer.
            LoadSceneModeData();
            StartCoroutine(PreGenerateBoss());
            MonoSingleton<QuestSystem>.Instance.ResetKillQuest();

            Global.m_Players = new List<Player>();
            Global.m_Players.Add(m_PlayerComp);
            m_PlayerComp.m_EnemyLv = ModelScene.Scene.Order;
            DamageSystem.isCoop = false;

            m_CurWave = ModelScene.Scene.CurrentWave;

            // Order 1 shows the tutorial first. Either coroutine sets m_DelayStart, which holds
            // the Begin countdown.
            if(ModelScene.Scene.Order == 1)
                StartCoroutine(StartBattleAfterTutorial());
            else
                StartCoroutine(StartBattle());

            // Walls on the x = 0 line give the z bounds, and walls on the z = 0 line give the x
            // bounds, each pulled 2 units inward. For example, a wall at z = 30 gives maxZ = 28. A
            // wall at the origin matches both lines and sets neither bound.
            GameObject[] obs = GameObject.FindGameObjectsWithTag("Wall");
            foreach (var ob in obs) {

                if (ob.transform.localPosition.x == 0) {
                    if (ob.transform.localPosition.z > 0) {
                        maxZ = ob.transform.localPosition.z - 2;
                    }
                    if (ob.transform.localPosition.z < 0) {
                        minZ = ob.transform.localPosition.z + 2;
                    }
                }

                if (ob.transform.localPosition.z == 0) {
                    if (ob.transform.localPosition.x > 0) {
                        maxX = ob.transform.localPosition.x - 2;
                    }
                    if (ob.transform.localPosition.x < 0) {
                        minX = ob.transform.localPosition.x + 2;
                    }
                }
            }

            m_WaveLabel.text = Localization.Get("Wave") + " " + ModelScene.Scene.CurrentWaveIndex;

            // Mode 2 reuses the timer label to show the Hardcore tag.
            if(ModelScene.Scene.PlayedMode == 2) {
                m_TimerLabel.gameObject.SetActive(true);
                m_TimerLabel.text = Localization.Get("Hardcore");
            }

            // Finds the speech box and text among the children by name, for CharacterSpeaking.
            foreach (Transform msg in CharSpeakingParent.transform) {
                switch(msg.name) {
                    case "messageBox":
                        m_MessageBoxSprite = msg.GetComponent<UISprite>();
                        break;

                    case "messageText":
                        m_MessageLabel = msg.GetComponent<UILabel>();
                        break;
                }
            }
        }else if(Mode == GameMode.Arena) {
            m_WaveLabel.text = Localization.Get("Arena");
            m_PlayerComp.m_HPFactor = 1f;
            m_PlayerComp.m_DefFactor = 1f;
            DamageSystem.isCoop = false;
            Global.m_Players = new List<Player>();
            Global.m_Players.Add(m_PlayerComp);
            StartCoroutine(StartBattle());
        }else {
            m_WaveLabel.text = Localization.Get("Stage") + " " + ModelBossStage.BossStage.Order;
            m_PlayerComp.m_HPFactor = 1f;
            m_PlayerComp.m_DefFactor = 1f;
            DamageSystem.isCoop = true;
            MonoSingleton<SceneAudio>.Instance.Source.Stop();
			MonoSingleton<SceneAudio>.Instance.Source.clip = MonoSingleton<SceneAudio>.Instance.AudioBossFight;
            MonoSingleton<SceneAudio>.Instance.Source.Play();
            StartCoroutine(StartCoopBattle());
        }
        m_DCBTween = m_BreakLB.GetComponent<TweenScale>();
        m_Audio = audio;

        // The carriage transform is needed both for spawn positions near it and for the pause and
        // resume messages.
        if (EnemyTargetType == EnemyTarget.Carriage) {
            m_Carriage = GameObject.FindGameObjectWithTag("Carriage").transform;
        }

        // Shows the starting time as m:ss, so a TimeMode of 90 shows "1:30".
        if(m_EnableTimer) {
            var ts = System.TimeSpan.FromSeconds(ModelScene.Scene.TimeMode);
            m_TimerLabel.gameObject.SetActive(true);
            m_TimerLabel.text = string.Format("{0}:{1:D2}", ts.Minutes, ts.Seconds);
        }
    }

    /// <summary>
    /// Maps PlayedMode to player factors. Mode 1 also turns on the countdown, and mode 2 cuts HP
    /// and defence factors to a tenth. Any other value leaves the factors untouched.
    /// </summary>
    void LoadSceneModeData() {
        switch(ModelScene.Scene.PlayedMode) {
        case 0:
            m_PlayerComp.m_HPFactor = 1f;
            m_PlayerComp.m_DefFactor = 1f;
            break;
        case 1:
            m_PlayerComp.m_HPFactor = 1f;
            m_PlayerComp.m_DefFactor = 1f;
            m_EnableTimer = true;
            break;
        case 2:
            m_PlayerComp.m_HPFactor = 0.1f;
            m_PlayerComp.m_DefFactor = 0.1f;
            break;
        }
    }

    /// <summary>
    /// Sends OnPauseGame to every GameObject so nothing acts before the Begin countdown ends.
    /// Update later sends OnResumeGame to the enemies, players and carriage.
    /// </summary>
    void Start () {
        Object[] ao = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject go in ao) {
            go.SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver );
        }
    }

    public void OnDestroy() {
        // Puts the wave index back to 1 so the next load of this scene starts from the first wave.
        ModelScene.Scene.CurrentWaveIndex = 1;
    }

    /// <summary>
    /// Builds all bosses up front at y = -17, out of view, each with an HP bar under m_BarAnchor.
    /// The bars are laid out as the list grows and start hidden.
    /// </summary>
    IEnumerator PreGenerateBoss() {
        m_Bosses = new Enemy[ModelScene.Scene.GetBossNumber()];
        WaveEnemyInfo[] tmp = ModelScene.Scene.GetBossNames();
        for (int i = 0; i < m_Bosses.Length; i++) {
            m_Bosses[i] =
            (Instantiate(Resources.Load(Constants.ENEMY_PREFABS + tmp[i].Name, typeof(GameObject)),
            new Vector3(0, -17, 0), Quaternion.identity) as GameObject).GetComponent<Enemy>();
            m_Bosses[i].name = tmp[i].Name;
            m_Bosses[i].Level = tmp[i].Level;
            
            //Init Health Bar
            GameObject _bar = Resources.Load("Prefabs/UI/BossAvatar") as GameObject;
            BossHpBar newHBar = NGUITools.AddChild(m_BarAnchor,_bar).GetComponent<BossHpBar>();
            newHBar.SetBoss(m_Bosses[i].name);
            
            // Each new bar starts at the prefab's position, which RepositionBossHpBar then uses as
            // the center of the layout.
            newHBar.transform.localPosition = _bar.transform.localPosition;
            m_Bosses[i].HealthBar = newHBar;
            m_BossHpBar.Add(newHBar.transform);
            
            RepositionBossHpBar(m_BossHpBar[i].transform.localPosition);

            newHBar.gameObject.SetActive(false);
        }

        // Waits one frame, so each boss is active for a frame before it is deactivated and its
        // navigator disabled. GetBoss turns a boss back on when its wave calls for it.
        yield return null;

        for (int i = 0; i < m_Bosses.Length; i++) {
            m_Bosses[i].gameObject.SetActive(false);
            m_Bosses[i].Navigator.Disable();
        }
    }

    /// <summary>
    /// Spawns at most one enemy per call, and only while Running, after the delay and below the
    /// scene's cap on live enemies. Each spawn takes one unit from a random entry of the wave's
    /// counts. When the counts reach zero it waits for the live count to hit 0, then loads the next
    /// wave. A null next wave means Win, except in carriage mode.
    /// </summary>
    void GenerateEnemy() {
        if (State != GameState.Running) {
            return;
        }

        m_DeltaCount -= Time.deltaTime;
        if (m_CurWave != null &&
            m_DeltaCount < 0 &&
            m_CurNumberEnemy < ModelScene.Scene.MaxEnemyAtTime) {
            int tmpTotalNumber = 0;
            foreach (var info in m_CurWave.EnemyNumber) {
                tmpTotalNumber += info.Number;
            }

            // A positive total means the random pick below always finds an entry with Number > 0.
            if (tmpTotalNumber > 0) {
                Vector3 _pos = new Vector3();
                if (EnemyTargetType == EnemyTarget.Carriage) {
                    // The integer Range excludes its upper bound, so only cases 0 and 1 occur: the
                    // right or left wall at a z near the carriage.
                    switch (UnityEngine.Random.Range(0, 2)) {
                        case 0:
                            _pos = new Vector3(maxX, 0, UnityEngine.Random.Range(m_Carriage.localPosition.z - DELTA_POSITION_CARRIAGE,
                                                                        m_Carriage.localPosition.z + DELTA_POSITION_CARRIAGE));
                            break;
                        case 1:
                            _pos = new Vector3(minX, 0, UnityEngine.Random.Range(m_Carriage.localPosition.z - DELTA_POSITION_CARRIAGE,
                                                                        m_Carriage.localPosition.z + DELTA_POSITION_CARRIAGE));
                            break;
                        default:
                            Debug.LogWarning("OUT OF RANDOM");
                            _pos = new Vector3();
                            break;
                    }

                    // Keeps the carriage band inside the arena. For example, a carriage at z = -60
                    // with minZ = -48 gives a random z in [-75, -45], and any value below -48
                    // becomes -48.
                    if (_pos.z < minZ) {
                        _pos.z = minZ;
                    }
                    if (_pos.z > maxZ) {
                        _pos.z = maxZ;
                    }
                }
                else {
                    // Picks one of the four walls, 0 to 3, and a random point along it.
                    switch (UnityEngine.Random.Range(0, 4)) {
                        case 0:
                            _pos = new Vector3(minX, 0, UnityEngine.Random.Range(minZ, maxZ));
                            break;
                        case 1:
                            _pos = new Vector3(UnityEngine.Random.Range(minX, maxX), 0, minZ);
                            break;
                        case 2:
                            _pos = new Vector3(maxX, 0, UnityEngine.Random.Range(minZ, maxZ));
                            break;
                        case 3:
                            _pos = new Vector3(UnityEngine.Random.Range(minX, maxX), 0, maxZ);
                            break;
                        default:
                            Debug.LogWarning("OUT OF RANDOM");
                            _pos = new Vector3();
                            break;
                    }
                }

                WaveEnemyInfo tmpInfo;
                while (true) {
                    int tmpRandom = UnityEngine.Random.Range(0, m_CurWave.EnemyNumber.Count);
                    if (m_CurWave.EnemyNumber[tmpRandom].Number > 0) {
                        tmpInfo = m_CurWave.EnemyNumber[tmpRandom];
                        // WaveEnemyInfo is written back after the decrement. Since it is assigned
                        // back by index, the change only reaches the list through that write.
                        tmpInfo.Number--;
                        m_CurWave.EnemyNumber[tmpRandom] = tmpInfo;
                        break;
                    }
                }
                // Starts the enemy 7 units below the floor; RaiseFromTheDark lifts it to y = 0.
                _pos.y = -7;
                
                Enemy tmpObj;
                // Mobs come from the pool. Boss entries reuse the prebuilt bosses.
                if (tmpInfo.Type != "boss") {
                    tmpObj = PoolManager.Spawn(tmpInfo.Name).GetComponent<Enemy>();
                }
                else {
                    tmpObj = GetBoss(tmpInfo.Name);
                }
                tmpObj.name = tmpInfo.Name;
                tmpObj.Level = tmpInfo.Level;

                tmpObj.m_Transform.parent = EnemyObjParent;
                tmpObj.m_Transform.localPosition = _pos;
                // The controller stays off until the enemy has risen and the game is Running.
                tmpObj.EnableController = false;

                if (tmpObj.CType == CharType.Mob) {
                    EnemyHealthBar tmpHBar = PoolManager.Spawn(m_EHBar).GetComponent<EnemyHealthBar>();
                    tmpHBar.Enemy = tmpObj.m_HeadPos;
                    tmpHBar.SetParent(MonoSingleton<DamageLabelSystem>.Instance.m_Container);
                    tmpObj.HealthBar = tmpHBar;
                }

                // First check 15%; otherwise 20% of the remaining 85%, so about 17% of spawns play
                // the second sound and 68% play none.
                if (UnityEngine.Random.Range(0, 100) < 15) {
                    m_Audio.PlayOneShot(MonoSingleton<SceneAudio>.Instance.AudioSpawn1);
                }
                else {
                    if (UnityEngine.Random.Range(0, 100) < 20) {
                        m_Audio.PlayOneShot(MonoSingleton<SceneAudio>.Instance.AudioSpawn2);
                    }
                }

                m_CurNumberEnemy++;
                StartCoroutine(RaiseFromTheDark(tmpObj));
                // The next spawn comes after a random delay between the wave's min and max.
                m_DeltaCount = UnityEngine.Random.Range(m_CurWave.TimeDelayMin, m_CurWave.TimeDelayMax);

                ModelScene.Scene.CurrentWave = m_CurWave;
            }
            else {
                // While the current wave's enemies are still alive, this branch only updates the
                // label and restarts the delay, and checks again later.
                if (m_CurWave != null && m_CurNumberEnemy == 0) {
                    m_CurWave = ModelScene.Scene.GetNextWave();
                }

                if (m_CurWave == null) {
                    if(EnemyTargetType != EnemyTarget.Carriage) {
                        State = GameState.Win;
                    }
                }
                else {
                    if(ModelScene.Scene.IsFinalWave()) {
                        m_WaveLabel.text = Localization.Get("Final Wave");
                    }else {
                        m_WaveLabel.text = Localization.Get("Wave") + " " + ModelScene.Scene.CurrentWaveIndex;
                    }
                    // A gap of WaveDelay seconds before the new wave's first spawn.
                    m_DeltaCount = ModelScene.Scene.WaveDelay;
                }
            }
        }
    }

    /// <summary>
    /// Moves the enemy up 7 units over 1 second of fixed steps. With a fixedDeltaTime of 0.02 that
    /// is 50 steps of 0.14. It then waits until the game is Running, snaps y to 0, enables the
    /// controller and registers the enemy in Global.m_Enemies.
    /// </summary>
    IEnumerator RaiseFromTheDark(Enemy enemy) {
        float duration = 1f;
        float raiseRate = 7f / duration * Time.fixedDeltaTime;
        while (duration > 0f) {
            enemy.m_Transform.Translate(0f, raiseRate, 0f, Space.Self);
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }

        while(State != GameState.Running) {
            yield return new WaitForSeconds(0.5f);
        }

        enemy.m_Transform.localPosition = new Vector3(enemy.m_Transform.localPosition.x, 0, enemy.m_Transform.localPosition.z);
        enemy.EnableController = true;
        Global.m_Enemies.Add(enemy);

        // Bosses get the camera entrance once they are registered.
        if (enemy.CType == CharType.Boss) {
            StartCoroutine(MoveCamToBoss(enemy.m_Transform, enemy.GetComponent<Boss>()));
        }
    }

    /// <summary>
    /// Polls each frame until the boss is at least 5 units inside the x bounds and 7 inside the z
    /// bounds, or is already marked as appeared.
    /// </summary>
    IEnumerator MoveCamToBoss(Transform bossTrans, Boss boss) {
        while(true) {
            if(boss.AlreadyAppeared || (bossTrans.localPosition.x+5 < maxX && bossTrans.localPosition.x-5 > minX && bossTrans.localPosition.z+7 < maxZ && bossTrans.localPosition.z-7 > minZ)) {
                    break;
            }
            yield return null;
        }
        if (!boss.AlreadyAppeared) {
            // Freezes game time; the camera move uses unscaled time. Setting BossIsAppeared makes
            // Update play CharacterSpeaking instead of spawning, and the speech sets the time
            // scale to 0.5.
            Time.timeScale = 0f;
            
            Cam.Instance.target = bossTrans;
            Cam.Instance.smoothTime = 0.5f;
            Cam.Instance.MoveCamUnscale(2f);
            m_BossAppearID = boss.GetSetting().ID;
            BossIsAppeared = true;
        }
    }

    /// <summary>
    /// Lays out the bars by count: one bar stays in place, two sit at -300 and +300 from
    /// initPosition, and three at -400, 0 and +400. Every bar's tween is set to rise 3 units. With
    /// four or more bars nothing is changed.
    /// </summary>
    void RepositionBossHpBar(Vector3 initPosition) {
        if(m_BossHpBar.Count == 1) {
            m_BossHpBar[0].GetComponent<TweenPosition>().from = m_BossHpBar[0].localPosition;
            m_BossHpBar[0].GetComponent<TweenPosition>().to = new Vector3(m_BossHpBar[0].localPosition.x,
                                                                                    m_BossHpBar[0].localPosition.y+3,
                                                                                    m_BossHpBar[0].localPosition.z);
        }else if(m_BossHpBar.Count == 2) {
            for(int i = 0; i < m_BossHpBar.Count; i++) {
                m_BossHpBar[i].localPosition = new Vector3(initPosition.x + 300*(i==0?-1:1),
                                                            initPosition.y,
                                                            initPosition.z);
                m_BossHpBar[i].GetComponent<TweenPosition>().from = m_BossHpBar[i].localPosition;
                m_BossHpBar[i].GetComponent<TweenPosition>().to = new Vector3(m_BossHpBar[i].localPosition.x,
                                                                                    m_BossHpBar[i].localPosition.y+3,
                                                                                    m_BossHpBar[i].localPosition.z);
            }
        }else if(m_BossHpBar.Count == 3) {
            for(int i = 0; i < m_BossHpBar.Count; i++) {
                m_BossHpBar[i].localPosition = new Vector3(initPosition.x + 400*(i-1),
                                                            initPosition.y,
                                                            initPosition.z);
                m_BossHpBar[i].GetComponent<TweenPosition>().from = m_BossHpBar[i].localPosition;
                m_BossHpBar[i].GetComponent<TweenPosition>().to = new Vector3(m_BossHpBar[i].localPosition.x,
                                                                                    m_BossHpBar[i].localPosition.y+3,
                                                                                    m_BossHpBar[i].localPosition.z);
            }
        }
    }

    /// <summary>
    /// Returns the first inactive prebuilt boss with this name and turns on that boss and its bar.
    /// If there is none, it turns on and returns boss 0, even if that boss is already active.
    /// </summary>
    Enemy GetBoss(string bName) {
        for(int i = 0; i < m_Bosses.Length; i++) {
            if(m_Bosses[i].name == bName && !m_Bosses[i].gameObject.activeSelf) {
                m_BossHpBar[i].gameObject.SetActive(true);
                m_Bosses[i].gameObject.SetActive(true);
                return m_Bosses[i];
            }
        }

        m_BossHpBar[0].gameObject.SetActive(true);
        m_Bosses[0].gameObject.SetActive(true);
        return m_Bosses[0];
    }

    /// <summary>
    /// Called from Update, it shows the boss's script one character at a time. The count shown is
    /// m_MessageTime × SpeedSpeech, and m_MessageTime grows by fixedDeltaTime on each call. For
    /// example, at a SpeedSpeech of 20 and steps of 0.02, each call adds 0.4 characters. When the
    /// count reaches the length, isSpoke is set and ExitBossScript closes the speech.
    /// </summary>
    void CharacterSpeaking() {
        // The speech is set up on its first frame only, so a pause or freeze set while it plays
        // stays in force.
        if (!isSpoke && m_MessageTime == 0f) {
            // The stage's script for this boss (none: an empty speech that ends at once).
            if (!ModelScene.Scene.BossScript.TryGetValue(m_BossAppearID, out m_messageStr)) {
                m_messageStr = string.Empty;
            }
            m_MessageBoxSprite.gameObject.SetActive(true);
            m_MessageLabel.gameObject.SetActive(true);
            Time.timeScale = 0.5f;
		    MonoSingleton<SceneAudio>.Instance.Source.Stop();
		    MonoSingleton<SceneAudio>.Instance.Source.clip = MonoSingleton<SceneAudio>.Instance.AudioBossFight;
		    MonoSingleton<SceneAudio>.Instance.Source.Play();
        }

        try {
            // Substring throws once the count passes the length; the empty catch below drops that
            // exception.
            m_MessageLabel.text = m_messageStr.Substring(0, (int)(m_MessageTime * ModelScene.Scene.SpeedSpeech));
            if (((int)(m_MessageTime * ModelScene.Scene.SpeedSpeech)) >= m_messageStr.Length && !isSpoke) {
                isSpoke = true;
                StartCoroutine(ExitBossScript());
            }
        }
        catch {
        }
        
        m_MessageTime += Time.fixedDeltaTime;
    }

    /// <summary>
    /// Waits one second of real time, so the wait runs the same at any time scale, then hands
    /// control back to spawning. Normal speed is restored only if the game is not paused (time
    /// scale 0).
    /// </summary>
    IEnumerator ExitBossScript() {
        float start = Time.realtimeSinceStartup;
        while(Time.realtimeSinceStartup < start+1f) {
            yield return null;
        }

        m_BossIsAppeared = false;
        if(Time.timeScale != 0) {
		    Time.timeScale = 1f;
        }
        
        m_MessageBoxSprite.gameObject.SetActive(false);
        m_MessageLabel.gameObject.SetActive(false);
    }
    
	/// <summary>
	/// The break label clears itself once m_labelTimer, set by DisplayLabel, runs out.
	/// </summary>
	void Update () {
        if(m_BreakLB.text != string.Empty) {
            m_labelTimer -= Time.deltaTime;
            if (m_labelTimer < 0) {
                m_BreakLB.text = string.Empty;
            }
        }
        if (State == GameState.Begin) {
            // The countdown waits for the start coroutine to clear m_DelayStart. The center label
            // shows for the length of the countdown.
            if(!m_DelayStart) {
                if (!m_RunActionOneTime) {
                    m_CenterLabel.SetActive(true);
                    m_RunActionOneTime = true;
                }
                m_DeltaCount -= Time.deltaTime;
                if (m_DeltaCount < 0) {
                    m_CenterLabel.SetActive(false);
                    State = GameState.Running;
                    m_RunActionOneTime = false;

                    if(m_EnableTimer) {
                        // Started by name so that StopCoroutine("CountDownTimer") can stop it.
                        StartCoroutine("CountDownTimer");
                    }

                    for (int i = 0; i < Global.m_Enemies.Count; i++) {
                        Global.m_Enemies[i].SendMessage("OnResumeGame", SendMessageOptions.DontRequireReceiver);
                    }
                    for (int i = 0; i < Global.m_Players.Count; i++) {
                        Global.m_Players[i].SendMessage("OnResumeGame", SendMessageOptions.DontRequireReceiver);
                    }
                    if (m_Carriage != null) {
                        m_Carriage.SendMessage("OnResumeGame", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
        else if (State == GameState.Win && m_CurNumberEnemy == 0) {
            if (!m_RunActionOneTime) {
                // m_RunActionOneTime stays false until a coroutine finishes, so one more starts
                // each frame during the 5-second wait. The flag check inside lets only the first
                // to finish act.
                StartCoroutine(PauseGameAfterWin(5));
                StopCoroutine("CountDownTimer");
            }
        }
        else if (State == GameState.Lose) {
            // Runs once: pauses everyone and swaps to the lose clip, with the current music backed
            // up first.
            if(!m_RunActionOneTime) {
                for (int i = 0; i < Global.m_Enemies.Count; i++) {
                    Global.m_Enemies[i].SendMessage("OnPauseGame",SendMessageOptions.DontRequireReceiver);
                }
                for (int i = 0; i < Global.m_Players.Count; i++) {
                    Global.m_Players[i].SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
                }
                if(m_Carriage != null) {
                    m_Carriage.SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
                }

                var src = MonoSingleton<SceneAudio>.Instance.Source;
                MonoSingleton<SceneAudio>.Instance.Backup();
                src.Stop();
                src.clip = MonoSingleton<SceneAudio>.Instance.AudioLose;
                src.loop = false;
                src.Play();
                
                m_RunActionOneTime = true;
            }
        }
		else if (Mode == GameMode.Normal) {
            if(m_BossIsAppeared) {
                CharacterSpeaking();
            }else {
                GenerateEnemy();
            }
		}
	}
    
    /// <summary>
    /// Stops the player's input, footsteps and walk effect, pauses all characters, and plays the
    /// victory clip once after the delay. Unlike the Lose path, it does not message the carriage.
    /// </summary>
    public IEnumerator PauseGameAfterWin(float delay) {
        yield return new WaitForSeconds(delay);
        if (!m_RunActionOneTime) {

            //Stop player
            MonoSingleton<InputManager>.Instance.ClickState = InputState.Idle;
            m_PlayerComp.m_GOAudioFootsteps.Stop();

            m_PlayerComp.m_WalkingEffect.Stop();
            m_PlayerComp.SetState(CharState.Idle);

            //Pause enemies and player
            for (int i = 0; i < Global.m_Enemies.Count; i++) {
                Global.m_Enemies[i].SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
            }
            for (int i = 0; i < Global.m_Players.Count; i++) {
                Global.m_Players[i].SendMessage("OnPauseGame", SendMessageOptions.DontRequireReceiver);
            }

            //Play Music
            var src = MonoSingleton<SceneAudio>.Instance.Source;
            MonoSingleton<SceneAudio>.Instance.Backup();
            src.Stop();
            src.clip = MonoSingleton<SceneAudio>.Instance.AudioVictory;
            src.loop = false;
            src.Play();
            
            m_RunActionOneTime = true;
        }
    }

    /// <summary>
    /// Shows a short break text for DELAY_TEXT_LABEL seconds, with a scale tween. A call made while
    /// a label is still up is dropped, not queued.
    /// </summary>
    public IEnumerator DisplayLabel(string name) {
        yield return new WaitForSeconds(0.1f);
        if(m_labelTimer <= 0) {
            m_BreakLB.text = name;
            m_labelTimer = DELAY_TEXT_LABEL;
            m_DCBTween.ResetToBeginning();
            m_DCBTween.PlayForward();
        }
    }

    public void Pause() {
        // No pause during Begin, Win, Lose or while the tutorial object exists.
        if (State == GameState.Running && m_Tutorial == null) {
            m_PauseLb.SetActive(true);
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// Restarts the countdown by name, so StopCoroutine("CountDownTimer") in Update can still stop
    /// it.
    /// </summary>
    public void ResumeTimer() {
        if(m_EnableTimer) {
            StartCoroutine("CountDownTimer");
        }
    }

    /// <summary>
    /// Takes one second off ModelScene.Scene.TimeMode on each tick and shows the rest as m:ss.
    /// WaitForSeconds runs on scaled time, so the countdown stalls while the time scale is 0. The
    /// game is lost when the time reaches 0, and the loop also ends if the game was already lost.
    /// </summary>
    IEnumerator CountDownTimer() {
        while(true) {
            yield return new WaitForSeconds(1);
            
            ModelScene.Scene.TimeMode--;
            var ts = System.TimeSpan.FromSeconds(ModelScene.Scene.TimeMode);
            m_TimerLabel.text = string.Format("{0}:{1:D2}", ts.Minutes, ts.Seconds);
            if (ModelScene.Scene.TimeMode == 0 || State == GameState.Lose) {
                State = GameState.Lose;
                yield break;
            }
        }
    }

    /// <summary>
    /// Creates the tutorial under the center anchor with the same UI camera. Its anchor is set to
    /// runOnlyOnce after 0.1 s, and the hold on the countdown is then released.
    /// </summary>
    IEnumerator StartBattleAfterTutorial() {
        m_DelayStart = true;
        m_Tutorial = Instantiate(Resources.Load("Prefabs/UI/Tutorial", typeof(GameObject))) as GameObject;
        m_Tutorial.GetComponent<UIAnchor>().uiCamera = m_CenterAnchor.GetComponent<UIAnchor>().uiCamera;
        m_Tutorial.transform.parent = m_CenterAnchor.transform;
        m_Tutorial.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(0.1f);
        m_Tutorial.GetComponent<UIAnchor>().runOnlyOnce = true;
        m_DelayStart = false;
    }

    /// <summary>
    /// A 0.1-second hold before the Begin countdown starts.
    /// </summary>
    IEnumerator StartBattle() {
        m_DelayStart = true;
        yield return new WaitForSeconds(0.1f);
        m_DelayStart = false;
    }

    /// <summary>
    /// The Begin countdown waits until CoopManager reports that the match has started.
    /// </summary>
    IEnumerator StartCoopBattle() {
        m_DelayStart = true;
        while (!MonoSingleton<CoopManager>.Instance.isStart) {
            yield return null;
        }
        m_DelayStart = false;
    }
}

/*
 * Runs a coop boss stage. It reloads boss and enemy data, fills Global.m_Players with the local
 * player at index 0 and allies after it, and fills Global.m_Enemies with bosses raised from below
 * the floor during a camera intro. When every remaining enemy is a living boss, a wave of pooled
 * mobs spawns, and repeating timers retarget allies and enemies to their nearest live opponent.
 * Damage is summed per player index, the same index written into each player's name, and reported
 * as JSON keyed by character ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoopManager : MonoSingleton<CoopManager>
{
	public GameObject m_CharAnchor;
	
	/// <summary>
	/// Seconds until the next mob generator starts; counted down only while the game is running.
	/// </summary>
	float m_SpawnDelay = 5f;
    
    [HideInInspector]
	public bool isStart;
	
	[HideInInspector]
	public int[] m_DamageDealt;
    /// <summary>
    /// Sum of boss HP after the 1.5x scaling, reported as "total_blood".
    /// </summary>
    int totalBossHP;
	void Start()
	{
        for (int i = 0; i < ModelBossStage.BossStage.BossesData.Count; i++)
        {
            ModelEnemy.ReloadSpecificBossData(ModelBossStage.BossStage.BossesData[i], ModelBossStage.BossStage.BossLevel);
        }
        for (int i = 0; i < ModelBossStage.BossStage.EnemiesData.Count; i++)
        {
            ModelEnemy.ReloadSpecificEnemyData(ModelBossStage.BossStage.EnemiesData[i], ModelBossStage.BossStage.EnemyLevel);
        }
        ModelScene.Scene.WaveInfo.Clear();

		GeneratePlayers();

		StartCoroutine(GenerateBoss());
		// Retargeting starts after 10 s, past the boss intro, then repeats every 5 s for enemies
		// and 2.5 s for allies.
		InvokeRepeating("EnemyDetectPlayer", 10.0f, 5.0f);
		InvokeRepeating("PlayerDetectEnemy", 10.0f, 2.5f);
	}
	void Update()
	{
		if(MonoSingleton<GameScene>.Instance.State == GameState.Running)
		{
			if(m_SpawnDelay > 0f)
			{
				m_SpawnDelay -= Time.deltaTime;
				// Fires once when the delay crosses zero, about 5 s into the run; GenerateMob
				// resets it to 15, so the next generator starts 15 s after a wave spawns.
				if(m_SpawnDelay <= 0f)
                {
					StartCoroutine(GenerateMob());
				}
			}
		}
	}
	/// <summary>
	/// Generates the players.
	/// </summary>
	void GeneratePlayers()
	{
		Global.m_Players = new List<Player>();
		Global.m_Players.Add(MonoSingleton<GameScene>.Instance.getPlayer);
        for(int i = 0; i < ModelAlly.Instance.Allies.Count; i++)
        {
			// Ally i goes to list index i + 1 at x = -5 + 10i, so two allies stand at x = -5 and x
			// = 5.
			GameObject NewPlayerObject = Instantiate(Resources.Load(Constants.CHARACTER_PREFAS + ModelAlly.Instance.Allies[i].ClassType + "_Ally", typeof(GameObject))) as GameObject;
            AllyPlayer ally = NewPlayerObject.GetComponent<AllyPlayer>();
            ally.OrderIndex = i;
			Global.m_Players.Add(ally);
			Global.m_Players[i + 1].m_Transform.localPosition = new Vector3(-5f + i * 10f, 0f, -10f);
		}
		m_DamageDealt = new int[Global.m_Players.Count];
		SetPlayerFactors();
        StartCoroutine(SetPlayerCoopComponents());
	}
	/// <summary>
	/// Generates the boss.
	/// </summary>
	IEnumerator GenerateBoss()
	{
		MonoSingleton<Cam>.Instance.smoothTime = 0.5f;
		yield return new WaitForSeconds(0.6f);
		Transform[] bossHp = new Transform[ModelBossStage.BossStage.BossCount];
		for (int i = 0; i < ModelBossStage.BossStage.BossCount; i++)
		{
			// Names are drawn at random, so the same boss can appear more than once.
			string bossName = ModelBossStage.BossStage.BossesData[Random.Range(0,ModelBossStage.BossStage.BossesData.Count)];
			GameObject _bossPrefab = Resources.Load(Constants.ENEMY_PREFABS + bossName, typeof(GameObject)) as GameObject;
			Enemy _boss = (Instantiate(_bossPrefab) as GameObject).GetComponent<Enemy>();
			_boss.Level = ModelBossStage.BossStage.BossLevel;
			// A base HP of 1000 becomes 1500; totalBossHP sums the scaled value.
			_boss.GetSetting().HP = (int)(1.5f * _boss.GetSetting().HP);
			// Bosses start at y = -7; RaiseFromTheDark lifts them 7 units to y = 0.
			_boss.m_Transform.localPosition = new Vector3(-5f + 5f * i, -7f, 10f);
			_boss.EnableController = false;
			totalBossHP += _boss.GetSetting().HP;
			Global.m_Enemies.Add(_boss);
			
			GameObject _bar = Resources.Load("Prefabs/UI/BossAvatar") as GameObject;
			
			BossHpBar barBoss = NGUITools.AddChild(MonoSingleton<GameScene>.Instance.m_BarAnchor , _bar).GetComponent<BossHpBar>();
			barBoss.SetBoss( bossName );
			bossHp[i] = barBoss.transform;
			bossHp[i].localPosition = _bar.transform.localPosition;
			_boss.HealthBar = barBoss;
			MonoSingleton<GameScene>.Instance.m_CurNumberEnemy++;
			_boss.SetCoopComponent();
			// Integer division picks the middle boss: index 1 for two or three bosses, index 0 for
			// one.
			if (i == ModelBossStage.BossStage.BossCount / 2)
			{
				MonoSingleton<Cam>.Instance.target = _boss.m_Transform;
			}
			StartCoroutine(RaiseFromTheDark(_boss));
		}
		// Two bars shift by -300 and +300, three by -400, 0 and +400; other counts keep the prefab
		// position, and each tween moves its bar 3 units up.
		if (bossHp.Length >= 1 && bossHp.Length <= 3)
		{
			for (int i = 0; i < bossHp.Length; i++)
			{
				float offsetX = 0f;
				if (bossHp.Length == 2)
					offsetX = (i == 0) ? -300f : 300f;
				else if (bossHp.Length == 3)
					offsetX = 400f * (i - 1);
				Vector3 barPos = bossHp[i].localPosition;
				barPos.x += offsetX;
				bossHp[i].localPosition = barPos;
				TweenPosition tween = bossHp[i].GetComponent<TweenPosition>();
				tween.from = barPos;
				tween.to = new Vector3(barPos.x, barPos.y + 3f, barPos.z);
			}
		}
		// Intro timeline: 2 s on the bosses, 1.5 s on player 0 before isStart, then 2 s more
		// before enemies get control and each ally gets a random enemy as its first target.
		yield return new WaitForSeconds(2f);
		MonoSingleton<Cam>.Instance.target = Global.m_Players[0].m_Transform;
		yield return new WaitForSeconds(1.5f);
		isStart = true;
		MonoSingleton<Cam>.Instance.smoothTime = 0f;
		yield return new WaitForSeconds(2f);
		for (int i = 0; i < Global.m_Enemies.Count; i++)
		{
			Global.m_Enemies[i].EnableController = true;
		}
		for (int i = 0; i < ModelAlly.Instance.Allies.Count; i++)
		{
			Global.m_Players[i + 1].GetComponent<AIController>().m_Target = Global.m_Enemies[Random.Range(0, Global.m_Enemies.Count)];
		}
	}
	/// <summary>
	/// Generates the mob.
	/// </summary>
	IEnumerator GenerateMob()
	{
        // Polls every 0.5 s and leaves only once the list holds at most BossCount entries and all
        // are living bosses; a dead boss still listed keeps it waiting.
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (Global.m_Enemies.Count <= ModelBossStage.BossStage.BossCount)
            {
                int numBoss = 0;
                for (int i = 0; i < Global.m_Enemies.Count; i++)
                {
                    if (Global.m_Enemies[i].CType == CharType.Boss)
                    {
                        if (Global.m_Enemies[i].CState != CharState.Dead)
                        {
                            numBoss++;
                        }
                    }
                }
                if (Global.m_Enemies.Count == numBoss)
                {
                    break;
                }
            }
        }
		// With an empty list the loop exits, but no wave spawns and the delay is not reset, so no
		// further generators start.
		if(Global.m_Enemies.Count > 0)
        {
			m_SpawnDelay = 15f;
			for(int i = 0; i < ModelBossStage.BossStage.MaxEnemyCount; i++)
            {
				string enemyName = ModelBossStage.BossStage.EnemiesData[Random.Range(0,ModelBossStage.BossStage.EnemiesData.Count)];
				Enemy _enemy = PoolManager.Spawn(enemyName).GetComponent<Enemy>();
				_enemy.Level = ModelBossStage.BossStage.EnemyLevel;
				// Mobs line up at x = -10 + 20i, e.g. -10, 10, 30, and all start chasing player 0.
				_enemy.m_Transform.localPosition = new Vector3(-10f + 20f*i , 0f, 0f);
				_enemy.m_Target = Global.m_Players[0].gameObject;
				_enemy.SetTarget(Global.m_Players[0]);
				Global.m_Enemies.Add(_enemy);
				MonoSingleton<GameScene>.Instance.m_CurNumberEnemy++;
				EnemyHealthBar hb = PoolManager.Spawn(MonoSingleton<GameScene>.Instance.m_EHBar).GetComponent<EnemyHealthBar>();
				hb.Enemy = _enemy.m_HeadPos;
				hb.SetParent( MonoSingleton<DamageLabelSystem>.Instance.m_Container );
				_enemy.HealthBar = hb;
                _enemy.SetCoopComponent();
				_enemy.EnableController = true;
			}
		}
	}
	/// <summary>
	/// Sets the player factors.
	/// </summary>
	void SetPlayerFactors()
	{
        for (int i = 0; i < Global.m_Players.Count; i++)
        {
            // A boost of 3 gives 1 + 3 * 0.1 = 1.3; every player, including player 0, gets the
            // same factors.
            Global.m_Players[i].m_AtkFactor = (1f + ModelAlly.Instance.BoostAttack * 0.1f);
            Global.m_Players[i].m_HPFactor = (1f + ModelAlly.Instance.BoostHealth * 0.1f);
        }
		Global.m_Players[0].CurrentHP = Global.m_Players[0].MaxHP;
	}
	IEnumerator SetPlayerCoopComponents()
	{
        // Runs 0.1 s after GeneratePlayers; the name set here is the index string CoopEnemyTrigger
        // reads to credit hits.
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < Global.m_Players.Count; i++)
        {
            Global.m_Players[i].name = "" + i;
            Global.m_Players[i].m_EnemyLv = ModelBossStage.BossStage.BossLevel;
            Global.m_Players[i].GetComponent<PlayerSkillSystem>().AddTriggerToSkill();
            m_DamageDealt[i] = 0;
        }
	}
	IEnumerator RaiseFromTheDark(Enemy boss)
	{
		float duration = 1f;
		// With a fixedDeltaTime of 0.02 each step moves 0.14 units, and about 50 steps over the 1
		// s add up to 7 units.
		float raiseRate = 7f / (duration) * Time.fixedDeltaTime;
		yield return new WaitForSeconds(0.5f);
		while(duration > 0f)
        {
			boss.m_Transform.Translate(0,raiseRate,0,Space.Self);
			yield return new WaitForFixedUpdate();
			duration -= Time.fixedDeltaTime;
		}
	}
	void PlayerDetectEnemy()
	{
        // Starts at 1, so the local player is never retargeted; dead or attacking allies are
        // skipped too.
        for (int i = 1; i < Global.m_Players.Count; i++)
        {
            if (Global.m_Players[i].CState == CharState.Dead || Global.m_Players[i].CState == CharState.Attack)
                continue;
            else
            {
                // Distances are squared, so 7777 admits enemies within about 88 units; if none
                // qualifies minIndex stays 0 and the first enemy becomes the target.
                float minDis = 7777;
                int minIndex = 0;
                for (int j = 0; j < Global.m_Enemies.Count; j++)
                {
                    if (Global.m_Enemies[j].CState == CharState.Dead)
                        continue;
                    else
                    {
                        float tempDis = (Global.m_Players[i].CurrentPosition - Global.m_Enemies[j].CurrentPosition).sqrMagnitude;
                        if (tempDis < minDis)
                        {
                            minDis = tempDis;
                            minIndex = j;
                        }
                    }
                }
                if (Global.m_Enemies.Count == 0)
                {
                    Global.m_Players[i].GetComponent<AIController>().m_Target = null;
                }
                else
                {
                    Global.m_Players[i].GetComponent<AIController>().m_Target = Global.m_Enemies[minIndex];
                }
            }
        }
	}
	public void EnemyDetectPlayer()
	{
        for (int i = 0; i < Global.m_Enemies.Count; i++)
        {
			if(Global.m_Enemies[i].CState != CharState.Dead)
			{
				// Same nearest search over live players; with none found the enemy targets player
				// 0.
				float minDis = 7777;
				int minIndex = 0;
				for (int j = 0; j < Global.m_Players.Count; j++)
				{
					if (Global.m_Players[j].CState == CharState.Dead)
						continue;
					else
					{
						float tempDis = (Global.m_Enemies[i].CurrentPosition - Global.m_Players[j].CurrentPosition).sqrMagnitude;
						if (tempDis < minDis)
						{
							minDis = tempDis;
							minIndex = j;
						}
					}
				}
				Enemy _enemy = (Enemy)Global.m_Enemies[i];
				_enemy.m_Target = Global.m_Players[minIndex].gameObject;
				_enemy.SetTarget(Global.m_Players[minIndex]);
			}
		}
	}
	public void DealDamage(int player, int damage)
    {
		m_DamageDealt[player] += damage;
    }
	public void CalculateBP()
    {
        for(int i = 0; i < Global.m_Players.Count; i++)
        {
            Debug.LogWarning(m_DamageDealt[i]);
        }
    }
    public JSONObject GetDamageDealed()
    {
        JSONObject damageJSON = new JSONObject();
        // Entry 0 is the current character and ally i is entry i + 1, matching GeneratePlayers.
        damageJSON.AddField(Account.Instance.CurrentCharacter.CharacterID, m_DamageDealt[0]);
        for (int i = 0; i < ModelAlly.Instance.Allies.Count; i++)
        {
            damageJSON.AddField(ModelAlly.Instance.Allies[i].CharacterID, m_DamageDealt[i + 1]);
        }
        damageJSON.AddField("total_blood", totalBossHP);
        return damageJSON;
    }	
}

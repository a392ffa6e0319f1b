/*
 * Loads enemy and boss stat tables from the BSON configs in AllEnemyConfigs and AllBossConfigs
 * into caches keyed by config ID and then by level, and answers lookups by display name. Each bulk
 * reload walks the configs by string index and records a name-to-ID link in a mapping that enemies
 * and bosses share. It fills only cache slots that are still null, so levels already loaded are
 * kept. The specific reloads instead overwrite the slots for one name and level. Both config
 * objects must be assigned before any reload runs, and a name must be registered by a reload
 * before any lookup can find it.
 */
using UnityEngine;
using System.Collections.Generic;
using Kernys.Bson;

public class ModelEnemy
{
	/// <summary>
	/// Member i is fetched as AllEnemyConfigs["i"] for every i below Count, so the keys are
	/// expected to run from "0" with no gaps. Each member holds an enemy's id, name and per-level
	/// "info" array.
	/// </summary>
	public static BSONObject AllEnemyConfigs;
	/// <summary>
	/// Same layout as AllEnemyConfigs, plus a "skills" array for each boss.
	/// </summary>
	public static BSONObject AllBossConfigs;

	/// <summary>
	/// Cache keyed by config ID, then by level. A null value marks a level that ReloadEnemyData
	/// still has to fill, and level n is read from info[n - 1].
	/// </summary>
	public static Dictionary<string, Dictionary<int, EnemyData>> EnemyInfo = new Dictionary<string, Dictionary<int, EnemyData>>();
	public static Dictionary<string, Dictionary<int, BossData>> BossInfo = new Dictionary<string, Dictionary<int, BossData>>();

	/// <summary>
	/// Maps display name to config ID for both enemies and bosses. The first ID registered for a
	/// name is kept, so an enemy and a boss with the same name both resolve to whichever was loaded
	/// first.
	/// </summary>
	private static Dictionary<string, string> m_NameMapping = new Dictionary<string, string>();

	/// <summary>
	/// Adds a level 1 placeholder for each enemy ID, then fills every level of that ID that is
	/// still null. Calling it again therefore leaves levels that are already loaded untouched.
	/// </summary>
	public static void ReloadEnemyData()
	{
		for (int i = 0; i < AllEnemyConfigs.Count; i++)
		{
			// i + string.Empty turns the index into the member key, so 0 becomes "0".
			BSONObject EnemyConfigData = (BSONObject)AllEnemyConfigs[i + string.Empty];
			string ID = EnemyConfigData["id"].stringValue;

			if (!EnemyInfo.ContainsKey(ID))
			{
				EnemyInfo.Add(ID, new Dictionary<int, EnemyData>());
			}

			if(!EnemyInfo[ID].ContainsKey(1))
			{
				EnemyInfo[ID].Add(1, null);
			}

			if(!m_NameMapping.ContainsKey(EnemyConfigData["name"].stringValue))
			{
				m_NameMapping.Add(EnemyConfigData["name"].stringValue, ID);
			}

			// The keys are copied first, so assigning into EnemyInfo[ID] inside the loop does not
			// modify the collection being enumerated.
			List<int> InfoKeys = new List<int>(EnemyInfo[ID].Keys);

			foreach(int InfoKey in InfoKeys)
			{
				if(ModelEnemy.EnemyInfo[ID][InfoKey] != null)
					continue;

				// Level keys are 1-based and the info array is 0-based: level 1 reads info[0] and
				// level 3 reads info[2].
				BSONObject Info = (BSONObject)EnemyConfigData["info"][InfoKey - 1];
				// This local shadows the static EnemyInfo, which is why the static is qualified
				// with ModelEnemy throughout this loop.
				EnemyData EnemyInfo = new EnemyData();

				// Integer stats use int32Value, and fractional ones use doubleValue narrowed to
				// float. The config keys differ from the field names: "attack" fills Damage and
				// "chaos" fills ChaosPoint.
				EnemyInfo.ID = ID;
				EnemyInfo.HP = Info["hp"].int32Value;
				EnemyInfo.Damage = Info["attack"].int32Value;
				EnemyInfo.Defend = Info["defend"].int32Value;
				EnemyInfo.ChaosPoint = Info["chaos"].int32Value;
				EnemyInfo.CritRate = (float)Info["critical_rate"].doubleValue;
				EnemyInfo.CritMult = (float)Info["critical_mult"].doubleValue;
				EnemyInfo.Dodge = (float)Info["dodge"].doubleValue;
				EnemyInfo.Break = (float)Info["break"].doubleValue;
				EnemyInfo.UnBreak = (float)Info["unbreak"].doubleValue;
				EnemyInfo.EXP = Info["exp"].int32Value;
				EnemyInfo.SpeedAttack = (float)Info["speed_attack"].doubleValue;
				EnemyInfo.SpeedWalk = (float)Info["speed_walk"].doubleValue;
				EnemyInfo.SpeedRun = (float)Info["speed_run"].doubleValue;
				EnemyInfo.Range = (float)Info["range"].doubleValue;

				ModelEnemy.EnemyInfo[ID][InfoKey] = EnemyInfo;
			}
		}
	}

	/// <summary>
	/// Boss counterpart of ReloadEnemyData. It also parses the boss's "skills" array once per boss
	/// and gives that one list to every level filled in this pass.
	/// </summary>
	public static void ReloadBossData()
	{
		for (int i = 0; i < AllBossConfigs.Count; i++)
		{
			BSONObject BossConfigData = (BSONObject)AllBossConfigs[i + string.Empty];
			string ID = BossConfigData["id"].stringValue;

			if (!BossInfo.ContainsKey(ID))
			{
				BossInfo.Add(ID, new Dictionary<int, BossData>());
			}

			if(!BossInfo[ID].ContainsKey(1))
			{
				BossInfo[ID].Add(1, null);
			}

			if(!m_NameMapping.ContainsKey(BossConfigData["name"].stringValue))
			{
				m_NameMapping.Add(BossConfigData["name"].stringValue, ID);
			}

			// One list instance is shared by every level filled below, so editing one level's
			// Skills changes it for the others filled in the same pass.
			List<BossSkillData> SkillList = new List<BossSkillData>();
			// The cast to BSONArray means each boss config must carry a "skills" array. Each
			// element becomes one BossSkillData, in config order.
			foreach (BSONObject skillJSON in (BSONArray)BossConfigData["skills"])
			{
				BossSkillData bsd = new BossSkillData();
				bsd.Name = skillJSON["name"].stringValue;
				bsd.Duration = (float)skillJSON["duration"].doubleValue;
				bsd.Cooldown = (float)skillJSON["cooldown"].doubleValue;
				bsd.SpeedMovement = (float)skillJSON["movement_speed"].doubleValue;
				bsd.SpeedAttack = (float)skillJSON["attack_speed"].doubleValue;
				bsd.Damage = (float)skillJSON["damage"].doubleValue;
				bsd.Type = skillJSON["type"].stringValue;
				SkillList.Add(bsd);
			}

			List<int> InfoKeys = new List<int>(ModelEnemy.BossInfo[ID].Keys);
			
			foreach(int InfoKey in InfoKeys)
			{
				if(ModelEnemy.BossInfo[ID][InfoKey] != null)
					continue;

				BSONObject Info = (BSONObject)BossConfigData["info"][InfoKey - 1];
				BossData BossInfo = new BossData();

				BossInfo.ID = ID;
				BossInfo.HP = Info["hp"].int32Value;
				BossInfo.Damage = Info["attack"].int32Value;
				BossInfo.Defend = Info["defend"].int32Value;
				BossInfo.ChaosPoint = Info["chaos"].int32Value;
				BossInfo.CritRate = (float)Info["critical_rate"].doubleValue;
				BossInfo.CritMult = (float)Info["critical_mult"].doubleValue;
				BossInfo.Dodge = (float)Info["dodge"].doubleValue;
				BossInfo.Break = (float)Info["break"].doubleValue;
				BossInfo.UnBreak = (float)Info["unbreak"].doubleValue;
				BossInfo.EXP = Info["exp"].int32Value;
				BossInfo.SpeedAttack = (float)Info["speed_attack"].doubleValue;
				BossInfo.SpeedWalk = (float)Info["speed_walk"].doubleValue;
				BossInfo.SpeedRun = (float)Info["speed_run"].doubleValue;
				BossInfo.Range = (float)Info["range"].doubleValue;
				BossInfo.Skills = SkillList;

				ModelEnemy.BossInfo[ID][InfoKey] = BossInfo;
			}
		}
	}

	/// <summary>
	/// Overwrites level 1 and level lv of every enemy config whose name matches, whatever is
	/// cached. The loop does not stop at the first match, so duplicate names are each processed.
	/// The lv entry gets EXP 0, and when lv is 1 it is written second and replaces the level 1
	/// entry, so level 1 ends with EXP 0.
	/// </summary>
	public static void ReloadSpecificEnemyData(string name, int lv)
	{
		for (int i = 0; i < AllEnemyConfigs.Count; i++)
		{
			BSONObject EnemyConfigData = (BSONObject)AllEnemyConfigs[i + string.Empty];
			
			if(EnemyConfigData["name"].stringValue == name)
			{
				string ID = EnemyConfigData["id"].stringValue;

				if (!ModelEnemy.EnemyInfo.ContainsKey(ID))
				{
					ModelEnemy.EnemyInfo.Add(ID, new Dictionary<int, EnemyData>());
				}
				
				if(!ModelEnemy.EnemyInfo[ID].ContainsKey(1))
				{
					ModelEnemy.EnemyInfo[ID].Add(1, null);
				}

				if(!m_NameMapping.ContainsKey(EnemyConfigData["name"].stringValue))
				{
					m_NameMapping.Add(EnemyConfigData["name"].stringValue, ID);
				}

				// Level 1 always comes from info[0] and keeps its configured EXP.
				BSONObject Info = (BSONObject)EnemyConfigData["info"][0];
				EnemyData EnemyInfo = new EnemyData();
				
				EnemyInfo.ID = ID;
				EnemyInfo.HP = Info["hp"].int32Value;
				EnemyInfo.Damage = Info["attack"].int32Value;
				EnemyInfo.Defend = Info["defend"].int32Value;
				EnemyInfo.ChaosPoint = Info["chaos"].int32Value;
				EnemyInfo.CritRate = (float)Info["critical_rate"].doubleValue;
				EnemyInfo.CritMult = (float)Info["critical_mult"].doubleValue;
				EnemyInfo.Dodge = (float)Info["dodge"].doubleValue;
				EnemyInfo.Break = (float)Info["break"].doubleValue;
				EnemyInfo.UnBreak = (float)Info["unbreak"].doubleValue;
				EnemyInfo.EXP = Info["exp"].int32Value;
				EnemyInfo.SpeedAttack = (float)Info["speed_attack"].doubleValue;
				EnemyInfo.SpeedWalk = (float)Info["speed_walk"].doubleValue;
				EnemyInfo.SpeedRun = (float)Info["speed_run"].doubleValue;
				EnemyInfo.Range = (float)Info["range"].doubleValue;

				ModelEnemy.EnemyInfo[ID][1] = EnemyInfo;

				// lv 4 reads info[3]; lv must be 1 or more for a valid index.
				Info = (BSONObject)EnemyConfigData["info"][lv - 1];
				EnemyInfo = new EnemyData ();
				
				EnemyInfo.ID = ID;
				EnemyInfo.HP = Info["hp"].int32Value;
				EnemyInfo.Damage = Info["attack"].int32Value;
				EnemyInfo.Defend = Info["defend"].int32Value;
				EnemyInfo.ChaosPoint = Info["chaos"].int32Value;
				EnemyInfo.CritRate = (float)Info["critical_rate"].doubleValue;
				EnemyInfo.CritMult = (float)Info["critical_mult"].doubleValue;
				EnemyInfo.Dodge = (float)Info["dodge"].doubleValue;
				EnemyInfo.Break = (float)Info["break"].doubleValue;
				EnemyInfo.UnBreak = (float)Info["unbreak"].doubleValue;
				EnemyInfo.EXP = 0;
				EnemyInfo.SpeedAttack = (float)Info["speed_attack"].doubleValue;
				EnemyInfo.SpeedWalk = (float)Info["speed_walk"].doubleValue;
				EnemyInfo.SpeedRun = (float)Info["speed_run"].doubleValue;
				EnemyInfo.Range = (float)Info["range"].doubleValue;
				
				ModelEnemy.EnemyInfo[ID][lv] = EnemyInfo;
			}
		}
	}

	/// <summary>
	/// Overwrites only level lv of each boss config with this name, using EXP 0 and a freshly
	/// parsed skill list. Unlike ReloadSpecificEnemyData, it leaves level 1 as a null placeholder
	/// if nothing filled it before.
	/// </summary>
	public static void ReloadSpecificBossData(string name, int lv)
	{
		for (int i = 0; i < AllBossConfigs.Count; i++)
		{
			BSONObject BossConfigData = (BSONObject)AllBossConfigs[i + string.Empty];

			if(BossConfigData["name"].stringValue == name)
			{
				string ID = BossConfigData["id"].stringValue;
				
				if (!ModelEnemy.BossInfo.ContainsKey(ID))
				{
					ModelEnemy.BossInfo.Add(ID, new Dictionary<int, BossData>());
				}
				
				if(!ModelEnemy.BossInfo[ID].ContainsKey(1))
				{
					ModelEnemy.BossInfo[ID].Add(1, null);
				}

				if(!m_NameMapping.ContainsKey(BossConfigData["name"].stringValue))
				{
					m_NameMapping.Add(BossConfigData["name"].stringValue, ID);
				}

				List<BossSkillData> SkillList = new List<BossSkillData>();
				foreach (BSONObject skillJSON in (BSONArray)BossConfigData["skills"])
				{
					BossSkillData bsd = new BossSkillData();
					bsd.Name = skillJSON["name"].stringValue;
					bsd.Duration = (float)skillJSON["duration"].doubleValue;
					bsd.Cooldown = (float)skillJSON["cooldown"].doubleValue;
					bsd.SpeedMovement = (float)skillJSON["movement_speed"].doubleValue;
					bsd.SpeedAttack = (float)skillJSON["attack_speed"].doubleValue;
					bsd.Damage = (float)skillJSON["damage"].doubleValue;
					bsd.Type = skillJSON["type"].stringValue;
					SkillList.Add(bsd);
				}

				BSONObject Info = (BSONObject)BossConfigData["info"][lv - 1];
				BossData BossInfo = new BossData ();
				
				BossInfo.ID = ID;
				BossInfo.HP = Info["hp"].int32Value;
				BossInfo.Damage = Info["attack"].int32Value;
				BossInfo.Defend = Info["defend"].int32Value;
				BossInfo.ChaosPoint = Info["chaos"].int32Value;
				BossInfo.CritRate = (float)Info["critical_rate"].doubleValue;
				BossInfo.CritMult = (float)Info["critical_mult"].doubleValue;
				BossInfo.Dodge = (float)Info["dodge"].doubleValue;
				BossInfo.Break = (float)Info["break"].doubleValue;
				BossInfo.UnBreak = (float)Info["unbreak"].doubleValue;
				BossInfo.EXP = 0;
				BossInfo.SpeedAttack = (float)Info["speed_attack"].doubleValue;
				BossInfo.SpeedWalk = (float)Info["speed_walk"].doubleValue;
				BossInfo.SpeedRun = (float)Info["speed_run"].doubleValue;
				BossInfo.Range = (float)Info["range"].doubleValue;
				BossInfo.Skills = SkillList;

				ModelEnemy.BossInfo[ID][lv] = BossInfo;
			}
		}
	}

	/// <summary>
	/// Resolves the name through the shared mapping, then the level. A name or level not yet
	/// registered throws KeyNotFoundException, and a level still holding its placeholder returns
	/// null.
	/// </summary>
	public static EnemyData GetEnemyConfig(string name, int level)
	{
		return EnemyInfo[m_NameMapping[name]][level];
	}

	/// <summary>
	/// Same lookup against BossInfo. Because the mapping is shared, a name first registered by an
	/// enemy resolves to that enemy's ID here.
	/// </summary>
	public static BossData GetBossConfig(string name, int level)
	{
		return BossInfo[m_NameMapping[name]][level];
	}

	/// <summary>
	/// Reverse lookup by linear scan of the mapping. Returns the first name found whose ID matches,
	/// or null when none does.
	/// </summary>
	public static string GetNameByID(string id)
	{
		foreach (KeyValuePair<string, string> kvp in m_NameMapping)
		{
			if (kvp.Value == id)
			{
				return kvp.Key;
			}
		}
		
		return null;
	}
}

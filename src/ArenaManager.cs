/*
 * Sets up a timed one-on-one arena. Awake loads the opponent from Resources by its class type,
 * attaches an ArenaPlayer to the scene's player, and points the opponent's AI at that player. It
 * also reads the arena bounds from the walls tagged ArenaWall. Each running frame, Update counts
 * down the fight clock shown on TimerLabel and drops a random item inside the bounds every supply
 * interval. When the time runs out it sets the game state to Lose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArenaManager : MonoBehaviour {
    public static string GameID;
	public UILabel TimerLabel;

	private ArenaPlayer ap;
	
	/// <summary>
	/// Seconds between item drops. The fight length below is the limit after which the match counts
	/// as lost.
	/// </summary>
	private float TIME_TO_SUPPLY = 19f;
	private float TIME_OF_THE_FIGHT = 90f;

	private float totalTimer;
	private float supplyTimer;

	private int minutes;

	private float maxX;
	private float minX;
	private float maxZ;
	private float minZ;

	private string[] itemNames = {"HP", "SP", "ChaosStone"};

	void Awake() {

        GameObject eChar = Instantiate(Resources.Load(Constants.CHARACTER_PREFAS + ModelOpponent.Instance.Opponent.ClassType + "_Opp", typeof(GameObject))) as GameObject;
		Global.m_Enemies.Add(eChar.GetComponent<Character>());
		Global.m_Enemies[0].m_Transform.localPosition = new Vector3(0, 0f, 15);
		Global.m_Enemies[0].m_Transform.Rotate(Vector3.up, 180);

		ap = MonoSingleton<GameScene>.Instance.getPlayer.gameObject.AddComponent<ArenaPlayer>();
		ap.m_Player = MonoSingleton<GameScene>.Instance.getPlayer;
		
		ap.m_Op = Global.m_Enemies[0] as Opponent;
		ap.m_Op.GetComponent<AIController>().m_Target = ap.m_Player;
		
		totalTimer = TIME_OF_THE_FIGHT;
		supplyTimer = TIME_TO_SUPPLY;
		
		// The label shows mm:ss. For 90 seconds, minutes is 1 and the seconds part is 90 - 60 =
		// 30, which gives "01:30".
		minutes = (int)(totalTimer / 60);
		
		TimerLabel.gameObject.SetActive(true);
		TimerLabel.text = string.Format("{0:00}", minutes) + ":" + string.Format("{0:00}", (int)(totalTimer - minutes * 60));

		// Walls on the x = 0 line set the z bounds and walls on the z = 0 line set the x bounds.
		// Each bound is pulled 1 unit inward, and a bound with no matching wall stays at 0.
		GameObject[] walls = GameObject.FindGameObjectsWithTag("ArenaWall");

		foreach (GameObject wall in walls) {
			if (wall.transform.localPosition.x == 0) {
				if (wall.transform.localPosition.z > 0) {
					maxZ = wall.transform.localPosition.z - 1f;
				} 

				if (wall.transform.localPosition.z < 0) {
					minZ = wall.transform.localPosition.z + 1f;
				}
			}

			if (wall.transform.localPosition.z == 0) {
				if (wall.transform.localPosition.x > 0) {
					maxX = wall.transform.localPosition.x - 1f;
				}

				if (wall.transform.localPosition.x < 0) {
					minX = wall.transform.localPosition.x + 1f;
				}
			}
		}

		StartCoroutine (SetEnemyLevel());
	}
	
	/// <summary>
	/// Copies each side's Level into the other's m_EnemyLv after a 0.1 second delay rather than
	/// directly in Awake.
	/// </summary>
	IEnumerator SetEnemyLevel() {
		yield return new WaitForSeconds (0.1f);

		ap.m_Player.m_EnemyLv = ap.m_Op.Level;
		ap.m_Op.m_EnemyLv = ap.m_Player.Level;
	}

	void Update () {
		if (MonoSingleton<GameScene>.Instance.State == GameState.Running) {
			if (totalTimer > 0) {
				totalTimer -= Time.deltaTime;
				
				minutes = (int)(totalTimer / 60);
				
				TimerLabel.text = string.Format("{0:00}", minutes) + ":" + string.Format("{0:00}", (int)(totalTimer - minutes * 60));
				
				if (supplyTimer > 0) {
					supplyTimer -= Time.deltaTime;
				} else {
					// Random.Range with int arguments excludes the upper bound, so 0 to 3 picks
					// one of the three item names.
					MonoSingleton<ItemManager>.Instance.GenerateItemInArena(new Vector3(Random.Range(minX, maxX), 0.25f, Random.Range(minZ, maxZ)), itemNames[Random.Range(0, 3)]);
					supplyTimer = TIME_TO_SUPPLY;
				}
			} else {
				// Once the clock reaches zero, State is set to Lose on every frame that still
				// finds the game Running.
				MonoSingleton<GameScene>.Instance.State = GameState.Lose;
			}
		}
	}
}

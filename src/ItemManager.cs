using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle loot: drops the current wave's items (scene_wave_items: Gold, Gem, Chest, HP, SP, ChaosStone …)
/// as enemies die, the arena's supplies, and lets the local player collect what lies within reach.
/// Allies and the arena opponent collect through their own item triggers (tag "Item", named by kind).
/// </summary>
public class ItemManager : MonoSingleton<ItemManager> {
	private const string ITEM_PREFABS = "Prefabs/Items/";
	// Squared pick-up reach of the local player.
	private const float PICK_RANGE = 2.25f;
	// How fast the loot left at victory flies to the player.
	private const float GATHER_SPEED = 12f;

	public List<Transform> itemsList = new List<Transform>();

	/// <summary>
	/// An enemy died: the wave's items are spread over its enemies, so each kill drops one with chance
	/// items left / enemies left (this one included), and the last kill drops whatever is left.
	/// </summary>
	public void GenerateItem(Vector3 localPos) {
		WaveData wave = ModelScene.Scene.CurrentWave;
		if (wave == null) {
			return;
		}
		int items = 0;
		foreach (int number in wave.ItemNumber.Values) {
			items += number;
		}
		int enemies = MonoSingleton<GameScene>.Instance.m_CurNumberEnemy + 1;
		foreach (WaveEnemyInfo info in wave.EnemyNumber) {
			enemies += info.Number;
		}
		if (items <= 0 || Random.Range(0f, enemies) >= items) {
			return;
		}
		int pick = Random.Range(0, items);
		string itemName = null;
		foreach (KeyValuePair<string, int> item in wave.ItemNumber) {
			pick -= item.Value;
			if (item.Value > 0 && pick < 0) {
				itemName = item.Key;
				break;
			}
		}
		wave.ItemNumber[itemName]--;
		Drop(itemName, localPos);
	}

	/// <summary>
	/// The last boss fell: every item not dropped yet, from every wave, falls around it.
	/// </summary>
	public void GenerateAllItems(Vector3 localPos) {
		foreach (WaveData wave in ModelScene.Scene.WaveInfo) {
			foreach (string itemName in new List<string>(wave.ItemNumber.Keys)) {
				for (; wave.ItemNumber[itemName] > 0; wave.ItemNumber[itemName]--) {
					Drop(itemName, localPos + new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f)));
				}
			}
		}
	}

	public void GenerateItemInArena(Vector3 pos, string itemName) {
		Drop(itemName, pos);
	}

	private void Drop(string itemName, Vector3 localPos) {
		GameObject item = PoolManager.Spawn((GameObject)Resources.Load(ITEM_PREFABS + itemName, typeof(GameObject)));
		// Pickers tell the kind by name and tag.
		item.name = itemName;
		item.tag = "Item";
		item.transform.parent = transform;
		item.transform.localPosition = localPos;
		itemsList.Add(item.transform);
	}

	void Update() {
		if (!MonoSingleton<GameScene>.isInstanced) {
			return;
		}
		Player player = MonoSingleton<GameScene>.Instance.getPlayer;
		// After a win the player is paused, yet still gathers the loot flying to it.
		bool won = MonoSingleton<GameScene>.Instance.State == GameState.Win;
		if (player == null || player.CState == CharState.Dead || (player.isPaused && !won)) {
			return;
		}
		Vector3 playerPos = player.m_Transform.position;
		for (int i = itemsList.Count - 1; i >= 0; i--) {
			Transform item = itemsList[i];
			if (item == null || !item.gameObject.activeInHierarchy) {
				itemsList.RemoveAt(i);
				continue;
			}
			Vector3 offset = playerPos - item.position;
			offset.y = 0;
			if (offset.sqrMagnitude <= PICK_RANGE) {
				Collect(player, item);
			} else if (won) {
				item.position = Vector3.Lerp(item.position, item.position + offset, GATHER_SPEED * Time.deltaTime / offset.magnitude);
			}
		}
	}

	private void Collect(Player player, Transform item) {
		int value;
		ModelItemInGame.ItemIndicator.TryGetValue(item.name, out value);
		switch (item.name) {
			case "Gold":
				MonoSingleton<RewardSystem>.Instance.PickGold();
				break;
			case "Gem":
				MonoSingleton<RewardSystem>.Instance.PickGem(value > 0 ? value : 1);
				break;
			case "Chest":
				MonoSingleton<RewardSystem>.Instance.PickChest(value > 0 ? value : 1);
				break;
			case "HP":
				// value is a percentage of max HP, healed as negative damage.
				player.ApplyDamage(-(value * player.MaxHP / 100));
				player.StartCoroutine(player.PlayHealEffect(2f));
				break;
			case "SP":
				player.ReduceMP(-(value * player.MaxMP / 100));
				player.Circle.SetColor(Color.yellow);
				player.Circle.StartAnimation();
				break;
			case "ChaosStone":
				MonoSingleton<ChaosSystem>.Instance.AbsorbChaosPower(value);
				break;
		}
		itemsList.Remove(item);
		PoolManager.Despawn(item.gameObject);
	}
}

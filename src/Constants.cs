/*
 * Gathers the game's fixed values and small formulas in one static class: the server address,
 * resource folder paths, bag-slot name prefixes, prices, item upgrade, rank-up and evolve costs,
 * stamina constants, analytics action names and Messenger event names. The only value not fixed at
 * compile time is SERVER_URL, which reads the environment on every access. Event names are matched
 * by string between broadcasters and listeners such as AlertPopup, BagButton and PaymentScene.
 * NOT_ENOUGH_MONEY_TO_PAYMENT links the alert popup to the Payment screen through Global and the
 * Loading scene.
 */
using System;
using UnityEngine;

// The game's constants: server address, resource paths, prices and cost formulas, keys and event names.
public static class Constants
{
	// GAME_SERVER_URL (read at each access, so the game can be pointed at another server), without a trailing '/'.
	public static string SERVER_URL {
		get {
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			return (string.IsNullOrEmpty(url) ? "http://127.0.0.1:8080" : url).TrimEnd('/');
		}
	}
	public const int GAME_VERSION = 1;
	public const string STRING_NEW_VERSION = "A new version of the game is available. Please update to keep playing.";

	/// <summary>
	/// These are Resources.Load folders that end in '/', so a prefab name can be appended directly.
	/// </summary>
	public const string CHARACTER_PREFAS = "Prefabs/Characters/";
	public const string ENEMY_PREFABS = "Prefabs/Enemies/";
	public const string SKILL_PREFABS = "Prefabs/Skills/";
	public const string EFFECT_PREFABS = "Prefabs/Effects/";

	// Bag slot names are prefix + price "000000" + " " + id and the grid sorts them by name: equipped gear (in
	// slot order), boxes, materials, soul stones and stones come before the plain items, as '!' and '#' sort before digits.
	public const string ITEM_PREFIX_BOX = "#1";
	public const string ITEM_PREFIX_MATERIAL = "#2";
	public const string ITEM_PREFIX_SOUL_STONE = "#3";
	public const string ITEM_PREFIX_STONE = "#4";
	private static readonly string[] EQUIP_ORDER = { "weapon", "armor", "amulet", "helmet", "shoes", "avatar" };

	public static string GET_PREFIX_EUIPPED_BY_ITEM(string itemType)
	{
		// IndexOf gives the zero-based slot, so "armor" becomes "!2" and, priced 150, its slot
		// name starts "!2000150 ". A type that is not in EQUIP_ORDER gives -1 + 1, which is "!0".
		return "!" + (Array.IndexOf(EQUIP_ORDER, itemType) + 1);
	}

	public const int GROUP_ITEM_SLOT = 2;
	public const float SELL_ITEM_FACTOR = 0.5f;

	public const int PRICE_BAG_BUY_ITEM_SLOT = 2000;
	public const int PRICE_ENGAGEMENT_BUY_ATTACK_TURN = 2;
	public const int PRICE_BOSSCAVE_BOOST = 10;

	public static int UPGRADE_ITEM_COST(int levelRequired, int level)
	{
		// Both factors are offset by one, so level 0 still costs something. For example,
		// levelRequired 9 at level 2 costs 10 * 3 * 100 = 3000.
		return (levelRequired + 1) * (level + 1) * 100;
	}

	public static int RANKUP_ITEM_COST(int levelRequired, int star)
	{
		// Star 0 costs nothing. levelRequired 9 at star 3 costs 10 * 3 * 500 = 15000.
		return (levelRequired + 1) * star * 500;
	}

	public static int RANKUP_SOUL_STONE_AMOUNT(int levelRequired, int star)
	{
		// Integer division steps the multiplier every ten required levels. levelRequired 9 gives
		// star * 1, and levelRequired 25 at star 2 gives 2 * 3 = 6 stones.
		return star * (levelRequired / 10 + 1);
	}

	public static int EVOLVE_ITEM_COST(int levelRequired)
	{
		// levelRequired 9 costs 10 * 1000 = 10000.
		return (levelRequired + 1) * 1000;
	}

	// Stamina = ENERGY_BASE + 2 per level, less one per ENERGY_INTERVAL seconds still to go until full.
	public const int ENERGY_BASE = 20;
	/// <summary>
	/// At level 5 the maximum is 20 + 10 = 30. With 600 seconds still to go until full, that is 30
	/// - 2 = 28.
	/// </summary>
	public const int ENERGY_INTERVAL = 300;

	// Asks to go to the Payment screen; yes does what the money header's button does.
	public static void NOT_ENOUGH_MONEY_TO_PAYMENT(string kind)
	{
		// No "No" action is passed, so No just closes the popup and only Yes leaves the scene.
		Messenger.Broadcast<string, Action>(NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, Localization.Get("Not enough money"), delegate() {
			Global.PaymentState = kind;
			// The scene being left is recorded before the load replaces loadedLevelName.
			PersonalBackButton.PrevScene.Add(Application.loadedLevelName);
			Global.nextScene = "Payment";
			// False keeps the loading screen up until PaymentScene.DisplayItems gets the server's
			// answer and sets the flag back to true.
			Global.DestroyLoadingImmediate = false;
			// The switch goes through the Loading scene, with Global.nextScene naming the
			// destination.
			Application.LoadLevelAsync("Loading");
		});
	}

	public const string PLAYER_PREF_GOOGLE_LOGINED = "GoogleLogined";
	public const string PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME = "GoogleLoginFirstTime";
	public const string SOCKET_EVENT_MESSAGE = "message";

	public const string ANALYTICS_ACTION_USER_LOGIN = "User Login";
	public const string ANALYTICS_ACTION_USER_SIGNUP = "User Signup";
	public const string ANALYTICS_ACTION_CHARACTER_LEVEL = "Character Level";
	public const string ANALYTICS_ACTION_FINISH_SCENE = "Finish Scene";
	public const string ANALYTICS_ACTION_FINISH_ARENA = "Finish Arena";
	public const string ANALYTICS_ACTION_FINISH_BOSS = "Finish Boss";
	public const string ANALYTICS_ACTION_REVIVE = "Revive";
	public const string ANALYTICS_ACTION_SKILL_USE = "Skill Use";
	public const string ANALYTICS_ACTION_SKILL_UPGRADE = "Skill Upgrade";
	public const string ANALYTICS_ACTION_ITEM_FUSE = "Item Fuse";
	public const string ANALYTICS_ACTION_ITEM_RANKUP = "Item Rankup";
	public const string ANALYTICS_ACTION_ITEM_EVOLVE = "Item Evolve";
	public const string ANALYTICS_ACTION_SHOP_OPEN_BOX = "Shop Open Box";

	/// <summary>
	/// Each value is its own identifier. Messenger pairs a broadcast with its listeners by this
	/// string and by the argument types, so both sides must use the same constant and the same
	/// generic arguments.
	/// </summary>
	public const string NOTIFICATION_BOSS_CAVE_UPDATE_BOOST = "NOTIFICATION_BOSS_CAVE_UPDATE_BOOST";
	public const string NOTIFICATION_BOSS_CAVE_UPDATE_FRIEND_ALLIES = "NOTIFICATION_BOSS_CAVE_UPDATE_FRIEND_ALLIES";
	public const string NOTIFICATION_BOSS_CAVE_UPDATE_PARTY = "NOTIFICATION_BOSS_CAVE_UPDATE_PARTY";
	public const string NOTIFICATION_BOSS_CAVE_UPDATE_WORLD_ALLIES = "NOTIFICATION_BOSS_CAVE_UPDATE_WORLD_ALLIES";
	public const string NOTIFICATION_BOX_RESET_TIME_LABEL = "NOTIFICATION_BOX_RESET_TIME_LABEL";
	public const string NOTIFICATION_DISABLE_ALL_BAG_BUTTON = "NOTIFICATION_DISABLE_ALL_BAG_BUTTON";
	public const string NOTIFICATION_DISABLE_BAG_BUTTON = "NOTIFICATION_DISABLE_BAG_BUTTON";
	public const string NOTIFICATION_ENGAGEMENT_POPULATE_OPPONENT_ROW = "NOTIFICATION_ENGAGEMENT_POPULATE_OPPONENT_ROW";
	public const string NOTIFICATION_ENGAGEMENT_UPDATE_REWARD_LABEL = "NOTIFICATION_ENGAGEMENT_UPDATE_REWARD_LABEL";
	public const string NOTIFICATION_EQUIP_ITEM = "NOTIFICATION_EQUIP_ITEM";
	public const string NOTIFICATION_HAS_ARENA_NOTI = "NOTIFICATION_HAS_ARENA_NOTI";
	public const string NOTIFICATION_HAS_FREE_BOX = "NOTIFICATION_HAS_FREE_BOX";
	public const string NOTIFICATION_MAP_NAVIGATOR_CLICKED = "NOTIFICATION_MAP_NAVIGATOR_CLICKED";
	public const string NOTIFICATION_PLAYER_INFO = "NOTIFICATION_PLAYER_INFO";
	public const string NOTIFICATION_PLAYER_SLOT_ITEM = "NOTIFICATION_PLAYER_SLOT_ITEM";
	public const string NOTIFICATION_PLAYER_SLOT_ITEM_RESET = "NOTIFICATION_PLAYER_SLOT_ITEM_RESET";
	public const string NOTIFICATION_PLAYER_SLOT_ITEM_UNSELECT = "NOTIFICATION_PLAYER_SLOT_ITEM_UNSELECT";
	public const string NOTIFICATION_POPULATE_ITEM_SLOT_DATA = "NOTIFICATION_POPULATE_ITEM_SLOT_DATA";
	public const string NOTIFICATION_QUEST_CLAIM_MISC = "NOTIFICATION_QUEST_CLAIM_MISC";
	public const string NOTIFICATION_QUEST_CLAIM_TREASURE = "NOTIFICATION_QUEST_CLAIM_TREASURE";
	public const string NOTIFICATION_REFRESH_MONEY_STAT = "NOTIFICATION_REFRESH_MONEY_STAT";
	public const string NOTIFICATION_RELOAD_CHARACTER_NAME = "NOTIFICATION_RELOAD_CHARACTER_NAME";
	public const string NOTIFICATION_SET_FUSION_TRIBUTE = "NOTIFICATION_SET_FUSION_TRIBUTE";
	public const string NOTIFICATION_SHOW_ALERT_NOTICE = "NOTIFICATION_SHOW_ALERT_NOTICE";
	public const string NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK = "NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK";
	public const string NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK = "NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK";
	public const string NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK = "NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK";
	public const string NOTIFICATION_SHOW_ARROW_AFTER_TUT = "NOTIFICATION_SHOW_ARROW_AFTER_TUT";
	public const string NOTIFICATION_UPDATE_CREATE_CHARACTER_STAT = "NOTIFICATION_UPDATE_CREATE_CHARACTER_STAT";
	public const string NOTIFICATION_UPDATE_PLAYER_STAT = "NOTIFICATION_UPDATE_PLAYER_STAT";
	public const string NOTIFICATION_UPDATE_PLAYER_STAT_RESET = "NOTIFICATION_UPDATE_PLAYER_STAT_RESET";
}

// Stands in for the game server's config data: data/*.json, served as BSON files with their MD5.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
    public class GameData
    {
        /// <summary>The files ConfigLoader reads, in the order they are listed in /_config_files.</summary>
        public static readonly string[] ConfigFiles = {
            "character_class_info.bin", "character_class_level.bin", "skills_info.bin", "item_type.bin", "enemy.bin",
            "boss.bin", "scene.bin", "item_ingame.bin", "all_items.bin", "boss_stage.bin" };

        /// <summary>The parsed JSON by file name without extension ("scene", "all_items", …, and "server" for the server's own settings).</summary>
        public readonly Dictionary<string, JsonNode> Json = new Dictionary<string, JsonNode>();
        /// <summary>The BSON bytes and their lowercase hex MD5 by served name ("scene.bin").</summary>
        public readonly Dictionary<string, byte[]> Bin = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, string> Md5 = new Dictionary<string, string>();

        public GameData(string dir)
        {
            foreach (string file in ConfigFiles)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                JsonNode node = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, name + ".json")));
                Json[name] = node;
                byte[] bytes = ((BsonDocument)ToBson(node)).ToBson();
                Bin[file] = bytes;
                Md5[file] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
            }
            Json["server"] = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "server.json")));
        }

        public JsonObject Server { get { return (JsonObject)Json["server"]; } }

        /// <summary>The level of an EXP total, as the client counts it: the first level whose threshold is above it.</summary>
        public int Level(int exp)
        {
            JsonObject levels = (JsonObject)Json["character_class_level"];
            for (int i = 0; i < levels.Count; i++) if (exp < (int)levels[i.ToString()]) return i;
            return levels.Count - 1;
        }

        /// <summary>The entries of a config: the values of an object keyed "0".."n", or the elements of an array.</summary>
        public static List<JsonObject> Entries(JsonNode node)
        {
            List<JsonObject> list = new List<JsonObject>();
            if (node is JsonArray array)
                foreach (JsonNode n in array) list.Add((JsonObject)n);
            else
                foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)node) list.Add((JsonObject)kv.Value);
            return list;
        }

        /// <summary>The entry of a config list whose key field has this value, or null.</summary>
        public static JsonObject Find(JsonNode node, string key, string value)
        {
            foreach (JsonObject o in Entries(node))
                if ((string)o[key] == value) return o;
            return null;
        }

        // A number written with a point or exponent becomes a double, any other number an int32 (int64 past its range).
        static BsonValue ToBson(JsonNode node)
        {
            if (node == null) return BsonNull.Value;
            if (node is JsonObject obj)
            {
                BsonDocument doc = new BsonDocument();
                foreach (KeyValuePair<string, JsonNode> kv in obj) doc.Add(kv.Key, ToBson(kv.Value));
                return doc;
            }
            if (node is JsonArray array)
            {
                BsonArray list = new BsonArray();
                foreach (JsonNode n in array) list.Add(ToBson(n));
                return list;
            }
            JsonElement e = node.GetValue<JsonElement>();
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return new BsonString(e.GetString());
                case JsonValueKind.True: return BsonBoolean.True;
                case JsonValueKind.False: return BsonBoolean.False;
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) return new BsonDouble(double.Parse(raw, CultureInfo.InvariantCulture));
                    long l = long.Parse(raw, CultureInfo.InvariantCulture);
                    return l >= int.MinValue && l <= int.MaxValue ? (BsonValue)new BsonInt32((int)l) : new BsonInt64(l);
                default: return BsonNull.Value;
            }
        }
    }
}

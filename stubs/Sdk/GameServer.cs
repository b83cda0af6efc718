// Stands in for the game's own server (the *.example placeholder hosts the code posts to, ConfigManager.data_server
// among them): it answers the cmd= forms the code posts, from the profiles and events it has been sent (in memory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

public static class GameServer
{
	static readonly List<JsonObject> profiles = new List<JsonObject>();
	static int last_id;
	static JsonObject special_event;
	static JsonObject configs;
	static int config_version;

	/// <summary>The LogEvent forms received, field by field (for tests).</summary>
	public static readonly List<Dictionary<string, string>> Events = new List<Dictionary<string, string>>();

	/// <summary>What the studio uploaded as the current special event (its special_data.json): served by requestspecialevent.</summary>
	public static void PublishSpecialEvent(string specialDataJson) { special_event = JsonNode.Parse(specialDataJson).AsObject(); }

	/// <summary>What the studio uploaded as a new version of a config ("offers/current_offers.json"): served by requestconfigs.</summary>
	public static void PublishConfig(string relPath, string json)
	{
		if (configs == null) configs = new JsonObject();
		configs[relPath] = JsonNode.Parse(json);
		config_version++;
	}

	/// <summary>The stored profile of a user id as the server holds it, or null (for tests).</summary>
	public static string Profile(string userId)
	{
		JsonObject p = FindProfile(userId);
		return p == null ? null : p.ToJsonString();
	}

	/// <summary>One request as WWW makes it: the reply's text, or null and an error.</summary>
	internal static string Request(string url, List<KeyValuePair<string, string>> form, out string error)
	{
		error = null;
		Uri uri;
		// Unlike WWW, which reaches any host, this answers only hosts ending in .example. Others
		// fail as unresolved.
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			error = "Unsupported URL: " + url;
		else if (!uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
			error = "Couldn't resolve host '" + uri.Host + "'";
		else
		{
			var f = new Dictionary<string, string>();
			if (form != null)
				foreach (var kv in form) f[kv.Key] = kv.Value;
			string reply = null;
			try { reply = Answer(f); } catch (Exception) { }
			if (reply != null) return reply;
			error = "400 Bad Request";
		}
		return null;
	}

	static string Answer(Dictionary<string, string> f)
	{
		string cmd;
		f.TryGetValue("cmd", out cmd);
		switch (cmd)
		{
			case "SyncProfile": return SyncProfile(JsonNode.Parse(f["user_profile"]).AsObject());
			case "LogEvent":
				Events.Add(f);
				return new JsonObject { ["_id"] = Oid(NewId()) }.ToJsonString();
			case "requestspecialevent":
				bool newer = special_event != null && Num(special_event["spLvlVersion"]) > Num(f["spEvVersion"]);
				return new JsonObject { ["special_event_version"] = newer ? special_event.DeepClone() : new JsonObject() }.ToJsonString();
			case "requestconfigs":
				bool newer_configs = config_version > Num(f["config_version"]);
				return new JsonObject { ["config_version"] = config_version.ToString(CultureInfo.InvariantCulture), ["configs"] = newer_configs ? configs.DeepClone() : new JsonObject() }.ToJsonString();
			case "RecordList":
			{
				int level = int.Parse(f["level_id"]);
				var rows = Ranking(level, f["user_id"] == "-1" ? null : Circle(f["user_id"]));
				var page = rows.Skip(int.Parse(f["start"])).Take(int.Parse(f["count"]));
				return new JsonObject { ["scores"] = new JsonArray(page.Select(r => Row(r, level >= 10000)).ToArray()) }.ToJsonString();
			}
			case "specialrankingpos":
			{
				var rows = Ranking(int.Parse(f["level_id"]), null);
				int pos = rows.FindIndex(r => Id(r.Key) == f["user_id"]);
				return new JsonObject { ["position"] = pos < 0 ? -1 : pos + 1 }.ToJsonString();
			}
			case "winnerslist":
				return new JsonObject { ["winners"] = new JsonArray(Ranking(int.Parse(f["level_id"]), null).Take(3).Select(r => Row(r, true)).ToArray()) }.ToJsonString();
			case "userlocalinfo":
			{
				JsonObject p = FindProfile(f["user_id"]);
				if (p == null) return "{}";
				return new JsonObject { ["name"] = Copy(p["user_name"]), ["image"] = Copy(p["user_image"]), ["logins"] = Copy(p["social_logins"]) ?? new JsonArray() }.ToJsonString();
			}
		}
		return null;
	}

	// Stores the posted profile under its id (a new id for a user who has none yet, "0") and answers the stored document.
	static string SyncProfile(JsonObject sent)
	{
		string id = sent["_id"] == null ? "0" : sent["_id"].ToString();
		int i = profiles.FindIndex(p => Id(p) == id);
		sent["_id"] = Oid(id == "0" || id == "" ? NewId() : id);
		if (i < 0) profiles.Add(sent); else profiles[i] = sent;
		return sent.ToJsonString();
	}

	// The user's own profile and those of the friends listed in it (social_friends matched against social_logins).
	static HashSet<JsonObject> Circle(string userId)
	{
		var circle = new HashSet<JsonObject>();
		JsonObject me = FindProfile(userId);
		if (me == null) return circle;
		circle.Add(me);
		var friends = new HashSet<string>(Logins(me["social_friends"]));
		foreach (JsonObject p in profiles)
			if (Logins(p["social_logins"]).Any(friends.Contains)) circle.Add(p);
		return circle;
	}

	// Every (profile, record of that level) of the given profiles (all when null), best points first.
	static List<KeyValuePair<JsonObject, JsonNode>> Ranking(int level, HashSet<JsonObject> among)
	{
		var rows = new List<KeyValuePair<JsonObject, JsonNode>>();
		foreach (JsonObject p in profiles)
			if (among == null || among.Contains(p))
				foreach (JsonNode rec in p["levelRecords"] as JsonArray ?? new JsonArray())
					if (rec != null && Num(rec["level_id"]) == level) rows.Add(new KeyValuePair<JsonObject, JsonNode>(p, rec));
		return rows.OrderByDescending(r => Num(r.Value["points"])).ToList();
	}

	// A ranking row: the user's id and logins, and the level's record (alone when unwound, else in a one-item list).
	static JsonNode Row(KeyValuePair<JsonObject, JsonNode> r, bool unwind)
	{
		JsonNode rec = r.Value.DeepClone();
		return new JsonObject { ["_id"] = Copy(r.Key["_id"]), ["social_logins"] = Copy(r.Key["social_logins"]) ?? new JsonArray(), ["levelRecords"] = unwind ? rec : new JsonArray(rec) };
	}

	static IEnumerable<string> Logins(JsonNode list)
	{
		foreach (JsonNode l in list as JsonArray ?? new JsonArray())
			if (l != null) yield return l["service"] + "/" + l["id"];
	}

	static JsonObject FindProfile(string id) { return profiles.Find(p => Id(p) == id); }
	static string Id(JsonObject p) { return p["_id"]["$oid"].ToString(); }
	// Like a MongoDB ObjectId: the time in seconds, then a counter (ids stay unique across runs of the player).
	static string NewId() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString("x8") + (++last_id).ToString("x16"); }
	static JsonObject Oid(string id) { return new JsonObject { ["$oid"] = id }; }
	static JsonNode Copy(JsonNode n) { return n == null ? null : n.DeepClone(); }

	static double Num(object n)
	{
		double d;
		return n != null && double.TryParse(n.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
	}
}

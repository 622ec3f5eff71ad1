// Stand-in for the game's Parse server, in process: a store for each class seeded from
// data/classes.json, users with passwords and e-mails, and the game's two cloud functions.
// Failures carry the HTTP status line of Parse's REST answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Parse
{
	public static class ParseServer
	{
		sealed class Pointer
		{
			public string className, objectId;
		}

		static readonly object gate = new object();
		static Dictionary<string, Dictionary<string, Dictionary<string, object>>> store;
		static long clock = DateTime.UtcNow.Ticks;
		static int nextId;

		internal static Task<T> Run<T>(Func<T> work)
		{
			return Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
		}

		/// <summary>Empties the store and seeds it again from data/classes.json.</summary>
		public static void Reset()
		{
			lock (gate)
			{
				store = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
				JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(Engine.FindFolder("data"), "classes.json")));
				foreach (JProperty cls in seed.Properties())
					foreach (JObject row in cls.Value)
					{
						Dictionary<string, object> record = row.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
						string id = (string)record["objectId"];
						record.Remove("objectId");
						record["updatedAt"] = Now();
						Table(cls.Name)[id] = record;
					}
			}
		}

		static object Plain(JToken t)
		{
			if (t is JArray a) return a.Select(Plain).ToList();
			return ((JValue)t).Value;
		}

		static Dictionary<string, Dictionary<string, object>> Table(string className)
		{
			if (store == null) Reset();
			if (!store.TryGetValue(className, out Dictionary<string, Dictionary<string, object>> t)) store[className] = t = new Dictionary<string, Dictionary<string, object>>();
			return t;
		}

		/// <summary>
		/// Each call returns one tick (100 ns) later than the last, counting from the clock reading
		/// when the class was set up. This keeps updatedAt values strictly increasing, but unlike
		/// Parse's server they stay near that start time instead of following the wall clock.
		/// </summary>
		static DateTime Now() { return new DateTime(Interlocked.Increment(ref clock), DateTimeKind.Utc); }

		/// <summary>
		/// Ids here are sequential, so the first is obj0000001 and the next obj0000002, whereas
		/// Parse's server gives random ten-character alphanumeric ids.
		/// </summary>
		static string NewId() { return "obj" + Interlocked.Increment(ref nextId).ToString("D7"); }

		static object Encode(object v)
		{
			if (v is ParseObject po) { if (po.ObjectId == null) Save(po); return new Pointer { className = po.ClassName, objectId = po.ObjectId }; }
			if (v is IList list && !(v is string)) return list.Cast<object>().Select(Encode).ToList();
			return v;
		}

		static object Decode(object v)
		{
			if (v is Pointer p) { ParseObject o = ParseObject.Create(p.className); o.ObjectId = p.objectId; return o; }
			if (v is List<object> list) return list.Select(Decode).ToList();
			if (v is HashSet<string>) return null;
			return v;
		}

		static ParseObject Materialize(string className, string id, Dictionary<string, object> record)
		{
			ParseObject o = ParseObject.Create(className);
			o.ObjectId = id;
			Fill(o, record);
			return o;
		}

		static void Fill(ParseObject o, Dictionary<string, object> record)
		{
			foreach (KeyValuePair<string, object> kv in record)
			{
				if (kv.Key == "updatedAt") o.UpdatedAt = (DateTime)kv.Value;
				else if (kv.Key != "password" && !(kv.Value is HashSet<string>)) o.Set(kv.Key, Decode(kv.Value));
			}
		}

		/// <summary>Saves the object's fields and relation changes; a new object gets its id.</summary>
		internal static void Save(ParseObject o)
		{
			lock (gate)
			{
				Dictionary<string, Dictionary<string, object>> table = Table(o.ClassName);
				if (o.ObjectId == null) { o.ObjectId = NewId(); table[o.ObjectId] = new Dictionary<string, object>(); }
				if (!table.TryGetValue(o.ObjectId, out Dictionary<string, object> record)) throw new ParseException("404 Not Found: object not found for update");
				List<KeyValuePair<string, object>> fields;
				lock (o.data) fields = o.data.ToList();
				// Every field held on the client object is written back, changed or not. Parse's
				// SDK sends only the fields changed since the last save or fetch, so here a stale
				// copy overwrites whatever the server changed in between, such as fields set by a
				// cloud function.
				foreach (KeyValuePair<string, object> kv in fields) record[kv.Key] = Encode(kv.Value);
				ApplyRelations(o.relationAdds, record, (set, id) => set.Add(id));
				ApplyRelations(o.relationRemoves, record, (set, id) => set.Remove(id));
				record["updatedAt"] = Now();
				o.UpdatedAt = (DateTime)record["updatedAt"];
			}
		}

		static void ApplyRelations(Dictionary<string, List<ParseObject>> ops, Dictionary<string, object> record, Func<HashSet<string>, string, bool> apply)
		{
			lock (ops)
			{
				foreach (KeyValuePair<string, List<ParseObject>> op in ops)
				{
					if (!(record.TryGetValue(op.Key, out object r) && r is HashSet<string> set)) record[op.Key] = set = new HashSet<string>();
					foreach (ParseObject member in op.Value) { if (member.ObjectId == null) Save(member); apply(set, member.ObjectId); }
				}
				ops.Clear();
			}
		}

		internal static void Fetch(ParseObject o)
		{
			lock (gate)
			{
				if (o.ObjectId == null || !Table(o.ClassName).TryGetValue(o.ObjectId, out Dictionary<string, object> record)) throw new ParseException("404 Not Found: object not found");
				Fill(o, record);
			}
		}

		static bool Matches(string id, Dictionary<string, object> record, KeyValuePair<string, object> c)
		{
			if (c.Key == "objectId") return id == (string)c.Value;
			record.TryGetValue(c.Key, out object v);
			if (c.Value is ParseObject po) return v is Pointer p && p.objectId == po.ObjectId;
			if (v == null || c.Value == null) return v == c.Value;
			if (v is IConvertible && c.Value is IConvertible && !(v is string) && !(c.Value is string)) return Convert.ToDouble(v) == Convert.ToDouble(c.Value);
			return v.Equals(c.Value);
		}

		internal static List<ParseObject> Find(string className, List<KeyValuePair<string, object>> constraints, ParseObject relationOwner, string relationKey)
		{
			lock (gate)
			{
				HashSet<string> members = null;
				if (relationOwner != null)
				{
					members = new HashSet<string>();
					if (relationOwner.ObjectId != null && Table(relationOwner.ClassName).TryGetValue(relationOwner.ObjectId, out Dictionary<string, object> owner)
						&& owner.TryGetValue(relationKey, out object r) && r is HashSet<string> set) members = set;
				}
				// All matching rows come back in one list, whereas Parse's query endpoint returns
				// at most 100 rows unless a limit is set.
				return Table(className).Where(kv => (members == null || members.Contains(kv.Key)) && constraints.All(c => Matches(kv.Key, kv.Value, c)))
					.Select(kv => Materialize(className, kv.Key, kv.Value)).ToList();
			}
		}

		static string Hash(string password)
		{
			return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
		}

		internal static void SignUp(ParseUser user)
		{
			lock (gate)
			{
				if (string.IsNullOrEmpty(user.Username)) throw new ParseException("400 Bad Request: username missing");
				if (string.IsNullOrEmpty(user.password)) throw new ParseException("400 Bad Request: password missing");
				if (user.Email != null && !Regex.IsMatch(user.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new ParseException("400 Bad Request: invalid email address");
				// Only the username is checked for a duplicate. Parse's own server also refuses a
				// sign-up whose e-mail another user already has.
				if (Table("_User").Values.Any(r => (string)r["username"] == user.Username)) throw new ParseException("400 Bad Request: username " + user.Username + " already taken");
				Save(user);
				Table("_User")[user.ObjectId]["password"] = Hash(user.password);
			}
		}

		internal static ParseUser LogIn(string username, string password)
		{
			lock (gate)
			{
				KeyValuePair<string, Dictionary<string, object>> found = Table("_User")
					.FirstOrDefault(kv => (string)kv.Value["username"] == username && (string)kv.Value["password"] == Hash(password));
				if (found.Key == null) throw new ParseException("404 Not Found: invalid login parameters");
				return (ParseUser)Materialize("_User", found.Key, found.Value);
			}
		}

		internal static void LogOut() { Debug.Log("Parse: logged out"); }

		internal static void RequestPasswordReset(string email)
		{
			lock (gate)
				if (string.IsNullOrEmpty(email) || !Table("_User").Values.Any(r => r.TryGetValue("email", out object e) && (string)e == email))
					throw new ParseException("400 Bad Request: no user found with email " + email);
			Debug.Log("Parse: password reset e-mail sent to " + email);
		}

		internal static ParseObject CallFunction(string name, IDictionary<string, object> parameters)
		{
			lock (gate)
			{
				Dictionary<string, Dictionary<string, object>> monsters = Table("BarcodeMonster");
				string id;
				if (name == "getCodeInfo") id = GetCodeInfo(monsters, parameters["barcode"] as string, Convert.ToInt32(parameters["level"]));
				else if (name == "grantMonsterXP") id = GrantMonsterXP(monsters, (string)parameters["monsterID"], Convert.ToInt32(parameters["xpGrant"]), Convert.ToInt32(parameters["monsterWon"]));
				else throw new ParseException("400 Bad Request: invalid function " + name);
				monsters[id]["updatedAt"] = Now();
				return Materialize("BarcodeMonster", id, monsters[id]);
			}
		}

		/// <summary>
		/// The monster that holds the barcode; the first scan makes it from a base monster picked by
		/// the barcode, at the caller's level. Each call counts a scan.
		/// </summary>
		static string GetCodeInfo(Dictionary<string, Dictionary<string, object>> monsters, string barcode, int level)
		{
			if (string.IsNullOrEmpty(barcode)) throw new ParseException("400 Bad Request: barcode required");
			string id = monsters.FirstOrDefault(kv => (string)kv.Value["barcode"] == barcode).Key;
			if (id == null)
			{
				id = NewId();
				Dictionary<string, object> m = monsters[id] = new Dictionary<string, object>
				{
					{ "barcode", barcode }, { "level", (long)level }, { "XP", 0L }, { "fights", 0L }, { "wins", 0L }, { "scans", 0L },
					{ "bonusXP", 0.0 }, { "bonusGold", 0.0 }, { "bonusPhysicalDamage", 0.0 }, { "bonusMagicalDamage", 0.0 }
				};
				BecomeBaseMonster(m, barcode, PowerLevels().Min());
				long[] weights = barcode.Select(c => (long)(c % 10) + 1).Concat(new long[] { 1, 1, 1, 1 }).Take(4).ToArray();
				long total = 40 + 3 * (level - 1);
				string[] stats = { "STR", "DEX", "INT", "VIT" };
				for (int i = 0; i < 4; i++) m[stats[i]] = total * weights[i] / weights.Sum();
				m["VIT"] = (long)m["VIT"] + total - stats.Sum(s => (long)m[s]);
			}
			monsters[id]["scans"] = Convert.ToInt64(monsters[id]["scans"]) + 1;
			return id;
		}

		static IEnumerable<long> PowerLevels() { return Table("BaseMonster").Values.Select(b => Convert.ToInt64(b["POWERLEVEL"])); }

		/// <summary>Takes the name, art, element, flying and skills of a base monster of that power.</summary>
		static void BecomeBaseMonster(Dictionary<string, object> m, string barcode, long power)
		{
			long pick = barcode.Aggregate(0L, (h, c) => (h * 31 + c) % 1000003);
			List<Dictionary<string, object>> bases = Table("BaseMonster").Values.Where(b => Convert.ToInt64(b["POWERLEVEL"]) == power)
				.OrderBy(b => Convert.ToInt64(b["MONSTERNUMBER"])).ToList();
			Dictionary<string, object> baseMonster = bases[(int)(pick % bases.Count)];
			m["monsterName"] = baseMonster["MONSTERNAME"];
			m["assetName"] = baseMonster["ASSETNAME"];
			m["element"] = baseMonster["ELEMENTNAME"];
			m["flying"] = baseMonster["FLYING"];
			m["powerLevel"] = power;
			List<string> skills = Table("BaseSkill").Where(kv => Convert.ToInt64(kv.Value["powerLevel"]) == power).Select(kv => kv.Key).OrderBy(k => k).ToList();
			for (int i = 1; i <= 3; i++)
				if (skills.Count >= i) m["skill" + i] = new Pointer { className = "BaseSkill", objectId = skills[(int)((pick + i) % skills.Count)] };
				else m.Remove("skill" + i);
		}

		/// <summary>
		/// One more fight, monsterWon more wins and the XP added. Levels come at the game's thresholds
		/// (10 at level 1, each next one adding the last one's 0.75 power), each adding 3 stat points;
		/// every 5 levels the barcode passes to a base monster of the next power, where there is one.
		/// </summary>
		static string GrantMonsterXP(Dictionary<string, Dictionary<string, object>> monsters, string id, int xpGrant, int monsterWon)
		{
			if (id == null || !monsters.TryGetValue(id, out Dictionary<string, object> m)) throw new ParseException("404 Not Found: monster not found");
			m["fights"] = Convert.ToInt64(m["fights"]) + 1;
			m["wins"] = Convert.ToInt64(m["wins"]) + monsterWon;
			long xp = Convert.ToInt64(m["XP"]) + xpGrant, level = Convert.ToInt64(m["level"]);
			int required = 10;
			for (int l = 1; l < level; l++) required += (int)(float)Math.Pow(required, 0.75f);
			while (xp >= required)
			{
				xp -= required;
				level++;
				required += (int)(float)Math.Pow(required, 0.75f);
				foreach (string stat in new[] { "STR", "DEX", "VIT" }) m[stat] = Convert.ToInt64(m[stat]) + 1;
			}
			m["XP"] = xp;
			m["level"] = level;
			long power = Convert.ToInt64(m["powerLevel"]);
			if (level / 5 + 1 > power && PowerLevels().Contains(power + 1)) BecomeBaseMonster(m, (string)m["barcode"], power + 1);
			return id;
		}
	}
}

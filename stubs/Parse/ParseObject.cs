// Stand-in for Parse's Unity SDK (namespace Parse): the calls the game makes, answered by the
// in-process stand-in for the game's Parse server (ParseServer). Tasks complete off the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ParseClassNameAttribute : Attribute
	{
		public string ClassName;
		public ParseClassNameAttribute(string className) { ClassName = className; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParseFieldNameAttribute : Attribute
	{
		public string FieldName;
		public ParseFieldNameAttribute(string fieldName) { FieldName = fieldName; }
	}

	/// <summary>
	/// This stub carries only a message, whereas Parse's ParseException also has a Code (an
	/// ErrorCode value) that callers can switch on.
	/// </summary>
	public class ParseException : Exception
	{
		public ParseException(string message) : base(message) { }
	}

	public static class ParseClient
	{
		public static string ApplicationId { get; private set; }
		public static void Initialize(string applicationId, string dotnetKey)
		{
			ApplicationId = applicationId;
			Debug.Log("Parse initialized for " + applicationId);
		}
	}

	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID, dotnetKey;
		void Start() { ParseClient.Initialize(applicationID, dotnetKey); }
	}

	public class ParseObject
	{
		internal static readonly Dictionary<string, Type> subclasses = new Dictionary<string, Type>();
		internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
		internal readonly Dictionary<string, List<ParseObject>> relationAdds = new Dictionary<string, List<ParseObject>>();
		internal readonly Dictionary<string, List<ParseObject>> relationRemoves = new Dictionary<string, List<ParseObject>>();

		public string ObjectId { get; set; }
		public DateTime? UpdatedAt { get; internal set; }

		internal string ClassName { get { return ClassNameOf(GetType()); } }

		internal static string ClassNameOf(Type t)
		{
			ParseClassNameAttribute a = t.GetCustomAttribute<ParseClassNameAttribute>();
			return a != null ? a.ClassName : typeof(ParseUser).IsAssignableFrom(t) ? "_User" : t.Name;
		}

		internal static ParseObject Create(string className)
		{
			Type t;
			lock (subclasses) if (!subclasses.TryGetValue(className, out t)) t = className == "_User" ? typeof(ParseUser) : typeof(ParseObject);
			return (ParseObject)Activator.CreateInstance(t);
		}

		public static void RegisterSubclass<T>() where T : ParseObject, new()
		{
			lock (subclasses) subclasses[ClassNameOf(typeof(T))] = typeof(T);
		}

		string FieldName(string propertyName)
		{
			PropertyInfo p = GetType().GetProperty(propertyName);
			ParseFieldNameAttribute a = p == null ? null : p.GetCustomAttribute<ParseFieldNameAttribute>();
			return a != null ? a.FieldName : propertyName;
		}

		internal T Get<T>(string key)
		{
			object v;
			lock (data) if (!data.TryGetValue(key, out v)) return default(T);
			if (v == null || v is T) return (T)v;
			return (T)Convert.ChangeType(v, typeof(T));
		}

		internal void Set(string key, object value) { lock (data) data[key] = value; }

		protected T GetProperty<T>(string propertyName) { return Get<T>(FieldName(propertyName)); }
		protected void SetProperty<T>(T value, string propertyName) { Set(FieldName(propertyName), value); }

		public ParseRelation<T> GetRelation<T>(string key) where T : ParseObject { return new ParseRelation<T>(this, key); }
		protected ParseRelation<T> GetRelationProperty<T>(string propertyName) where T : ParseObject { return GetRelation<T>(FieldName(propertyName)); }

		public Task SaveAsync() { return ParseServer.Run(() => { ParseServer.Save(this); return true; }); }
	}

	public static class ParseExtensions
	{
		/// <summary>Fills the object from the server; the answer is the same object.</summary>
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return ParseServer.Run(() => { ParseServer.Fetch(obj); return obj; });
		}
	}

	public class ParseRelation<T> where T : ParseObject
	{
		readonly ParseObject owner;
		readonly string key;

		internal ParseRelation(ParseObject owner, string key) { this.owner = owner; this.key = key; }

		/// <summary>Changes are saved with their owner.</summary>
		public void Add(T obj) { Pending(owner.relationAdds).Add(obj); Pending(owner.relationRemoves).Remove(obj); }
		public void Remove(T obj) { Pending(owner.relationRemoves).Add(obj); Pending(owner.relationAdds).Remove(obj); }

		List<ParseObject> Pending(Dictionary<string, List<ParseObject>> ops)
		{
			lock (ops)
			{
				if (!ops.TryGetValue(key, out List<ParseObject> list)) ops[key] = list = new List<ParseObject>();
				return list;
			}
		}

		public ParseQuery<T> Query { get { return new ParseQuery<T>(ParseObject.ClassNameOf(typeof(T)), null, owner, key); } }
	}

	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly List<KeyValuePair<string, object>> constraints;
		readonly ParseObject relationOwner;
		readonly string relationKey;

		public ParseQuery() : this(ParseObject.ClassNameOf(typeof(T))) { }
		public ParseQuery(string className) : this(className, null, null, null) { }

		internal ParseQuery(string className, List<KeyValuePair<string, object>> constraints, ParseObject owner, string key)
		{
			this.className = className;
			this.constraints = constraints ?? new List<KeyValuePair<string, object>>();
			relationOwner = owner;
			relationKey = key;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			List<KeyValuePair<string, object>> more = new List<KeyValuePair<string, object>>(constraints) { new KeyValuePair<string, object>(key, value) };
			return new ParseQuery<T>(className, more, relationOwner, relationKey);
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseServer.Run(() => ParseServer.Find(className, constraints, relationOwner, relationKey).Cast<T>().ToList().AsEnumerable());
		}

		public Task<T> FirstAsync()
		{
			return ParseServer.Run(() =>
			{
				T first = ParseServer.Find(className, constraints, relationOwner, relationKey).Cast<T>().FirstOrDefault();
				if (first == null) throw new ParseException("404 Not Found: no results found for query");
				return first;
			});
		}
	}

	public class ParseUser : ParseObject
	{
		internal string password;

		public string Username { get { return Get<string>("username"); } set { Set("username", value); } }
		public string Email { get { return Get<string>("email"); } set { Set("email", value); } }
		public string Password { private get { return password; } set { password = value; } }

		/// <summary>
		/// Unlike Parse's SignUpAsync, this does not make the new user the current user, because
		/// the stub keeps no current user at all.
		/// </summary>
		public Task SignUpAsync() { return ParseServer.Run(() => { ParseServer.SignUp(this); return true; }); }

		/// <summary>
		/// The task gives back a fresh copy of the user's record and sets no ParseUser.CurrentUser,
		/// unlike Parse's LogInAsync.
		/// </summary>
		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseServer.Run(() => ParseServer.LogIn(username, password));
		}

		/// <summary>
		/// This only writes a log line, whereas Parse's LogOut also ends the session and clears the
		/// current user.
		/// </summary>
		public static void LogOut() { ParseServer.LogOut(); }

		public static Task RequestPasswordResetAsync(string email)
		{
			return ParseServer.Run(() => { ParseServer.RequestPasswordReset(email); return true; });
		}
	}

	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return ParseServer.Run(() => (T)(object)ParseServer.CallFunction(name, parameters));
		}
	}
}

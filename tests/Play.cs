using System;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh install played through the host's commands, with the web server on data/.</summary>
public class Play
{
	public readonly GameHost Host;
	public string Screen;

	public Play(string webRoot = null)
	{
		Environment.SetEnvironmentVariable("WWW_ROOT", webRoot ?? Engine.FindFolder("data"));
		UnityEngine.Random.seed = 7;
		Host = new GameHost();
	}

	public Play Do(params string[] commands)
	{
		foreach (string c in commands) Screen = Host.Run(c);
		return this;
	}

	public static ParseController Parse { get { return ParseController.Instance; } }
	public static ParseBarcodeWarsUser User { get { return ParseController.Instance.currentUser; } }

	public static T Scene<T>() where T : Component { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

	/// <summary>Signs up a new user from the Login screen; the game then opens the first-hero screen.</summary>
	public Play SignUp(string name = "alice")
	{
		return Do("wait 3", "tap createNewButton", "type emailInput " + name + "@example.com", "type usernameInput " + name,
			"type passwordInput secret1", "tap createButton", "wait 1");
	}

	/// <summary>Signs up and takes the first free hero, ending at Home with no dialog open.</summary>
	public Play WithHero(string name = "alice")
	{
		return SignUp(name).Do("tap nextButton", "tap nextButton", "tap nextButton", "tap heroASelect", "type heroNameInput Bravo", "tap createButton", "tap nextButton", "tap nextButton",
			"wait 1", "tap nextButton", "tap nextButton", "wait 1");
	}

	/// <summary>The camera sees the code at the next scan, from the Scanner screen.</summary>
	public Play Scan(string code)
	{
		return Do("scan " + code, Screen.Contains("button RescanButton") ? "tap RescanButton" : "tap ScanButton", "wait 1");
	}

	public static T Server<T>(string key, object value) where T : ParseObject
	{
		return new ParseQuery<T>().WhereEqualTo(key, value).FirstAsync().Result;
	}

	/// <summary>A copy of data/ whose version file says what is given.</summary>
	public static string WebRoot(int version, int messagesVersion)
	{
		string dir = Path.Combine(Path.GetTempPath(), "webroot-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "android_version.json"), "{\"version\":" + version + ",\"gameMessagesVersion\":" + messagesVersion
			+ ",\"gameMessages\":[\"TODAY: DOUBLE MONSTERS\"],\"versionMessages\":[\"PLEASE UPDATE\"],\"gameMessageAction\":\"OK\"}");
		return dir;
	}
}

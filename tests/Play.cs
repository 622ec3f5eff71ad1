using System;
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

	/// <summary>Signs up a new user from the Login screen; the game then opens the first-hero screen.</summary>
	public Play SignUp(string name = "alice", string password = "secret1")
	{
		return Do("wait 3", "tap createNewButton", "type emailInput " + name + "@example.com", "type usernameInput " + name,
			"type passwordInput " + password, "tap createButton", "wait 1");
	}

	/// <summary>Signs up and takes the first free hero, ending at Home.</summary>
	public Play WithHero(string name = "alice")
	{
		return SignUp(name).Do("wait 1", "tap heroASelect", "type heroNameInput Bravo", "tap createButton", "tap nextButton", "tap nextButton", "wait 1");
	}
}

/*
 * Drives the game from text commands and reports what a player would see. The constructor wipes
 * prefs and server data, registers prefabs and scenes with Engine, and loads Splash. Run reads a
 * line, runs most commands through Engine.OnMainThread, then steps frames with Wait before
 * answering with Screen. Find, Tap and Screen all walk the same Shown view, which drops inactive
 * objects and parked slide panels, so a name resolves only to something on screen. URL and quit
 * events queue until the next Screen prints and clears them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Parse;
using UnityEngine;

/// <summary>
/// The host example's commands, one a line, on a fresh install of the game: the engine stand-in's
/// frames, taps, text entry, sliders, keys, the camera's code, and what the screen shows.
/// </summary>
public class GameHost
{
	/// <summary>
	/// Wait advances game time in these fixed slices, so the half-second SettleTime is 15 frames.
	/// </summary>
	public const float FrameTime = 1 / 30f;
	/// <summary>Game time each command is followed by, so its answer shows.</summary>
	public const float SettleTime = 0.5f;

	public bool Quit { get; private set; }
	readonly List<string> events = new List<string>();

	public GameHost()
	{
		Engine.Quit();
		PlayerPrefs.DeleteAll();
		ParseServer.Reset();
		Prefabs.Register();
		Engine.SceneExists = Scenes.All.ContainsKey;
		Engine.SceneBuilder = Scenes.Load;
		Engine.UrlOpened = url => events.Add("opened URL: " + url);
		Engine.QuitRequested = () => { events.Add("the game quit"); Quit = true; };
		Launch();
	}

	void Launch()
	{
		Application.LoadLevel("Splash");
		Wait(FrameTime);
	}

	public void Wait(float seconds)
	{
		// The 1e-4 slack absorbs float drift in t: Wait(0.5) stops after t reaches 15/30 rather
		// than running a 16th frame, and Wait(0) runs none. A quit ends the wait early.
		for (float t = 0; t < seconds - 1e-4f && !Quit; t += FrameTime) Engine.Frame(FrameTime);
	}

	/// <summary>Runs one command and answers the screen after it.</summary>
	public string Run(string line)
	{
		// The line splits into at most three words, so rest keeps its spaces: "type usernameInput
		// my name" gives arg usernameInput and rest "my name".
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return Screen();
		string arg = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : string.Empty;
		if (words[0] == "wait") Wait(float.Parse(arg, CultureInfo.InvariantCulture));
		else if (words[0] == "quit") Quit = true;
		else
		{
			// Other commands run through Engine.OnMainThread, and half a second of frames follows
			// so the tweens and handlers the command starts show up in the answer.
			Engine.OnMainThread(() => Command(words[0], arg, rest));
			Wait(SettleTime);
		}
		return Screen();
	}

	void Command(string command, string arg, string rest)
	{
		switch (command)
		{
			// arg and rest are joined back together, so tap also accepts names that contain
			// spaces.
			case "tap": Tap((arg + " " + rest).Trim()); break;
			case "type":
				UIInput input = Find(arg).GetComponent<UIInput>();
				input.text = rest;
				input.Submit();
				break;
			case "slide": Find(arg).GetComponent<UISlider>().sliderValue = float.Parse(rest, CultureInfo.InvariantCulture); break;
			case "key": Input.PressKey(KeyCode.Escape); break;
			case "scan": EasyCodeScanner.codeInView = arg; break;
			case "load": Application.LoadLevel(arg); break;
			// Unlike the constructor, restart keeps prefs and server data, so an account made
			// earlier survives the relaunch.
			case "restart":
				Engine.Quit();
				Quit = false;
				Launch();
				break;
			default: throw new ArgumentException("unknown command: " + command);
		}
	}

	void Tap(string name)
	{
		GameObject target = Find(name);
		// On item buttons the message sits on a child, imageButton. A tap on a disabled UIButton
		// is ignored without an error.
		UIButtonMessage message = target.GetComponent<UIButtonMessage>() ?? target.GetComponentInChildren<UIButtonMessage>();
		if (message == null) throw new ArgumentException("nothing to tap on " + name);
		UIButton button = message.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return;
		message.gameObject.SendMessage("OnClick");
	}

	/// <summary>The last shown object of that name (dialogs sit above the screen); "a/b" names b under a.</summary>
	public GameObject Find(string path)
	{
		string[] names = path.Split('/');
		// Each earlier name in the path only has to be some ancestor, not the direct parent, and
		// their order is not checked. When several objects match, the last one in Shown's
		// depth-first order wins.
		GameObject found = Shown().LastOrDefault(g => g.name == names[names.Length - 1] && names.Take(names.Length - 1).All(a => Ancestors(g).Any(p => p.name == a)));
		if (found == null) throw new ArgumentException("nothing shown is named " + path);
		return found;
	}

	static IEnumerable<GameObject> Ancestors(GameObject g)
	{
		for (Transform t = g.transform.parent; t != null; t = t.parent) yield return t.gameObject;
	}

	/// <summary>Active objects on screen: slide panels parked offscreen are left out.</summary>
	static IEnumerable<GameObject> Shown()
	{
		foreach (GameObject root in Engine.Roots())
			foreach (GameObject g in Shown(root)) yield return g;
	}

	static IEnumerable<GameObject> Shown(GameObject g)
	{
		// An inactive object hides its whole subtree. So does a slide panel whose x is a full
		// screen width or more from centre, which is where Build.Panel parks panels that start
		// closed.
		if (!g.activeInHierarchy || (g.GetComponent<SlidePanelController>() != null && Math.Abs(g.transform.position.x) >= UnityEngine.Screen.width)) yield break;
		yield return g;
		foreach (Transform child in g.transform)
			foreach (GameObject d in Shown(child.gameObject)) yield return d;
	}

	/// <summary>The scene's name, each shown label, input and button, and the open dialogs.</summary>
	public string Screen()
	{
		StringBuilder screen = new StringBuilder("== " + Application.loadedLevelName + " ==\n");
		foreach (string e in events) screen.Append(e).Append('\n');
		events.Clear();
		List<GameObject> shown = Shown().ToList();
		// An input's own label is already printed on the input line, so it is left out of the
		// plain labels.
		HashSet<GameObject> skip = new HashSet<GameObject>(shown.Select(g => g.GetComponent<UIInput>()).Where(i => i != null && i.label != null).Select(i => i.label.gameObject));
		foreach (GameObject g in shown)
		{
			bool dialog = g.GetComponent<PopoverDialog>() || g.GetComponent<ErrorDialog>() || g.GetComponent<YesNoDialog>() || g.GetComponent<LogoutDialog>();
			UILabel label = g.GetComponent<UILabel>();
			UIInput input = g.GetComponent<UIInput>();
			PixelImageButton item = g.GetComponent<PixelImageButton>();
			// Each object prints as the first kind it matches: dialog, item, input, button,
			// slider, then label. Buttons inside an item are folded into the item line, and
			// continuation lines of a label are indented to match.
			if (dialog) screen.Append("[dialog ").Append(g.name.Replace("(Clone)", string.Empty)).Append("]\n");
			else if (item != null) screen.Append("item ").Append(g.name).Append(item.SelectedBackground.activeSelf ? " (selected)" : string.Empty).Append('\n');
			else if (input != null) screen.Append("input ").Append(g.name).Append(": ").Append(input.text).Append('\n');
			else if (g.GetComponent<UIButtonMessage>() != null && !Ancestors(g).Any(a => a.GetComponent<PixelImageButton>()))
				screen.Append("button ").Append(g.name).Append(g.GetComponent<UIButton>().isEnabled ? string.Empty : " (disabled)").Append('\n');
			else if (g.GetComponent<UISlider>() != null) screen.Append("slider ").Append(g.name).Append(": ").Append(g.GetComponent<UISlider>().sliderValue.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
			else if (label != null && !skip.Contains(g) && !string.IsNullOrEmpty(label.text)) screen.Append("  ").Append(label.text.Replace("\n", "\n  ")).Append('\n');
		}
		return screen.ToString();
	}
}

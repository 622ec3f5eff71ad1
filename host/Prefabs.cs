/*
 * Registers a builder with Engine.Prefabs for each prefab path the game loads, and maps the script
 * fields ending in Prefab to those paths for Build.Fill through Get. Each dialog script is created
 * and filled by Dialog, then gets its buttons wired and any parts moved or hidden. Register has to
 * run before a scene loads one of these paths.
 */
using System.Collections.Generic;
using UnityEngine;
using static Build;

/// <summary>
/// The prefabs the code loads or holds, registered with the engine stand-in: the game controller's
/// UI root, the four dialogs, the grid button, the hit and skill-name labels and particle effects.
/// </summary>
static class Prefabs
{
	static readonly Dictionary<string, string> byField = new Dictionary<string, string>
	{
		{ "buttonPrefab", "Prefabs/UI/PixelImageButton" }, { "hitLabelPrefab", "Prefabs/Battle/HitLabel" },
		{ "skillNameLabelPrefab", "Prefabs/Battle/SkillNameLabel" }, { "EffectPrefab", "Prefabs/Battle/SkillEffect" },
		{ "HitPrefab", "Prefabs/Battle/HitEffect" }, { "CriticalHitPrefab", "Prefabs/Battle/CriticalHitEffect" }
	};

	/// <summary>
	/// The lookup uses the exact field name, so case matters, as in EffectPrefab against
	/// hitLabelPrefab. A field name with no entry throws KeyNotFoundException.
	/// </summary>
	public static GameObject Get(string field) { return (GameObject)Resources.Load(byField[field]); }

	public static void Register()
	{
		Engine.Prefabs["Prefabs/SceneLayout/GameController NGUI"] = () =>
		{
			GameObject root = new GameObject("GameController NGUI");
			Child(root, "UIPanel").AddComponent<UIPanel>();
			return root;
		};
		Engine.Prefabs["Prefabs/UI/General/Popover Dialog"] = () =>
		{
			PopoverDialog d = Dialog<PopoverDialog>("Popover Dialog");
			Buttons(d, "nextButton", "NextButtonHit");
			// Fill made nextButtonLabel a sibling of the button; moving it under nextButton lets a
			// path such as nextButton/nextButtonLabel find it.
			d.nextButtonLabel.transform.parent = d.nextButton.transform;
			Handlers(d, "CloseButtonHit");
			d.OptionalTexture.gameObject.SetActive(false);
			return d.gameObject;
		};
		Engine.Prefabs["Prefabs/UI/General/ErrorDialog"] = () =>
		{
			ErrorDialog d = Dialog<ErrorDialog>("ErrorDialog");
			d.backgroundSprite.gameObject.AddComponent<BoxCollider>();
			Handlers(d, "OKButtonPressed");
			return d.gameObject;
		};
		Engine.Prefabs["Prefabs/UI/General/YesNo Dialog"] = () =>
		{
			YesNoDialog d = Dialog<YesNoDialog>("YesNo Dialog");
			Handlers(d, "OnYesPress", "OnNoPress");
			return d.gameObject;
		};
		Engine.Prefabs["Prefabs/UI/General/Logout Dialog"] = () =>
		{
			LogoutDialog d = Dialog<LogoutDialog>("Logout Dialog");
			Add<UILabel>(d.gameObject, "textLabel").text = "DO YOU WANT TO LOG OUT?";
			Handlers(d, "OnYesPress", "OnNoPress");
			return d.gameObject;
		};
		Engine.Prefabs[byField["buttonPrefab"]] = () =>
		{
			// infoLabel moves under a new infoGroup child. imageButton gets the button and message
			// components that Tap and Screen look for, and the selected background starts hidden,
			// so a new item shows no "(selected)".
			PixelImageButton b = Dialog<PixelImageButton>("PixelImageButton");
			b.infoLabel.transform.parent = Child(b.gameObject, "infoGroup").transform;
			b.imageButton.AddComponent<UIButton>();
			b.imageButton.AddComponent<UIButtonMessage>();
			b.SelectedBackground.SetActive(false);
			return b.gameObject;
		};
		Engine.Prefabs[byField["hitLabelPrefab"]] = () => FloatingLabel<HitLabelController>("HitLabel").gameObject;
		Engine.Prefabs[byField["skillNameLabelPrefab"]] = () => FloatingLabel<SkillNameLabelController>("SkillNameLabel").gameObject;
		foreach (string effect in new[] { "EffectPrefab", "HitPrefab", "CriticalHitPrefab" })
		{
			string name = byField[effect];
			// Each effect is an empty object named after the last segment of its path, so
			// Prefabs/Battle/HitEffect gives HitEffect. Because name is declared inside the loop,
			// each lambda keeps its own path.
			Engine.Prefabs[name] = () => new GameObject(name.Substring(name.LastIndexOf('/') + 1));
		}
	}

	static T Dialog<T>(string name) where T : Component
	{
		T d = new GameObject(name).AddComponent<T>();
		Fill(d);
		return d;
	}

	/// <summary>A label that drifts and fades over a second, then destroys itself.</summary>
	static T FloatingLabel<T>(string name) where T : Component
	{
		T c = new GameObject(name).AddComponent<T>();
		UILabel label = Child(c.gameObject, "label").AddComponent<UILabel>();
		typeof(T).GetField("label").SetValue(c, label);
		foreach (string field in new[] { "positionTween", "colorTween" })
		{
			// Each tween's type comes from the script's field. Both tweens sit on the label child
			// and report to the controller's object when they finish.
			UITweener tween = (UITweener)label.gameObject.AddComponent(typeof(T).GetField(field).FieldType);
			tween.eventReceiver = c.gameObject;
			tween.callWhenFinished = "DestroyLabel";
			typeof(T).GetField(field).SetValue(c, tween);
		}
		return c;
	}
}

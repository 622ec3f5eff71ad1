using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Helpers that lay out scene objects as the editor would: a child object for each field a script
/// names, buttons, inputs and sliders wired to the handlers the code defines.
/// </summary>
public static class Build
{
	static readonly Type[] wiredByScene = { typeof(SceneController), typeof(SlidePanelController), typeof(Fighter), typeof(BottomUIController) };

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	public static T Add<T>(GameObject parent, string name) where T : Component
	{
		return (T)Part(parent, name, typeof(T));
	}

	/// <summary>An inactive root that the scene is built under, then activated.</summary>
	public static GameObject Root(string name)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		return root;
	}

	/// <summary>Fills each empty field a game script names with a child object of its type.</summary>
	public static void Fill(Component c)
	{
		if (c.GetType().Assembly != typeof(SceneController).Assembly) return;
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.GetValue(c) is UnityEngine.Object existing && existing != null) continue;
			if (f.Name == "cacheSelectedButton") continue;
			if (f.Name.EndsWith("Prefab")) f.SetValue(c, Prefabs.Get(f.Name));
			else if (f.FieldType == typeof(GameObject)) f.SetValue(c, Child(c.gameObject, f.Name));
			else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && !wiredByScene.Any(t => t.IsAssignableFrom(f.FieldType)))
				f.SetValue(c, Part(c.gameObject, f.Name, f.FieldType));
		}
	}

	static Component Part(GameObject parent, string name, Type type)
	{
		GameObject go = Child(parent, name);
		Component part = go.AddComponent(type);
		if (part is UIButton) Child(go, name + "Label").AddComponent<UILabel>();
		if (part is UIInput input) input.label = Child(go, name + "Label").AddComponent<UILabel>();
		if (part is UITweener tween) tween.enabled = false;
		Fill(part);
		if (part is Voxelator v)
		{
			foreach (GameObject face in new[] { v.EdgeMesh, v.FrontFace, v.BackFace }) { face.AddComponent<MeshFilter>(); face.AddComponent<MeshRenderer>(); }
			v.EdgeMesh.AddComponent<MeshCollider>();
			go.AddComponent<RotateOnDrag>();
		}
		if (part is ProgressBar bar)
		{
			bar.BackgroundBar.transform.localScale = new Vector3(bar.Width - 2, bar.Height - 2, 1);
			Move(bar.DeltaBarTweenScale, bar.DeltaBar.gameObject);
			Move(bar.DeltaBarTweenColor, bar.DeltaBar.gameObject);
			Move(bar.CurrentBarTweenScale, bar.CurrentBar.gameObject);
		}
		return part;
	}

	static void Move(Component c, GameObject to) { c.transform.parent = to.transform; }

	/// <summary>A click on the object sends handler to target.</summary>
	public static GameObject Message(GameObject button, GameObject target, string handler)
	{
		if (button.GetComponent<UIButton>() == null) button.AddComponent<UIButton>();
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = handler;
		return button;
	}

	/// <summary>A button named after the handler it calls.</summary>
	public static GameObject Button(GameObject parent, Component target, string handler)
	{
		GameObject button = Child(parent, handler);
		Child(button, handler + "Label").AddComponent<UILabel>();
		return Message(button, target.gameObject, handler);
	}

	/// <summary>Wires the buttons a script holds in fields: field name, then its handler, in pairs.</summary>
	public static void Buttons(Component owner, params string[] fieldsAndHandlers)
	{
		for (int i = 0; i < fieldsAndHandlers.Length; i += 2)
		{
			object held = owner.GetType().GetField(fieldsAndHandlers[i]).GetValue(owner);
			Message(held as GameObject ?? ((Component)held).gameObject, owner.gameObject, fieldsAndHandlers[i + 1]);
		}
	}

	/// <summary>Buttons named after the handlers they call on target.</summary>
	public static void Handlers(Component target, params string[] handlers)
	{
		foreach (string h in handlers) Button(target.gameObject, target, h);
	}

	public static void Submit(UIInput input, Component receiver, string handler, int maxChars = 0)
	{
		input.eventReceiver = receiver.gameObject;
		input.functionName = handler;
		input.maxChars = maxChars;
	}

	public static void Slider(UISlider slider, Component receiver, string handler)
	{
		slider.eventReceiver = receiver.gameObject;
		slider.functionName = handler;
	}

	public static void Hide(params Component[] parts)
	{
		foreach (Component c in parts) c.gameObject.SetActive(false);
	}

	/// <summary>A slide panel: its own tween, parent scene and grid button; offscreen panels wait right.</summary>
	public static T Panel<T>(SceneController scene, string name, bool onscreen) where T : SlidePanelController
	{
		T panel = Child(scene.gameObject, name).AddComponent<T>();
		panel.panelTweenPosition = panel.gameObject.AddComponent<TweenPosition>();
		panel.panelTweenPosition.enabled = false;
		panel.panelTweenPosition.duration = 0.3f;
		panel.parentSceneController = scene;
		panel.transform.localPosition = new Vector3(onscreen ? 0 : Screen.width * 2, 0, 0);
		Fill(panel);
		Handlers(panel, "ClosePanel");
		return panel;
	}

	/// <summary>The top bar SetupTopUI looks for and the bottom bar with its screen buttons.</summary>
	public static void Bars(SceneController scene)
	{
		scene.TopUI = Child(scene.gameObject, "TopUIPanel");
		scene.TopUI.AddComponent<UIPanel>();
		foreach (string label in new[] { "levelValueLabel", "xpValueLabel", "goldValueLabel" }) Add<UILabel>(scene.TopUI, label);
		scene.BottomMenuUI = Child(scene.gameObject, "BottomMenuUI");
		scene.BottomMenuUI.AddComponent<UIPanel>();
		BottomUIController bar = scene.BottomMenuUI.AddComponent<BottomUIController>();
		Fill(bar);
		Buttons(bar, "HomeButton", "HomeButtonPressed", "HeroesButton", "HeroSelectPressed", "ScanButton", "ScanButtonPressed",
			"MonstersButton", "MonstersButtonPressed", "ShopButton", "ShopButtonPressed");
		Handlers(bar, "BattleButtonPressed", "QuestButtonPressed", "ItemsButtonPressed");
	}
}

// Stand-in for the NGUI UI library: widgets keep their state; buttons, inputs and sliders send their
// messages; grids, tweens and helpers do their work over game time. Members the game calls.
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
	public int lineWidth;
	public bool password;
	public string processedText { get { return text; } }
}

public class UISprite : UIWidget
{
	public string spriteName;
	/// <summary>Sizes the sprite to its image: one unit a pixel of the placeholder atlas.</summary>
	public void MakePixelPerfect() { transform.localScale = new Vector3(64, 64, 1); }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1;
	public Vector4 clipRange;
}

public class UIAnchor : MonoBehaviour { }

public class UIDraggablePanel : MonoBehaviour
{
	Vector3 origin;
	void Awake() { origin = transform.localPosition; }
	/// <summary>Scrolls back to the start.</summary>
	public void ResetPosition() { transform.localPosition = origin; }
}

public class UIButton : MonoBehaviour
{
	/// <summary>A disabled button takes no click.</summary>
	public bool isEnabled = true;
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	/// <summary>A click sends functionName to the target with the clicked object.</summary>
	void OnClick() { (target ?? gameObject).SendMessage(functionName, gameObject); }
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public string defaultText = string.Empty;
	public int maxChars;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	string value = string.Empty;

	public string text
	{
		get { return value; }
		set { this.value = value ?? string.Empty; if (label != null) label.text = this.value; }
	}

	/// <summary>Return pressed: the receiver gets functionName with the text.</summary>
	public void Submit() { (eventReceiver ?? gameObject).SendMessage(functionName, value); }
}

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	float value = 1;

	/// <summary>A change sends functionName to the receiver with the new value.</summary>
	public float sliderValue
	{
		get { return value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == this.value) return;
			this.value = v;
			if (eventReceiver != null) eventReceiver.SendMessage(functionName, v);
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellHeight = 100;

	/// <summary>Orders the children by name and lays them out in a column.</summary>
	public void Reposition()
	{
		transform.children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < transform.children.Count; i++) transform.children[i].localPosition = new Vector3(0, -cellHeight * i, 0);
	}
}

public static class NGUITools
{
	/// <summary>Instantiates the prefab under the parent, at its origin.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	public static void DestroyChildren(this Transform t)
	{
		foreach (Transform child in t) Object.Destroy(child.gameObject);
	}
}

public static class NGUIMath
{
	/// <summary>World bounds of the active widgets under t; a widget's size is its scale.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
	{
		UIWidget[] widgets = t.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(t.position, Vector3.zero);
		Bounds b = new Bounds(widgets[0].transform.position, widgets[0].transform.lossyScale);
		foreach (UIWidget w in widgets) b.Encapsulate(new Bounds(w.transform.position, w.transform.lossyScale));
		return b;
	}
}

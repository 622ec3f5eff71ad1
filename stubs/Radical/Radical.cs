// Stand-in for the Radical helper library: DestroyChildren removes a transform's children at once.
using UnityEngine;

public static class Radical
{
	public static void DestroyChildren(Transform t)
	{
		foreach (Transform child in t) Object.DestroyImmediate(child.gameObject);
	}
}

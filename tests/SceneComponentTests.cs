/*
 * Drives the components that only a scene places by stepping the engine's frame loop directly,
 * with no GameHost. Each test starts from Fresh, which quits the engine before making its object.
 * It then sets inputs or fields, runs a fixed span of frames and checks transforms.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 25: the components only a scene places, run by the engine stand-in's frame loop.</summary>
public class SceneComponentTests
{
	static GameObject Fresh(string name)
	{
		Engine.Quit();
		return new GameObject(name);
	}

	static void Run(float seconds)
	{
		// Runs whole frames of FrameTime until the span is covered. The 1e-4 margin stops float
		// drift from adding one extra frame.
		for (float t = 0; t < seconds - 1e-4f; t += GameHost.FrameTime) Engine.Frame(GameHost.FrameTime);
	}

	[Fact]
	public void Job25_SpinTurnsItsObjectAtItsSpeed()
	{
		Spin spin = Fresh("spinner").AddComponent<Spin>();
		spin.spinDirection = Spin.DIRECTION.Y;
		spin.spinSpeed = 30;
		Run(1);
		Assert.Equal(30, spin.transform.localRotation.eulerAngles.y, 1);
		spin.backwards = true;
		Run(2);
		// 30 degrees forward for 1 second, then 60 backward over 2 seconds, gives -30, which reads
		// as 330.
		Assert.Equal(330, spin.transform.localRotation.eulerAngles.y, 1);
	}

	[Fact]
	public void Job25_RotateOnDragFollowsADragThatStartsOnItsCollider()
	{
		GameObject model = Fresh("model");
		new GameObject("Main Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -100);
		model.AddComponent<BoxCollider>().size = new Vector3(50, 50, 50);
		RotateOnDrag drag = model.AddComponent<RotateOnDrag>();
		Run(1);
		// With no touch, the model spins on its own about y.
		Assert.True(drag.CurrentSpinSpeed.y < 0);
		Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(Screen.width / 2f, Screen.height / 2f) } };
		Run(GameHost.FrameTime);
		Quaternion before = model.transform.localRotation;
		Assert.Equal(Vector3.zero, drag.CurrentSpinSpeed);
		Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(-10, 0) } };
		Run(GameHost.FrameTime);
		float turned = (model.transform.localRotation.eulerAngles.y - before.eulerAngles.y + 360) % 360;
		// Each pixel of drag turns the model by 1024/Screen.width degrees, and the drag sets a
		// spin speed of 300.
		Assert.Equal(10 * 1024f / Screen.width, turned, 1);
		Assert.Equal(300, drag.CurrentSpinSpeed.y, 1);
		Input.touches = new[] { new Touch { phase = TouchPhase.Ended } };
		Run(GameHost.FrameTime);
		// After the drag ends, a touch at the corner misses the collider, so the spin carries on.
		Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(0, 0) } };
		Run(GameHost.FrameTime);
		Assert.NotEqual(Vector3.zero, drag.CurrentSpinSpeed);
		// Touches are static, so they are cleared to keep them from leaking into later tests.
		Input.touches = new Touch[0];
	}

	[Fact]
	public void Job25_ScaleToScreenSizeAndPixelPerfectResizerScaleToTheScreen()
	{
		PixelPerfectResizer resizer = Fresh("ui").AddComponent<PixelPerfectResizer>();
		GameObject background = new GameObject("background");
		background.transform.parent = resizer.transform;
		ScaleToScreenSize scaler = background.AddComponent<ScaleToScreenSize>();
		scaler.snapToWidth = true;
		Run(GameHost.FrameTime * 2);
		// The resizer scales its root by the screen width over 640, and the width-snapped child
		// takes a local x scale of 640 with y left at 1.
		Assert.Equal(Screen.width / 640f, resizer.transform.localScale.x, 3);
		Assert.Equal(640, background.transform.localScale.x, 1);
		Assert.Equal(1, background.transform.localScale.y);
	}

	[Fact]
	public void Job25_CenterChildrenCentresTheirWidgets()
	{
		UI_CenterChildren center = Fresh("row").AddComponent<UI_CenterChildren>();
		center.direction = UI_CenterChildren.Direction.Horizontal;
		GameObject[] cells = { new GameObject("cell"), new GameObject("cell") };
		float[] xs = { 100f, 300f };
		for (int i = 0; i < 2; i++)
		{
			GameObject child = cells[i];
			float x = xs[i];
			child.transform.parent = center.transform;
			child.transform.localPosition = new Vector3(x, 40, 0);
			child.transform.localScale = new Vector3(20, 20, 1);
			child.AddComponent<UISprite>();
		}
		Run(GameHost.FrameTime);
		// Cells at 100 and 300 span a row centred on 200. Moving it to 0 gives -100 and 100, and y
		// keeps its 40.
		Assert.Equal(-100, cells[0].transform.localPosition.x, 2);
		Assert.Equal(100, cells[1].transform.localPosition.x, 2);
		Assert.Equal(40, cells[1].transform.localPosition.y, 2);
	}
}

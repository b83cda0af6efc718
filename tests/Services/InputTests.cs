using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class InputTests
{
	/// <summary>
	/// The 2 × 1 box is centred on the button, so one at x covers x-1 to x+1 and -0.5 to 0.5 in y.
	/// </summary>
	static mUIButton Button(string path, int depth, float x = 0, Transform parent = null)
	{
		GameObject go = Make(path, parent);
		go.transform.position = new Vector3(x, 0, 0);
		go.AddComponent<Box2D>().box_rect = new Rect(-1, -0.5f, 2, 1);
		mUIButton b = go.AddComponent<mUIButton>();
		b.but_name = go.name;
		b.depth = depth;
		b.press_duration = 0.05f;
		return b;
	}

	static void Touch(TouchPhase phase, params Vector2[] at)
	{
		Touch[] t = new Touch[at.Length];
		// A finger's id is its index, so finger i keeps the same id from one call to the next.
		for (int i = 0; i < at.Length; i++) t[i] = new Touch(i, phase, at[i]);
		Input.SetTouches(t);
		Host.Step();
		NoErrors();
	}

	[Fact] // Job 7: a finger down and up on a button presses it, releases it and clicks it (its sound plays).
	public void TouchPressesAndClicksAButton()
	{
		World.Reset();
		Boot();
		mUIButton play = null;
		Host.Build(() => play = Button("play_bt", 0));
		play.press_sound = new AudioClip { name = "click" };
		Touch(TouchPhase.Began, Screen(0.5f, 0));
		Assert.True(InputTouchManager.GetButtonDown("play_bt"));
		Assert.Equal(Screen(0.5f, 0), InputTouchManager.GetButtonClick("play_bt"));
		Touch(TouchPhase.Stationary, Screen(0.5f, 0));
		Touch(TouchPhase.Stationary, Screen(0.5f, 0));
		Assert.True(InputTouchManager.GetButton("play_bt") && !InputTouchManager.GetButtonDown("play_bt"));
		// Holding the button plays no sound; the click is heard only after release and a few
		// frames.
		Assert.False(Played("click"));
		Touch(TouchPhase.Ended, Screen(0.5f, 0));
		Assert.True(InputTouchManager.GetButtonUp("play_bt"));
		// An empty touch list leaves no finger for the frames that follow.
		Input.SetTouches();
		Host.Run(5);
		Assert.True(Played("click"));
		Assert.False(InputTouchManager.GetButton("play_bt"));
		NoErrors();
	}

	[Fact] // A touch the system cancels lets go of its button; with no touch axis of that name, the input manager's axis is read.
	public void CancelledTouchLetsGoAndHardwareAxisIsRead()
	{
		World.Reset();
		Boot();
		Host.Build(() => Button("play_bt", 0));
		Touch(TouchPhase.Began, Screen(0.5f, 0));
		Touch(TouchPhase.Canceled, Screen(0.5f, 0));
		// Touch with no points sets an empty list, so the cancelled finger is gone.
		Touch(TouchPhase.Ended);
		Assert.False(InputTouchManager.GetButton("play_bt"));
		Input.SetAxis("menu_cursor.x", 0.5f);
		Assert.Equal(new Vector2(0.5f, 0), InputTouchManager.GetAxis("menu_cursor"));
		NoErrors();
	}

	[Fact] // The deepest button takes the touch; a panel's layer block and the depth block leave out the others; the mouse clicks too.
	public void DepthAndLayerBlocksDecideWhoGetsTheTouch()
	{
		World.Reset();
		Boot();
		Host.Build(() => {
			Button("back_bt", 0);
			Button("ok_bt", 5);
			Button("Menu.Pause/resume_bt", 1, 3);
			Button("top_bt", 9999, 3);
		});
		// At x=0 both back_bt (depth 0) and ok_bt (depth 5) are under the finger and the deeper
		// ok_bt takes it; at x=3, top_bt (9999) wins over resume_bt (1).
		Touch(TouchPhase.Began, Screen(0, 0), Screen(3, 0));
		Assert.True(InputTouchManager.GetButton("ok_bt") && !InputTouchManager.GetButton("back_bt"));
		Assert.True(InputTouchManager.GetButton("top_bt") && !InputTouchManager.GetButton("resume_bt"));
		// With the Menu.Pause block pushed, ok_bt, outside that layer, loses its finger, while
		// top_bt at depth 9999 keeps its own.
		InputTouchManager.PushLayerBlock("Menu.Pause");
		Touch(TouchPhase.Stationary, Screen(0, 0), Screen(3, 0));
		Assert.False(InputTouchManager.GetButton("ok_bt"));
		Assert.True(InputTouchManager.GetButton("top_bt"));
		InputTouchManager.PopLayerBlock("Menu.Pause");
		Touch(TouchPhase.Ended, Screen(0, 0), Screen(3, 0));
		Touch(TouchPhase.Ended);
		// A depth block of 6 is above both ok_bt (5) and back_bt (0), so the mouse presses
		// neither; -10000 lets ok_bt through on the next step.
		InputTouchManager.SetDepthBlock(6);
		Input.SetMousePosition(Screen(0, 0));
		Input.SetMouseButton(0, true);
		Host.Step();
		Assert.False(InputTouchManager.GetButton("ok_bt") || InputTouchManager.GetButton("back_bt"));
		InputTouchManager.SetDepthBlock(-10000);
		Host.Step();
		Assert.True(InputTouchManager.GetButton("ok_bt") && !InputTouchManager.GetButtonDown("ok_bt"));
		// attack_bt has no widget; the hardware button of that name is still reported.
		Input.SetButton("attack_bt", true);
		Host.Step();
		Assert.True(InputTouchManager.GetButtonDown("attack_bt"));
		NoErrors();
	}

	[Fact] // The joystick follows the finger within its radius and goes back; the scroll zone gives the drag, the pinch zone the spread.
	public void JoystickScrollAndPinchGiveTheirAxes()
	{
		World.Reset();
		Boot();
		Host.Build(() => {
			mUIJoystick joy = Make("joystick").AddComponent<mUIJoystick>();
			joy.transform.position = new Vector3(-4, -2, 0);
			joy.joystickName = "joystick_move";
			joy.joyRadius = 1; joy.joyRange = new Vector2(1, 1); joy.joyRecoverySpeed = 1000;
			joy.joyInputCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			joy.screenZones.Add(new Rect(0, 0, 640, 360));
			Make("joystick/joystick_bull");
			mUIScrollZone scroll = Make("map_zone").AddComponent<mUIScrollZone>();
			scroll.scrollZoneName = "map_scroll";
			scroll.screenZones.Add(new Rect(0.5f, 0, 0.5f, 1));
			mUIPinchZone pinch = Make("map_zone").AddComponent<mUIPinchZone>();
			pinch.pinchZoneName = "map_pinch";
			pinch.screenZones.Add(new Rect(0.5f, 0, 0.5f, 1));
		});
		// The joystick is at (-4, -2) and the finger two units right of it; the radius of 1 clamps
		// this to an axis of (1, 0) and the bull to x=1.
		Touch(TouchPhase.Began, Screen(-2, -2));
		Host.Run(2);
		Assert.Equal(new Vector2(1, 0), InputTouchManager.GetAxis("joystick_move"));
		Assert.Equal(1f, GameObject.Find("joystick_bull").transform.localPosition.x, 3);
		Touch(TouchPhase.Ended, Screen(-2, -2));
		Touch(TouchPhase.Ended);
		Host.Run(2);
		Assert.Equal(Vector2.zero, InputTouchManager.GetAxis("joystick_move"));
		Touch(TouchPhase.Began, Screen(1, 0));
		// The drag from (1, 0) to (1.5, 0.25) is the scroll axis of (0.5, 0.25).
		Touch(TouchPhase.Moved, Screen(1.5f, 0.25f));
		Assert.Equal(new Vector2(0.5f, 0.25f), InputTouchManager.GetAxis("map_scroll"));
		// The fingers go from 1 apart to 2 apart, so the pinch axis x is 2 - 1 = 1.
		Touch(TouchPhase.Moved, Screen(1, 0), Screen(2, 0));
		Touch(TouchPhase.Moved, Screen(0.5f, 0), Screen(2.5f, 0));
		Assert.Equal(1f, InputTouchManager.GetAxis("map_pinch").x, 3);
		Touch(TouchPhase.Ended, Screen(0.5f, 0), Screen(2.5f, 0));
		Touch(TouchPhase.Ended);
		Assert.Equal(Vector2.zero, InputTouchManager.GetAxis("map_scroll"));
		NoErrors();
	}

	[Fact] // The scroll strip follows the drag and, let go, springs to the item it was dragged to; sent back to it, or to the last item left, it glides there.
	public void ScrollStripSnapsToTheDraggedItem()
	{
		World.Reset();
		Boot();
		mUIScrollStrip strip = null;
		Host.Build(() => {
			strip = Make("relic_strip").AddComponent<mUIScrollStrip>();
			strip.stripName = "relic_strip";
			for (int i = 0; i < 3; i++)
			{
				GameObject item = Make("relic_strip/item_" + i);
				item.AddComponent<mUILayout>().sizeBox = item.AddComponent<Box2D>();
				item.GetComponent<Box2D>().box_rect = new Rect(-1, -1, 2, 2);
			}
		});
		Host.Step();
		Assert.Equal(3, strip.GetItemCount());
		Touch(TouchPhase.Began, Screen(5, 0));
		Touch(TouchPhase.Moved, Screen(3.5f, 0));
		Touch(TouchPhase.Moved, Screen(1.8f, 0));
		// A drag from x=5 to x=1.8 moves the strip 3.2 to the left.
		Assert.Equal(-3.2f, strip.transform.localPosition.x, 3);
		Touch(TouchPhase.Ended, Screen(1.8f, 0));
		Input.SetTouches();
		Host.Run(300);
		// Let go at -3.2, the strip springs to item 1, which sits at -3.
		Assert.Equal(1, strip.last_selected);
		Assert.Equal(-3f, strip.transform.localPosition.x, 2);
		strip.transform.localPosition = new Vector3(-3.6f, 0, 0);
		// Sent from -3.6 back to item 1, it is at -3 again within 120 frames.
		strip.GoTo(1, false);
		Host.Run(120);
		Assert.Equal(-3f, strip.transform.localPosition.x, 2);
		strip.GoTo(2, true);
		Host.Run(60);
		// item_2 is deleted while the strip is heading to it; once the items are parsed again, the
		// strip ends at item 1, the last one left, at -3.
		Object.DestroyImmediate(strip.transform.FindChild("item_2").gameObject);
		strip.ParseChildrenItems();
		Host.RunSeconds(0.6f);
		Assert.Equal(-3f, strip.transform.localPosition.x, 2);
		NoErrors();
	}
}
}

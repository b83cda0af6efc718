using UnityEngine;
using Xunit;
using static Services.ServiceScene;

namespace Services {

public class LayoutTests
{
	/// <summary>
	/// The size box is centred on the object and is w wide and h high.
	/// </summary>
	static mUILayout Layout(GameObject go, float w, float h)
	{
		mUILayout l = go.AddComponent<mUILayout>();
		l.sizeBox = go.AddComponent<Box2D>();
		l.sizeBox.box_rect = new Rect(-w / 2, -h / 2, w, h);
		return l;
	}

	[Fact] // Job 8: layouts anchor widgets to the screen's corner and to each other; a counter lays out and updates its digits.
	public void LayoutsAnchorWidgetsAndCountersShowTheirDigits()
	{
		World.Reset();
		Boot();
		Sprite[] digits = new Sprite[10];
		for (int i = 0; i < 10; i++) { digits[i] = Square(0.5f); digits[i].name = "n" + i; }
		mUILayout panel = null, badge = null;
		mUICounter counter = null;
		Host.Build(() => {
			panel = Layout(Make("coin_panel"), 2, 1);
			panel.ref_corner_x = RefAnchorHorizontal.left; panel.bInside_x = true;
			panel.ref_corner_y = RefAnchorVertical.top; panel.bInside_y = true;
			badge = Layout(Make("offer_badge"), 1, 1);
			badge.parentUI_x = badge.parentUI_y = panel.gameObject;
			badge.ref_corner_x = RefAnchorHorizontal.right; badge.offsetType_x = RefType.global; badge.offsetValue_x = 0.25f;
			badge.ref_corner_y = RefAnchorVertical.middle;
			counter = Make("coin_counter").AddComponent<mUICounter>();
			counter.numberSprites = counter.shadowSprites = digits;
			counter.interDigitSpace = 0.1f;
			counter.number_display = 1234;
		});
		Host.Step();
		// The screen is 12.8 × 7.2, so its top-left corner is (-6.4, 3.6); the 2 × 1 panel inside
		// it is centred at (-6.4 + 1, 3.6 - 0.5) = (-5.4, 3.1).
		Assert.Equal(new Vector3(-5.4f, 3.1f, 0), panel.transform.position);
		// The panel's right edge is -4.4; adding the 0.25 offset and half the badge's width gives
		// -4.4 + 0.25 + 0.5 = -3.65, and "middle" keeps the panel's y of 3.1.
		Assert.Equal(-3.65f, badge.transform.position.x, 4);
		Assert.Equal(3.1f, badge.transform.position.y, 4);
		Assert.Equal(4, counter.transform.childCount);
		// digit_3 holds the last digit of 1234, so digits are numbered from the left.
		Assert.Equal("n4", counter.transform.FindChild("digit_3").GetComponent<SpriteRenderer>().sprite.name);
		// Digits are 0.5 wide with a 0.1 gap, a step of 0.6, so digit_0 to digit_3 is 3 × 0.6 =
		// 1.8.
		Assert.Equal(1.8f, counter.transform.FindChild("digit_3").position.x - counter.transform.FindChild("digit_0").position.x, 4);
		counter.SetCounter(56);
		Host.Run(2);
		Assert.Equal(2, counter.transform.childCount);
		Assert.Equal("n6", counter.transform.FindChild("digit_1").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal("n6", counter.transform.FindChild("digit_1/shadow").GetComponent<SpriteRenderer>().sprite.name);
		NoErrors();
	}

	[Fact] // A camera with no safe zone shows the whole screen.
	public void CameraWithNoSafeZoneShowsTheScreen()
	{
		World.Reset();
		Host.StartScene("MainMenuScene", () => {
			GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			cam.AddComponent<CameraAdaptable>().pixelRatio = 100;
		});
		Host.Step();
		// 12.8 × 7.2 units at 100 pixels per unit is 1280 × 720 pixels; the orthographic size is
		// half the height, 3.6.
		Assert.Equal(new Vector2(12.8f, 7.2f), CameraAdaptable.cam_size);
		Assert.Equal(100f, CameraAdaptable.cam_ppu, 3);
		Assert.Equal(3.6f, Camera.main.orthographicSize, 3);
		NoErrors();
	}

	[Fact] // A text's shadow copies it behind; a bar stretches to a share of the screen or of another widget; a path traces its sprites; a panel sizes its borders as it wakes.
	public void ShadowsStretchedBarsAndPaths()
	{
		World.Reset();
		Boot();
		TextMesh title = null;
		mUIAdjustSize bar = null, fill = null;
		SpriteUIPath path = null;
		Host.Build(() => {
			title = Make("title").AddComponent<TextMesh>();
			title.text = "Hello";
			mUITextShadow sh = title.gameObject.AddComponent<mUITextShadow>();
			sh.shadowOffset = new Vector3(0.05f, -0.05f, 0); sh.shadowColor = Color.black;
			bar = Make("bar").AddComponent<mUIAdjustSize>();
			bar.gameObject.AddComponent<SpriteRenderer>().sprite = Square(1);
			bar.x_factor = 0.5f;
			GameObject box = Make("box");
			Layout(box, 3, 2);
			fill = Make("box_fill").AddComponent<mUIAdjustSize>();
			fill.gameObject.AddComponent<SpriteRenderer>().sprite = Square(1);
			fill.refObject = box;
			fill.x_factor = 1; fill.y_factor = 0.5f; fill.y_margin = 0.2f;
			path = Make("map_path").AddComponent<SpriteUIPath>();
			path.steps = 4;
			path.pathSprite = Square(0.1f);
			path.path_points.Add(new SpriteUIPath.PathControlPoint { point = new Vector2(0, 0), ctrl = new Vector2(1, 0) });
			path.path_points.Add(new SpriteUIPath.PathControlPoint { point = new Vector2(4, 0), ctrl = new Vector2(1, 0) });
			Make("panel").AddComponent<mUILayout>();
			Make("panel/panel_bg").AddComponent<mUILayout>();
			foreach (string b in new[] { "up", "dw", "lt", "rt" }) Make("panel/panel_border_" + b);
			GameObject.Find("panel").AddComponent<mUIPanel>().panelSize = new Vector2(4, 3);
		});
		Host.Step();
		TextMesh shadow = title.transform.FindChild("title_shadow").GetComponent<TextMesh>();
		// The copy has no shadow component, so it makes no shadow of its own.
		Assert.Null(shadow.GetComponent<mUITextShadow>());
		title.text = "Bye";
		Host.Step();
		Assert.Equal("Bye", shadow.text);
		Assert.Equal(Color.black, shadow.color);
		Assert.Equal(0.05f, shadow.transform.position.x - title.transform.position.x, 4);
		// Half the 12.8-unit screen width on a 1-unit sprite gives an x scale of 6.4; y has no
		// factor and stays 1.
		Assert.Equal(6.4f, bar.transform.localScale.x, 4);
		Assert.Equal(1f, bar.transform.localScale.y);
		// The box is 3 × 2: x is 1 × 3 = 3 and y is 0.5 × 2 + 0.2 = 1.2.
		Assert.Equal(new Vector2(3, 1.2f), (Vector2)fill.transform.localScale);
		path.TracePath();
		// Four steps on a straight path from 0 to 4 place five sprites, one per unit, the two ends
		// included.
		Assert.Equal(5, path.transform.childCount);
		Assert.Equal(new Vector3(2, 0, 0), path.transform.GetChild(2).localPosition);
		Assert.Equal(new Vector3(4, 0, 0), path.transform.GetChild(4).localPosition);
		path.steps = 0;
		path.TracePath();
		Assert.Equal(0, path.transform.childCount);
		Assert.Equal(2f, GameObject.Find("panel/panel_bg").transform.localScale.y);
		NoErrors();
	}
}
}

// The first scene for the service tests: the camera that boots the game (CameraAdaptable → GameManager.Initialize)
// in the menu scene, as the player starts it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Services {

public static class ServiceScene
{
	public static GameManager.UserData User { get { return GameManager.game_user; } }
	public static GameManager Manager { get { return GameManager.GetManagerObject().GetComponent<GameManager>(); } }

	// Boots as the player does (GameManager makes the managers with their settings), then lets the profile sync come back.
	public static GameObject Boot()
	{
		// Each boot starts from the menu state, with no level chosen and ads on.
		GameManager.current_level_data = null;
		GameManager.showAds = true;
		GameObject cam = null;
		Host.StartScene("MainMenuScene", () => {
			cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			CameraAdaptable ca = cam.AddComponent<CameraAdaptable>();
			ca.safeZone = new Vector2(1280, 720);
			ca.pixelRatio = 100;	// 12.8 x 7.2 units, 100 pixels a unit
		});
		Host.Step();
		return cam;
	}

	// A child made at path under parent (or a root object), with the components T.
	public static GameObject Make(string path, Transform parent = null)
	{
		foreach (string name in path.Split('/'))
		{
			// A leading "/" makes GameObject.Find look only at root objects. Existing segments are
			// reused, so two paths sharing "Heros" share one object.
			GameObject root = parent ? null : GameObject.Find("/" + name);
			Transform next = parent ? parent.FindChild(name) : root ? root.transform : null;
			// Missing segments are created under the current parent, or at the root when it is
			// null.
			if (!next) { next = new GameObject(name).transform; next.parent = parent; }
			parent = next;
		}
		return parent.gameObject;
	}

	// The level's heroes as its scene held them (LevelLayers/Heros/Jesus and Judas, with their models and skeletons), the level on.
	public static void Heroes()
	{
		// The prefab is registered before Resources.Load so the load finds it.
		Host.RegisterPrefab("Tests/skel", () => { GameObject s = new GameObject("skel"); s.AddComponent<Animator>(); s.AddComponent<SkeletalSprite>(); return s; });
		GameObject skel = (GameObject)Resources.Load("Tests/skel");
		Host.Build(() => {
			GameObject layers = Make("LevelLayers");
			layers.AddComponent<LayerManager>();
			foreach (string hero in new[] { "Jesus", "Judas" })
			{
				GameObject h = Make("Heros/" + hero, layers.transform);
				h.AddComponent<ModelInfo>();
				SetupCharacter sc = h.AddComponent<SetupCharacter>();
				sc.prefabSkel = skel;
				sc.controller = new RuntimeAnimatorController();
				h.AddComponent<GameElement>();
			}
		});
		// This runs after the hero objects exist, with level 0 chosen.
		GameManager.current_level_data = GameManager.GetLevelData(0);
		LevelManager.Initialize();
	}

	/// <summary>
	/// At 100 pixels a unit, units = 1 gives a 1 x 1 world square.
	/// </summary>
	public static Sprite Square(float units) { return Sprite.Create(new Texture2D(100, 100, TextureFormat.RGBA32, false, false), new Rect(0, 0, 100 * units, 100 * units), new Vector2(0.5f, 0.5f), 100); }

	// Screen pixels of a world point (camera at the origin, 100 pixels a unit, 1280 x 720).
	public static Vector2 Screen(float x, float y) { return new Vector2(640 + 100 * x, 360 + 100 * y); }

	// No script failed (the engine logs an exception and goes on).
	public static void NoErrors() { Assert.Empty(Host.exceptions); }

	// A sound AudioManager played (playing by the camera, or back in its pool).
	public static bool Played(string clip)
	{
		return CameraAdaptable.cam_t.FindChild("sound_tmp_" + clip) || GameManager.GetManagerObject().transform.FindChild("sound_tmp_" + clip);
	}

	/// <summary>
	/// Only one step runs, so a coroutine that waits more frames is not finished on return.
	/// </summary>
	public static void Run(IEnumerator routine) { Manager.StartCoroutine(routine); Host.Step(); }

	// The game's log while act runs.
	public static string Log(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		// The console is restored even if act throws.
		try { act(); } finally { Console.SetOut(old); }
		return w.ToString();
	}
}
}

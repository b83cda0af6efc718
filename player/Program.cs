// The start: does the Unity player's part and no more. It makes the first scene's camera,
// calls what the first scene would start, and runs the engine's frame loop for the frames
// ("300") or seconds ("5s") given on the command line, printing the game's log.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string length = args.Length > 0 ? args[0] : "300";
		Host.StartScene("MainMenuScene", () => {
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>().orthographic = true;
			camera.AddComponent<CameraAdaptable>();
		});
		MainMenu.Initialize();
		if (length.EndsWith("s"))
			Host.RunSeconds(float.Parse(length.TrimEnd('s'), CultureInfo.InvariantCulture));
		else
			Host.Run(int.Parse(length, CultureInfo.InvariantCulture));
		Host.Shutdown();
		Console.WriteLine("Player ended after " + Time.frameCount + " frames.");
		return 0;
	}
}

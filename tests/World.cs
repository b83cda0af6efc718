// A fresh world for each test: the engine stand-in's objects, time and input, the service
// stand-ins' state, and a data folder of the test's own for the user file and configs.
using System;
using System.IO;
using UnityEngine;

public static class World
{
	public static string Reset()
	{
		Host.Reset();
		GameServer.Reset();
		com.weldator.pushnotifications.ZendaRens.Scheduled.Clear();
		com.weldator.pushnotifications.ZendaRens.Cancelled.Clear();
		string data = Path.Combine(Path.GetTempPath(), "FistOfJesusTests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("FOJ_DATA_PATH", data);
		return data;
	}
}

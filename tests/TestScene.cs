using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The scene as the host builds it, for tests: a fresh engine, data folder and backend document,
/// then the start-up runs. Run takes the host's typed commands; Log holds every printed line.
/// </summary>
public static class TestScene
{
    public static readonly List<string> Log = new List<string>();
    public static string DataPath;

    /// <summary>The sample backend document (stubs/GameSparks/sample-backend.json).</summary>
    public static string Sample => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-backend.json"));

    /// <param name="backendJson">the backend document; the sample when null</param>
    /// <param name="offline">the connection check finds nothing (the no-connection path)</param>
    /// <param name="keepData">keep the data folder of the last start, as a second run on the device would</param>
    public static void Start(string backendJson = null, bool offline = false, bool keepData = false)
    {
        Engine.Clear();
        Log.Clear();
        Engine.Log = s => Log.Add(s);
        // What the scripts keep in statics lives as long as the app; a test starts a new one.
        Init.hasLoaded = false;
        Init.isConnected = false;
        Init.letsBadge = false;
        DBData.Get = null;
        DragHandler.itemBeingDragged = null;
        DoOnMainThread.ExecuteOnMainThread.Clear();

        if (!keepData || DataPath == null)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
        }
        Engine.DataPath = DataPath;
        GameSparks.Backend.LoadJson(backendJson ?? Sample);
        string check = offline ? Path.Combine(DataPath, "no-connection") : Path.Combine(AppContext.BaseDirectory, "sample-backend.json");
        SceneBuilder.ConnCheckUrl = new Uri(check).AbsoluteUri;
        SceneBuilder.Start();
    }

    public static string Run(string command) => Commands.Run(command);

    /// <summary>Every printed line so far, one string.</summary>
    public static string Printed => string.Join("\n", Log);
}

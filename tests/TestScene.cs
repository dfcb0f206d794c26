using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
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

    /// <summary>The sample document with an edit, as JSON.</summary>
    public static string Doc(Action<JObject> edit)
    {
        JObject doc = JObject.Parse(Sample);
        edit(doc);
        return doc.ToString();
    }

    /// <summary>Starts with nobody signed in (the intro pop), on the sample with an edit.</summary>
    public static void StartSignedOut(Action<JObject> edit = null) => Start(Doc(d => { d["signedIn"] = null; edit?.Invoke(d); }));

    /// <summary>Starts on the edited sample and opens the first game of the list (c1, Anna's turn against Bo).</summary>
    public static void OpenGame(Action<JObject> edit = null)
    {
        Start(Doc(d => edit?.Invoke(d)));
        Run("tap game 1");
        // The opponent's last move is replayed before the hand is released.
        Run("wait 5");
    }

    /// <summary>Adds c3 to the document: a copy of the game against Cleo that she won, finished for Anna.</summary>
    public static void AddFinishedGame(JObject doc)
    {
        JObject done = (JObject)doc["challenges"][1].DeepClone();
        done["challengeId"] = "c3";
        done["scriptData"]["winner"] = "u3";
        done["scriptData"]["playerStats"]["u1"]["status"] = "closed";
        ((JArray)doc["challenges"]).Add(done);
    }

    /// <summary>The backend requests since the last call (or the last `sent`).</summary>
    public static string[] Sent() => GameSparks.Backend.TakeSent().ToArray();

    /// <summary>The first free board field of the tile's colour and number (-1 for none).</summary>
    public static int FreeFieldFor(Game g, Tile t) =>
        g.boardFields.FindIndex(f => f.owner == "0" && f.color == t.color && f.number.ToString() == t.number);

    public static GameItemCtrl[] GameRows() => MenuScreenCtrl.Get.allGameObjects.Select(o => o.GetComponent<GameItemCtrl>()).ToArray();

    public static List<CtrlSearchFriend> FriendRows() =>
        FriendsCtrl.Get.friendsGrid.transform.Cast<Transform>().Select(t => t.GetComponent<CtrlSearchFriend>()).Where(r => r).ToList();

    /// <summary>Frames until the computer's move is back from the move engine's worker thread (up to 30 s of real time).</summary>
    public static void WaitForComputer(Game g)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (g.whosTurn != "pl" && clock.Elapsed.TotalSeconds < 30)
        {
            Run("wait 0.5");
            Thread.Sleep(10);
        }
        Run("wait 1");
    }
}

using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: loads the backend document, builds the scene, lets start-up run, then reads typed
/// commands (see Commands) from standard input until it ends.
/// usage: dotnet run --project host -- BACKEND.json [DATA_FOLDER] [--offline]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        bool offline = false;
        string backend = null, data = null;
        foreach (string a in args)
        {
            if (a == "--offline") offline = true;
            else if (backend == null) backend = a;
            else data = a;
        }
        if (backend == null)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- BACKEND.json [DATA_FOLDER] [--offline]");
            return 2;
        }
        data = data ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tilegame-data");
        Directory.CreateDirectory(data);
        Engine.DataPath = Path.GetFullPath(data);
        GameSparks.Backend.Load(backend);

        // The connection check asks a file on this machine: the backend document, or with
        // --offline a file that is not there.
        SceneBuilder.ConnCheckUrl = new Uri(offline ? Path.Combine(Engine.DataPath, "no-connection") : Path.GetFullPath(backend)).AbsoluteUri;
        SceneBuilder.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A piped session shows each command before what it printed.
            if (Console.IsInputRedirected && line.Trim().Length > 0) Engine.Log("> " + line.Trim());
            Commands.Run(line);
        }
        return 0;
    }
}

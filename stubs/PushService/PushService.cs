// Stand-in for the push notification service: hands out this device's token (kept in the data
// folder, so it is stable per device) and prints each notification with its token and texts.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class PushService
{
    public static readonly List<string> Sent = new List<string>();

    public static string Register()
    {
        string file = Path.Combine(Application.persistentDataPath ?? string.Empty, "push-token.txt");
        if (!File.Exists(file)) File.WriteAllText(file, "token-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        return File.ReadAllText(file).Trim();
    }

    public static void Send(string token, string title, string text, string sound, int badge)
    {
        string line = "push to " + token + ": " + title + " | " + text + " (sound " + sound + ", badge " + badge + ")";
        Sent.Add(line);
        Engine.Log(line);
    }
}

// Stand-in for the game engine, written for this project: Time, Debug, PlayerPrefs (a JSON file in the data folder),
// Application, Resources (text files under Engine.ResourcesPath), Input, Camera, Screen, QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time => (float)Engine.now;
        /// <summary>
        /// Both properties read the same engine clock here; in Unity, realtimeSinceStartup is
        /// unscaled wall-clock time that also advances within a frame, while time stays fixed for
        /// the frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.now;
    }

    public static partial class Debug
    {
        public static void Log(object message) => Engine.Log(message?.ToString() ?? "Null");
    }

    public static partial class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new(); public Dictionary<string, string> strings = new(); }
        static Store store;
        static string loadedFrom;
        static string File => Path.Combine(Engine.DataPath, "PlayerPrefs.json");

        static Store S
        {
            get
            {
                if (store == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    store = System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Store>(System.IO.File.ReadAllText(File)) : new Store();
                }
                return store;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(Engine.DataPath);
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(S, Formatting.Indented));
        }

        static void Set<T>(Dictionary<string, T> d, string key, T v)
        {
            S.ints.Remove(key); S.strings.Remove(key);
            d[key] = v;
            // Every set writes the whole file at once, whereas Unity keeps changes in memory until
            // PlayerPrefs.Save or quitting.
            Save();
        }

        public static void SetInt(string key, int value) => Set(S.ints, key, value);
        public static void SetString(string key, string value) => Set(S.strings, key, value);
        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.strings.ContainsKey(key);
        public static void DeleteAll() { store = new Store(); loadedFrom = File; Save(); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        public static string persistentDataPath => Engine.DataPath;
        public static bool isEditor => false;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        public static int loadedLevel => 0;
        /// <summary>
        /// This only logs and the process keeps running, unlike Unity, where Quit ends the player.
        /// </summary>
        public static void Quit() => Engine.Log("Application.Quit");
        public static void OpenURL(string url) => Engine.Log("OpenURL " + url);
        /// <summary>The level loads at the end of the frame: Engine.LoadLevelRequested is raised then.</summary>
        public static void LoadLevel(int index) => Engine.RequestLevel();
    }

    public static partial class Resources
    {
        /// <summary>.json and .txt files come back as TextAsset; anything else (art) is missing here and answers null.</summary>
        public static Object Load(string path)
        {
            foreach (var ext in new[] { ".json", ".txt" })
            {
                var f = Path.Combine(Engine.ResourcesPath, path + ext);
                if (System.IO.File.Exists(f)) return new TextAsset(System.IO.File.ReadAllText(f)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static partial class Input
    {
        public static bool multiTouchEnabled = true;
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static partial class Screen
    {
        public static int width = 720;
        public static int height = 1280;
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public partial class Camera : Behaviour
    {
        static Camera mainCamera;
        public static Camera main => mainCamera ??= new Camera();
        public float aspect => (float)Screen.width / Screen.height;
    }
}

// Two scripts import UnityEngine.SceneManagement without using any of its members.
namespace UnityEngine.SceneManagement
{
    internal static class NamespaceMarker { }
}

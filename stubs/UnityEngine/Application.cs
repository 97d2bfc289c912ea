// Stand-in for the Unity engine's Application, PlayerPrefs, JsonUtility, Debug, SystemInfo and AudioClip
// (UnityEngine), as the SDK's scripts call them in the Unity editor. Platform, folders and reachability
// are settable; there is no ad service, and an AudioClip only holds its file's data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public static class Application
    {
        private static readonly string project = Path.Combine(Path.GetTempPath(), "unity-standin-project");

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.OSXEditor;
        public static string dataPath { get; set; } = Path.Combine(project, "Assets");
        public static string streamingAssetsPath { get; set; } = Path.Combine(project, "Assets", "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(project, "PersistentData");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string identifier
        {
            get { return "com.example.acmgame"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string productName
        {
            get { return "ACM Game"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        // There is no ad service here: as on a platform without one, no identifier comes.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            return false;
        }

        public static void Quit()
        {
            // Only sends OnApplicationQuit to every component, at once, and returns, so the
            // process runs on; a Unity player shuts down after that message, and in the Unity
            // editor Quit is ignored.
            EngineLoop.SendToAll("OnApplicationQuit");
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }

    // Kept in a file under persistentDataPath, so that they last across runs.
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static string storePath;

        private static Store Current()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (path != storePath)
            {
                storePath = path;
                store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
            }
            return store;
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            // Every SetInt or SetString rewrites the whole file at once; Unity keeps changes in
            // memory until PlayerPrefs.Save or a normal quit.
            File.WriteAllText(storePath, JsonSerializer.Serialize(store));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Current().Ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Current().Ints[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Current().Strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Current().Strings[key] = value;
            Save();
        }
    }

    // Public fields, as Unity serializes them.
    public static class JsonUtility
    {
        /// <summary>
        /// IncludeFields adds public fields to the public properties that System.Text.Json already
        /// handles, so properties are read and written too, unlike Unity's JsonUtility, which works
        /// on fields only.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public class AudioClip : Object
    {
        internal readonly byte[] data;

        internal AudioClip(byte[] data)
        {
            this.data = data;
        }
    }
}

// The start: does the engine's part (frames of the Unity stand-in's loop) and a game's calls to the SDK.
// Usage: Example KEY [SONG_ID]
using System;
using System.IO;
using Evvezo.ACM;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ACMSDK sdk = ACMSDK.Instance;
            sdk.OnEventPercentDownload = delegate (float progress) { Console.WriteLine("Download progress: " + progress); };

            InitConfig config = null;
            bool initAnswered = false;
            sdk.Initialize(args.Length > 0 ? args[0] : "",
                delegate (string reason) { Console.WriteLine("Initialize failed: " + reason); initAnswered = true; },
                delegate (InitConfig initConfig)
                {
                    Console.WriteLine("Initialized: " + initConfig.game_name + ", " + initConfig.data.Count + " songs");
                    config = initConfig;
                    initAnswered = true;
                });
            // Frames are run here as the engine would run them, for at most 30 real seconds; if
            // neither callback has come by then, config stays null and no song is fetched.
            EngineLoop.RunUntil(() => initAnswered, 30);

            int answers = 0, files = 0;
            if (config != null)
            {
                string songId = args.Length > 1 ? args[1] : sdk.GetRandomSong();
                Console.WriteLine("Song: " + songId);
                foreach (string kind in new[] { "mp3", "midi" })
                {
                    // Each loop pass gets its own kind, so both delegates report the kind they
                    // were made for; answers counts replies of either sort, files only successes.
                    Action<string> onFail = delegate (string reason) { Console.WriteLine(kind + " failed: " + reason); answers++; };
                    Action<ExtraInfoDownload, string> onSuccess = delegate (ExtraInfoDownload info, string path)
                    {
                        Console.WriteLine(kind + ": " + path + ", " + new FileInfo(path).Length + " bytes");
                        answers++;
                        files++;
                    };
                    if (kind == "mp3") sdk.GetFileMp3(songId, onFail, onSuccess);
                    else sdk.GetFileMidi(songId, onFail, onSuccess);
                }
                // Both requests are sent before any frame runs; the wait ends once each has
                // answered, or after 60 real seconds.
                EngineLoop.RunUntil(() => answers == 2, 60);
            }

            // Here Quit only sends OnApplicationQuit to the components; returning from Main ends
            // the process.
            Application.Quit();
            // Exit code 0 only when both files came: an mp3 saved but a midi failed gives files 1
            // and exit 1, as does a timeout.
            return files == 2 ? 0 : 1;
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ContentServer;
using Evvezo.ACM;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test runs in a process of its own (tests/run), as the SDK keeps static state: this gives it its own
    // Unity folders and PlayerPrefs, and the server replacement on a free loopback port over a copy of the
    // sample data, with the SDK's hosts mapped to it.
    public abstract class SdkTest : IDisposable
    {
        protected readonly string Root = Directory.CreateTempSubdirectory("acm-test-").FullName;
        protected readonly string ServerRoot;
        protected readonly int Port;
        private readonly Server server;

        protected SdkTest()
        {
            Application.dataPath = Path.Combine(Root, "Assets");
            Application.streamingAssetsPath = Path.Combine(Root, "Assets", "StreamingAssets");
            Application.persistentDataPath = Path.Combine(Root, "Persistent");
            ServerRoot = Path.Combine(Root, "server");
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                Write(Path.Combine(ServerRoot, Path.GetRelativePath(data, file)), File.ReadAllBytes(file));
            }
            Port = FreePort();
            server = new Server(ServerRoot, Port, Path.Combine(Root, "events.log"));
            server.Start();
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP",
                $"content-config.example=127.0.0.1:{Port},media.example=127.0.0.1:{Port},events.example=127.0.0.1:{Port}");
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(Root, true);
        }

        protected static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected void StopServer()
        {
            server.Stop();
        }

        protected static void Write(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        protected string ServerFile(string path)
        {
            return Path.Combine(ServerRoot, "ACS", path);
        }

        // A config for the key on the server: each song is "id:file,file,..." under ACS/Content/.
        protected void WriteConfig(string key, string urlApi, params string[] songs)
        {
            InitConfig config = new InitConfig { bundle_id = "com.example.test", game_name = key, url_api = urlApi, link = "https://content-config.example/ACS/Content/" };
            foreach (string song in songs)
            {
                CrossElement cross = new CrossElement { song_id = song.Split(':')[0] };
                foreach (string file in song.Split(':')[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    cross.content_link.Add(new ContentElement { file_type = Path.GetExtension(file), content_link = file, id = file });
                }
                config.data.Add(cross);
            }
            Write(ServerFile("Config/v1/" + key + "/ACM_Config.json"), System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(config)));
        }

        protected string[] Events()
        {
            string path = Path.Combine(Root, "events.log");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        protected static bool RunUntil(Func<bool> done, double seconds = 10)
        {
            return EngineLoop.RunUntil(done, seconds);
        }

        // The SDK as a game gets it, after the engine's first frame (Start).
        protected static ACMSDK Sdk()
        {
            ACMSDK sdk = ACMSDK.Instance;
            EngineLoop.RunFrame();
            return sdk;
        }

        protected static InitConfig Init(ACMSDK sdk, string key = "demo")
        {
            InitConfig config = null;
            string failure = null;
            sdk.Initialize(key, reason => failure = reason, initConfig => config = initConfig);
            Assert.True(RunUntil(() => config != null || failure != null), "Initialize gave no answer");
            Assert.Null(failure);
            return config;
        }

        // Runs GetFileMp3 or GetFileMidi to its answer: the local path, or "fail: reason".
        protected static string Fetch(Action<string, Action<string>, Action<ExtraInfoDownload, string>> get, string songId)
        {
            string answer = null;
            get(songId, reason => answer = "fail: " + reason, (info, path) => answer = path);
            Assert.True(RunUntil(() => answer != null, 20), "no answer for " + songId);
            return answer;
        }
    }
}

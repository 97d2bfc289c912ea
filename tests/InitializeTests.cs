using System.IO;
using System.Linq;
using Evvezo.ACM;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class InitializeTests : SdkTest
    {
        [Fact]
        public void ConfigFromTheServerAnswersOnceAndIsSaved()
        {
            ACMSDK sdk = ACMSDK.Instance;
            int successes = 0, failures = 0;
            InitConfig config = null;
            sdk.Initialize("demo", reason => failures++, initConfig => { successes++; config = initConfig; });

            Assert.True(RunUntil(() => successes > 0));
            Assert.Equal(new[] { "1001", "1002" }, config.data.Select(song => song.song_id));
            Assert.Equal(File.ReadAllText(ServerFile("Config/v1/demo/ACM_Config.json")),
                File.ReadAllText(Utilities.GetWritablePath("ACM_Config.json")));

            Time.timeScale = 100;
            RunUntil(() => failures > 0, 0.5);
            Assert.Equal(1, successes);
            Assert.Equal(0, failures);
        }

        [Fact]
        public void WithoutAKeyEveryCallFailsWithKeyInvalid()
        {
            ACMSDK sdk = Sdk();
            string initFail = null, mp3Fail = null, midiFail = null;
            sdk.Initialize("", reason => initFail = reason, config => { });
            sdk.GetFileMp3("1001", reason => mp3Fail = reason, (info, path) => { });
            sdk.GetFileMidi("1001", reason => midiFail = reason, (info, path) => { });

            Assert.Equal(EventCallback.acm_key_invalid, initFail);
            Assert.Equal(EventCallback.acm_key_invalid, mp3Fail);
            Assert.Equal(EventCallback.acm_key_invalid, midiFail);
            Assert.Equal("", sdk.GetRandomSong());
        }

        [Fact]
        public void WithoutServerOrLocalCopyItTimesOut()
        {
            StopServer();
            ACMSDK sdk = Sdk();
            string failure = null;
            Time.timeScale = 100;
            sdk.Initialize("demo", reason => failure = reason, config => { });

            Assert.True(RunUntil(() => failure != null));
            Assert.Equal(EventCallback.request_config_timeout, failure);
        }

        [Fact]
        public void AFailedDownloadWithoutALocalCopyFailsWithoutWaitingForTheTimeout()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            File.Delete(Utilities.GetWritablePath("ACM_Config.json"));
            StopServer();
            string failure = null;
            sdk.Initialize("demo", reason => failure = reason, config => { });

            Assert.True(RunUntil(() => failure != null));
            Assert.Equal(EventCallback.parse_config_failed, failure);
        }

        [Fact]
        public void ALocalCopyAnswersAtOnceWritablePathFirst()
        {
            Write(Path.Combine(Application.streamingAssetsPath, "ACM_Config.json"),
                System.Text.Encoding.UTF8.GetBytes("{\"bundle_id\":\"b\",\"game_name\":\"Streaming\"}"));
            ACMSDK sdk = Sdk();
            string answers = "";
            sdk.Initialize("demo", reason => answers += "fail ", config => answers += config.game_name + " ");
            Assert.Equal("Streaming ", answers);

            Assert.True(RunUntil(() => Utilities.IsFileExist("ACM_Config.json")));
            Assert.Equal("ACM Demo", Share.GetInHouseAcmInitConfig().game_name);
            sdk.Initialize("demo", reason => answers += "fail ", config => answers += config.game_name + " ");
            Assert.Equal("Streaming ACM Demo ", answers);

            // On Android the StreamingAssets copy sits in the player's package, read through a jar: URL.
            Application.platform = RuntimePlatform.Android;
            sdk.Initialize("demo", reason => answers += "fail ", config => answers += config.game_name + " ");
            Assert.Equal("Streaming ACM Demo Streaming ", answers);
        }
    }
}

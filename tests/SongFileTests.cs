using System.IO;
using System.Linq;
using Evvezo.ACM;
using Xunit;

namespace Tests
{
    public class SongFileTests : SdkTest
    {
        [Fact]
        public void RandomSongIsASongOfTheConfig()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            Assert.Equal(new[] { "1001", "1002" }, Enumerable.Range(0, 60).Select(_ => sdk.GetRandomSong()).Distinct().OrderBy(id => id));
        }

        [Fact]
        public void Mp3ArrivesAtItsLocalPathAndIsThenReadFromThere()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            byte[] mp3 = File.ReadAllBytes(ServerFile("Content/songs/first_light.mp3"));

            string path = Fetch(sdk.GetFileMp3, "1001");
            Assert.Equal(Utilities.GetWritablePath("first_light.mp3"), path);
            Assert.Equal(mp3, File.ReadAllBytes(path));

            File.Delete(ServerFile("Content/songs/first_light.mp3"));
            Assert.Equal(path, Fetch(sdk.GetFileMp3, "1001"));
            Assert.Equal(mp3, File.ReadAllBytes(path));
        }

        [Fact]
        public void SongFilesAskedBeforeTheConfigArrivesLoadTheConfigFirstAndAnswerOnce()
        {
            ACMSDK sdk = ACMSDK.Instance;
            sdk.Initialize("demo", reason => { }, config => { });
            string answers = "";
            sdk.GetFileMp3("1002", reason => answers += "mp3 fail ", (info, path) => answers += Path.GetFileName(path) + " ");
            sdk.GetFileMidi("1002", reason => answers += "midi fail ", (info, path) => answers += Path.GetFileName(path) + " ");
            Assert.True(RunUntil(() => answers.Split(' ').Length > 2, 20));
            Assert.Equal(File.ReadAllBytes(ServerFile("Content/songs/river_song.mp3")), File.ReadAllBytes(Utilities.GetWritablePath("river_song.mp3")));

            UnityEngine.Time.timeScale = 100;
            RunUntil(() => false, 0.5);
            Assert.Equal(new[] { "", "river_song.blueprint", "river_song.mp3" }, answers.Split(' ').OrderBy(answer => answer));
        }

        [Fact]
        public void WithoutAConfigSongFilesFailWithConfigNotFound()
        {
            StopServer();
            ACMSDK sdk = Sdk();
            sdk.Initialize("demo", reason => { }, config => { });
            Assert.Equal("fail: " + EventCallback.config_not_found_mp3, Fetch(sdk.GetFileMp3, "1001"));
            Assert.Equal("fail: " + EventCallback.config_not_found_midi, Fetch(sdk.GetFileMidi, "1001"));
        }

        [Fact]
        public void MidiArrivesForBinAndBlueprintLinks()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            Assert.Equal(File.ReadAllBytes(ServerFile("Content/songs/first_light.bin")), File.ReadAllBytes(Fetch(sdk.GetFileMidi, "1001")));
            Assert.Equal(File.ReadAllBytes(ServerFile("Content/songs/river_song.blueprint")), File.ReadAllBytes(Fetch(sdk.GetFileMidi, "1002")));
        }

        [Fact]
        public void SongsNotInTheConfigOrWithoutThatLinkFail()
        {
            WriteConfig("test", "", "1:songs/only.bin", "2:songs/only.mp3");
            ACMSDK sdk = Sdk();
            Init(sdk, "test");
            Assert.Equal("fail: " + EventCallback.SongDataEmpty, Fetch(sdk.GetFileMp3, "9"));
            Assert.Equal("fail: " + EventCallback.ContentLinkMp3NotFound, Fetch(sdk.GetFileMp3, "1"));
            Assert.Equal("fail: " + EventCallback.midiSongIdNull, Fetch(sdk.GetFileMidi, "9"));
            Assert.Equal("fail: " + EventCallback.ContentLinkMidiNotFound, Fetch(sdk.GetFileMidi, "2"));
        }

        [Fact]
        public void RetriesTryTheMediaHostThenTimeOut()
        {
            WriteConfig("test", "", "1:songs/mirrored.mp3", "2:songs/gone.mp3,songs/gone.bin");
            Write(ServerFile("media/songs/mirrored.mp3"), new byte[] { 7, 8, 9 });
            ACMSDK sdk = Sdk();
            Init(sdk, "test");
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(Fetch(sdk.GetFileMp3, "1")));
            Assert.Equal("fail: " + EventCallback.get_mp3_timeout, Fetch(sdk.GetFileMp3, "2"));
            Assert.Equal("fail: " + EventCallback.get_midi_timeout, Fetch(sdk.GetFileMidi, "2"));
        }
    }
}

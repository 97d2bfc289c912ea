/*
 * Exercises the static Utilities file helpers against the Root directory that SdkTest supplies.
 * The tests check how paths are built, the save, load and delete round trip, delayed saves that
 * AutoSaveSafeFile later writes, and file-name cleanup.
 */
using System.IO;
using System.Threading;
using Evvezo.ACM;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UtilitiesTests : SdkTest
    {
        [Fact]
        public void FilesAreSavedLoadedAndDeletedUnderThePlatformsWritablePath()
        {
            string path = Path.Combine(Root, "DownloadedData", "song.mp3");
            Assert.Equal(path, Utilities.GetWritablePath("song.mp3"));
            // A song URL maps to the same local file as its last path segment, "song.mp3".
            Assert.Equal(path, Utilities.GetLocalSongFilePath("https://media.example/ACS/media/song.mp3", false));
            Assert.False(Utilities.IsFileExist("song.mp3"));

            Utilities.SaveFile(new byte[] { 1, 2, 3 }, "song.mp3");
            Assert.True(Utilities.IsFileExist("song.mp3"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Utilities.LoadFile("song.mp3"));
            // While the file exists a clip comes back; after deletion the same call returns null.
            Assert.NotNull(Utilities.GetAudioClipCompressed(path));

            Utilities.DeleteFile("song.mp3");
            Assert.False(File.Exists(path));
            Assert.Null(Utilities.LoadFile("song.mp3"));
            Assert.Null(Utilities.GetAudioClipCompressed(path));

            // Switching to Android moves the writable path from Root/DownloadedData to
            // persistentDataPath.
            Application.platform = RuntimePlatform.Android;
            Assert.Equal(Path.Combine(Application.persistentDataPath, "song.mp3"), Utilities.GetWritablePath("song.mp3"));
        }

        [Fact]
        public void ASecondSaveWithinASecondWaitsForAutoSaveSafeFile()
        {
            Utilities.SaveFile(new byte[] { 1 }, "config.json");
            // This second save comes less than a second after the first, so it is held in
            // dicCacheSafeLater and the file still holds 1.
            Utilities.SaveFile(new byte[] { 2 }, "config.json");
            Assert.Equal(new byte[] { 1 }, Utilities.LoadFile("config.json"));
            Assert.True(Utilities.dicCacheSafeLater.ContainsKey("config.json"));

            // Waiting past one second lets AutoSaveSafeFile write the held bytes (2) and empty the
            // queue.
            Thread.Sleep(1100);
            Utilities.AutoSaveSafeFile();
            Assert.Equal(new byte[] { 2 }, Utilities.LoadFile("config.json"));
            Assert.Empty(Utilities.dicCacheSafeLater);

            // A save that waits, then a newer one written at once: the waiting one is stale and is dropped.
            Utilities.SaveFile(new byte[] { 3 }, "config.json");
            Thread.Sleep(1100);
            Utilities.SaveFile(new byte[] { 4 }, "config.json");
            Thread.Sleep(1100);
            Utilities.AutoSaveSafeFile();
            Assert.Equal(new byte[] { 4 }, Utilities.LoadFile("config.json"));
        }

        [Fact]
        public void FileNamesLoseInvalidCharactersAndVietnameseAccents()
        {
            // The accents are stripped, "/" becomes "_", and the trailing "..." collapses to a
            // single "_".
            Assert.Equal("Duong_den ngay vinh quang_", Utilities.SanitizeFileName("Đường/đến ngày vinh quang..."));
            // "Đ" becomes "D" and the other marks are dropped, while case and spaces are kept.
            Assert.Equal("Anh Trang Noi Ho Long Toi - DUY", Utilities.StripVietnameseAccent("Ánh Trăng Nói Hộ Lòng Tôi - ĐUÝ"));
        }
    }
}

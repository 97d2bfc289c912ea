using System;
using System.IO;
using ACM.Persistance.Helpers;
using Evvezo.ACM;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EngineMessageTests : SdkTest
    {
        [Fact]
        public void FocusOnAPhoneFetchesTheConfigAgain()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            string config = ServerFile("Config/v1/demo/ACM_Config.json");
            File.WriteAllText(config, File.ReadAllText(config).Replace("ACM Demo", "ACM Updated"));
            File.SetLastWriteTimeUtc(config, DateTime.UtcNow.AddMinutes(1));

            sdk.gameObject.SendMessage("OnApplicationFocus", true);
            RunUntil(() => false, 0.5);
            Assert.Equal("ACM Demo", Share.GetInHouseAcmInitConfig().game_name);

            Application.platform = RuntimePlatform.Android;
            sdk.gameObject.SendMessage("OnApplicationFocus", true);
            Assert.True(RunUntil(() => Share.GetInHouseAcmInitConfig().game_name == "ACM Updated"));
        }

        [Fact]
        public void QuitClosesTheDatabase()
        {
            Sdk();
            Assert.Throws<InvalidOperationException>(() => BoxDbHelper.BuildDatabase().Open());
            Application.Quit();
            BoxDbHelper.BuildDatabase().Open();
        }
    }
}

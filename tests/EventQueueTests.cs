using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ACM.Persistance.Dao;
using ACM.Persistance.Entities;
using ACM.Persistance.Helpers;
using Evvezo.ACM;
using iBoxDB.LocalServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EventQueueTests : SdkTest
    {
        // The events kept in the request table, read once the SDK has closed its database (on quit) or before it opens it.
        private static string[] Stored(params string[] add)
        {
            DB db = BoxDbHelper.BuildDatabase();
            Dao<RequestEntity> dao = new Dao<RequestEntity>(db.Open(), EventData.REQUEST_TABLE_NAME);
            foreach (string json in add)
            {
                dao.Save(new RequestEntity { Json = json });
            }
            string[] stored = dao.LoadAll().Select(entity => entity.Json).ToArray();
            db.Close();
            return stored;
        }

        [Fact]
        public void StartLoadsQueuedEventsAndPostsThemThenRemovesThem()
        {
            Stored("{\"queued\":1}");
            ACMSDK sdk = Sdk();
            sdk.addRetryRequestEvent("{\"added\":2}");
            Time.timeScale = 100;

            Assert.True(RunUntil(() => Events().Length == 2));
            Assert.Equal(new[] { "/initEvent\t{\"queued\":1}", "/initEvent\t{\"added\":2}" }, Events());
            RunUntil(() => false, 1);
            Application.Quit();
            Assert.Empty(Stored());
        }

        [Fact]
        public void AnEventTheServerRefusesStaysQueuedAndOnlyTheTakenOnesLeave()
        {
            List<string> taken = new List<string>();
            int port = FreePort();
            HttpListener events = new HttpListener();
            events.Prefixes.Add("http://127.0.0.1:" + port + "/");
            events.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = events.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (taken) { if (body != "data=refused") taken.Add(body); }
                        context.Response.StatusCode = body == "data=refused" ? 500 : 200;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "events.example=127.0.0.1:" + port);

            Stored("refused", "a", "b");
            Sdk();
            Time.timeScale = 100;
            RunUntil(() => false, 1);
            Application.Quit();
            events.Close();

            Assert.Equal(new[] { "data=a", "data=b" }, taken);
            Assert.Equal(new[] { "refused" }, Stored());
        }

        [Fact]
        public void WithoutNetworkEventsStayQueuedUpTo5000NewestKept()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            ACMSDK sdk = Sdk();
            for (int i = 0; i <= 5000; i++)
            {
                sdk.addRetryRequestEvent("e" + i);
            }
            Time.timeScale = 100;
            RunUntil(() => false, 0.5);
            Application.Quit();

            Assert.Empty(Events());
            string[] stored = Stored();
            Assert.Equal(5000, stored.Length);
            Assert.Equal("e1", stored.First());
            Assert.Equal("e5000", stored.Last());
        }

        [Fact]
        public void EventsQueuedMoreThan72HoursAgoAreClearedAtStart()
        {
            Stored("{\"old\":1}");
            PlayerPrefs.SetInt(EventData.STATUS_CACHE_EVENT, 1);
            Share.SetTimeBeginCacheEvent(DateTime.Now.AddHours(-73));
            Sdk();
            Time.timeScale = 100;
            RunUntil(() => false, 0.5);
            Application.Quit();

            Assert.Empty(Events());
            Assert.Empty(Stored());
            Assert.Equal(0, PlayerPrefs.GetInt(EventData.STATUS_CACHE_EVENT));
        }

        [Fact]
        public void EventsGoToTheUrlApiOfTheConfig()
        {
            WriteConfig("test", "https://events.example/configured");
            ACMSDK sdk = Sdk();
            Init(sdk, "test");
            sdk.addRetryRequestEvent("{\"e\":1}");
            Time.timeScale = 100;
            Assert.True(RunUntil(() => Events().Length == 1));
            Assert.Equal("/configured\t{\"e\":1}", Events()[0]);
        }

        [Fact]
        public void SongEventsAreSwitchedOffAndAResultMeansReplay()
        {
            ACMSDK sdk = Sdk();
            Init(sdk);
            sdk.SendEventSongRequest("1001");
            sdk.SendEventSongStart("1001", 1, "free");
            sdk.SendEventSongEnd("1001", 1, "free");
            sdk.SendEventSongFail("1001", 1, "free");
            sdk.SendEventSongResult("1001", 1, "free", 90);
            Time.timeScale = 100;
            RunUntil(() => false, 0.5);
            Application.Quit();

            Assert.Empty(Events());
            Assert.Empty(Stored());
            Assert.Equal("replay", Share.GetPlayTypeGetFile());
        }
    }
}

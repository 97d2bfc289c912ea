/*
 * Loads a song config, resolves per-song mp3 and midi links from it, and reports analytics events.
 * Initialize starts config loading through GetFileConfig, but only on mobile platforms or in the
 * editor. GetFileConfig first tries GetFileConfigLocal, then always starts a download that
 * refreshes the shared config and the saved file; onInitComplete fires at most once, from
 * whichever source succeeds first. GetFileMp3 and GetFileMidi read the shared config and remember
 * the chosen content ids, which the song start, end, result and fail events then attach. Each
 * SendEvent method builds a request with SetDataRequest's device fields, serializes it with
 * JsonUtility and hands it to RequestEventApi, which posts it or queues it for retry, but only
 * when canFireEvent allows.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

namespace Evvezo.ACM
{
    /// <summary>
    /// Implements IProvider by overriding its members; its own state is the last chosen content
    /// ids, the device advertising id, and flags for initialization and an in-flight config
    /// download.
    /// </summary>
    public class ACMProvider : IProvider
    {
        /// <summary>
        /// Id of the content element last chosen by GetFileMp3. It is replaced only when a song has
        /// a matching element, and it is added to the content_id list of song events when not
        /// empty.
        /// </summary>
        string contentMp3Id = "";
        /// <summary>
        /// Id of the content element last chosen by GetFileMidi; it follows the same rules as
        /// contentMp3Id.
        /// </summary>
        string contentMidiId = "";

        /// <summary>
        /// Advertising id placed in each event's device data; Initialize fills it from PlayerPrefs
        /// and overwrites it when the platform's async advertising-id callback returns.
        /// </summary>
        string DeviceAdvertisingId = "";
        /// <summary>
        /// Set true at the start of Initialize, before any config has loaded, so IsInitReady
        /// reports that initialization began, not that a config is available.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// True while the config download is in flight. It is set just before OnDownloadFile and
        /// cleared first thing in the completion callback, whatever the outcome.
        /// </summary>
        bool isGettingConfig;

        /// <summary>
        /// Master switch for analytics. While it is true, canFireEvent returns false and each
        /// SendEvent method returns without building or sending a request.
        /// </summary>
        bool DISABLE_EVENT = true;

        bool canFireEvent()
        {
            return !DISABLE_EVENT;
        }

        /// <summary>
        /// Rejects null, empty and the literal "0". For example, "0" returns false, while "00"
        /// returns true because the comparison is an exact string match.
        /// </summary>
        private bool isValidSong(string songID)
        {
            if (string.IsNullOrEmpty(songID) || string.Compare(songID, "0") == 0)
                return false;
            return true;
        }

        public override bool IsGettingConfig()
        {
            return this.isGettingConfig;
        }

        public override IEnumerator Initialize(Action<InitConfig, string> onInitComplete, string keyAcm, string urlGetConfig)
        {
            // Logs whether events will be sent, as read from DISABLE_EVENT.
            Utilities.OnTrace("ACM SDK send events: " + (DISABLE_EVENT ? "NO" : "YES"));

            initialized = true;

            // Only mobile platforms and the editor load a config. On any other platform the
            // coroutine just waits, and onInitComplete is not invoked from here.
            if (Utilities.IsIOSorAndroid)
            {
                // Seeds the id from the value saved on an earlier run, which is the empty default
                // on the first run. The async request below reports its result in a callback, and
                // GetFileConfig is called right after with whatever the field holds at that
                // moment.
                DeviceAdvertisingId = PlayerPrefs.GetString(EventData.DEVICE_ADVERTISING_ID, "");
                Application.RequestAdvertisingIdentifierAsync(
                delegate(string advertisingId, bool trackingEnabled, string error)
                {
                    // Stores the new id for later events and persists it so the next launch can
                    // start with it.
                    DeviceAdvertisingId = advertisingId;
                    PlayerPrefs.SetString(EventData.DEVICE_ADVERTISING_ID, DeviceAdvertisingId);
                });

                GetFileConfig(onInitComplete, keyAcm, urlGetConfig, DeviceAdvertisingId);
            }
            else if (Utilities.IsUnityEditor)
            {
                // The editor has no advertising id, so the literal "editor" is passed for the
                // config-start event.
                GetFileConfig(onInitComplete, keyAcm, urlGetConfig, "editor");
            }
            // This wait does not gate config loading, which proceeds through the callbacks started
            // above.
            yield return new WaitForSeconds(1f);
        }

        private void GetFileConfig(Action<InitConfig, string> onInitComplete, string keyAcm, string urlGetConfig, string advertising)
        {
            // Start time shared by the local and remote success paths, used to compute the
            // response time in milliseconds.
            DateTime timeBeginConfig = DateTime.Now;
            // Sent before any loading so that the start event comes before the success or fail
            // event.
            SendEventConfigStart(advertising);
            //get local
            var isLocal = GetFileConfigLocal(urlGetConfig, onInitComplete, timeBeginConfig);
            // The local copy is read synchronously just above. When it parses, onInitComplete has
            // already fired and isLocal stops the download callback from calling it again; the
            // download then only refreshes the shared config and the saved file.
            isGettingConfig = true;
            SingletonAcm<DownloadFileUtil>.Instance.OnDownloadFile(urlGetConfig, delegate (ExtraInfoDownload resultCallback) {
                isGettingConfig = false;
                // Success needs a non-null result with no error text; anything else falls through
                // to the else branch.
                if (resultCallback != null && string.IsNullOrEmpty(resultCallback.error))
                {
                    // Zero bytes mean no change. The callback returns without touching Share or
                    // the saved file.
                    if(resultCallback.bytes.Length == 0)
                    {
                        Debug.Log("Config not update due to no changes");
                        return;
                    }

                    // The JSON is parsed from the text, but the raw bytes are what get saved, so
                    // the file keeps the server's exact content.
                    InitConfig initConfig = JsonUtility.FromJson<InitConfig>(resultCallback.text);

                    Utilities.OnTrace("Config From Server " + initConfig.timestamp  + " with " + initConfig.data.Count + " songs.");
                    
                    // The file name is derived from the config URL; GetFileConfigLocal is likewise
                    // given only the URL to find its copy.
                    var jsonName = Utilities.GetLocalFileName(urlGetConfig);
                    // Replaces the shared config even when a local copy was already applied, so
                    // later link lookups use the downloaded data.
                    Share.SetInHouseAcmInitConfig(initConfig);

                    //Save file to local
                    Utilities.SaveFile(resultCallback.bytes, jsonName, false);

                    // The downloaded config completes initialization only when no local config was
                    // delivered; it reports a retry count of 1.
                    if (!isLocal)
                    {
                        onInitComplete.Invoke(initConfig, "");
                        var timeElapse = DateTime.Now.Subtract(timeBeginConfig);
                        SendEventConfigSuccess((int)timeElapse.TotalMilliseconds, 1);
                    }
                }
                else {
                    // The null-conditional read keeps this log from throwing when the result
                    // itself is null.
                    Debug.Log("Downloading Config failed " + resultCallback?.error);
                    // When a local config was already delivered, a failed download is only logged.
                    // Otherwise the caller receives null with the getConfigNull reason, and a fail
                    // event is sent.
                    if (!isLocal) {
                        onInitComplete.Invoke(null, EventCallback.getConfigNull);
                        SendEventConfigFail(EventCallback.getConfigNull);
                    }

                }
            }, delegate (string msgError, int retryCount, string url) {
                // Only traces the error message with a tag.
                Utilities.OnTrace("[GetFileConfigFail] " + msgError);
            }, delegate (float progress)
            { }, 30, 3, DownloadFileUtil.TypeCacheHeader.Cache);

        }

        /// <summary>
        /// Returns true only when a stored copy exists and parses to a non-null config; in that
        /// case it applies the config and invokes onInitComplete before returning. Empty text or a
        /// null parse returns false, which leaves the caller to wait for the download.
        /// </summary>
        private bool GetFileConfigLocal(string urlGetConfig, Action<InitConfig, string> onInitComplete, DateTime timeBeginConfig) {
            var responseText = Utilities.GetAndCheckLocalFileWithStreamingAsset(urlGetConfig);
            if(!string.IsNullOrEmpty(responseText))
            {
                InitConfig initConfig = JsonUtility.FromJson<InitConfig>(responseText);
                if(initConfig != null)
                {
                    Share.SetInHouseAcmInitConfig(initConfig);
                    onInitComplete.Invoke(initConfig, "");
                    var timeElapse = DateTime.Now.Subtract(timeBeginConfig);
                    SendEventConfigSuccess((int)timeElapse.TotalMilliseconds, 1);
                    return true;
                }
                return false;
            }

            return false;


        }

        public override bool IsInitReady()
        {
            return initialized;
        }

        /// <summary>
        /// Looks up the song in the shared config and answers through the callback before
        /// returning: true with a full link, or false with a reason code.
        /// </summary>
        public override void GetFileMp3(Action<bool, string> onGetFileMp3Complete, string songID, int retryTime)
        {
            CrossElement cross = Share.GetCrossElementSong(songID);
            if (cross != null)
            {
                string Mp3_Content_link = "";
                // Walks the content elements in order and keeps the first one that acceptMp3
                // allows, so list order decides which file is used.
                foreach (ContentElement ce in cross.content_link)
                {
                    if (Utilities.acceptMp3(ce.file_type))
                    {
                        // The element holds a path relative to the config link. For example, a
                        // base "X/" plus "a/b.mp3" gives "X/a/b.mp3".
                        Mp3_Content_link = Share.GetConfigLink() + ce.content_link;
                        contentMp3Id = ce.id;
                        break;
                    }
                }

                // A song with no acceptable mp3 element yields ContentLinkMp3NotFound; a song
                // missing from the config yields SongDataEmpty.
                if (string.IsNullOrEmpty(Mp3_Content_link))
                {
                    onGetFileMp3Complete.Invoke(false, EventCallback.ContentLinkMp3NotFound);
                    return;
                }
                onGetFileMp3Complete.Invoke(true, Mp3_Content_link);
            }
            else
                onGetFileMp3Complete.Invoke(false, EventCallback.SongDataEmpty);
        }



        public override void GetFileMidi(Action<bool, string> onGetFileMidiComplete, string songID, int retryTime)
        {
            CrossElement cross = Share.GetCrossElementSong(songID);
            if (cross != null)
            {
                string midi_Content_link = "";
                foreach (ContentElement ce in cross.content_link)
                {
                    // Either a blueprint or a bin file type counts as midi content, and the first
                    // such element wins.
                    if (Utilities.acceptBlueprint(ce.file_type) || Utilities.acceptBin(ce.file_type))
                    {
                        midi_Content_link = Share.GetConfigLink() + ce.content_link;
                        contentMidiId = ce.id;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(midi_Content_link))
                {
                    onGetFileMidiComplete.Invoke(false, EventCallback.ContentLinkMidiNotFound);
                    return;
                }
                onGetFileMidiComplete.Invoke(true, midi_Content_link);
            }
            else
                onGetFileMidiComplete.Invoke(false, EventCallback.midiSongIdNull);

        }

        #region get configs

        /// <summary>
        /// Besides the start event, this sends the first-open event once per install. FIRST_OPEN in
        /// PlayerPrefs stays 0 until then and is set to 1 right after; neither step runs while
        /// events are disabled.
        /// </summary>
        public override void SendEventConfigStart(string advertisingId)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventConfigStart");

                DataGetConfigStartRequest dataEvent = new DataGetConfigStartRequest();
                dataEvent.event_name = EventCallback.get_config_start;
                dataEvent.dataRequest = SetDataRequest();
                // Replaces the field-based id from SetDataRequest with the one passed in, such as
                // "editor" or the id read from PlayerPrefs.
                dataEvent.dataRequest.device_advertising_id = advertisingId;
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
                if (PlayerPrefs.GetInt(EventData.FIRST_OPEN, 0) == 0)
                {
                    SendEventFirstOpen(advertisingId);
                    PlayerPrefs.SetInt(EventData.FIRST_OPEN, 1);
                }
            }
        }

        /// <summary>
        /// The reason code from the caller, such as getConfigNull from GetFileConfig, is sent with
        /// the device data.
        /// </summary>
        public override void SendEventConfigFail(string reason)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventConfigFail");
                DataGetConfigFailRequest dataFail = new DataGetConfigFailRequest()
                {
                    event_name = EventCallback.get_config_fail,
                    reason = reason,
                    dataRequest = SetDataRequest()
                };
                string textJson = JsonUtility.ToJson(dataFail);
                RequestEventApi(textJson);
            }
        }

        /// <summary>
        /// response is the elapsed milliseconds measured from GetFileConfig. For example, 250 ms
        /// gives a response_time of 250, and retry_time is set to the value passed in.
        /// </summary>
        public override void SendEventConfigSuccess(int response, int retryTime)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventConfigSuccess");
                DataGetConfigSuccessRequest dataSuccess = new DataGetConfigSuccessRequest()
                {
                    event_name = EventCallback.get_config_success,
                    response_time = response,
                    retry_time = retryTime,
                    dataRequest = SetDataRequest()
                };
                string textSuccess = JsonUtility.ToJson(dataSuccess);
                RequestEventApi(textSuccess);
            }
        }

        #endregion

        #region customer 
        /// <summary>
        /// Builds the device and app fields that each event carries, mostly from the EventData
        /// singleton. A new object is made per call, so a caller can override a field without
        /// affecting other events.
        /// </summary>
        private DataRequest SetDataRequest()
        {
            DataRequest dr = new DataRequest();
            dr.version_apk = SingletonAcm<EventData>.Instance.GetVersionApk();
            dr.version_sdk = SingletonAcm<EventData>.Instance.GetVersionSdk();
            dr.product_id = SingletonAcm<EventData>.Instance.GetBundleId();
            dr.product_name = SingletonAcm<EventData>.Instance.GetProductName();
            dr.platform = SingletonAcm<EventData>.Instance.GetPlatform();
            dr.device_language = SingletonAcm<EventData>.Instance.GetDeviceLanguage();
            dr.device_ip = SingletonAcm<EventData>.Instance.GetDeviceIp();
            dr.device_info = SingletonAcm<EventData>.Instance.GetDeviceInfo();
            dr.device_advertising_id = DeviceAdvertisingId;
            // Milliseconds since the Unix epoch, taken from UTC now. For example, 1.5 s after the
            // epoch gives 1500, and the cast drops any fraction.
            dr.device_ts = (long)((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds);
            return dr;
        }

        #endregion
        #region song request
        public override void SendEventSongRequest(string songID)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventSongRequest");
                DataSongRequest dataEvent = new DataSongRequest()
                {
                    event_name = EventCallback.song_request,
                    song_id = songID,
                    dataRequest = SetDataRequest()
                };
                string textJson = JsonUtility.ToJson(dataEvent);

                RequestEventApi(textJson);
            }
        }

        /// <summary>
        /// Song events attach the content ids remembered from the most recent GetFileMp3 and
        /// GetFileMidi calls, mp3 first, and skip empty ones. Those ids are whatever was last
        /// chosen, not looked up again for this songID.
        /// </summary>
        public override void SendEventSongStart(string songID, int level, string unlock)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventSongStart");
                DataSongStartRequest dataEvent = new DataSongStartRequest();
                dataEvent.event_name = EventCallback.song_start;
                dataEvent.song_id = songID;
                dataEvent.level = level;
                dataEvent.unlock = unlock;
                // play_type is read from shared state, so it reflects whatever Share holds at send
                // time.
                dataEvent.play_type = Share.GetPlayTypeGetFile();
                if (!string.IsNullOrEmpty(contentMp3Id))
                {
                    dataEvent.content_id.Add(contentMp3Id);
                }
                if (!string.IsNullOrEmpty(contentMidiId))
                {
                    dataEvent.content_id.Add(contentMidiId);
                }
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);

                RequestEventApi(textJson);
            }
        }
        /// <summary>
        /// Same payload as song start, but with the song_end event name.
        /// </summary>
        public override void SendEventSongEnd(string songID, int level, string unlock)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventSongEnd");
                DataSongEndRequest dataEvent = new DataSongEndRequest();
                dataEvent.event_name = EventCallback.song_end;
                dataEvent.song_id = songID;
                dataEvent.level = level;
                dataEvent.unlock = unlock;
                dataEvent.play_type = Share.GetPlayTypeGetFile();
                if (!string.IsNullOrEmpty(contentMp3Id))
                {
                    dataEvent.content_id.Add(contentMp3Id);
                }
                if (!string.IsNullOrEmpty(contentMidiId))
                {
                    dataEvent.content_id.Add(contentMidiId);
                }
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);

                RequestEventApi(textJson);
            }
        }
        /// <summary>
        /// Like song end, with the caller's playtime value added.
        /// </summary>
        public override void SendEventSongResult(string songID, int level, string unlock, int playtime)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventSongResult");
                DataSongResultRequest dataEvent = new DataSongResultRequest();
                dataEvent.event_name = EventCallback.song_result;
                dataEvent.song_id = songID;
                dataEvent.level = level;
                dataEvent.unlock = unlock;
                dataEvent.playtime = playtime;
                dataEvent.play_type = Share.GetPlayTypeGetFile();
                if (!string.IsNullOrEmpty(contentMp3Id))
                {
                    dataEvent.content_id.Add(contentMp3Id);
                }
                if (!string.IsNullOrEmpty(contentMidiId))
                {
                    dataEvent.content_id.Add(contentMidiId);
                }
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);

                RequestEventApi(textJson);
            }
        }

        /// <summary>
        /// Same payload as song end, but with the song_fail event name.
        /// </summary>
        public override void SendEventSongFail(string songID, int level, string unlock)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventSongFail");
                DataSongFailRequest dataEvent = new DataSongFailRequest();
                dataEvent.event_name = EventCallback.song_fail;
                dataEvent.song_id = songID;
                dataEvent.level = level;
                dataEvent.unlock = unlock;
                dataEvent.play_type = Share.GetPlayTypeGetFile();
                if (!string.IsNullOrEmpty(contentMp3Id))
                {
                    dataEvent.content_id.Add(contentMp3Id);
                }
                if (!string.IsNullOrEmpty(contentMidiId))
                {
                    dataEvent.content_id.Add(contentMidiId);
                }
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);

                RequestEventApi(textJson);
            }
        }
        #endregion
        #region get mp3
        /// <summary>
        /// Each get-mp3 event carries the song id plus the fields from SetDataRequest.
        /// </summary>
        public override void SendEventGetMp3Start(string songID)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMp3Start");
                DataGetMp3StartRequest dataEvent = new DataGetMp3StartRequest();
                dataEvent.event_name = EventCallback.get_mp3_start;
                dataEvent.song_id = songID;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }



        /// <summary>
        /// The url argument is stored in source_type.
        /// </summary>
        public override void SendEventStartDownloadMp3Link(string songID, string url)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventStartDownloadMp3Link");
                DataStartDownloadLink dataEvent = new DataStartDownloadLink();
                dataEvent.event_name = EventCallback.start_download_mp3_link;
                dataEvent.song_id = songID;
                dataEvent.source_type = url;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }

        public override void SendEventDownloadContentMp3Start(string songID)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventDownloadContentMp3Start");
                DataDownloadContentStart dataEvent = new DataDownloadContentStart();
                dataEvent.event_name = EventCallback.download_content_mp3_start;
                dataEvent.song_id = songID;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        /// <summary>
        /// The caller's reason string is sent unchanged with the song id.
        /// </summary>
        public override void SendEventGetMp3Fail(string songID, string reason)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMp3Fail");
                DataGetMp3FailRequest dataEvent = new DataGetMp3FailRequest();
                dataEvent.event_name = EventCallback.get_mp3_fail;
                dataEvent.song_id = songID;
                dataEvent.reason = reason;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        /// <summary>
        /// responseTime and retryTime are passed through unchanged.
        /// </summary>
        public override void SendEventGetMp3Success(string songID, int responseTime, int retryTime)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMp3Success");
                DataGetMp3SuccessRequest dataEvent = new DataGetMp3SuccessRequest();
                dataEvent.event_name = EventCallback.get_mp3_success;
                dataEvent.song_id = songID;
                dataEvent.response_time = responseTime;
                dataEvent.retry_time = retryTime;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        public override void SendEventDownloadContentMp3Finish(string songID, int responseTime, int retryTime)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventDownloadContentMp3Finish");
                DataDownloadContentFinish dataEvent = new DataDownloadContentFinish();
                dataEvent.event_name = EventCallback.download_content_mp3_finish;
                dataEvent.song_id = songID;
                dataEvent.response_time = responseTime;
                dataEvent.retry_time = retryTime;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        #endregion
        #region get midi
        public override void SendEventGetMidiStart(string songID)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMidiStart");
                DataGetMidiStartRequest dataEvent = new DataGetMidiStartRequest();
                dataEvent.event_name = EventCallback.get_midi_start;
                dataEvent.song_id = songID;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }

        /// <summary>
        /// Shares DataStartDownloadLink with the mp3 variant; only the event name differs, and the
        /// url again goes into source_type.
        /// </summary>
        public override void SendEventStartDownloadMidiLink(string songID, string url)
        {
            if (canFireEvent())
            {
                Utilities.OnTrace("SendEventStartDownloadMidiLink");
                DataStartDownloadLink dataEvent = new DataStartDownloadLink();
                dataEvent.event_name = EventCallback.start_download_midi_link;
                dataEvent.song_id = songID;
                dataEvent.source_type = url;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }

        /// <summary>
        /// Shares DataDownloadContentStart with the mp3 variant; only the event name differs.
        /// </summary>
        public override void SendEventDownloadContentMidiStart(string songID)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventDownloadContentMidiStart");
                DataDownloadContentStart dataEvent = new DataDownloadContentStart();
                dataEvent.event_name = EventCallback.download_content_midi_start;
                dataEvent.song_id = songID;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        public override void SendEventGetMidiFail(string songID, string reason)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMidiFail");
                DataGetMidiFailRequest dataEvent = new DataGetMidiFailRequest();
                dataEvent.event_name = EventCallback.get_midi_fail;
                dataEvent.song_id = songID;
                dataEvent.reason = reason;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        public override void SendEventGetMidiSuccess(string songID, int responseTime, int retryTime)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventGetMidiSuccess");
                DataGetMidiSuccessRequest dataEvent = new DataGetMidiSuccessRequest();
                dataEvent.event_name = EventCallback.get_midi_success;
                dataEvent.song_id = songID;
                dataEvent.response_time = responseTime;
                dataEvent.retry_time = retryTime;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        
        public override void SendEventDownloadContentMidiFinish(string songID, int responseTime, int retryTime)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventDownloadContentMidiFinish");
                DataDownloadContentFinish dataEvent = new DataDownloadContentFinish();
                dataEvent.event_name = EventCallback.download_content_midi_finish;
                dataEvent.song_id = songID;
                dataEvent.response_time = responseTime;
                dataEvent.retry_time = retryTime;
                dataEvent.dataRequest = SetDataRequest();
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }
        #endregion

        /// <summary>
        /// Called from SendEventConfigStart on the first launch. Like that method, it puts the id
        /// it is given into the device data.
        /// </summary>
        public override void SendEventFirstOpen(string advertisingId)
        {
            if(canFireEvent())
            {
                Utilities.OnTrace("SendEventDownloadContentMidiFinish");
                DataFirstOpen dataEvent = new DataFirstOpen();
                dataEvent.event_name = EventCallback.first_open;
                dataEvent.dataRequest = SetDataRequest();
                dataEvent.dataRequest.device_advertising_id = advertisingId;
                string textJson = JsonUtility.ToJson(dataEvent);
                RequestEventApi(textJson);
            }
        }

        #region API
        /// <summary>
        /// Central sender. Empty JSON is dropped, and when Share reports no network the payload
        /// goes to the ACMSDK retry list instead of being posted.
        /// </summary>
        private void RequestEventApi(String textJson)
        {
            if (string.IsNullOrEmpty(textJson))
                return;
            if (!Share.IsNetworkCondition())
            {
                SingletonAcm<ACMSDK>.Instance.addRetryRequestEvent(textJson);
                return;
            }
            string url = Share.GetUrlApi();
            // The result arrives in a callback. A null result or any error text requeues the same
            // JSON, and a success needs no further action.
            SingletonAcm<DownloadFileUtil>.Instance.OnReportToServer(url, textJson, delegate (UnityWebRequest resultCallback) {
                if (resultCallback == null || (!string.IsNullOrEmpty(resultCallback.error)))
                {
                    SingletonAcm<ACMSDK>.Instance.addRetryRequestEvent(textJson);
                }
            });

        }
        #endregion
    }
}

/*
 * A single long-lived Unity component that loads a remote configuration chosen by a key, gets MP3
 * and MIDI files for songs through ACMProvider, saves them locally and reports analytics events
 * about each step. Initialize builds the config URL and starts the provider's config load together
 * with a 15-second timeout. GetFileMp3 and GetFileMidi first check that a config with a bundle_id
 * is loaded, reloading it in a coroutine if not, then ask the provider for a file URL, which
 * DownloadFileUtil fetches before the bytes are written to disk and the local path is handed to
 * the caller. Start separately opens a local database queue of JSON requests that a coroutine
 * resends every 30 seconds while Share reports a usable network. songId, indexTimeout and the
 * stored callbacks are single fields, so a new request overwrites the state of the one before it,
 * and the MP3 and MIDI paths share songId and indexTimeout.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Evvezo.ACM;
using ACM.Persistance.Dao;
using ACM.Persistance.Entities;
using ACM.Persistance.Helpers;
using ACM.Persistance.Repositories;
using iBoxDB.LocalServer;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Evvezo.ACM
{
    /// <summary>
    /// Start calls DontDestroyOnLoad, so the instance survives scene changes.
    /// </summary>
    public class ACMSDK : SingletonAcm<ACMSDK>
    {
        public ACMSDK()
        {
        }

        /// <summary>
        /// Limit checked by TimeOutRetryFileMp3 and TimeOutRetryFileMidi: each run adds one to
        /// indexTimeout before comparing, so with indexTimeout at 3 a run makes it 4, which is
        /// above 3, and the request is given up.
        /// </summary>
        private int MAX_RETRY_CONNECT = 3;

        private string HOST = "https://content-config.example/ACS/Config/";
        private string VERSION = "v1/";
        /// <summary>
        /// Filled by Initialize and reused by every later config reload (check-ready coroutines and
        /// OnApplicationFocus), so it stays empty until Initialize has run with a key.
        /// </summary>
        private string urlGetConfig = "";

        /// <summary>
        /// Null or empty until Initialize; isValidSDK reads it to gate file requests, GetRandomSong
        /// and every analytics send.
        /// </summary>
        private string keyAcm { get; set; }
        private ACMProvider provider = new ACMProvider();

        /// <summary>
        /// Shared by the MP3 and MIDI paths; the timeout and retry coroutines read it to know which
        /// song to report or re-request.
        /// </summary>
        private string songId = "";
        /// <summary>
        /// Attempt number starting at 1: reset by each new request and after a successful save,
        /// replaced by the downloader's retry count, and sent with the success and finish events as
        /// the retry count.
        /// </summary>
        private int indexTimeout = 1;

        /// <summary>
        /// Set when a request begins; the success handlers subtract it from the current time to get
        /// the response time in milliseconds.
        /// </summary>
        private System.DateTime timeBeginMp3;
        private System.DateTime timeBeginMidi;

        /// <summary>
        /// Handles of the running timeout coroutines, kept so the matching Stop helper can cancel
        /// that exact instance.
        /// </summary>
        private IEnumerator TimeOutGetFileConfigCoroutine;
        private IEnumerator TimeOutMp3CheckReadyCoroutine;
        private IEnumerator TimeOutMidiCheckReadyCoroutine;
        private IEnumerator TimeOutGetFileMp3Coroutine;
        private IEnumerator TimeOutGetFileMidiCoroutine;
        private IEnumerator TimeOutRetryFileMidiCoroutine;
        private IEnumerator TimeOutRetryFileMp3Coroutine;
        /// <summary>
        /// The stored fail callbacks double as an "open request" flag: the timeout coroutines set
        /// them to null after firing, and the download callbacks return early once they are null.
        /// </summary>
        private Action<string> OnEventInitFail = null;
        private Action<InitConfig> OnEventInitSuccess = null;

        private Action<string> OnEventGetFileMp3Fail = null;
        private Action<ExtraInfoDownload, string> OnEventGetFileMp3Success = null;

        private Action<string> OnEventGetFileMidiFail = null;
        private Action<ExtraInfoDownload, string> OnEventGetFileMidiSuccess = null;

        /// <summary>
        /// Public hook that receives download progress, called only with values above zero.
        /// </summary>
        public Action<float> OnEventPercentDownload = null;
        /// <summary>
        /// Static, so a second instance sees the database and queue opened by the first and does
        /// not build them again.
        /// </summary>
        private static DB _db = null;
        private static RequestRepository requestRepo = null;

        private bool isValidSDK()
        {
            return (keyAcm != null && keyAcm != "");
        }

        /// <summary>
        /// The database and repository must exist before checkRequestEvents starts, because that
        /// coroutine reads requestRepo straight away.
        /// </summary>
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            // A non-null _db here means Start already ran on another instance, since the field is
            // static.
            if (_db != null)
            {
                Debug.LogWarning("ACM why you call twice ? ");
            }
            if (_db == null)
            {
                _db = BoxDbHelper.BuildDatabase();
                // The Dao binds the opened database to the request table; RequestRepository works
                // on top of it and is set up once through Initialize.
                Dao<RequestEntity> dao = new Dao<RequestEntity>(_db.Open(), EventData.REQUEST_TABLE_NAME);
                if (requestRepo == null)
                {
                    requestRepo
                        = new RequestRepository(dao);
                    requestRepo.Initialize();
                }
            }


            // These iterators are only assigned here and not started; the Start helpers in the
            // timeout region replace them with fresh ones when a timeout is actually armed.
            TimeOutMp3CheckReadyCoroutine = TimeOutMp3CheckReady();
            TimeOutMidiCheckReadyCoroutine = TimeOutMidiCheckReady();
            TimeOutGetFileMp3Coroutine = TimeOutGetFileMp3();
            TimeOutGetFileMidiCoroutine = TimeOutGetFileMidi();
            TimeOutRetryFileMp3Coroutine = TimeOutRetryFileMp3();
            TimeOutRetryFileMidiCoroutine = TimeOutRetryFileMidi();
            StartCoroutine(checkRequestEvents());
        }

        /// <summary>
        /// Stores a JSON payload so checkRequestEvents can send it later. Unlike the other public
        /// calls, it does not check the key.
        /// </summary>
        public void addRetryRequestEvent(string json)
        {
            // A flag of 0 means no cache period is running: this first cached event records the
            // begin time and sets the flag to 1, which checkRequestEvents later compares against
            // HOURSCACHEEVENT.
            if (PlayerPrefs.GetInt(EventData.STATUS_CACHE_EVENT, 0) == 0)
            {
                Share.SetTimeBeginCacheEvent(default(DateTime));
                PlayerPrefs.SetInt(EventData.STATUS_CACHE_EVENT, 1);
            }

            // At the limit one entry is removed through Dequeue before the new one is added, so a
            // queue holding 5000 entries stays at 5000.
            if (requestRepo.Count() >= queueLimit)
            {
                requestRepo.Dequeue();
            }

            RequestEntity requestEntity = new RequestEntity();
            requestEntity.Json = json;
            requestRepo.Enqueue(requestEntity);
        }

        private bool IsAvailableForSendRequest()
        {
            return Share.IsNetworkCondition();
        }

        /// <summary>
        /// Seconds that checkRequestEvents waits between send passes.
        /// </summary>
        long routineCheck = 30;
        /// <summary>
        /// Largest number of queued requests kept by addRetryRequestEvent.
        /// </summary>
        int queueLimit = 5000;

        /// <summary>
        /// Runs for the life of the object. The expiry check happens only once, when the coroutine
        /// starts: if a cache period is running and more than HOURSCACHEEVENT hours have passed
        /// since its begin time, the whole queue is cleared and the flag reset. Each pass then
        /// sends queued requests one at a time, waiting for each report coroutine to finish before
        /// starting the next.
        /// </summary>
        IEnumerator checkRequestEvents()
        {
            if (PlayerPrefs.GetInt(EventData.STATUS_CACHE_EVENT, 0) == 1)
            {
                TimeSpan dateDiff = DateTime.Now.Subtract(Share.GetTimeBeginCacheEvent());
                if (dateDiff.TotalHours > EventData.HOURSCACHEEVENT)
                {
                    requestRepo.Clear();
                    PlayerPrefs.SetInt(EventData.STATUS_CACHE_EVENT, 0);
                }
            }
            while (true)
            {
                if (IsAvailableForSendRequest())
                {
                    string url = Share.GetUrlApi();
                    // A snapshot is taken so that Remove, called from the callback, does not
                    // change the sequence the loop is walking.
                    RequestEntity[] arrRequest = requestRepo.TEntities.ToArray();
                    foreach (RequestEntity request in arrRequest)
                    {
                        yield return StartCoroutine(DownloadFileUtil.Instance.OnReportToServerRoutine(url, request.Json,
                            delegate (UnityWebRequest callback)
                            {
                                // An entry is removed only when the report callback receives a
                                // non-null request; otherwise it stays queued for the next pass 30
                                // seconds later.
                                if (callback != null)
                                {
                                    requestRepo.Remove(request);
                                }
                            }, 10, 1f));
                    }
                }

                yield return new WaitForSeconds(routineCheck);
            }
        }

        /// <summary>
        /// A null or empty key fails at once with acm_key_invalid, and the callbacks are not
        /// stored. Otherwise the callbacks are saved, the 15-second config timeout is armed before
        /// the provider starts loading, and the provider reports back through OnCompleteInit, which
        /// stops that timeout.
        /// </summary>
        public void Initialize(string key, Action<string> onInitFail, Action<InitConfig> onInitSuccess)
        {
            keyAcm = key;

            if (!isValidSDK())
            {
                onInitFail.Invoke(EventCallback.acm_key_invalid);
                return;
            }

            // For example, the key "abc" gives HOST followed by "v1/abc/ACM_Config.json".
            urlGetConfig = HOST + VERSION + keyAcm + "/ACM_Config.json";

            if (string.IsNullOrEmpty(keyAcm))
            {
                OnCompleteInit(Share.GetInHouseAcmInitConfig(), EventCallback.getConfigKeyUrlNull);
                return;
            }

            OnEventInitFail = onInitFail;
            OnEventInitSuccess = onInitSuccess;
            StartTimeOutGetFileConfigCoroutine();

            StartCoroutine(provider.Initialize(OnCompleteInit, keyAcm, urlGetConfig));
        }

        /// <summary>
        /// Returns the song_id of a random entry from the loaded config's data list, or "" when no
        /// key is set or the list is empty.
        /// </summary>
        public string GetRandomSong()
        {
            if (!isValidSDK())
            {
                return "";
            }
            List<CrossElement> lstElement = Share.GetInHouseAcmInitConfig().data;
            if (lstElement.Count == 0)
            {
                return "";
            }
            // Next(n) returns a value from 0 to n-1, so with 4 entries the index is 0, 1, 2 or 3.
            int randomIndex = new System.Random().Next(lstElement.Count);
            return lstElement[randomIndex].song_id;
        }

        /// <summary>
        /// Callback for every provider.Initialize call, including reloads from the check-ready
        /// coroutines and OnApplicationFocus, so the caller's success callback can fire more than
        /// once. A null config counts as a parse failure and is reported only while a fail callback
        /// is still stored.
        /// </summary>
        private void OnCompleteInit(InitConfig dataConfig = null, string reason = "")
        {
            Utilities.OnTrace("ACM Init Success");
            StopTimeOutGetFileConfigCoroutine();

            if (dataConfig != null)
            {
                if (OnEventInitSuccess != null)
                {
                    OnEventInitSuccess.Invoke(dataConfig);
                }
            }
            else
            {
                if (OnEventInitFail != null)
                {
                    OnEventInitFail.Invoke(EventCallback.parse_config_failed);
                    SendEventConfigFail(EventCallback.parse_config_failed);
                }
            }
        }

        /// <summary>
        /// Fires 15 seconds after being armed unless OnCompleteInit stops it first. Setting
        /// OnEventInitFail to null makes the timeout report once and stops a later null-config
        /// completion from reporting a second failure.
        /// </summary>
        private IEnumerator TimeOutGetFileConfig()
        {
            yield return new WaitForSeconds(15f);
            if (OnEventInitFail != null)
            {
                OnEventInitFail.Invoke(EventCallback.request_config_timeout);
                SendEventConfigFail(EventCallback.request_config_timeout);
                OnEventInitFail = null;
            }
        }

        /// <summary>
        /// A null or empty songID returns without calling either callback. When no usable config is
        /// loaded, the config is reloaded first in TimeOutMp3CheckReady; otherwise the provider is
        /// asked directly. Only the reload path arms the 10-second TimeOutGetFileMp3.
        /// </summary>
        public void GetFileMp3(string songID, Action<string> onGetFileMp3Fail, Action<ExtraInfoDownload, string> onGetFileMp3Success)
        {
            Utilities.OnTrace("GetFileMp3");
            if (!isValidSDK())
            {
                onGetFileMp3Fail.Invoke(EventCallback.acm_key_invalid);
                return;
            }

            if (string.IsNullOrEmpty(songID)) return;
            indexTimeout = 1;

            OnEventGetFileMp3Fail = onGetFileMp3Fail;
            OnEventGetFileMp3Success = onGetFileMp3Success;
            songId = songID;
            timeBeginMp3 = System.DateTime.Now;

            SendEventGetMp3Start(songId);
            if (!CheckFileConfig())
            {
                StartTimeOutCheckMp3ReadyCoroutine();
            }
            else
            {
                // SendEventSongResult sets this value to "replay", so the play type tells whether
                // a file is requested after a song result.
                Share.SetPlayTypeGetFile("not_replay");
                provider.GetFileMp3(GetFileMp3Complete, songID, indexTimeout);
            }
        }

        public void GetFileMidi(string songID, Action<string> onGetFileMidiFail, Action<ExtraInfoDownload, string> onGetFileMidiSuccess)
        {
            Utilities.OnTrace("GetFileMidi");
            if (!isValidSDK())
            {
                onGetFileMidiFail.Invoke(EventCallback.acm_key_invalid);
                return;
            }

            if (string.IsNullOrEmpty(songID)) return;
            indexTimeout = 1;


            OnEventGetFileMidiFail = onGetFileMidiFail;
            OnEventGetFileMidiSuccess = onGetFileMidiSuccess;

            songId = songID;
            timeBeginMidi = System.DateTime.Now;

            SendEventGetMidiStart(songId);
            if (!CheckFileConfig())
            {
                StartTimeOutCheckMidiReadyCoroutine();
            }
            else
            {
                Share.SetPlayTypeGetFile("not_replay");
                provider.GetFileMidi(GetFileMidiComplete, songID, indexTimeout);
            }
        }

        /// <summary>
        /// Reloads the config under the 15-second config timeout and waits for the provider's load
        /// to finish before checking the result. If the config is still unusable, the request fails
        /// with config_not_found_mp3; otherwise the 10-second MP3 timeout is armed before the
        /// provider is asked for the file.
        /// </summary>
        private IEnumerator TimeOutMp3CheckReady()
        {
            StartTimeOutGetFileConfigCoroutine();

            yield return StartCoroutine(provider.Initialize(OnCompleteInit, keyAcm, urlGetConfig));

            if (!CheckFileConfig())
            {
                SendEventGetMp3Fail(songId, EventCallback.config_not_found_mp3);
                OnEventGetFileMp3Fail.Invoke(EventCallback.config_not_found_mp3);
            }
            else
            {
                StopTimeOutCheckMp3ReadyCoroutine();
                StartTimeOutGetFileMp3Coroutine();
                provider.GetFileMp3(GetFileMp3Complete, songId, indexTimeout);
            }
        }

        /// <summary>
        /// MIDI counterpart of TimeOutMp3CheckReady, failing with config_not_found_midi.
        /// </summary>
        private IEnumerator TimeOutMidiCheckReady()
        {
            StartTimeOutGetFileConfigCoroutine();

            yield return StartCoroutine(provider.Initialize(OnCompleteInit, keyAcm, urlGetConfig));

            if (!CheckFileConfig())
            {
                SendEventGetMidiFail(songId, EventCallback.config_not_found_midi);
                OnEventGetFileMidiFail.Invoke(EventCallback.config_not_found_midi);
            }
            else
            {
                StopTimeOutCheckMidiReadyCoroutine();
                StartTimeOutGetFileMidiCoroutine();
                provider.GetFileMidi(GetFileMidiComplete, songId, indexTimeout);
            }
        }

        /// <summary>
        /// The config counts as loaded only when it exists and has a non-empty bundle_id.
        /// </summary>
        private bool CheckFileConfig()
        {
            if (Share.GetInHouseAcmInitConfig() == null) return false;
            if (string.IsNullOrEmpty(Share.GetInHouseAcmInitConfig().bundle_id)) return false;
            return true;
        }

        /// <summary>
        /// Provider callback: on success data is the file URL to download; on failure it is the
        /// reason passed on to the caller.
        /// </summary>
        private void GetFileMp3Complete(bool isSuccess, string data)
        {
            if (isSuccess)
            {
                GetFileMp3Success(data);
                return;
            }
            RetryGetFileMp3Fail(data);
        }

        /// <summary>
        /// The caller hears about the failure only while its fail callback is still stored, that
        /// is, before a timeout has closed the request.
        /// </summary>
        void RetryGetFileMp3Fail(string data)
        {
            if (OnEventGetFileMp3Fail != null)
            {
                OnEventGetFileMp3Fail.Invoke(data);
                StopTimeOutRetryFileMp3Coroutine();
                StartTimeOutRetryFileMp3Coroutine();
            }
        }

        /// <summary>
        /// Reuses a local copy when one exists for the URL's file name and otherwise downloads from
        /// the network. The content-start event is sent only on the first attempt. The download
        /// callback does nothing once the request has been closed by a timeout. On success it saves
        /// the bytes, returns the local path and resets indexTimeout; on error it reports a timeout
        /// to the caller.
        /// </summary>
        private void GetFileMp3Success(string urlFile)
        {
            if (OnEventGetFileMp3Success != null)
            {
                string filePath;
                string localFilePath = Utilities.GetLocalSongFilePath(urlFile, false);

                if (Utilities.IsFileExist(Utilities.GetLocalFileName(urlFile), false))
                {
                    filePath = string.Format("file://{0}", localFilePath);
                }
                else
                {
                    filePath = urlFile;
                    SendEventStartDownloadMp3Link(songId, urlFile);

                    if (indexTimeout == 1)
                    {
                        SendEventDownloadContentMp3Start(songId);
                    }
                }

                DownloadFileUtil.Instance.OnDownloadFile(filePath
                    , delegate (ExtraInfoDownload resultCallback)
                    {
                        if (OnEventGetFileMp3Fail == null) return;
                        StopTimeOutGetFileMp3Coroutine();

                        if (resultCallback != null && string.IsNullOrEmpty(resultCallback.error))
                        {
                            // Measured from GetFileMp3, so any config reload is included; 2.5
                            // seconds becomes 2500, and the cast drops fractions of a millisecond.
                            System.TimeSpan dateDiff = System.DateTime.Now.Subtract(timeBeginMp3);

                            // This check has to come before SaveFile: afterwards the file always
                            // exists, so only here can a fresh network download be told apart from
                            // a cached copy.
                            if (!Utilities.IsFileExist(Utilities.GetLocalFileName(urlFile), false))
                            {
                                SendEventDownloadContentMp3Finish(songId, (int)dateDiff.TotalMilliseconds, indexTimeout);
                            }

                            string fileName = Utilities.GetLocalFileName(urlFile);
                            Utilities.SaveFile(resultCallback.bytes, fileName, false);
                            string localFilePathNew = Utilities.GetLocalSongFilePath(fileName, false);
                            OnEventGetFileMp3Success.Invoke(resultCallback, localFilePathNew);

                            SendEventGetMp3Success(songId, (int)dateDiff.TotalMilliseconds, indexTimeout);
                            indexTimeout = 1;
                        }
                        else
                        {
                            SendEventGetMp3Fail(songId, EventCallback.getMp3FileTimeOut);
                            if (OnEventGetFileMp3Fail != null)
                            {
                                OnEventGetFileMp3Fail.Invoke(EventCallback.get_mp3_timeout);
                            }
                        }
                    }, delegate (string msgError, int retrycount, string url)
                    {
                        // The downloader's retry count replaces indexTimeout, so the finish and
                        // success events report how many attempts the download took.
                        indexTimeout = retrycount;
                        SendEventStartDownloadMp3Link(songId, url);
                    }
                    , delegate (float progress)
                    {
                        if (OnEventPercentDownload != null && progress > 0)
                        {
                            OnEventPercentDownload(progress);
                        }
                    }, 5, 3, DownloadFileUtil.TypeCacheHeader.Not_Cache);
            }
        }

        /// <summary>
        /// Fires 10 seconds after being armed unless a download callback stops it first. Setting
        /// the fail callback to null then makes a late download callback return early.
        /// </summary>
        private IEnumerator TimeOutGetFileMp3()
        {
            yield return new WaitForSeconds(10f);
            if (OnEventGetFileMp3Fail != null)
            {
                OnEventGetFileMp3Fail.Invoke(EventCallback.get_mp3_timeout);
                SendEventGetMp3Fail(songId, EventCallback.getMp3FileTimeOut);
                OnEventGetFileMp3Fail = null;
            }
        }

        /// <summary>
        /// When run, it adds one to indexTimeout before waiting a second. Past MAX_RETRY_CONNECT it
        /// closes the request with a timeout and resets the counter to 1; otherwise it asks the
        /// provider again with the new attempt number, as long as a song id is set.
        /// </summary>
        private IEnumerator TimeOutRetryFileMp3()
        {
            indexTimeout++;
            yield return new WaitForSeconds(1f);
            if (indexTimeout > MAX_RETRY_CONNECT && OnEventGetFileMp3Fail != null)
            {
                indexTimeout = 1;
                OnEventGetFileMp3Fail.Invoke(EventCallback.get_mp3_timeout);
                SendEventGetMp3Fail(songId, EventCallback.getMp3FileTimeOut);
                OnEventGetFileMp3Fail = null;
            }
            else if (OnEventGetFileMp3Fail != null)
            {
                if (!string.IsNullOrEmpty(songId))
                {
                    provider.GetFileMp3(GetFileMp3Complete, songId, indexTimeout);
                }
            }
        }

        /// <summary>
        /// MIDI counterpart of GetFileMp3Complete.
        /// </summary>
        private void GetFileMidiComplete(bool isSuccess, string data)
        {
            if (isSuccess)
            {
                GetFileMidiSuccess(data);
                return;
            }
            RetryGetFileMidiFail(data);
        }

        void RetryGetFileMidiFail(string data)
        {
            if (OnEventGetFileMidiFail != null)
            {
                OnEventGetFileMidiFail.Invoke(data);
                StopTimeOutRetryFileMidiCoroutine();
                StartTimeOutRetryFileMidiCoroutine();
            }
        }

        /// <summary>
        /// Mirrors GetFileMp3Success for MIDI, with a different progress callback and downloader
        /// arguments.
        /// </summary>
        private void GetFileMidiSuccess(string urlFile)
        {
            if (OnEventGetFileMidiSuccess != null)
            {
                float progressBar = 1;

                string filePath;
                string localFilePath = Utilities.GetLocalSongFilePath(urlFile, false);

                if (Utilities.IsFileExist(Utilities.GetLocalFileName(urlFile), false))
                {
                    filePath = string.Format("file://{0}", localFilePath);
                }
                else
                {
                    filePath = urlFile;
                    SendEventStartDownloadMidiLink(songId, urlFile);

                    if (indexTimeout == 1)
                    {
                        SendEventDownloadContentMidiStart(songId);
                    }
                }


                DownloadFileUtil.Instance.OnDownloadFile(filePath
                    , delegate (ExtraInfoDownload resultCallback)
                    {
                        if (OnEventGetFileMidiFail == null) return;
                        StopTimeOutGetFileMidiCoroutine();

                        if (resultCallback != null && string.IsNullOrEmpty(resultCallback.error))
                        {
                            System.TimeSpan dateDiff = System.DateTime.Now.Subtract(timeBeginMidi);

                            if (!Utilities.IsFileExist(Utilities.GetLocalFileName(urlFile), false))
                            {
                                SendEventDownloadContentMidiFinish(songId, (int)dateDiff.TotalMilliseconds, indexTimeout);
                            }

                            string fileName = Utilities.GetLocalFileName(urlFile);
                            Utilities.SaveFile(resultCallback.bytes, fileName, false);

                            string localFilePathNew = Utilities.GetLocalSongFilePath(fileName, false);
                            OnEventGetFileMidiSuccess.Invoke(resultCallback, localFilePathNew);

                            SendEventGetMidiSuccess(songId, (int)dateDiff.TotalMilliseconds, indexTimeout);
                            indexTimeout = 1;
                        }
                        else
                        {
                            SendEventGetMidiFail(songId, EventCallback.get_midi_timeout);
                            if (OnEventGetFileMidiFail != null)
                            {
                                OnEventGetFileMidiFail.Invoke(EventCallback.get_midi_timeout);
                            }
                        }
                    }, delegate (string msgError, int retryCount, string url)
                    {
                        indexTimeout = retryCount;
                        SendEventStartDownloadMidiLink(songId, url);
                    }
                    , delegate (float progress)
                    {
                        if (OnEventPercentDownload != null && progress > 0)
                        {
                            // progressBar starts at 1 and adds every positive value, so progress
                            // values of 0.2 and then 0.5 are reported as 1.2 and then 1.7.
                            progressBar += progress;
                            OnEventPercentDownload(progressBar);
                        }
                    }, 30, 3, DownloadFileUtil.TypeCacheHeader.Not_Cache);
            }
        }

        /// <summary>
        /// MIDI counterpart of TimeOutGetFileMp3, reporting get_midi_timeout.
        /// </summary>
        private IEnumerator TimeOutGetFileMidi()
        {
            yield return new WaitForSeconds(10f);
            if (OnEventGetFileMidiFail != null)
            {
                OnEventGetFileMidiFail.Invoke(EventCallback.get_midi_timeout);
                SendEventGetMidiFail(songId, EventCallback.get_midi_timeout);
                OnEventGetFileMidiFail = null;
            }
        }

        /// <summary>
        /// MIDI counterpart of TimeOutRetryFileMp3, with the same counting against
        /// MAX_RETRY_CONNECT.
        /// </summary>
        private IEnumerator TimeOutRetryFileMidi()
        {
            indexTimeout++;
            yield return new WaitForSeconds(1f);
            if (indexTimeout > MAX_RETRY_CONNECT && OnEventGetFileMidiFail != null)
            {
                indexTimeout = 1;
                OnEventGetFileMidiFail.Invoke(EventCallback.get_midi_timeout);
                SendEventGetMidiFail(songId, EventCallback.get_midi_timeout);
                OnEventGetFileMidiFail = null;
            }
            else if (OnEventGetFileMidiFail != null)
            {
                if (!string.IsNullOrEmpty(songId))
                {
                    provider.GetFileMidi(GetFileMidiComplete, songId, indexTimeout);
                }
            }
        }

        /// <summary>
        /// Each SendEvent wrapper below forwards to the provider only when a key is set, so events
        /// raised before a successful Initialize are dropped.
        /// </summary>
        private void SendEventConfigFail(string reason)
        {
            if (!isValidSDK()) return;
            provider.SendEventConfigFail(reason);
        }

        public void SendEventSongRequest(string songID)
        {
            Utilities.OnTrace("Trigger SendEventSongRequest");
            if (!isValidSDK()) return;
            provider.SendEventSongRequest(songID);
        }

        public void SendEventSongStart(string songID, int level, string unlock)
        {
            Utilities.OnTrace("Trigger SendEventSongStart");
            if (!isValidSDK()) return;
            provider.SendEventSongStart(songID, level, unlock);
        }

        public void SendEventSongEnd(string songID, int level, string unlock)
        {
            Utilities.OnTrace("Trigger SendEventSongEnd");
            if (!isValidSDK()) return;
            provider.SendEventSongEnd(songID, level, unlock);
        }

        public void SendEventSongResult(string songID, int level, string unlock, int playtime)
        {
            Utilities.OnTrace("Trigger SendEventSongResult");
            // The play type is recorded before the key check, so it changes even when the event
            // itself is not sent.
            Share.SetPlayTypeGetFile("replay");
            if (!isValidSDK()) return;
            provider.SendEventSongResult(songID, level, unlock, playtime);
        }

        public void SendEventSongFail(string songID, int level, string unlock)
        {
            Utilities.OnTrace("Trigger SendEventSongFail");
            if (!isValidSDK()) return;
            provider.SendEventSongFail(songID, level, unlock);
        }

        private void SendEventGetMp3Start(string songID)
        {
            Utilities.OnTrace("Trigger SendEventGetMp3Start");
            if (!isValidSDK()) return;
            provider.SendEventGetMp3Start(songID);
        }

        private void SendEventDownloadContentMp3Start(string songID)
        {
            Utilities.OnTrace("Trigger SendEventDownloadContentMp3Start");
            if (!isValidSDK()) return;
            provider.SendEventDownloadContentMp3Start(songID);
        }

        private void SendEventGetMp3Success(string songID, int responseTime = 0, int retryTime = 0)
        {
            Utilities.OnTrace("Trigger SendEventGetMp3Success");
            if (!isValidSDK()) return;
            provider.SendEventGetMp3Success(songID, responseTime, retryTime);
        }

        private void SendEventDownloadContentMp3Finish(string songID,
            int responseTime = 1, int retryTime = 1)
        {
            Utilities.OnTrace("Trigger SendEventDownloadContentMp3Finish");
            if (!isValidSDK()) return;
            provider.SendEventDownloadContentMp3Finish(songID, responseTime, retryTime);
        }

        private void SendEventStartDownloadMp3Link(string songID, string url)
        {
            Utilities.OnTrace("Trigger SendEventStartDownloadMp3Link");
            if (!isValidSDK()) return;
            provider.SendEventStartDownloadMp3Link(songID, url);
        }

        private void SendEventGetMp3Fail(string songID, string reason)
        {
            Utilities.OnTrace("Trigger SendEventGetMp3Fail");
            if (!isValidSDK()) return;
            provider.SendEventGetMp3Fail(songID, reason);
        }

        private void SendEventGetMidiStart(string songID)
        {
            Utilities.OnTrace("Trigger SendEventGetMidiStart");
            if (!isValidSDK()) return;
            provider.SendEventGetMidiStart(songID);
        }

        private void SendEventDownloadContentMidiStart(string songID)
        {
            Utilities.OnTrace("Trigger SendEventDownloadContentMidiStart");
            if (!isValidSDK()) return;
            provider.SendEventDownloadContentMidiStart(songID);
        }

        private void SendEventGetMidiSuccess(string songID, int responseTime = 1, int retryTime = 1)
        {
            Utilities.OnTrace("Trigger SendEventGetMidiSuccess");
            if (!isValidSDK()) return;
            provider.SendEventGetMidiSuccess(songId, responseTime, retryTime);
        }

        private void SendEventDownloadContentMidiFinish(string songID, int responseTime = 1,
            int retryTime = 1)
        {
            Utilities.OnTrace("Trigger SendEventDownloadContentMidiFinish");
            if (!isValidSDK()) return;
            provider.SendEventDownloadContentMidiFinish(songID, responseTime, retryTime);
        }

        private void SendEventStartDownloadMidiLink(string songID, string url)
        {
            Utilities.OnTrace("Trigger SendEventStartDownloadMidiLink");
            if (!isValidSDK()) return;
            provider.SendEventStartDownloadMidiLink(songID, url);
        }

        private void SendEventGetMidiFail(string songID, string reason)
        {
            Utilities.OnTrace("Trigger SendEventGetMidiFail");
            if (!isValidSDK()) return;
            provider.SendEventGetMidiFail(songID, reason);
        }

        /// <summary>
        /// On regaining focus in a mobile device build, once the provider reports it is ready, the
        /// config is reloaded through OnCompleteInit. No config timeout is armed here.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && provider.IsInitReady() && Utilities.IsIOSorAndroid && !Utilities.IsUnityEditor)
            {
                StartCoroutine(provider.Initialize(OnCompleteInit, keyAcm, urlGetConfig));
            }
        }

        /// <summary>
        /// Closes the shared static database that Start opened.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (_db != null)
            {
                _db.Close();
            }
        }

        #region Timeout coroutines

        /// <summary>
        /// Each Start helper stops any running instance first and then creates a fresh iterator,
        /// because a finished or stopped iterator cannot be run again. The stored handle lets the
        /// Stop helper cancel it.
        /// </summary>
        private void StartTimeOutGetFileMp3Coroutine()
        {
            StopTimeOutGetFileMp3Coroutine();
            TimeOutGetFileMp3Coroutine = TimeOutGetFileMp3();
            StartCoroutine(TimeOutGetFileMp3Coroutine);
        }

        /// <summary>
        /// Setting the field to null makes a second Stop call do nothing.
        /// </summary>
        private void StopTimeOutGetFileMp3Coroutine()
        {
            if (TimeOutGetFileMp3Coroutine != null)
            {
                StopCoroutine(TimeOutGetFileMp3Coroutine);
            }
            TimeOutGetFileMp3Coroutine = null;
        }

        private void StartTimeOutCheckMp3ReadyCoroutine()
        {
            StopTimeOutCheckMp3ReadyCoroutine();
            TimeOutMp3CheckReadyCoroutine = TimeOutMp3CheckReady();
            StartCoroutine(TimeOutMp3CheckReadyCoroutine);
        }

        private void StopTimeOutCheckMp3ReadyCoroutine()
        {
            if (TimeOutMp3CheckReadyCoroutine != null)
            {
                StopCoroutine(TimeOutMp3CheckReadyCoroutine);
            }
            TimeOutMp3CheckReadyCoroutine = null;
        }

        private void StartTimeOutCheckMidiReadyCoroutine()
        {
            StopTimeOutCheckMidiReadyCoroutine();
            TimeOutMidiCheckReadyCoroutine = TimeOutMidiCheckReady();
            StartCoroutine(TimeOutMidiCheckReadyCoroutine);
        }

        private void StopTimeOutCheckMidiReadyCoroutine()
        {
            if (TimeOutMidiCheckReadyCoroutine != null)
            {
                StopCoroutine(TimeOutMidiCheckReadyCoroutine);
            }
            TimeOutMidiCheckReadyCoroutine = null;
        }

        private void StartTimeOutGetFileMidiCoroutine()
        {
            StopTimeOutGetFileMidiCoroutine();
            TimeOutGetFileMidiCoroutine = TimeOutGetFileMidi();
            StartCoroutine(TimeOutGetFileMidiCoroutine);
        }

        private void StopTimeOutGetFileMidiCoroutine()
        {
            if (TimeOutGetFileMidiCoroutine != null)
            {
                StopCoroutine(TimeOutGetFileMidiCoroutine);
            }
            TimeOutGetFileMidiCoroutine = null;
        }

        private void StartTimeOutRetryFileMp3Coroutine()
        {
        }

        private void StopTimeOutRetryFileMp3Coroutine()
        {
        }

        private void StartTimeOutRetryFileMidiCoroutine()
        {
        }

        private void StopTimeOutRetryFileMidiCoroutine()
        {
        }

        /// <summary>
        /// Armed by Initialize and by both check-ready coroutines, and stopped by OnCompleteInit.
        /// </summary>
        private void StartTimeOutGetFileConfigCoroutine()
        {
            StopTimeOutGetFileConfigCoroutine();
            TimeOutGetFileConfigCoroutine = TimeOutGetFileConfig();
            StartCoroutine(TimeOutGetFileConfigCoroutine);
        }

        private void StopTimeOutGetFileConfigCoroutine()
        {
            if (TimeOutGetFileConfigCoroutine != null)
            {
                StopCoroutine(TimeOutGetFileConfigCoroutine);
            }
            TimeOutGetFileConfigCoroutine = null;
        }

        #endregion
    }
}

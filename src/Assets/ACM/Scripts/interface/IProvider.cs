/*
 * Declares the contract a provider fulfils: a coroutine-style initialization that takes a key and
 * a config URL and reports through a callback, status queries about that process, callback-based
 * retrieval of a song's MP3 and MIDI data, and event reports for configuration, song play and
 * download stages. Every member is abstract and the class holds no state, so callers depend only
 * on these signatures and each implementation decides the behaviour.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Evvezo.ACM
{
    public abstract class IProvider
    {

        /// <summary>
        /// Returns an IEnumerator so Unity code can run it with StartCoroutine; its result arrives
        /// through onInitComplete, not through the return value.
        /// </summary>
        public abstract IEnumerator Initialize(Action<InitConfig, string> onInitComplete, string keyAcm, string urlGetConfig);
        public abstract bool IsGettingConfig();
        public abstract bool IsInitReady();

        /// <summary>
        /// Results reach the caller only through the bool and string of the callback, since the
        /// method itself returns nothing.
        /// </summary>
        public abstract void GetFileMp3(Action<bool, string> onGetFileMp3Complete, string songID, int retryTime);

        public abstract void GetFileMidi(Action<bool, string> onGetFileMidiComplete, string songID, int retryTime);

        /// <summary>
        /// These event reports return nothing, so callers get no confirmation back from them.
        /// </summary>
        public abstract void SendEventConfigStart(string advertisingId);
        public abstract void SendEventConfigFail(string reason);
        public abstract void SendEventConfigSuccess(int response, int retryTime);

        public abstract void SendEventSongRequest(string songID);

        public abstract void SendEventSongStart(string songID, int level, string unlock);

        public abstract void SendEventSongEnd(string songID, int level, string unlock);

        public abstract void SendEventSongResult(string songID, int level, string unlock, int playtime);

        public abstract void SendEventSongFail(string songID, int level, string unlock);

        public abstract void SendEventGetMp3Start(string songID);
        public abstract void SendEventStartDownloadMp3Link(string songID, string url);
        public abstract void SendEventDownloadContentMp3Start(string songID);
        public abstract void SendEventGetMp3Fail(string songID, string reason);

        public abstract void SendEventGetMp3Success(string songID, int responseTime, int retryTime);

        public abstract void SendEventDownloadContentMp3Finish(string songID,
            int responseTime, int retryTime);

        public abstract void SendEventGetMidiStart(string songID);
        public abstract void SendEventStartDownloadMidiLink(string songID, string url);
        public abstract void SendEventDownloadContentMidiStart(string songID);
        public abstract void SendEventGetMidiFail(string songID, string reason);

        public abstract void SendEventGetMidiSuccess(string songID, int responseTime, int retryTime);

        public abstract void SendEventDownloadContentMidiFinish(string songID,
            int responseTime, int retryTime);

        public abstract void SendEventFirstOpen(string advertisingId);
    }
}

/*
 * Defines the payload shapes for event reports: each event class pairs an event name and its own
 * fields with a nested DataRequest that carries shared app and device context. Every class is
 * internal and marked serializable. Every string, list and nested object starts non-null, so a
 * newly built payload needs no null checks before its fields are filled. The code only holds data;
 * nothing here fills or sends it.
 */
using System;
using System.Collections.Generic;

namespace Evvezo.ACM
{
    /// <summary>
    /// Shared context embedded in each event payload; every string starts empty and device_ts
    /// starts at zero until a caller fills them.
    /// </summary>
    [Serializable]
    internal class DataRequest
    {
        public string version_apk = "";
        public string version_sdk = "";
        public string product_id = "";
        public string product_name = "";
        public string platform = "";
        public string device_language = "";
        public string device_ip = "";
        public string device_info = "";
        public string device_advertising_id = "";
        /// <summary>
        /// Stored as a long rather than an int; the code fixes no unit for it.
        /// </summary>
        public long device_ts = 0;

        /// <summary>
        /// Re-assigns the same values the field initializers already set, so a new instance has
        /// empty strings and a zero timestamp either way; a field added above needs its default
        /// kept in step here.
        /// </summary>
        public DataRequest()
        {
            this.version_apk = "";
            this.version_sdk = "";
            this.product_id = "";
            this.product_name = "";
            this.platform = "";
            this.device_language = "";
            this.device_ip = "";
            this.device_info = "";
            this.device_advertising_id = "";
            this.device_ts = 0;
        }
    }

    /// <summary>
    /// Song start payload; level has no initializer, so it stays zero unless set.
    /// </summary>
    [Serializable]
    internal class DataSongStartRequest
    {
        public string event_name = "";
        public string song_name = "";
        public string song_id = "";
        public string unlock = "";
        public string play_type = "";
        public int level;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add ids directly without
        /// creating it first.
        /// </summary>
        public List<string> content_id = new List<string>();
        /// <summary>
        /// Each new payload gets its own DataRequest instance, so filling one payload's context
        /// does not change another's unless a caller assigns one object to both.
        /// </summary>
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// Has the same field set as DataSongStartRequest, yet it is a separate type, so a change to
    /// one shape does not carry over to the other.
    /// </summary>
    [Serializable]
    internal class DataSongEndRequest
    {
        public string event_name = "";
        public string song_name = "";
        public string song_id = "";
        public string unlock = "";
        public string play_type = "";
        public int level;
        public List<string> content_id = new List<string>();
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// Adds playtime to the song fields; with no initializer, an unset value stays zero.
    /// </summary>
    [Serializable]
    internal class DataSongResultRequest
    {
        public string event_name = "";
        public string song_name = "";
        public string song_id = "";
        public string unlock = "";
        public string play_type = "";
        public int level;
        public int playtime;
        public List<string> content_id = new List<string>();
        public DataRequest dataRequest = new DataRequest();
    }


    /// <summary>
    /// Declares song_id before song_name and dataRequest before content_id, unlike the other song
    /// payloads, so anything that depends on declaration order sees a different order here.
    /// </summary>
    [Serializable]
    internal class DataSongFailRequest
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        public string unlock = "";
        public string play_type = "";
        public int level;
        public DataRequest dataRequest = new DataRequest();
        public List<string> content_id = new List<string>();
    }


    /// <summary>
    /// Config-fetch events come as start, fail and success payloads; the start payload carries only
    /// the event name and context.
    /// </summary>
    [Serializable]
    internal class DataGetConfigStartRequest
    {
        public string event_name = "";
        public DataRequest dataRequest = new DataRequest();
    }


    [Serializable]
    internal class DataGetConfigFailRequest
    {
        public string event_name = "";
        /// <summary>
        /// reason is free text with no format checked here; it is empty by default.
        /// </summary>
        public string reason = "";
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// response_time and retry_time are plain ints with no unit or range checked in this code; both
    /// default to zero.
    /// </summary>
    [Serializable]
    internal class DataGetConfigSuccessRequest
    {
        public string event_name = "";
        public int response_time;
        public int retry_time;
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// The Mp3 and Midi fetch payloads follow the config start, fail and success pattern and add
    /// song_id and song_name to identify the track.
    /// </summary>
    [Serializable]
    internal class DataGetMp3StartRequest
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataGetMp3FailRequest
    {
        public string event_name = "";
        public string song_id = "";
        public string reason = "";
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataGetMp3SuccessRequest
    {
        public string event_name = "";
        public string song_id = "";
        public int response_time;
        public int retry_time;
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataGetMidiStartRequest
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataGetMidiFailRequest
    {
        public string event_name = "";
        public string song_id = "";
        public string reason = "";
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataGetMidiSuccessRequest
    {
        public string event_name = "";
        public string song_id = "";
        public int response_time;
        public int retry_time;
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// The song request and its received counterpart follow the same pattern, and the received
    /// payload adds response_time and retry_time.
    /// </summary>
    [Serializable]
    internal class DataSongRequest
    {
        public string event_name = "";
        public string song_name = "";
        public string song_id = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataSongRequestReceived
    {
        public string event_name = "";
        public string song_name = "";
        public string song_id = "";
        public int response_time;
        public int retry_time;
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// Download start and finish follow that pattern for content downloads.
    /// </summary>
    [Serializable]
    internal class DataDownloadContentStart
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataDownloadContentFinish
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        public int response_time;
        public int retry_time;
        public DataRequest dataRequest = new DataRequest();
    }

    [Serializable]
    internal class DataStartDownloadLink
    {
        public string event_name = "";
        public string song_id = "";
        public string song_name = "";
        /// <summary>
        /// source_type is the only field that sets this payload apart from download start; no set
        /// of allowed values is defined here.
        /// </summary>
        public string source_type = "";
        public DataRequest dataRequest = new DataRequest();
    }

    /// <summary>
    /// Smallest payload: only the event name and the shared context.
    /// </summary>
    [Serializable]
    internal class DataFirstOpen
    {
        public string event_name = "";
        public DataRequest dataRequest = new DataRequest();
    }
}

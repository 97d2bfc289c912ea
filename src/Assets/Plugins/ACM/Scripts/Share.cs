/*
 * Holds process-wide static state for the ACM plugin: the init config, a song-id keyed cache of
 * cross elements, a play-type string and a cached-event start time. Setting the config also fills
 * the cache from the config's data list, and song lookups read from that cache. The API url falls
 * back to a default when no config or url is set.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace Evvezo.ACM
{
    /// <summary>
    /// Every member is static, so the state is shared regardless of which instance the singleton
    /// holds.
    /// </summary>
    public class Share : SingletonAcm<Share>
    {
        public static string PlayType = "not_replay";

        public static InitConfig InitConfig = null;

        /// <summary>
        /// A default DateTime is DateTime.MinValue, which is returned until SetTimeBeginCacheEvent
        /// is called.
        /// </summary>
        public static DateTime TimeBeginCacheEvent = new DateTime();
        public static void SetInHouseAcmInitConfig(InitConfig config)
        {
            InitConfig = config;

            // A null config or null data list throws here. Existing cache entries are kept, and
            // entries with a repeated song_id are overwritten.
            SetCrossElementSong(InitConfig.data);
            
        }

        public static string GetConfigLink()
        {
            // Needs a config set first; with none, reading link throws NullReferenceException.
            return InitConfig.link;
        }
        public static InitConfig GetInHouseAcmInitConfig()
        {
            if (InitConfig == null)
            {
                // Lazily creates an empty config so callers never get null; later GetUrlApi calls
                // then read this config's url_api.
                InitConfig = new InitConfig();
            }
            return InitConfig;
        }


        public static string GetUrlApi()
        {
            if (InitConfig == null)
                return EventData.URL_API_REQUEST;
            string api = InitConfig.url_api;
            // A null or empty url_api also falls back, so url_api = "" gives
            // EventData.URL_API_REQUEST.
            if (string.IsNullOrEmpty(InitConfig.url_api))
                api = EventData.URL_API_REQUEST;
            return api;
        }
        public static Dictionary<string, CrossElement> crossElementCache = new Dictionary<string, CrossElement>();

        public static void SetCrossElementSong(List<CrossElement> crossElements)
        {
            foreach (CrossElement cross in crossElements)
            {
                // The indexer is used rather than Add, so a repeated song_id replaces the earlier
                // entry instead of throwing.
                crossElementCache[cross.song_id] = cross;
            }
        }
        private static string DictionaryToString(Dictionary<string, CrossElement> dictionary)
        {
            // Produces "{key : json, ...}". TrimEnd strips the trailing ", " after the last pair,
            // and an empty dictionary yields "{}".
            string dictionaryString = "{";
            foreach (KeyValuePair<string, CrossElement> pair in dictionary)
            {
                dictionaryString += pair.Key + " : " + JsonUtility.ToJson(pair.Value) + ", ";
            }
            //remove the last comma, space and add closing brace
            return dictionaryString.TrimEnd(',', ' ') + "}";
        }

        public static CrossElement GetCrossElementSong(string songID)
        {
            if (crossElementCache == null)
                return null;
            // An unknown song id returns null, but a null songID makes ContainsKey throw.
            if (crossElementCache.ContainsKey(songID))
            {
                return crossElementCache[songID];
            }
            return null;
        }
        public static bool IsNetworkCondition()
        {
            // Only NotReachable counts as offline; carrier-data and local-network reachability
            // both return true.
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return false;
            else
                return true;
        }

        public static void SetPlayTypeGetFile(string playType)
        {
            PlayType = playType;
        }

        public static string GetPlayTypeGetFile()
        {
            return PlayType;
        }

        public static void SetTimeBeginCacheEvent(DateTime dateTime)
        {
            TimeBeginCacheEvent = dateTime;
        }

        public static DateTime GetTimeBeginCacheEvent(){
            return TimeBeginCacheEvent;
        }
    }
}

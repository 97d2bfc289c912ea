/*
 * Serializable config shapes: a root config holds a list of entries, and each entry holds a list
 * of content links. A wrapper reads results from a UnityWebRequest, and a MonoBehaviour sits
 * alongside them. The wrapper's properties return empty values when no request is held, so callers
 * can read them without their own null check.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;

namespace Evvezo.ACM
{
	[Serializable]
    public class InitConfig
    {
		public long timestamp;
        public string bundle_id = "";
        public string url_api = "";
        public string game_name = "";
        public string link = "";
        /// <summary>
        /// Lists start empty rather than null, so a freshly created config can be iterated at once.
        /// </summary>
        public List<CrossElement> data = new List<CrossElement>();
    }

	[Serializable]
    public class CrossElement
    {
		public string song_id = "";
        public string song_name = "";
        public List<ContentElement> content_link = new List<ContentElement>();
    }

	[Serializable]
    public class ContentElement
    {
		public string file_type = "";
        public string content_link = "";
		public string id = "";
    }

	public class ExtraInfoDownload
    {
        private UnityWebRequest webRequest;
        public float timeDownload;
        public int retryTime;

        public ExtraInfoDownload(UnityWebRequest _webRequest, float _timeDownload, int _retryTime)
        {
            webRequest = _webRequest;
            timeDownload = _timeDownload;
            retryTime = _retryTime;
        }

        public string error
        {
            get
            {
                return webRequest is null ? "" : webRequest.error;
            }
        }

        public byte[] bytes
        {
            get
            {
                // Unlike the string properties, this returns null rather than an empty array when
                // no request is held.
                return webRequest is null ? null : webRequest.downloadHandler.data;
            }
            
        }

        public string text
        {
            get
            {
                return webRequest is null ? "" : webRequest.downloadHandler.text;
            }
        }  

        public string url
        {
            get
            {
                return webRequest is null ? "" : webRequest.url;
            }
        }
    }
	
	public class GetConfigStreamingAsset : MonoBehaviour
	{
		public void GetConfigEditor()
		{
			_ = Utilities.IsUnityEditor;
		}
	}
}

/*
 * Downloads a file over HTTP with UnityWebRequest, reporting progress each frame and retrying
 * failed attempts, and separately posts JSON form data to a server. OnDownloadFile stores the
 * caller's success, fail and progress callbacks in three dictionaries keyed by URL, then starts
 * OnDownloadFileRoutine as a coroutine on the singleton's GameObject. The routine looks its
 * callbacks up by its own URL. A retry that switches link must therefore move the entries to the
 * new key before starting the next attempt. On success the result callback receives an
 * ExtraInfoDownload and the entries are removed; after the last failed retry it receives null.
 */
using System;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evvezo.ACM
{
    public class DownloadFileUtil : SingletonAcm<DownloadFileUtil>
    {
        /// <summary>
        /// Used both as the response header name read after a cached download and as the
        /// PlayerPrefs key that stores its value, so a single stored value is shared by every URL.
        /// </summary>
        private const string LAST_MODIFIED = "Last-Modified";

        /// <summary>
        /// Callbacks per URL. A later OnDownloadFile for the same URL overwrites the earlier
        /// callbacks, so both running downloads report to the newest caller, and the first one to
        /// succeed removes the entries.
        /// </summary>
        private Dictionary<string, Action<ExtraInfoDownload>> requestMappingResult =
            new Dictionary<string, Action<ExtraInfoDownload>>();

        private Dictionary<string, Action<string, int, string>> requestMappingFail =
            new Dictionary<string, Action<string, int, string>>();

        private Dictionary<string, Action<float>> requestMappingProcess = new Dictionary<string, Action<float>>();

        /// <summary>
        /// Cache sends If-Modified-Since from the stored Last-Modified value and saves the new
        /// value after success; Not_Cache does neither.
        /// </summary>
        public enum TypeCacheHeader
        {
            Cache,
            Not_Cache
        }
       
        /// <summary>
        /// Adds or replaces all three callbacks for the URL, null ones included. Together with
        /// RemoveMapping, which clears all three, this keeps the three maps holding the same set of
        /// keys.
        /// </summary>
        private void AddMapping(string url, Action<ExtraInfoDownload> result, Action<string, int, string> fail,
            Action<float> process)
        {
            if (requestMappingResult.ContainsKey(url))
            {
                requestMappingResult[url] = result;
            }
            else
            {
                requestMappingResult.Add(url, result);
            }

            if (requestMappingFail.ContainsKey(url))
            {
                requestMappingFail[url] = fail;
            }
            else
            {
                requestMappingFail.Add(url, fail);
            }

            if (requestMappingProcess.ContainsKey(url))
            {
                requestMappingProcess[url] = process;
            }
            else
            {
                requestMappingProcess.Add(url, process);
            }
        }

        private void RemoveMapping(string url)
        {
            requestMappingResult.Remove(url);
            requestMappingFail.Remove(url);
            requestMappingProcess.Remove(url);
        }

        /// <summary>
        /// Returns null for an unknown URL instead of throwing; callers check for null before
        /// invoking.
        /// </summary>
        private Action<ExtraInfoDownload> GetRequestResult(string url)
        {
            if (requestMappingResult.ContainsKey(url))
            {
                return requestMappingResult[url];
            }

            return null;
        }

        private Action<string, int, string> GetRequestFail(string url)
        {
            if (requestMappingFail.ContainsKey(url))
            {
                return requestMappingFail[url];
            }

            return null;
        }

        private Action<float> GetRequestProcess(string url)
        {
            if (requestMappingProcess.ContainsKey(url))
            {
                return requestMappingProcess[url];
            }

            return null;
        }


        private string LinkGetFile(int retryCount, string urlFile)
        {
            string linkOrigin = urlFile;
            string domainNormal = Share.InitConfig.link;
            // Attempts 2 and 3 replace the configured link with EventData.GOOGLE_FILE in the URL;
            // attempt 1 keeps it. With maxRetry 3, the original host is therefore tried twice
            // (attempts 0 and 1) before the switch.
            if (retryCount > 1 && retryCount <= 3)
            {
                linkOrigin = linkOrigin.Replace(domainNormal, EventData.GOOGLE_FILE);
            }

            return linkOrigin;
        }
        /// <summary>
        /// Only download one file
        /// </summary>
        public void OnDownloadFile(string url, Action<ExtraInfoDownload> resultCallback,
            Action<string, int, string> resultCallBackFail, Action<float> processCallback, int secondTimeout = 30,
            int maxRetry = 3, TypeCacheHeader typeCacheHeader = TypeCacheHeader.Not_Cache)
        {
            // An empty URL returns at once without calling any callback.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // Negative timeouts become 1 second; 0 is passed through, which UnityWebRequest treats
            // as no timeout.
            if (secondTimeout < 0)
            {
                secondTimeout = 1;
            }

            AddMapping(url, resultCallback, resultCallBackFail, processCallback);

            StartCoroutine(OnDownloadFileRoutine(url, secondTimeout, maxRetry, 0, typeCacheHeader));
        }

        private IEnumerator OnDownloadFileRoutine(string url, int secondTimeout, int maxRetry, int retryCount = 0,
            TypeCacheHeader typeCacheHeader = TypeCacheHeader.Not_Cache)
        {
            UnityWebRequest www = new UnityWebRequest(url);
            // Every attempt, retries included, carries the app's bundle identifier as a cookie.
            www.SetRequestHeader("Cookie", "bundleID=" + Application.identifier);
            if (typeCacheHeader == TypeCacheHeader.Cache)
            {
                // URLs containing "TEST" never send the conditional header, but in Cache mode the
                // stored value is still updated after they succeed.
                if (!url.Contains("TEST"))
                {
                    var lastTime = PlayerPrefs.GetString(LAST_MODIFIED, "");
                    if (!string.IsNullOrEmpty(lastTime))
                    {
                        www.SetRequestHeader("If-Modified-Since", lastTime);
                    }
                }
            }
            
            www.downloadHandler = new DownloadHandlerBuffer();
            www.timeout = secondTimeout;
            www.SendWebRequest();
            bool isNetWorkError = false;
            var timeDownload = 0f;
            // The progress callback is fetched once. Replacing it through a new OnDownloadFile
            // call does not reach an attempt that is already in its loop.
            Action<float> processCallback = GetRequestProcess(url);
            while (!www.isDone)
            {
                if (processCallback != null)
                {
                    processCallback(www.downloadProgress);
                }

                // Waits one frame per poll. Progress is reported at most once per frame and is not
                // reported again after the request finishes.
                yield return null;
            }

            // Transport errors and HTTP error statuses both count as a failed attempt.
            if (www.isNetworkError || www.isHttpError)
            {
                Utilities.OnTrace("Failed to download. " + www.error);
                isNetWorkError = true;
            }
            else
            {
                isNetWorkError = false;
            }

            if (isNetWorkError)
            {
                var callBackFail = GetRequestFail(url);
                if (callBackFail != null)
                {
                    // The fail callback runs after every failed attempt, not only the last, with
                    // the zero-based attempt number; the retry decision follows.
                    callBackFail(www.error, retryCount, url);
                }

                RetryAttempDownloadFile(url, secondTimeout, maxRetry, retryCount);
            }
            else
            {
                var callBackSuccess = GetRequestResult(url);
                if (callBackSuccess != null)
                {
                    var responseHeaders = www.GetResponseHeaders();
                    ExtraInfoDownload extraInfo = new ExtraInfoDownload(www, timeDownload, retryCount);
                    callBackSuccess(extraInfo);
                    // The mapping is removed only when a result callback was registered.
                    RemoveMapping(url);

                    if (typeCacheHeader == TypeCacheHeader.Cache)
                    {
                        if (responseHeaders.ContainsKey(LAST_MODIFIED))
                        {
                            PlayerPrefs.SetString(LAST_MODIFIED, responseHeaders[LAST_MODIFIED]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Increments the attempt count, then either starts another attempt or gives up. With
        /// maxRetry 3, attempts 0 through 3 run. When attempt 3 fails, retryCount becomes 4 and the
        /// result callback receives null, so callers must treat a null ExtraInfoDownload as final
        /// failure.
        /// </summary>
        public void RetryAttempDownloadFile(string url, int secondTimeout, int maxRetry, int retryCount)
        {
            retryCount = retryCount + 1;
            if (retryCount <= maxRetry)
            {
                var callBackProcess = GetRequestProcess(url);
                var callBackFail = GetRequestFail(url);
                var callBackResult = GetRequestResult(url);
                // Callbacks are moved rather than left in place because the next attempt's URL may
                // differ, and the routine looks them up by that URL.
                RemoveMapping(url);
                var newLink = LinkGetFile(retryCount, url);
                AddMapping(newLink, callBackResult, callBackFail, callBackProcess);
                // No cache type is passed, so retries use the Not_Cache default and send no
                // If-Modified-Since header.
                StartCoroutine(OnDownloadFileRoutine(newLink, secondTimeout, maxRetry, retryCount));
            }
            else
            {
                var callBackSuccess = GetRequestResult(url);
                if (callBackSuccess != null)
                {
                    callBackSuccess(null);
                    RemoveMapping(url);
                }
            }
        }


        public void OnReportToServer(string url, string jsonData,
            Action<UnityWebRequest> resultCallback)
        {
            StartCoroutine(OnReportToServerRoutine(url, jsonData, resultCallback));
        }

        /// <summary>
        /// Posts jsonData as the form field "data" with a 10 second default timeout. The callback
        /// gets null on error. The request is disposed when the using block ends, so the callback
        /// must read what it needs before it returns.
        /// </summary>
        public IEnumerator OnReportToServerRoutine(string url, string jsonData,
            Action<UnityWebRequest> resultCallback, int secondTimeout = 10, float retry = 1f)
        {
            WWWForm form = new WWWForm();
            form.AddField("data", jsonData);
            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                request.timeout = secondTimeout;
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    resultCallback(null);
                }
                else
                {
                    resultCallback(request);
                }
            }
        }
    }
}

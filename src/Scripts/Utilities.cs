/*
 * Static helpers for local file storage and text handling on Unity platforms. GetWritablePath
 * picks a per-platform writable folder, and LoadFile, IsFileExist, SaveFile and DeleteFile apply
 * it unless told the path is absolute. SaveFile limits writes to one per second per path and parks
 * the rest in dicCacheSafeLater, which AutoSaveSafeFile drains one entry per call. Other helpers
 * read bundled streaming assets, sanitize file names, strip Vietnamese accents, match extensions,
 * load audio clips, and report the platform and local IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Text.RegularExpressions;
using System.IO;


namespace Evvezo.ACM
{
    public class Utilities
    {  
        #region cache_safe
        /// <summary>
        /// Tick of the last real write for each path, keyed by the path string exactly as passed,
        /// so relative and absolute forms of one file are tracked separately.
        /// </summary>
        public static Dictionary<string, long> dicSaveTime = new Dictionary<string, long>();

        /// <summary>
        /// Latest deferred write for each path; a newer deferred write for the same path replaces
        /// the older bytes.
        /// </summary>
        public static Dictionary<string, SafeDataSave> dicCacheSafeLater = new Dictionary<string, SafeDataSave>();

        #endregion
        
        /// <summary>
        /// Returns null for an empty path or a missing file; relative paths are resolved through
        /// GetWritablePath first.
        /// </summary>
        public static byte[] LoadFile(string filePath, bool isAbsolutePath = false)
		{
			if (filePath == null || filePath.Length == 0)
			{
				return null;
			}
			
			string fileName = filePath;
			
			if (!isAbsolutePath)
			{
				fileName = GetWritablePath(filePath);
			}
			
			if (System.IO.File.Exists(fileName))
			{
				// Load the persistent asset
				return  System.IO.File.ReadAllBytes(fileName);
			}
			
			return null;
		}

        /// <summary>
        /// Row 0 holds plain letters, and row i maps to letter i-1 of row 0. Row 1 (accented
        /// lowercase a) becomes 'a', row 11 'đ' becomes 'd', and row 14 (accented capital Y)
        /// becomes 'Y'.
        /// </summary>
        private static readonly string[] VietnameseSigns = new string[]
		{
			"aAeEoOuUiIdDyY",
			"áàạảãâấầậẩẫăắằặẳẵ",
			"ÁÀẠẢÃÂẤẦẬẨẪĂẮẰẶẲẴ",
			"éèẹẻẽêếềệểễ",
			"ÉÈẸẺẼÊẾỀỆỂỄ",
			"óòọỏõôốồộổỗơớờợởỡ",
			"ÓÒỌỎÕÔỐỒỘỔỖƠỚỜỢỞỠ",
			"úùụủũưứừựửữ",
			"ÚÙỤỦŨƯỨỪỰỬỮ",
			"íìịỉĩ",
			"ÍÌỊỈĨ",
			"đ",
			"Đ",
			"ýỳỵỷỹ",
			"ÝỲỴỶỸ"
		};

		public static void OnTrace(string method) {
			Debug.Log ("ACM v" + EventData.VERSION_SDK + " | " + method);
		}

	    // Tách riêng tên file ra từ đường link
		public static string GetLocalFileName(string urlSongData)
		{
		    return Path.GetFileName(urlSongData);
        }

	    //Kiểm tra xem file ngoài streamingAsset đã load về hay chưa
	    //nếu chưa tồn tại thì trả về file từ folder Streaming Asset
		public static string GetAndCheckLocalFileWithStreamingAsset(string path)
		{
			// A downloaded copy in the writable folder, matched by file name only, takes priority
			// over the bundled streaming asset.
			var fileNameLocal = Path.GetFileName(path);
			if (IsFileExist(fileNameLocal))
			{
                var fileData = LoadFile(GetWritablePath(fileNameLocal), true);
                return Encoding.UTF8.GetString(fileData);
            }

			var jsonFile = "";
			var localFile = GetApplicationStreamingPath(fileNameLocal);
		    // On Android the streaming asset sits inside the package where File.Exists cannot see
		    // it, so it is read without an existence check. The WWW busy-wait blocks the calling
		    // thread until the read finishes. If nothing is found on other platforms, the method
		    // returns an empty string.
		    if (IsAndroid || System.IO.File.Exists(localFile))
		    {
				Debug.Log("Streamming Asset "+localFile);
		        if (IsAndroid)
		        {
		            WWW www = new WWW(localFile);
		            while (!www.isDone) { }
		            jsonFile = www.text;
		        }
		        else if (IsIOS)
		        {
		            StreamReader reader = new StreamReader(localFile);
		            jsonFile = reader.ReadToEnd();
		            reader.Close();
		        }
		        else
		        {
		            jsonFile = System.IO.File.ReadAllText(localFile);
		        }
		    }

		    return jsonFile;
		}

	    //Trả về đường dẫn thông qua name folder trên streamingAsset
		private static string GetApplicationStreamingPath(string name)
		{
			if (IsUnityEditor)
			{
				return Application.streamingAssetsPath + "/" + name;
			}
            if (IsAndroid)
            {
                return Path.Combine("jar:file://" + Application.dataPath + "!/assets", name);
            }
			
            if (IsIOS)
			{
				return Path.Combine(Application.dataPath + "/Raw" , name);
			}
			
			return Application.streamingAssetsPath + "/" + name;
		}


	  

	    //Trả về đường dẫn local của file
        public static string GetLocalSongFilePath(string urlSongData, bool isLocal)
	    {
	        // A local file keeps the full relative path under streaming assets. Otherwise only the
	        // last path segment is kept, so two URLs ending in the same file name share one
	        // writable file.
	        string localFile = Application.streamingAssetsPath + Path.DirectorySeparatorChar + urlSongData;
	        if (!isLocal)
	        {
	            localFile = GetWritablePath(GetLocalFileName(urlSongData));
	        }

	        return localFile;
	    }

		public static bool IsFileExist(string filePath, bool isAbsolutePath = false)
		{
			if (filePath == null || filePath.Length == 0)
			{
				return false;
			}
			string fileName = filePath;
			if (!isAbsolutePath)
			{
				fileName = GetWritablePath(filePath);
			}
			return System.IO.File.Exists(fileName);
		}

		public static void AutoSaveSafeFile()
		{
			if (dicCacheSafeLater.Count > 0)
			{
				// Handles one pending entry per call, so this must be called repeatedly to drain
				// the queue. The entry is removed before SaveFile runs, and SaveFile re-queues it
				// if a write to that path happened less than a second ago.
				var first = dicCacheSafeLater.FirstOrDefault();
				if (first.Key != null && first.Value.data != null)
				{
					try
					{
						dicCacheSafeLater.Remove(first.Key);
						SaveFile(first.Value.data, first.Value.filePath, first.Value.isAbsolutePath);	
					}
					catch (Exception e)
					{
						Debug.LogError("Exception AutoSaveSafeFile:" + e.Message);
					}
				}
			}
		}
		public static void SaveFile(byte[] bytes, string filePath, bool isAbsolutePath = false)
		{
			
			if (filePath == null || filePath.Length == 0)
			{
				return;
			}
			
			// For example, a write at tick T goes to disk. A second write at T plus 0.5 s is
			// parked. A write at T plus 1.2 s goes to disk and drops the parked entry. A first
			// write always passes because prevTick is 0, and a clock moved backwards also passes.
			var currentTick = DateTime.Now.Ticks;
			long prevTick = 0;
			if (dicSaveTime.ContainsKey(filePath))
			{
				prevTick = dicSaveTime[filePath];
			}

			var timeUnit = TimeSpan.TicksPerSecond; //10000000 ticks = 1 s;
			//Save cached neu delta time > 1s hoac prevTime > currentTime - > luu lan dau tien
			if (currentTick - prevTick > timeUnit || prevTick > currentTick)
			{
				dicSaveTime[filePath] = currentTick;
				dicCacheSafeLater.Remove(filePath);
			}
			else
			{
				dicCacheSafeLater[filePath] = new SafeDataSave(bytes, filePath, isAbsolutePath);
				return;
			}
			

			string fileName = filePath;
			
			if (!isAbsolutePath)
			{
				fileName = GetWritablePath(filePath);
			}
			
			// Creates missing parent folders before writing.
			string fileDirectory = Path.GetDirectoryName(fileName);
			if (!Directory.Exists(fileDirectory))
			{
				Directory.CreateDirectory(fileDirectory);
			}
			
			try
			{
				// Only IOException is caught here. Other exceptions, such as access denied,
				// propagate to the caller; AutoSaveSafeFile catches all of them.
				System.IO.File.WriteAllBytes(fileName, bytes);
			}
			catch (IOException ex)
			{
				Debug.Log("Save file fail: " + ex);
			}
		}
	    
        public static string GetWritablePath(string relativeFilePath)
        {

            string writablePath = "";

            if (IsUnityEditor)
            {
                // In the editor, files go to a DownloadedData folder beside Assets. On platforms
                // other than the editor, Android and iOS, the path is returned unchanged and
                // resolves against the working directory.
                writablePath = Application.dataPath.Replace("Assets", "DownloadedData") +
                                               Path.DirectorySeparatorChar + relativeFilePath;

            }
            else if (IsAndroid)
            {
                writablePath = Application.persistentDataPath + Path.DirectorySeparatorChar + relativeFilePath;

            }
            else if (IsIOS)
            {
                writablePath = Application.persistentDataPath + Path.DirectorySeparatorChar + relativeFilePath;

            }
            else
            {
                writablePath = relativeFilePath;
            }

            return writablePath;
        }

        public static void DeleteFile(string filePath, bool isAbsolutePath = false)
        {
            if (filePath == null || filePath.Length == 0)
            {
                return;
            }

            if (isAbsolutePath)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            else
            {
                // Resolves the relative path once, then reuses the absolute branch.
                DeleteFile(GetWritablePath(filePath), true);
            }
        }

        #region Utils
        public static string SanitizeFileName(string fileName)
        {
            string escapedFilePathChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            // The first alternative replaces trailing dots together with any invalid characters
            // before them, and the second replaces each run of invalid characters. Each match
            // becomes a single underscore: "song..." becomes "song_". The invalid character set
            // depends on the platform.
            string regexPattern = string.Format(@"([{0}]*\.+$)|([{0}]+)", escapedFilePathChars);
            string refinedFileName = Regex.Replace(fileName, regexPattern, "_");
            return StripVietnameseAccent(refinedFileName);
        }

        public static string StripVietnameseAccent(string str)
        {
            // Row 0 is skipped because it is the replacement row. For example, "Đường" becomes
            // "Duong".
            for (int i = 1; i < VietnameseSigns.Length; i++)
            {
                for (int j = 0; j < VietnameseSigns[i].Length; j++)
                {
                    str = str.Replace(VietnameseSigns[i][j], VietnameseSigns[0][i - 1]);

                }


            }
            return str;
        }

        public static string EncodeData(string rawText)
        {
            // Returns the text as is; DecodeData mirrors this.
            return rawText;
        }

        public static string DecodeData(string encodeText)
        {
            return encodeText;
        }

        
	    public static void LogEvent(string eventData) {
            Debug.Log("[ACM: ] callback from Android " + eventData);
        }

        public static bool acceptMp3(String name)
        {
            // Substring and case-sensitive test: "a.mp3.tmp" passes and "A.MP3" fails; the other
            // accept helpers behave the same way.
            if (name.Contains(".mp3")) {
                return true;
            }
            return false;
        }
        public static bool acceptBlueprint(String name)
        {
            if (name.Contains(".blueprint")) {
                return true;
            }
            return false;
        }

        public static bool acceptBin(String name)
        {
            if (name.Contains(".bin"))
            {
                return true;
            }
            return false;
        }

        public static AudioClip GetAudioClipCompressed(string localPath)
        {
            try
            {
                // Busy-waits on the calling thread until the local file is read. Any exception is
                // logged and null is returned.
                using (WWW wwwReq = new WWW("file:///" + localPath))
                {
                    while (!wwwReq.isDone){}
                    return wwwReq.GetAudioClipCompressed();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            return null;
        }
        #endregion

        public static class IPManager
        {
			public static string GetLocalIPAddress() {
				string output = "";
				// Only iOS and Android look up an address. The result is the first IPv4 entry of
				// the host, or an empty string on other platforms or on failure.
				if (IsIOSorAndroid) 
				{
					try 
					{
		                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
		                {
		                    if (ip.AddressFamily == AddressFamily.InterNetwork)
		                    {
		                        output = ip.ToString();
                                break;
		                    }
		                }
					} catch (Exception e) {
						Debug.LogWarning ("Can't get local IP. " + e);
					}
               }
				return output;
			}
		}

        public static bool IsIOS
        {
            get
            {
                return Application.platform == RuntimePlatform.IPhonePlayer;
            }
        }
        public static bool IsAndroid
        {
            get
            {
                return Application.platform == RuntimePlatform.Android;
            }
        }
		public static bool IsUnityEditor
		{
			get
			{
				// Only the Windows and macOS editors count as the editor.
				return Application.platform == RuntimePlatform.WindowsEditor ||
				Application.platform == RuntimePlatform.OSXEditor;
			}
		}
	    public static bool IsIOSorAndroid
	    {
	        get { return IsIOS || IsAndroid; }
	    }
	}

}

/*
 * Supplies app and device context values read from Unity's Application and SystemInfo, along with
 * static keys, a table name and endpoint URLs, through a scene singleton.
 */
using UnityEngine;

namespace Evvezo.ACM
{
public class EventData: SingletonAcm<EventData>
{
	public static string VERSION_SDK = "2.1";
	public static int HOURSCACHEEVENT = 72;
	public static string FIRST_OPEN = "FirstOpen";
	public static string STATUS_CACHE_EVENT = "StatusCacheEvent";
	public static string DEVICE_ADVERTISING_ID = "DeviceAdvertisingId";
	public static string REQUEST_TABLE_NAME = "Request";

	public static string GOOGLE_FILE 	= "https://media.example/ACS/media/";
	public static string URL_API_REQUEST 	= "https://events.example/initEvent";

	public string GetVersionApk() {
		return Application.version;
	}
	public string GetBundleId() {
		return Application.identifier;
	}
	public string GetProductName() {
		return Application.productName;
	}
	public string GetVersionSdk() {
		return VERSION_SDK;
	}
	/// <summary>
	/// Returns "android" or "iOS" based on the Utilities flags, checking Android first, and an
	/// empty string on any other platform.
	/// </summary>
	public string GetPlatform() {
		string platform = "";
		if (Utilities.IsAndroid) {
			platform = "android";
		} else if (Utilities.IsIOS) {
			platform = "iOS";
		}
		return platform;
	}
	public string GetDeviceLanguage() {
		return Application.systemLanguage.ToString();
	}
	public string GetDeviceIp() {
		return Utilities.IPManager.GetLocalIPAddress();
	}
	/// <summary>
	/// Joins model and operating system with a single space; either part can itself contain spaces,
	/// so the result cannot be reliably split back.
	/// </summary>
	public string GetDeviceInfo() {
		return SystemInfo.deviceModel + " " + SystemInfo.operatingSystem;
	}
}
}

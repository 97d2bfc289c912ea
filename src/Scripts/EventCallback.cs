/*
 * Provides a lazily created MonoBehaviour instance and a set of public static strings: error
 * messages, snake_case event names and short diagnostic messages. The strings are mutable static
 * fields rather than constants, so any code can reassign them and every later reader sees the new
 * text.
 */
using UnityEngine;

namespace Evvezo.ACM
{
public class EventCallback: MonoBehaviour
{
	/// <summary>
	/// Public and settable, so code can assign its own instance before the property creates one.
	/// </summary>
	public static EventCallback instance;
	public static EventCallback Instance {
		get {
			// Creates an unnamed GameObject on first access without searching the scene or marking
			// it DontDestroyOnLoad. Unity's null check is true for a destroyed object, so access
			// after destruction builds a new one.
			if(instance == null) instance = new GameObject().AddComponent<EventCallback>();
			return instance;
		}
	}
	
	/// <summary>
	/// Messages for failures during initialization, config retrieval and mp3 or midi download.
	/// </summary>
	public static string acm_key_invalid 			= "ACM Key not init properly, please check your ACM Key in Initialize function.";
	public static string request_timeout 			= "Can't connect to config server.";
	public static string request_config_timeout 	= "Request config file timed out.";
	public static string parse_config_failed 		= "Can't parse config data.";
	public static string config_not_found_mp3 		= "Can't get mp3 file, missing config information.";
	public static string config_not_found_midi 		= "Can't get midi file, missing config information.";
	public static string get_mp3_timeout 			= "Failed to download mp3 file, request timed out.";
	public static string get_midi_timeout 			= "Failed to download mp3 file, request timed out.";

	/// <summary>
	/// Event names; each value equals its field name.
	/// </summary>
	public static string song_start						= "song_start";
	public static string song_end						= "song_end";
	public static string song_result					= "song_result";
	public static string song_fail						= "song_fail";
	public static string init_api_start					= "init_api_start";
	public static string init_api_fail					= "init_api_fail";
	public static string init_api_success				= "init_api_success";
	public static string get_config_start				= "get_config_start";
	public static string get_config_fail				= "get_config_fail";
	public static string get_config_success				= "get_config_success";
	public static string get_mp3_start					= "get_mp3_start";
	public static string get_mp3_fail					= "get_mp3_fail";
	public static string get_mp3_success				= "get_mp3_success";
	public static string get_midi_start					= "get_midi_start";
	public static string get_midi_fail					= "get_midi_fail";
	public static string get_midi_success				= "get_midi_success";
	public static string song_request					= "song_request";
	public static string song_request_received			= "song_request_received";
	public static string download_content_mp3_start		= "download_content_mp3_start";
	public static string download_content_mp3_finish	= "download_content_mp3_finish";
	public static string download_content_midi_start	= "download_content_midi_start";
	public static string download_content_midi_finish	= "download_content_midi_finish";
	public static string start_download_midi_link 		= "start_download_midi_link";
	public static string start_download_mp3_link 		= "start_download_mp3_link";

	/// <summary>
	/// Short diagnostic texts. Some fields share identical text, for example songIdNull and
	/// midiSongIdNull, so a message alone does not identify which field produced it.
	/// </summary>
	public static string getConfigKeyUrlNull			="Key acm null or url null";
	public static string getConfigNull					="Get config response null";
	public static string getConfigCreated				="The config has been initialized";
	public static string getConfigUrlNull 				="Get config url null";
	public static string getConfigKeyNull 				="Get config key null";
	public static string configNull 					= "Config null";
	public static string mp3SongidNull 					= "Song id null";
	public static string mp3UrlIsEmpty 					= "Mp3 url is empty";
	public static string SongDataEmpty 					= "Song not in list config acm";
	public static string ContentLinkMp3NotFound			= "Content mp3 not in list config acm";
	public static string ContentLinkMidiNotFound		= "Content midi not in list config acm";
	public static string getMp3FileCacheNull			= "Get mp3 file cache null";
	public static string getMp3FileTimeOut				= "Get mp3 file time out";
	public static string songIdNull 					= "Song Id null";
	public static string midiSongIdNull 				= "Song Id null";
	public static string midiUrlIsEmpty 				= "Midi url is empty";
	public static string getMidiFileCacheNull			= "Get midi file cache null";
	public static string getMidiFileTimeOut				= "Get midi file time out";
	public static string getFileNoConnect 				= "Cannot download the files. Please check your connection!";
	public static string first_open 					= "first_open";
}
}

// Stand-in for the Unity engine: application, log, saved preferences, resources, screen and device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		English,
		Spanish,
		Portuguese,
		Italian,
		French,
		German
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		// set by the host
		public static string persistentDataPath = ".";
		public static string bundleIdentifier = string.Empty;

		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
				if(lang.StartsWith("de"))
					return SystemLanguage.German;
				if(lang.StartsWith("es"))
					return SystemLanguage.Spanish;
				if(lang.StartsWith("pt"))
					return SystemLanguage.Portuguese;
				if(lang.StartsWith("it"))
					return SystemLanguage.Italian;
				if(lang.StartsWith("fr"))
					return SystemLanguage.French;
				return SystemLanguage.English;
			}
		}

		public static void Quit()
		{
			Engine.quitRequested = true;
		}

		internal static void Logged(string condition, string stackTrace, LogType type)
		{
			if(logMessageReceived != null)
				logMessageReceived(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
#if DEBUG
			get { return true; }
#else
			get { return false; }
#endif
		}

		public static void Log(object message)
		{
			Write(message, LogType.Log, string.Empty);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(string.Format(format, args), LogType.Log, string.Empty);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error, string.Empty);
		}

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
		}

		static void Write(object message, LogType type, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.Logged(text, stackTrace, type);
		}
	}

	// kept in a file under Application.persistentDataPath, so saved data lasts between starts
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Values().TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values()[key] = value;
			StringBuilder text = new StringBuilder();
			foreach(KeyValuePair<string, int> pair in values)
				text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, text.ToString());
		}

		static Dictionary<string, int> Values()
		{
			if(values == null || loadedFrom != FilePath)
			{
				values = new Dictionary<string, int>();
				loadedFrom = FilePath;
				if(File.Exists(FilePath))
				{
					foreach(string line in File.ReadAllLines(FilePath))
					{
						int split = line.LastIndexOf('=');
						if(split > 0)
							values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
					}
				}
			}
			return values;
		}

		internal static void Unload()
		{
			values = null;
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		// a TextAsset reads the file name.* from the Resources folders copied beside the build;
		// a GameObject is a blank placeholder prefab of that name
		public static T Load<T>(string path) where T : Object
		{
			if(typeof(T) == typeof(GameObject))
				return (T)(Object)new GameObject(path, false);

			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string dir = Path.Combine(folder, Path.GetDirectoryName(path));
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
			if(files.Length == 0 || typeof(T) != typeof(TextAsset))
				return null;
			TextAsset asset = new TextAsset();
			asset.name = path;
			asset.text = File.ReadAllText(files[0]);
			return (T)(Object)asset;
		}
	}

	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
	}

	public static class SystemInfo
	{
		// the same at every start on this machine
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}

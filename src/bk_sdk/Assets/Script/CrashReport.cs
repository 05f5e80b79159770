/*
 * Keeps a short trail of diagnostic context and writes it to disk when Unity logs an exception.
 * Named states hold the latest value for each area (game, purchase, ads, permissions). Log appends
 * time-stamped breadcrumbs, keeping only the last 50. After Init hooks
 * Application.logMessageReceived, each exception log writes a crash file in persistentDataPath
 * with the message, stack trace, states and breadcrumbs. Both collections are touched only under
 * their own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class CrashReport
{
	const int MAX_BREADCRUMBS = 50;

	static Dictionary<string, string> states = new Dictionary<string, string>();
	static List<string> breadcrumbs = new List<string>();
	static bool initialized = false;

	//---------------------------
	// from here on, a logged exception writes a report with the states and breadcrumbs
	public static void Init()
	{
		// The handler is added only once however often Init runs, though each call still adds a
		// breadcrumb.
		if(!initialized)
		{
			initialized = true;
			Application.logMessageReceived += OnLogMessageReceived;
		}
		Log("Crash report started.");
	}

	//---------------------------
	public static void SetGameState(string state)
	{
		SetState("game", state);
	}

	public static void SetPurchaseState(string state)
	{
		SetState("purchase", state);
	}

	public static void SetInterstitialState(string state)
	{
		SetState("interstitial", state);
	}

	public static void SetRewardedVideoState(string state)
	{
		SetState("rewarded_video", state);
	}

	public static void SetWritePermissionState(string state)
	{
		SetState("write_permission", state);
	}

	public static void SetGetAccountPermissionState(string state)
	{
		SetState("get_accounts_permission", state);
	}

	static void SetState(string key, string state)
	{
		lock(states)
			states[key] = state;
	}

	//---------------------------
	public static void Log(string message)
	{
		lock(breadcrumbs)
		{
			breadcrumbs.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
			// At the 51st entry the oldest one is dropped, so the list never exceeds
			// MAX_BREADCRUMBS.
			if(breadcrumbs.Count > MAX_BREADCRUMBS)
				breadcrumbs.RemoveAt(0);
		}
	}

	public static void RegisterAdNativeError(string message)
	{
		Log("Ad native error: " + message);
	}

	public static void RegisterAdRequestFail(string message)
	{
		Log("Ad request failed: " + message);
	}

	//---------------------------
	static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
	{
		if(type != LogType.Exception)
			return;

		StringBuilder report = new StringBuilder();
		report.AppendLine(condition).AppendLine(stackTrace).AppendLine("States:");
		lock(states)
		{
			foreach(KeyValuePair<string, string> state in states)
				report.Append("  ").Append(state.Key).Append(": ").AppendLine(state.Value);
		}
		report.AppendLine("Breadcrumbs:");
		lock(breadcrumbs)
		{
			foreach(string breadcrumb in breadcrumbs)
				report.Append("  ").AppendLine(breadcrumb);
		}
		// The millisecond stamp in the name keeps two exceptions in the same second from writing
		// to the same file.
		string path = Path.Combine(Application.persistentDataPath, "crash-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
		File.WriteAllText(path, report.ToString());
	}
}

// Stand-in for the Unity engine: the Social API, with Unity's local platform kept in memory as default.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Imitates Unity's Social API, whose static Social class forwards each call to a platform
	/// created on first use, by default a local one kept in memory.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
		DateTime lastReportedDate { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public class LocalUser : ILocalUser
	{
		public bool authenticated { get; internal set; }

		// signing in to the local platform always succeeds
		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback(true);
		}
	}

	public class Achievement : IAchievement
	{
		public string id { get; internal set; }
		public double percentCompleted { get; internal set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		public DateTime lastReportedDate { get; internal set; }
	}

	public class Local : ISocialPlatform
	{
		LocalUser user = new LocalUser();
		Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		Dictionary<string, long> scores = new Dictionary<string, long>();

		public ILocalUser localUser
		{
			get { return user; }
		}

		bool VerifyUser()
		{
			if(!user.authenticated)
				Debug.LogError("Social: the local user is not authenticated");
			return user.authenticated;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if(!VerifyUser())
			{
				callback(false);
				return;
			}
			Achievement a;
			if(!achievements.TryGetValue(achievementID, out a))
				achievements[achievementID] = a = new Achievement { id = achievementID };
			a.percentCompleted = Math.Max(a.percentCompleted, progress);
			a.lastReportedDate = DateTime.Now;
			Debug.Log("Social: achievement " + achievementID + " at " + a.percentCompleted + "%");
			callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if(!VerifyUser())
			{
				callback(false);
				return;
			}
			long best;
			if(!scores.TryGetValue(board, out best) || score > best)
				scores[board] = score;
			Debug.Log("Social: score " + score + " reported to " + board);
			callback(true);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(new List<Achievement>(achievements.Values).ToArray());
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: achievements (" + achievements.Count + ")");
			foreach(Achievement a in achievements.Values)
				Debug.Log("  " + a.id + " " + a.percentCompleted + "%");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Social: leaderboards (" + scores.Count + ")");
			foreach(KeyValuePair<string, long> s in scores)
				Debug.Log("  " + s.Key + ": " + s.Value);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get
			{
				if(active == null)
					active = new Local();
				return active;
			}
			set { active = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}

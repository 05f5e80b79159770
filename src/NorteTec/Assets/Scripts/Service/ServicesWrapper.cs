/*
 * A layer over Unity's Social API. Initialize makes Google Play Games the active Social platform,
 * and the login, score, achievement and UI calls then go through Social, with results given to the
 * callbacks passed in. The two Android calls reach static Java methods of the class named by
 * MonetizationWrapper.GOOGLE_APP_PACKAGE.
 */
using System;
using UnityEngine;
using GooglePlayGames;

public class ServicesWrapper
{
	const string LEADERBOARD_BEST_SCORE = "leaderboard_best_score";

	public bool writePermission;
	public bool getAccountsPermission;

	//---------------------------
	public void Initialize()
	{
		PlayGamesPlatform.Activate();
	}

	//---------------------------
	public void LogIn(Action<bool> callback)
	{
		Social.localUser.Authenticate(callback);
	}

	//---------------------------
	public bool IsAuthenticated()
	{
		return Social.localUser.authenticated;
	}

	//---------------------------
	public void LogOut()
	{
		PlayGamesPlatform.Instance.SignOut();
	}

	//---------------------------
	public void ReportProgress(string achievementId, double progress, Action<bool> callback)
	{
		Social.ReportProgress(achievementId, progress, callback);
	}

	//---------------------------
	public void ReportScore(long score, Action<bool> callback)
	{
		// Every score goes to the single leaderboard id held in LEADERBOARD_BEST_SCORE.
		Social.ReportScore(score, LEADERBOARD_BEST_SCORE, callback);
	}

	//---------------------------
	public void ShowLeaderboardUI()
	{
		Social.ShowLeaderboardUI();
	}

	//---------------------------
	public void ShowAchievementsUI()
	{
		Social.ShowAchievementsUI();
	}

	//---------------------------
	// the activity answers to Game.OnPermissionRequestResult
	public void CheckAndroidPermissions()
	{
		using(AndroidJavaClass obj = new AndroidJavaClass(MonetizationWrapper.GOOGLE_APP_PACKAGE))
		{
			obj.CallStatic("checkPermissions");
		}
	}

	//---------------------------
	public static bool ExternalMusicIsPlaying()
	{
		using(AndroidJavaClass obj = new AndroidJavaClass(MonetizationWrapper.GOOGLE_APP_PACKAGE))
		{
			return obj.CallStatic<bool>("isMusicActive");
		}
	}
}

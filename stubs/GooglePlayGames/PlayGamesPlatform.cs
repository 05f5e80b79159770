// Stand-in for Google Play Games: the engine's local social platform under Google's name,
// so sign-in succeeds and progress and scores are kept and printed.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : Local
	{
		static PlayGamesPlatform instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = instance;
			return instance;
		}

		public void SignOut()
		{
			((LocalUser)localUser).authenticated = false;
			Debug.Log("Google Play Games: signed out");
		}
	}
}

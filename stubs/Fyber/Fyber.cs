// Stand-in for the Fyber ads SDK (FyberPlugin): interstitials and rewarded videos.
// A request answers on a later frame; a started ad plays, finishes and, for a rewarded video
// with a currency requester, pays its reward, each on a later frame.
using System;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		INTERSTITIAL
	}

	public enum AdStatus
	{
		OK,
		Error
	}

	public class Fyber
	{
		// whether an ad is there when one is requested; a test may set it
		public static bool adsAvailable = true;
		// the coins a rewarded video gives
		public static double reward = 50;

		string appId;

		public static Fyber With(string appId)
		{
			Fyber fyber = new Fyber();
			fyber.appId = appId;
			return fyber;
		}

		public Fyber WithSecurityToken(string securityToken)
		{
			// The token is dropped and never stored; the real SDK keeps the security token for its
			// own use.
			return this;
		}

		public Settings Start()
		{
			Debug.Log("Fyber: started for " + appId);
			return new Settings();
		}
	}

	public class Settings
	{
		/// <summary>
		/// Both notify flags are ignored here; in the real SDK they control whether the user sees a
		/// notification.
		/// </summary>
		public Settings NotifyUserOnCompletion(bool notify)
		{
			return this;
		}

		public Settings NotifyUserOnReward(bool notify)
		{
			return this;
		}
	}

	public class RequestError
	{
		public string Description;
	}

	public class AdResult
	{
		public AdFormat AdFormat;
		public AdStatus Status;
		public string Message;
	}

	public class VirtualCurrencyResponse
	{
		public double DeltaOfCoins;
		public string LatestTransactionId;
		public string CurrencyId;
		public string CurrencyName;
	}

	public class VirtualCurrencyErrorResponse
	{
		public string Type;
		public string Code;
		public string Message;
	}

	public static class FyberCallback
	{
		public static event Action<string> NativeError;
		public static event Action<Ad> AdAvailable;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;
		public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
		public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

		//---------------------------
		internal static void Answer(AdFormat format, VirtualCurrencyRequester currencyRequester)
		{
			Engine.Post(() =>
			{
				if(!Fyber.adsAvailable)
				{
					if(AdNotAvailable != null)
						AdNotAvailable(format);
					return;
				}
				Ad ad = new Ad();
				ad.AdFormat = format;
				ad.PlacementId = format.ToString().ToLowerInvariant();
				ad.currencyRequester = currencyRequester;
				if(AdAvailable != null)
					AdAvailable(ad);
			});
		}

		internal static void Play(Ad ad)
		{
			Debug.Log("Fyber: playing " + ad.AdFormat);
			Engine.Post(() =>
			{
				if(AdStarted != null)
					AdStarted(ad);
				Engine.Post(() =>
				{
					AdResult result = new AdResult();
					result.AdFormat = ad.AdFormat;
					result.Status = AdStatus.OK;
					result.Message = "CLOSE_FINISHED";
					if(AdFinished != null)
						AdFinished(result);
					if(ad.currencyRequester != null)
						Engine.Post(() => Reward());
				});
			});
		}

		static void Reward()
		{
			VirtualCurrencyResponse response = new VirtualCurrencyResponse();
			response.DeltaOfCoins = Fyber.reward;
			response.LatestTransactionId = Guid.NewGuid().ToString();
			response.CurrencyId = "coins";
			response.CurrencyName = "Coins";
			if(VirtualCurrencySuccess != null)
				VirtualCurrencySuccess(response);
		}
	}

	public class Ad
	{
		public AdFormat AdFormat;
		public string PlacementId;

		internal VirtualCurrencyRequester currencyRequester;

		public void Start()
		{
			FyberCallback.Play(this);
		}
	}

	public class VirtualCurrencyRequester
	{
		public static VirtualCurrencyRequester Create()
		{
			return new VirtualCurrencyRequester();
		}

		public VirtualCurrencyRequester NotifyUserOnReward(bool notify)
		{
			return this;
		}
	}

	public class InterstitialRequester
	{
		public static InterstitialRequester Create()
		{
			return new InterstitialRequester();
		}

		public void Request()
		{
			FyberCallback.Answer(AdFormat.INTERSTITIAL, null);
		}
	}

	public class RewardedVideoRequester
	{
		VirtualCurrencyRequester currencyRequester;

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool notify)
		{
			return this;
		}

		public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester)
		{
			currencyRequester = requester;
			return this;
		}

		public void Request()
		{
			FyberCallback.Answer(AdFormat.REWARDED_VIDEO, currencyRequester);
		}
	}
}

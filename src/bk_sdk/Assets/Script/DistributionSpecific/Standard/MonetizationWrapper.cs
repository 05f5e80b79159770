/*
 * Connects the game to in-app purchases and ads on Android: native calls go through static methods
 * of one Java class, receipt checks and analytics go through KongregateAPI, and ads come from the
 * Fyber plugin. InitInAppBilling registers every product in enum order and then starts billing,
 * and OnProductPrice fills prices in that same order. A purchase starts in StartCharacterPurchase.
 * Its result comes back as a status string to OnPurchaseStatusChanged, which stores it in a
 * reusable IAP_STATUS slot; that slot is settled in ReceiptVerificationCompleted or at once when
 * verification is skipped. Ads follow a cache, show and re-cache loop through the Fyber callbacks
 * subscribed in OnEnable, and the shared fields showingAd, waitingForFreeCoinsVideo and the two
 * cached Ad references carry state between those callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

using FyberPlugin;

public class MonetizationWrapper : MonoBehaviour {

	public const string NO_PRICE = "";

	/// <summary>
	/// Every native call in this class creates an AndroidJavaClass for this class name and calls a
	/// static method on it.
	/// </summary>
	public const string GOOGLE_APP_PACKAGE = "com.dalsavex.flappyrings.CustomActivity";
	private const string GOOGLE_APP_ID = "com.dalsavex.BouncyKingdom";
	private const string IOS_APP_URL = "https://itunes.apple.com/app/id1026152405";

	// ------------------------

	public enum PURCHASES_ID {
		// Characters
		t01_character_alien = 0,
		/// <summary>
		/// Each numeric value is the index of that product's price in prices and its position in
		/// the registration loop of InitInAppBilling, so values must stay consecutive from 0.
		/// </summary>
		t01_character_amazon = 1,
		t01_character_astronaut = 2,
		t01_character_cleopatra = 3,
		t01_character_cowboy = 4,
		t01_character_fugitive = 5,
		t01_character_guard = 6,
		t01_character_jester = 7,
		t01_character_knight = 8,
		t01_character_queen = 9,
		t01_character_viking = 10,
		t01_character_witch = 11,
		t01_character_wizard = 12,
		t01_character_yeti = 13,
		// Next Season
		t03_character_dracula = 14,
		t03_character_elvis = 15,
		t03_character_peasant = 16,
		t03_character_robot = 17,
		
		/// <summary>
		/// Doubles as the product count: InitInAppBilling sizes prices with it, so new products
		/// must be inserted before it and it must be renumbered.
		/// </summary>
		INVALID = 18
	};

	// ------------------------
	
	private static MonetizationWrapper instance;

	[HideInInspector]
	public Game game;
	/// <summary>
	/// One price string per PURCHASES_ID value, indexed by the enum's integer value; slots hold
	/// string.Empty until their price arrives.
	/// </summary>
	[HideInInspector]
	public string[] prices; 
	/// <summary>
	/// Counts OnProductPrice callbacks and so picks the prices slot for the next price; it advances
	/// even when a price is missing.
	/// </summary>
	[HideInInspector]
	public int loadedCount;
	/// <summary>
	/// Set when an ad is started here or reported started, and cleared in OnAdFinished.
	/// </summary>
	[HideInInspector]
	public bool showingAd;

	/// <summary>
	/// Pool of purchase records; an entry whose status is NULL is free and is reused by the next
	/// status change before the list grows.
	/// </summary>
	[HideInInspector]
	private List<IAP_STATUS> iapList = new List<IAP_STATUS>();

	public const string baseIAPId = "com.dalsavex.bouncykingdom.google.";
	/// <summary>
	/// Shared custom field passed with every StartPurchase and FinishPurchase analytics call.
	/// </summary>
	Dictionary<string, object> CharIAPKongCustomField = new Dictionary<string, object> {
		{ "type", "Character" }
	};

	/// <summary>
	/// Set by ShowStoreCoinsVideo when no video was cached, so that the next available rewarded
	/// video is started at once instead of being stored.
	/// </summary>
	public bool waitingForFreeCoinsVideo = false;

	/// <summary>
	/// Each reference holds an ad that is ready to show. A Show method clears it after starting the
	/// ad, so every ad plays only once, and a null value lets the Cache methods send a new request.
	/// </summary>
	Ad interstitialAd;
	Ad rewardedVideoAd;
	/// <summary>
	/// Created once and attached to every rewarded video request, which makes its currency results
	/// arrive through OnCurrencyResponse and OnCurrencyErrorResponse.
	/// </summary>
	VirtualCurrencyRequester coinsRequester = VirtualCurrencyRequester.Create().NotifyUserOnReward(false);

	#region Platform (bundle) specific source_tag:(MonetizationWrapperPlatformSpecific)
	/// <summary>
	/// Names and values for the ad_start and ad_end analytics events built in OnAdStarted and
	/// OnAdFinished.
	/// </summary>
	public struct AdEventConsts {
		public struct Event {
			public const string start = "ad_start";
			public const string end = "ad_end";
		}

		public struct Keys {
			public const string is_optional = "is_optional";
			public const string ad_type = "ad_type";
			public const string context_of_offer = "context_of_offer";
			public const string reward = "reward";
		}

		public struct Values {
			public const string type_rewarded_video = "Rewarded Video";
			public const string type_interstitial = "Interstitial";

			public const string context_end_of_run = "End of run";
			public const string context_shop = "Shop";
			public const string context_shop_watch_again = "Shop - Watch Again";

			public const string reward_coins	=	"Coins";
			public const string reward_revie	=	"Revive";

		}
	}
	#endregion


	// ------------------------
	public MonetizationWrapper() {
		
	}
	// -------------------------
	public static void RateThisApp() {
		using(AndroidJavaClass obj = new AndroidJavaClass ( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic ( "rateThisApp", GOOGLE_APP_ID );
		}
	}
	// -------------------------
	public static void Share(string message, string path) {
		using(AndroidJavaClass obj = new AndroidJavaClass ( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic ( "share", message, path);
		}
	}
	// -------------------------
	public static void OpenURL(string url) {
		using(AndroidJavaClass obj = new AndroidJavaClass ( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic ( "openURL", url );
		}
	}
	//--------------------------
	public static void ConsumeAllPurchases() {
		using(AndroidJavaClass obj = new AndroidJavaClass ( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic ( "consumeAllPurchases" );
		}
	}
	//--------------------------
	public static MonetizationWrapper GetInstance() {
		// Null until the first MonetizationWrapper has run Awake.
		return instance;
	}
	//--------------------------
	void Awake() {
		// Only the first instance resets the crash-report states, starts Fyber and becomes the
		// instance; later instances just log and stay in the scene.
		if(instance == null) {
			CrashReport.SetPurchaseState ( "READY" );
			CrashReport.SetInterstitialState( "NULL" );
			CrashReport.SetRewardedVideoState( "NULL" );
			StartFyber();
			instance = this;
		} else {
			Debug.Log ("MonetizationWrapper ERROR: there is more than one instance in the scene.");
		}
	}
	//--------------------------
	public void InitInAppBilling() { 
		// With INVALID = 18 this gives 18 slots, indexes 0 to 17, one per product.
		int slotsCount = (int) PURCHASES_ID.INVALID;
		prices = new string[slotsCount];
		Debug.LogFormat("InitInAppBilling: prices slots count: {0}", prices.Length);
		for(int i = 0; i < slotsCount; ++i) {
			prices[i] = string.Empty;
			// register for sorted items
			using(AndroidJavaClass obj = new AndroidJavaClass( GOOGLE_APP_PACKAGE )) {
				// Products are registered in enum order, which is what lets OnProductPrice map its
				// callbacks to slots with a plain counter.
				obj.CallStatic("registerSortedInAppPurchase", GetFullIAPId((PURCHASES_ID) i));
			}
		}

		// Billing starts only after every product is registered.
		using(AndroidJavaClass obj = new AndroidJavaClass( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic( "initInAppBilling" );
		}
	}

	// ----
	public void OnProductPrice (string localizedPrice ) { 
		// Move the currency code to the left (if necessary)
		if(localizedPrice.Length == 0) {
			// The slot keeps the string.Empty set in InitInAppBilling, so GetCharacterPrice
			// returns an empty price for this product.
			localizedPrice = string.Empty;
			Debug.LogFormat("OnProductPrice() - Missing price for index {0}", loadedCount);
		} else {
			// Finds the first digit; if there is none, insertionIdx stays 0 and the space goes at
			// the start.
			int insertionIdx = 0;
			for(int i = 0; i < localizedPrice.Length; ++i) {
				if(char.IsDigit(localizedPrice, i)) {
					insertionIdx = i;
					break;
				}
			}
			// For example "$0.99" has its first digit at index 1 and becomes "$ 0.99", while "0,99
			// €" has it at index 0 and becomes " 0,99 €".
			localizedPrice = localizedPrice.Insert(insertionIdx, " ");
			prices[loadedCount] = localizedPrice;
			Debug.LogFormat("OnProductPrice() - Setting price for index {0}({1}): {2}", loadedCount, (PURCHASES_ID)loadedCount, localizedPrice);
		}
		++loadedCount;
	}


	/// <summary>
	/// Expects the exact name of a PURCHASES_ID member; Enum.Parse throws an ArgumentException for
	/// any other string.
	/// </summary>
	public Game.Characters GetCharacterId( string iapId ) {
		return GetCharacterId(  (PURCHASES_ID)System.Enum.Parse ( typeof(PURCHASES_ID) , iapId ) );
	}

	public Game.Characters GetCharacterId( PURCHASES_ID purchaseId ) {
		switch(purchaseId) {
			case PURCHASES_ID.t01_character_alien:	 	return Game.Characters.ALIEN;
			case PURCHASES_ID.t01_character_amazon:	return Game.Characters.AMAZON;
			case PURCHASES_ID.t01_character_astronaut:	return Game.Characters.ASTRONAUT;
			case PURCHASES_ID.t01_character_cleopatra:	return Game.Characters.CLEOPATRA;
			case PURCHASES_ID.t01_character_cowboy:	return Game.Characters.COWBOY;
			case PURCHASES_ID.t01_character_fugitive:	return Game.Characters.FUGITIVE;
			case PURCHASES_ID.t01_character_guard:	 	return Game.Characters.GUARD;
			case PURCHASES_ID.t01_character_jester:	return Game.Characters.JESTER;
			case PURCHASES_ID.t01_character_knight:	return Game.Characters.KNIGHT;
			case PURCHASES_ID.t01_character_queen:		return Game.Characters.QUEEN;
			case PURCHASES_ID.t01_character_viking:	return Game.Characters.VIKING;
			case PURCHASES_ID.t01_character_witch:		return Game.Characters.WITCH;
			case PURCHASES_ID.t01_character_wizard:	return Game.Characters.WIZARD;
			case PURCHASES_ID.t01_character_yeti:		return Game.Characters.YETI;
			case PURCHASES_ID.t03_character_dracula:	return Game.Characters.DRACULA;
			case PURCHASES_ID.t03_character_elvis:		return Game.Characters.ELVIS;
			case PURCHASES_ID.t03_character_peasant:	return Game.Characters.PEASANT;
			case PURCHASES_ID.t03_character_robot:		return Game.Characters.ROBOT;
			// INVALID and any unlisted value log an error but still map to ALIEN, so callers
			// cannot tell a bad id from a real ALIEN purchase.
			default:
				Debug.LogError("MonetizationWrapper::GetCharacterId() - Bad purchase id!");
				return Game.Characters.ALIEN;
		}
	}

	public PURCHASES_ID GetCharacterIAPId( Game.Characters charId ) {
		switch(charId) {
			case Game.Characters.ALIEN: 	return PURCHASES_ID.t01_character_alien;
			case Game.Characters.AMAZON:	return PURCHASES_ID.t01_character_amazon;
			case Game.Characters.ASTRONAUT:	return PURCHASES_ID.t01_character_astronaut;
			case Game.Characters.CLEOPATRA:	return PURCHASES_ID.t01_character_cleopatra;
			case Game.Characters.COWBOY:	return PURCHASES_ID.t01_character_cowboy;
			case Game.Characters.FUGITIVE:	return PURCHASES_ID.t01_character_fugitive;
			case Game.Characters.GUARD:	 	return PURCHASES_ID.t01_character_guard;
			case Game.Characters.JESTER:	return PURCHASES_ID.t01_character_jester;
			case Game.Characters.KNIGHT: 	return PURCHASES_ID.t01_character_knight;
			case Game.Characters.QUEEN:		return PURCHASES_ID.t01_character_queen;
			case Game.Characters.VIKING:	return PURCHASES_ID.t01_character_viking;
			case Game.Characters.WITCH:		return PURCHASES_ID.t01_character_witch;
			case Game.Characters.WIZARD:	return PURCHASES_ID.t01_character_wizard;
			case Game.Characters.YETI:		return PURCHASES_ID.t01_character_yeti;
			case Game.Characters.DRACULA:	return PURCHASES_ID.t03_character_dracula;
			case Game.Characters.ELVIS:		return PURCHASES_ID.t03_character_elvis;
			case Game.Characters.PEASANT:	return PURCHASES_ID.t03_character_peasant;
			case Game.Characters.ROBOT:		return PURCHASES_ID.t03_character_robot;
			
			// Characters without a product map to INVALID, which GetCharacterPrice checks before
			// indexing prices.
			default: return PURCHASES_ID.INVALID;
		}
	}

	public string GetCharacterPrice( Game.Characters charId ) {
		var purchaseId = GetCharacterIAPId( charId );
		if( purchaseId == PURCHASES_ID.INVALID ) {
			return string.Empty;
		}
		// Returns string.Empty when the price for this product never arrived.
		return prices[ (int)purchaseId ];
	}

	// -----------
	public string GetFullIAPId(PURCHASES_ID type) {
		// Builds the store product id from baseIAPId and the enum value; the same id is used for
		// registration, payment requests and analytics.
		return StupidGC.ToString(baseIAPId, type);
	}

	// -----------
	public void StartCharacterPurchase( Game.Characters characterId ) {
		// The crash-report state stays OPEN_STORE until a failure, a skipped verification or a
		// VALID receipt sets it back to READY.
		CrashReport.SetPurchaseState ( "OPEN_STORE" );
		CrashReport.Log ( "Purchase attempt." );

		var purchaseId = GetCharacterIAPId( characterId );
		var iapId = GetFullIAPId(purchaseId);
		// Analytics records the start with a quantity of 1 before the payment request goes out.
		KongregateAPI.GetAPI().Analytics.StartPurchase(iapId, 1, CharIAPKongCustomField);
		HB.LogSensitiveData("StartCharacterPurchase - char name: '{0}' - iap id: '{1}'", characterId, iapId);
		// Returns as soon as the request is passed to the native class; nothing here waits for the
		// outcome.
		using(AndroidJavaClass obj = new AndroidJavaClass ( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic ( "requestPayment", iapId );
		}

		CrashReport.Log ( "Purchase started." );
	}
	

	// ------------------------
	// ------------------------
	// Purchase listeners
	public void OnPurchaseStatusChanged( string statusString ) {
		HB.LogSensitiveData("OnPurchaseStatusChanged(): received status changed event", statusString);
		IAP_STATUS status = null;
		// Reuses the first free slot so the list only grows while several purchases are waiting at
		// the same time.
		for(int i = 0; i < iapList.Count; ++i) {
			if(iapList[i].status == IAP_STATUS.STATUS.NULL) {
				status = iapList[i];
				break;
			}
		}
		if(status == null) {
			status = new IAP_STATUS();
			iapList.Add(status);
		}
		// Refills the slot from the status string, which sets the status, type, receipt and ids
		// that the branches below read.
		status.reset(statusString);

		// was the purchase successful?
		if(status.status == IAP_STATUS.STATUS.FAILED) {
			Debug.Log("OnPurchaseStatusChanged(): Purchase Failed.");
			
			// Only real purchases report a failed purchase to analytics and reset the purchase
			// state; failed restores are only logged.
			if(status.type == IAP_STATUS.TYPE.PURCHASE) {
				KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", status.transaction_analytics_id, CharIAPKongCustomField,  status.google_receipt);
				CrashReport.SetPurchaseState ( "READY" );
				CrashReport.Log ( "Purchase failed." );
			} else {
				CrashReport.Log ( "Restore purchase failed." );
			}

			// Both failed purchases and failed restores send their receipt to the native
			// consumePurchase call.
			ConsumePurchase(status);
		} else {
			if(status.type == IAP_STATUS.TYPE.RESTORE) {
				Debug.Log("OnPurchaseStatusChanged(): Purchase Restored.");
				CrashReport.Log ( "Restore purchase succeded, but not verified yet." );
			} else if(status.type == IAP_STATUS.TYPE.PURCHASE) {
				Debug.Log("OnPurchaseStatusChanged(): Purchase Succeded.");
				CrashReport.Log ( "Purchase succeded, but not verified yet." );
			}
			
			// If the bundle identifier contains the checked text, the character is unlocked at
			// once and the slot is freed here, so ReceiptVerificationCompleted never sees it.
			if(Application.bundleIdentifier.Contains("FlappyRings")) {
				// Don't verify transaction
				OnCharacterPurchaseValidated(GetCharacterId(status.unique_id));
				status.status = IAP_STATUS.STATUS.NULL;
				CrashReport.SetPurchaseState ( "READY" );
				CrashReport.Log ( "Purchase succeded, verification will not happen for this bundle id." );
			} else {
				// Sends the receipt and signature for checking; the outcome is read later in
				// ReceiptVerificationCompleted.
				KongregateAPI.GetAPI().Mtx.VerifyGoogleReceipt(status.google_receipt, status.google_signature);

				if(status.type == IAP_STATUS.TYPE.PURCHASE) {
					// Only purchases start the game's wait; the matching EndIAPWait comes when the
					// receipt gets a VALID or INVALID result.
					game.StartIAPWait();
				}
			}
		}
	}


	// -----------------
	public void ReceiptVerificationCompleted () {
		// Looks at every pending record on each call, not only the one that just finished.
		Debug.Log("A receipt has finished verification");
		// loop through all of our purchased items and see if any pending receipt finished verification
		for (int i = iapList.Count - 1; i >= 0; --i) {
			// Only records waiting for verification are checked; free and failed slots are
			// skipped.
			if(iapList[i].status == IAP_STATUS.STATUS.KONG_PENDING) {
				IAP_STATUS iap = iapList[i];
				string verificationStatus = KongregateAPI.GetAPI().Mtx.ReceiptVerificationStatus(iap.transaction_status_id);
				HB.LogSensitiveData("Verification for {0}({1}) is {2}", iap.transaction_status_id, iap.full_id, verificationStatus);
				// Possible values are "UNKNOWN", "PROCESSING", "INVALID", and "VALID".
				if(verificationStatus == "PROCESSING") {
					// A pending record keeps its slot and its status and is checked again on the
					// next call.
					continue;
				} else if(verificationStatus == "UNKNOWN") {
					// The status may stay unknown for some time before it resolves, so keep waiting.
					continue;
				} else if(verificationStatus == "VALID") {
					// unique_id must be a PURCHASES_ID member name, or GetCharacterId throws.
					Game.Characters charUnlocked = GetCharacterId(iap.unique_id);
					if(iap.type == IAP_STATUS.TYPE.PURCHASE) {
						CrashReport.SetPurchaseState ( "READY" );
						CrashReport.Log ( "Purchase succeded and verified." );
						OnCharacterPurchaseValidated(charUnlocked);
						KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", iap.transaction_analytics_id, this.CharIAPKongCustomField, iap.google_receipt);
						// resources_summary is looked up through game.characterOrder, so the
						// logged id is the one at the unlocked character's position in that order.
						KongregateAPI.GetAPI().Analytics.AddEvent("economy_transactions", new Dictionary<string, object>{
					        { "type", "IAP" },
					        { "resources_summary", Game.CharactersStringIDs[ (int)game.characterOrder[(int)charUnlocked] ] },
					        { "soft_currency_change", 0 },
					        { "context_of_offer", "Shop"}
					    });
					} else {
						CrashReport.Log ( "Restore purchase succeded and verified." );
						OnCharacterPurchaseValidated(charUnlocked);
					}
				} else if(verificationStatus == "INVALID") {
					// A rejected purchase is reported as RECEIPT_FAIL and consumed; a rejected
					// restore is only logged.
					if(iap.type == IAP_STATUS.TYPE.PURCHASE) {
						CrashReport.Log ( "Purchase verification failed." );
						KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", iap.transaction_analytics_id, this.CharIAPKongCustomField, iap.google_receipt);
						ConsumePurchase(iap);
					} else {
						CrashReport.Log ( "Restore purchase verification failed." );
					}
				}
				// we pending status verified, so reset it
				iap.status = IAP_STATUS.STATUS.NULL;
				// Any result other than PROCESSING or UNKNOWN frees the slot and ends the game's
				// wait for purchases.
				if(iap.type == IAP_STATUS.TYPE.PURCHASE) {
					game.EndIAPWait();
				}
			}
		}
	}

	// ----
	void ConsumePurchase(IAP_STATUS iap) {
		// Passes the stored receipt to the native consume call; the result is not checked here.
		using(AndroidJavaClass obj = new AndroidJavaClass( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic( "consumePurchase", iap.google_receipt );
		}
	}

	// -------
	public void OnCharacterPurchaseValidated( Game.Characters newCharId ) {
		// On the character selection screen the unlock goes through the screen's own method; in
		// any other state the game unlocks the character directly.
		if( game.gameState == Game.GameState.CHARACTER_SELECTION ) {
			game.UnlockCharacterInScreen(newCharId);	
		} else {
			game.UnlockCharacter(newCharId);
		}
	}
	
	// -------
	public void RestoreTransactions() {
		CrashReport.Log ( "Start restore purchases process." );
		Debug.Log("RestoreTransactions(): Android");
		// Results of the restore are handled by the same status-change listener, where their type
		// is RESTORE.
		using(AndroidJavaClass obj = new AndroidJavaClass( GOOGLE_APP_PACKAGE )) {
			obj.CallStatic( "restoreTransactions" );
		}
	}

	// -------------------------
	// Ads

	void StartFyber() {
		var APP_ID = "YOUR_FYBER_APP_ID";
		var API_SECURITY_TOKEN = "YOUR_FYBER_SECURITY_TOKEN";
        // Push notifications for completed ads and rewards are turned off, both for this SDK start
        // and for every rewarded request.
        Settings settings = Fyber.With(APP_ID).WithSecurityToken(API_SECURITY_TOKEN).Start();
        settings.NotifyUserOnCompletion(false);
        settings.NotifyUserOnReward(false);
		Debug.Log ("FYBER - Started");
	}

	/// <summary>
	/// Subscribing on enable and unsubscribing on disable keeps a disabled wrapper from receiving
	/// ad or currency callbacks.
	/// </summary>
	void OnEnable() {
		FyberCallback.NativeError += OnNativeExceptionReceivedFromFyberSDK;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;
		FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
    }
 
    void OnDisable() {
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromFyberSDK;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;
		FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
    }

	public void OnNativeExceptionReceivedFromFyberSDK(string message)
	{
		Debug.LogFormat("FYBER - OnNativeExceptionReceivedFromFyberSDK: {0}", message);
		CrashReport.RegisterAdNativeError(message);
	}


	void OnAdAvailable(Ad ad) {
		Debug.LogFormat("FYBER: {0} : {1} available", ad.AdFormat.ToString(), ad.PlacementId);
		switch(ad.AdFormat) {
			case AdFormat.REWARDED_VIDEO:
				// A pending coins request uses this video at once and clears the flag, so the ad
				// is never stored and the button is not updated.
				if(waitingForFreeCoinsVideo) {
					ad.Start();
					waitingForFreeCoinsVideo = false;
				} else {
					rewardedVideoAd = ad;
					CrashReport.SetRewardedVideoState ( "READY" );
					// The button is enabled because a rewarded video is now stored.
					game.freeCoinsButton.interactable = HasRewardedVideoCached();
				}
				break;
			case AdFormat.INTERSTITIAL:
				interstitialAd = ad;
				CrashReport.SetInterstitialState ( "READY" );
				break;
		}	
	}
	
	void OnAdNotAvailable(AdFormat adFormat) {
		Debug.LogFormat("FYBER: {0} not available.", adFormat.ToString());
		switch(adFormat) {
			case AdFormat.REWARDED_VIDEO:
				CrashReport.SetRewardedVideoState ( "UNAVAILABLE" );
				// Only a pending coins request is told of the failure; otherwise the missing video
				// is only recorded in the crash report.
				if(waitingForFreeCoinsVideo) {
					waitingForFreeCoinsVideo = false;
					game.StoreFreeCoinsFailed();
					game.freeCoinsButton.interactable = HasRewardedVideoCached();
				}
				break;
			case AdFormat.INTERSTITIAL:
				CrashReport.SetInterstitialState ( "UNAVAILABLE" );
				break;
		}
	}
	
	void OnRequestFail(RequestError error) {
		Debug.LogFormat("FYBER: OnRequestError: {0}", error.Description);
		CrashReport.RegisterAdRequestFail(error.Description);
	}

	bool prevMuteStatus;

	void OnAdStarted(Ad ad) {
		Debug.LogFormat("FYBER: {0} : {1} started", ad.AdFormat.ToString(), ad.PlacementId);
		// Stores the mute setting so OnAdFinished can restore it after muting for the ad.
		prevMuteStatus = SoundManager.GetInstance().isMute();
		SoundManager.GetInstance().Mute(true);
		showingAd = true;
		var data = new Dictionary<string, object>();
		switch(ad.AdFormat) {
			case AdFormat.REWARDED_VIDEO:
				data.Add(AdEventConsts.Keys.is_optional, true);
				data.Add(AdEventConsts.Keys.ad_type, AdEventConsts.Values.type_rewarded_video);
				// The context is the end of run on the continue screen, watch again while the
				// more-coins animator is active, and the shop otherwise; OnAdFinished repeats the
				// same test.
				if(game.gameState == Game.GameState.CONTINUE_SCREEN) {
					data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_end_of_run);
				} else if( game.moreCoinsAnimator.gameObject.activeInHierarchy ) {
					data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_shop_watch_again);
				} else {
					data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_shop);
				}
				break;
			case AdFormat.INTERSTITIAL:
				data.Add(AdEventConsts.Keys.is_optional, false);
				data.Add(AdEventConsts.Keys.ad_type, AdEventConsts.Values.type_interstitial);
				data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_end_of_run);
				break;
		}
		KongregateAPI.GetAPI().Analytics.AddEvent(AdEventConsts.Event.start, data);
	}

	void OnAdFinished(AdResult result) {
		Debug.LogFormat("FYBER: {0} finished with result '{1}' and message '{2}'", result.AdFormat, result.Status, result.Message);
		// Restores the mute setting saved in OnAdStarted.
		SoundManager.GetInstance().Mute(prevMuteStatus);
		//---------------
		showingAd = false;
		var data = new Dictionary<string, object>();
		bool earnedReward;
		switch(result.AdFormat) {
			case AdFormat.REWARDED_VIDEO:
				data.Add(AdEventConsts.Keys.ad_type, AdEventConsts.Values.type_rewarded_video);
				// The next rewarded video is requested before the reward is handled, so a new one
				// can load while the game reacts.
				CacheRewardedVideo();
				// A reward counts only if the status is OK and the message shows the video was
				// watched to the end; for example, an OK status with any other message gives no
				// reward.
				bool finishedWithSuccess = result.Message == "CLOSE_FINISHED";
				earnedReward = (result.Status == AdStatus.OK) && finishedWithSuccess;
				if(game.gameState == Game.GameState.CONTINUE_SCREEN) {
					data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_end_of_run);
					data.Add(AdEventConsts.Keys.reward, AdEventConsts.Values.reward_revie);
					// The revive result is passed to the game as 1 for earned and 0 for not
					// earned.
					game.OnReviveVideoEnd( earnedReward ? 1 : 0);
				} else {
					if( game.moreCoinsAnimator.gameObject.activeInHierarchy ) {
						data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_shop_watch_again);
					} else {
						data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_shop);
					}
					if(earnedReward) {
						data.Add(AdEventConsts.Keys.reward, AdEventConsts.Values.reward_coins);
						// The coins come through OnCurrencyResponse; the game gets a 10 second
						// timeout here.
						game.StartFreeCoinsTimeout(10f);
					} else {
						data.Add(AdEventConsts.Keys.reward, null);
						game.StoreFreeCoinsFailed();
					}
				}
				break;
			case AdFormat.INTERSTITIAL:
				data.Add(AdEventConsts.Keys.ad_type, AdEventConsts.Values.type_interstitial);
				data.Add(AdEventConsts.Keys.context_of_offer, AdEventConsts.Values.context_end_of_run);
				data.Add(AdEventConsts.Keys.reward, null);
				// Interstitials give no reward; the next one is requested once the current one
				// closes.
				CacheInterstitial();
				break;
		}
		KongregateAPI.GetAPI().Analytics.AddEvent(AdEventConsts.Event.end, data);
	}

	void OnCurrencyResponse(VirtualCurrencyResponse response) {
		Debug.LogFormat("FYBER - Delta of coins: {0}. LatestTransactionId: {1}. CurrencyId: {2}. CurrencyName {3}.", response.DeltaOfCoins, response.LatestTransactionId, response.CurrencyId, response.CurrencyName);
		// Coins are credited only while the game is on the character selection screen; in any
		// other state the response is only logged.
		if(game.gameState == Game.GameState.CHARACTER_SELECTION) {
			game.StoreFreeCoinsEarned( (int)response.DeltaOfCoins);
		}
	}

	void OnCurrencyErrorResponse( VirtualCurrencyErrorResponse vcsError ) {
		Debug.LogFormat(@"FYBER - Delta of coins request failed.
Error Type: {0}
Error Code: {1}
Error Message: {2}", vcsError.Type, vcsError.Code, vcsError.Message);
		// As with successful responses, the failure reaches the game only on the character
		// selection screen.
		if(game.gameState == Game.GameState.CHARACTER_SELECTION) {
			game.StoreFreeCoinsFailed();
		}
	}

	public void CacheInterstitial() {
		// No request is sent while an interstitial is already stored, but the state is still
		// reported as CACHING.
		if(interstitialAd == null) {
			Debug.Log("FYBER - CacheInterstitial");
			
			InterstitialRequester.Create().Request();
		}
		CrashReport.SetInterstitialState( "CACHING" );
	}

	public void ShowInterstitial() {
		Debug.Log("FYBER - ShowInterstitial");
		// Does nothing when no interstitial is stored; callers get no signal either way.
		if(interstitialAd != null) {
			Debug.Log("FYBER - ShowInterstitial For Real");
			interstitialAd.Start();
			interstitialAd = null;
			showingAd = true;
			CrashReport.SetInterstitialState( "SHOWING" );
		}
	}

	public bool HasRewardedVideoCached() {
		// True only between OnAdAvailable storing a rewarded video and a Show method using it.
		return rewardedVideoAd != null;
	}

	public void CacheRewardedVideo() {
		// Skips the request while a video is stored, as CacheInterstitial does.
		if(rewardedVideoAd == null) {
			Debug.Log("FYBER - CacheRewardedVideo");

			coinsRequester.NotifyUserOnReward(false);

			RewardedVideoRequester.Create()
			.NotifyUserOnCompletion(false)
			.WithVirtualCurrencyRequester(coinsRequester)
			.Request();
		}
		CrashReport.SetRewardedVideoState( "CACHING" );
	}

	public void ShowReviveVideoReward() {
		Debug.Log("FYBER - ShowReviveVideoReward");
		// Does nothing when no video is stored, unlike ShowStoreCoinsVideo, which requests one and
		// waits for it.
		if(rewardedVideoAd != null) {
			Debug.Log("FYBER - ShowVideoReward For Real");
			rewardedVideoAd.Start();
			rewardedVideoAd = null;
			showingAd = true;
			CrashReport.SetRewardedVideoState( "SHOWING" );
		}
	}

	public void ShowStoreCoinsVideo() {
		Debug.Log("FYBER - ShowStoreCoinsVideo");
		if(rewardedVideoAd != null) {
			Debug.Log("FYBER - ShowStoreCoinsVideo For Real");
			rewardedVideoAd.Start();
			rewardedVideoAd = null;
			showingAd = true;
			CrashReport.SetRewardedVideoState( "SHOWING" );
		} else {
			// Requests a video and raises the flag, so OnAdAvailable starts it as soon as it
			// loads, and OnAdNotAvailable reports failure to the game and clears the flag.
			CacheRewardedVideo();
			waitingForFreeCoinsVideo = true;
		}
	}
}

/*
 * Connects the game to the Kongregate SDK. SetupKongregateAPI does nothing once instance is set.
 * Otherwise it adds this component to the game's object, initializes the API and registers two
 * callbacks. One turns SDK events into the window-closed callback or a receipt-verification notice
 * to MonetizationWrapper. The other supplies analytics properties read from Game whenever the SDK
 * calls it.
 */
using System;
using System.Collections.Generic;
using Kongregate;
using UnityEngine;

public class KongregateWrapper : MonoBehaviour
{
	const long GAME_ID = 0;
	const string API_KEY = "YOUR_KONGREGATE_API_KEY";

	public static KongregateWrapper instance;

	[HideInInspector]
	public Action<bool> kongWindowClosedCallback;

	Game game;

	//---------------------------
	public static void SetupKongregateAPI(Game game)
	{
		if(instance != null)
			return;

		instance = game.gameObject.AddComponent<KongregateWrapper>();
		instance.game = game;

		KongregateAPI api = KongregateAPI.Initialize(GAME_ID, API_KEY);
		api.SetEventListener(instance.OnKongregateEvent);
		api.Analytics.SetCommonPropertiesCallback(instance.GetCommonProperties);
	}

	//---------------------------
	Dictionary<string, object> GetCommonProperties()
	{
		// A new dictionary is built on each call, so the values are the game's coins, sessions and
		// score at that moment.
		return new Dictionary<string, object> {
			{ "soft_currency_balance", game.GetCoins() },
			{ "soft_currency_spent", game.GetCoinSpent() },
			{ "soft_currency_earned", game.GetCoinsEarned() },
			{ "session_count", game.GetSessionCount() },
			{ "legacy_user", game.IsLegacyUser() },
			{ "high_score", game.GetMaxScore() }
		};
	}

	//---------------------------
	void OnKongregateEvent(string eventName)
	{
		switch(eventName)
		{
			case KongregateEvent.CLOSED:
				// The closed event always reports true; other event names are ignored.
				if(kongWindowClosedCallback != null)
					kongWindowClosedCallback(true);
				break;
			case KongregateEvent.RECEIPT_VERIFICATION_COMPLETE:
				MonetizationWrapper.GetInstance().ReceiptVerificationCompleted();
				break;
		}
	}

	//---------------------------
	public void SendStat(string statName, long value)
	{
		KongregateAPI.GetAPI().Stats.Submit(statName, value);
	}

	//---------------------------
	public bool isGuest()
	{
		return KongregateAPI.GetAPI().Services.IsGuest();
	}
}

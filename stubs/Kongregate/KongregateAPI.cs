// Stand-in for the Kongregate SDK: analytics, stats, the Kongregate panel, guest sign-in and receipt
// verification. Events print with their fields; answers reach the listener on a later frame.
// A receipt is INVALID unless a test sets the verdict.
using System;
using System.Collections.Generic;
using System.Text;
using Kongregate;
using UnityEngine;

namespace Kongregate
{
	public static class KongregateEvent
	{
		public const string CLOSED = "KONGREGATE_EVENT_CLOSED";
		public const string RECEIPT_VERIFICATION_COMPLETE = "KONGREGATE_EVENT_RECEIPT_VERIFICATION_COMPLETE";
	}

	public interface IAnalytics
	{
		void SetCommonPropertiesCallback(Func<Dictionary<string, object>> callback);
		void AddEvent(string name, Dictionary<string, object> fields);
		void StartPurchase(string productId, int quantity, Dictionary<string, object> fields);
		void FinishPurchase(string result, string transactionId, Dictionary<string, object> fields, string receipt);
	}

	public interface IStats
	{
		void Submit(string name, long value);
	}

	public interface IMobile
	{
		void OpenKongregateWindow();
		void OpenKongregateWindow(string target);
	}

	public interface IServices
	{
		bool IsGuest();
	}

	public interface IMtx
	{
		void VerifyGoogleReceipt(string receipt, string signature);
		string ReceiptVerificationStatus(string receipt);
	}
}

public class KongregateAPI : IAnalytics, IStats, IMobile, IServices, IMtx
{
	// the player's account: a guest until signing in on the Kongregate panel
	public static bool guest = true;
	// what receipt verification answers; only a test sets it
	public static string verdict = "INVALID";

	static KongregateAPI api;

	Func<Dictionary<string, object>> commonProperties;
	Action<string> listener;

	public IAnalytics Analytics { get { return this; } }
	public IStats Stats { get { return this; } }
	public IMobile Mobile { get { return this; } }
	public IServices Services { get { return this; } }
	public IMtx Mtx { get { return this; } }

	//---------------------------
	public static KongregateAPI Initialize(long gameId, string apiKey)
	{
		// The API key is ignored here, whereas the real SDK uses it to initialize.
		api = new KongregateAPI();
		Debug.Log("KONGREGATE - initialized for game " + gameId);
		return api;
	}

	public static KongregateAPI GetAPI()
	{
		return api;
	}

	public void SetEventListener(Action<string> eventListener)
	{
		listener = eventListener;
	}

	void Raise(string eventName)
	{
		Engine.Post(() => listener(eventName));
	}

	//---------------------------
	public void SetCommonPropertiesCallback(Func<Dictionary<string, object>> callback)
	{
		commonProperties = callback;
	}

	public void AddEvent(string name, Dictionary<string, object> fields)
	{
		StringBuilder text = new StringBuilder("KONGREGATE - event ").Append(name);
		Append(text, fields);
		if(commonProperties != null)
			Append(text, commonProperties());
		Debug.Log(text.ToString());
	}

	static void Append(StringBuilder text, Dictionary<string, object> fields)
	{
		foreach(KeyValuePair<string, object> field in fields)
			text.Append(' ').Append(field.Key).Append('=').Append(field.Value);
	}

	public void StartPurchase(string productId, int quantity, Dictionary<string, object> fields)
	{
		Dictionary<string, object> all = new Dictionary<string, object>(fields);
		all["product_id"] = productId;
		all["quantity"] = quantity;
		AddEvent("iap_start", all);
	}

	public void FinishPurchase(string result, string transactionId, Dictionary<string, object> fields, string receipt)
	{
		Dictionary<string, object> all = new Dictionary<string, object>(fields);
		all["result"] = result;
		all["transaction_id"] = transactionId;
		AddEvent("iap_end", all);
	}

	//---------------------------
	public void Submit(string name, long value)
	{
		Debug.Log("KONGREGATE - stat " + name + " = " + value);
	}

	//---------------------------
	// the panel's home, where the player signs in
	public void OpenKongregateWindow()
	{
		Debug.Log("KONGREGATE - panel opened: the player signs in, then closes it");
		guest = false;
		Raise(KongregateEvent.CLOSED);
	}

	public void OpenKongregateWindow(string target)
	{
		Debug.Log("KONGREGATE - panel opened on '" + target + "', then closed");
		Raise(KongregateEvent.CLOSED);
	}

	public bool IsGuest()
	{
		return guest;
	}

	//---------------------------
	public void VerifyGoogleReceipt(string receipt, string signature)
	{
		// The receipt and signature are never checked; every call ends with the same verdict.
		Debug.Log("KONGREGATE - verifying a Google Play receipt");
		Raise(KongregateEvent.RECEIPT_VERIFICATION_COMPLETE);
	}

	public string ReceiptVerificationStatus(string receipt)
	{
		// The status is verdict for any receipt, even one that was never sent for verification,
		// unlike a real per-receipt check.
		return verdict;
	}
}

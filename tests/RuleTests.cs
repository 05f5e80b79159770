// The rules that the jobs rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.dalsavex.flappyrings;
using UnityEngine;
using Xunit;
using static Player;

/// <summary>
/// The Locale, IAP_STATUS and Pool tests build their class directly and need no loaded game; the
/// rest go through NewPhone like the job tests.
/// </summary>
public class RuleTests
{
	const string CHARACTER = "CanvasCharacter/container/";

	/// <summary>
	/// COIN_COUNT is overwritten after Save wrote it with its check code, so the code no longer
	/// matches 999: the game reads 0 coins, while MAX_SCORE, left untouched, reads 20.
	/// </summary>
	[Fact]
	public void SavedData_AValueWhoseCheckCodeDoesNotMatchGoesBackToItsDefault()
	{
		NewPhone(() =>
		{
			Save("MAX_SCORE", 20, "SEC_CODE_MAX_SCORE");
			Save("COIN_COUNT", 40, "SEC_CODE_COIN_COUNT");
			PlayerPrefs.SetInt("COIN_COUNT", 999);
		});
		Assert.Equal("20", Text("MenuCanvas/MainMenu/GameScore/highest"));
		Assert.Equal(0, Coins);
		// The default of -1 tells a missing key from a stored 0, so this proves the key was
		// rewritten with 0, not deleted.
		Assert.Equal(0, PlayerPrefs.GetInt("COIN_COUNT", -1));
	}

	/// <summary>
	/// Locale keys are int hashes, so texts are looked up by number; the second text keeps its
	/// comma and the third its inner quotes, both from quoted CSV fields, and a key with no text
	/// gives an empty string.
	/// </summary>
	[Fact]
	public void Locale_TextsStandUnderTheirKeysHash_QuotedFieldsKeepCommasAndQuotes()
	{
		CsvParser parser = new CsvParser();
		parser.Open("locale");
		Locale.InitWithCsv(parser, Game.csvLine, 6);
		Assert.Equal("König", Locale.Get(712142986));
		Assert.Equal("HILF UNS, BESSER ZU WERDEN", Locale.Get(-354565336));
		Assert.Equal("Mehr Zeit für \"In letzter Sekunde\".", Locale.Get(-120716819));
		Assert.Equal(string.Empty, Locale.Get(1));
	}

	[Fact]
	public void ProductPrice_TheCurrencyStandsApartOnTheLeft_AMissingPriceIsLeftOut()
	{
		// NewPhone loads with the default price, so each price change needs a Restart before the
		// game reads it.
		NewPhone();
		CustomActivity.price = "€1,99";
		Restart();
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton");
		// The symbol is parted from the amount by a space, so €1,99 becomes € 1,99.
		Assert.Equal("BUY € 1,99", Text(CHARACTER + "ConfirmButton/Text"));

		CustomActivity.price = string.Empty;
		Restart();
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton");
		// With no price, the button ends after BUY and its space, and the game logs the missing
		// price for index 0.
		Assert.Equal("BUY ", Text(CHARACTER + "ConfirmButton/Text"));
		Assert.True(Logged("Missing price for index 0"));
	}

	/// <summary>
	/// reset splits the answer on '|' into status, type, full product id, analytics id, receipt and
	/// signature; OK reads as KONG_PENDING, and unique_id drops the dotted prefix up to google.,
	/// leaving t01_character_yeti.
	/// </summary>
	[Fact]
	public void PurchaseStatus_ReadsTheStoresAnswer()
	{
		IAP_STATUS iap = new IAP_STATUS();
		iap.reset("OK|RESTORE|com.dalsavex.bouncykingdom.google.t01_character_yeti|GPA.12|{\"receipt\":1}|c2ln");
		Assert.Equal(IAP_STATUS.STATUS.KONG_PENDING, iap.status);
		Assert.Equal(IAP_STATUS.TYPE.RESTORE, iap.type);
		Assert.Equal("com.dalsavex.bouncykingdom.google.t01_character_yeti", iap.full_id);
		Assert.Equal("t01_character_yeti", iap.unique_id);
		Assert.Equal("GPA.12", iap.transaction_analytics_id);
		Assert.Equal("{\"receipt\":1}", iap.google_receipt);
		Assert.Equal(iap.google_receipt, iap.transaction_status_id);
		Assert.Equal("c2ln", iap.google_signature);

		// An answer of only three fields leaves the receipt empty.
		iap.reset("FAILED|PURCHASE|com.dalsavex.bouncykingdom.google.t01_character_knight");
		Assert.Equal(IAP_STATUS.STATUS.FAILED, iap.status);
		Assert.Equal(IAP_STATUS.TYPE.PURCHASE, iap.type);
		Assert.Equal("t01_character_knight", iap.unique_id);
		Assert.Equal(string.Empty, iap.google_receipt);
	}

	/// <summary>
	/// With paid set, the loading canvas is shown within 0.02 seconds of the confirm click; with
	/// the verdict INVALID the receipt check fails, restore finds nothing, and the character stays
	/// for sale.
	/// </summary>
	[Fact]
	public void PaidPurchase_AnInvalidReceiptIsConsumedAndStaysLocked_AValidOneUnlocksAndIsRestored()
	{
		NewPhone();
		CustomActivity.paid = true;
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionConfirmButton", "wait 0.02");
		Assert.True(Shown("LoadingCanvas"));
		Do("wait 1", "click OnRestoreButton", "wait 0.1");
		Assert.True(Logged("result=RECEIPT_FAIL"));
		Assert.False(Logged("Purchase Restored"));
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));

		// With the verdict VALID, a new confirm unlocks the character.
		KongregateAPI.verdict = "VALID";
		Do("click OnCharacterSelectionConfirmButton", "wait 1");
		Assert.True(Logged("result=SUCCESS"));
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));

		// Reinstall gives a new data folder but keeps the store's state, which only NewPhone
		// consumes, so the purchase comes back by restore at start.
		Reinstall();
		Assert.True(Logged("Purchase Restored"));
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton");
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));
	}

	/// <summary>
	/// de-DE writes decimals with a comma, so this checks that 0.5 is still read as half a second;
	/// the culture is put back in finally.
	/// </summary>
	[Fact]
	public void Start_TypedNumbersTakeAPointInEveryLanguage_AMistypedCommandEndsNothing_ClickPressesOnlyTheScenesButtons()
	{
		NewPhone();
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			float start = Time.time;
			Do("wait 0.5");
			// The precision of 1 compares to one decimal place, so frame rounding around 0.5 still
			// passes.
			Assert.Equal(0.5f, Time.time - start, 1);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		// Each malformed command must log no exception, since Do fails on one.
		Do("wait", "wait half", "drag", "toggle", "toggle MenuCanvas/MainMenu/Tab/Sound");
		// AddCoins and UnlockCharacterInScreen are not buttons of the scene, so those clicks
		// change nothing and the coins stay 0.
		Do("click AddCoins 1000", "click UnlockCharacterInScreen 15", "click OnCharacterSelectionButton");
		Assert.Equal(0, Coins);
		// Five steps back from where the screen opens reach Dracula, which is still locked.
		Do("click OnCharacterSelectionPrevButton", "click OnCharacterSelectionPrevButton", "click OnCharacterSelectionPrevButton", "click OnCharacterSelectionPrevButton", "click OnCharacterSelectionPrevButton", "wait 1");
		Assert.Equal("Dracula", Text(CHARACTER + "Name"));
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));
	}

	/// <summary>
	/// A pool of 2 hands out both of its elements and then null; a returned element is handed out
	/// again.
	/// </summary>
	[Fact]
	public void Pool_GivesNullWhenEveryElementIsOut()
	{
		Pool<object> pool = new Pool<object>(() => new object(), 2);
		object first = pool.GetElementFromPool();
		Assert.NotNull(pool.GetElementFromPool());
		Assert.Null(pool.GetElementFromPool());
		pool.ReturnElementToPool(first);
		Assert.Same(first, pool.GetElementFromPool());
	}

	/// <summary>
	/// With these fourteen characters unlocked and 1000 coins, the box gives Yeti, and the box is
	/// hidden afterwards.
	/// </summary>
	[Fact]
	public void Gacha_GivesOnlyALockedCharacterThatTheBoxCanGive_ThenTheBoxGoes()
	{
		NewPhone(() =>
		{
			Save("COIN_COUNT", 1000, "SEC_CODE_COIN_COUNT");
			Unlock(Game.Characters.KNIGHT, Game.Characters.QUEEN, Game.Characters.WIZARD, Game.Characters.JESTER, Game.Characters.ASTRONAUT,
				Game.Characters.ALIEN, Game.Characters.WITCH, Game.Characters.VIKING, Game.Characters.COWBOY, Game.Characters.AMAZON,
				Game.Characters.FUGITIVE, Game.Characters.GUARD, Game.Characters.CLEOPATRA, Game.Characters.KING);
		});
		Do("click OnCharacterSelectionButton", "click OnGachaBoxButton", "wait 2");
		Assert.Equal("Yeti", Text(CHARACTER + "Name"));
		Assert.False(Shown("CanvasCharacter/Gacha"));
	}

	[Fact]
	public void Lives_TheKnightResistsOneExplosion_TheVikingThree()
	{
		// Each pass starts a new phone with one character, leaves the round untouched, and times
		// it from the restart click to its end.
		foreach(Game.Characters c in new[] { Game.Characters.KING, Game.Characters.KNIGHT, Game.Characters.VIKING })
		{
			Game game = NewPhone(() => Unlock(c));
			Do("click OnRestartButton");
			float start = Time.time;
			WaitFor(60, () => game.gameState != Game.GameState.IN_GAME);
			// untouched, a ring explodes 6.5 to 8.5 seconds after the last one; the round ends 2 seconds later
			int lives = c == Game.Characters.KING ? 1 : (c == Game.Characters.KNIGHT ? 2 : 4);
			// For the Knight's 2 lives the bounds are 10.4 + 6.5 = 16.9 to 10.6 + 8.5 = 19.1
			// seconds; for the Viking's 4 lives they are 29.9 to 36.1, inside WaitFor's 60-second
			// limit.
			Assert.InRange(Time.time - start, 10.4f + 6.5f * (lives - 1), 10.6f + 8.5f * (lives - 1));
		}
	}

	[Fact]
	public void CoinMultiplier_GrowsPastEachThreshold()
	{
		Game game = NewPhone();
		Do("click OnRestartButton");
		// The multiplier text is read as soon as the score passes 15, and again once it passes 30.
		PlayFor(120, () => Score > 15);
		Assert.Equal("COINS x2", Text("GameplayCanvas/CoinMultiplier/Panel/text"));
		PlayFor(120, () => Score > 30);
		Assert.Equal("COINS x3", Text("GameplayCanvas/CoinMultiplier/Panel/text"));
	}

	[Fact]
	public void Ghosts_ComeFromTheSideOnceTheTutorialIsOver_AndEndTheRoundOnTouch()
	{
		Game game = NewPhone(() =>
		{
			Save("MAX_SCORE", 40, "SEC_CODE_MAX_SCORE");
			Unlock(Game.Characters.VIKING);
		});
		Do("click OnRestartButton");
		// The hand aims only at rings until the first ghost shows; by then the score is over 10,
		// and the ghost stands beyond the 6.3 walls that Ahead uses, so it enters from the side.
		PlayFor(120, () => InPlay("Enemy").Count > 0);
		Assert.True(Score > 10);
		Assert.True(Math.Abs(InPlay("Enemy")[0].position.x) > 6.3f);

		// Enemy is put among the aims, and PlayFor steers towards the nearest aim ahead, so the
		// ball is led into a ghost; skipping the continue screen logs the round's end with its
		// type.
		PlayFor(60, () => game.gameState != Game.GameState.IN_GAME, "Enemy", "Ring");
		Do("click OnSkipContinueButton");
		Assert.True(Logged("end_type=Ghost"));
	}

	[Fact]
	public void PowerUps_FreezeRemoveAndResetActOnTheRingsWhenTaken()
	{
		Game game = NewPhone(() =>
		{
			Save("MAX_SCORE", 40, "SEC_CODE_MAX_SCORE");
			Unlock(Game.Characters.VIKING);
		});
		HashSet<string> taken = new HashSet<string>();
		string[] aims = { "PowerUpFreeze", "PowerUpRemove", "PowerUpReset", "Ring" };
		// grabbed finds any aimed object whose animator is in its grab state; up to 5 rounds are
		// played until one of each power-up has been grabbed.
		Func<Transform> grabbed = () => aims.SelectMany(InPlay).FirstOrDefault(p => p.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("grab"));
		for(int round = 0; round < 5 && taken.Count < 3; ++round)
		{
			Do("click OnRestartButton");
			while(taken.Count < 3 && game.gameState == Game.GameState.IN_GAME)
			{
				PlayFor(60, () => grabbed() != null || game.gameState != Game.GameState.IN_GAME, aims);
				// A null here means the round ended without a grab.
				if(grabbed() == null)
					break;
				string name = grabbed().name;
				// 0.35 seconds lets the effect reach the rings: a freeze ices every ring, and each
				// of the others puts at least one ring in its own state.
				Do("wait 0.35");
				List<Transform> rings = InPlay("Ring");
				if(name.StartsWith(aims[0]))
					Assert.All(rings, r => Assert.True(r.Find("Cylinder/ring_fore_ice").GetComponent<SpriteRenderer>().enabled));
				else
					Assert.Contains(rings, r => r.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(name.StartsWith(aims[1]) ? "remove" : "reset"));
				// Names are the prefab name plus (Clone), so a kind taken twice counts once.
				taken.Add(name);
				// The test waits at most 3 seconds for the grab to end, so the same power-up is
				// not counted again.
				WaitFor(3, () => grabbed() == null);
			}
			// The round is left to return to the main menu, for at most 15 seconds, before the
			// next restart.
			WaitFor(15, () => game.gameState == Game.GameState.MAIN_MENU);
		}
		Assert.Equal(3, taken.Count);
	}

	[Fact]
	public void CrashReport_ALoggedExceptionWritesTheStatesAndBreadcrumbs()
	{
		NewPhone();
		// A failed purchase leaves breadcrumbs before the exception is logged; the report lands in
		// the fresh data folder as a single crash-*.txt file.
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionConfirmButton", "wait 0.1");
		Debug.LogException(new InvalidOperationException("broken"));
		// The exception is expected, so it is cleared before a later Do could fail on it.
		exception = null;
		string report = File.ReadAllText(Directory.GetFiles(dataPath, "crash-*.txt").Single());
		Assert.Contains("broken", report);
		Assert.Contains("game: CHARACTER_SELECTION", report);
		Assert.Contains("write_permission: TRUE", report);
		Assert.Contains("Purchase failed.", report);
	}

	[Fact]
	public void Web_WhenTheServerCannotBeReached_TheShareGoesWithoutAnImage()
	{
		string serverUrl = Web.serverUrl;
		// The address is changed before NewPhone so that the game's server request fails; the poll
		// waits up to 5 seconds for the request to be logged, and finally puts the old address
		// back for the other tests.
		Web.serverUrl = "http://127.0.0.1:9/";
		try
		{
			NewPhone();
			for(int i = 0; i < 500 && !Logged("Web::GetServerInfo()"); ++i)
				Thread.Sleep(10);
		}
		finally
		{
			Web.serverUrl = serverUrl;
		}
		Do("click OnShareButton");
		// With no image fetched, the share names an empty image path.
		Assert.True(Logged("with the image ''"));
	}
}

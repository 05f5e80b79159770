// One test a job of JOBS.md, played through the game as example/ loads it.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.dalsavex.flappyrings;
using FyberPlugin;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player;

/// <summary>
/// The tests share the statics in Player and the game's own statics, so the assembly attribute runs
/// them one at a time; each test starts with NewPhone, which resets the store, Kongregate, Fyber
/// and sign-in state and gives the game a fresh data folder, so no test sees another's saved data.
/// </summary>
public class JobTests
{
	/// <summary>
	/// These are prefixes of the scene paths that GameObject.Find takes; Text, Shown and Playing
	/// look objects up by full path, so a renamed parent breaks every assertion that uses it.
	/// </summary>
	const string MENU = "MenuCanvas/MainMenu/";
	const string CHARACTER = "CanvasCharacter/container/";

	/// <summary>
	/// LANG is set before NewPhone, so both loads it makes read the Spanish locale; the before
	/// action runs after the fresh data folder is chosen and before the first load.
	/// </summary>
	[Fact]
	public void Start_ShowsTheTitleInTheMachineLanguageWithSavedData_AndSignsInAfterASecond()
	{
		// The machine's LANG is kept so the finally block can put it back for the tests that
		// follow, even when a load throws.
		string lang = Environment.GetEnvironmentVariable("LANG");
		Environment.SetEnvironmentVariable("LANG", "es_ES.UTF-8");
		try
		{
			NewPhone(() =>
			{
				Save("MAX_SCORE", 12, "SEC_CODE_MAX_SCORE");
				Save("COIN_COUNT", 30, "SEC_CODE_COIN_COUNT");
				// This is written straight into PlayerPrefs without a check code, unlike the two
				// values above, and the test expects it read as sound off.
				PlayerPrefs.SetInt("HAS_SOUND", 0);
			});
			// The game is loaded again without Restart, which would wait 1.5 seconds and so run
			// past the one-second sign-in this test checks; the log is not cleared here either.
			Program.Load(dataPath, 7);
		}
		finally
		{
			Environment.SetEnvironmentVariable("LANG", lang);
		}
		Assert.Equal("PUNTUACIÓN MÁXIMA", Text(MENU + "GameScore/highestTitle"));
		Assert.Equal("12", Text(MENU + "GameScore/highest"));
		Assert.Equal(30, Coins);
		Assert.False(GameObject.Find(MENU + "Tab/SoundOnOffToggle").GetComponent<Toggle>().isOn);
		Assert.Equal(0f, AudioListener.volume);

		Assert.False(Social.localUser.authenticated);
		// 1.1 seconds is just past the one second after load at which sign-in is expected.
		Do("wait 1.1");
		Assert.True(Social.localUser.authenticated && Social.Active is PlayGamesPlatform);
		Assert.True(Logged("permission : 1 granted: True") && Logged("permission : 2 granted: True"));
	}

	/// <summary>
	/// Waiting 2.1 seconds after the restart click lets the first ring appear while the tutorial is
	/// still shown; one tap hides it.
	/// </summary>
	[Fact]
	public void Round_TapsJumpRingsScoreCoinsAreCollected_AndARingThatRunsOutExplodes()
	{
		Game game = NewPhone();
		Do("click OnRestartButton", "wait 2.1");
		Assert.Single(InPlay("Ring"));
		Assert.True(Shown("GameplayCanvas/Tutorial"));
		Do("tap");
		Assert.False(Shown("GameplayCanvas/Tutorial"));

		// PlayFor gives up after 60 seconds, 3600 frames of 1/60 s, even if the condition never
		// holds, so the condition is asserted again afterwards.
		PlayFor(60, () => Score >= 10 && Coins > 0);
		Assert.True(Score >= 10 && Coins > 0);

		// With no taps the ring runs out; 10.5 seconds of frames is expected to cover its
		// explosion and the round's end, which stops at the continue screen rather than the menu.
		WaitFor(10.5f, () => game.gameState != Game.GameState.IN_GAME);
		Assert.Equal(Game.GameState.CONTINUE_SCREEN, game.gameState);
		Assert.Single(InPlay("ExplosionMobile"));
	}

	/// <summary>
	/// Unlock makes the wizard the last used character, so the round starts with it and its freeze
	/// icon, not the shield.
	/// </summary>
	[Fact]
	public void Skill_WizardFreezesTheRingsEveryFewSeconds_WithItsIconAndCooldown()
	{
		NewPhone(() => Unlock(Game.Characters.WIZARD));
		Do("click OnRestartButton");
		Assert.True(Shown("GameplayCanvas/Special/Freeze"));
		Assert.False(Shown("GameplayCanvas/Special/Shield"));
		// After 4 seconds of play the cooldown image is expected about half filled; 4.5 more
		// seconds, 8.5 in all, is enough for a freeze to have iced at least one ring.
		PlayFor(4);
		float cooldown = GameObject.Find("GameplayCanvas/Special/Freeze/cooldown").GetComponent<Image>().fillAmount;
		Assert.InRange(cooldown, 0.4f, 0.6f);

		PlayFor(4.5f);
		Assert.Contains(InPlay("Ring"), ring => ring.Find("Cylinder/ring_fore_ice").GetComponent<SpriteRenderer>().enabled);
	}

	/// <summary>
	/// One round is played to the continue screen, revived, then played to its second end, which
	/// goes straight to the main menu.
	/// </summary>
	[Fact]
	public void EndOfRound_ReviveGoesOn_ThenBestScoreIsSavedAndReported_AndAnInterstitialEveryFewRounds()
	{
		Game game = NewPhone();
		Do("click OnRestartButton");
		PlayFor(120, () => game.gameState != Game.GameState.IN_GAME);
		Assert.Equal(Game.GameState.CONTINUE_SCREEN, game.gameState);
		int score = Score;

		// After the revive the round goes on with the same score, and every ring in play is scaled
		// below 0.8 across.
		Do("click OnContinueButton", "wait 0.1");
		Assert.Equal(Game.GameState.IN_GAME, game.gameState);
		Assert.Equal(score, Score);
		Assert.All(InPlay("Ring"), ring => Assert.True(ring.localScale.x < 0.8f));

		PlayFor(120, () => game.gameState != Game.GameState.IN_GAME);
		Assert.Equal(Game.GameState.MAIN_MENU, game.gameState);
		score = Score;
		// The round's score becomes the shown best, since the fresh data folder started with none
		// saved.
		Assert.Equal(score.ToString(), Text(MENU + "GameScore/highest"));
		Assert.True(Logged("stat lastscore = " + score) && Logged("stat highscore = " + score));
		Assert.True(Logged("Social: score " + score) && Logged("event play_ends"));
		Assert.False(Logged("ShowInterstitial For Real"));

		// Waiting 11 seconds lets an untouched round end at the continue screen, and skipping it
		// ends the round; this second round brings the first interstitial.
		Do("click OnRestartButton", "wait 11", "click OnSkipContinueButton", "wait 0.1");
		Assert.Equal(Game.GameState.MAIN_MENU, game.gameState);
		Assert.True(Logged("ShowInterstitial For Real"));

		// With adsInterval set to 0 a third round shows none, and because the log is not cleared
		// between rounds, Single counts over all three.
		game.adsInterval = 0;
		Do("click OnRestartButton", "wait 11", "click OnSkipContinueButton", "wait 0.1");
		Assert.Single(log, line => line.Contains("ShowInterstitial For Real"));
	}

	/// <summary>
	/// King is unlocked last, so it is the last used character and the screen opens on it; one step
	/// back reaches KongBot, and three steps on from there pass King and Knight to reach Queen.
	/// </summary>
	[Fact]
	public void CharacterScreen_BrowsesWithButtonsAndSwipes_SelectsAnUnlockedOne_ShowsThePriceOfALockedOne()
	{
		NewPhone(() => Unlock(Game.Characters.KNIGHT, Game.Characters.KING));
		Do("click OnCharacterSelectionButton");
		Assert.Equal("King", Text(CHARACTER + "Name"));
		Do("click OnCharacterSelectionPrevButton", "wait 1");
		Assert.Equal("KongBot", Text(CHARACTER + "Name"));
		Do("click OnCharacterSelectionNextButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionNextButton", "wait 1");
		Assert.Equal("Queen", Text(CHARACTER + "Name"));
		Assert.Equal("Removes the rings every few seconds.", Text(CHARACTER + "Description"));
		// After NewPhone, CustomActivity.price is US$0.99, and the button puts a space between the
		// currency and the amount.
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));

		// A drag of 300 steps back one character, from Queen to the unlocked Knight.
		Do("drag 300", "wait 1");
		Assert.Equal("Knight", Text(CHARACTER + "Name"));
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));
		Do("click OnCharacterSelectionConfirmButton");
		// Restart keeps the data folder, so the choice confirmed above must survive a new start.
		Restart();
		Do("click OnCharacterSelectionButton");
		Assert.Equal("Knight", Text(CHARACTER + "Name"));
	}

	/// <summary>
	/// NewPhone sets CustomActivity.paid to false, so the purchase started from the character after
	/// the first one fails.
	/// </summary>
	[Fact]
	public void Buy_TheStoreAnswersUnpaid_TheCharacterStaysLocked_AndRestoreAsksTheStoreAgain()
	{
		NewPhone();
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionConfirmButton", "wait 0.1");
		Assert.True(Logged("Purchase Failed") && Logged("result=FAIL"));
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));

		// The log is cleared so that the restore checks below see only what the restore logs.
		log.Clear();
		Do("click OnRestoreButton", "wait 0.1");
		Assert.True(Logged("RestoreTransactions(): Android"));
		Assert.False(Logged("Purchase Restored"));
	}

	/// <summary>
	/// 120 coins are enough for one box: the box takes 100 and leaves 20, then costs 150, which 20
	/// cannot pay.
	/// </summary>
	[Fact]
	public void GachaBox_WithEnoughCoinsUnlocksACharacterAndRaisesThePrice_WithTooFewItNeedsMore()
	{
		Game game = NewPhone(() => Save("COIN_COUNT", 120, "SEC_CODE_COIN_COUNT"));
		Do("click OnCharacterSelectionButton");
		Assert.True(Playing("on", "CanvasCharacter/Gacha/alert"));
		Do("click OnGachaBoxButton");
		// The box state lasts under 2 seconds before the screen returns, showing the character won
		// and already selectable.
		Assert.Equal(Game.GameState.GACHA_BOX, game.gameState);
		Do("wait 2");
		Assert.Equal(Game.GameState.CHARACTER_SELECTION, game.gameState);
		Assert.Equal(20, Coins);
		Assert.Equal("150", Text("CanvasCharacter/Gacha/Cost"));
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));
		Assert.NotEqual("King", Text(CHARACTER + "Name"));
		Assert.True(Playing("on", "CanvasCharacter/Gacha/insufficient"));

		string name = Text(CHARACTER + "Name");
		// A second click with 20 coins changes neither the coins nor the shown character.
		Do("click OnGachaBoxButton", "wait 2");
		Assert.Equal(20, Coins);
		Assert.Equal(name, Text(CHARACTER + "Name"));
	}

	/// <summary>
	/// With no video, the free-coins click takes the loading canvas out and brings the character
	/// screen back in, adding nothing; with a video it adds 50 coins, shown on the more-coins
	/// screen.
	/// </summary>
	[Fact]
	public void FreeCoins_AVideoAddsItsCoins_WithNoVideoBackToTheCharacterScreen()
	{
		NewPhone();
		Fyber.adsAvailable = false;
		Do("click OnCharacterSelectionButton", "wait 0.1", "click OnStoreFreeCoins", "wait 0.1");
		Assert.Equal(0, Coins);
		Assert.True(Playing("in", "CanvasCharacter") && Playing("out", "LoadingCanvas"));

		Fyber.adsAvailable = true;
		Do("click OnStoreFreeCoins", "wait 0.1");
		Assert.Equal(50, Coins);
		Assert.Equal("50", Text("MoreCoinsCanvas/Container/text2"));
		Do("click OnNoMoreFreeCoins");
		Assert.True(Playing("in", "CanvasCharacter"));
	}

	/// <summary>
	/// Sign-in completes within 2.5 seconds of opening the panel, and then the game shows KongBot
	/// on the character screen as selectable.
	/// </summary>
	[Fact]
	public void KongBot_TheKongregateButtonOpensThePanel_AfterSignInKongBotIsUnlockedAndShown()
	{
		Game game = NewPhone();
		Do("click OnKongregateButton");
		Assert.True(game.kongScreenOpened);
		Do("wait 2.5");
		Assert.False(KongregateAPI.guest);
		Assert.Equal(Game.GameState.CHARACTER_SELECTION, game.gameState);
		Assert.Equal("KongBot", Text(CHARACTER + "Name"));
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));
	}

	/// <summary>
	/// NewPhone and two Restarts make three starts on the same data; the test keeps the Game from
	/// the last load, since each load returns a new one, and that start's first round must lead to
	/// the rate screen.
	/// </summary>
	[Fact]
	public void RateTheApp_FromTheThirdStartAfterANewBest_StarsSwitchTheTexts_RateOpensTheStore()
	{
		Game game = NewPhone();
		Restart();
		game = Restart();
		Do("click OnRestartButton");
		PlayFor(120, () => game.gameState != Game.GameState.IN_GAME);
		Do("click OnSkipContinueButton", "wait 0.1");
		Assert.Equal(Game.GameState.RATE_APP, game.gameState);
		Assert.Equal("ENJOYING THE GAME?", Text("MenuCanvas/RateThisApp/container/Text"));

		// A two-star choice and a five-star choice each change the heading to a different text.
		Do("toggle MenuCanvas/RateThisApp/container/stars/star2");
		Assert.Equal("HELP US IMPROVE", Text("MenuCanvas/RateThisApp/container/Text"));
		Do("toggle MenuCanvas/RateThisApp/container/stars/star5");
		Assert.Equal("THANK YOU!", Text("MenuCanvas/RateThisApp/container/Text"));
		Do("click OnRateAppButton");
		Assert.True(Logged("opens the store page: market://details?id=com.dalsavex.BouncyKingdom"));
		Assert.Equal(Game.GameState.MAIN_MENU, game.gameState);
	}

	/// <summary>
	/// The toggle's choice survives a Restart, and toggling again brings the volume back to 1.
	/// </summary>
	[Fact]
	public void Sound_TheToggleMutesAllAudioAndIsKept_MusicPlaysItsIntroThenChunks_AdsAndOtherMusicMute()
	{
		NewPhone();
		Do("toggle " + MENU + "Tab/SoundOnOffToggle");
		Assert.Equal(0f, AudioListener.volume);
		Restart();
		Assert.Equal(0f, AudioListener.volume);
		Do("toggle " + MENU + "Tab/SoundOnOffToggle");
		Assert.Equal(1f, AudioListener.volume);

		Do("click OnRestartButton");
		// At the start of the round, the one playing source must be on the intro clip; after 8.1
		// seconds the same source has moved on to a chunk clip.
		AudioSource music = Camera.main.GetComponentsInChildren<AudioSource>().Single(s => s.isPlaying && s.clip.name == "intro");
		Do("wait 8.1");
		Assert.StartsWith("chunk", music.clip.name);

		Restart();
		// The volume is 0 while the free-coins video plays, 0.02 seconds in, and back to 1 after
		// 0.1 seconds more.
		Do("click OnCharacterSelectionButton", "wait 0.1", "click OnStoreFreeCoins", "wait 0.02");
		Assert.Equal(0f, AudioListener.volume);
		Do("wait 0.1");
		Assert.Equal(1f, AudioListener.volume);

		Do("music on", "pause");
		Assert.Equal(0f, AudioListener.volume);
	}

	/// <summary>
	/// Jester is unlocked and in use; the login toggle signs out, and a leaderboard click signs in
	/// again while the toggle stays off.
	/// </summary>
	[Fact]
	public void GooglePlayGames_TheToggleSignsOutAndIn_ButtonsShowBoards_AchievementsAreReportedInPlay()
	{
		Game game = NewPhone(() => Unlock(Game.Characters.JESTER));
		Do("toggle " + MENU + "Tab/Login");
		Assert.False(Social.localUser.authenticated);
		Do("click OnLeaderboardButton");
		Assert.True(Social.localUser.authenticated && Logged("Social: leaderboards"));
		Assert.False(GameObject.Find(MENU + "Tab/Login").GetComponent<Toggle>().isOn);
		Do("click OnAchievementButton");
		Assert.True(Logged("Social: achievements"));

		Do("click OnRestartButton");
		// Up to two minutes of play are allowed to reach 100 points, which reports the score-100
		// achievement as complete.
		PlayFor(120, () => Score >= 100);
		Assert.True(Logged("Social: achievement ACHIEVEMENT_ID_SCORE_100 at 100%"));
	}

	[Fact]
	public void Share_SendsTheScoreWithTheLinkAndImageOfTheWebServer()
	{
		NewPhone();
		// The loop polls for share.png in the data folder 500 times at 10 ms, so at most 5
		// seconds, and ends early once the file exists, before the share click that names it.
		for(int i = 0; i < 500 && !File.Exists(Path.Combine(dataPath, "share.png")); ++i)
			Thread.Sleep(10);
		Do("click OnShareButton");
		// The score shared is 0, since no round has been played on this phone.
		Assert.True(Logged("I've just scored 0 points in Bouncy Kingdom!"));
		Assert.True(Logged("https://play.google.com/store/apps/details?id=com.dalsavex.BouncyKingdom\" with the image '" + dataPath));
	}

	/// <summary>
	/// The back key leaves the character screen for the main menu, but in a round it opens the exit
	/// dialog and pauses: the ball stays in place for a second, then moves again once cancel is
	/// clicked.
	/// </summary>
	[Fact]
	public void BackKeyAndPause_AskToQuitAndPauseTheRound_CancelResumes_OkQuits_OtherScreensAreLeft()
	{
		Game game = NewPhone();
		Do("click OnCharacterSelectionButton", "key escape");
		Assert.Equal(Game.GameState.MAIN_MENU, game.gameState);

		Do("click OnRestartButton", "wait 1", "key escape");
		Assert.True(Playing("in", "CanvasExit"));
		Vector3 ball = GameObject.Find("Ball(Clone)").transform.position;
		Do("wait 1");
		Assert.Equal(ball, GameObject.Find("Ball(Clone)").transform.position);
		Do("click OnExitConfirmationCancel", "wait 0.1");
		Assert.True(Playing("out", "CanvasExit"));
		Assert.NotEqual(ball, GameObject.Find("Ball(Clone)").transform.position);

		// An app pause opens the same dialog, and OK asks the engine to quit.
		Do("pause");
		Assert.True(Playing("in", "CanvasExit"));
		Do("click OnExitConfirmationOk");
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void Links_MoreGamesOpenTheirPages()
	{
		NewPhone();
		Do("click OnKongregateMoreGamesButton", "click OnMoreHBGamesButton");
		Assert.True(Logged("panel opened on 'more_games'"));
		Assert.True(Logged("opens https://play.google.com/store/apps/developer?id=DalsaVex"));
	}

	/// <summary>
	/// An old save with LAST_CHAR 4 keeps the characters up to that one unlocked: four steps on
	/// from where the screen opens reach Jester, selectable, and the next one is for sale; with
	/// those unlocked, the box costs 350.
	/// </summary>
	[Fact]
	public void SavedData_AnOldVersionPlayerKeepsCharactersUpToTheLast_ResetClearsProgress()
	{
		NewPhone(() =>
		{
			Save("MAX_SCORE", 50, "SEC_CODE_MAX_SCORE");
			Save("LAST_CHAR", 4, "SEC_CODE_LAST_CHAR");
		});
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionNextButton", "click OnCharacterSelectionNextButton");
		Assert.Equal("Jester", Text(CHARACTER + "Name"));
		Assert.Equal("SELECT", Text(CHARACTER + "ConfirmButton/Text"));
		Do("click OnCharacterSelectionNextButton");
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));
		Assert.Equal("350", Text("CanvasCharacter/Gacha/Cost"));

		// ResetAndDeleteData clears the best and the unlocks: after a round played out untouched
		// and skipped, the best reads 0 and the box is back to 100, and both still hold after a
		// Restart.
		Do("click ResetAndDeleteData", "click OnExitCharacterSelectionButton");
		Do("click OnRestartButton", "wait 11", "click OnSkipContinueButton", "wait 0.1", "click OnCharacterSelectionButton");
		Assert.Equal("0", Text(MENU + "GameScore/highest"));
		Assert.Equal("100", Text("CanvasCharacter/Gacha/Cost"));
		Restart();
		Assert.Equal("0", Text(MENU + "GameScore/highest"));
		Do("click OnCharacterSelectionButton", "click OnCharacterSelectionNextButton");
		Assert.Equal("BUY US$ 0.99", Text(CHARACTER + "ConfirmButton/Text"));
		Assert.Equal("100", Text("CanvasCharacter/Gacha/Cost"));
	}
}

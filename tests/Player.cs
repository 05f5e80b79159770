// Drives the game as example/ loads it, the way a player does: typed commands, and a hand that taps
// the ball up towards what it aims at. Any exception the game logs fails the test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.dalsavex.flappyrings;
using FyberPlugin;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Player
{
	public static List<string> log = new List<string>();
	public static string dataPath;
	public static string exception;

	static Player()
	{
		// The game's console output is dropped. What the tests check comes through the log handler
		// below.
		Console.SetOut(TextWriter.Null);
		Application.logMessageReceived += (text, stack, type) =>
		{
			// Messages can come from other threads while a test sleeps, so every read and write of
			// log takes this lock.
			lock(log)
				log.Add(text);
			// Only the last exception is kept. Do fails on it.
			if(type == LogType.Exception)
				exception = text + stack;
		};
	}

	// a new phone, with the services as they are at install and what before saves
	public static Game NewPhone(Action before = null)
	{
		// These services are static and shared by all tests, so each new phone sets them back to
		// their install state.
		CustomActivity.paid = false;
		CustomActivity.price = "US$0.99";
		CustomActivity.otherMusicPlaying = false;
		CustomActivity.consumeAllPurchases();
		KongregateAPI.guest = true;
		KongregateAPI.verdict = "INVALID";
		Fyber.adsAvailable = true;
		PlayGamesPlatform.Instance.SignOut();
		return Reinstall(before);
	}

	// the game installed anew: no saved data but what before saves
	public static Game Reinstall(Action before = null)
	{
		// A new directory each time, so nothing saved by an earlier test or install is seen, and
		// crash files are found by a single search.
		dataPath = Path.Combine(Path.GetTempPath(), "bk-tests", Guid.NewGuid().ToString("N"));
		Application.persistentDataPath = dataPath;
		// before runs after the path is set and before the game loads, so what it saves belongs to
		// this install.
		if(before != null)
			before();
		return Restart();
	}

	// saved data, with the game's own check code
	public static void Save(string key, int value, string secKey)
	{
		// The game's own SaveData writes the check code it later verifies.
		typeof(Game).GetMethod("SaveData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { key, value, secKey });
	}

	// those characters unlocked, the last one in use
	public static void Unlock(params Game.Characters[] characters)
	{
		// Bit 1 is always set. A character numbered k sets bit k + 1, so character 3 gives 2 | 16
		// = 18. At least one character must be given, or the last-used lookup throws.
		int mask = 2;
		foreach(Game.Characters c in characters)
			mask |= 1 << ((int)c + 1);
		Save("CAFEBABE", mask, "BABECAFE");
		Save("LAST_USED_CHARACTER", (int)characters[characters.Length - 1], "LAST_USED_CHARACTER_SEC_CODE");
	}

	// the app started again on the same phone
	public static Game Restart()
	{
		lock(log)
			log.Clear();
		exception = null;
		Game game = Program.Load(dataPath, 7);
		Do("wait 1.5");
		return game;
	}

	public static void Do(params string[] commands)
	{
		foreach(string command in commands)
		{
			Program.Execute(command);
			// The run stops at the first command after which an exception was logged, and that
			// exception is the message.
			Assert.True(exception == null, exception);
		}
	}

	public static bool Logged(string text)
	{
		lock(log)
			return log.Any(l => l.Contains(text));
	}

	public static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	public static bool Shown(string path)
	{
		return GameObject.Find(path).activeInHierarchy;
	}

	public static bool Playing(string state, string path)
	{
		return GameObject.Find(path).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
	}

	public static int Score
	{
		get { return int.Parse(Text("GameplayCanvas/GameScore/score")); }
	}

	public static int Coins
	{
		get { return int.Parse(Text("CoinsCanvas/bg/Text")); }
	}

	// the objects of that prefab in play
	public static List<Transform> InPlay(string prefab)
	{
		// Only root objects count, and those at a height of 1000 or more are not counted.
		return SceneManager.GetActiveScene().GetRootGameObjects()
			.Where(go => go.name == prefab + "(Clone)" && go.activeSelf && go.transform.position.y < 1000f)
			.Select(go => go.transform).ToList();
	}

	public static void WaitFor(float seconds, Func<bool> done)
	{
		// One frame is 0.0167 seconds, so each second allows 60 frames.
		for(int frame = 0; frame < seconds * 60f && !done(); ++frame)
			Do("wait 0.0167");
	}

	// how far the ball runs before it passes x, walls at 6.3
	static float Ahead(float ballX, float dir, float x)
	{
		float d = (x - ballX) * dir;
		// dir is the ball's facing, 1 or -1. From x 2 facing 1, a target at x 4 is 2 ahead. One at
		// x -1 is behind, so the run goes to the wall and back: (6.3 - 2) + (6.3 + 1) = 11.6.
		return d >= 0f ? d : (6.3f - ballX * dir) + (6.3f - x * dir);
	}

	// taps the ball up to the height of the nearest of what it aims at, frame by frame, until done or the time is out
	public static void PlayFor(float seconds, Func<bool> done = null, params string[] aims)
	{
		Transform ball = GameObject.Find("Ball(Clone)").transform;
		float prevY = ball.position.y;
		for(int frame = 0; frame < seconds * 60f && (done == null || !done()); ++frame)
		{
			float dir = ball.localScale.x;
			// With nothing in play the target is null and the frame is only waited.
			Transform target = (aims.Length == 0 ? new[] { "Ring" } : aims).SelectMany(InPlay).OrderBy(t => Ahead(ball.position.x, dir, t.position.x)).FirstOrDefault();
			bool falling = ball.position.y < prevY;
			prevY = ball.position.y;
			// Taps only while falling and more than 0.3 below the target, so the ball is not
			// driven over it.
			Do(target != null && falling && ball.position.y < target.position.y - 0.3f ? "tap" : "wait 0.0167");
		}
	}
}

// The host: does Unity's part for Bouncy Kingdom with the engine stand-in. It loads the scene,
// runs its frames and turns typed commands, one a line, into touches, keys and UI events.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using com.dalsavex.flappyrings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// One Engine.Step is counted as one frame when turning seconds into steps: "wait 1.5" gives
	/// Mathf.RoundToInt(1.5 * 60) = 90 steps.
	/// </summary>
	const int FRAMES_PER_SECOND = 60;

	/// <summary>
	/// Names of spawned clones that PrintScreen leaves out of its list of objects in play.
	/// </summary>
	static readonly string[] EFFECTS = { "JumpFX(Clone)", "RingFX(Clone)", "ExplosionMobile(Clone)", "Ragdoll(Clone)" };

	// the methods of Game that the scene's buttons call
	static readonly string[] BUTTONS =
	{
		"OnRestartButton", "OnContinueButton", "OnSkipContinueButton",
		"OnCharacterSelectionButton", "OnCharacterSelectionNextButton", "OnCharacterSelectionPrevButton",
		"OnCharacterSelectionConfirmButton", "OnExitCharacterSelectionButton", "OnGachaBoxButton", "OnStoreFreeCoins",
		"OnNoMoreFreeCoins", "OnRestoreButton", "OnKongregateButton", "OnKongregateMoreGamesButton",
		"OnMoreHBGamesButton", "OnLeaderboardButton", "OnAchievementButton", "OnShareButton", "OnRateAppButton",
		"OnLaterRateAppButton", "OnCancelRateButton", "OnExitConfirmationOk", "OnExitConfirmationCancel",
		"OnShowHideTabButton", "ResetAndDeleteData"
	};

	/// <summary>
	/// The Game built by the latest Load. Click invokes button methods on it, and the star
	/// listeners read this field when they fire.
	/// </summary>
	static Game game;

	//---------------------------
	public static int Main(string[] args)
	{
		// This default folder is used unless "--data" names another.
		string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BouncyKingdom");
		// Each run gets a different seed unless "--seed" fixes one. Load passes it to
		// Random.InitState.
		int seed = Environment.TickCount;
		// Options are read in pairs, and unknown names are skipped along with their value. A
		// trailing name with no value is ignored: "--seed 7 --data" sets the seed to 7 and keeps
		// the default folder. A seed that is not an integer makes int.Parse throw.
		for(int i = 0; i + 1 < args.Length; i += 2)
		{
			if(args[i] == "--data")
				dataPath = args[i + 1];
			else if(args[i] == "--seed")
				seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
		}

		Load(dataPath, seed);
		string line;
		// The quit flag is checked before each read. After a "quit" command no further line is
		// read, and the loop also ends at the end of input.
		while(!Engine.quitRequested && (line = Console.ReadLine()) != null)
			Execute(line);
		return 0;
	}

	//---------------------------
	// the game's scene with its inspector values, then its first frame
	public static Game Load(string dataPath, int seed)
	{
		Engine.Reset();
		UnityEngine.Random.InitState(seed);
		Directory.CreateDirectory(dataPath);
		// PlayerPrefs reloads whenever its file path changes, so its next read comes from this
		// folder.
		Application.persistentDataPath = dataPath;
		Application.bundleIdentifier = "com.dalsavex.BouncyKingdom";

		GameObject camera = new GameObject("Main Camera");
		// The MainCamera tag lets Camera.main find this camera; PrintScreen reads the audio
		// sources under it.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographicSize = 10f;

		GameObject holder = new GameObject("Game");
		// The holder stays inactive while its components are added and their fields filled. As in
		// Unity, Awake is deferred until SetActive(true) below, so the game starts with these
		// values in place.
		holder.SetActive(false);
		holder.AddComponent<MonetizationWrapper>();
		MusicManager music = holder.AddComponent<MusicManager>();
		SoundManager sound = holder.AddComponent<SoundManager>();
		game = holder.AddComponent<Game>();

		music.volume = 0.8f;
		music.intro = Clip("intro", 8f);
		music.chuncks = new AudioClip[] { Clip("chunk1", 4f), Clip("chunk2", 4f), Clip("chunk3", 4f) };
		// The array has one slot per field of SoundIDs, and each field's int value is used as its
		// index. The values must therefore run from 0 to count - 1, or the store goes out of
		// range.
		FieldInfo[] soundIds = typeof(SoundIDs).GetFields();
		sound.sounds = new AudioClip[soundIds.Length];
		foreach(FieldInfo id in soundIds)
			sound.sounds[(int)id.GetValue(null)] = Clip(id.Name, 0.5f);

		game.speedX = 4f;
		game.userImpulse = 9f;
		game.gravity = 18f;
		game.playerRadius = 0.5f;

		// characterOrder holds every Characters value in enum order. charactersConfig is indexed
		// by (int)c, so the enum values must also run from 0 upward with no gaps.
		game.characterOrder = (Game.Characters[])Enum.GetValues(typeof(Game.Characters));
		game.charactersConfig = new Game.CharacterParts[game.characterOrder.Length];
		foreach(Game.Characters c in game.characterOrder)
		{
			Game.CharacterParts parts = new Game.CharacterParts();
			parts.id = c;
			parts.skillList = Skills(c);
			// Characters kept out of the gacha box get a probability of 0, all others 1.
			parts.gachaProbabilities = FromGacha(c) ? 1f : 0f;
			game.charactersConfig[(int)c] = parts;
		}

		game.removeAllRingsInterval = 8f;
		game.resetAllRingsInterval = 8f;
		game.freezeAllRingsInterval = 8f;
		game.nearDeathExtendedTime = 1f;
		game.magnetAttractionSpeed = 3f;
		game.magnetSqrMinDistante = 9f;
		game.coinMagnetAttractionSpeed = 5f;
		game.coinMagnetSqrMinDistante = 16f;
		game.enemyRepelSpeed = 6f;
		game.enemyRepelSqrMinDistante = 9f;
		game.timeForCombo = 3f;
		game.enemyFreezeSqrMinDistante = 16f;
		game.tutorialTimes = 3;

		game.timeForLose = 6f;
		game.step = 0.05f;
		game.timeForRings = 2f;
		game.segmentCount = 4;
		game.minTimeForRings = 1f;
		game.ringMaxSize = 2f;
		game.ringMinSize = 1f;
		game.nearDeathTime = 1.5f;
		game.spawnRingDimension = new Vector2(8f, 10f);
		game.wakeAnimationTime = 0.5f;
		game.wakeAnimationSpeed = 1f;
		game.minXSeparation = 1f;

		game.countForCoins = 3;
		game.repeatingCoin = 2;
		game.coinTime = 6f;
		game.timeForDissapearing = 0.5f;
		game.coinMultiplierValues = new int[] { 15, 30, 60, 100 };

		game.countForEnemy = 10;
		game.repeatingEnemy = 4;
		game.enemySpeed = 3f;
		game.enemyRadius = 1f;

		game.idleClip = Clip("idle", 10f);
		game.idleVolume = 0.5f;

		game.freezingTime = 5f;
		game.countForPowerUp = 10;
		game.powerUpInterval = 6;
		game.enableTime = 5f;

		game.adsInterval = 3;
		game.moreAppsInterval = 5;
		game.timeForContinue = 5f;

		// Place and Animators look up objects already in the scene by path. These four positions
		// bound the stage to x from -6.3 to 6.3 and y from -8.5 to 8.5.
		game.leftLimit = Place("Stage/LeftLimit", -6.3f, 0f);
		game.rightLimit = Place("Stage/RightLimit", 6.3f, 0f);
		game.bottomLimit = Place("Stage/BottomLimit", 0f, -8.5f);
		game.ceilingLimit = Place("Stage/CeilingLimit", 0f, 8.5f);
		// Each wall expects children named "0" to "count - 1"; LeftWall has 0 to 6.
		game.leftWall = Animators("Stage/LeftWall", 7);
		game.rightWall = Animators("Stage/RightWall", 7);
		game.floor = Animators("Stage/Floor", 4);
		game.ceiling = Animators("Stage/Ceiling", 5);
		game.cannonAnimator = GameObject.Find("Stage/Cannon").GetComponent<Animator>();

		// The array has one more price than there are characters, rising by 50 each: 100, 150, 200
		// and so on.
		game.gachaPrices = new int[game.characterOrder.Length + 1];
		for(int i = 0; i < game.gachaPrices.Length; ++i)
			game.gachaPrices[i] = 100 + 50 * i;

		// Wire ignores the toggle's new value and simply calls the method whenever the value
		// changes.
		Wire("MenuCanvas/MainMenu/Tab/SoundOnOffToggle", game.OnSoundOnOffButton);
		Wire("MenuCanvas/MainMenu/Tab/Login", game.OnLogInButton);
		for(int star = 1; star <= 5; ++star)
		{
			// C# shares a for loop's variable across iterations. Without this copy, every star's
			// lambda would read star after the loop ends (6) and pass 5. With it, star 3 passes 2.
			int idx = star - 1;
			Wire("MenuCanvas/RateThisApp/container/stars/star" + star, () => game.OnStarButton(idx));
		}

		holder.SetActive(true);
		// The first frame is stepped inside Load, so the game has started before any command is
		// read.
		Engine.Step();
		return game;
	}

	/// <summary>
	/// Each listed character has one skill, except KONGBOT, which has two; any other value gets an
	/// empty list.
	/// </summary>
	static Game.Skills[] Skills(Game.Characters c)
	{
		switch(c)
		{
			case Game.Characters.KNIGHT: return new Game.Skills[] { Game.Skills.RESIST_1_EXPLOTION };
			case Game.Characters.QUEEN: return new Game.Skills[] { Game.Skills.REMOVE_RING_BY_TIME };
			case Game.Characters.WIZARD: return new Game.Skills[] { Game.Skills.FREEZE_RINGS_BY_TIME };
			case Game.Characters.JESTER: return new Game.Skills[] { Game.Skills.COMBO_BY_TIME };
			case Game.Characters.PEASANT: return new Game.Skills[] { Game.Skills.DOUBLE_COINS };
			case Game.Characters.ASTRONAUT: return new Game.Skills[] { Game.Skills.ZERO_GRAVITY };
			case Game.Characters.ALIEN: return new Game.Skills[] { Game.Skills.RING_MAGNET };
			case Game.Characters.WITCH: return new Game.Skills[] { Game.Skills.RESET_RINGS_BY_TIME };
			case Game.Characters.VIKING: return new Game.Skills[] { Game.Skills.RESIST_3_EXPLOTIONS };
			case Game.Characters.YETI: return new Game.Skills[] { Game.Skills.FREEZE_ENEMIES_AT_SIGHT };
			case Game.Characters.ROBOT: return new Game.Skills[] { Game.Skills.RANDOM_POWER_UP_BY_RING_COUNT };
			case Game.Characters.COWBOY: return new Game.Skills[] { Game.Skills.COIN_MAGNET };
			case Game.Characters.AMAZON: return new Game.Skills[] { Game.Skills.MORE_JUMP_IMPULSE };
			case Game.Characters.ELVIS: return new Game.Skills[] { Game.Skills.NICK_OF_TIME_EXTENDED };
			case Game.Characters.DRACULA: return new Game.Skills[] { Game.Skills.REPEL_ENEMY };
			case Game.Characters.FUGITIVE: return new Game.Skills[] { Game.Skills.INCREASE_POWER_UP_RATE };
			case Game.Characters.GUARD: return new Game.Skills[] { Game.Skills.RESIST_ENEMY };
			case Game.Characters.CLEOPATRA: return new Game.Skills[] { Game.Skills.EXTRA_REBOUND_AT_FLOOR };
			case Game.Characters.KONGBOT: return new Game.Skills[] { Game.Skills.MORE_GRAVITY, Game.Skills.LESS_JUMP_IMPULSE };
			default: return new Game.Skills[0];
		}
	}

	// bought only, or Kongregate's: not from the gacha box
	static bool FromGacha(Game.Characters c)
	{
		return c != Game.Characters.DRACULA && c != Game.Characters.ELVIS && c != Game.Characters.PEASANT && c != Game.Characters.ROBOT && c != Game.Characters.KONGBOT;
	}

	static AudioClip Clip(string name, float seconds)
	{
		// Clips are mono at 44100 Hz with seconds × 44100 samples, so 0.5 s gives 22050 samples.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	static Transform Place(string path, float x, float y)
	{
		Transform t = GameObject.Find(path).transform;
		t.position = new Vector3(x, y, 0f);
		return t;
	}

	static Animator[] Animators(string path, int count)
	{
		Animator[] animators = new Animator[count];
		for(int i = 0; i < count; ++i)
			animators[i] = GameObject.Find(path + "/" + i).GetComponent<Animator>();
		return animators;
	}

	static void Wire(string path, Action call)
	{
		GameObject.Find(path).GetComponent<Toggle>().onValueChanged.AddListener(isOn => call());
	}

	//---------------------------
	public static void Execute(string line)
	{
		// Words are split on spaces with empty entries dropped: "  wait   2 " becomes ["wait",
		// "2"]. Only the first two words are used.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string arg = words.Length > 1 ? words[1] : null;
		float number;
		// An empty or all-space line maps to the empty case and does nothing.
		switch(words.Length == 0 ? string.Empty : words[0])
		{
			case "tap":
				// A tap presses at the screen centre (360, 640 at the default 720×1280) for one
				// frame, then releases on a second frame.
				Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
				Input.mouseHeld = true;
				Engine.Step();
				Input.mouseHeld = false;
				Engine.Step();
				break;
			case "key":
				// Any argument other than "escape" still steps one frame with no key.
				if(arg == "escape")
					Input.keyDown = KeyCode.Escape;
				Engine.Step();
				break;
			case "click":
				Click(arg);
				break;
			case "toggle":
				Toggle toggle;
				if(arg == null || !GameObject.Find(arg).TryGetComponent(out toggle))
				{
					Console.WriteLine("There is no toggle " + arg);
					break;
				}
				// In Unity, setting isOn to a new value fires onValueChanged, which includes the
				// listeners Wire added. No frame is stepped here.
				toggle.isOn = !toggle.isOn;
				break;
			case "drag":
				// Numbers are read with the invariant culture, and thousands separators are
				// allowed: "1,000" gives 1000. An unreadable number prints the help text.
				if(!float.TryParse(arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
					goto default;
				Drag(number);
				break;
			case "wait":
				if(!float.TryParse(arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
					goto default;
				// Short waits can round to zero steps: "wait 0.005" gives RoundToInt(0.3) = 0. A
				// quit raised during the wait stops the loop early.
				for(int frames = Mathf.RoundToInt(number * FRAMES_PER_SECOND); frames > 0 && !Engine.quitRequested; --frames)
					Engine.Step();
				break;
			case "pause":
				// Pause and resume step no frame; the next stepping command shows their effect.
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				break;
			case "music":
				if(arg == "on" || arg == "off")
					CustomActivity.otherMusicPlaying = arg == "on";
				break;
			case "screen":
				PrintScreen();
				break;
			case "quit":
				Application.Quit();
				break;
			case "":
				break;
			default:
				Console.WriteLine("commands: tap | key escape | click <button method> | toggle <scene path> | drag <pixels> | wait <seconds> | pause | resume | music on|off | screen | quit");
				break;
		}
	}

	// a UI button of the scene calling its method of Game
	static void Click(string method)
	{
		if(Array.IndexOf(BUTTONS, method) < 0)
		{
			Console.WriteLine("There is no button " + method);
			return;
		}
		try
		{
			// An exception thrown by the game method arrives wrapped in TargetInvocationException.
			// It is unwrapped and logged so the host keeps reading commands. No frame is stepped.
			typeof(Game).GetMethod(method, Type.EmptyTypes).Invoke(game, null);
		}
		catch(TargetInvocationException e)
		{
			Debug.LogException(e.InnerException);
		}
	}

	// a swipe from the centre of the screen, over some frames
	static void Drag(float pixels)
	{
		// The drag uses FRAMES + 1 held positions, moving pixels × i / 10 to the right, then one
		// release frame. "drag 200" moves x through 360, 380 and on up to 560; a negative value
		// drags left.
		const int FRAMES = 10;
		Vector3 start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		Input.mouseHeld = true;
		for(int i = 0; i <= FRAMES; ++i)
		{
			Input.mousePosition = start + Vector3.right * pixels * i / FRAMES;
			Engine.Step();
		}
		Input.mouseHeld = false;
		Engine.Step();
	}

	//---------------------------
	// stands in for the renderer: the objects in play and the texts on the screens that show
	static void PrintScreen()
	{
		// Only active roots are listed. Roots whose names lack "(Clone)" are walked as UI trees.
		// Clones are printed with their position, except those at y ≥ 1000 and those named in
		// EFFECTS.
		foreach(GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
		{
			if(!root.activeSelf)
				continue;
			if(!root.name.EndsWith("(Clone)"))
				PrintUI(root.transform, root.name, 0);
			else if(root.transform.position.y < 1000f && Array.IndexOf(EFFECTS, root.name) < 0)
				Console.WriteLine(root.name.Replace("(Clone)", string.Empty) + " at " + root.transform.position);
		}
		// The audio line gives the listener volume, then the clip of each source under the main
		// camera that is playing.
		StringBuilder audio = new StringBuilder("audio: volume ").Append(AudioListener.volume);
		foreach(AudioSource source in Camera.main.GetComponentsInChildren<AudioSource>())
		{
			if(source.isPlaying)
				audio.Append(", playing ").Append(source.clip.name);
		}
		Console.WriteLine(audio);
	}

	static void PrintUI(Transform t, string path, int depth)
	{
		GameObject go = t.gameObject;
		Animator animator;
		// The check returns before recursing, so a skipped object hides all its children as well.
		if(!go.activeSelf || go.TryGetComponent(out animator) && IsHidden(animator.GetCurrentAnimatorStateInfo(0), depth))
			return;
		Text text;
		// A label is printed only if its Text component is enabled and its string is not empty.
		if(go.TryGetComponent(out text) && text.enabled && text.text.Length > 0)
			Console.WriteLine(path + ": " + text.text);
		Toggle toggle;
		if(go.TryGetComponent(out toggle))
			Console.WriteLine(path + ": " + (toggle.isOn ? "on" : "off"));
		Button button;
		if(go.TryGetComponent(out button) && !button.interactable)
			Console.WriteLine(path + ": disabled");
		Image image;
		// A partial fill is printed as a percentage: a fillAmount of 0.426 prints 43%.
		if(go.TryGetComponent(out image) && image.fillAmount < 1f)
			Console.WriteLine(path + ": " + Mathf.RoundToInt(image.fillAmount * 100f) + "%");
		for(int i = 0; i < t.childCount; ++i)
			PrintUI(t.GetChild(i), path + "/" + t.GetChild(i).name, depth + 1);
	}

	// the states in which a screen, popup or label is off the screen; a popup waits in idle, or unplayed
	static bool IsHidden(AnimatorStateInfo state, int depth)
	{
		// The states out, revive_out and off hide an object at any depth. The idle check applies
		// only at depth 0 and 1, the root and its direct children, so deeper objects in those
		// states still print.
		return state.IsName("out") || state.IsName("revive_out") || state.IsName("off") || (depth <= 1 && (state.IsName("idle") || state.IsName(string.Empty)));
	}
}

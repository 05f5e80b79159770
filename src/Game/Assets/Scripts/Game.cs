/*
 * Runs the whole bouncing-ball game as one Unity component: a tapped character bounces between
 * walls, floor and ceiling, and must touch timed rings before they explode while it avoids enemies
 * and picks up coins and power ups. Start loads prefabs, builds object pools, reads saved progress
 * through LoadData and shows the title screen; Update then drives input, movement, entity
 * lifetimes, spawning, collisions and per-character skills every frame, with most gameplay gated
 * by isRoundOver. A round ends through EndRound, which leads after a delay either to the continue
 * screen, where a rewarded video ends in OnReviveVideoEnd and Restart, or to GameOver and the
 * title. Around that loop sit character selection, a coin-paid gacha unlock, a rate-app prompt,
 * login and leaderboard calls, and analytics events sent through the Kongregate API, all sharing
 * the fields declared at the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using Kongregate;
using UnityEngine.EventSystems;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Inspector configuration for one character. The code reads it as
	/// charactersConfig[(int)characterOrder[i]], so the array must be laid out in Characters enum
	/// order, not in carousel order.
	/// </summary>
	[System.Serializable]
	public class CharacterParts
	{
		public Characters id;
		public Sprite body;
		public Sprite head;
		public Sprite hat;
		public Sprite arm;
		public Sprite leg;
		public Sprite cape;
		public Sprite preview;
		public Skills[] skillList;
		/// <summary>
		/// Weight used by OnGachaBoxButton through RoulleteWheelSelection. A value of zero keeps
		/// the character out of the gacha draw, makes its locked slot play "locked_premium", and
		/// makes IsAllCharacterUnlocked ignore it.
		/// </summary>
		public float gachaProbabilities;
		/// <summary>
		/// Bitwise OR of every entry in skillList, rebuilt by CreateSkillMasks during Start so
		/// HasSkill can test a skill with a single AND.
		/// </summary>
		[HideInInspector]
		public int skillMask;
	}

	/// <summary>
	/// One entry of disableQueue: a UI screen root that UpdatePreviousScreens deactivates once
	/// timer runs out.
	/// </summary>
	struct ScreenTimer
	{
	    public GameObject screenParent;
		public float timer;
	}

	/// <summary>
	/// Pooled state of one ring. A ring passes through three phases in Update: growing in while
	/// easing is set, live while its time counts down, and shrinking out once mustDissapear is set,
	/// after which it goes back to ringPool.
	/// </summary>
	class Ring
	{
		public BoxCollider collider;
		public Transform transform;
		/// <summary>
		/// Seconds left before the ring explodes; set to tempTimeToLose on spawn, reset and freeze.
		/// </summary>
		public float time;
		public bool mustDissapear;
		public float timeForDissapear;
		public float speed;
		public Animator animator;
		public SpriteRenderer spriteFore;
		public SpriteRenderer spriteBack;
		public SpriteRenderer spriteForeFrozen;
		public SpriteRenderer spriteBackFrozen;
		public SpriteRenderer spriteBackShine1;
		public SpriteRenderer spriteBackShine2;
		public SpriteRenderer spriteForeShine1;
		public SpriteRenderer spriteForeShine2;
		public Animator animatorForeFrozen;
		public Animator animatorBackFrozen;
		/// <summary>
		/// Warning stage, raised by one each time reduceTimer runs out: 2 plays "slow", 3 plays
		/// "fast" and attaches a warning marker, and the stage also picks how fast the ring
		/// wobbles.
		/// </summary>
		public int step;
		/// <summary>
		/// Countdown to the next step increase, restarted at timeForReduce each time it passes
		/// zero.
		/// </summary>
		public float reduceTimer;
		/// <summary>
		/// True while the ring grows in from zero scale; easingTime runs from 0 up to
		/// wakeAnimationTime while growing and back down to 0 while shrinking out.
		/// </summary>
		public bool easing;
		public float easingTime;
		/// <summary>
		/// Height scale reached at the end of the grow-in; the live wobble oscillates around this
		/// value.
		/// </summary>
		public float prevY;
		public float prevX;
		/// <summary>
		/// Index into ringSlots and ringXPos that this ring occupies; -1 once the ring has been
		/// freed, so the slot can be handed to a new ring.
		/// </summary>
		public int ringSlot;
	}

	/// <summary>
	/// Pooled state of one enemy that crosses the stage horizontally from one side to the other.
	/// </summary>
	class Enemy
	{
		public Transform transform;
		public Animator animator;
		public float speed;
		/// <summary>
		/// Point just outside the opposite stage limit; once the enemy comes within one unit of it,
		/// it is returned to enemyPool.
		/// </summary>
		public Vector3 targetPoint;
		public Vector3 direction;
		public bool dead;
		/// <summary>
		/// Set the first time FREEZE_ENEMIES_AT_SIGHT freezes this enemy so the skill freezes each
		/// spawned enemy only once.
		/// </summary>
		public bool freezed;
		/// <summary>
		/// Seconds of frozen state left; a value above zero stops normal movement, and spawns start
		/// it at -1 so a new enemy is not frozen.
		/// </summary>
		public float freezeTimer;
		/// <summary>
		/// Random drift applied while frozen; it decays each frame and is re-rolled when it becomes
		/// small, giving a shaking effect.
		/// </summary>
		public Vector3 freezeDir;
		/// <summary>
		/// Set after the enemy has hit the player without protection; from then on it no longer
		/// collides with the player and is pushed away by the repel logic.
		/// </summary>
		public bool avoidCharacter;
	}

	/// <summary>
	/// Pooled state of a collectible coin; time counts down the coin's visible life and
	/// dissapearTime covers its "coin_out" animation before it returns to coinPool.
	/// </summary>
	class Coin
	{
		public Transform transform;
		public Animator animator;
		public Collider collider;
		public MeshRenderer renderer;
		public float time;
		public bool mustDissapear;
		public bool dead;
		public float dissapearTime;
	}

	/// <summary>
	/// Pooled power-up pickup. Each of the three power-up types has its own pool, and the pool
	/// field remembers which one the object came from so removal returns it to the right pool.
	/// </summary>
	class PowerUp
	{
		public Transform transform;
		public Animator animator;
		public Type type;
		/// <summary>
		/// While active, the seconds before the pickup expires (enableTime); after a grab or expiry
		/// it is reused as a 1.5 second wait for the "grab" or "out" animation to finish.
		/// </summary>
		public float timer;
		public float radius;
		/// <summary>
		/// Static effect method wired by the matching Create function and invoked with this Game
		/// instance when the player touches the pickup.
		/// </summary>
		public PowerUpCallback callback;
		public bool active;
		public Pool<PowerUp> pool;

		public delegate void PowerUpCallback(Game game);

		/// <summary>
		/// LEN is the count of real types and is used as the exclusive upper bound for random
		/// picks; the values 0 to 2 also match ICON_REMOVE_IDX, ICON_RESET_IDX and ICON_FREEZE_IDX,
		/// which EnableSkillIcon relies on.
		/// </summary>
		public enum Type
		{
			REMOVE_RINGS,
			RESET_RINGS,
			FREEZE_RINGS,
			LEN
		}
	}

	/// <summary>
	/// Pooled warning marker that follows a ring in its last warning stage; target is cleared and
	/// mustDissapear set when the ring is taken or all warnings are dismissed.
	/// </summary>
	class Warning
	{
		public Transform transform;
		public Transform target;
		public Animator animator;
		public float time;
		public bool mustDissapear;
	}

	/// <summary>
	/// Pooled particle burst played when a ring, coin or power up is collected; timer is its
	/// remaining life of two seconds.
	/// </summary>
	class RingFX
	{
		public Transform transform;
		public ParticleSystem[] particles;
		public float timer;
	}

	/// <summary>
	/// World-space edges of the play area, copied from the four limit transforms by
	/// UpdateStageLimits.
	/// </summary>
	struct Limit
	{
		public float left;
		public float right;
		public float up;
		public float down;
	}

	/// <summary>
	/// Each value doubles as an index into charactersConfig, CharactersStringIDs, nameIds and
	/// descriptionIds, and value + 1 is the bit used in unlockedChars; for example KONGBOT (19) is
	/// stored as bit 20.
	/// </summary>
	public enum Characters
	{
		KING,
		KNIGHT,
		QUEEN,
		WIZARD,
		JESTER,
		PEASANT,
		ASTRONAUT,
		ALIEN,
		WITCH,
		VIKING,
		YETI,
		ROBOT,
		COWBOY,
		AMAZON,
		ELVIS,
		DRACULA,
		FUGITIVE,
		GUARD,
		CLEOPATRA,
		KONGBOT
	}

	/// <summary>
	/// Current UI mode; Update uses it to route the Escape key, to run the continue countdown, and
	/// to drive the character carousel.
	/// </summary>
	public enum GameState
	{
		MAIN_MENU,
		IN_GAME,
		CHARACTER_SELECTION,
		RATE_APP,
		GACHA_BOX,
		CONTINUE_SCREEN
	}

	/// <summary>
	/// One bit per skill so a character's skills fit in the int skillMask; bits 0 to 21 are used.
	/// </summary>
	public enum Skills
	{
		NONE = 0,
		REMOVE_RING_BY_TIME = 1 << 0,
		RESET_RINGS_BY_TIME = 1 << 1,
		RESIST_3_EXPLOTIONS = 1 << 2,
		RING_MAGNET = 1 << 3,
		FREEZE_RINGS_BY_TIME = 1 << 4,
		RESIST_ENEMY = 1 << 5,
		COMBO_BY_TIME = 1 << 6,
		REPEL_ENEMY = 1 << 7,
        INCREASE_POWER_UP_RATE = 1 << 8,
        NICK_OF_TIME_EXTENDED = 1 << 9,
        RESIST_1_EXPLOTION = 1 << 10,
        RANDOM_POWER_UP_BY_RING_COUNT = 1 << 11,
        MORE_JUMP_IMPULSE = 1 << 12,
        LESS_JUMP_IMPULSE = 1 << 13,
        MORE_GRAVITY = 1 << 14,
        DOUBLE_COINS = 1 << 15,
        COIN_MAGNET = 1 << 16,
        EXTRA_REBOUND_AT_FLOOR = 1 << 17,
        FREEZE_ENEMIES_AT_SIGHT = 1 << 18,
        BIGGER_RINGS = 1 << 19,
        SMALLER_RINGS = 1 << 20,
		ZERO_GRAVITY = 1 << 21
	}
	
	/// <summary>
	/// speedX and speedY form the starting velocity, userImpulse is the upward speed set by floor
	/// and enemy bounces, and gravity is subtracted from vertical speed every second.
	/// </summary>
	[Header("Player Movement Settings")]
	public float speedX;
	public float speedY;
	public float userImpulse;
	public float gravity;
	public float playerRadius;

    [Header("Characters")]
    public Characters[] characterOrder;
    public CharacterParts[] charactersConfig;
    public int unlockedCountForCharacter;

    [Header("Skills Variables")]
    public float removeAllRingsInterval;
    public float resetAllRingsInterval;
    public float freezeAllRingsInterval;
    /// <summary>
    /// Extra ring lifetime given by NICK_OF_TIME_EXTENDED, added to timeForLose in
    /// InitializeValues.
    /// </summary>
    public float nearDeathExtendedTime;
    public float magnetAttractionSpeed;
    /// <summary>
    /// The magnet, coin magnet, repel and freeze distances are squared distances, compared against
    /// sqrMagnitude to avoid square roots.
    /// </summary>
    public float magnetSqrMinDistante;
	public float coinMagnetAttractionSpeed;
	public float coinMagnetSqrMinDistante;
    public float enemyRepelSpeed;
    public float enemyRepelSqrMinDistante;
    /// <summary>
    /// Seconds a COMBO_BY_TIME combo survives after the last ring; comboTime is refilled to this
    /// value on each ring.
    /// </summary>
    public float timeForCombo;
    public float enemyFreezeSqrMinDistante;

    [Header("Tutorial Settings")]
    public int tutorialTimes;

	[Header("Rings Settings")]
	public float timeForLose;
	/// <summary>
	/// Seconds taken off the ring spawn interval after each spawn, down to minTimeForRings.
	/// </summary>
	public float step;
	public float timeForRings;
	/// <summary>
	/// Number of equal slices a ring's lifetime is cut into; each slice raises the ring's warning
	/// step by one.
	/// </summary>
	public int segmentCount;
	public float minTimeForRings;
	public float ringMaxSize;
	public float ringMinSize;
	/// <summary>
	/// A ring taken with less than this many seconds left scores a bonus point and shows the
	/// near-death text.
	/// </summary>
	public float nearDeathTime;
	/// <summary>
	/// Size of the box, centred on the origin, inside which rings, coins and power ups spawn; its
	/// width divided by minXSeparation also gives the number of ring slots.
	/// </summary>
	public Vector2 spawnRingDimension;
    public float wakeAnimationTime;
    public float wakeAnimationSpeed;
    public float ringGravity;
    /// <summary>
    /// Width of one horizontal ring slot; Start replaces zero with 0.1 so the slot count division
    /// cannot divide by zero.
    /// </summary>
    public float minXSeparation;

    [Header("Coin Settings")]
    public int countForCoins;
    public int repeatingCoin;
    public float coinTime;
    public float timeForDissapearing;
    /// <summary>
    /// Ascending score thresholds; passing each one raises coinMultiplierIdx, and each coin is then
    /// worth coinMultiplierIdx + 1.
    /// </summary>
    public int[] coinMultiplierValues;

	[Header("Enemy Settings")]
	public int countForEnemy;
	public int repeatingEnemy;
	public float enemySpeed;
	public float enemyRadius;

    [Header("Stage Settings")]
    public float collisionOffset = 0;
    public AudioClip idleClip;
    public float idleVolume;
	
	[Header("PowerUps Settings")]
	public float freezingTime;
	public int countForPowerUp;
	/// <summary>
	/// Points needed between power-up drops; InitializeValues turns it into tempPowerUpInterval.
	/// </summary>
	public int powerUpInterval;
	/// <summary>
	/// Seconds a dropped power up stays grabbable before it fades out.
	/// </summary>
	public float enableTime;
	
	[Header("Ads Config")]
	public int adsInterval; //every N user restarts a full screen video is rendered; 0 no ad.
	public int moreAppsInterval;
	/// <summary>
	/// Seconds the continue screen waits for the player; the cooldown image fill is continueTimer /
	/// timeForContinue.
	/// </summary>
	public float timeForContinue;
	
	[Header("Scene elements")]
	public Transform rightLimit;
	public Transform leftLimit;
	public Transform bottomLimit;
	public Transform ceilingLimit;

	/// <summary>
	/// Each wall animator covers WALL_HEIGHT units of height counted up from the stage bottom; the
	/// floor and ceiling arrays are tiled horizontally by FLOOR_WIDTH and CEILING_WIDTH.
	/// </summary>
	public Animator[] leftWall;
	public Animator[] rightWall;
	public Animator[] ceiling;
	public Animator[] floor;
	public Animator cannonAnimator;

	[Header("Gacha box unlock configuration")]
	public int[] gachaPrices;
	public float[] characterProbabilities;
	
	// Pools
	Pool<Coin> coinPool;
	Pool<Ring> ringPool;
	Pool<Enemy> enemyPool;
	Pool<Warning> warningPool;
	Pool<RingFX> ringFXPool;
	Pool<PowerUp> powerUpCleanPool;
	Pool<PowerUp> powerUpFreezePool;
	Pool<PowerUp> powerUpResetPool;
	
	GameObject[] uiScreens;
	/// <summary>
	/// Ring buffer of screens waiting to be deactivated after their out animation; only the entry
	/// at disableIdx counts down, one entry at a time.
	/// </summary>
	ScreenTimer[] disableQueue = new ScreenTimer[10];
	int disableIdx;
	/// <summary>
	/// Index of the screen shown before the current one, or -1 before the first screen change;
	/// EnableUIScreen keeps it active briefly.
	/// </summary>
	int prevScreenIdx = -1;
	int currentScreenIdx = -1;

	// UI - Canvas
	GameObject blackCanvas;
	GameObject blackCanvas2;
	GameObject logInGameObject;
	GameObject tutorial;

	Button gachaButton;
	/// <summary>
	/// Whether the next tab button press plays the tab's "in" animation; flipped on each press and
	/// reset when the title screen opens.
	/// </summary>
	bool showTab = true;
	[HideInInspector]
	public Button freeCoinsButton;
	GameObject exitCanvas;	
	GameObject restoreButton;

	// pop ups animators
	Animator mainMenuAnimator;
	Animator newHighScoreAnimator;
	Animator exitConfirmationAnimator;
	Animator continueAnimator;
	Animator inGameScoreAnimator;
	Animator noHandsAnimator;
	Animator nearDeathAnimator;
	Animator charSelectionAnimator;
	Animator loadingAnimator;
	[HideInInspector]
	public Animator moreCoinsAnimator;
	Animator showTabButtonAnimator;
	Animator gachaAlertAnimator;
	Animator gachaInsufficientAnimator;
	GameObject gachaSpecialOffer;
	Animator characterAlertAnimator;

	// text components
	Text scoreText;
	Text maxText;
	Text inGameMaxText;
	Text gameScoreText;
	Text noHandsText;
	Text coinCanvasText;
	Text nearDeathText;
	Text gachaPriceText;
	Text charSelectButtonText;
	Text charSelectionTitle;
	Text charSelectionDescription;
	Text moreCoinsReward;
	Text moreCoinsCloseButtonText;
	
	Text[] plusMsgsText;
	Text[] plusCoinText;

	Toggle soundOnToggle;
	Toggle logInButton;
	Image continueCooldown;

	CarrouselSelection charCarrouselSel;

	[HideInInspector]
	public GameState gameState = GameState.MAIN_MENU;

	// Rings
	float timeForReduce;
	/// <summary>
	/// While true, live rings stop counting down; freezeRingTimer ends the state after freezingTime
	/// seconds.
	/// </summary>
	bool freezeRingsActivated;
	float freezeRingTimer;
	/// <summary>
	/// Points scored since the last power-up drop, compared with tempPowerUpInterval.
	/// </summary>
	int repeatingPowerUpCounter;
	/// <summary>
	/// Countdown to the next ring spawn, restarted at ringInitialTime.
	/// </summary>
	float timer;
	
	/// <summary>
	/// State of the reset power up: rings are reset one at a time in list order, resetIdx being the
	/// next ring and resetTimer the delay before it.
	/// </summary>
	bool resetTimeActive;
	int resetIdx;
	float resetTimer;

	/// <summary>
	/// State of the remove power up: rings are removed one at a time from the front of ringList,
	/// with the delay timeForClean halving after each removal.
	/// </summary>
	bool cleanAllRings;
	float cleanTimer;
	float timeForClean;
	/// <summary>
	/// Current ring spawn interval, starting at timeForRings each round and shrinking by step per
	/// spawn.
	/// </summary>
	float ringInitialTime;
	
	/// <summary>
	/// Occupancy flag per horizontal ring slot; ringXPos holds each slot's centre x, so at most one
	/// ring sits in each column.
	/// </summary>
	bool[] ringSlots;
	float[] ringXPos;
	
	List<Ring> ringList;
	List<Enemy> enemyList;
	List<PowerUp> powerUpList;
	List<Warning> warningList;
	List<RingFX> ringFXList;
	List<Coin> coinList;

	// scene references
	GameObject ballPrefab;
	GameObject ringPrefab;
	GameObject coinPrefab;
	GameObject enemyPrefab;
	GameObject plusOnePrefab;
	GameObject plusCoinPrefab;
	GameObject freezePrefab;
	GameObject resetPrefab;
	GameObject removePrefab;
	GameObject ragdollPrefab;
	GameObject explosionPrefab;
	GameObject warningPrefab;
	GameObject ringFXPrefab;
	GameObject jumpFXPrefab;
	GameObject characterUIPrefab;
	GameObject plusMsgPrefab;
	GameObject plusCoinMsgPrefab;

	int score = 0;

	/// <summary>
	/// Static so it is shared by every Game instance; loaded from saved data in Start and raised in
	/// GameOver.
	/// </summary>
	static int maxScore;
	
	Limit stageLimits;

	/// <summary>
	/// True outside active play: at startup, after a death and on menus. It stops ring timers,
	/// spawning, collisions and skills, though movement and entity animation keep running.
	/// </summary>
	bool isRoundOver;
	int resizeCount = 0;

	/// <summary>
	/// Rings taken since the combo was last broken; each ring adds the pre-increment value as bonus
	/// points.
	/// </summary>
	int comboCount = 0;
    /// <summary>
    /// Display countdown for the floating combo text, not the combo itself.
    /// </summary>
    float comboTimer;

	/// <summary>
	/// Display countdown for the floating near-death text.
	/// </summary>
	float deathTimer;

	bool maxScoreReached;

	/// <summary>
	/// Near-death rings this round, used for an achievement at 25.
	/// </summary>
	int nearDeathCounter = 0;

    public int coinsCount;
    /// <summary>
    /// Coin total when the run started; GameOver reports the difference to analytics.
    /// </summary>
    int prevCoinCount;
    /// <summary>
    /// Running totals of coins ever spent and earned, kept by AddCoins and saved next to the coin
    /// count.
    /// </summary>
    int coinsSpent;
    int coinsEarned;

    /// <summary>
    /// The floating "+N" score texts form a fixed set reused in place; plusMsgsTime is each text's
    /// remaining display time.
    /// </summary>
    int plusMsgCount;
    Transform[] plusMsgs;
    Animator[] plusMsgAnimators;
    float[] plusMsgsTime;

    /// <summary>
    /// Runs left in which the tutorial overlay is shown, decremented in GameOver.
    /// </summary>
    int tutorialCount = 0;

    /// <summary>
    /// The floating "+N" coin texts use the same reuse scheme as the score texts.
    /// </summary>
    int plusCoinCount;
    Transform[] plusCoinMsgs;
    Animator[] plusCoinAnimators;
    float[] plusCoinTime;

    /// <summary>
    /// Cleared while a revive video is requested so the continue countdown pauses; Restart sets it
    /// again.
    /// </summary>
    bool continueTimerActive;
    float continueTimer;

    /// <summary>
    /// Points since the last coin and since the last enemy, compared against repeatingCoin and
    /// repeatingEnemy.
    /// </summary>
    int repeatingCoinCounter;
    int repeatingEnemyCounter;

    /// <summary>
    /// Square of enemyRadius, precomputed in Start for the player-enemy overlap test.
    /// </summary>
    float enemySqrRadius;

    int sessionCount = 0;

    // ragdoll
    Transform ragdoll;
    /// <summary>
    /// Every transform under the ragdoll with its starting position and rotation, captured once so
    /// InitializeValues can restore the pose each round.
    /// </summary>
    Transform[] ragdollTrans;
    Vector3[] ragdollPos;
    Quaternion[] ragdollRot;
    Rigidbody[] ragdollRBodies;

	// main character structure
    GameObject playerGO;
	Transform playerTransform;
	/// <summary>
	/// Player velocity in units per second, integrated in Update.
	/// </summary>
	Vector3 impulse;
	float direction;

	// character carrousel configuration
    int characterInUse = 0;
    /// <summary>
    /// Carousel index currently shown on the selection screen.
    /// </summary>
    int selectionIdx;
	SpriteRenderer[] characterRenders;
    List<RectTransform> uiChars;
    Animator[] uiCharAnimators;

	// available characters
	int unlockedChars;

	/// <summary>
	/// True only on the frame a jump was taken; any frame without a new press clears it.
	/// </summary>
	bool pressed;
	/// <summary>
	/// Counts the first Update frames: the first one is skipped and the second hides the black
	/// canvases.
	/// </summary>
	int executeStep = 0;
	/// <summary>
	/// Raised by SetLoginButton while it changes the toggle so that OnLogInButton returns early for
	/// calls made during that change.
	/// </summary>
	bool setLoginImage;

    MusicManager musicManager;
    SoundManager soundManager;
    ServicesWrapper services;
    [HideInInspector]
    public MonetizationWrapper monetization;

	bool mute;

    AudioSource idleSource;
    private static string output = string.Empty;
    private string playId = "no session id defined";

	private int interstitialCycle;
	private int moreAppsCycle;
    /// <summary>
    /// Saved counter driving the rate prompt: Start raises it up to RATE_APP_COUNT, each dismissal
    /// adds one, and rating sets it to DISMISS_RATE_COUNT, after which the prompt no longer
    /// appears.
    /// </summary>
    int appRated;
    bool appRateShow;

    Transform explosionTransform;
    ParticleSystem[] explosionParticles;

    float duration;

    /// <summary>
    /// Marks a player whose progress existed before the unlock system; it is set once by the
    /// migration in Start.
    /// </summary>
    bool isLegacy;
    /// <summary>
    /// Set when the run has been revived, for the end_type analytics field.
    /// </summary>
    bool gameContinued;
    bool deathByGhost;
    /// <summary>
    /// Whether this run may still use the continue screen; set on a new run, cleared after a revive
    /// or when no rewarded video is cached.
    /// </summary>
    bool canContinue = true;

    /// <summary>
    /// Running totals for the 50-ring freeze, reset and remove achievements; zeroed each round by
    /// InitializeValues.
    /// </summary>
    int ringFrozenCount;
    int ringResetCount;
    int ringRemoveCount;

    /// <summary>
    /// Ring explosions the player can take this round: 1 normally, 2 with RESIST_1_EXPLOTION, 4
    /// with RESIST_3_EXPLOTIONS.
    /// </summary>
    int lives;
    int enemyTouches;
    /// <summary>
    /// Index into gachaPrices for the next purchase, saved under GACHA_BOX_PRICE_IDX.
    /// </summary>
    int priceIdx;
    /// <summary>
    /// Scratch weights for the gacha draw, one per carousel slot; RoulleteWheelSelection normalises
    /// it in place.
    /// </summary>
    float[] tempProbs;
    /// <summary>
    /// Countdown to the next automatic power up for timed-skill characters.
    /// </summary>
    float skillTimer;
    /// <summary>
    /// Character-adjusted copies of the base settings, recomputed in InitializeValues.
    /// </summary>
    int tempPowerUpInterval;
    float tempNearDeathTime;
    float tempTimeToLose;
    float tempGravity;
    /// <summary>
    /// Seconds left before a COMBO_BY_TIME combo resets.
    /// </summary>
    float comboTime;

    /// <summary>
    /// Five jump effects reused in turn by SetJumpFXAtPosition.
    /// </summary>
    ParticleSystem[] jumpFXs;
    Transform[] jumpFxTransform;
    int jumpFXIdx;

    int[] legacyUnlockValues = new int[]{ 
        150,
        300,
        500,

        500,
        1000,
        1500,
        1500,

        2000,
        2000,
        2000,
        4000,

        4000,
        4000,
        4000,
        6000,
        
        6000,
        8000,	
        8000,
        10000
    };


    //========================
    //====SKILL VARIABLES=====
    //========================
    const int UI_SCREEN_GAMEPLAY = 0;
    /// <summary>
    /// Indexes into uiScreens; UI_SCREEN_LEN sizes that array.
    /// </summary>
    const int UI_SCREEN_MENU = 1;
    const int UI_SCREEN_RATE = 2;
    const int UI_SCREEN_CHARACTER = 3;
    const int UI_SCREEN_CONTINUE = 4;
    const int UI_SCREEN_LOADING = 5;
    const int UI_SCREEN_MORE_COINS = 6;
    const int UI_SCREEN_LEN = 7;

    /// <summary>
    /// Indexes into the skill icon arrays; the first three equal the matching PowerUp.Type values.
    /// </summary>
    const int ICON_REMOVE_IDX = 0;
    const int ICON_RESET_IDX = 1;
    const int ICON_FREEZE_IDX = 2;
    const int ICON_SHIELD_IDX = 3;
    const int ICON_TIMECOMBO_IDX = 4;

	/// <summary>
	/// Sound per combo length; ReturnRing uses comboCount - 1 and clamps to the last entry, so
	/// combos of six or more all share the last sound.
	/// </summary>
	int[] comboSounds = new int[]{ SoundIDs.COMBO_1, SoundIDs.COMBO_2, SoundIDs.COMBO_3, SoundIDs.COMBO_4, SoundIDs.COMBO_5, SoundIDs.COMBO_6 };


	Image[] skillImages;
	GameObject[] skillIcons;
	Animator[] skillIconAnimators;
	
	GameObject specialIcon;
	
	/// <summary>
	/// Icon currently shown for the character's skill; -1 until EnableSkillIcon sets it, and only
	/// meaningful when HasCountableSkill is true.
	/// </summary>
	int skillIconIdx = -1;
	/// <summary>
	/// Power-up type the RANDOM_POWER_UP_BY_RING_COUNT skill will drop next, re-rolled after each
	/// drop and at Restart.
	/// </summary>
	int rndSkill = -1;
	
	// skill variables
	Text comboTimeText;
	
	GameObject coinMultiplierGO;
	Animator coinMultiplierAnimator;
	Text coinMultiplierText;
	/// <summary>
	/// Coin multiplier stage reached this run; coins are worth coinMultiplierIdx + 1 before other
	/// skills.
	/// </summary>
	int coinMultiplierIdx = 0;
	
	/// <summary>
	/// Ring points accumulated across rounds of this session.
	/// </summary>
	int totalRingCount;

	//=========================
	//=====RATE VARIABLES======
	//=========================
	const int RATE_APP_COUNT = 3;
	const int DISMISS_RATE_COUNT = 6;

	Toggle[] starToggles = new Toggle[5];

	int starCount;
	/// <summary>
	/// Raised while star toggles are changed from code so OnStarButton ignores calls made during
	/// that change.
	/// </summary>
	bool starInput;

	Text rateButtonText;
	Text rateHeaderText;
	Text rateDescriptionText;

	Animator rateAnimator;
	Animator rateContainerAnimator;
   

	/// <summary>
	/// Tap impulse after MORE_JUMP_IMPULSE or LESS_JUMP_IMPULSE is applied.
	/// </summary>
	float tempUserImpulse;

	/// <summary>
	/// Set by GameOver when the run beat the saved best; the rate prompt is only offered after such
	/// a run.
	/// </summary>
	bool newHighScore;
	/// <summary>
	/// Toggled by Pause; while true Update stops after the screen-disable step.
	/// </summary>
	bool isPaused;
	/// <summary>
	/// Running free-coins timeout coroutine, kept so a new request or a reward can stop it.
	/// </summary>
	IEnumerator freeCoinsTimeoutHandle;
	/// <summary>
	/// True while the Kongregate window is open; menu buttons return early so they do not act
	/// behind it.
	/// </summary>
	public bool kongScreenOpened = false;

	//==========================
	//=========STATES===========
	//==========================
	public void ChangeState(GameState newState)
	{
		// Also records the state name with CrashReport so reports show which screen was active.
		gameState = newState;
		CrashReport.SetGameState(gameState.ToString());
	}

	/// <summary>
	/// Analytics identifiers in Characters enum order.
	/// </summary>
	public static string[] CharactersStringIDs = new string[]
	{
		"king",
		"knight",
		"queen",
		"wizard",
		"jester",
		"peasant",
		"astronaut",
		"alien",
		"witch",
		"viking",
		"yeti",
		"robot",
		"cowboy",
		"amazon",
		"elvis",
		"dracula",
		"fugitive",
		"guard",
		"cleopatra",
		"kongbot"
	};

	/// <summary>
	/// Scratch buffer handed to Locale.InitWithCsv together with the parser.
	/// </summary>
	public static string[] csvLine = new string[19];

	/// <summary>
	/// Localisation keys for character names and descriptions, indexed by Characters value and
	/// passed to Locale.Get.
	/// </summary>
	public static int[] nameIds = new int[]
	{
		712142986, -2098826860, -1543152855, 388281718, -966000872,
		-287195597, 722790882, -930409044, 212919468, 1120699767,
		-411376672, 38539241, 1597397056, 961506429, -1136572006,
		1900222617, 1105330700, 407029902, -1702108204, -1431998071
	};

	public static int[] descriptionIds = new int[]
	{
		826289405, 507825331, -2025004674, -1949383023, 1626456751,
		-1340678348, -1174732635, -168043109, -1048629605, -1566694544,
		1208315111, -357215042, -1263514489, 1419798954, -120716819,
		2081695246, -105626309, 543262841, 1363563123, 452517662
	};

	/// <summary>
	/// Initialises crash reporting in Awake so it runs before this object's Start.
	/// </summary>
	private void Awake()
	{
		CrashReport.Init();
	}

   	//=====================================
	//============START RELATED============
	//=====================================
	private void Start()
	{
		// The camera is adjusted before anything reads screen positions.
		FitCameraSize();

		// Server data is fetched in the background while the rest of startup continues.
		StartCoroutine(GetServerInfo());

		AudioListener.pause = false;

		ringList = new List<Ring>();
		enemyList = new List<Enemy>();
		powerUpList = new List<PowerUp>();
		warningList = new List<Warning>();
		ringFXList = new List<RingFX>();
		coinList = new List<Coin>();
		 
		ballPrefab = Resources.Load<GameObject>("Ball");
		ringPrefab = Resources.Load<GameObject>("Ring");
		coinPrefab = Resources.Load<GameObject>("Coin");
		enemyPrefab = Resources.Load<GameObject>("Enemy");
		plusOnePrefab = Resources.Load<GameObject>("PlusOne");
		plusCoinPrefab = Resources.Load<GameObject>("PlusOne");
		freezePrefab = Resources.Load<GameObject>("PowerUpFreeze");
		removePrefab = Resources.Load<GameObject>("PowerUpRemove");
		resetPrefab = Resources.Load<GameObject>("PowerUpReset");
		ragdollPrefab = Resources.Load<GameObject>("Ragdoll");
		explosionPrefab = Resources.Load<GameObject>("ExplosionMobile");
		warningPrefab = Resources.Load<GameObject>("Warning");
		ringFXPrefab = Resources.Load<GameObject>("RingFX");
		jumpFXPrefab = Resources.Load<GameObject>("JumpFX");
		characterUIPrefab = Resources.Load<GameObject>("CharacterUI");
		plusMsgPrefab = Resources.Load<GameObject>("PlusOne");
		plusCoinMsgPrefab = Resources.Load<GameObject>("PlusCoin");

		// -1 means no saved language choice, so one is picked from the system language, with 1 for
		// any language not listed; the number is the index passed to Locale.InitWithCsv.
		int lang = PlayerPrefs.GetInt("selected_lang", -1);

		if (lang == -1)
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Italian:
					lang = 4;
					break;
				case SystemLanguage.German:
					lang = 6;
					break;
				case SystemLanguage.French:
					lang = 5;
					break;
				case SystemLanguage.Portuguese:
					lang = 3;
					break;
				case SystemLanguage.Spanish:
					lang = 2;
					break;
				default:
					lang = 1;
					break;
			}
		}

		CsvParser locParser = new CsvParser();
		locParser.Open("locale");
		Locale.InitWithCsv(locParser, csvLine, lang);

		// Must run before the code below, which reads plusMsgsText, plusCoinText, tutorial, the
		// toggles and the carousel that this call looks up.
		SetAllUIReferenceLifeTheUniverseAndEverything();

		// Pools are filled with their initial objects now; every caller of GetElementFromPool
		// checks for null, so a spawn is skipped if none is returned.
		ringPool = new Pool<Ring>(CreateRing, 15);
		enemyPool = new Pool<Enemy>(CreateEnemy, 5);
		warningPool = new Pool<Warning>(CreateWarning, 15);
		ringFXPool = new Pool<RingFX>(CreateRingFX, 15);
		
		powerUpCleanPool = new Pool<PowerUp>(CreatePowerUpClean, 5);
		powerUpFreezePool = new Pool<PowerUp>(CreatePowerUpFreeze, 5);
		powerUpResetPool = new Pool<PowerUp>(CreatePowerUpReset, 5);

		coinPool = new Pool<Coin>(CreateCoin, 15);

		playerGO = (GameObject)Instantiate(ballPrefab, Vector3.zero, Quaternion.identity);
		playerTransform = playerGO.transform;
		playerTransform.position = Vector3.zero;		    


        // Five jump effects are created up front and reused in turn.
        jumpFXs = new ParticleSystem[JUMP_FX_COUNT];
        jumpFxTransform = new Transform[JUMP_FX_COUNT];

        for (int i = 0; i < JUMP_FX_COUNT; ++i)
        {
            jumpFxTransform[i] = ((GameObject)Instantiate(jumpFXPrefab, Vector3.zero, Quaternion.identity)).transform;
            jumpFXs[i] = jumpFxTransform[i].Find("flash").GetComponent<ParticleSystem>();
        }

        enemySqrRadius = enemyRadius * enemyRadius;

        Transform uicanvas = GameObject.FindGameObjectWithTag("UICanvas").transform;

        // The floating texts are moved under the UI canvas and hidden; an inactive text counts as
        // free in SetPlusMsgAtPosition.
        plusMsgCount = plusMsgsText.Length;
        plusMsgs = new Transform[plusMsgCount];
        plusMsgsTime = new float[plusMsgCount];
        plusMsgAnimators = new Animator[plusMsgCount];

        for (int i = 0; i < plusMsgCount; ++i)
        {
            plusMsgs[i] = plusMsgsText[i].transform;
            plusMsgs[i].SetParent(uicanvas);
            plusMsgs[i].gameObject.SetActive(false);
            plusMsgsTime[i] = 0;
            plusMsgAnimators[i] = plusMsgsText[i].GetComponent<Animator>();
        }


        plusCoinCount = plusCoinText.Length;
        plusCoinMsgs = new Transform[plusCoinCount];
        plusCoinTime = new float[plusCoinCount];
        plusCoinAnimators = new Animator[plusCoinCount];

        for (int i = 0; i < plusCoinCount; ++i)
        {
            plusCoinMsgs[i] = plusCoinText[i].transform;
            plusCoinMsgs[i].SetParent(uicanvas);
            plusCoinMsgs[i].gameObject.SetActive(false);
            plusCoinTime[i] = 0;
            plusCoinAnimators[i] = plusCoinText[i].GetComponent<Animator>();
        }

		KongregateWrapper.SetupKongregateAPI(this);

        musicManager = MusicManager.GetInstance();
        soundManager = SoundManager.GetInstance();

        services = new ServicesWrapper();

        monetization = MonetizationWrapper.GetInstance();
        monetization.game = this;

        monetization.InitInAppBilling();
        monetization.RestoreTransactions();

        // Each LoadData call checks the stored value against its check value; coinsEarned defaults
        // to the current coin count so existing players start with consistent totals.
        maxScore = LoadData(MAX_SCORE_ID, SEC_CODE_MAX_SCORE_ID, 0);
        coinsCount = LoadData(COIN_COUNT_ID, SEC_CODE_COIN_COUNT_ID, 0);
        coinsEarned = LoadData(COINS_EARNED_ID, SEC_CODE_COINS_EARNED_ID, coinsCount);
        coinsSpent = LoadData(COINS_SPENT_ID, SEC_CODE_COINS_SPENT_ID, 0);
        priceIdx = LoadData(GACHA_BOX_PRICE_IDX, GACHA_BOX_PRICE_IDX_SEC_CODE, 0);

        characterInUse = LoadData(USED_CHAR, USED_CHAR_SEC_CODE, 0);

        // The ragdoll starts off screen; its pose is captured right away so SetRagdollPosAndRot
        // can restore this untouched pose at every round start.
        ragdoll = ((GameObject)Instantiate(ragdollPrefab, OUT_OF_SCREEN, Quaternion.identity)).transform;        
        GetRagdollTransforms();
        ragdollRBodies = ragdoll.GetComponentsInChildren<Rigidbody>();
        characterRenders = GetRendererParts(ragdoll);        

		CreateSkillMasks();

		if(minXSeparation == 0)
			minXSeparation = 0.1f;
            

        // Divides the spawn width into slots; for a width of 10 and a separation of 1 this gives
        // 10 slots with centres from -4.5 to 4.5.
        int gridSlots = (int)(spawnRingDimension.x/ minXSeparation);
		
		ringSlots = new bool[gridSlots];
		ringXPos = new float[gridSlots]; 
		
		for(int i = 0; i < gridSlots; ++i)
        {
			ringXPos[i] = (-spawnRingDimension.x / 2.0f) + ((minXSeparation/2f) + (i*minXSeparation));
        }

        // A looping idle track on the camera, stopped in Restart and resumed in GameOver.
        idleSource = Camera.main.gameObject.AddComponent<AudioSource>();
        idleSource.clip = idleClip;
        idleSource.volume = idleVolume;
        idleSource.loop = true;
        idleSource.playOnAwake = false;
        idleSource.Play();

        // No round is running yet, so Update only animates until Restart clears this flag.
        isRoundOver = true;

        musicManager.Stop();

		maxText.text = maxScore.ToString ();
        InitializeValues ();

		// Automatic login after one second unless an earlier attempt failed and stored
		// LOGIN_CANCELLED.
		if(PlayerPrefs.GetInt(LOGIN_CANCELLED, 0) == 0)
			Invoke("InitialLogin", 1.0f);

		executeStep = 0;		

		rateAnimator.Play("idle");
		exitConfirmationAnimator.Play("idle");

        // Counts launches up to RATE_APP_COUNT; later changes come only from the rate screen
        // buttons.
        appRated = PlayerPrefs.GetInt(APP_RATED_ID, 0);          

		if(appRated < RATE_APP_COUNT)
        {
            ++appRated;
            PlayerPrefs.SetInt(APP_RATED_ID, appRated);
        }

        // A single explosion effect reused for every ring explosion, parked off screen.
        GameObject explosionClone = (GameObject)Instantiate(explosionPrefab, OUT_OF_SCREEN, Quaternion.identity);
        explosionTransform = explosionClone.transform;
        explosionParticles = explosionClone.GetComponentsInChildren<ParticleSystem>();

		// No continue before the first run; OnRestartButton enables it.
		canContinue = false;

		tutorial.SetActive(false);

		tutorialCount = tutorialTimes;

        int hasSound = PlayerPrefs.GetInt(HAS_SOUND, SOUND_ON);

        if (hasSound == SOUND_OFF)
        {
            soundOnToggle.isOn = false;
        }

		SetLoginButton(true);

		coinCanvasText.text = GetCoins().ToString();

		// With no save, only the first carousel character is unlocked; for example if it is KING
		// (0) the mask is 1 << 1 = 2.
		unlockedChars = LoadData(UNLOCKED_CHARS, UNLOCKED_SEC_CODE, (1 << (int)(characterOrder[0]+1))); // King unlocked by default

		tempProbs = new float[characterOrder.Length];

		sessionCount = LoadData(SESSION_COUNT, SESSION_COUNT_SEC_CODE, 0);

		// One-time migration: on the first launch with this code, a player who already has a best
		// score is marked legacy and gets characters unlocked from the old LAST_CHAR_IDX value.
		// The check flag is saved so this never runs twice.
		int legacyChecker = LoadData(LEGACY_USER_CHECK, LEGACY_USER_CHECK_CODE, 0);
		if(legacyChecker == 0)
		{
            if(maxScore > 0)
            {
                SaveData(LEGACY_USER, 1, LEGACY_USER_SEC_CODE);

                CreateUnlockDataFromLegacyUsers();
                SaveData(UNLOCKED_CHARS, unlockedChars, UNLOCKED_SEC_CODE);
                SaveData(GACHA_BOX_PRICE_IDX, priceIdx, GACHA_BOX_PRICE_IDX_SEC_CODE);
            }
            else
                SaveData(LEGACY_USER, 0, LEGACY_USER_SEC_CODE);

			SaveData(LEGACY_USER_CHECK, 1, LEGACY_USER_CHECK_CODE);
		}

        isLegacy = LoadData(LEGACY_USER, LEGACY_USER_SEC_CODE, 0) == 0 ? false : true;

        // The carousel gets one slot per character in characterOrder, each showing its preview
        // sprite and holding an animator in uiCharAnimators at the same index.
        charCarrouselSel.elementCount = characterOrder.Length;
        charCarrouselSel.SetCurrentSlot(selectionIdx);
        charCarrouselSel.inputUp = false;

        List<RectTransform> uiCharList = charCarrouselSel.CreateSlots(characterUIPrefab);

		int charNum = uiCharList.Count;
		uiCharAnimators = new Animator[charNum];

        for (int i = 0; i < charNum; ++i)
        {
            uiCharList[i].transform.Find("image").GetComponent<Image>().sprite = charactersConfig[(int)characterOrder[i]].preview;

			uiCharAnimators[i] = uiCharList[i].GetComponent<Animator>();
        }
		       
        EnableTitleScreen();

		// Lets the Kongregate wrapper report when its window closes so the KONGBOT unlock can be
		// handled.
		KongregateWrapper.instance.kongWindowClosedCallback = OnKongregateWindowClosed;

        CrashReport.SetWritePermissionState("UNDEFINED");
        CrashReport.SetGetAccountPermissionState("UNDEFINED");
        services.CheckAndroidPermissions();
    }

    /// <summary>
    /// Unlocks carousel indexes 0 through the saved last character index and moves the gacha price
    /// past them; for example a saved index of 3 unlocks slots 0 to 3 and sets priceIdx to 4,
    /// capped at the number of characters.
    /// </summary>
    void CreateUnlockDataFromLegacyUsers()
    {
        int lastCharIdx = LoadData(LAST_CHAR_IDX, SEC_CODE_LAST_CHAR_IDX, 0);

        Debug.Log("Last char: " + lastCharIdx);

        for(int i = 0; i < lastCharIdx + 1; ++i)
        {
            UnlockCharacter(i);
        }

        Debug.Log("unlocked data: " + unlockedChars);

        priceIdx = lastCharIdx+1;

        if(priceIdx >= characterOrder.Length)
        {
            priceIdx = characterOrder.Length;
        }
    }

	/// <summary>
	/// Rebuilds skillMask for every character from its skillList; for example RING_MAGNET (8) and
	/// DOUBLE_COINS (32768) give 32776.
	/// </summary>
	void CreateSkillMasks()
	{
		int charCount = charactersConfig.Length;
		for(int i = charCount-1; i >= 0; --i)
		{
			charactersConfig[i].skillMask = 0;
			int skillCount = charactersConfig[i].skillList.Length;
			for(int j = skillCount-1; j >= 0; --j)
			{
				charactersConfig[i].skillMask |= (int)charactersConfig[i].skillList[j];
			}
		}
	}

	/// <summary>
	/// charIdx is a carousel index, translated through characterOrder to the config; returns true
	/// if any bit of mask is set.
	/// </summary>
	bool HasSkill(int charIdx, int mask)
	{
		return (charactersConfig[(int)characterOrder[charIdx]].skillMask & mask) != 0;
	}

	/// <summary>
	/// True for the skills that show a countdown or counter icon; code that reads skillIconIdx
	/// checks this first, since skillIconIdx is only set for these skills.
	/// </summary>
	bool HasCountableSkill(int charIdx)
	{
		return HasSkill(charIdx, (int)Skills.REMOVE_RING_BY_TIME) ||
		HasSkill(charIdx, (int)Skills.RESIST_1_EXPLOTION) ||
		HasSkill(charIdx, (int)Skills.RESET_RINGS_BY_TIME) ||
		HasSkill(charIdx, (int)Skills.RESIST_3_EXPLOTIONS) ||
		HasSkill(charIdx, (int)Skills.FREEZE_RINGS_BY_TIME) ||
        HasSkill(charIdx, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT) ||
		HasSkill(charIdx, (int)Skills.COMBO_BY_TIME);
	}

	/// <summary>
	/// KING is always unlocked; any other character is unlocked when bit (Characters value + 1) is
	/// set.
	/// </summary>
	bool IsCharacterUnlocked(int charIdx)
	{
		Characters c = characterOrder[charIdx];
        if(c == Characters.KING)
            return true;
        return (unlockedChars & (1<<((int)c+1))) != 0;
	}

	/// <summary>
	/// Same test as IsCharacterUnlocked, but takes a Characters value instead of a carousel index.
	/// </summary>
	bool IsCharacterUnlockedByID(Characters id)
	{
		if(id == Characters.KING)
			return true;
		return (unlockedChars & (1 << (((int)id) + 1))) != 0;
	}

    /// <summary>
    /// Counts set bits 1 to 20, one per Characters value; KING counts only if its bit is actually
    /// set, even though IsCharacterUnlocked treats it as always unlocked.
    /// </summary>
    int GetCharacterUnlockedCount()
    {
        int unlockedCount = 0;
        for(int i = 1; i <= (int)Characters.KONGBOT + 1; ++i)
        {
            if((unlockedChars & (1<<i)) != 0)
                ++unlockedCount;
        }
        return unlockedCount;
    }

	/// <summary>
	/// KONGBOT and any character with zero gacha weight are skipped, so "all" means every character
	/// the gacha box can still hand out; the gacha button is hidden once this is true.
	/// </summary>
	bool IsAllCharacterUnlocked()
	{
		for (int i = 0; i < characterOrder.Length; ++i)
		{
		    if (characterOrder[i] == Characters.KONGBOT)
		        continue;

            if (!IsCharacterUnlocked(i) && charactersConfig[(int)characterOrder[i]].gachaProbabilities != 0)
				return false;
		}

		return true;
	}


	/// <summary>
	/// When the app pauses or resumes, music and sound are muted while external music is playing,
	/// and the sound toggle reflects that; a pause during play also opens the quit confirmation.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause() -> status : " + pauseStatus);
        var isAndroidMusicPlaying = ServicesWrapper.ExternalMusicIsPlaying();
        Debug.Log("OnApplicationPause() -> external music is playing : " + isAndroidMusicPlaying);

        // If the player muted sound, nothing is changed, so returning from the background does not
        // unmute.
        if (soundManager!= null && soundManager.isMute())
        {
            return;
        }

        if (musicManager != null)
        {
            musicManager.Mute(isAndroidMusicPlaying);
        }

        if (soundManager != null)
        {
            soundManager.Mute(isAndroidMusicPlaying);
        }

        // The toggle is looked up again if this callback arrives before Start has stored it.
        if (soundOnToggle == null)
            soundOnToggle = GameObject.Find("MenuCanvas/MainMenu/Tab/SoundOnOffToggle").GetComponent<Toggle>();

        soundOnToggle.isOn = !isAndroidMusicPlaying;

        // The isPaused check stops a second background pause from toggling the game back out of
        // pause.
        if (pauseStatus && !isPaused && gameState == GameState.IN_GAME)
        {
            ShowQuitConfirmation();
        }

    }

   

    /// <summary>
    /// A failed login stores LOGIN_CANCELLED so Start stops trying automatically on later launches;
    /// a successful one updates the login toggle and logs the player's achievements.
    /// </summary>
    private void InitialLogin()
    {
        services.Initialize();
        services.LogIn(
            (success) =>
            {
				if(!success)
					PlayerPrefs.SetInt(LOGIN_CANCELLED, 1);

				bool isAuthenticated = services.IsAuthenticated();

				if (isAuthenticated)
				{
				    SetLoginButton(false);
				}

				Social.LoadAchievements(achievements =>
				{
				    if (achievements.Length > 0)
				    {
				        Debug.Log("Got " + achievements.Length + " achievement instances");
				        string myAchievements = "My achievements:\n";
				        foreach (IAchievement achievement in achievements)
				            myAchievements += '\t' + achievement.id + " " +
				                achievement.percentCompleted + " " + achievement.completed + " " +
				                achievement.lastReportedDate + "\n";
				        Debug.Log(myAchievements);
				    }
				    else
				        Debug.Log("No achievements returned");
				});
            });
		
    }

    /// <summary>
    /// Runs Web.GetServerInfo on a worker thread and polls its completion flag once per second from
    /// the main thread, joining the thread once it reports the images are done.
    /// </summary>
    IEnumerator GetServerInfo()
    {
        Web.downloadPath = Application.persistentDataPath;
        Thread imageThread = new Thread(Web.GetServerInfo);
        imageThread.Start();

        while (Web.imagesCompleted == false)
        {
            yield return new WaitForSeconds(1);
        }

        imageThread.Join();
    } 

    //=====================================
	//=========INITIALIZE GAMEPLAY=========
	//=====================================
    void InitializeValues()
    {
        // Restores the ragdoll pose captured at startup and applies the current character's
        // sprites.
        SetRagdollPosAndRot ();
		SetRendererParts (characterRenders, charactersConfig, (int)characterOrder[characterInUse]);
        
        ragdoll.rotation = Quaternion.identity;

        deathTimer = 0;

        nearDeathCounter = 0;

        ringFrozenCount = ringResetCount = ringRemoveCount = 0;
       
        maxScoreReached = false;
                
        resizeCount = 0;
        comboCount = 0;

        comboTimeText.text = "x1";

        repeatingEnemyCounter = 0;
        repeatingPowerUpCounter = 0;
        
        // The spawn interval starts again at timeForRings and the first ring is due after that
        // long.
        timer = ringInitialTime = timeForRings;
        
        impulse = ((Vector3.up * speedY) + (Vector3.right * speedX));
        UpdateStageLimits();
        
        gameScoreText.text = score.ToString();
        inGameMaxText.text = maxScore.ToString();

        cleanAllRings = false;
        cleanTimer = 0;
        resetTimeActive = false;
        resetIdx = 0;
        resetTimer = 0;
        freezeRingsActivated = false;

        // Ring lifetime for this character, from which timeForReduce is derived; for example a
        // lifetime of 8 with 4 segments gives 2 seconds per warning step.
        if(HasSkill(characterInUse, (int)Skills.NICK_OF_TIME_EXTENDED))
            tempTimeToLose = timeForLose + nearDeathExtendedTime;
        else
            tempTimeToLose = timeForLose;

        timeForReduce = tempTimeToLose/segmentCount;

        // The counter must exceed this value, so an interval of 10 means a drop after 11 points,
        // or after 6 with INCREASE_POWER_UP_RATE.
        if(HasSkill(characterInUse, (int)Skills.INCREASE_POWER_UP_RATE))
            tempPowerUpInterval = powerUpInterval/2 + 1;
        else
            tempPowerUpInterval = powerUpInterval + 1;

        lives = 1;
        enemyTouches = 1;

		skillTimer = 0;

		tempUserImpulse = userImpulse;

		// An else-if chain: only the first listed skill the character has takes effect, so a
		// character with both a timed skill and a resist skill keeps one life.
		if(HasSkill(characterInUse, (int)Skills.REMOVE_RING_BY_TIME))
		{
			skillTimer = removeAllRingsInterval;
		}
		else if(HasSkill(characterInUse, (int)Skills.RESET_RINGS_BY_TIME))
		{
			skillTimer = resetAllRingsInterval;
		}
		else if(HasSkill(characterInUse, (int)Skills.FREEZE_RINGS_BY_TIME))
		{
			skillTimer = freezeAllRingsInterval;
		}
		else if(HasSkill(characterInUse, (int)Skills.RESIST_3_EXPLOTIONS))
		{
			lives = 4;
		}

        else if(HasSkill(characterInUse, (int)Skills.RESIST_1_EXPLOTION))
		{
			lives = 2;
		}

		// NICK_OF_TIME_EXTENDED both lengthens ring lifetime and doubles the near-death window.
		tempNearDeathTime = nearDeathTime*(HasSkill(characterInUse, (int)Skills.NICK_OF_TIME_EXTENDED) ? 2.0f : 1.0f);
		
		// If a character had both jump skills, LESS_JUMP_IMPULSE is applied last and wins.
		if(HasSkill(characterInUse, (int)Skills.MORE_JUMP_IMPULSE))
			tempUserImpulse = userImpulse * 2f;

		if(HasSkill(characterInUse, (int)Skills.LESS_JUMP_IMPULSE))
			tempUserImpulse = userImpulse * 0.7f;
    }

    public int GetMaxScore()
    {
        return maxScore;
    }

    void ResetScore()
    {
        score = 0;
    }

    /// <summary>
    /// A negative delta is added to coinsSpent and a positive one to coinsEarned; the balance and
    /// both totals are saved with check values on every call.
    /// </summary>
    public void AddCoins(int delta)
    {
        if(delta < 0)
            coinsSpent -= delta;
        if (delta > 0)
            coinsEarned += delta;

		coinsCount += delta;
        coinCanvasText.text = coinsCount.ToString();

        SaveData(COIN_COUNT_ID, GetCoins(), SEC_CODE_COIN_COUNT_ID);
        SaveData(COINS_EARNED_ID, GetCoinsEarned(), SEC_CODE_COINS_EARNED_ID);
        SaveData(COINS_SPENT_ID, GetCoinSpent(), SEC_CODE_COINS_SPENT_ID);
    }

    public int GetCoins()
    {
        return coinsCount;
    }

    public int GetCoinSpent()
    {
        return coinsSpent;
    }

    public int GetCoinsEarned()
    {
        return coinsEarned;
    }

    public int GetSessionCount()
    {
        return sessionCount;
    }

    public bool IsLegacyUser()
    {
        return isLegacy;
    }

    /// <summary>
    /// Scales the orthographic size by 0.75 / aspect ratio and moves the camera up so the bottom
    /// edge of the view stays at minus the original size. For size 10 at 1080x1920 the new size is
    /// about 13.33 and the camera y becomes about 3.33, keeping the bottom at -10.
    /// </summary>
    void FitCameraSize()
    {
        float orthoSize = Camera.main.orthographicSize;
		float ratio = (float)(Screen.width)/(float)(Screen.height);
		float orthoSizeRatio = 0.75f/ratio * orthoSize;

		Camera.main.orthographicSize = orthoSizeRatio;

		// fit the camera to the bottom
		Vector3 pos = Camera.main.transform.position;
		pos.y = ((orthoSize - orthoSizeRatio)*(-1));
		Camera.main.transform.position = pos;
    }

	//=====================================
	//===============GAMEPLAY==============
	//=====================================
	void LateUpdate()
	{
		ragdoll.position = playerTransform.position;
	}

	/// <summary>
	/// Toggles pause; ragdoll rigidbodies are made kinematic while paused so physics does not move
	/// it.
	/// </summary>
	void Pause()
	{
		isPaused = !isPaused;
		EnableRagdollPhysics(!isPaused);
	}

	void ShowQuitConfirmation()
	{
		Pause();
		exitConfirmationAnimator.Play(isPaused ? "in" : "out");
	}

	/// <summary>
	/// Per-frame driver. Order matters: Escape routing, the continue countdown (which returns
	/// early), screen disabling, pause, startup frames, movement and bounces, floating texts,
	/// enemies, rings, coins, warnings and effects, the carousel, then, only during a live round,
	/// spawning, collisions, power ups and skills.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape acts as the back button: it closes the open popup, or otherwise toggles the
			// quit confirmation.
			switch (gameState)
			{
				case GameState.CHARACTER_SELECTION:
					OnExitCharacterSelectionButton();
					break;
				case GameState.RATE_APP:
					OnLaterRateAppButton();
					break;
				case GameState.CONTINUE_SCREEN:
					OnSkipContinueButton();
					break;
				default:
					ShowQuitConfirmation();
					break;
			}
		}

		// While the continue screen is up nothing else updates; the countdown pauses while an ad
		// is showing or a revive video is pending, and on reaching zero the run ends through
		// SkipContinueScreen.
		if (gameState == GameState.CONTINUE_SCREEN)
		{
			if (!monetization.showingAd && continueTimerActive)
				continueTimer -= Time.deltaTime;

			continueCooldown.fillAmount = continueTimer / timeForContinue;

			if (continueTimer <= 0)
			{
				ShowContinueScreen(false);
				SkipContinueScreen();
			}
			return;
		}

		UpdatePreviousScreens();

		if (isPaused)
			return;

		// The first frame is skipped and the second removes the black cover canvases.
		if (executeStep == 0)
		{
			++executeStep;
			return;
		}

		if (executeStep == 1)
		{
			++executeStep;
			blackCanvas.SetActive(false);
			blackCanvas2.SetActive(false);
		}

		if (!isRoundOver)
			duration += Time.deltaTime;

		// A press while a UI element is selected does not count as a jump.
		bool uiSelected = EventSystem.current.currentSelectedGameObject != null;

		if (!isRoundOver && !uiSelected && Input.GetMouseButtonDown(0) && !pressed)
		{
			pressed = true;

			SetJumpFXAtPosition(playerTransform.position);

			if (tutorial.activeSelf)
				tutorial.SetActive(false);

			// With ZERO_GRAVITY a tap reverses vertical direction: moving up at +3 becomes
			// -tempUserImpulse; since Mathf.Sign(0) is 1, a zero speed turns downward.
			if (HasSkill(characterInUse, (int)Skills.ZERO_GRAVITY))
				impulse.y = Vector3.up.y * tempUserImpulse * -Mathf.Sign(impulse.y);
			else
				impulse.y = Vector3.up.y * tempUserImpulse;

			// Without COMBO_BY_TIME every tap breaks the combo, so combos count rings taken
			// without tapping.
			if (!HasSkill(characterInUse, (int)Skills.COMBO_BY_TIME))
			{
				comboCount = 0;
				comboTimeText.text = "x1";
			}

			soundManager.Play(SoundIDs.JUMP);
		}
		else
		{
			pressed = false;
		}

		// Gravity is scaled by 1.7 with MORE_GRAVITY and skipped entirely with ZERO_GRAVITY.
		if (!HasSkill(characterInUse, (int)Skills.ZERO_GRAVITY))
			impulse += -Vector3.up * gravity * Time.deltaTime * (HasSkill(characterInUse, (int)Skills.MORE_GRAVITY) ? 1.7f : 1f);

		playerTransform.position += impulse * Time.deltaTime;

		// The sign of the x scale stores the facing direction; a wall bounce only fires while
		// facing that wall, so the player cannot bounce twice while still overlapping it.
		Vector3 playerScale = playerTransform.localScale;

		if (playerScale.x < 0 && playerTransform.position.x - playerRadius < stageLimits.left)
		{
			// A horizontal speed of zero, left after an enemy hit, is restored to speedX before
			// reversing so the player keeps moving.
			if (impulse.x == 0)
				impulse.x = -speedX;

			impulse.x *= -1f;

			// Picks the wall tile at the player's height; for example 7.5 units above the floor
			// with WALL_HEIGHT 3 gives tile 2.
			int wallIdx = (int)(Mathf.Abs(playerTransform.position.y - stageLimits.down) / WALL_HEIGHT);
			leftWall[wallIdx].Play("Rebound");

			if (!isRoundOver)
				soundManager.Play(SoundIDs.REBOUND_LEFT);
		}

		if (playerScale.x > 0 && playerTransform.position.x + playerRadius > stageLimits.right)
		{
			if (impulse.x == 0)
				impulse.x = speedX;

			impulse.x *= -1f;

			int wallIdx = (int)(Mathf.Abs(playerTransform.position.y - stageLimits.down) / WALL_HEIGHT);
			rightWall[wallIdx].Play("Rebound");

			if (!isRoundOver)
				soundManager.Play(SoundIDs.REBOUND_RIGHT);
		}

		// Facing follows the horizontal speed; the scale is only written when it changes.
		playerScale.x = Mathf.Sign(impulse.x);
		if (playerTransform.localScale.x != playerScale.x)
			playerTransform.localScale = playerScale;

		// The combo and near-death texts drift upward and hide once their display time runs out.
		if (noHandsText.enabled)
		{
			comboTimer -= Time.deltaTime;
			noHandsText.transform.position += Vector3.up * Time.deltaTime * 20f;
			if (comboTimer < 0)
				noHandsText.enabled = false;
		}

		if (nearDeathText.enabled)
		{
			deathTimer -= Time.deltaTime;
			nearDeathText.transform.position += Vector3.up * Time.deltaTime * 20f;
			if (deathTimer < 0)
				nearDeathText.enabled = false;
		}

		// Active floating texts rise 20 screen units per second and hide when their time runs out,
		// which frees them for reuse.
		for (int i = 0; i < plusMsgCount; ++i)
		{
			if (plusMsgs[i].gameObject.activeSelf)
			{
				plusMsgs[i].position += Vector3.up * Time.deltaTime * 20f;
				plusMsgsTime[i] -= Time.deltaTime;
				if (plusMsgsTime[i] < 0)
					plusMsgs[i].gameObject.SetActive(false);
			}
		}

		for (int i = 0; i < plusCoinCount; ++i)
		{
			if (plusCoinMsgs[i].gameObject.activeSelf)
			{
				plusCoinMsgs[i].position += Vector3.up * Time.deltaTime * 20f;
				plusCoinTime[i] -= Time.deltaTime;
				if (plusCoinTime[i] < 0)
					plusCoinMsgs[i].gameObject.SetActive(false);
			}
		}

		// enemies
		for (int i = enemyList.Count - 1; i >= 0; --i)
		{
			Enemy enemy = enemyList[i];

			if (!enemy.dead && enemy.freezeTimer <= 0)
				enemy.transform.position += enemy.direction * enemy.speed * Time.deltaTime;

			// A frozen enemy shakes around its position: the drift decays by 0.9 per frame and,
			// once its squared length drops below 0.1, a new random drift up to 10 units long is
			// chosen.
			if (enemy.freezeTimer > 0 && !isRoundOver)
			{
				enemy.freezeTimer -= Time.deltaTime;
				enemy.transform.position += enemy.freezeDir * Time.deltaTime * 0.5f;
				enemy.freezeDir *= 0.9f;

				if (enemy.freezeDir.sqrMagnitude < 0.1f)
				{
					Vector2 rnd = UnityEngine.Random.insideUnitCircle;
					enemy.freezeDir.x = rnd.x;
					enemy.freezeDir.y = rnd.y;
					enemy.freezeDir *= 10f;
				}

				if (enemy.freezeTimer <= 0)
					enemy.animator.Play("idle");
			}

			// With REPEL_ENEMY, after the round ends, or for an enemy that already hit the player,
			// enemies inside the repel radius are pushed away at a speed falling linearly with
			// squared distance; with a radius of 4 and a squared distance of 1 the push is 0.75 of
			// enemyRepelSpeed. Outside it they re-aim at their target.
			if (HasSkill(characterInUse, (int)Skills.REPEL_ENEMY) || isRoundOver || enemy.avoidCharacter)
			{
				Vector3 away = enemy.transform.position - playerTransform.position;
				away.z = 0;

				if (away.sqrMagnitude < enemyRepelSqrMinDistante)
				{
					enemy.transform.position += away.normalized * enemyRepelSpeed * (1f - away.sqrMagnitude / enemyRepelSqrMinDistante) * Time.deltaTime;
				}
				else
				{
					enemy.direction = enemy.targetPoint - enemy.transform.position;
					enemy.direction.Normalize();
				}
			}

			// FREEZE_ENEMIES_AT_SIGHT freezes each enemy for three seconds the first time it comes
			// within range.
			if (HasSkill(characterInUse, (int)Skills.FREEZE_ENEMIES_AT_SIGHT) && !enemy.freezed)
			{
				Vector3 toEnemy = enemy.transform.position - playerTransform.position;
				toEnemy.z = 0;

				if (toEnemy.sqrMagnitude < enemyFreezeSqrMinDistante && toEnemy.x != enemy.direction.x)
				{
					enemy.freezed = true;
					enemy.freezeTimer = 3f;
					enemy.freezeDir = Vector3.zero;
					enemy.animator.Play("freeze");
				}
			}

			// Enemies within one unit of their off-screen target are parked and returned to the
			// pool.
			Vector3 toTarget = enemy.targetPoint - enemy.transform.position;

			if (toTarget.sqrMagnitude < 1f)
			{
				enemy.transform.gameObject.SetActive(false);
				enemy.transform.position = OUT_OF_SCREEN;
				enemyPool.ReturnElementToPool(enemy);
				enemyList.RemoveAt(i);
			}
			else if (!enemy.dead && !enemy.avoidCharacter)
			{
				Vector3 toPlayer = playerTransform.position - enemy.transform.position;
				toPlayer.z = 0;

				// On contact, RESIST_ENEMY or a frozen enemy only bounces the player away
				// vertically and reverses its horizontal direction; otherwise the enemy is flagged
				// so it cannot hit again, the player pops straight up, and a live round ends as a
				// ghost death.
				if (toPlayer.sqrMagnitude < enemySqrRadius)
				{
					if (HasSkill(characterInUse, (int)Skills.RESIST_ENEMY) || enemy.freezeTimer > 0)
					{
						impulse.y = Vector3.up.y * userImpulse * (enemy.transform.position.y > playerTransform.position.y ? -1 : 1);
						impulse.x *= -1f;
					}
					else
					{
						enemy.avoidCharacter = true;
						impulse.y = Vector3.up.y * userImpulse;
						impulse.x = 0;

						if (!isRoundOver)
						{
							deathByGhost = true;
							EndRound();
						}
					}
				}
			}
		}

		// floor and ceiling
		bool hitFloor = playerTransform.position.y - playerRadius < stageLimits.down - collisionOffset;
		bool hitCeiling = playerTransform.position.y + playerRadius > stageLimits.up + collisionOffset;

		if (hitFloor)
		{
			impulse.y = Vector3.up.y * userImpulse * (HasSkill(characterInUse, (int)Skills.EXTRA_REBOUND_AT_FLOOR) ? 2f : 1f);

			// Picks the floor tile under the player; x = 0 gives 6.86 / 4.5, so tile 1.
			// Out-of-range indexes are ignored.
			int floorIdx = (int)(Mathf.Abs(playerTransform.position.x - FLOOR_INITIAL_X) / FLOOR_WIDTH);
			if (floorIdx >= 0 && floorIdx < floor.Length)
				floor[floorIdx].Play("Rebound");

			if (!isRoundOver)
				soundManager.Play(SoundIDs.REBOUND_BASE);
		}
		else if (hitCeiling)
		{
			impulse.y = -Vector3.up.y * userImpulse;

			int ceilingIdx = (int)(Mathf.Abs(playerTransform.position.x - CEILING_INITIAL_X) / CEILING_WIDTH);
			if (ceilingIdx >= 0 && ceilingIdx < ceiling.Length)
				ceiling[ceilingIdx].Play("Rebound");

			if (!isRoundOver)
				soundManager.Play(SoundIDs.REBOUND_TOP);
		}

		// rings
		for (int i = ringList.Count - 1; i >= 0; --i)
		{
			Ring ring = ringList[i];

			if (ring.mustDissapear)
			{
				// Shrinking out: easingTime runs down to zero, and at zero the ring frees its slot
				// and goes back to the pool.
				ring.easingTime -= Time.deltaTime * wakeAnimationSpeed;
				if (ring.easingTime < 0)
					ring.easingTime = 0;

				Vector3 ringScale = ring.transform.localScale;
				ringScale.x = 1f * (float)Easing(ring.easingTime, 0, 1, wakeAnimationTime);
				ringScale.y = ringMaxSize * (float)Easing(ring.easingTime, 0, 1, wakeAnimationTime);
				ringScale.z = 1f;
				ring.transform.localScale = ringScale;

				if (ring.easingTime <= 0)
				{
					ringSlots[ring.ringSlot] = false;
					ring.ringSlot = -1;
					ring.transform.gameObject.SetActive(false);
					ring.transform.position = OUT_OF_SCREEN;
					ringPool.ReturnElementToPool(ring);
					ringList.RemoveAt(i);
				}
			}
			else if (ring.easing)
			{
				// Growing in: the back ease-out overshoots slightly before settling at width 0.8
				// and height ringMaxSize, which are then stored as the base for the wobble.
				ring.easingTime += Time.deltaTime * wakeAnimationSpeed;
				if (ring.easingTime > wakeAnimationTime)
					ring.easingTime = wakeAnimationTime;

				Vector3 ringScale = ring.transform.localScale;
				ringScale.x = 0.8f * (float)Easing(ring.easingTime, 0, 1, wakeAnimationTime);
				ringScale.y = ringMaxSize * (float)Easing(ring.easingTime, 0, 1, wakeAnimationTime);
				ringScale.z = 1f;
				ring.transform.localScale = ringScale;

				if (ring.easingTime >= wakeAnimationTime)
				{
					ring.prevX = 0.8f;
					ring.prevY = ringMaxSize;
					ring.easing = false;
				}
			}
			else if (!freezeRingsActivated)
			{
				// RING_MAGNET pulls nearby rings toward the player with the same linear falloff as
				// the enemy repel.
				if (HasSkill(characterInUse, (int)Skills.RING_MAGNET))
				{
					Vector3 toPlayer = playerTransform.position - ring.transform.position;
					toPlayer.z = 0;

					if (toPlayer.sqrMagnitude < magnetSqrMinDistante)
						ring.transform.position += toPlayer.normalized * magnetAttractionSpeed * (1f - toPlayer.sqrMagnitude / magnetSqrMinDistante) * Time.deltaTime;
				}

				// Ring timers only run during a live round, so after death the remaining rings
				// stay put until they are removed.
				if (!isRoundOver)
				{
					ring.time -= Time.deltaTime;
					ring.reduceTimer -= Time.deltaTime;
				}

				// An expired ring explodes, frees its slot and costs one life; the resist skills
				// update the shield icon, so with four lives the first explosion leaves a fill of
				// (3 - 1) / 3.
				if (ring.time <= 0)
				{
					soundManager.Play(SoundIDs.EXPLOSION);
					SetExplosionAtPosition(ring.transform.position);

					ringSlots[ring.ringSlot] = false;
					ring.ringSlot = -1;
					ring.transform.gameObject.SetActive(false);
					ring.transform.position = OUT_OF_SCREEN;
					ringList.Remove(ring);
					ringPool.ReturnElementToPool(ring);

					--lives;

					if (HasSkill(characterInUse, (int)Skills.RESIST_3_EXPLOTIONS))
					{
						skillIconAnimators[skillIconIdx].Play("special_activate");
						skillImages[skillIconIdx].fillAmount = (lives - 1) / 3f;
					}
					else if (HasSkill(characterInUse, (int)Skills.RESIST_1_EXPLOTION))
					{
						skillIconAnimators[skillIconIdx].Play("special_activate");
						skillImages[skillIconIdx].fillAmount = 0;
					}

					// On the last life the player is flung away from the explosion at
					// EXPLOSION_POWER and the round ends.
					if (lives <= 0 && !isRoundOver)
					{
						Vector3 pushDir = playerTransform.position - explosionTransform.position;
						pushDir.Normalize();
						impulse.x = pushDir.x * EXPLOSION_POWER;
						impulse.y = pushDir.y * EXPLOSION_POWER;
						EndRound();
					}
				}

				// Warning steps stop advancing while the reset power up is running.
				if (ring.reduceTimer < 0 && !resetTimeActive)
				{
					ring.reduceTimer = timeForReduce;
					++ring.step;

					if (ring.step == 2)
					{
						ring.animator.Play("slow");
					}
					else if (ring.step == 3)
					{
						ring.animator.Play("fast");

						Warning warning = warningPool.GetElementFromPool();
						if (warning != null)
						{
							warning.transform.gameObject.SetActive(true);
							warning.transform.position = ring.transform.position;
							warning.animator.Play("in");
							warning.target = ring.transform;
							warning.mustDissapear = false;
							warning.time = 2f;
							warningList.Add(warning);
						}
					}
				}

				// Live rings wobble in height by 8% of prevY, faster at each warning step: 10, 20
				// and then 30 radians per second.
				if (ring.step == 1 || ring.step == 2)
				{
					Vector3 ringScale = ring.transform.localScale;
					ringScale.y = ring.prevY + ring.prevY * 0.08f * Mathf.Sin(Time.time * 10f);
					ring.transform.localScale = ringScale;
				}
				else if (ring.step == 3)
				{
					Vector3 ringScale = ring.transform.localScale;
					ringScale.y = ring.prevY + ring.prevY * 0.08f * Mathf.Sin(Time.time * 20f);
					ring.transform.localScale = ringScale;
				}
				else if (ring.step > 3)
				{
					Vector3 ringScale = ring.transform.localScale;
					ringScale.y = ring.prevY + ring.prevY * 0.08f * Mathf.Sin(Time.time * 30f);
					ring.transform.localScale = ringScale;
				}
			}
		}

		// coins
		for (int i = coinList.Count - 1; i >= 0; --i)
		{
			Coin coin = coinList[i];

			if (coin.mustDissapear)
			{
				coin.dissapearTime -= Time.deltaTime;
				if (coin.dissapearTime < 0)
				{
					coin.transform.gameObject.SetActive(false);
					coin.transform.position = OUT_OF_SCREEN;
					coinPool.ReturnElementToPool(coin);
					coinList.RemoveAt(i);
				}
			}
			else
			{
				// COIN_MAGNET pulls nearby coins toward the player with linear falloff.
				if (HasSkill(characterInUse, (int)Skills.COIN_MAGNET))
				{
					Vector3 toPlayer = playerTransform.position - coin.transform.position;
					toPlayer.z = 0;

					if (toPlayer.sqrMagnitude < coinMagnetSqrMinDistante)
						coin.transform.position += toPlayer.normalized * coinMagnetAttractionSpeed * (1f - toPlayer.sqrMagnitude / coinMagnetSqrMinDistante) * Time.deltaTime;
				}

				coin.time -= Time.deltaTime;
				if (coin.time < 0)
				{
					coin.mustDissapear = true;
					coin.dissapearTime = timeForDissapearing;
					coin.animator.Play("coin_out");
				}
			}
		}

		// warnings
		for (int i = warningList.Count - 1; i >= 0; --i)
		{
			Warning warning = warningList[i];

			if (warning.mustDissapear)
			{
				warning.time -= Time.deltaTime;
				if (warning.time < 0)
				{
					warning.transform.gameObject.SetActive(false);
					warning.transform.position = OUT_OF_SCREEN;
					warningList.RemoveAt(i);
					warningPool.ReturnElementToPool(warning);
				}
			}
			else
			{
				warning.transform.position = warning.target.position + Vector3.up * warning.target.localScale.y + Vector3.up * 1.3f;
			}
		}

		// ring fx
		for (int i = ringFXList.Count - 1; i >= 0; --i)
		{
			ringFXList[i].timer -= Time.deltaTime;
			if (ringFXList[i].timer < 0)
			{
				ringFXList[i].transform.gameObject.SetActive(false);
				ringFXList[i].transform.position = OUT_OF_SCREEN;
				ringFXPool.ReturnElementToPool(ringFXList[i]);
				ringFXList.RemoveAt(i);
			}
		}

		// The selection screen follows the carousel; in the gacha state the screen switches back
		// to selection once the carousel has almost reached the drawn slot.
		if (gameState == GameState.CHARACTER_SELECTION)
		{
			charCarrouselSel.UpdateSelection();

			if (charCarrouselSel.GetCurrentSlot() != selectionIdx)
			{
				selectionIdx = charCarrouselSel.GetCurrentSlot();
				SelectionScreenSetCharacter();
			}
		}
		else if (gameState == GameState.GACHA_BOX)
		{
			charCarrouselSel.UpdateSelection();

			if (charCarrouselSel.GetCurrentSlot() != selectionIdx)
			{
				selectionIdx = charCarrouselSel.GetCurrentSlot();
				SelectionScreenSetCharacter();
			}

			if (charCarrouselSel.distToTarget < 10f)
			{
				ChangeState(GameState.CHARACTER_SELECTION);
				Invoke("ExecuteUnlockAnimation", 1f);
				SelectionScreenSetCharacter();
			}
		}

		// Everything below this point only runs during a live round.
		if (isRoundOver)
			return;

		if (score > 0)
			gameScoreText.enabled = true;

		// The spawn timer pauses while the remove or reset power up is working through the rings.
		if (!cleanAllRings && !resetTimeActive)
			timer -= Time.deltaTime;

		// Tutorial pacing applies only until the best score reaches 35: segment is score / 5, and
		// any later run uses NO_TUTORIAL, which lifts the ring cap.
		int segment = maxScore < 35 ? score / RINGS_FOR_TUTORIAL_SEGMENT : NO_TUTORIAL;

		// ring spawn
		if (timer <= 0)
		{
			timer = ringInitialTime;

			// Ring cap by segment: segment 0 allows one ring, 1 and 2 allow two, 3 to 6 allow
			// three, and 7 or more has no cap. For example a score of 12 gives segment 2 and at
			// most two rings.
			bool canSpawn = segment >= NO_TUTORIAL ||
				(segment > ONE_RING_AT_TIME && segment <= TWO_RINGS_AT_TIME && ringList.Count < 2) ||
				(segment > TWO_RINGS_AT_TIME && segment <= THREE_RINGS_AT_TIME && ringList.Count < 3) ||
				(segment == ONE_RING_AT_TIME && ringList.Count == 0);

			if (canSpawn)
			{
				Ring newRing = ringPool.GetElementFromPool();
				if (newRing != null)
				{
					Vector3 spawnPos;
					int slot;

					// The first ring of a fresh run appears in the middle slot, 3 units above
					// centre.
					if (segment == 0 && score == 0)
					{
						slot = ringSlots.Length / 2;
						spawnPos = Vector3.zero + Vector3.up * 3f;
					}
					else
					{
						slot = UnityEngine.Random.Range(0, ringSlots.Length);
						spawnPos = RandomPositionInsideBox(Vector3.zero, new Vector3(spawnRingDimension.x, spawnRingDimension.y, 0));
					}

					// A random slot is shifted to the next free one and the ring's x is snapped to
					// its centre, keeping rings at least minXSeparation apart.
					slot = GetEmptyRingSlot(slot);
					spawnPos.x = ringXPos[slot];

					newRing.ringSlot = slot;
					ringSlots[slot] = true;

					newRing.transform.position = spawnPos;
					newRing.transform.gameObject.SetActive(true);
					newRing.time = tempTimeToLose;
					newRing.mustDissapear = false;
					newRing.speed = 0;
					newRing.reduceTimer = timeForReduce;
					newRing.easing = true;
					newRing.easingTime = 0;
					newRing.step = 0;
					newRing.transform.localScale = Vector3.zero;
					newRing.animator.Play("idle");

					ringList.Add(newRing);

					// A ring spawned during a freeze shows the frozen look straight away.
					EnableFrozenState(newRing, freezeRingsActivated);

					// Each spawn shortens the interval; with 3 seconds, a step of 0.1 and a
					// minimum of 1, the floor is reached after 20 spawns.
					ringInitialTime -= step;
					if (ringInitialTime < minTimeForRings)
						ringInitialTime = minTimeForRings;
				}
			}
		}

		// coin spawn
		if (score > countForCoins && repeatingCoinCounter > repeatingCoin)
		{
			repeatingCoinCounter = 0;

			Coin newCoin = coinPool.GetElementFromPool();
			if (newCoin != null)
			{
				Vector3 spawnPos = RandomPositionInsideBox(Vector3.zero, new Vector3(spawnRingDimension.x, spawnRingDimension.y, 0));
				newCoin.mustDissapear = false;
				newCoin.time = coinTime;
				newCoin.transform.gameObject.SetActive(true);
				newCoin.transform.position = spawnPos;
				newCoin.animator.Play("coin_in");
				coinList.Add(newCoin);
			}
		}

		// enemy spawn
		if (segment >= NO_TUTORIAL && score > countForEnemy && repeatingEnemyCounter > repeatingEnemy)
		{
			repeatingEnemyCounter = 0;

			int side = playerTransform.position.x < 0 ? 1 : -1;

			Vector3 spawnPos = Vector3.zero;
			spawnPos.x = side < 0 ? stageLimits.left - 1f : stageLimits.right + 1f;
			spawnPos.z = 0;

			if (playerTransform.position.y > 0)
				spawnPos.y = UnityEngine.Random.Range(stageLimits.down + 1f, -2f);
			else
				spawnPos.y = UnityEngine.Random.Range(2f, stageLimits.up - 1f);

			Enemy newEnemy = enemyPool.GetElementFromPool();
			if (newEnemy != null)
			{
				newEnemy.transform.gameObject.SetActive(true);
				newEnemy.transform.position = spawnPos;
				newEnemy.speed = enemySpeed;
				newEnemy.targetPoint.x = side < 0 ? stageLimits.right + 3.5f : stageLimits.left - 3.5f;
				newEnemy.targetPoint.y = spawnPos.y;
				newEnemy.targetPoint.z = 0;
				newEnemy.direction = newEnemy.targetPoint - newEnemy.transform.position;
				newEnemy.direction.Normalize();
				newEnemy.dead = false;
				newEnemy.freezed = false;
				newEnemy.avoidCharacter = false;
				newEnemy.freezeTimer = -1f;
				newEnemy.animator.Play("idle");

				Vector3 enemyScale = newEnemy.transform.localScale;
				// The sprite is flipped to face the direction of travel.
				enemyScale.x = Mathf.Abs(enemyScale.x) * (side < 0 ? -1 : 1);
				newEnemy.transform.localScale = enemyScale;

				enemyList.Add(newEnemy);
			}
		}

		// ring collisions
		for (int i = ringList.Count - 1; i >= 0; --i)
		{
			if (ringList[i].mustDissapear)
				continue;

			if (CheckCollisionSquareSphere(ringList[i].transform.position, ringList[i].collider.bounds.size, playerTransform.position, playerRadius))
				ReturnRing(ringList[i]);
		}

		// coin collisions
		for (int i = coinList.Count - 1; i >= 0; --i)
		{
			if (coinList[i].mustDissapear)
				continue;

			if (CheckCollisionSquareSphere(coinList[i].transform.position, coinList[i].collider.bounds.size, playerTransform.position, playerRadius))
			{
				coinList[i].mustDissapear = true;
				coinList[i].dissapearTime = timeForDissapearing;
				coinList[i].animator.Play("coin_out");

				// Coin value is the multiplier stage times two with DOUBLE_COINS; stage index 2
				// with the skill gives 2 * 3 = 6 coins.
				int coins = (HasSkill(characterInUse, (int)Skills.DOUBLE_COINS) ? 2 : 1) * (coinMultiplierIdx + 1);
				AddCoins(coins);

				soundManager.Play(SoundIDs.COIN);

				SetPlusCoinAtPosition(coinList[i].transform.position + Vector3.up, coins);
				SetRingFXAtPosition(coinList[i].transform.position);
			}
		}

		// power up spawn
		if (segment >= NO_TUTORIAL && score > countForPowerUp || HasSkill(characterInUse, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT))
		{
			// For that skill the icon fill shows progress toward the next drop.
			if (HasSkill(characterInUse, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT))
				skillImages[skillIconIdx].fillAmount = (float)repeatingPowerUpCounter / (float)tempPowerUpInterval;

			if (repeatingPowerUpCounter > tempPowerUpInterval)
			{
				repeatingPowerUpCounter = 0;

				int powerUpType;
				if (HasSkill(characterInUse, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT))
					powerUpType = rndSkill;
				else
					powerUpType = UnityEngine.Random.Range(0, (int)PowerUp.Type.LEN);

				Vector3 spawnPos = RandomPositionInsideBox(Vector3.zero, new Vector3(spawnRingDimension.x, spawnRingDimension.y, 0));

				Pool<PowerUp> pool = null;
				switch ((PowerUp.Type)powerUpType)
				{
					case PowerUp.Type.FREEZE_RINGS:
						pool = powerUpFreezePool;
						break;
					case PowerUp.Type.REMOVE_RINGS:
						pool = powerUpCleanPool;
						break;
					case PowerUp.Type.RESET_RINGS:
						pool = powerUpResetPool;
						break;
					default:
						Debug.LogError("Power up spawner: there is no powerup defined.");
						break;
				}

				// The skill's drop appears on the player, so it is picked up at once; the next
				// type is then rolled and the icon switched to it.
				if (HasSkill(characterInUse, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT))
				{
					AddPowerUpIconToGame((PowerUp.Type)powerUpType, pool, playerTransform.position);
					skillIconAnimators[skillIconIdx].Play("special_activate");
					rndSkill = UnityEngine.Random.Range(0, (int)PowerUp.Type.LEN);
					EnableSkillIcon(characterInUse);
				}
				else
				{
					AddPowerUpIconToGame((PowerUp.Type)powerUpType, pool, spawnPos);
				}
			}
		}

		// timed skills
		skillTimer -= Time.deltaTime;

		// The cooldown icon fills from 0 to 1 as the timed skill's next drop approaches.
		if (HasCountableSkill(characterInUse))
		{
			if (HasSkill(characterInUse, (int)Skills.REMOVE_RING_BY_TIME))
				skillImages[skillIconIdx].fillAmount = 1f - skillTimer / removeAllRingsInterval;
			else if (HasSkill(characterInUse, (int)Skills.RESET_RINGS_BY_TIME))
				skillImages[skillIconIdx].fillAmount = 1f - skillTimer / resetAllRingsInterval;
			else if (HasSkill(characterInUse, (int)Skills.FREEZE_RINGS_BY_TIME))
				skillImages[skillIconIdx].fillAmount = 1f - skillTimer / freezeAllRingsInterval;
		}

		// Only the first timed skill in this order is used, matching the chain in
		// InitializeValues; the power up is dropped on the player.
		if (skillTimer < 0)
		{
			if (HasSkill(characterInUse, (int)Skills.REMOVE_RING_BY_TIME))
			{
				skillTimer = removeAllRingsInterval;
				AddPowerUpIconToGame(PowerUp.Type.REMOVE_RINGS, powerUpCleanPool, playerTransform.position);
				skillIconAnimators[skillIconIdx].Play("special_activate");
			}
			else if (HasSkill(characterInUse, (int)Skills.RESET_RINGS_BY_TIME))
			{
				skillTimer = resetAllRingsInterval;
				AddPowerUpIconToGame(PowerUp.Type.RESET_RINGS, powerUpResetPool, playerTransform.position);
				skillIconAnimators[skillIconIdx].Play("special_activate");
			}
			else if (HasSkill(characterInUse, (int)Skills.FREEZE_RINGS_BY_TIME))
			{
				skillTimer = freezeAllRingsInterval;
				AddPowerUpIconToGame(PowerUp.Type.FREEZE_RINGS, powerUpFreezePool, playerTransform.position);
				skillIconAnimators[skillIconIdx].Play("special_activate");
			}
		}

		// COMBO_BY_TIME shows the remaining combo time on its icon and resets the combo once the
		// time is up.
		if (HasSkill(characterInUse, (int)Skills.COMBO_BY_TIME))
		{
			skillImages[skillIconIdx].fillAmount = comboTime / timeForCombo;
			comboTime -= Time.deltaTime;

			if (comboTime < 0)
			{
				comboCount = 0;
				comboTimeText.text = "x1";
			}
		}

		// freeze power up
		if (freezeRingsActivated)
		{
			freezeRingTimer -= Time.deltaTime;

			if (freezeRingTimer < 0)
			{
				freezeRingsActivated = false;

				for (int i = ringList.Count - 1; i >= 0; --i)
				{
					ringList[i].time = tempTimeToLose;
					EnableFrozenState(ringList[i], false);

					++ringFrozenCount;
					if (ringFrozenCount >= 50)
						services.ReportProgress("ACHIEVEMENT_ID_FREEZE_50_RINGS", 100, ReportProgressCallback);
				}

				if (ringList.Count >= 6)
					services.ReportProgress("ACHIEVEMENT_ID_FREEZE_6_RINGS_AT_ONCE", 100, ReportProgressCallback);
			}
		}

		// remove power up
		if (cleanAllRings)
		{
			if (ringList.Count > 0)
			{
				if (ringList.Count >= 6)
					services.ReportProgress("ACHIEVEMENT_ID_REMOVE_6_RINGS_AT_ONCE", 100, ReportProgressCallback);

				cleanTimer -= Time.deltaTime;

				if (cleanTimer < 0)
				{
					timeForClean *= 0.5f;
					cleanTimer = timeForClean;

					// A front ring that is already shrinking out stays in the list until it
					// finishes, so that tick removes nothing.
					if (!ringList[0].mustDissapear)
					{
						ringList[0].animator.Play("remove");
						ReturnRing(ringList[0]);

						++ringRemoveCount;
						if (ringRemoveCount >= 50)
							services.ReportProgress("ACHIEVEMENT_ID_REMOVE_50_RINGS", 100, ReportProgressCallback);
					}
				}
			}
			else
			{
				cleanAllRings = false;
			}
		}

		// reset power up
		if (resetTimeActive)
		{
			if (resetIdx < ringList.Count)
			{
				resetTimer -= Time.deltaTime;

				if (resetTimer < 0)
				{
					resetTimer = 0.2f;
					ringList[resetIdx].animator.Play("reset");
					ringList[resetIdx].time = tempTimeToLose;
					ringList[resetIdx].transform.localScale = Vector3.zero;
					ringList[resetIdx].easing = true;
					ringList[resetIdx].easingTime = 0f;
					ringList[resetIdx].step = 0;
					++resetIdx;

					soundManager.Play(SoundIDs.POWER_UP_RESET);

					++ringResetCount;
					if (ringResetCount >= 50)
						services.ReportProgress("ACHIEVEMENT_ID_RESET_50_RINGS", 100, ReportProgressCallback);
				}
			}
			else
			{
				if (resetIdx >= 6)
					services.ReportProgress("ACHIEVEMENT_ID_RESET_6_RINGS_AT_ONCE", 100, ReportProgressCallback);

				resetTimeActive = false;
				resetTimer = 0;
			}
		}

		// power ups
		for (int i = powerUpList.Count - 1; i >= 0; --i)
		{
			PowerUp powerUp = powerUpList[i];
			powerUp.timer -= Time.deltaTime;

			if (powerUp.active)
			{
				if (powerUp.timer < 0)
				{
					powerUp.animator.Play("out");
					powerUp.active = false;
					powerUp.timer = 1.5f;
				}
				else
				{
					Vector3 toPowerUp = powerUp.transform.position - playerTransform.position;
					float minDist = powerUp.radius + playerRadius;
					minDist *= minDist;

					if (toPowerUp.sqrMagnitude < minDist)
					{
						powerUp.active = false;
						powerUp.callback(this);
						powerUp.timer = 1.5f;
						SetRingFXAtPosition(powerUp.transform.position);
						powerUp.animator.Play("grab");
						soundManager.Play(SoundIDs.POWER_UP);
					}
				}
			}
			else if (powerUp.timer < 0)
			{
				powerUp.transform.gameObject.SetActive(false);
				powerUp.transform.position = OUT_OF_SCREEN;
				powerUp.pool.ReturnElementToPool(powerUp);
				powerUpList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Same back ease-out growth as the rings, toward a uniform scale of 1.5.
	/// </summary>
	public static Vector3 ScaleWithEasing(Vector3 scale, float easingTime, float totalTime)
	{
		scale.x = 1.5f * (float)Easing(easingTime, 0, 1, totalTime);
		scale.y = 1.5f * (float)Easing(easingTime, 0, 1, totalTime);
		scale.z = 1.5f;
		return scale;
	}

	// back ease out
	public static double Easing(double t, double b, double c, double d)
	{
		t = t / d - 1;
		return c * (t * t * (2.70158 * t + 1.70158) + 1) + b;
	}

	/// <summary>
	/// Swaps between the normal and the icy ring sprites and sets the ice animators to match.
	/// </summary>
	static void EnableFrozenState(Ring ring, bool enable)
	{
		ring.spriteBack.enabled = !enable;
		ring.spriteFore.enabled = !enable;
		ring.spriteBackFrozen.enabled = enable;
		ring.spriteForeFrozen.enabled = enable;
		ring.spriteBackShine1.enabled = enable;
		ring.spriteBackShine2.enabled = enable;
		ring.spriteForeShine1.enabled = enable;
		ring.spriteForeShine2.enabled = enable;

		if (enable)
		{
			ring.animatorBackFrozen.Play("idle");
			ring.animatorForeFrozen.Play("idle");
		}
		else
		{
			ring.animatorBackFrozen.Play("no_ice");
			ring.animatorForeFrozen.Play("no_ice");
		}
	}

	/// <summary>
	/// Moves the one shared explosion effect and replays all of its particle systems.
	/// </summary>
	void SetExplosionAtPosition(Vector3 pos)
	{
		explosionTransform.position = pos;

		for (int i = 0, count = explosionParticles.Length; i < count; ++i)
			explosionParticles[i].Play();
	}

	/// <summary>
	/// Uses the jump effects in turn, so a sixth jump reuses the first effect.
	/// </summary>
	void SetJumpFXAtPosition(Vector3 pos)
	{
		jumpFxTransform[jumpFXIdx].position = pos;
		jumpFXs[jumpFXIdx].Play();
		++jumpFXIdx;
		jumpFXIdx %= JUMP_FX_COUNT;
	}

	/// <summary>
	/// Starts the ring's shrink-out and scores it: one point, plus one for a near-death take, plus
	/// the current combo before it grows. With a combo of 2 and a near-death take that is 1 + 1 + 2
	/// = 4 points, after which the combo becomes 3.
	/// </summary>
	void ReturnRing(Ring ring)
	{
		ring.mustDissapear = true;
		ring.speed = -20f;

		int points = 1;

		ReturnWarningFeedback(ring);
		SetRingFXAtPosition(ring.transform.position);

		// A take inside the near-death window shows its floating text and a "+1" just below the
		// ring.
		if (ring.time < tempNearDeathTime)
		{
			nearDeathText.transform.position = Camera.main.WorldToScreenPoint(ring.transform.position - Vector3.up);
			nearDeathText.enabled = true;
			nearDeathAnimator.Play("in");
			deathTimer = 1f;

			SetPlusMsgAtPosition(ring.transform.position - Vector3.up * 1.5f, 1);

			++points;
			++nearDeathCounter;

			if (nearDeathCounter >= 25)
				services.ReportProgress("ACHIEVEMENT_ID_NICK_OF_TIME_25", 100, ReportProgressCallback);
		}

		// Each ring refills the COMBO_BY_TIME window.
		if (HasSkill(characterInUse, (int)Skills.COMBO_BY_TIME))
		{
			comboTime = timeForCombo;
			skillIconAnimators[skillIconIdx].Play("special_activate");
		}

		points += comboCount;

		int prevScore = score;
		score += points;
		totalRingCount += points;

		// At most one multiplier stage is gained per ring, even if the score jumps past two
		// thresholds.
		if (coinMultiplierIdx < coinMultiplierValues.Length && score > coinMultiplierValues[coinMultiplierIdx])
		{
			++coinMultiplierIdx;
			coinMultiplierText.text = StupidGC.ToString(Locale.Get(-312030186), coinMultiplierIdx + 1);
			coinMultiplierAnimator.Play("in");
			soundManager.Play(SoundIDs.COIN_MULT);
		}

		// Each score achievement fires only on the ring that crosses its threshold.
		if (prevScore < 100 && score >= 100)
			services.ReportProgress("ACHIEVEMENT_ID_SCORE_100", 100, ReportProgressCallback);

		if (prevScore < 250 && score >= 250)
			services.ReportProgress("ACHIEVEMENT_ID_SCORE_250", 100, ReportProgressCallback);

		if (prevScore < 500 && score >= 500)
			services.ReportProgress("ACHIEVEMENT_ID_SCORE_500", 100, ReportProgressCallback);

		// One ring's points advance the enemy, power-up and coin spawn counters together.
		resizeCount += points;
		repeatingEnemyCounter += points;
		repeatingPowerUpCounter += points;
		repeatingCoinCounter += points;

		++comboCount;

		soundManager.Play(SoundIDs.RING);

		if (comboCount > 0)
		{
			SetPlusMsgAtPosition(ring.transform.position + Vector3.up, comboCount);

			// A combo above five also awards one coin per ring.
			if (comboCount > 5)
			{
				AddCoins(1);
				SetPlusCoinAtPosition(ring.transform.position + Vector3.up * 2f, 1);
			}

			int soundIdx = comboCount - 1;
			if (soundIdx >= comboSounds.Length)
				soundIdx = comboSounds.Length - 1;

			soundManager.Play(comboSounds[soundIdx]);
		}

		if (HasSkill(characterInUse, (int)Skills.COMBO_BY_TIME))
			comboTimeText.text = StupidGC.ToString("x", comboCount);
		else
			CheckNoHandsTextToAppear(ring);

		gameScoreText.text = score.ToString();

		// The high score banner shows once per round, and not on a player's very first scored run,
		// when maxScore is still zero.
		if (!maxScoreReached && maxScore > 0 && score > maxScore)
		{
			maxScoreReached = true;
			cannonAnimator.Play("cannon_in");
			newHighScoreAnimator.Play("in");
			soundManager.Play(SoundIDs.HIGH_SCORE);
		}
	}

	/// <summary>
	/// With no ring given, every live warning is dismissed.
	/// </summary>
	void ReturnWarningFeedback()
	{
		ReturnWarningFeedback(null);
	}

	void ReturnWarningFeedback(Ring ring)
	{
		for (int i = warningList.Count - 1; i >= 0; --i)
		{
			Warning warning = warningList[i];

			if (warning.mustDissapear)
				continue;

			// Matches by instance ID against the ring's transform; a warning that has lost its
			// target is only dismissed by the no-ring call.
			if (ring == null || (warning.target != null && warning.target.GetInstanceID() == ring.transform.GetInstanceID()))
			{
				warning.target = null;
				warning.mustDissapear = true;
				warning.time = 1f;
				warning.animator.Play("out");
			}
		}
	}

	/// <summary>
	/// If the pool returns nothing the effect is simply not shown.
	/// </summary>
	void SetRingFXAtPosition(Vector3 position)
	{
		RingFX fx = ringFXPool.GetElementFromPool();

		if (fx == null)
			return;

		fx.transform.gameObject.SetActive(true);

		for (int i = 0, count = fx.particles.Length; i < count; ++i)
			fx.particles[i].Play();

		fx.timer = 2f;
		fx.transform.position = position;
		ringFXList.Add(fx);
	}

	/// <summary>
	/// Weighted random pick. The weights are normalised in place, changing the caller's array; for
	/// weights {0, 2, 1, 1} and a roll of 0.6 the running sums are 0, 0.5 and 0.75, so index 2 is
	/// chosen. Returns -1 if no running sum exceeds the roll.
	/// </summary>
	int RoulleteWheelSelection(float[] vals)
	{
		float rnd = UnityEngine.Random.value;
		float total = 0;
		float accum = 0;
		int count = vals.Length;

		for (int i = count - 1; i >= 0; --i)
			total += vals[i];

		for (int i = count - 1; i >= 0; --i)
			vals[i] /= total;

		for (int i = 0; i < count; ++i)
		{
			accum += vals[i];
			if (accum > rnd)
				return i;
		}

		return -1;
	}

	void ReportProgressCallback(bool result)
	{
		Debug.Log("ReportProgressCallback() - result: " + result);
	}

	/// <summary>
	/// Takes a pickup from the given pool and places it live at the position; returns false, with
	/// nothing spawned, when the pool returns nothing.
	/// </summary>
	bool AddPowerUpIconToGame(PowerUp.Type type, Pool<PowerUp> pool, Vector3 position)
	{
		PowerUp powerUp = pool.GetElementFromPool();

		if (powerUp != null)
		{
			powerUp.pool = pool;
			powerUp.type = type;
			powerUp.transform.gameObject.SetActive(true);
			powerUp.transform.position = position;
			powerUp.radius = 1f;
			powerUp.timer = enableTime;
			powerUp.animator.Play("in");
			powerUp.active = true;
			powerUpList.Add(powerUp);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Freezes every ring now on screen with a full lifetime; rings spawned during the freeze are
	/// frozen at spawn, and Update lifts the freeze after freezingTime.
	/// </summary>
	static void PowerUpFreezeRings(Game game)
	{
		game.freezeRingsActivated = true;
		game.freezeRingTimer = game.freezingTime;

		for (int i = game.ringList.Count - 1; i >= 0; --i)
		{
			Ring ring = game.ringList[i];
			ring.time = game.tempTimeToLose;
			ring.animator.Play("freeze");
			EnableFrozenState(ring, true);
		}

		game.soundManager.Play(SoundIDs.POWER_UP_FREEZE);
	}

	/// <summary>
	/// Starts the one-by-one ring removal run by Update, with a first delay of 0.3 seconds.
	/// </summary>
	static void PowerUpRemoveRings(Game game)
	{
		game.cleanAllRings = true;
		game.timeForClean = 0.3f;
		game.cleanTimer = game.timeForClean;
		game.soundManager.Play(SoundIDs.POWER_UP_CLEAR);
	}

	/// <summary>
	/// Starts the one-by-one ring reset run by Update and removes all warnings, since every ring is
	/// about to restart.
	/// </summary>
	static void PowerUpResetRingsTime(Game game)
	{
		game.resetTimeActive = true;
		game.resetTimer = 0.2f;
		game.resetIdx = 0;
		game.ReturnWarningFeedback();
	}

	//=====================================
	//===============POOLS=================
	//=====================================
	Ring CreateRing()
	{
		GameObject clone = (GameObject)Instantiate(ringPrefab, OUT_OF_SCREEN, Quaternion.identity);

		Ring ring = new Ring();
		ring.transform = clone.transform;
		ring.collider = clone.GetComponentInChildren<BoxCollider>();
		ring.animator = clone.GetComponent<Animator>();
		ring.spriteBack = ring.transform.Find("Cylinder/ring_back").GetComponent<SpriteRenderer>();
		ring.spriteFore = ring.transform.Find("Cylinder/ring_fore").GetComponent<SpriteRenderer>();
		ring.spriteBackFrozen = ring.transform.Find("Cylinder/ring_back_ice").GetComponent<SpriteRenderer>();
		ring.spriteForeFrozen = ring.transform.Find("Cylinder/ring_fore_ice").GetComponent<SpriteRenderer>();
		ring.spriteBackShine1 = ring.transform.Find("Cylinder/ring_back_ice/ring_shine_1").GetComponent<SpriteRenderer>();
		ring.spriteBackShine2 = ring.transform.Find("Cylinder/ring_back_ice/ring_shine_2").GetComponent<SpriteRenderer>();
		ring.spriteForeShine1 = ring.transform.Find("Cylinder/ring_fore_ice/ring_shine_1").GetComponent<SpriteRenderer>();
		ring.spriteForeShine2 = ring.transform.Find("Cylinder/ring_fore_ice/ring_shine_2").GetComponent<SpriteRenderer>();
		ring.animatorBackFrozen = ring.transform.Find("Cylinder/ring_back_ice").GetComponent<Animator>();
		ring.animatorForeFrozen = ring.transform.Find("Cylinder/ring_fore_ice").GetComponent<Animator>();

		clone.SetActive(false);
		return ring;
	}

	Coin CreateCoin()
	{
		GameObject clone = (GameObject)Instantiate(coinPrefab, OUT_OF_SCREEN, Quaternion.identity);

		Coin coin = new Coin();
		coin.transform = clone.transform;
		coin.collider = clone.transform.Find("collider").GetComponent<Collider>();
		coin.animator = clone.GetComponent<Animator>();
		coin.time = -1f;
		coin.dead = false;
		coin.renderer = clone.transform.Find("mesh").GetComponent<MeshRenderer>();
		// A negative sorting order draws coins behind sprites at the default order.
		coin.renderer.sortingOrder = -10;

		clone.SetActive(false);
		return coin;
	}

	Enemy CreateEnemy()
	{
		Enemy enemy = new Enemy();
		GameObject clone = (GameObject)Instantiate(enemyPrefab, OUT_OF_SCREEN, Quaternion.identity);
		enemy.transform = clone.transform;
		enemy.animator = enemy.transform.Find("Enemy").GetComponent<Animator>();
		clone.SetActive(false);
		return enemy;
	}

	Warning CreateWarning()
	{
		Warning warning = new Warning();
		GameObject clone = (GameObject)Instantiate(warningPrefab, OUT_OF_SCREEN, Quaternion.identity);
		warning.transform = clone.transform;
		warning.animator = clone.GetComponent<Animator>();
		clone.SetActive(false);
		return warning;
	}

	RingFX CreateRingFX()
	{
		RingFX fx = new RingFX();
		GameObject clone = (GameObject)Instantiate(ringFXPrefab, OUT_OF_SCREEN, Quaternion.identity);
		fx.transform = clone.transform;
		fx.particles = clone.GetComponentsInChildren<ParticleSystem>();
		clone.SetActive(false);
		return fx;
	}

	PowerUp CreatePowerUpFreeze()
	{
		PowerUp powerUp = new PowerUp();
		powerUp.type = PowerUp.Type.FREEZE_RINGS;
		GameObject clone = (GameObject)Instantiate(freezePrefab, OUT_OF_SCREEN, Quaternion.identity);
		powerUp.transform = clone.transform;
		powerUp.callback = PowerUpFreezeRings;
		powerUp.animator = clone.GetComponent<Animator>();
		clone.SetActive(false);
		return powerUp;
	}

	PowerUp CreatePowerUpReset()
	{
		PowerUp powerUp = new PowerUp();
		powerUp.type = PowerUp.Type.RESET_RINGS;
		GameObject clone = (GameObject)Instantiate(resetPrefab, OUT_OF_SCREEN, Quaternion.identity);
		powerUp.transform = clone.transform;
		powerUp.callback = PowerUpResetRingsTime;
		powerUp.animator = clone.GetComponent<Animator>();
		clone.SetActive(false);
		return powerUp;
	}

	PowerUp CreatePowerUpClean()
	{
		PowerUp powerUp = new PowerUp();
		powerUp.type = PowerUp.Type.REMOVE_RINGS;
		GameObject clone = (GameObject)Instantiate(removePrefab, OUT_OF_SCREEN, Quaternion.identity);
		powerUp.transform = clone.transform;
		powerUp.callback = PowerUpRemoveRings;
		powerUp.animator = clone.GetComponent<Animator>();
		clone.SetActive(false);
		return powerUp;
	}

	//=====================================
	//==========FLOATING MESSAGES==========
	//=====================================
	void SetPlusMsgAtPosition(Vector3 worldPos, int count)
	{
		for (int i = 0; i < plusMsgCount; ++i)
		{
			if (!plusMsgs[i].gameObject.activeSelf)
			{
				plusMsgs[i].gameObject.SetActive(true);
				plusMsgs[i].position = Camera.main.WorldToScreenPoint(worldPos);
				plusMsgsTime[i] = 1f;
				plusMsgsText[i].text = StupidGC.ToString("+", count);

				int fontSize = 26 + (count - 1) * 6;
				if (fontSize > 56)
					fontSize = 56;

				plusMsgsText[i].fontSize = fontSize;
				plusMsgAnimators[i].Play("in");
				return;
			}
		}
	}

	/// <summary>
	/// Same reuse scheme as the score texts, with a fixed font size.
	/// </summary>
	void SetPlusCoinAtPosition(Vector3 worldPos, int amount = 1)
	{
		for (int i = 0; i < plusCoinCount; ++i)
		{
			if (!plusCoinMsgs[i].gameObject.activeSelf)
			{
				plusCoinMsgs[i].gameObject.SetActive(true);
				plusCoinMsgs[i].position = Camera.main.WorldToScreenPoint(worldPos);
				plusCoinTime[i] = 1f;
				plusCoinText[i].text = StupidGC.ToString("+", amount);
				plusCoinAnimators[i].Play("in");
				return;
			}
		}
	}

	//=====================================
	//==========STAGE AND COLLISION========
	//=====================================
	void UpdateStageLimits()
	{
		stageLimits.left = leftLimit.position.x;
		stageLimits.right = rightLimit.position.x;
		stageLimits.up = ceilingLimit.position.y;
		stageLimits.down = bottomLimit.position.y;
	}

	/// <summary>
	/// Uniform random point in an axis-aligned box around center, with z left at zero.
	/// </summary>
	Vector3 RandomPositionInsideBox(Vector3 center, Vector3 size)
	{
		float halfX = size.x / 2f;
		float halfY = size.y / 2f;
		float left = center.x - halfX;
		float right = center.x + halfX;
		float top = center.y + halfY;
		float bottom = center.y - halfY;

		Vector3 pos = Vector3.zero;
		pos.x = UnityEngine.Random.Range(left, right);
		pos.y = UnityEngine.Random.Range(top, bottom);
		return pos;
	}

	/// <summary>
	/// Returns idx if that slot is free, otherwise the next free slot, wrapping round; with five
	/// slots, idx 3 and slots 3 and 4 taken, the result is 0. If every slot is taken it returns the
	/// starting index.
	/// </summary>
	int GetEmptyRingSlot(int idx)
	{
		if (!ringSlots[idx])
			return idx;

		int startIdx = idx;

		while (true)
		{
			++idx;
			idx %= ringSlots.Length;

			if (startIdx == idx)
			{
				Debug.Log("CICLO COMPLETO");
				return idx;
			}

			if (!ringSlots[idx])
				return idx;
		}
	}

	/// <summary>
	/// Treats the ring as a 2D rectangle and the player as a circle, ignoring z. It reports a hit
	/// when the circle's centre lies inside the rectangle, when the circle point nearest the
	/// rectangle centre lies inside it, or when a rectangle corner lies inside the circle.
	/// </summary>
	bool CheckCollisionSquareSphere(Vector3 squareCenter, Vector3 squareSize, Vector3 spherePos, float sphereRadius)
	{
		squareCenter.z = squareSize.z = spherePos.z = 0;

		float halfX = squareSize.x / 2f;
		float halfY = squareSize.y / 2f;
		float left = squareCenter.x - halfX;
		float right = squareCenter.x + halfX;
		float top = squareCenter.y + halfY;
		float bottom = squareCenter.y - halfY;

		// sphere center inside the square
		if (left < spherePos.x && spherePos.x < right && bottom < spherePos.y && spherePos.y < top)
			return true;

		// closest point of the sphere towards the square center
		Vector3 p = squareCenter - spherePos;
		p.Normalize();
		p *= sphereRadius;
		p += spherePos;

		if (left < p.x && p.x < right && bottom < p.y && p.y < top)
			return true;

		// square corners inside the sphere
		Vector3 dist;
		float sqrRadius = sphereRadius * sphereRadius;

		p.x = left;
		p.y = top;
		dist = p - spherePos;
		if (dist.sqrMagnitude < sqrRadius)
			return true;

		p.x = right;
		p.y = top;
		dist = p - spherePos;
		if (dist.sqrMagnitude < sqrRadius)
			return true;

		p.x = right;
		p.y = bottom;
		dist = p - spherePos;
		if (dist.sqrMagnitude < sqrRadius)
			return true;

		p.x = left;
		p.y = bottom;
		dist = p - spherePos;
		if (dist.sqrMagnitude < sqrRadius)
			return true;

		return false;
	}

	/// <summary>
	/// Strict 2D point-in-rectangle test; points exactly on an edge count as outside.
	/// </summary>
	bool CheckPointInsideSquare(Vector3 center, Vector3 size, Vector3 point)
	{
		float halfX = size.x / 2f;
		float halfY = size.y / 2f;
		float left = center.x - halfX;
		float right = center.x + halfX;
		float top = center.y + halfY;
		float bottom = center.y - halfY;

		return left < point.x && point.x < right && bottom < point.y && point.y < top;
	}

	//==================================
	//=====CHARACTERS CUSTOMISATION=====
	//==================================
	void SetRagdollPosAndRot()
	{
		int ragdollCount = ragdollTrans.Length;

		for(int i = 0; i < ragdollCount; ++i) 
		{
			ragdollTrans[i].position = ragdollPos[i];
			ragdollTrans[i].rotation = ragdollRot[i];
		}

	}


	/// <summary>
	/// Turns physics on or off for all ragdoll parts by switching their rigidbodies between dynamic
	/// and kinematic.
	/// </summary>
	void EnableRagdollPhysics(bool enable)
	{
		int count = ragdollRBodies.Length;

		for(int i = count-1; i >= 0 ; --i)
			ragdollRBodies[i].isKinematic = !enable;
	}

    /// <summary>
    /// GetComponentsInChildren also returns the root transform, so the root's pose is captured too.
    /// </summary>
    void GetRagdollTransforms()
	{
        ragdollTrans = ragdoll.GetComponentsInChildren<Transform>();
		int size = ragdollTrans.Length;
		ragdollPos = new Vector3[size];
		ragdollRot = new Quaternion[size];
		
		for(int i = 0; i < size; ++i) {
			
			ragdollPos[i] = ragdollTrans[i].position;
			ragdollRot[i] = ragdollTrans[i].rotation;
			
		}
	}
	
	/// <summary>
	/// The root's own renderer is the body; the other parts are found by fixed child names.
	/// </summary>
	SpriteRenderer[] GetRendererParts(Transform root)
	{
        SpriteRenderer[] tempRenderers = new SpriteRenderer[(int)Parts.LEN];

        tempRenderers[(int)Parts.BODY] = root.GetComponent<SpriteRenderer>();
		tempRenderers[(int)Parts.LEG_RIGHT] = root.Find("legR").GetComponent<SpriteRenderer>();
		tempRenderers[(int)Parts.LEG_LEFT] = root.Find("legL").GetComponent<SpriteRenderer>();
		tempRenderers[(int)Parts.ARM_LEFT] = root.Find("armL").GetComponent<SpriteRenderer>();
		tempRenderers[(int)Parts.ARM_RIGHT] = root.Find("armR").GetComponent<SpriteRenderer>();
        tempRenderers[(int)Parts.HEAD] = root.Find("head").GetComponent<SpriteRenderer>();
        tempRenderers[(int)Parts.HAT] = root.Find("head/hat").GetComponent<SpriteRenderer>();
        tempRenderers[(int)Parts.CAPE] = root.Find("cape").GetComponent<SpriteRenderer>();
		
		return tempRenderers;

	}

	/// <summary>
	/// Copies one character's sprites onto the ragdoll parts; both legs share one sprite and both
	/// arms share another.
	/// </summary>
	void SetRendererParts(SpriteRenderer[] renders, CharacterParts[] config, int id)
	{
		renders[(int)Parts.BODY].sprite = config[id].body;
		renders[(int)Parts.LEG_RIGHT].sprite = config[id].leg;
		renders[(int)Parts.LEG_LEFT].sprite = config[id].leg;
		renders[(int)Parts.ARM_LEFT].sprite = config[id].arm;
		renders[(int)Parts.ARM_RIGHT].sprite = config[id].arm;
		renders[(int)Parts.HEAD].sprite = config[id].head;
		renders[(int)Parts.HAT].sprite = config[id].hat;
		renders[(int)Parts.CAPE].sprite = config[id].cape;
	}
	
	/// <summary>
	/// Indexes into the renderer array built by GetRendererParts; LEN sizes it.
	/// </summary>
	enum Parts
	{
        CAPE =0,
        LEG_LEFT ,
		LEG_RIGHT,
		ARM_LEFT,
		ARM_RIGHT,
		BODY,
		HEAD,
		HAT,
		LEN
    }
	
	/// <summary>
	/// Looks up every UI object the game uses by its hierarchy name and creates the floating texts;
	/// Start calls it before any of these references are read.
	/// </summary>
	void SetAllUIReferenceLifeTheUniverseAndEverything()
    {
        uiScreens = new GameObject[UI_SCREEN_LEN];
        uiScreens[UI_SCREEN_GAMEPLAY] = GameObject.Find("GameplayCanvas");
        uiScreens[UI_SCREEN_MENU] = GameObject.Find("MenuCanvas/MainMenu");
        uiScreens[UI_SCREEN_RATE] = GameObject.Find("MenuCanvas/RateThisApp");
        uiScreens[UI_SCREEN_CHARACTER] = GameObject.Find("CanvasCharacter");
        uiScreens[UI_SCREEN_CONTINUE] = GameObject.Find("ReviveCanvas");
        uiScreens[UI_SCREEN_LOADING] = GameObject.Find("LoadingCanvas");
        uiScreens[UI_SCREEN_MORE_COINS] = GameObject.Find("MoreCoinsCanvas");

        scoreText = uiScreens[UI_SCREEN_MENU].transform.FindChild("GameScore").Find("score").GetComponent<Text>();
        maxText = uiScreens[UI_SCREEN_MENU].transform.FindChild("GameScore").Find("highest").GetComponent<Text>();
        inGameMaxText = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("GameScore").Find("highest").GetComponent<Text>();
        gameScoreText = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("GameScore").Find("score").GetComponent<Text>();
        noHandsText = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("FeedbackText").GetComponent<Text>();
        nearDeathText = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("NearDeathText").GetComponent<Text>();
        coinCanvasText = GameObject.Find("CoinsCanvas/bg/Text").GetComponent<Text>();
        gachaPriceText = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha").FindChild("Cost").GetComponent<Text>();
        charSelectButtonText = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("container").FindChild("ConfirmButton").FindChild("Text").GetComponent<Text>();
        charSelectionTitle = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("container").FindChild("Name").GetComponent<Text>();
        charSelectionDescription = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("container").FindChild("Description").GetComponent<Text>();
        moreCoinsReward = uiScreens[UI_SCREEN_MORE_COINS].transform.Find("Container/text2").GetComponent<Text>();
        moreCoinsCloseButtonText = uiScreens[UI_SCREEN_MORE_COINS].transform.Find("CancelButton/Text").GetComponent<Text>();

        mainMenuAnimator = uiScreens[UI_SCREEN_MENU].GetComponent<Animator>();
        inGameScoreAnimator = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("GameScore").GetComponent<Animator>();
        noHandsAnimator = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("FeedbackText").GetComponent<Animator>();
		nearDeathAnimator = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("NearDeathText").GetComponent<Animator>();
		exitCanvas = GameObject.Find("CanvasExit");
		exitConfirmationAnimator = exitCanvas.GetComponent<Animator>();
        continueAnimator = uiScreens[UI_SCREEN_CONTINUE].GetComponent<Animator>();
		newHighScoreAnimator = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("NewHighscoreText").GetComponent<Animator>();
		rateAnimator = uiScreens[UI_SCREEN_RATE].GetComponent<Animator>();
        rateContainerAnimator = uiScreens[UI_SCREEN_RATE].transform.FindChild("container").GetComponent<Animator>();
        charSelectionAnimator = uiScreens[UI_SCREEN_CHARACTER].GetComponent<Animator>();
        loadingAnimator = uiScreens[UI_SCREEN_LOADING].GetComponent<Animator>();
        moreCoinsAnimator = uiScreens[UI_SCREEN_MORE_COINS].GetComponent<Animator>();
        showTabButtonAnimator = uiScreens[UI_SCREEN_MENU].transform.FindChild("Tab").GetComponent<Animator>();
        characterAlertAnimator = uiScreens[UI_SCREEN_MENU].transform.FindChild("Characters").FindChild("alert").GetComponent<Animator>();
        gachaAlertAnimator = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha").FindChild("alert").GetComponent<Animator>();
        gachaInsufficientAnimator = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha").FindChild("insufficient").GetComponent<Animator>();
        gachaSpecialOffer = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha").FindChild("specialOffer").gameObject;
		restoreButton = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("RestoreButton").gameObject;

		logInButton = uiScreens[UI_SCREEN_MENU].transform.FindChild("Tab/Login").GetComponent<Toggle>();
		soundOnToggle = uiScreens[UI_SCREEN_MENU].transform.FindChild("Tab/SoundOnOffToggle").GetComponent<Toggle>();

		blackCanvas = GameObject.Find("MenuCanvas/BlackCanvas");
        blackCanvas2 = uiScreens[UI_SCREEN_GAMEPLAY].transform.Find("BlackCanvas2").gameObject;
        logInGameObject = uiScreens[UI_SCREEN_MENU].transform.FindChild("Tab/Login").gameObject;
		tutorial = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("Tutorial").gameObject;
		gachaButton = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha").GetComponent<Button>();
		freeCoinsButton = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("VideoButton").GetComponent<Button>();
        continueCooldown = uiScreens[UI_SCREEN_CONTINUE].transform.FindChild("ReviveButton").FindChild("cooldown").GetComponent<Image>();
        
		charCarrouselSel = uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("container").FindChild("Scroll").GetComponent<CarrouselSelection>();

        // Ten floating score texts and ten floating coin texts are created here; Start then moves
        // them under the UI canvas.
        plusMsgsText = new Text[10];

        for (int i = 0; i < 10; ++i)
        {
            GameObject clone = (GameObject)Instantiate(plusMsgPrefab, OUT_OF_SCREEN, Quaternion.identity);
            clone.transform.parent = uiScreens[UI_SCREEN_GAMEPLAY].transform;
            plusMsgsText[i] = clone.GetComponent<Text>();
        }

        plusCoinText = new Text[10];

        for (int i = 0; i < 10; ++i)
        {
            GameObject clone = (GameObject)Instantiate(plusCoinMsgPrefab, OUT_OF_SCREEN, Quaternion.identity);
            clone.transform.parent = uiScreens[UI_SCREEN_GAMEPLAY].transform;
            plusCoinText[i] = clone.GetComponent<Text>();
        }

		specialIcon = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("Special").gameObject;

		// Sized for the five skill icons; the icon, its cooldown image and its animator share each
		// index.
		skillIcons = new GameObject[ICON_TIMECOMBO_IDX + 1];
		skillImages = new Image[ICON_TIMECOMBO_IDX + 1];
		skillIconAnimators = new Animator[ICON_TIMECOMBO_IDX + 1];
		
		skillIcons[ICON_FREEZE_IDX] = specialIcon.transform.FindChild("Freeze").gameObject;
		skillIcons[ICON_REMOVE_IDX] = specialIcon.transform.FindChild("Remove").gameObject;
		skillIcons[ICON_RESET_IDX] = specialIcon.transform.FindChild("Reset").gameObject;
		skillIcons[ICON_SHIELD_IDX] = specialIcon.transform.FindChild("Shield").gameObject;

		skillIcons[ICON_TIMECOMBO_IDX] = specialIcon.transform.FindChild("Combo").gameObject;
		comboTimeText = skillIcons[ICON_TIMECOMBO_IDX].transform.Find("icon/combo").GetComponent<Text>();

		for (int i = ICON_REMOVE_IDX; i <= ICON_TIMECOMBO_IDX; ++i)
		{
		    skillImages[i] = skillIcons[i].transform.FindChild("cooldown").GetComponent<Image>();
		}

		for (int i = ICON_REMOVE_IDX; i <= ICON_TIMECOMBO_IDX; ++i)
		{
		    skillIconAnimators[i] = skillIcons[i].GetComponent<Animator>();
		}

		coinMultiplierGO = uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("CoinMultiplier").gameObject;
        coinMultiplierAnimator = coinMultiplierGO.GetComponent<Animator>();
        coinMultiplierText = coinMultiplierGO.transform.FindChild("Panel").FindChild("text").GetComponent<Text>();

		starToggles[0] = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/stars/star1").GetComponent<Toggle>();
		starToggles[1] = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/stars/star2").GetComponent<Toggle>();
		starToggles[2] = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/stars/star3").GetComponent<Toggle>();
		starToggles[3] = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/stars/star4").GetComponent<Toggle>();
		starToggles[4] = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/stars/star5").GetComponent<Toggle>();

        SetLocalizationTexts();
    }

   /// <summary>
   /// Fills the fixed labels from the locale table; the rate screen texts are also kept in fields
   /// because they change as stars are picked.
   /// </summary>
   void SetLocalizationTexts()
   {
		tutorial.transform.FindChild("TutorialText").GetComponent<Text>().text = Locale.Get(1506105687);
		uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("GameScore/highestTitle").GetComponent<Text>().text = Locale.Get(-181411506);
		uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("FeedbackText").GetComponent<Text>().text = Locale.Get(-1082922049);
		uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("NearDeathText").GetComponent<Text>().text = Locale.Get(-1258928942);
		uiScreens[UI_SCREEN_GAMEPLAY].transform.FindChild("NewHighscoreText/Panel/text").GetComponent<Text>().text = Locale.Get(-825261128);
		uiScreens[UI_SCREEN_MENU].transform.FindChild("GameScore/highestTitle").GetComponent<Text>().text = Locale.Get(295896546);
		uiScreens[UI_SCREEN_RATE].transform.FindChild("container/Text").GetComponent<Text>().text = Locale.Get(1609042143);
		rateButtonText = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/YesButton/Text").GetComponent<Text>();
		rateHeaderText = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/Text").GetComponent<Text>();
		rateDescriptionText = uiScreens[UI_SCREEN_RATE].transform.FindChild("container/Description").GetComponent<Text>();
		rateButtonText.text = Locale.Get(-1464320272);
		rateHeaderText.text = Locale.Get(1442429130);
		rateDescriptionText.text = Locale.Get(-895121206);
		uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("RestoreButton/Text").GetComponent<Text>().text = Locale.Get(906281704);
		uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("container/Title").GetComponent<Text>().text = Locale.Get(-1426277650);
		uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("VideoButton/Cost").GetComponent<Text>().text = Locale.Get(-1381050285);
		uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha/insufficient/needMore").GetComponent<Text>().text = Locale.Get(1570585591);
		uiScreens[UI_SCREEN_CHARACTER].transform.FindChild("Gacha/specialOffer").GetComponent<Text>().text = Locale.Get(471415125);
		uiScreens[UI_SCREEN_MORE_COINS].transform.FindChild("CancelButton/Text").GetComponent<Text>().text = Locale.Get(-1675281887);
		uiScreens[UI_SCREEN_MORE_COINS].transform.FindChild("Container/text1").GetComponent<Text>().text = Locale.Get(-1184577210);
		uiScreens[UI_SCREEN_MORE_COINS].transform.FindChild("Container/text3").GetComponent<Text>().text = Locale.Get(-1184577208);
		uiScreens[UI_SCREEN_LOADING].transform.FindChild("loading/text").GetComponent<Text>().text = Locale.Get(258418301);
		uiScreens[UI_SCREEN_CONTINUE].transform.FindChild("CancelButton/Text").GetComponent<Text>().text = Locale.Get(272113731);
		uiScreens[UI_SCREEN_CONTINUE].transform.FindChild("ReviveButton/Button/text1").GetComponent<Text>().text = Locale.Get(762818408);
		uiScreens[UI_SCREEN_CONTINUE].transform.FindChild("ReviveButton/Button/text2").GetComponent<Text>().text = Locale.Get(762818409);
		exitCanvas.transform.FindChild("container/Text").GetComponent<Text>().text = Locale.Get(-1422777683);
    }
	
	/// <summary>
	/// Hides all skill icons, resets their fill, then shows the one icon for the character's
	/// countable skill and records it in skillIconIdx. The random power-up skill uses rndSkill
	/// directly as the icon index, which works because PowerUp.Type values match the first three
	/// icon indexes.
	/// </summary>
	void EnableSkillIcon(int charIdx)
	{
		for (int i = skillIcons.Length-1; i >= 0; --i)
		{
		    skillIcons[i].SetActive(false);
		    skillImages[i].fillAmount = 1.0f;
		}

		if(!HasCountableSkill(charIdx))
			return;
		
	    if(HasSkill(charIdx, (int)Skills.FREEZE_RINGS_BY_TIME))
		{
		    skillIcons[ICON_FREEZE_IDX].SetActive(true);
		    skillIconIdx = ICON_FREEZE_IDX;
		}
		else if(HasSkill(charIdx, (int)Skills.RANDOM_POWER_UP_BY_RING_COUNT))
		{
		    skillIcons[rndSkill].SetActive(true);
            skillIconIdx = rndSkill;
		}
		else if(HasSkill(charIdx, (int)Skills.REMOVE_RING_BY_TIME))
		{
			skillIcons[ICON_REMOVE_IDX].SetActive(true);
			skillIconIdx = ICON_REMOVE_IDX;
		}
		else if(HasSkill(charIdx, (int)Skills.RESET_RINGS_BY_TIME))
		{
			skillIcons[ICON_RESET_IDX].SetActive(true);
			skillIconIdx = ICON_RESET_IDX;
		}
		else if(HasSkill(charIdx, (int)Skills.RESIST_1_EXPLOTION))
		{
            skillIcons[ICON_SHIELD_IDX].SetActive(true);
            skillIconIdx = ICON_SHIELD_IDX;
		}
		else if(HasSkill(charIdx, (int)Skills.RESIST_3_EXPLOTIONS))
		{
            skillIcons[ICON_SHIELD_IDX].SetActive(true);
            skillIconIdx = ICON_SHIELD_IDX;
		}
		else if(HasSkill(charIdx, (int)Skills.COMBO_BY_TIME))
		{
            skillIcons[ICON_TIMECOMBO_IDX].SetActive(true);
            skillIconIdx = ICON_TIMECOMBO_IDX;			
		}
	}

	//==============================
	//====SCREEN MANIPULATION=======
	//==============================
	
	void EnableUIScreen(int idx)
	{
        prevScreenIdx = currentScreenIdx;
        currentScreenIdx = idx;

		int count = uiScreens.Length;

        for (int i = 0; i < count; ++i)
        {
            uiScreens[i].SetActive(i == currentScreenIdx || i == prevScreenIdx);
        }

        if(prevScreenIdx != -1)
            PushScreenToDisable(uiScreens[prevScreenIdx], 2.0f);
	}

    /// <summary>
    /// Scans every entry starting after disableIdx: if the screen is already queued, that entry is
    /// cleared and nothing is queued; otherwise the screen is written into the entry at disableIdx.
    /// </summary>
    void PushScreenToDisable(GameObject s, float time)
    {
        int idx = disableIdx+1;
        idx %= disableQueue.Length;
        for(int i = 0; i < disableQueue.Length; ++i)
        {
            if(disableQueue[idx].screenParent == s)
            {
                disableQueue[idx].timer = -1.0f;
				disableQueue[idx].screenParent = null;
				Debug.LogError("Game::PushScreenToDisable -> SCREEN DUPLICATED : " + s);
                return;
            }
            ++idx;
            idx %= disableQueue.Length;
        }

        disableQueue[disableIdx].screenParent = s;
        disableQueue[disableIdx].timer = time;
    }

    /// <summary>
    /// Only the entry at disableIdx is processed: a pending one counts down and deactivates its
    /// screen at zero, while an empty one just moves the index on by one, so the buffer is walked
    /// one entry per frame.
    /// </summary>
    void UpdatePreviousScreens()
    {
        if(disableQueue[disableIdx].timer > 0)
        {
            disableQueue[disableIdx].timer -= Time.deltaTime;
            if(disableQueue[disableIdx].timer <= 0)
            {
                disableQueue[disableIdx].screenParent.SetActive(false);
                disableQueue[disableIdx].screenParent = null;
                disableQueue[disableIdx].timer = 0;
            }
        }
        else
        {
            ++disableIdx;
            disableIdx %= disableQueue.Length;
        }
    }


	//=================================
	//=========LogIn/LogOut============
	//=================================
	void SetLoginButton(bool isOn)
	{
		setLoginImage = true;
		logInButton.isOn = isOn;
		setLoginImage = false;
	}

	//====================================================
	//=====All about showing characters and their info====
	//====================================================
	void ShowCharSelectionScreen()
	{
		monetization.CacheRewardedVideo();
		Debug.Log("ShowCharSelectionScreen() - EnableUIScreen(UI_SCREEN_CHARACTER)");
		EnableUIScreen(UI_SCREEN_CHARACTER);

		ChangeState(GameState.CHARACTER_SELECTION);

        restoreButton.SetActive(false);

		for(int i = 0, count = uiCharAnimators.Length; i < count; ++i)
		{		    
            if(IsCharacterUnlocked(i))
                uiCharAnimators[i].Play("idle");
            else
            {
				// Characters that cannot be won from the gacha get the premium lock look, except
				// KONGBOT.
				if(characterOrder[i] != Characters.KONGBOT && charactersConfig[(int)characterOrder[i]].gachaProbabilities == 0)
            	    uiCharAnimators[i].Play("locked_premium");
				else
                	uiCharAnimators[i].Play("locked");
            }
		}

		uiCharAnimators[characterInUse].Play("selected");

		UpdateGachaButton();
		
		freeCoinsButton.interactable = monetization.HasRewardedVideoCached();

        EnableCharSelectionPopup();
	}

	/// <summary>
	/// The gacha button is usable only when the player can afford the current price; the special
	/// offer label shows for the first four price tiers.
	/// </summary>
	void UpdateGachaButton()
	{
        int coins = GetCoins();
        bool enable = coins >= gachaPrices[priceIdx];

        gachaAlertAnimator.Play(enable ? "on" : "off");
        gachaInsufficientAnimator.Play(enable ? "off" : "on");
		gachaButton.interactable = enable;
        
        gachaSpecialOffer.SetActive(priceIdx < 4);
	}
	
	void EnableCharSelectionPopup()
	{
		charSelectionAnimator.Play("in");
        mainMenuAnimator.Play("out");
    }
	
	
	//====================================
	//=========END GAME
	//=====================================
	void MarkAllRingToRemove()
	{
		for(int i = ringList.Count-1; i >= 0; --i)
		{
			ringList[i].mustDissapear = true;
		}
	}

	/// <summary>
	/// Gives every ring a fresh lifetime and grow-in for a revive.
	/// </summary>
	void ResetAllRingsAtContinue()
	{
		for(int i = ringList.Count-1; i >= 0; --i)
		{			
			resetTimer = 0.2f;
			ringList[i].animator.Play("reset");
			ringList[i].time = tempTimeToLose;
			ringList[i].transform.localScale = Vector3.zero;
			ringList[i].easing = true;
			ringList[i].easingTime = 0f;
			ringList[i].step = 0;
		}
	}

	/// <summary>
	/// Stops play without clearing the screen; the continue offer needs both canContinue and a
	/// cached rewarded video, and is decided two seconds later in EnableContinueScreen.
	/// </summary>
	void EndRound()
	{
		if(HasCountableSkill(characterInUse))
		{
			skillIconAnimators[skillIconIdx].Play("special_out");			
		}

		isRoundOver = true;
		tutorial.SetActive(false);

		canContinue = monetization.HasRewardedVideoCached() ? canContinue : false;

		musicManager.Stop();
		soundManager.Play(SoundIDs.GAME_OVER);

		Invoke("EnableContinueScreen", 2f);
	}

	/// <summary>
	/// Closes the run: tutorial count, idle music, ring and warning removal, analytics, and a saved
	/// best score if beaten. Score is kept so the title screen and share button can show it.
	/// </summary>
	public void GameOver()
	{
		if(tutorialCount > 0) --tutorialCount;

		tutorial.SetActive(false);

		idleSource.Play();        
        
        MarkAllRingToRemove();
        ReturnWarningFeedback();

		Kongregate.IAnalytics analytics = KongregateAPI.GetAPI().Analytics;
        analytics.AddEvent("play_ends", new Dictionary<string, object> { 
            { "play_id", playId},
            { "character_played", CharactersStringIDs[(int)characterOrder[characterInUse]]},
            { "end_score", score },
            { "end_type", (deathByGhost ? "Ghost" : "Ring Explosion")+(gameContinued ? "-Revived" : string.Empty) },
            { "soft_currency_change", GetCoins() - prevCoinCount } });

        analytics.AddEvent("economy_transactions", new Dictionary<string, object> { 
            { "type", "Play"},
            { "resources_summary", string.Empty },
            { "soft_currency_change", GetCoins() - prevCoinCount },
            { "context_of_offer", "End of run"} });

        KongregateWrapper.instance.SendStat("lastscore", score);

		if(score > maxScore)
		{
		    maxScore = score;
			SaveData(MAX_SCORE_ID, maxScore, SEC_CODE_MAX_SCORE_ID);

			KongregateWrapper.instance.SendStat("highscore", maxScore);

			newHighScore = true;
		}

        SaveData(COIN_COUNT_ID, GetCoins(), SEC_CODE_COIN_COUNT_ID);

        services.ReportScore(maxScore, ScoreReported);
	}

	//==================================
	//========RESTART AND STOP==========
	//==================================
	public void Restart()
	{
		ChangeState(GameState.IN_GAME);
		EnableUIScreen(UI_SCREEN_GAMEPLAY);

		// The random skill type must be rolled before EnableSkillIcon, which shows the icon for
		// it.
		rndSkill = UnityEngine.Random.Range(0, (int)PowerUp.Type.LEN);
        EnableSkillIcon(characterInUse);

        duration = 0;
		newHighScore = false;
		moreAppsCycle++;
		interstitialCycle++;
		isRoundOver = false;
		InitializeValues();

		mainMenuAnimator.Play("out");
        inGameScoreAnimator.Play("in");

		monetization.CacheInterstitial();
		monetization.CacheRewardedVideo();

		if(tutorialCount > 0)
			tutorial.SetActive(true);
		
		idleSource.Stop();
        musicManager.Play();

        continueTimerActive = true;
    }

	/// <summary>
	/// Delays the title screen by two seconds unless it is wanted now.
	/// </summary>
	public void ShowTitleScreen(bool showScreenNow)
	{
        Invoke("EnableTitleScreen", showScreenNow ? 0 : 2f);
	}

    void EnableContinueScreen()
    {
        if (canContinue)
        {           
            ShowContinueScreen(true);
            ChangeState(GameState.CONTINUE_SCREEN);
        }
        else
        {
            SkipContinueScreen();
        }
    }

	/// <summary>
	/// Clears leftover coins, enemies, warnings, effects and power ups, then shows either the rate
	/// prompt or the menu.
	/// </summary>
	void EnableTitleScreen()
	{
        RemoveEntitiesFromScreen();
		
		scoreText.text = score.ToString ();
		maxText.text = maxScore.ToString ();

		showTab = true;

        // The rate prompt needs enough launches, no dismissal past the limit, no earlier showing
        // this session, and a new best score in the run just ended.
        if ((appRated >= RATE_APP_COUNT && appRated < DISMISS_RATE_COUNT && !appRateShow && newHighScore))
        {
            ShowRateAppScreen();
        }
        else
        {
            ShowMainMenu();
        }

		// An interstitial shows every adsInterval rounds: with 3 it shows when the cycle reaches
		// 3, 6 and so on. The cycle is counted in Restart, so revives count too.
		if(adsInterval != 0 && (interstitialCycle % adsInterval) == 0 && interstitialCycle > 0)
		{
			monetization.ShowInterstitial();
		}
    }

	public void SkipContinueScreen()
	{
		GameOver();
        ShowTitleScreen(true);
    }

    public void ShowContinueScreen(bool show)
    {
        if (show)
        {
            EnableUIScreen(UI_SCREEN_CONTINUE);
            continueTimer = timeForContinue;
            continueAnimator.Play("revive_in");
        }
        else
        {
            continueAnimator.Play("revive_out");
        }
    }

	/// <summary>
	/// The characters alert lights when something is still unlockable and the player can afford the
	/// gacha.
	/// </summary>
	public void ShowMainMenu()
	{
		ChangeState(GameState.MAIN_MENU);
		EnableUIScreen(UI_SCREEN_MENU);

		mainMenuAnimator.Play("in");
        inGameScoreAnimator.Play("out");

		characterAlertAnimator.Play(!IsAllCharacterUnlocked() && GetCoins() >= gachaPrices[priceIdx] ? "on" : "off");

        KongregateAPI.GetAPI().Analytics.AddEvent("main_menu", new Dictionary<string, object> {
            { "character_played", CharactersStringIDs[(int)characterOrder[characterInUse]]}});
	}
	
	/// <summary>
	/// A positive reward revives the run with fresh ring timers; otherwise continueTimer is set to
	/// zero, and since the state is still CONTINUE_SCREEN the next Update ends the run.
	/// </summary>
	public void OnReviveVideoEnd(int reward)
	{
        loadingAnimator.Play("out");

		if(reward > 0)
		{
		    Debug.Log("REVIVE NOW");

            gameContinued = true;

            deathByGhost = false;

            ResetAllRingsAtContinue();
            ReturnWarningFeedback();

			// Only one revive per run.
			canContinue = false;

            Restart();
		}
        else
        {
			Debug.Log("REMAIN DEAD");

            continueTimer = 0;            
        }
	}

	public void OnExitConfirmationOk()
	{
		exitConfirmationAnimator.Play("in");
		Application.Quit();
		soundManager.Play(SoundIDs.CLICK2);
	}

	public void OnExitConfirmationCancel()
	{
		exitConfirmationAnimator.Play("out");
		Pause();
	}

	void ScoreReported(bool success)
	{
	}

    /// <summary>
    /// Sets the login toggle to match the authentication state after a login attempt.
    /// </summary>
    void ServiceLogInHandler(bool success)
    {
		bool isAuthenticated = services.IsAuthenticated();

		if (isAuthenticated)
		{
		    SetLoginButton(false);
		}
		else
		{
	        SetLoginButton(true);
		}
    }

	// Used to interact with the Android manifest from main activity.
    public void OnPermissionRequestResult(string permissionRequestStatus)
    {
        Debug.Log("ServicesWrapper::OnPermissionRequestResult() : Unity method invoked");

        // Unpack result
        string[] splitPackage = permissionRequestStatus.Split(':');

        int permissionType = int.Parse(splitPackage[0]);
        bool result = (splitPackage[1] == "true") ? true : false;

        Debug.Log("ServicesWrapper::OnPermissionRequestResult() -> permission : " + permissionType + 
                  " granted: " + result);

        switch (permissionType)
        {
            case 1:
                CrashReport.SetWritePermissionState(result ? "TRUE" : "FALSE");
                services.writePermission = result;
                break;
            case 2:
                CrashReport.SetGetAccountPermissionState(result ? "TRUE" : "FALSE");
                services.getAccountsPermission = result;
                break;
        }
    }

    //==========================
	//=========RATE APP=========
	//==========================
	public void ShowRateAppScreen()
	{
        appRateShow = true;

        EnableUIScreen(UI_SCREEN_RATE);
        ChangeState(GameState.RATE_APP);
        rateAnimator.Play("in");
        rateContainerAnimator.Play("idle");

        starCount = 0;
	    starInput = true;
	    for(int i = 0; i < 5; ++i)
	    {
			starToggles[i].isOn = false;
	    }
		starInput = false;
        rateButtonText.text = Locale.Get(-1464320272);
        rateHeaderText.text = Locale.Get(1609042143);
        rateDescriptionText.text =Locale.Get(-895121206);
    }
	
	//================================
	//==========GAME OVER UTILS=======
	//================================
	void RemoveEntitiesFromScreen()
	{
        for (int i = coinList.Count - 1; i >= 0; --i)
        {
            coinList[i].transform.gameObject.SetActive(false);
            coinList[i].transform.position = OUT_OF_SCREEN;
            coinPool.ReturnElementToPool(coinList[i]);
            coinList.RemoveAt(i);
        }

        for (int i = enemyList.Count - 1; i >= 0; --i)
        {
            enemyList[i].transform.gameObject.SetActive(false);
            enemyList[i].transform.position = OUT_OF_SCREEN;
            enemyPool.ReturnElementToPool(enemyList[i]);
            enemyList.RemoveAt(i);
        }

        for (int i = warningList.Count - 1; i >= 0; --i)
        {
            warningList[i].transform.gameObject.SetActive(false);
            warningList[i].transform.position = OUT_OF_SCREEN;
            warningPool.ReturnElementToPool(warningList[i]);
            warningList.RemoveAt(i);
        }

		for(int i = ringFXList.Count - 1; i >= 0; --i)
        {
            ringFXList[i].transform.gameObject.SetActive(false);
            ringFXList[i].transform.position = OUT_OF_SCREEN;
            ringFXPool.ReturnElementToPool(ringFXList[i]);
            ringFXList.RemoveAt(i);
        }

        for (int i = powerUpList.Count - 1; i >= 0; --i)
        {
            powerUpList[i].transform.gameObject.SetActive(false);
            powerUpList[i].transform.position = OUT_OF_SCREEN;
            powerUpList[i].pool.ReturnElementToPool(powerUpList[i]);
            powerUpList.RemoveAt(i);
        }
    }
	
	//===============================
	//==========GAMEPLAY UI==========
	//===============================	
	void CheckNoHandsTextToAppear(Ring ring)
	{
		if(comboCount > 1 && noHandsText.enabled == false)
		{
			noHandsText.enabled = true;
			comboTimer = 1f;
			noHandsText.transform.position = Camera.main.WorldToScreenPoint(ring.transform.position - Vector3.up*0.5f);
			noHandsAnimator.Play("in");
		}
	}
	
	//=====================================
	//==========LOADING SCREEN==========
	//==================================
	public void StartIAPWait()
    {
		Debug.Log("StartIAPWait()");
        EnableUIScreen(UI_SCREEN_LOADING);
        loadingAnimator.Play("in");
        charSelectionAnimator.Play("out");
    }

	/// <summary>
	/// Returns to the character screen only if the player is still in character selection.
	/// </summary>
	public void EndIAPWait()
    {
        if(gameState == GameState.CHARACTER_SELECTION)
        {
            Debug.Log("EndIAPWait() - ShowCharSelectionScreen");
            loadingAnimator.Play("out");
            ShowCharSelectionScreen();
        }
    }

	//=============================
	//==========TITLE BUTTONS==========
	//=============================
    public void OnSoundOnOffButton()
    {
        mute = !mute;
        soundManager.Mute(mute);

        PlayerPrefs.SetInt(HAS_SOUND, mute ? SOUND_OFF : SOUND_ON);

		if(!mute)
            soundManager.Play(SoundIDs.CLICK);
    }
	
	/// <summary>
	/// Starts a brand new run from the main menu: score, multiplier and continue are reset, the
	/// session count is saved, and a play ID is built for analytics.
	/// </summary>
	public void OnRestartButton()
	{
		if (kongScreenOpened)
			return;
			
		if(gameState != GameState.MAIN_MENU)
	        return;

		score = 0;
        coinMultiplierIdx = 0;
		canContinue = true;
        prevCoinCount = GetCoins();
        sessionCount++;
        SaveData(SESSION_COUNT, sessionCount, SESSION_COUNT_SEC_CODE);
        playId = "" + SystemInfo.deviceUniqueIdentifier + "-" + DateTime.Now.ToString();

        KongregateAPI.GetAPI().Analytics.AddEvent("play_starts", new Dictionary<string, object> { { "play_id", playId}, { "character_played", CharactersStringIDs[(int)characterOrder[characterInUse]] } });

        gameContinued = false;
        deathByGhost = false;
        Restart();

        soundManager.Play(SoundIDs.CLICK);
    }
	
    /// <summary>
    /// Presses in the last 0.1 seconds are ignored; otherwise a revive video is requested and the
    /// countdown pauses until it finishes.
    /// </summary>
    public void OnContinueButton()
    {
        if (continueTimer <= 0.1f)
            return;

        soundManager.Play(SoundIDs.CLICK);

        monetization.ShowReviveVideoReward();

		EnableUIScreen(UI_SCREEN_LOADING);

        ShowContinueScreen(false);

        loadingAnimator.Play("in");

        continueTimerActive = false;
    }

    public void OnSkipContinueButton()
    {
        continueAnimator.Play("revive_out");        
        SkipContinueScreen();
		soundManager.Play(SoundIDs.CLICK2);
    }


	#region store free coins
    /// <summary>
    /// Requests a free-coins video and starts a 10-second timeout in case no result arrives.
    /// </summary>
    public void OnStoreFreeCoins()
    {
		monetization.ShowStoreCoinsVideo();
		EnableUIScreen(UI_SCREEN_LOADING);
		loadingAnimator.Play("in");
		charSelectionAnimator.Play("out");
		moreCoinsAnimator.Play("out");

		StartFreeCoinsTimeout(10f);
    }

	/// <summary>
	/// Keeps at most one timeout running by stopping the previous one first.
	/// </summary>
	public void StartFreeCoinsTimeout(float t)
	{
		if (freeCoinsTimeoutHandle != null)
		{
			StopCoroutine(freeCoinsTimeoutHandle);
		}

		freeCoinsTimeoutHandle = StoreFreeCoinsTimeout(t);
		StartCoroutine(freeCoinsTimeoutHandle);
	}

    /// <summary>
    /// After t seconds, if no ad is showing and the loading screen is still up without playing its
    /// out animation, the request is treated as failed.
    /// </summary>
    IEnumerator StoreFreeCoinsTimeout(float t)
    {
        yield return new WaitForSeconds(t);
        Debug.Log("time out check!!!!!");
        if (!monetization.showingAd && loadingAnimator.gameObject.activeInHierarchy)// if loading still open without animation playing
        {
			if(!loadingAnimator.GetCurrentAnimatorStateInfo(0).IsName("out"))
			{
            	StoreFreeCoinsFailed();
                monetization.waitingForFreeCoinsVideo = false;
			}
        }
        freeCoinsTimeoutHandle = null;
    }

	public void OnNoMoreFreeCoins()
    {
        Debug.Log("OnNoMoreFreeCoins() - ShowCharSelectionScreen");
        ShowCharSelectionScreen();
		moreCoinsAnimator.Play("out");
		soundManager.Play(SoundIDs.CLICK2);
    }

    /// <summary>
    /// Stops the timeout, shows the reward screen, credits the coins and reports them to analytics.
    /// </summary>
    public void StoreFreeCoinsEarned(int amount)
    {
        if (freeCoinsTimeoutHandle != null)
        {
            StopCoroutine(freeCoinsTimeoutHandle);
        }

		EnableUIScreen(UI_SCREEN_MORE_COINS);
        moreCoinsAnimator.Play("in");
        loadingAnimator.Play("out");     
        moreCoinsReward.text = amount.ToString();

        AddCoins(amount);

        soundManager.Play(SoundIDs.COIN);

        KongregateAPI.GetAPI().Analytics.AddEvent("economy_transactions", new Dictionary<string, object> { 
            { "type", "Ad"},
            { "resources_summary", string.Empty },
            { "soft_currency_change", amount },
            { "context_of_offer", "Shop"} });
    }

    public void StoreFreeCoinsFailed()
    {
        Debug.Log("OnNoMoreFreeFailed() - ShowCharSelectionScreen");
        ShowCharSelectionScreen();
        loadingAnimator.Play("out");
    }
	#endregion

	/// <summary>
	/// Shows the leaderboard, logging in first if needed; a failed login shows nothing.
	/// </summary>
	public void OnLeaderboardButton()
	{
		if (kongScreenOpened)
			return;
			
		if(gameState != GameState.MAIN_MENU)
			return;



        if (services.IsAuthenticated())
        {
            services.ShowLeaderboardUI();
            SetLoginButton(false);
        }
        else
        {
            services.LogIn(
                (success) =>
                {
                    if (success)
                    {
                        services.ShowLeaderboardUI();
                        SetLoginButton(false);
                    }
                });
        }

		soundManager.Play(SoundIDs.CLICK);
    }

    public void OnAchievementButton()
    {
		if (kongScreenOpened)
			return;
		
		if(gameState != GameState.MAIN_MENU)
			return;



        if (services.IsAuthenticated())
        {
            services.ShowAchievementsUI();
            SetLoginButton(false);
        }
        else
        {
            services.LogIn(
                (success) =>
                {
                    if (success)
                    {
                        services.ShowAchievementsUI();
                        SetLoginButton(false);
                    }
                });
        }

		soundManager.Play(SoundIDs.CLICK);
    }

	/// <summary>
	/// Logs out when authenticated and logs in otherwise; the early return on setLoginImage skips
	/// calls made while SetLoginButton is changing the toggle.
	/// </summary>
	public void OnLogInButton()
	{
		if (kongScreenOpened)
			return;
				
		if(gameState != GameState.MAIN_MENU)
			return;

		Debug.Log("OnLogInButton");

		if(setLoginImage)
		{ return; }

        if (services.IsAuthenticated())
        {
            services.LogOut();
            SetLoginButton(true);
        }
        else
        {
            services.LogIn(ServiceLogInHandler);
        }
	}

	//========================
	//=======RATE APP=========
	//========================
	
	public void OnCancelRateButton()
	{
		++appRated;
		PlayerPrefs.SetInt(APP_RATED_ID, appRated);

		soundManager.Play(SoundIDs.CLICK2);

		rateAnimator.Play("out");
        ShowMainMenu();
    }

	/// <summary>
	/// Four or more stars open the store rating, fewer open the support window; either way the
	/// prompt is dismissed permanently.
	/// </summary>
	public void OnRateAppButton()
    {
		if(starCount >= 4)
		{			
			MonetizationWrapper.RateThisApp();
		}
		else
		{
		    KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("support");
		}

		appRated = DISMISS_RATE_COUNT;
        PlayerPrefs.SetInt(APP_RATED_ID, appRated);

        soundManager.Play(SoundIDs.CLICK2);

		rateAnimator.Play("out");
        ShowMainMenu();
    }

    /// <summary>
    /// idx is zero-based: picking idx 2 sets three stars and turns on toggles 0 to 2, with
    /// starInput raised so those toggle changes do not call back in.
    /// </summary>
    public void OnStarButton(int idx)
    {
		if(starInput)
			return;

	    starInput = true;
	    starCount = idx+1;
	    for(int i = 0; i < starToggles.Length; ++i)
	    {
		starToggles[i].isOn = i <= idx;
	    }
	    starInput = false;

		rateButtonText.text = Locale.Get(-1464320272);

		if(starCount >= 4)
		{
			rateHeaderText.text = Locale.Get(1442429130);
			rateDescriptionText.text = Locale.Get(676074431);
		}
		else
		{
			rateHeaderText.text = Locale.Get(-354565336);
			rateDescriptionText.text = Locale.Get(-1295657951);
		}

        rateContainerAnimator.Play("switch");
    }

    public void OnLaterRateAppButton()
    {
        rateAnimator.Play("out");
        ShowMainMenu();
        soundManager.Play(SoundIDs.CLICK);
    }

	//=========================================================
	//==================CHARACTERS SELECTION ==================
	//=========================================================
	
	public void OnShowHideTabButton()
	{
		soundManager.Play(SoundIDs.CLICK2);
		showTabButtonAnimator.Play(showTab ? "in" : "out");
		showTab = !showTab;
	}
	
    /// <summary>
    /// Opens the selection screen on the character in use and hides the gacha button when nothing
    /// is left to win.
    /// </summary>
    public void OnCharacterSelectionButton()
    {
        if (kongScreenOpened)
            return;

        if (gameState != GameState.MAIN_MENU)
            return;

		selectionIdx = characterInUse; // the current used character is always the first to appear

		charCarrouselSel.SetCurrentSlot(selectionIdx);

        SelectionScreenSetCharacter();

        ShowCharSelectionScreen();

		soundManager.Play(SoundIDs.CLICK);

		coinCanvasText.text = GetCoins().ToString();
        
		bool allUnlocked = IsAllCharacterUnlocked();

        if(allUnlocked)
            gachaButton.gameObject.SetActive(false);
    }

	public void OnCharacterSelectionNextButton()
	{
        CharacterCarrouselMoveBy(1);
	}

	public void OnCharacterSelectionPrevButton()
	{
        CharacterCarrouselMoveBy(-1);
	}

	/// <summary>
	/// Steps the carousel and wraps at both ends; with 20 characters, stepping back from 0 gives
	/// 19.
	/// </summary>
	private void CharacterCarrouselMoveBy(int delta)
    {
        soundManager.Play(SoundIDs.CLICK2);
        
        selectionIdx += delta;

        if (selectionIdx < 0)
            selectionIdx = characterOrder.Length - 1;

        if (selectionIdx > characterOrder.Length - 1)
            selectionIdx = 0;

        charCarrouselSel.SetCurrentSlot(selectionIdx);
        charCarrouselSel.inputUp = true;

        SelectionScreenSetCharacter();
    }

    /// <summary>
    /// The button text depends on the slot: unlocked, KONGBOT, or locked with its store price.
    /// </summary>
    void SelectionScreenSetCharacter()
    {
		charSelectionTitle.text = Locale.Get(nameIds[(int)characterOrder[selectionIdx]]);
		charSelectionDescription.text = Locale.Get(descriptionIds[(int)characterOrder[selectionIdx]]);

		if(IsCharacterUnlocked(selectionIdx))
			charSelectButtonText.text = Locale.Get(-109163077);
		else if(characterOrder[selectionIdx] == Characters.KONGBOT)
			charSelectButtonText.text = Locale.Get(-1457676771);
		else
			charSelectButtonText.text = Locale.Get(-2008602571) + " " + MonetizationWrapper.GetInstance().GetCharacterPrice(characterOrder[selectionIdx]);

		gachaPriceText.text = gachaPrices[priceIdx].ToString();
    }

	/// <summary>
	/// An unlocked character becomes the one in use and is saved; KONGBOT opens the Kongregate
	/// window; any other locked character starts a purchase.
	/// </summary>
	public void OnCharacterSelectionConfirmButton()
	{
        soundManager.Play(SoundIDs.CLICK);
	    if(IsCharacterUnlocked(selectionIdx))
        {
			uiCharAnimators[characterInUse].Play("idle");
            characterInUse = selectionIdx;
            SaveData(USED_CHAR, characterInUse, USED_CHAR_SEC_CODE);            

            SetRendererParts(characterRenders, charactersConfig, (int)characterOrder[characterInUse]);

            charSelectionAnimator.Play("out");
            ShowMainMenu();
	    }
        else if (characterOrder[selectionIdx] == Characters.KONGBOT)
        {
			OpenKongregateScreen();
        }
        else
        {
            monetization.StartCharacterPurchase(characterOrder[selectionIdx]);
        }

	}

    /// <summary>
    /// Converts the character to its carousel index and unlocks it there.
    /// </summary>
    public void UnlockCharacterInScreen(Characters c)
    {
        int index = Array.IndexOf(characterOrder, c);
        UnlockCharacterInScreen(index);
    }

	public void UnlockAndShowCharacterInScreen(Characters c)
    {
        UnlockAndShowCharacterInScreen(Array.IndexOf(characterOrder, c));
    }

    /// <summary>
    /// The animation is scheduled first, with a 0.6 second delay, and the bit is set and saved
    /// right away.
    /// </summary>
    public void UnlockCharacterInScreen(int index)
    {
        ExecuteUnlockAnimation(index);
        UnlockCharacter(index);
    }

    public void UnlockAndShowCharacterInScreen(int index)
    {
		charCarrouselSel.SetCurrentSlot(index);
        UnlockCharacterInScreen(index);
        SelectionScreenSetCharacter();
    }

    /// <summary>
    /// Sets and saves the character's bit, hides the gacha button once nothing is left to win, and
    /// reports the six-character achievement.
    /// </summary>
    public void UnlockCharacter(Characters charId)
    {
        unlockedChars = unlockedChars | (1 << ((int)charId + 1));

        SaveData(UNLOCKED_CHARS, unlockedChars, UNLOCKED_SEC_CODE);

        if(IsAllCharacterUnlocked())
        {
            gachaButton.gameObject.SetActive(false);
        }

        if(GetCharacterUnlockedCount() >= 6)
        {
            services.ReportProgress("ACHIEVEMENT_ID_UNLOCK_6_CHARACTERS", 100, ReportProgressCallback);
        }
    }

	private void UnlockCharacter(int charIdx)
	{
        UnlockCharacter(characterOrder[charIdx]);
	}

    /// <summary>
    /// Draws a locked character weighted by gacha probability; slot 0 and unlocked characters get
    /// weight zero. The state becomes GACHA_BOX so Update waits for the carousel to reach the drawn
    /// slot, then the coins are charged and the price moves to the next tier, stopping at the last.
    /// </summary>
    public void OnGachaBoxButton()
    {

        soundManager.Play(SoundIDs.CLICK);

        if (GetCoins() >= gachaPrices[priceIdx])
        {
            tempProbs[0] = 0;
            for (int i = 1; i < tempProbs.Length; ++i)
                tempProbs[i] = IsCharacterUnlocked(i) ? 0 : charactersConfig[(int)characterOrder[i]].gachaProbabilities;

            int charIdx = RoulleteWheelSelection(tempProbs);
            selectionIdx = charIdx;

            charCarrouselSel.SetCurrentSlot(selectionIdx);
            charCarrouselSel.inputUp = true;

            ChangeState(GameState.GACHA_BOX);

            UnlockCharacterInScreen(charIdx);

            AddCoins(-gachaPrices[priceIdx]);

            ++priceIdx;
            
            if(priceIdx >= gachaPrices.Length)
			{
                priceIdx = gachaPrices.Length-1;
			}
			
            SaveData(GACHA_BOX_PRICE_IDX, priceIdx, GACHA_BOX_PRICE_IDX_SEC_CODE);

			gachaPriceText.text = gachaPrices[priceIdx].ToString();

            if (IsAllCharacterUnlocked())
            {
                gachaButton.gameObject.SetActive(false);
            }
			else
			{
                KongregateAPI.GetAPI().Analytics.AddEvent("economy_transactions", new Dictionary<string, object> { 
                    { "type", "Gacha"},
                    { "resources_summary", CharactersStringIDs[(int)characterOrder[charIdx]] },
                    { "soft_currency_change", -gachaPrices[priceIdx-1] },
                    { "context_of_offer", "Shop"} });

                UpdateGachaButton();
            }
        }
    }

    /// <summary>
    /// Plays the unlock animation for a carousel slot after a short delay.
    /// </summary>
    void ExecuteUnlockAnimation(int index)
    {
        StartCoroutine(DelayedUnlockAnimation(index, .6f));
    }

    /// <summary>
    /// Uses the premium unlock animation for characters outside the gacha, except KONGBOT, and
    /// updates the button text if that slot is the one shown.
    /// </summary>
    IEnumerator DelayedUnlockAnimation(int index, float delay)
    {
        yield return new WaitForSeconds(delay);

        soundManager.Play(SoundIDs.UNLOCKED);

		if(characterOrder[index] != Characters.KONGBOT && charactersConfig[(int)characterOrder[index]].gachaProbabilities == 0)
			uiCharAnimators[index].Play("unlock_premium");
		else
        	uiCharAnimators[index].Play("unlock");

        if (index == selectionIdx)
        {
            charSelectButtonText.text = Locale.Get(-109163077);
        }
    }

    public void OnExitCharacterSelectionButton()
    {
        charSelectionAnimator.Play("out");
        ShowMainMenu();
        soundManager.Play(SoundIDs.CLICK2);
    }

    /// <summary>
    /// A successful close clears kongScreenOpened. A signed-in, non-guest player who does not have
    /// KONGBOT yet gets it unlocked, straight away on the selection screen or after opening that
    /// screen and waiting two seconds.
    /// </summary>
    public void OnKongregateWindowClosed(bool result)
    {
        kongScreenOpened = !result;

        if (result && !KongregateWrapper.instance.isGuest() && !IsCharacterUnlockedByID(Characters.KONGBOT))
        {
			if(gameState == GameState.CHARACTER_SELECTION)
			{
				UnlockKongBotInMenuSelection();				
			}
			else
			{
	            OnCharacterSelectionButton();
				Invoke("UnlockKongBotInMenuSelection", 2);
			}
        }
    }


    /// <summary>
    /// Carousel index of KONGBOT, or -1 if it is not in characterOrder.
    /// </summary>
    int GetKongBotSelectionIdx()
    {
        for (int i = 0; i < characterOrder.Length; ++i)
        {
            if (characterOrder[i] == Characters.KONGBOT)
            {
                return i;
            }
        }

        return -1;
    }

    void UnlockKongBotInMenuSelection()
    {
        UnlockAndShowCharacterInScreen(Characters.KONGBOT);
    }

    public void OnKongregateButton()
    {
		if (kongScreenOpened)
			return;
			
        if (gameState != GameState.MAIN_MENU)
            return;

		OpenKongregateScreen();
    }

    /// <summary>
    /// kongScreenOpened blocks the menu buttons until OnKongregateWindowClosed clears it.
    /// </summary>
    public void OpenKongregateScreen()
    {
        soundManager.Play(SoundIDs.CLICK);

        KongregateAPI.GetAPI().Mobile.OpenKongregateWindow();

		kongScreenOpened = true;
    }

    public void OnKongregateMoreGamesButton()
    {
        soundManager.Play(SoundIDs.CLICK);
        KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("more_games");
    }

    public void OnMoreHBGamesButton()
	{
        soundManager.Play(SoundIDs.CLICK);
        MonetizationWrapper.OpenURL("https://play.google.com/store/apps/developer?id=DalsaVex");
    }

    /// <summary>
    /// Shares the score of the last round with the image path from Web.
    /// </summary>
    public void OnShareButton()
    {
		if (kongScreenOpened)
			return;
		
		if (gameState != GameState.MAIN_MENU)
            return;

        soundManager.Play(SoundIDs.CLICK);

        string imagePath = Web.GetShareImagePath();
        string link = string.Format(Web.shareLink);

        MonetizationWrapper.Share("I've just scored " + score + " points in Bouncy Kingdom!. How about you? #BouncyKingdom" + Environment.NewLine + link, imagePath);
    }

	public void OnRestoreButton()
	{
        soundManager.Play(SoundIDs.CLICK);
		monetization.RestoreTransactions();
	}

	/// <summary>
	/// Stores the value and, under a second key, a check number derived from it by HackHash.
	/// </summary>
	static void SaveData(string key, int value, string secKey)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.SetInt(secKey, HackHash(value));
	}

	/// <summary>
	/// Returns the stored value only when its check number matches; otherwise, or when nothing is
	/// stored, the default is returned and written back with a matching check. An edited coin count
	/// without a matching check therefore loads as the default.
	/// </summary>
	int LoadData(string key, string secKey, int defaultValue)
	{
		int val = PlayerPrefs.GetInt(key, defaultValue);
	    int sec = PlayerPrefs.GetInt(secKey, HackHash(defaultValue));
		if(HackHash(val) != sec)
		{
			val = defaultValue;
			SaveData(key, val, secKey);
		}
		return val;
	}

	/// <summary>
	/// Check number computed only from the value, so LoadData can recompute it and compare.
	/// </summary>
	static int HackHash (int value)
	{
		int r = (int)((value*54464107)&0xdeadbeef);
		return r;
	}

	/// <summary>
	/// Editor-only drawing of the spawn box, slot centres, player radius, stage limits and ring
	/// collision boxes.
	/// </summary>
	void OnDrawGizmos()
    {
		// stage limits
		Gizmos.color = Color.magenta;
        
		Vector3 leftLim = Vector3.zero;
		leftLim.x = spawnRingDimension.x;
		leftLim.y = spawnRingDimension.y;
		leftLim.z = 0;

		Gizmos.DrawWireCube(Vector3.zero, leftLim);

		if(ringSlots != null)
		{
			Gizmos.color = Color.red;
			Vector3 v = Vector3.zero;
			
			int c = ringSlots.Length;
			
			for(int i = 0; i < c; ++i)
			{
				v.y = 1f;
				v.x = ringXPos[i];
				Gizmos.DrawWireSphere(v, 0.25f);
			}
		}

		if(playerTransform != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(playerTransform.position, playerRadius);
		}

		
		if(leftLimit && rightLimit && bottomLimit && ceilingLimit)
			{
			Gizmos.color = Color.green;

			Vector3 a = Vector3.zero;
			Vector3 b = Vector3.zero;

			a.x = rightLimit.transform.position.x;
			a.y = 5000;
			a.z = 0;

			b.x = rightLimit.transform.position.x;
			b.y = -5000;
			b.z = 0;

			Gizmos.DrawLine(a, b);

			a.x = leftLimit.transform.position.x;
			a.y = 5000;
			a.z = 0;

			b.x = leftLimit.transform.position.x;
			b.y = -5000;
			b.z = 0;

			Gizmos.DrawLine(a, b);

			a.y = ceilingLimit.transform.position.y;
			a.x = 5000;
			a.z = 0;

			b.y = ceilingLimit.transform.position.y;
			b.x = -5000;
			b.z = 0;

			Gizmos.DrawLine(a, b);

			a.y = bottomLimit.transform.position.y;
			a.x = 5000;
			a.z = 0;

			b.y = bottomLimit.transform.position.y;
			b.x = -5000;
			b.z = 0;

			Gizmos.DrawLine(a, b);
		}

		if(ringList == null)
			return;

        // col box collision
		int count = ringList.Count;

        Gizmos.color = Color.red;
        for(int i = 0; i < count; ++i)
        {
			Vector3 pos = ringList[i].transform.position;
			Vector3 size = ringList[i].collider.bounds.size;
			float xl = pos.x - (size.x/2.0f);
			float xr = pos.x + (size.x/2.0f);
			float yu = pos.y + (size.y/2.0f);
			float yd = pos.y  - (size.y/2.0f);
			
			Vector3 p0 = Vector3.zero;
			Vector3 p1 = Vector3.zero;
			
			p0.x = xl;
			p0.y = yu;
			
			p1.x = xr;
			p1.y = yu;
			
			Gizmos.DrawLine(p0, p1);
			
			p0 = p1;
			
			p1.x = xr;
			p1.y = yd;
			
			Gizmos.DrawLine(p0, p1);
			
			p0 = p1;
			
			p1.x = xl;
			p1.y = yd;
			
			Gizmos.DrawLine(p0, p1);
			
			p0 = p1;
			
			p1.x = xl;
			p1.y = yu;
			
			Gizmos.DrawLine(p0, p1);
        }
    }

	/// <summary>
	/// Clears progress in memory and in storage, then unlocks carousel slot 0 again.
	/// </summary>
	public void ResetAndDeleteData()
    {
        coinsCount = 0;
        score = 0;
        maxScore = 0;
        priceIdx = 0;
        unlockedChars = 0;
        DeleteSaveData();
		UnlockCharacter(0);
    }

    /// <summary>
    /// Zeroes the saved coins, gacha price, last character, best score, unlocks and character in
    /// use, and resets the rate counter; coins earned and spent, session count and the legacy flags
    /// are left as they are.
    /// </summary>
    public static void DeleteSaveData()
    {
        SaveData(COIN_COUNT_ID, 0, SEC_CODE_COIN_COUNT_ID);
        SaveData(GACHA_BOX_PRICE_IDX, 0, GACHA_BOX_PRICE_IDX_SEC_CODE);
        SaveData(LAST_CHAR_IDX, 0, SEC_CODE_LAST_CHAR_IDX);
        SaveData(MAX_SCORE_ID, 0, SEC_CODE_MAX_SCORE_ID);
        SaveData(UNLOCKED_CHARS, 0, UNLOCKED_SEC_CODE);
        SaveData(USED_CHAR, 0, USED_CHAR_SEC_CODE);

        PlayerPrefs.SetInt(APP_RATED_ID, 0);
    }

    /// <summary>
    /// Storage key names; renaming any of them makes LoadData miss the data saved under the old
    /// name.
    /// </summary>
    const string USED_CHAR = "LAST_USED_CHARACTER";
    const string USED_CHAR_SEC_CODE = "LAST_USED_CHARACTER_SEC_CODE";
    const string LEGACY_USER = "LEGACY_USER";
    const string LEGACY_USER_SEC_CODE = "LEGACY_USER_SEC_CODE";
    const string LEGACY_USER_CHECK = "LEGACY_CHECK";
    const string LEGACY_USER_CHECK_CODE = "LEGACY_CHECK_SEC_CODE";

    const string GACHA_BOX_PRICE_IDX = "AFFFFEEEDE";
    const string GACHA_BOX_PRICE_IDX_SEC_CODE = "GJFDKSDJF";

	const string UNLOCKED_CHARS = "CAFEBABE";
	const string UNLOCKED_SEC_CODE = "BABECAFE"; 

    const string SESSION_COUNT = "SESSION_COUNT";
    const string SESSION_COUNT_SEC_CODE = "SESSION_COUNT_SEC_CODE";

	const string LOGIN_CANCELLED = "LOGIN_CANCELLED";
    const string MAX_SCORE_ID = "MAX_SCORE";
    const string SEC_CODE_MAX_SCORE_ID = "SEC_CODE_MAX_SCORE";
    const string APP_RATED_ID = "APP_RATED";

    const string SEC_CODE_COIN_COUNT_ID = "SEC_CODE_COIN_COUNT";

    const string SEC_CODE_COINS_EARNED_ID = "SEC_CODE_COINS_EARNED";
    const string SEC_CODE_COINS_SPENT_ID = "SEC_CODE_COINS_SPENT";

    const string COIN_COUNT_ID = "COIN_COUNT";
    const string COINS_EARNED_ID = "COINS_EARNED";
    const string COINS_SPENT_ID = "COINS_SPENT";

    const string SEC_CODE_RING_COUNT_ID = "SEC_CODE_RING_COUNT";

	const string LAST_CHAR_IDX = "LAST_CHAR";
	const string SEC_CODE_LAST_CHAR_IDX = "SEC_CODE_LAST_CHAR";

	const int YES = 4534453;
	const int NO = 6859425;

	const string HAS_SOUND = "HAS_SOUND";
    const int SOUND_ON = 1;
    const int SOUND_OFF = 0;

	//=============================
	//=====FLOOR AND CEILING=======
	//=============================    
	const float WALL_HEIGHT = 3f;

	const float FLOOR_INITIAL_X = -6.86f;
	const float FLOOR_WIDTH = 4.5f;

	const float CEILING_INITIAL_X = -6.5f;
	const float CEILING_WIDTH = 2.8f;

	/// <summary>
	/// Tutorial segment at which ring caps and enemy and power-up spawning limits stop applying; 7
	/// segments of 5 rings match the best-score threshold of 35.
	/// </summary>
	const int NO_TUTORIAL = 7;

    /// <summary>
    /// Parking spot for inactive pooled objects and the ragdoll at startup.
    /// </summary>
    static Vector3 OUT_OF_SCREEN = new Vector3(0f, 5000f, 0f);

    public static int maxLines = 30;
    public static int current = 0;
    public static void DebugOnScreen(string s)
    {
    }

    /// <summary>
    /// Speed at which the player is flung away from the explosion that ends the round.
    /// </summary>
    private const float EXPLOSION_POWER = 10f;
	/// <summary>
	/// Segment bounds for the tutorial ring caps, and RINGS_FOR_TUTORIAL_SEGMENT, the points per
	/// segment.
	/// </summary>
	private const int THREE_RINGS_AT_TIME = 6;
    private const int TWO_RINGS_AT_TIME = 2;
    private const int ONE_RING_AT_TIME = 0;
    private const int RINGS_FOR_TUTORIAL_SEGMENT = 5;

    /// <summary>
    /// Number of jump effects created at startup and used in turn.
    /// </summary>
    private const int JUMP_FX_COUNT = 5;
}

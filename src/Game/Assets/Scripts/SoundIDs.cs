/// <summary>
/// Integer ids for the game's sound effects, numbered 0 to 23 with no gaps. SoundManager.Play takes
/// an int and plays sounds[id], so an id passed to it picks the clip at that index of the array.
/// </summary>
public static class SoundIDs
{
	public const int CLICK = 0;
	public const int CLICK2 = 1;
	public const int COIN = 2;
	public const int COIN_MULT = 3;
	public const int COMBO_1 = 4;
	public const int COMBO_2 = 5;
	public const int COMBO_3 = 6;
	public const int COMBO_4 = 7;
	public const int COMBO_5 = 8;
	public const int COMBO_6 = 9;
	public const int EXPLOSION = 10;
	public const int GAME_OVER = 11;
	public const int HIGH_SCORE = 12;
	public const int JUMP = 13;
	public const int POWER_UP = 14;
	public const int POWER_UP_CLEAR = 15;
	public const int POWER_UP_FREEZE = 16;
	public const int POWER_UP_RESET = 17;
	public const int REBOUND_BASE = 18;
	public const int REBOUND_LEFT = 19;
	public const int REBOUND_RIGHT = 20;
	public const int REBOUND_TOP = 21;
	public const int RING = 22;
	public const int UNLOCKED = 23;
}

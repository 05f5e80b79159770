/*
 * Plays an intro clip, then random clips from an array one after another on a non-looping
 * AudioSource that Awake adds to the main camera. Play starts the intro, and Update then swaps in
 * a new clip when the current one stops or nears its end. Stop halts playback, and Update idles
 * until Play is called again.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {
	
	/// <summary>
	/// Seconds before a clip's end at which Update switches clips; a 30 s clip is replaced once
	/// time passes 29.98.
	/// </summary>
	private const float EPSILON = 0.02f;

	public static MusicManager instance;

	public float volume;

	public AudioClip intro;
	public AudioClip[] chuncks;

	bool inIntro = true;
	bool started = false;

	AudioSource source;

	int current = 0;
	
	//---------------------------
	public static MusicManager GetInstance() {
		return instance;
	}

	//---------------------------
	void Awake() {
		if ( instance == null ) {
			instance = this;
			source = Camera.main.gameObject.AddComponent<AudioSource>();
			source.loop = false;
			source.volume = volume;
		} else {
			Debug.LogError("MusicManager::Awake() : There is more than one MusicManager" );
		}
	}

	//---------------------------
	void Update() {
		if(!started) {
			return;
		}

		float clipLength = inIntro ? intro.length : chuncks[current].length;
		if(!source.isPlaying || source.time > clipLength - EPSILON) { 
			inIntro = false;
			// The int overload excludes the upper bound, so any index from 0 to Length-1 can come
			// up, including the clip just played.
			current = UnityEngine.Random.Range(0, chuncks.Length);
			source.clip = chuncks[current];
			source.Play();
			Debug.Log("MUSIC MANAGER - clip: " + source.clip.name);
		}
	}

	public void Mute(bool mute) {
		// Unmuting restores the volume field.
		source.volume = mute ? 0f : volume;
	}

	//---------------------------
	public void Play() {
		source.clip = intro;
		source.Play();
		started = true;
		inIntro = true;
	}

	//---------------------------
	public void Stop() {
		source.Stop();
		started = false;
	}
}

/*
 * A scene singleton that plays sound effects by index. Awake registers the first instance and adds
 * an AudioSource to the main camera's object; Play fires clips from sounds through that source
 * without cutting off earlier ones.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public static SoundManager instance;

	public AudioClip[] sounds;

	AudioSource source;

	bool mute = false;

	//---------------------------
	public static SoundManager GetInstance()
	{
		return instance;
	}

	//---------------------------
	void Awake()
	{
		if(instance == null)
		{
			instance = this;
			// Camera.main has to exist when Awake runs, since the source is added to its object.
			source = Camera.main.gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
		}
		else
		{
			Debug.LogError("SoundManager::Awake() : There is more than one SoundManager");
		}
	}

	//---------------------------
	public void Play(int id)
	{
		source.PlayOneShot(sounds[id]);
	}

	//---------------------------
	// silences all the game's audio, sounds and music
	public void Mute(bool mute)
	{
		this.mute = mute;
		AudioListener.volume = mute ? 0f : 1f;
	}

	//---------------------------
	public bool isMute()
	{
		return mute;
	}
}

// Stand-in for the Unity engine: camera, audio, animation, rendering, physics and inspector attributes.
// Nothing is drawn or heard: the components keep the state that the game and the host read.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 10f;

		public static Camera main
		{
			get { return GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>(); }
		}

		/// <summary>
		/// Treats every camera as orthographic and ignores its rotation in this stub; Unity also
		/// projects through perspective cameras.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 cam = transform.position;
			float aspect = (float)Screen.width / Screen.height;
			float x = (p.x - cam.x) / (orthographicSize * aspect) * Screen.width / 2f + Screen.width / 2f;
			float y = (p.y - cam.y) / orthographicSize * Screen.height / 2f + Screen.height / 2f;
			return new Vector3(x, y, p.z - cam.z);
		}
	}

	public class AudioClip : Object
	{
		public float length;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.length = (float)lengthSamples / frequency;
			return clip;
		}
	}

	public static class AudioListener
	{
		public static bool pause;
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float time;

		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = clip != null;
			time = 0f;
		}

		public void Stop()
		{
			playing = false;
			time = 0f;
		}

		/// <summary>
		/// Plays nothing in this stub, and isPlaying is unchanged; Unity plays the clip over the
		/// source's current audio.
		/// </summary>
		public void PlayOneShot(AudioClip oneShot)
		{
		}

		// the clip plays on with the frames and stops at its end unless it loops
		internal override void EngineUpdate()
		{
			if(!playing || AudioListener.pause)
				return;
			time += Time.deltaTime;
			if(time >= clip.length)
			{
				if(loop && clip.length > 0f)
					time %= clip.length;
				else
					Stop();
			}
		}
	}

	public struct AnimatorStateInfo
	{
		internal string state;

		public bool IsName(string name)
		{
			return state == name;
		}
	}

	public class Animator : Behaviour
	{
		internal string state = string.Empty;

		public void Play(string stateName)
		{
			state = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.state = state;
			return info;
		}
	}

	public class Sprite : Object
	{
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class MeshRenderer : Renderer
	{
		public int sortingOrder;
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying;

		public void Play()
		{
			isPlaying = true;
		}
	}

	public struct Bounds
	{
		public Vector3 size;
	}

	// a unit box scaled with its object and the object's parents
	public class Collider : Component
	{
		public Bounds bounds
		{
			get
			{
				Bounds b = new Bounds();
				b.size = transform.lossyScale;
				return b;
			}
		}
	}

	public class BoxCollider : Collider
	{
	}

	// gizmos draw in the editor only
	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}
}

// Stand-in for the Unity engine: the player loop that the host steps frame by frame.
// MonoBehaviour messages are found by reflection, private ones included, as Unity finds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> scene = new List<GameObject>();
		static List<Component> ticking = new List<Component>();
		static HashSet<Component> awoken = new HashSet<Component>();
		static HashSet<Component> started = new HashSet<Component>();
		static List<Scheduled> scheduled = new List<Scheduled>();
		static List<Action> posted = new List<Action>();
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		public static int frameCount;
		public static bool quitRequested;

		class Scheduled
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public string method;
			public double time;
			public int frame;
		}

		//---------------------------
		// unloads the scene: what the previous start left is destroyed
		public static void Reset()
		{
			foreach(Component c in ticking)
			{
				if(Runs(c))
					Call(c, "OnDisable", new object[0]);
			}
			foreach(GameObject go in scene)
			{
				go.destroyed = true;
				foreach(Component c in go.components)
					c.destroyed = true;
			}
			scene.Clear();
			ticking.Clear();
			awoken.Clear();
			started.Clear();
			scheduled.Clear();
			lock(posted)
				posted.Clear();
			frameCount = 0;
			quitRequested = false;
			Input.Clear();
			AudioListener.pause = false;
			AudioListener.volume = 1f;
			Social.Active = null;
			PlayerPrefs.Unload();
		}

		//---------------------------
		// one frame: messages from outside, Start, Update, coroutines and invokes, LateUpdate
		public static void Step()
		{
			++frameCount;
			Input.BeginFrame();

			List<Action> messages;
			lock(posted)
			{
				messages = new List<Action>(posted);
				posted.Clear();
			}
			foreach(Action message in messages)
			{
				try
				{
					message();
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
			}

			Component[] components = ticking.ToArray();
			foreach(Component c in components)
			{
				if(Runs(c) && !started.Contains(c))
				{
					started.Add(c);
					Call(c, "Start", new object[0]);
				}
			}
			foreach(Component c in components)
			{
				if(Runs(c))
				{
					c.EngineUpdate();
					Call(c, "Update", new object[0]);
				}
			}
			RunScheduled();
			foreach(Component c in components)
			{
				if(Runs(c))
					Call(c, "LateUpdate", new object[0]);
			}
			Input.EndFrame();
		}

		//---------------------------
		// the application goes to the background (true) or comes back (false)
		public static void Pause(bool paused)
		{
			foreach(Component c in ticking.ToArray())
				Call(c, "OnApplicationPause", new object[] { paused });
		}

		//---------------------------
		// runs on the next frame, as an answer from outside the engine does
		internal static void Post(Action action)
		{
			lock(posted)
				posted.Add(action);
		}

		static bool Runs(Component c)
		{
			Behaviour b = c as Behaviour;
			return !c.destroyed && c.gameObject.activeInHierarchy && (b == null || b.enabled) && (awoken.Contains(c) || !(c is MonoBehaviour));
		}

		//---------------------------
		internal static void Added(Component c)
		{
			if(!(c is MonoBehaviour) && !(c is AudioSource))
				return;
			ticking.Add(c);
			if(c.gameObject.activeInHierarchy)
				Awaken(c);
		}

		//---------------------------
		// a behaviour added to an inactive object wakes when the object becomes active
		internal static void Activated(GameObject go)
		{
			foreach(MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
			{
				if(b.gameObject.activeInHierarchy)
					Awaken(b);
			}
		}

		static void Awaken(Component c)
		{
			if(!(c is MonoBehaviour) || awoken.Contains(c))
				return;
			awoken.Add(c);
			Call(c, "Awake", new object[0]);
			Call(c, "OnEnable", new object[0]);
		}

		//---------------------------
		// calls the method of that name that takes as many arguments; false when there is none
		internal static bool Call(object target, string name, object[] args)
		{
			MethodInfo method = FindMethod(target.GetType(), name, args.Length);
			if(method == null)
				return false;
			try
			{
				method.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			MethodInfo found;
			if(methods.TryGetValue((type, name, argCount), out found))
				return found;
			for(Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(m.Name == name && m.GetParameters().Length == argCount)
						found = m;
				}
			}
			methods[(type, name, argCount)] = found;
			return found;
		}

		//---------------------------
		internal static void Schedule(MonoBehaviour owner, IEnumerator routine, string method, float delay, int frame)
		{
			Scheduled s = new Scheduled();
			s.owner = owner;
			s.routine = routine;
			s.method = method;
			s.time = Time.timeAsDouble + delay;
			s.frame = frame;
			scheduled.Add(s);
		}

		internal static void Unschedule(IEnumerator routine)
		{
			scheduled.RemoveAll(s => s.routine == routine);
		}

		//---------------------------
		// advances a coroutine to its next yield and waits there
		internal static void Resume(MonoBehaviour owner, IEnumerator routine)
		{
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return;
			}
			if(!more)
				return;
			// Any yielded value other than WaitForSeconds waits just one frame in this stub, a
			// nested IEnumerator or Coroutine included; Unity waits for such a nested routine to
			// finish.
			WaitForSeconds wait = routine.Current as WaitForSeconds;
			Schedule(owner, routine, null, wait == null ? 0f : wait.seconds, frameCount);
		}

		static void RunScheduled()
		{
			foreach(Scheduled s in scheduled.ToArray())
			{
				if(s.frame >= frameCount || s.time > Time.timeAsDouble + 1e-9 || !scheduled.Contains(s))
					continue;
				scheduled.Remove(s);
				if(s.owner.destroyed)
					continue;
				if(s.routine != null)
					Resume(s.owner, s.routine);
				else if(!Call(s.owner, s.method, new object[0]))
					Debug.LogError("Trying to Invoke method: " + s.owner.GetType().Name + "." + s.method + " couldn't be called.");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		//---------------------------
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Engine.Resume(this, routine);
			return new Coroutine();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.Unschedule(routine);
		}

		//---------------------------
		public void Invoke(string methodName, float time)
		{
			Engine.Schedule(this, null, methodName, time, Engine.frameCount - 1);
		}
	}

	public class Coroutine
	{
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime
		{
			// Always 1/60 in this stub, so time advances exactly one sixtieth of a second per
			// Step; Unity measures the real length of each frame.
			get { return 1f / 60f; }
		}

		public static float time
		{
			get { return (float)timeAsDouble; }
		}

		public static double timeAsDouble
		{
			get { return Engine.frameCount / 60.0; }
		}
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	// the host sets the input for the coming frame
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool mouseHeld;
		public static KeyCode keyDown;

		static bool wasHeld;
		static bool heldThisFrame;

		public static bool GetKeyDown(KeyCode key)
		{
			return key != KeyCode.None && key == keyDown;
		}

		public static bool GetMouseButtonDown(int button)
		{
			// Only button 0 is tracked in this stub, and any other button reads as not pressed;
			// Unity reports the real right and middle buttons.
			return button == 0 && heldThisFrame && !wasHeld;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && heldThisFrame;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !heldThisFrame && wasHeld;
		}

		internal static void BeginFrame()
		{
			heldThisFrame = mouseHeld;
		}

		internal static void EndFrame()
		{
			wasHeld = heldThisFrame;
			keyDown = KeyCode.None;
		}

		internal static void Clear()
		{
			mouseHeld = wasHeld = heldThisFrame = false;
			keyDown = KeyCode.None;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public GameObject[] GetRootGameObjects()
		{
			return Engine.scene.FindAll(go => go.transform.parent == null).ToArray();
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene();
		}
	}
}

// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.Events and the event system.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	/// <summary>
	/// Imitates Unity's UI components and events as plain fields and listener lists.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			foreach(UnityAction call in listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach(UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : Behaviour
	{
		public string text = string.Empty;
		public int fontSize = 14;
	}

	public class Image : Behaviour
	{
		public Sprite sprite;

		float fill = 1f;

		// kept between 0 and 1, as in Unity
		public float fillAmount
		{
			get { return fill; }
			set { fill = value < 0f ? 0f : (value > 1f ? 1f : value); }
		}
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Behaviour
	{
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		bool on = true;

		// onValueChanged fires when the value changes
		public bool isOn
		{
			get { return on; }
			set
			{
				if(on == value)
					return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		/// <summary>
		/// Unity leaves current null until an event system runs in the scene; this stub always
		/// holds one.
		/// </summary>
		public static EventSystem current = new EventSystem();

		public GameObject currentSelectedGameObject;
	}
}

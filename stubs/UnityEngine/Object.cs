// Stand-in for the Unity engine: objects, game objects, components and transforms.
// There are no scene or prefab files, so a lookup by path or a GetComponent that finds
// nothing creates what it asked for, as the scene would have held it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's objects, game objects, components and transforms in memory; each game
	/// object holds its transform as its first component, and transforms link parent and children
	/// both ways.
	/// </summary>
	public class Object
	{
		static int lastId;

		int id = ++lastId;
		string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		//---------------------------
		public int GetInstanceID()
		{
			return id;
		}

		//---------------------------
		internal void NewInstanceID()
		{
			id = ++lastId;
		}

		//---------------------------
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject can be cloned here, and passing a component throws an invalid
			// cast, whereas Unity clones the component's game object and returns the copied
			// component.
			GameObject clone = ((GameObject)original).Clone(null);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}

		// a destroyed object compares equal to null, as in Unity
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if(aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object o)
		{
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return id;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;

		internal List<Component> components = new List<Component>();
		internal bool inScene;
		bool active = true;

		//---------------------------
		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if(inScene)
				Engine.scene.Add(this);
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		//---------------------------
		public void SetActive(bool value)
		{
			bool wasActive = active;
			active = value;
			if(value && !wasActive && inScene)
				Engine.Activated(this);
		}

		//---------------------------
		public T AddComponent<T>() where T : Component
		{
			if(typeof(T) == typeof(RectTransform))
				return (T)(Component)transform.ToRectTransform();

			T component = (T)Activator.CreateInstance(typeof(T), true);
			Attach(component);
			return component;
		}

		//---------------------------
		internal void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if(inScene)
				Engine.Added(component);
		}

		//---------------------------
		public T GetComponent<T>() where T : Component
		{
			T component;
			// A missing component is added and returned in this stub, unlike Unity, which returns
			// null.
			return TryGetComponent(out component) ? component : AddComponent<T>();
		}

		//---------------------------
		public bool TryGetComponent<T>(out T component) where T : Component
		{
			component = null;
			for(int i = 0; i < components.Count && component == null; ++i)
				component = components[i] as T;
			return component != null;
		}

		//---------------------------
		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			// When nothing in the hierarchy matches, a component is added to this object, where
			// Unity returns null.
			return found.Length > 0 ? found[0] : AddComponent<T>();
		}

		//---------------------------
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> found) where T : Component
		{
			for(int i = 0; i < components.Count; ++i)
			{
				if(components[i] is T)
					found.Add((T)components[i]);
			}
			for(int i = 0; i < transform.children.Count; ++i)
				transform.children[i].gameObject.Collect(found);
		}

		//---------------------------
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			for(int i = 0; i < components.Count; ++i)
			{
				if(components[i] is MonoBehaviour)
					received |= Engine.Call(components[i], methodName, new object[] { value });
			}
			if(!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		//---------------------------
		// a path from the scene's roots; what is missing on the way is created
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			GameObject root = null;
			foreach(GameObject go in Engine.scene)
			{
				if(go.transform.parent == null && go.name == parts[0])
				{
					root = go;
					break;
				}
			}
			// Unity would return null here rather than create the root.
			if(root == null)
				root = new GameObject(parts[0]);
			if(parts.Length == 1)
				return root;
			return root.transform.Find(name.Substring(parts[0].Length + 1)).gameObject;
		}

		//---------------------------
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach(GameObject go in Engine.scene)
			{
				if(go.tag == tag)
					return go;
			}
			// Unity returns null when no object has the tag; here one is created, named after the
			// tag.
			GameObject created = new GameObject(tag);
			created.tag = tag;
			return created;
		}

		//---------------------------
		internal GameObject Clone(Transform parent)
		{
			GameObject clone = new GameObject(parent == null ? name + "(Clone)" : name, parent == null || parent.gameObject.inScene);
			clone.tag = tag;
			clone.active = active;
			clone.transform.localPosition = transform.localPosition;
			clone.transform.rotation = transform.rotation;
			clone.transform.localScale = transform.localScale;
			if(parent != null)
			{
				clone.transform.parentTransform = parent;
				parent.children.Add(clone.transform);
			}
			for(int i = 1; i < components.Count; ++i)
				clone.Attach(components[i].CloneComponent());
			for(int i = 0; i < transform.children.Count; ++i)
				transform.children[i].gameObject.Clone(clone.transform);
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return gameObject.GetComponentsInChildren<T>();
		}

		internal Component CloneComponent()
		{
			Component clone = (Component)MemberwiseClone();
			clone.NewInstanceID();
			return clone;
		}

		// work the engine does each frame for its own components (audio playback)
		internal virtual void EngineUpdate()
		{
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position
		{
			// World position here is the sum of local positions up the chain, ignoring parent
			// rotation and scale, which Unity applies.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		//---------------------------
		public void SetParent(Transform newParent)
		{
			Vector3 world = position;
			if(parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if(newParent != null)
				newParent.children.Add(this);
			position = world;
		}

		//---------------------------
		// a path below this transform; what is missing on the way is created
		public Transform Find(string path)
		{
			Transform current = this;
			foreach(string part in path.Split('/'))
			{
				Transform next = null;
				for(int i = 0; i < current.children.Count && next == null; ++i)
				{
					if(current.children[i].name == part)
						next = current.children[i];
				}
				if(next == null)
				{
					// Unity returns null for a missing child instead of creating it.
					next = new GameObject(part, gameObject.inScene).transform;
					next.SetParent(current);
					next.localPosition = Vector3.zero;
				}
				current = next;
			}
			return current;
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		//---------------------------
		// Unity replaces the Transform when a RectTransform is added
		internal RectTransform ToRectTransform()
		{
			RectTransform rect = this as RectTransform;
			if(rect != null)
				return rect;
			rect = new RectTransform();
			rect.gameObject = gameObject;
			rect.parentTransform = parentTransform;
			rect.children = children;
			rect.localPosition = localPosition;
			rect.rotation = rotation;
			rect.localScale = localScale;
			if(parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(this)] = rect;
			foreach(Transform child in children)
				child.parentTransform = rect;
			gameObject.components[0] = rect;
			gameObject.transform = rect;
			return rect;
		}
	}

	public class RectTransform : Transform
	{
	}
}

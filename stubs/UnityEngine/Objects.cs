// Stand-in for the Unity engine's scene objects, not the engine: GameObjects with their components,
// transforms and active state, and the messages the engine sends to scripts. Only what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>
		/// Destruction happens at once, inside the call here. Unity delays it until after the
		/// current Update loop.
		/// </summary>
		public static void Destroy(Object _object)
		{
			if (_object != null)
			{
				_object.OnDestroyObject();
			}
		}

		internal virtual void OnDestroyObject()
		{
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> m_scene = new List<GameObject>();

		private readonly List<Component> m_components = new List<Component>();
		private bool m_active = true;

		public string tag = "Untagged";
		public readonly Transform transform;

		public GameObject(string _name)
		{
			name = _name;
			transform = AddComponent<Transform>();
			m_scene.Add(this);
		}

		// Unity 3 semantics: each object has its own active flag, which SetActiveRecursively sets below it too.
		// The first activation sends Awake, and each change OnEnable or OnDisable.
		public bool active
		{
			get { return m_active; }
			set
			{
				if (m_active == value)
				{
					return;
				}
				m_active = value;
				foreach (var component in m_components.ToArray())
				{
					if (value)
					{
						component.Wake();
					}
					else if (component.m_awake)
					{
						component.Send("OnDisable");
					}
				}
			}
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public void SetActiveRecursively(bool _active)
		{
			active = _active;
			foreach (var child in transform.m_children.ToArray())
			{
				child.gameObject.SetActiveRecursively(_active);
			}
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			m_components.Add(component);
			if (m_active)
			{
				component.Wake();
			}
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var component in m_components)
			{
				if (component is T)
				{
					return component as T;
				}
			}
			return null;
		}

		/// <summary>
		/// All components are collected whether their objects are active or not. Unity's overload
		/// without includeInactive skips inactive objects.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : class
		{
			var found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		private void Collect<T>(List<T> _found) where T : class
		{
			foreach (var component in m_components)
			{
				if (component is T)
				{
					_found.Add(component as T);
				}
			}
			foreach (var child in transform.m_children)
			{
				child.gameObject.Collect(_found);
			}
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string _tag)
		{
			return m_scene.Find(o => o.m_active && o.tag == _tag);
		}

		internal void RunStarts()
		{
			foreach (var component in m_components.ToArray())
			{
				if (m_active && component.m_awake && !component.m_started)
				{
					component.m_started = true;
					component.Send("Start");
				}
			}
		}

		internal void Remove(Component _component)
		{
			m_components.Remove(_component);
		}

		internal override void OnDestroyObject()
		{
			foreach (var child in transform.m_children.ToArray())
			{
				Destroy(child.gameObject);
			}
			foreach (var component in m_components.ToArray())
			{
				Destroy(component);
			}
			transform.parent = null;
			m_scene.Remove(this);
		}
	}

	public class Component : Object
	{
		internal bool m_awake;
		internal bool m_started;

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Renderer renderer
		{
			get { return gameObject.renderer; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			return gameObject.GetComponentsInChildren<T>();
		}

		internal void Wake()
		{
			if (!m_awake)
			{
				m_awake = true;
				Send("Awake");
			}
			Send("OnEnable");
		}

		// The engine calls a script's message methods whatever their access.
		internal void Send(string _message)
		{
			var method = GetType().GetMethod(_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null && method.GetParameters().Length == 0)
			{
				method.Invoke(this, null);
			}
		}

		internal override void OnDestroyObject()
		{
			if (m_awake)
			{
				if (gameObject.active)
				{
					Send("OnDisable");
				}
				Send("OnDestroy");
			}
			gameObject.Remove(this);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		private Transform m_parent;

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				if (m_parent != null)
				{
					m_parent.m_children.Remove(this);
				}
				m_parent = value;
				if (m_parent != null)
				{
					m_parent.m_children.Add(this);
				}
			}
		}
	}

	public class MonoBehaviour : Component
	{
		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			return Engine.StartCoroutine(_routine);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored here. Unity adds the required component when the script is added
		/// with AddComponent.
		/// </summary>
		public RequireComponent(Type _type)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}
}

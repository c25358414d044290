// Plain stand-in of the game engine, not the engine itself: objects, components, transforms and
// the frame loop that calls the scripts. There is no physics simulation and no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;
		readonly int instanceId = nextInstanceId++;
		internal bool destroyed;

		public string name;

		public int GetInstanceID() { return instanceId; }

		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b)
		{
			if (!a || !b)
				return !a && !b;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return instanceId; }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject can be cloned in this stub, and any other Object throws
			// InvalidCastException here. Unity also clones a component, together with its
			// GameObject, and returns the copy's component.
			GameObject copy = Clone((GameObject)original, original.name + "(Clone)");
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		// Copies the object, its children and its components with their public fields; a copy
		// shares no list or material with the original.
		static GameObject Clone(GameObject original, string name)
		{
			GameObject copy = new GameObject(name);
			copy.tag = original.tag;
			foreach (Component component in original.components)
			{
				Component target = component is Transform ? copy.transform : copy.AddComponent(component.GetType());
				// Only public instance fields are copied here, unlike Unity, which also copies
				// private fields marked SerializeField.
				foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					object value = field.GetValue(component);
					if (value is Material)
						value = new Material((Material)value);
					else if (value is IList && !(value is Array))
					{
						IList list = (IList)Activator.CreateInstance(value.GetType());
						foreach (object item in (IList)value)
							list.Add(item);
						value = list;
					}
					field.SetValue(target, value);
				}
			}
			foreach (Transform child in original.transform.children)
			{
				Transform childCopy = Clone(child.gameObject, child.gameObject.name).transform;
				childCopy.parentTransform = copy.transform;
				copy.transform.children.Add(childCopy);
			}
			return copy;
		}

		public static void Destroy(Object o)
		{
			Engine.pendingDestroy.Add(o);
		}

		public static void DestroyImmediate(Object o)
		{
			if (!o)
				return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
					DestroyImmediate(child.gameObject);
				go.transform.parent = null;
				foreach (Component component in go.components)
					component.destroyed = true;
				Engine.objects.Remove(go);
			}
			else if (!(o is Transform))
				((Component)o).gameObject.components.Remove((Component)o);
			o.destroyed = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.objects)
				found.AddRange(go.GetComponents<T>());
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public ConstantForce constantForce { get { return gameObject.constantForce; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(className) ?? assembly.GetType("UnityEngine." + className);
				if (type != null && type.IsSubclassOf(typeof(Component)))
					return AddComponent(type);
			}
			return null;
		}

		internal Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			T[] found = GetComponents<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public Component GetComponent(string type)
		{
			return components.Find(c => c.GetType().Name == type);
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Component component in components)
				if (component is T)
					found.Add((T)component);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform.children)
				found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.FindAll(go => go.tag == tag).ToArray();
		}
	}

	// World pose from the parent's; the parent's scale is not carried to its children.
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			get { return parent ? parent.position + parent.rotation * localPosition : localPosition; }
			set { localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value; }
		}

		public Quaternion rotation
		{
			get { return parent ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
		}

		// Setting the parent keeps the world pose.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public int childCount { get { return children.Count; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray())
				child.parent = null;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			localRotation = localRotation * Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}
	}

	/// <summary>
	/// The engine's part that the start drives: the scene's objects and one frame of the scripts'
	/// callbacks.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();

		public static void Reset()
		{
			objects.Clear();
			pendingDestroy.Clear();
			Input.Reset();
		}

		/// <summary>Takes an object and its children out of the scene, as a prefab is.</summary>
		public static void MakePrefab(GameObject go)
		{
			objects.Remove(go);
			foreach (Transform child in go.transform.children)
				MakePrefab(child.gameObject);
		}

		/// <summary>
		/// Start once for new behaviours, then OnGUI, Update and LateUpdate, then the pending
		/// Destroy calls. An exception in one callback is printed and the frame goes on.
		/// </summary>
		public static void Frame()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
				behaviours.AddRange(go.GetComponents<MonoBehaviour>());
			// The enabled flag is never checked here, so a disabled behaviour still gets Start,
			// OnGUI, Update and LateUpdate. Unity skips these callbacks on a disabled behaviour.
			foreach (MonoBehaviour behaviour in behaviours)
				if (!behaviour.started)
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			GUI.BeginFrame();
			// OnGUI runs once a frame and before Update in this stub. Unity calls OnGUI after
			// LateUpdate, and several times a frame, once for each GUI event such as layout and
			// repaint.
			foreach (string callback in new string[] { "OnGUI", "Update", "LateUpdate" })
				foreach (MonoBehaviour behaviour in behaviours)
					Call(behaviour, callback);
			foreach (Object o in pendingDestroy.ToArray())
				Object.DestroyImmediate(o);
			pendingDestroy.Clear();
		}

		static void Call(MonoBehaviour behaviour, string callback)
		{
			MethodInfo method = behaviour.GetType().GetMethod(callback, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (!behaviour || method == null)
				return;
			try
			{
				method.Invoke(behaviour, null);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
			}
		}
	}
}

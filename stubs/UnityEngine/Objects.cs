// Stand-in for the Unity engine's object model (UnityEngine.Object/GameObject/Component/Transform/MonoBehaviour).
// Not the engine: a plain GameObject/Component/Transform hierarchy; the frame loop in EngineHost drives the
// MonoBehaviour lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool mDestroyed;

		public string name { get; set; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float delay)
		{
			if (obj != null)
				EngineHost.ScheduleDestroy(obj, delay);
		}

		public static void DestroyImmediate(Object obj) { if (obj != null) obj.DestroyNow(); }

		/// <summary>
		/// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go != null)
				return go.Clone();
			Component c = original as Component;
			if (c != null)
				return c.gameObject.Clone().GetComponent(c.GetType());
			// Any other Object comes back as the same instance here, whereas Unity's Instantiate
			// returns a copy.
			return original;
		}

		internal virtual void DestroyNow() { mDestroyed = true; }

		public static implicit operator bool(Object obj) { return !ReferenceEquals(obj, null) && !obj.mDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.mDestroyed;
			bool bNull = ReferenceEquals(b, null) || b.mDestroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// Gives just the name; Unity appends the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }
	}

	public class GameObject : Object
	{
		readonly List<Component> mComponents = new List<Component>();
		bool mActiveSelf = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			AttachComponent(transform);
			EngineHost.Register(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy { get { return mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Starts out null here, while a new Unity object reports "Untagged".
		/// </summary>
		public string tag { get; set; }
		public int layer { get; set; }

		public void SetActive(bool value)
		{
			if (mActiveSelf == value)
				return;
			mActiveSelf = value;
			// Calls every MonoBehaviour below, including disabled ones and children that are
			// themselves inactive; Unity calls these only on enabled behaviours whose object is
			// active in the hierarchy.
			foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
				EngineHost.Invoke(mb, value ? "OnEnable" : "OnDisable");
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			AttachComponent(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				EngineHost.Awaken(mb);
			return c;
		}

		void AttachComponent(Component c)
		{
			c.gameObject = this;
			c.name = name;
			mComponents.Add(c);
		}

		internal void DetachComponent(Component c) { mComponents.Remove(c); }

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && c is T)
					return c as T;
			return null;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> found = new List<T>();
			foreach (Component c in mComponents)
				if (!c.mDestroyed && c is T)
					found.Add(c as T);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }

		/// <summary>The first T on this object or the nearest parent that has one.</summary>
		public T GetComponentInParent<T>() where T : class
		{
			T found = GetComponent<T>();
			return found != null || transform.parent == null ? found : transform.parent.gameObject.GetComponentInParent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive) where T : class
		{
			if (!includeInactive && !mActiveSelf)
				return;
			found.AddRange(GetComponents<T>());
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.CollectInChildren(found, includeInactive);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.AllGameObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		internal GameObject Clone()
		{
			GameObject copy = new GameObject(name);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			// Components are added fresh with default field values, and tag, layer and active
			// state stay at their defaults; Unity's copy keeps serialized field values and these
			// settings.
			foreach (Component c in mComponents)
				if (!(c is Transform))
					copy.AddComponent(c.GetType());
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.Clone().transform.SetParent(copy.transform, false);
			return copy;
		}

		internal IEnumerable<Component> Components { get { return mComponents.ToArray(); } }

		internal override void DestroyNow()
		{
			if (mDestroyed)
				return;
			for (int i = transform.childCount - 1; i >= 0; i--)
				transform.GetChild(i).gameObject.DestroyNow();
			foreach (Component c in mComponents.ToArray())
				c.DestroyNow();
			transform.SetParent(null);
			base.DestroyNow();
			EngineHost.Unregister(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (mDestroyed)
				return;
			MonoBehaviour mb = this as MonoBehaviour;
			// Only OnDestroy is called; Unity first calls OnDisable on an enabled behaviour of an
			// active object.
			if (mb != null)
				EngineHost.Invoke(mb, "OnDestroy");
			base.DestroyNow();
			if (gameObject != null && !(this is Transform))
				gameObject.DetachComponent(this);
		}
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value)
					return;
				mEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				// Called even when the object is inactive; Unity calls OnEnable and OnDisable on a
				// toggled behaviour only while its object is active in the hierarchy.
				if (mb != null)
					EngineHost.Invoke(mb, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled { get { return mEnabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mStarted;
		internal readonly List<Coroutine> mCoroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(routine);
			mCoroutines.Add(co);
			// The engine runs a coroutine up to its first yield at once.
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Done = true;
				mCoroutines.Remove(routine);
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in mCoroutines.ToArray())
				if (co.Routine == routine)
					StopCoroutine(co);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in mCoroutines)
				co.Done = true;
			mCoroutines.Clear();
		}

		public void Invoke(string methodName, float time)
		{
			// Because this runs as a coroutine, StopAllCoroutines stops it, unlike Unity's Invoke,
			// which only CancelInvoke stops.
			StartCoroutine(InvokeLater(methodName, time));
		}

		IEnumerator InvokeLater(string methodName, float time)
		{
			yield return new WaitForSeconds(time);
			EngineHost.Invoke(this, methodName);
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component, IEnumerable
	{
		Transform mParent;
		readonly List<Transform> mChildren = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return mParent; } set { SetParent(value); } }
		public Transform root { get { return mParent == null ? this : mParent.root; } }
		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			if (mParent != null)
				mParent.mChildren.Remove(this);
			mParent = newParent;
			if (mParent != null)
				mParent.mChildren.Add(this);
			// Only world position and rotation are kept; Unity with worldPositionStays also keeps
			// world scale as far as it can.
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
			}
		}

		/// <summary>Turns the object by angle degrees about a local axis.</summary>
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return mParent == null ? local : mParent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = mParent == null ? p : mParent.InverseTransformPoint(p);
			Vector3 unrotated = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Div(unrotated.x, localScale.x), Div(unrotated.y, localScale.y), Div(unrotated.z, localScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform Find(string childName)
		{
			// Searches direct children by exact name only; Unity's Find also accepts a path such
			// as "a/b".
			foreach (Transform child in mChildren)
				if (child.gameObject.name == childName)
					return child;
			return null;
		}

		public void DetachChildren()
		{
			foreach (Transform child in mChildren.ToArray())
				child.SetParent(null);
		}

		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A yield value the coroutine waits on while keepWaiting answers true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly IEnumerator Routine;
		internal bool Done;
		float mWaitUntil = -1f;
		Coroutine mWaitFor;
		readonly Stack<IEnumerator> mNested = new Stack<IEnumerator>();

		internal Coroutine(IEnumerator routine) { Routine = routine; mNested.Push(routine); }

		/// <summary>Advances the routine by one resumption unless it is still waiting.</summary>
		internal void Step()
		{
			if (Done)
				return;
			if (mWaitUntil >= 0f && Time.time < mWaitUntil)
				return;
			if (mWaitFor != null && !mWaitFor.Done)
				return;
			mWaitUntil = -1f;
			mWaitFor = null;
			while (mNested.Count > 0)
			{
				IEnumerator top = mNested.Peek();
				if (!top.MoveNext())
				{
					mNested.Pop();
					continue;
				}
				object current = top.Current;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
					mWaitUntil = Time.time + wait.Seconds;
				else if (current is Coroutine)
					mWaitFor = (Coroutine)current;
				else if (current is IEnumerator)
				{
					mNested.Push((IEnumerator)current);
					continue;
				}
				return;
			}
			Done = true;
		}
	}
}

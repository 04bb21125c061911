// Stand-in for the Unity engine (not Unity itself): objects, components and the scene the player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum Space { World, Self }

	public class Object
	{
		internal bool destroyed;
		public string name = "";
		public HideFlags hideFlags;

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) { Scene.destroy(o); }
		/// <summary>
		/// The delay is ignored and the object is destroyed at the end of this frame, unlike Unity,
		/// which waits t seconds.
		/// </summary>
		public static void Destroy(Object o, float t) { Scene.destroy(o); }
		public static Object Instantiate(Object o) { return Scene.instantiate(o); }
		public static Object Instantiate(Object o, Vector3 pos, Quaternion rot)
		{
			Object c = Scene.instantiate(o);
			Transform t = c is GameObject ? ((GameObject)c).transform : (c is Component ? ((Component)c).transform : null);
			if (t != null) { t.position = pos; t.rotation = rot; }
			return c;
		}
		public static Object[] FindObjectsOfType(Type type) { return Scene.find_all(type).ToArray(); }
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active_self = true;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) { this.name = name; Scene.objects.Add(this); add_component(typeof(Transform)); }
		public GameObject(string name, params Type[] types) : this(name) { foreach (Type t in types) AddComponent(t); }

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy { get { return active_self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool v) { active_self = v; }

		internal Component add_component(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			c.game_object = this;
			c.name = name;
			components.Add(c);
			Scene.on_add(c);
			return c;
		}
		public Component AddComponent(Type t) { return add_component(t); }
		public T AddComponent<T>() where T : Component { return (T)add_component(typeof(T)); }
		/// <summary>Unity 4's AddComponent by class name: looks the type up in the loaded assemblies.</summary>
		public Component AddComponent(string class_name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(class_name);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return add_component(t);
			}
			Debug.LogError("AddComponent: no class named " + class_name);
			return null;
		}
		public Component GetComponent(Type t)
		{
			foreach (Component c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type_name)
		{
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type_name) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() where T : Component
		{
			List<T> l = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) l.Add((T)c);
			return l.ToArray();
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool include_inactive) where T : Component
		{
			List<T> l = new List<T>();
			collect(l, include_inactive);
			return l.ToArray();
		}
		void collect<T>(List<T> l, bool include_inactive) where T : Component
		{
			if (!include_inactive && !active_self) return;
			l.AddRange(GetComponents<T>());
			foreach (Transform c in transform) c.gameObject.collect(l, include_inactive);
		}
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object arg)
		{
			bool got = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) got |= Scene.call(c, method, arg, true);
			if (!got) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			// The whole name is compared, so "a/b" matches only an object with that exact name,
			// unlike Unity, which follows such a path down the hierarchy.
			if (name.StartsWith("/")) name = name.Substring(1);
			foreach (GameObject g in Scene.objects)
				if (!g.destroyed && g.activeInHierarchy && g.name == name) return g;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in Scene.objects) if (!g.destroyed && g.activeInHierarchy && g.tag == tag) return g;
			return null;
		}
	}

	public partial class Component : Object
	{
		internal GameObject game_object;
		public GameObject gameObject { get { return game_object; } }
		public Transform transform { get { return game_object.transform; } }
		public string tag { get { return game_object.tag; } set { game_object.tag = value; } }
		public Renderer renderer { get { return game_object.renderer; } }
		public Collider collider { get { return game_object.collider; } }
		public Animation animation { get { return game_object.animation; } }
		public Camera camera { get { return game_object.camera; } }
		public Light light { get { return game_object.light; } }
		public AudioSource audio { get { return game_object.audio; } }
		public Rigidbody rigidbody { get { return game_object.GetComponent<Rigidbody>(); } }
		public Component GetComponent(Type t) { return game_object.GetComponent(t); }
		public Component GetComponent(string t) { return game_object.GetComponent(t); }
		public T GetComponent<T>() where T : Component { return game_object.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return game_object.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool include_inactive) where T : Component { return game_object.GetComponentsInChildren<T>(include_inactive); }
		public void SendMessage(string method) { game_object.SendMessage(method); }
		public void SendMessage(string method, object arg) { game_object.SendMessage(method, arg); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object o) { Debug.Log(o); }
		public Coroutine StartCoroutine(IEnumerator routine) { return Scene.start_coroutine(this, routine); }
		public Coroutine StartCoroutine(string method) { return StartCoroutine((IEnumerator)Scene.invoke(this, method, null)); }
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string path) { }
	}

	/// <summary>The stand-in's own scene and frame loop: what the Unity player would run; the player program drives it.</summary>
	public static class Scene
	{
		public static List<GameObject> objects = new List<GameObject>();
		static List<Component> pending_start = new List<Component>();
		static List<Object> to_destroy = new List<Object>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Forgets every object, as a fresh start of the player.</summary>
		public static void reset()
		{
			objects.Clear(); pending_start.Clear(); to_destroy.Clear(); coroutines.Clear();
			Time.reset(); Input.reset(); GUI.reset(); Camera.reset();
		}

		internal static void on_add(Component c)
		{
			// a component added to an asset outside the scene (a loaded prefab) gets no Awake or Start
			if (!(c is MonoBehaviour) || !objects.Contains(c.game_object)) return;
			// Awake runs here even when the object is inactive, unlike Unity, which holds it back
			// until the object becomes active.
			call(c, "Awake", null, false);
			pending_start.Add(c);
		}

		internal static MethodInfo find(object o, string method)
		{
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, ALL | BindingFlags.DeclaredOnly);
				if (m != null) return m;
			}
			return null;
		}

		internal static object invoke(object o, string method, object arg)
		{
			MethodInfo m = find(o, method);
			if (m == null) return null;
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				// SendMessage from the hosting page passes text; a number parameter takes it parsed
				if (ps.Length == 1 && arg is string && ps[0].ParameterType != typeof(string))
					arg = Convert.ChangeType(arg, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
				return m.Invoke(o, ps.Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				// Unity logs an exception in a script's message and goes on with the next frame
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static bool call(Component c, string method, object arg, bool start_co)
		{
			MethodInfo m = find(c, method);
			if (m == null) return false;
			object r = invoke(c, method, arg);
			if (start_co && r is IEnumerator && c is MonoBehaviour) start_coroutine((MonoBehaviour)c, (IEnumerator)r);
			return true;
		}

		internal static Coroutine start_coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { routine = routine, owner = owner };
			step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		static bool waiting(object y)
		{
			if (y is WWW) return !((WWW)y).isDone;
			if (y is AsyncOperation) return !((AsyncOperation)y).isDone;
			if (y is Coroutine) return !((Coroutine)y).done;
			return false;
		}

		static void step(Coroutine co)
		{
			if (co.done) return;
			if (waiting(co.routine.Current)) return;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) co.done = true;
		}

		internal static void destroy(Object o)
		{
			if (o != null && !to_destroy.Contains(o)) to_destroy.Add(o);
		}

		internal static void flush_destroyed()
		{
			List<Object> l = new List<Object>(to_destroy);
			to_destroy.Clear();
			foreach (Object o in l)
			{
				if (o is GameObject) destroy_tree((GameObject)o);
				else if (o is Component) { Component c = (Component)o; c.destroyed = true; c.game_object.components.Remove(c); call(c, "OnDestroy", null, false); }
				else o.destroyed = true;
			}
		}

		static void destroy_tree(GameObject g)
		{
			if (g.destroyed) return;
			foreach (Transform c in g.transform) destroy_tree(c.gameObject);
			foreach (Component c in g.components.ToArray()) { call(c, "OnDestroy", null, false); c.destroyed = true; }
			g.destroyed = true;
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			objects.Remove(g);
		}

		internal static Object instantiate(Object o)
		{
			if (o is GameObject) return clone((GameObject)o, null);
			if (o is Component) return clone(((Component)o).gameObject, null).GetComponent(o.GetType());
			Object c = (Object)typeof(Object).GetMethod("MemberwiseClone", ALL).Invoke(o, null);
			return c;
		}

		static GameObject clone(GameObject g, Transform parent)
		{
			GameObject c = new GameObject(g.name + (parent == null ? "(Clone)" : ""));
			c.layer = g.layer; c.tag = g.tag; c.active_self = g.active_self;
			Transform t = c.transform, s = g.transform;
			t.local_position = s.local_position; t.local_rotation = s.local_rotation; t.local_scale = s.local_scale;
			if (parent != null) t.parent = parent;
			else { t.parent = s.parent; }
			foreach (Component comp in g.components)
			{
				if (comp is Transform) continue;
				// This is a shallow copy, so arrays, lists and references are shared with the
				// original, unlike Unity, which copies serialized fields and points references
				// inside the copied hierarchy at the copies.
				Component n = (Component)typeof(Object).GetMethod("MemberwiseClone", ALL).Invoke(comp, null);
				n.game_object = c;
				n.copied();
				c.components.Add(n);
				// Awake runs before the clone's remaining components and children exist, unlike
				// Unity, which calls it once the whole copy is built.
				if (n is MonoBehaviour) { call(n, "Awake", null, false); pending_start.Add(n); }
			}
			foreach (Transform ch in s) clone(ch.gameObject, t);
			return c;
		}

		internal static List<Object> find_all(Type type)
		{
			List<Object> l = new List<Object>();
			foreach (GameObject g in objects)
			{
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) l.Add(g);
				foreach (Component c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			return l;
		}

		static bool live(Component c)
		{
			return !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled);
		}

		static List<MonoBehaviour> behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject g in objects.ToArray())
				foreach (Component c in g.components) if (c is MonoBehaviour) l.Add((MonoBehaviour)c);
			return l;
		}

		static void run_starts()
		{
			while (pending_start.Count > 0)
			{
				Component[] l = pending_start.ToArray();
				pending_start.Clear();
				// Start runs even for a disabled behaviour or an inactive object, unlike Unity,
				// which waits until the behaviour is first enabled and active.
				foreach (Component c in l) if (!c.destroyed) call(c, "Start", null, true);
			}
		}

		/// <summary>One frame: Start for new behaviours, Update, coroutines, LateUpdate, OnPostRender, OnGUI, then destroys.</summary>
		public static void frame()
		{
			Time.advance();
			run_starts();
			foreach (MonoBehaviour b in behaviours()) if (live(b)) call(b, "Update", null, false);
			foreach (Object a in find_all(typeof(Animation))) if (((Animation)a).enabled) ((Animation)a).tick();
			// Coroutines keep running while their object is inactive, unlike Unity, which stops
			// them when the object is deactivated.
			foreach (Coroutine co in coroutines.ToArray()) if (!co.owner.destroyed) step(co); else co.done = true;
			coroutines.RemoveAll(co => co.done);
			foreach (MonoBehaviour b in behaviours()) if (live(b)) call(b, "LateUpdate", null, false);
			foreach (MonoBehaviour b in behaviours()) if (live(b) && b.GetComponent<Camera>() != null) call(b, "OnPostRender", null, false);
			foreach (Event e in GUI.events_of_frame())
			{
				Event.current = e;
				foreach (MonoBehaviour b in behaviours()) if (live(b)) call(b, "OnGUI", null, false);
			}
			Event.current = null;
			flush_destroyed();
			Input.end_frame();
		}
	}
}

// Stand-in for the Unity engine (not Unity itself): transforms, renderers, meshes, cameras, animation and sound.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component
	{
		/// <summary>Called on a clone made by Instantiate, so a component can copy what it holds by reference.</summary>
		internal virtual void copied() { }
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 local_position = Vector3.zero, local_scale = Vector3.one;
		internal Quaternion local_rotation = Quaternion.identity;
		internal Transform parent_t;
		internal List<Transform> children = new List<Transform>();

		internal override void copied() { children = new List<Transform>(); parent_t = null; }
		public Transform parent
		{
			get { return parent_t; }
			set
			{
				if (parent_t != null) parent_t.children.Remove(this);
				parent_t = value;
				if (value != null) value.children.Add(this);
			}
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part || c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(local_position, local_rotation, local_scale);
				return parent_t == null ? m : parent_t.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return parent_t == null ? local_position : parent_t.localToWorldMatrix.MultiplyPoint3x4(local_position); }
			set { local_position = parent_t == null ? value : parent_t.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation
		{
			get { return parent_t == null ? local_rotation : parent_t.rotation * local_rotation; }
			set { local_rotation = parent_t == null ? value : Quaternion.Inverse(parent_t.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return to_euler(rotation); } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		static Vector3 to_euler(Quaternion q)
		{
			// inverse of Euler's Y-X-Z order
			float sx = 2 * (q.w * q.x - q.y * q.z);
			float x = Mathf.Asin(Mathf.Clamp(sx, -1, 1));
			float y = Mathf.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y));
			float z = Mathf.Atan2(2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z));
			Vector3 e = new Vector3(x, y, z) * Mathf.Rad2Deg;
			for (int i = 0; i < 3; i++) if (e[i] < 0) e[i] += 360;
			return e;
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space space)
		{
			if (space == Space.Self) local_rotation = local_rotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(x, y, z, Space.Self); }
		public void Rotate(float x, float y, float z, Space space)
		{
			if (space == Space.Self) local_rotation = local_rotation * Quaternion.Euler(x, y, z);
			else rotation = Quaternion.Euler(x, y, z) * rotation;
		}
		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 target, Vector3 world_up)
		{
			Vector3 f = Vector3.Normalize(target - position);
			if (f == Vector3.zero) return;
			Vector3 r = Vector3.Normalize(Vector3.Cross(world_up, f));
			if (r == Vector3.zero) r = Vector3.right;
			Vector3 u = Vector3.Cross(f, r);
			Matrix4x4 m = Matrix4x4.identity;
			for (int i = 0; i < 3; i++) { m[i, 0] = r[i]; m[i, 1] = u[i]; m[i, 2] = f[i]; }
			rotation = from_matrix(m);
		}
		static Quaternion from_matrix(Matrix4x4 m)
		{
			float tr = m[0, 0] + m[1, 1] + m[2, 2];
			if (tr > 0)
			{
				float s = Mathf.Sqrt(tr + 1) * 2;
				return new Quaternion((m[2, 1] - m[1, 2]) / s, (m[0, 2] - m[2, 0]) / s, (m[1, 0] - m[0, 1]) / s, 0.25f * s);
			}
			if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
			{
				float s = Mathf.Sqrt(1 + m[0, 0] - m[1, 1] - m[2, 2]) * 2;
				return new Quaternion(0.25f * s, (m[0, 1] + m[1, 0]) / s, (m[0, 2] + m[2, 0]) / s, (m[2, 1] - m[1, 2]) / s);
			}
			if (m[1, 1] > m[2, 2])
			{
				float s = Mathf.Sqrt(1 + m[1, 1] - m[0, 0] - m[2, 2]) * 2;
				return new Quaternion((m[0, 1] + m[1, 0]) / s, 0.25f * s, (m[1, 2] + m[2, 1]) / s, (m[0, 2] - m[2, 0]) / s);
			}
			float s2 = Mathf.Sqrt(1 + m[2, 2] - m[0, 0] - m[1, 1]) * 2;
			return new Quaternion((m[0, 2] + m[2, 0]) / s2, (m[1, 2] + m[2, 1]) / s2, 0.25f * s2, (m[1, 0] - m[0, 1]) / s2);
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Every name gives a new shader in this stub, unlike Unity, whose Shader.Find returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		/// <summary>
		/// The body is empty in this stub, while Unity sets the named global property for all
		/// shaders.
		/// </summary>
		public static void SetGlobalFloat(string prop, float v) { }
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader s) { shader = s; }
		/// <summary>
		/// The string is taken as a shader name here, whereas Unity's constructor of this form
		/// reads it as shader source.
		/// </summary>
		public Material(string contents) { shader = Shader.Find(contents); }
		public Material(Material m) { shader = m.shader; name = m.name; props = new Dictionary<string, object>(m.props); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// Only properties already set on this material count here. Unity answers from the shader's
		/// declared properties, so a property that was never set still exists there.
		/// </summary>
		public bool HasProperty(string p) { return props.ContainsKey(p); }
		public void SetColor(string p, Color c) { props[p] = c; }
		public Color GetColor(string p) { object v; return props.TryGetValue(p, out v) && v is Color ? (Color)v : Color.white; }
		public void SetFloat(string p, float f) { props[p] = f; }
		public float GetFloat(string p) { object v; return props.TryGetValue(p, out v) && v is float ? (float)v : 0f; }
		public void SetTexture(string p, Texture t) { props[p] = t; }
		public Texture GetTexture(string p) { object v; return props.TryGetValue(p, out v) ? v as Texture : null; }
		public bool SetPass(int pass) { return true; }
		public void CopyPropertiesFromMaterial(Material m) { props = new Dictionary<string, object>(m.props); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Bounds bounds;
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) return;
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[] { new Material(Shader.Find("Diffuse")) };
		internal override void copied() { mats = (Material[])mats.Clone(); }
		/// <summary>
		/// Returns the shared array entry itself, unlike Unity, whose material getter gives this
		/// renderer its own copy of the material on first use.
		/// </summary>
		public Material material { get { return mats.Length > 0 ? mats[0] : null; } set { mats = new Material[] { value }; } }
		public Material[] materials { get { return mats; } set { mats = value; } }
		/// <summary>World bounds of the object's mesh (its MeshFilter), or a point at its position.</summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				return mf != null && mf.mesh != null ? Physics.world_bounds(transform, mf.mesh.bounds) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual Bounds local_bounds()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf != null && mf.mesh != null ? mf.mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
		}
		public Bounds bounds { get { return Physics.world_bounds(transform, local_bounds()); } }
	}

	public class BoxCollider : Collider
	{
		bool set;
		Vector3 c, s;
		void Awake() { Bounds b = base.local_bounds(); c = b.center; s = b.size; set = true; }
		public Vector3 center { get { return set ? c : base.local_bounds().center; } set { c = value; } }
		public Vector3 size { get { return set ? s : base.local_bounds().size; } set { s = value; } }
		internal override Bounds local_bounds() { return new Bounds(center, size); }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		internal override Bounds local_bounds() { return sharedMesh != null ? sharedMesh.bounds : base.local_bounds(); }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		internal static Bounds world_bounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 lo = local.min, hi = local.max;
			Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
			return b;
		}

		/// <summary>
		/// Mask -1 here takes in every layer, while Unity's default mask leaves out the Ignore
		/// Raycast layer.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float max) { return Raycast(ray, out hit, max, -1); }
		/// <summary>Nearest enabled collider of an active object whose world bounds the ray meets, within the layer mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float max, int mask)
		{
			hit = new RaycastHit();
			float best = max;
			bool got = false;
			foreach (Object o in Scene.find_all(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0) continue;
				float d;
				// A ray that starts inside a collider's bounds hits it at distance 0 here. Unity's
				// Physics.Raycast does not report colliders that contain the ray's origin.
				if (c.bounds.IntersectRay(ray, out d) && d <= best)
				{
					best = d; got = true;
					hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
				}
			}
			return got;
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;
		public Rect rect = new Rect(0, 0, 1, 1);
		static Camera main_camera;
		internal static void reset() { main_camera = null; }

		public static Camera main
		{
			get
			{
				if (main_camera == null)
				{
					GameObject g = GameObject.FindGameObjectWithTag("MainCamera");
					main_camera = g != null ? g.GetComponent<Camera>() : null;
				}
				return main_camera;
			}
		}
		public float aspect { get { return pixelWidth / pixelHeight; } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		bool custom_projection;
		Matrix4x4 projection;
		public void ResetProjectionMatrix() { custom_projection = false; }
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				// camera looks down -z in its own space, as in OpenGL
				Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1, 1, -1));
				return flip * transform.worldToLocalMatrix;
			}
		}
		public Matrix4x4 projectionMatrix
		{
			set { projection = value; custom_projection = true; }
			get
			{
				if (custom_projection) return projection;
				Matrix4x4 p = new Matrix4x4();
				float n = nearClipPlane, f = farClipPlane;
				float t = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
				p[0, 0] = t / aspect; p[1, 1] = t;
				p[2, 2] = -(f + n) / (f - n); p[2, 3] = -2 * f * n / (f - n); p[3, 2] = -1;
				return p;
			}
		}
		/// <summary>Screen point (pixels, y up, z = distance along view) of a world point.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(p);
			Vector4 c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
			Rect r = pixelRect;
			if (c.w == 0) return new Vector3(0, 0, -v.z);
			return new Vector3(r.x + (c.x / c.w + 1) / 2 * r.width, r.y + (c.y / c.w + 1) / 2 * r.height, -v.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Rect r = pixelRect;
			float nx = (s.x - r.x) / r.width * 2 - 1, ny = (s.y - r.y) / r.height * 2 - 1;
			float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			Vector3 dir = new Vector3(nx * t * aspect, ny * t, 1);
			return new Ray(transform.position, transform.TransformDirection(dir));
		}
	}

	public class Light : Behaviour { }

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float time, speed = 1f, weight = 1f;
		public bool enabled;
		public int layer;
		public float length { get { return clip != null ? clip.length : 0f; } }
		/// <summary>
		/// Both mixing calls are empty here, so unlike Unity no state is ever limited to part of
		/// the hierarchy.
		/// </summary>
		public void AddMixingTransform(Transform t, bool recursive) { }
		public void RemoveMixingTransform(Transform t) { }
	}

	/// <summary>Legacy animation: keeps states and clips; placeholder art, so sampling moves nothing.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		internal override void copied() { List<AnimationState> l = states; states = new List<AnimationState>(); foreach (AnimationState s in l) AddClip(s.clip, s.name); }

		public AnimationState this[string name]
		{
			get { foreach (AnimationState s in states) if (s.name == name) return s; return null; }
		}
		public void AddClip(AnimationClip c, string name)
		{
			states.RemoveAll(s => s.name == name);
			states.Add(new AnimationState { clip = c, name = name });
		}
		/// <summary>
		/// The frame range is ignored and the whole clip is added under the name, whereas Unity
		/// makes a new clip from those frames only.
		/// </summary>
		public void AddClip(AnimationClip c, string name, int first, int last) { AddClip(c, name); }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
		public void Sample() { }

		/// <summary>Enabled states advance with time and stop at their clip's end.</summary>
		internal void tick()
		{
			foreach (AnimationState s in states)
			{
				if (!s.enabled) continue;
				s.time += Time.deltaTime * s.speed;
				if ((s.speed >= 0 && s.time >= s.length) || (s.speed < 0 && s.time <= 0)) { s.enabled = false; s.time = 0; }
			}
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		/// <summary>
		/// Play, Stop and both PlayOneShot overloads make no sound in this stub, where Unity would
		/// play the clip.
		/// </summary>
		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float v) { }
	}

	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public TextAsset() { }
		public TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}
}

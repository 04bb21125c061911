// Stand-in for the Unity engine (not Unity itself): WWW over real HTTP, and asset bundles in the stand-in's own zip format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// The value jumps from 0 to 1 when the operation ends, unlike Unity, which reports values
		/// in between while it runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
		internal List<string[]> files = new List<string[]>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(value ?? ""))); }
		public void AddField(string name, int value) { AddField(name, value.ToString(CultureInfo.InvariantCulture)); }
		public void AddBinaryData(string name, byte[] data, string file_name, string mime)
		{
			fields.Add(new KeyValuePair<string, byte[]>(name, data));
			files.Add(new string[] { name, file_name ?? name, mime ?? "application/octet-stream" });
		}
		public void AddBinaryData(string name, byte[] data) { AddBinaryData(name, data, null, null); }
		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", files.Count > 0 ? "multipart/form-data; boundary=" + BOUNDARY : "application/x-www-form-urlencoded" } }; }
		}
		const string BOUNDARY = "standinformboundary";
		public byte[] data
		{
			get
			{
				MemoryStream s = new MemoryStream();
				if (files.Count == 0)
				{
					List<string> parts = new List<string>();
					foreach (var kv in fields) parts.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(kv.Value)));
					byte[] b = Encoding.UTF8.GetBytes(string.Join("&", parts.ToArray()));
					return b;
				}
				foreach (var kv in fields)
				{
					string[] file = files.Find(f => f[0] == kv.Key);
					string head = "--" + BOUNDARY + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"" +
						(file != null ? "; filename=\"" + file[1] + "\"\r\nContent-Type: " + file[2] : "") + "\r\n\r\n";
					byte[] h = Encoding.UTF8.GetBytes(head);
					s.Write(h, 0, h.Length); s.Write(kv.Value, 0, kv.Value.Length); s.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] end = Encoding.UTF8.GetBytes("--" + BOUNDARY + "--\r\n");
				s.Write(end, 0, end.Length);
				return s.ToArray();
			}
		}
	}

	/// <summary>Real HTTP on a background thread. The setting GAME_SERVER (an environment variable, e.g. http://127.0.0.1:8090)
	/// points every http host at the stand-in server on this machine, keeping the path.</summary>
	public class WWW : IDisposable
	{
		public string url;
		volatile bool done;
		byte[] result = new byte[0];
		string err;
		AssetBundle bundle;
		Texture2D tex;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] post, Dictionary<string, string> headers)
		{
			this.url = url;
			Thread t = new Thread(() => fetch(post, headers)) { IsBackground = true };
			t.Start();
		}

		public static string redirect(string url)
		{
			string host = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(host) || !(url.StartsWith("http://") || url.StartsWith("https://"))) return url;
			Uri u = new Uri(url);
			return host.TrimEnd('/') + u.PathAndQuery;
		}

		void fetch(byte[] post, Dictionary<string, string> headers)
		{
			try
			{
				HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(redirect(url));
				rq.Timeout = 10000;
				if (post != null)
				{
					rq.Method = "POST";
					rq.ContentType = headers != null && headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/x-www-form-urlencoded";
					using (Stream s = rq.GetRequestStream()) s.Write(post, 0, post.Length);
				}
				using (HttpWebResponse rs = (HttpWebResponse)rq.GetResponse())
				using (Stream s = rs.GetResponseStream())
				{
					MemoryStream m = new MemoryStream();
					s.CopyTo(m);
					result = m.ToArray();
				}
			}
			catch (WebException e)
			{
				HttpWebResponse rs = e.Response as HttpWebResponse;
				err = rs != null ? ((int)rs.StatusCode + " " + rs.StatusDescription) : e.Message;
			}
			catch (Exception e) { err = e.Message; }
			done = true;
		}

		/// <summary>A download is done within the frame that asks for it, so runs repeat exactly.</summary>
		void wait() { while (!done) Thread.Sleep(1); }
		/// <summary>
		/// This blocks until the download ends, so it never returns false, unlike Unity, whose
		/// isDone is false while the request is still running.
		/// </summary>
		public bool isDone { get { wait(); return true; } }
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { wait(); return err; } }
		public byte[] bytes { get { wait(); return result; } }
		public string text { get { wait(); return Encoding.UTF8.GetString(result); } }
		public AssetBundle assetBundle
		{
			get { wait(); if (bundle == null && err == null) bundle = AssetBundle.read(result); return bundle; }
		}
		public Texture2D texture
		{
			get { wait(); if (tex == null) { tex = new Texture2D(1, 1); tex.LoadImage(result); } return tex; }
		}
		/// <summary>
		/// This does nothing in this stub, while Unity's Dispose aborts a running download and
		/// frees its data.
		/// </summary>
		public void Dispose() { }

		/// <summary>
		/// The version is ignored and nothing is cached, so every call downloads again, unlike
		/// Unity, which keeps the bundle in its cache under that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? "").Replace("+", " ")); }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle;
	}

	/// <summary>The stand-in's bundle format: a zip archive. name.txt / name.bytes is a TextAsset, name.png a Texture2D,
	/// name.anim an AnimationClip (a line "length SECONDS"), name.prefab a GameObject hierarchy in plain text:
	/// one line an object, "path|to|object" then optionally its box "cx cy cz sx sy sz" (a blank placeholder mesh with those bounds).</summary>
	public class AssetBundle : Object
	{
		Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
		Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle read(byte[] data)
		{
			try
			{
				AssetBundle b = new AssetBundle();
				using (ZipArchive z = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in z.Entries)
					{
						MemoryStream m = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(m);
						b.entries[e.FullName] = m.ToArray();
					}
				return b;
			}
			catch (InvalidDataException) { return null; }
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] data)
		{
			// The bundle is read on the calling thread and the request is done at once, unlike
			// Unity, which loads it asynchronously.
			return new AssetBundleCreateRequest { assetBundle = read(data), isDone = true };
		}

		/// <summary>
		/// This is always null in this stub, unlike Unity, which gives the bundle's main asset.
		/// </summary>
		public Object mainAsset { get { return null; } }
		public bool Contains(string name) { return find(name, typeof(Object)) != null; }

		string find(string name, Type type)
		{
			foreach (string k in entries.Keys)
				if (Path.GetFileNameWithoutExtension(k) == name && make(k, type, false) != null) return k;
			return null;
		}

		Object make(string key, Type type, bool build)
		{
			string ext = Path.GetExtension(key).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(key);
			Type made = ext == ".prefab" ? typeof(GameObject) : ext == ".anim" ? typeof(AnimationClip) : ext == ".png" ? typeof(Texture2D)
				: ext == ".txt" || ext == ".bytes" ? typeof(TextAsset) : null;
			if (made == null || !type.IsAssignableFrom(made)) return null;
			if (!build) return this;
			Object o;
			if (loaded.TryGetValue(key, out o)) return o;
			byte[] d = entries[key];
			if (made == typeof(GameObject)) o = prefab(name, Encoding.UTF8.GetString(d));
			else if (made == typeof(AnimationClip))
			{
				AnimationClip c = new AnimationClip();
				foreach (string l in Encoding.UTF8.GetString(d).Split('\n'))
					if (l.StartsWith("length ")) c.length = float.Parse(l.Substring(7), CultureInfo.InvariantCulture);
				o = c;
			}
			else if (made == typeof(Texture2D)) { Texture2D t = new Texture2D(1, 1); t.LoadImage(d); o = t; }
			else o = new TextAsset(name, d);
			o.name = name;
			loaded[key] = o;
			return o;
		}

		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type) { string k = find(name, type); return k != null ? make(k, type, true) : null; }
		public Object[] LoadAll()
		{
			List<Object> l = new List<Object>();
			foreach (string k in entries.Keys) { Object o = make(k, typeof(Object), true); if (o != null) l.Add(o); }
			return l.ToArray();
		}
		/// <summary>
		/// Only the cache of made assets is cleared: the argument is ignored and nothing is
		/// destroyed, unlike Unity, where true also destroys the loaded objects and the bundle can
		/// no longer be loaded from.
		/// </summary>
		public void Unload(bool all) { loaded.Clear(); }

		/// <summary>A prefab asset: its objects are not in the scene until instantiated.</summary>
		static GameObject prefab(string name, string text)
		{
			GameObject root = null;
			Dictionary<string, GameObject> by_path = new Dictionary<string, GameObject>();
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				string path = f[0];
				GameObject g = node(path, by_path, ref root);
				if (f.Length >= 7)
				{
					float[] v = new float[6];
					for (int i = 0; i < 6; i++) v[i] = float.Parse(f[i + 1], CultureInfo.InvariantCulture);
					Mesh m = box_mesh(new Vector3(v[0], v[1], v[2]), new Vector3(v[3], v[4], v[5]));
					m.name = g.name;
					g.AddComponent<MeshFilter>().mesh = m;
					g.AddComponent<MeshRenderer>();
				}
			}
			if (root == null) root = node(name, by_path, ref root);
			root.AddComponent<Animation>();	// as an imported model's root has
			foreach (GameObject g in by_path.Values) Scene.objects.Remove(g);
			return root;
		}

		static GameObject node(string path, Dictionary<string, GameObject> by_path, ref GameObject root)
		{
			GameObject g;
			if (by_path.TryGetValue(path, out g)) return g;
			int i = path.LastIndexOf('|');
			g = new GameObject(path.Substring(i + 1));
			by_path[path] = g;
			if (i >= 0) g.transform.parent = node(path.Substring(0, i), by_path, ref root).transform;
			else if (root == null) root = g;
			return g;
		}

		static Mesh box_mesh(Vector3 c, Vector3 s)
		{
			Mesh m = new Mesh();
			Vector3[] v = new Vector3[8];
			for (int i = 0; i < 8; i++)
				v[i] = c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1));
			m.vertices = v;
			m.uv = new Vector2[8];
			m.RecalculateBounds();
			return m;
		}
	}
}

// Stand-in for the Unity engine (not Unity itself): immediate-mode GUI that records what each frame draws.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

	public class Font : Object { }

	public class Texture : Object
	{
		public int width, height;
	}
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
		public Texture2D(int w, int h, TextureFormat f, bool mip) : this(w, h) { }
		/// <summary>
		/// A pixel outside the texture is dropped here, while Unity clamps or repeats the
		/// coordinate according to the texture's wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public void Apply() { }
		/// <summary>Nothing is rendered, so the screen reads back black.</summary>
		public void ReadPixels(Rect r, int dx, int dy) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.black; }
		public byte[] EncodeToPNG() { return Png.encode(width, height, pixels); }
		/// <summary>Reads the size from a PNG header; the pixels stay blank (placeholder art).</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!Png.size(data, out w, out h)) return false;
			width = w; height = h; pixels = new Color[w * h];
			return true;
		}
	}

	public class GUIContent
	{
		public string text;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyle() { }
		/// <summary>
		/// Only the font settings and the normal state are copied, so hover, active, focused and
		/// name keep fresh values. Unity's copy constructor copies the whole style.
		/// </summary>
		public GUIStyle(GUIStyle o)
		{
			font = o.font; fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment;
			normal = new GUIStyleState { textColor = o.normal.textColor, background = o.normal.background };
		}
		/// <summary>A size from the font size and the text's length: every character is 0.6 of the size wide, a line 1.2 high.</summary>
		public Vector2 CalcSize(GUIContent c)
		{
			int size = fontSize > 0 ? fontSize : 13;
			string[] lines = (c.text ?? "").Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			float w = (float)Math.Ceiling(longest * size * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 0.65f : 0.6f));
			return new Vector2(w, (float)Math.Ceiling(lines.Length * size * 1.2f));
		}
	}

	public class Event
	{
		public EventType type;
		public KeyCode keyCode;
		public char character;
		public Vector2 mousePosition;
		public int button;
		public bool shift, control, alt, command;
		public static Event current;
		public void Use() { type = EventType.Used; }
	}

	/// <summary>One thing drawn in a frame, as the player's `screen` command prints it.</summary>
	public class Drawn
	{
		public string kind, text;
		public Rect rect;
		public override string ToString()
		{
			return string.Format("{0} [{1},{2} {3}x{4}] {5}", kind, (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height, text);
		}
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static bool changed;

		/// <summary>What the last whole frame drew (its Repaint pass).</summary>
		public static List<Drawn> last_frame = new List<Drawn>();
		static List<Drawn> drawing = new List<Drawn>();
		static Queue<Event> queued = new Queue<Event>();
		static string next_name = "", focused = "";
		static bool repainting;
		static int control_index;

		internal static void reset()
		{
			last_frame.Clear(); drawing.Clear(); queued.Clear(); next_name = ""; focused = "";
			color = Color.white; changed = false;
		}

		/// <summary>The player queues a key or mouse event for the next frame's OnGUI.</summary>
		public static void queue(Event e) { queued.Enqueue(e); }

		internal static IEnumerable<Event> events_of_frame()
		{
			repainting = false; control_index = 0; changed = false;
			yield return new Event { type = EventType.Layout, mousePosition = Input.gui_mouse };
			while (queued.Count > 0)
			{
				control_index = 0; changed = false;
				yield return queued.Dequeue();
			}
			drawing = new List<Drawn>();
			repainting = true; control_index = 0; changed = false;
			yield return new Event { type = EventType.Repaint, mousePosition = Input.gui_mouse };
			repainting = false;
			last_frame = drawing;
		}

		static void record(string kind, Rect r, string text)
		{
			if (repainting) drawing.Add(new Drawn { kind = kind, rect = r, text = text });
		}

		public static void Label(Rect r, string text) { record("label", r, text); }
		public static void Label(Rect r, string text, GUIStyle s) { record("label", r, text); }
		public static void Label(Rect r, GUIContent c, GUIStyle s) { record("label", r, c.text); }
		public static void Label(Rect r, Texture t) { record("texture", r, t != null ? t.name : ""); }
		public static bool Button(Rect r, string text) { return Button(r, text, null); }
		public static bool Button(Rect r, string text, GUIStyle s)
		{
			record("button", r, text);
			Event e = Event.current;
			// Any mouse release inside the rectangle counts as a click here. Unity's button also
			// needs the press to have started on that same control.
			if (e != null && e.type == EventType.MouseUp && r.Contains(e.mousePosition)) { e.Use(); return true; }
			return false;
		}
		public static void DrawTexture(Rect r, Texture t) { record("texture", r, t != null ? t.name : ""); }
		public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv) { record("texture", r, t != null ? t.name : ""); }
		public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv, bool alpha) { DrawTextureWithTexCoords(r, t, uv); }

		public static void SetNextControlName(string name) { next_name = name ?? ""; }
		public static void FocusControl(string name) { focused = name ?? ""; }
		static string field(Rect r, string text, string kind, bool masked)
		{
			string name = next_name != "" ? next_name : kind + (control_index++);
			next_name = "";
			Event e = Event.current;
			if (e != null && e.type == EventType.MouseUp && r.Contains(e.mousePosition)) focused = name;
			// the focused field takes typed characters and Backspace, as Unity's text editor does
			if (focused == name && e != null && e.type == EventType.KeyDown)
			{
				text = text ?? "";
				if (e.keyCode == KeyCode.Backspace && text.Length > 0) text = text.Substring(0, text.Length - 1);
				else if (e.keyCode == KeyCode.None && e.character >= ' ') text += e.character;
				else return text;
				changed = true;
				e.Use();
			}
			record(kind, r, masked ? new string('*', (text ?? "").Length) : text);
			return text;
		}
		public static string TextField(Rect r, string text) { return field(r, text, "textfield", false); }
		public static string TextField(Rect r, string text, GUIStyle s) { return field(r, text, "textfield", false); }
		/// <summary>
		/// The maximum length is ignored, so typed text is never cut off as it would be in Unity.
		/// </summary>
		public static string TextField(Rect r, string text, int max, GUIStyle s) { return field(r, text, "textfield", false); }
		/// <summary>
		/// The mask character is ignored and the recorded text always shows '*', where Unity shows
		/// the given character.
		/// </summary>
		public static string PasswordField(Rect r, string text, char mask) { return field(r, text, "password", true); }
		public static string PasswordField(Rect r, string text, char mask, GUIStyle s) { return field(r, text, "password", true); }
		public static string PasswordField(Rect r, string text, char mask, int max, GUIStyle s) { return field(r, text, "password", true); }
	}

	/// <summary>GL and Graphics draw nothing in the stand-in.</summary>
	public static class GL
	{
		public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void TexCoord2(float x, float y) { }
		public static void LoadOrtho() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 m, Material mat, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 m, Material mat, int layer, Camera cam, int submesh) { }
	}

	/// <summary>Smallest PNG reading and writing the stand-in needs: the size of a picture, and a plain RGB picture out.</summary>
	static class Png
	{
		internal static bool size(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G') return false;
			w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
			h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
			return true;
		}

		internal static byte[] encode(int w, int h, Color[] px)
		{
			var raw = new System.IO.MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[y * w + x];
					// Alpha is dropped and every PNG is plain RGB, while Unity's EncodeToPNG keeps
					// alpha for textures that have it.
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
				}
			}
			var z = new System.IO.MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x01);
			using (var ds = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
				raw.WriteTo(ds);
			uint a = 1, b = 0;
			foreach (byte by in raw.ToArray()) { a = (a + by) % 65521; b = (b + a) % 65521; }
			uint adler = b << 16 | a;
			z.Write(new byte[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
			var o = new System.IO.MemoryStream();
			o.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			put_u32_be(ihdr, 0, (uint)w); put_u32_be(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
			chunk(o, "IHDR", ihdr); chunk(o, "IDAT", z.ToArray()); chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}
		static void put_u32_be(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
		static void chunk(System.IO.Stream o, string type, byte[] data)
		{
			byte[] len = new byte[4]; put_u32_be(len, 0, (uint)data.Length); o.Write(len, 0, 4);
			byte[] type_and_data = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(type_and_data, 0); data.CopyTo(type_and_data, 4);
			o.Write(type_and_data, 0, type_and_data.Length);
			uint crc = 0xffffffff;
			foreach (byte by in type_and_data) { crc ^= by; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
			byte[] c = new byte[4]; put_u32_be(c, 0, ~crc); o.Write(c, 0, 4);
		}
	}
}

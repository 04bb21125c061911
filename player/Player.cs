// The start: builds the objects the Unity scene would hold, runs the stand-in engine's frames and takes input commands.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Player
{
	/// <summary>The scene the Unity editor would hold: the Loader, the HUD and the main camera with its light.</summary>
	public static void build_scene(string url, string prefs, string model = null)
	{
		Scene.reset();
		// A null url is stored as an empty string, so code reading Application.absoluteURL never
		// gets null.
		Application.absoluteURL = url ?? "";
		// Reads the prefs file's key=value lines into memory; a path to a file that does not exist
		// starts with no prefs, and later Set calls create the file.
		PlayerPrefs.use_file(prefs);
		// Resources are looked up before any component is added, because the HUD line below
		// already loads from this folder.
		Resources.folder = find_resources();

		// The light exists before the camera so that its Light component can be handed to the
		// camera controller.
		GameObject light = new GameObject("Camera Light");
		light.AddComponent<Light>();
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>().cameraLight = light.GetComponent<Light>();

		// the Loader before the HUD: the stand-in updates in creation order, and the grid must see a release
		// in the frame the HUD handles it
		if (model == null) {
			// With a model id, this grid-based Loader is left out and the single-model scene is
			// built instead.
			GameObject loader = new GameObject("Loader");
			loader.AddComponent<MeshRenderer>();
			loader.AddComponent<Loader>();
		}
		GameObject hud = new GameObject("HUD");
		hud.AddComponent<HUD>().platforms = (Texture)Resources.Load("platforms", typeof(Texture));
		if (model != null) model_scene(model);
	}

	/// <summary>The single-model scene: the model with Disasm and its TextAssets as the inspector would set them,
	/// taken from the model's bundle on the game server, opened with the game's own cipher.</summary>
	static void model_scene(string id)
	{
		// Any download error stops the build with an exception that names the model id.
		WWW www = new WWW(M.emu_server_url() + "/uni/" + id + ".unity3d");
		if (www.error != null) throw new Exception("model " + id + ": " + www.error);
		TextAsset wrapped = (TextAsset)www.assetBundle.Load(id, typeof(TextAsset));
		// The outer bundle holds one TextAsset named by the id; its bytes, decrypted with the id,
		// are a second bundle that every later asset is read from.
		AssetBundle b = AssetBundle.CreateFromMemory(M.me.decrypt(wrapped.bytes, id)).assetBundle;
		// Each asset name is the id plus a suffix, so id "a1" with "_parts" loads "a1_parts".
		Func<string, TextAsset> text = name => (TextAsset)b.Load(id + name, typeof(TextAsset));
		GameObject prefab = (GameObject)b.Load(id + "_hd", typeof(GameObject));
		Disasm disasm = prefab.AddComponent<Disasm>();
		disasm.a_detachables = text("_parts");
		disasm.a_config = text("_hd");
		disasm.a_edges = text("_hd_edges_bin");
		disasm.a_sequences = text("_seq_hd");
		disasm.a_scaled = text("_hd_scaled");
		disasm.a_script = text("_script");
		disasm.a_script_demo = text("_script_demo");
		disasm.a_script_disasm = text("_script_disassembly");
		disasm.a_script_asm = text("_script_assembly");
		disasm.a_script_game = text("_script_game");
		disasm.a_script_operate = text("_script_operate");
		disasm.a_script_field_strip = text("_script_field_strip");
		// The clip is optional; it is stored as mine_anim but is added to the prefab under the
		// name main_anim.
		AnimationClip clip = (AnimationClip)b.Load("mine_anim", typeof(AnimationClip));
		if (clip != null) prefab.animation.AddClip(clip, "main_anim");
		// Unity names a copy with a "(Clone)" suffix, so the name is reset so that GameObject.Find
		// in the clickobj and send commands can find the model by the prefab's name.
		UnityEngine.Object.Instantiate(prefab).name = prefab.name;
	}

	public static string find_resources()
	{
		// Walks from the program's folder up to the file-system root and takes the first folder
		// that has src/Resources under it.
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
		{
			string r = Path.Combine(d.FullName, "src", "Resources");
			if (Directory.Exists(r)) return r;
		}
		// No ancestor has one, so the relative path is used and resolves against the current
		// directory.
		return "Resources";
	}

	public static void frames(int n) { for (int i = 0; i < n; i++) Scene.frame(); }

	static void press(Vector2 gui)
	{
		// GUI coordinates count y down and Input counts y up, so the y value is flipped: GUI (100,
		// 50) on a 768-high screen is mouse (100, 718).
		Input.mousePosition = new Vector3(gui.x, Screen.height - gui.y, 0);
		Scene.frame();	// the pointer arrives first, so the press is no drag
		// Down and up fall in separate frames, so code that polls the held button sees it pressed
		// for exactly one frame.
		Input.set_mouse_button(0, true);
		GUI.queue(new UnityEngine.Event { type = EventType.MouseDown, mousePosition = gui });
		Scene.frame();
		Input.set_mouse_button(0, false);
		GUI.queue(new UnityEngine.Event { type = EventType.MouseUp, mousePosition = gui });
		Scene.frame();
	}

	/// <summary>Presses at one point, moves in a few frames to another and releases there.</summary>
	static void drag(Vector2 from, Vector2 to)
	{
		const int STEPS = 5;
		// Unlike press, there is no settling frame here. The first frame runs with the button down
		// at the start point, and after five frames the pointer has moved by fifths: from (0,0) to
		// (100,0) goes 20, 40, 60, 80, 100.
		Input.mousePosition = new Vector3(from.x, Screen.height - from.y, 0);
		Input.set_mouse_button(0, true);
		GUI.queue(new UnityEngine.Event { type = EventType.MouseDown, mousePosition = from });
		for (int i = 1; i <= STEPS; i++)
		{
			Scene.frame();
			Vector2 p = Vector2.Lerp(from, to, (float)i / STEPS);
			Input.mousePosition = new Vector3(p.x, Screen.height - p.y, 0);
		}
		Input.set_mouse_button(0, false);
		GUI.queue(new UnityEngine.Event { type = EventType.MouseUp, mousePosition = to });
		Scene.frame();
	}

	/// <summary>Centre of the last thing drawn last frame with exactly this text (else containing it).</summary>
	static Drawn find_text(string text)
	{
		Drawn found = GUI.last_frame.FindLast(d => d.text == text);
		// An exact match wins over a substring match, and FindLast takes the latest entry in the
		// list; the result is null if nothing matches.
		return found ?? GUI.last_frame.FindLast(d => d.text != null && d.text.Contains(text));
	}

	static bool click_object(string name)
	{
		GameObject g = GameObject.Find(name);
		if (g == null || Camera.main == null) return false;
		Collider c = g.GetComponent<Collider>();
		Bounds b = c != null ? c.bounds : g.GetComponent<Renderer>().bounds;
		// WorldToScreenPoint gives y up, so the y value is flipped back to GUI coordinates, which
		// press then flips again.
		Vector3 s = Camera.main.WorldToScreenPoint(b.center);
		press(new Vector2(s.x, Screen.height - s.y));
		return true;
	}

	static void key(KeyCode k)
	{
		Input.set_key(k, true);
		GUI.queue(new UnityEngine.Event { type = EventType.KeyDown, keyCode = k });
		Scene.frame();
		Input.set_key(k, false);
		GUI.queue(new UnityEngine.Event { type = EventType.KeyUp, keyCode = k });
		Scene.frame();
	}

	static void type(string text)
	{
		// Only KeyDown events with characters are queued, all handled in one frame; no Input key
		// state changes.
		foreach (char ch in text) GUI.queue(new UnityEngine.Event { type = EventType.KeyDown, character = ch });
		Scene.frame();
	}

	static string unquote(string s)
	{
		s = s.Trim();
		// Removes one pair of surrounding quotes after trimming, so "\"ab\"" gives ab; a lone
		// quote character is left as it is.
		return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
	}

	/// <summary>Runs one command; false on quit.</summary>
	public static bool exec(string line, TextWriter output)
	{
		line = line.Trim();
		if (line == "" || line.StartsWith("#")) return true;
		int sp = line.IndexOf(' ');
		// The command is the text before the first space and the arguments are the rest, trimmed.
		string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (cmd)
		{
			case "quit": return false;
			case "frames": frames(int.Parse(rest)); break;
			case "click":
				// A quoted argument clicks drawn text; otherwise the argument is two numbers, x
				// and y, in GUI coordinates.
				if (rest.StartsWith("\""))
				{
					Drawn d = find_text(unquote(rest));
					if (d == null) { output.WriteLine("click: nothing drawn with text " + rest); break; }
					press(d.rect.center);
				}
				else
				{
					string[] xy = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					press(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])));
				}
				break;
			case "drag":
				{
					// Expects four numbers: start x, start y, end x, end y.
					float[] v = Array.ConvertAll(rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), float.Parse);
					drag(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]));
				}
				break;
			case "clickobj": if (!click_object(rest)) output.WriteLine("clickobj: no object " + rest); break;
			case "key":
				KeyCode k;
				// Enum.TryParse accepts names such as Return and also plain numbers such as 13.
				if (Enum.TryParse(rest, out k)) key(k); else output.WriteLine("key: unknown key " + rest);
				break;
			case "type": type(unquote(rest)); break;
			case "send":
				{
					// Splits into at most three parts, so the object name and message cannot
					// contain spaces but the argument can: "HUD show \"a b\"" sends show with a b.
					string[] p = rest.Split(new char[] { ' ' }, 3);
					GameObject g = p.Length >= 2 ? GameObject.Find(p[0]) : null;
					if (g == null) { output.WriteLine("send: no object " + rest); break; }
					if (p.Length > 2) g.SendMessage(p[1], unquote(p[2])); else g.SendMessage(p[1]);
				}
				break;
			case "screen":
				output.WriteLine("--- screen (frame " + Time.frameCount + ")");
				foreach (Drawn d in GUI.last_frame) output.WriteLine(d);
				output.WriteLine("---");
				break;
			default: output.WriteLine("unknown command: " + line); break;
		}
		return true;
	}

	public static int Main(string[] args)
	{
		string url = "", prefs = "player.prefs", script = null, model = null;
		// The options --url, --prefs and --model take the next argument; any other argument is the
		// script path, and the last one given wins.
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--url") url = args[++i];
			else if (args[i] == "--prefs") prefs = args[++i];
			else if (args[i] == "--model") model = args[++i];
			else script = args[i];
		}
		build_scene(url, prefs, model);
		TextReader input = script != null ? new StreamReader(script) : System.Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			// Earlier output is flushed before each command runs, so it appears in order with the
			// command's own output.
			System.Console.Out.Flush();
			if (!exec(line, System.Console.Out)) break;
		}
		return 0;
	}
}

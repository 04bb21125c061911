/*
 * Provides small rendering helpers: a resource texture loaded on first use and drawn through the
 * immediate-mode GUI, a frames-per-second counter averaged over at least one second of world time,
 * and a cache of named textures downloaded from URLs. TexCache is reached through its static me,
 * which its Start sets. register adds a name and URL pair. get starts the download on first
 * request and returns null until the coroutine has stored the texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
public class texture_t
{
	string		filename;
	Texture		tex;
	bool		failed;

	//-------------------------------------------------------------------------
	public texture_t(string _filename) { tex = null; failed = false; filename = _filename; }

	//-------------------------------------------------------------------------
	public Texture get_tex()
	{
		// A failed load is remembered, so Resources.Load and the error log run at most once per
		// file name.
		if (failed) return null;
		if (tex != null) return tex;
		tex = Resources.Load(filename, typeof(Texture)) as Texture;
		failed = (tex == null);
		if (failed) Debug.LogError("*** failed to load texture: " + filename);
		return tex;
	}

	//-------------------------------------------------------------------------
	public void draw(float x, float y, Color c)
	{
		if (get_tex() == null) return;
		// Draws at the texture's own pixel size. GUI.color is reset to white afterwards so later
		// GUI calls are not tinted.
		Rect r = new Rect(x, y, tex.width, tex.height);
		GUI.color = c;
		GUI.DrawTexture(r, tex);
		GUI.color = Color.white;
	}
};

//-----------------------------------------------------------------------------
public class fps_counter_t	// frames per second
{
	public string fps_str = String.Empty;
	double fps, last_time;
	int num_frames;
	int last_frame;

	//-------------------------------------------------------------------------
	public fps_counter_t() {}
	public int get_num_frames() { return num_frames; }
	public double get_fps() { return fps; }

	//-------------------------------------------------------------------------
	public void update()
	{
		// Keeps several calls in one frame from counting that frame more than once.
		if (last_frame == Time.frameCount) return; // during single frame only once updates allowed
		last_frame = Time.frameCount;
		num_frames++;
		double cur_time = M.me.world_time();
		double dt = cur_time - last_time;
		if (dt < 1.0) return; // update fps every second
		// Example: 75 frames counted over 1.25 seconds of world time give 60.00 FPS. Until a full
		// second has passed, the previous value and string are kept.
		fps = num_frames / dt;
		num_frames = 0;
		last_time = cur_time;
		fps_str = fps.ToString("0.00") + " FPS"; // update string
	}
};

//-----------------------------------------------------------------------------
public class dtex_t	// downloadable texture
{
	public Texture2D	tex;
	public bool			loaded;
	public string		url = String.Empty;

	//-------------------------------------------------------------------------
	public dtex_t(string _url) { url = _url; }
};

//-----------------------------------------------------------------------------
public class TexCache : MonoBehaviour
{
	int num_userpic_threads;
	Dictionary<string, dtex_t> cache = new Dictionary<string, dtex_t>();
	public static TexCache me = null;

	//-------------------------------------------------------------------------
	void Start() { me = this; }

	//-------------------------------------------------------------------------
	public static void register(string name, string url, bool preload = false) { me.register_p(name, url, preload); }
	public static Texture2D get(string name) { return me.get_p(name); }

	//-------------------------------------------------------------------------
	public void register_p(string name, string url, bool preload = false)
	{
		dtex_t dtex = null;
		if (cache.TryGetValue(name, out dtex)) return;
		cache.Add(name, new dtex_t(url));
		if (preload) get(name);
	}

	//-------------------------------------------------------------------------
	public Texture2D get_p(string name)
	{
		if (name == null || name == String.Empty) return null;
		dtex_t dtex = null;
		if (!cache.TryGetValue(name, out dtex)) return null;
		if (dtex.loaded) return dtex.tex;
		// loaded means a download was started, not finished. It is set before the coroutine starts
		// so later get calls do not start a second download. tex stays null until the download
		// completes.
		dtex.loaded = true;
		StartCoroutine(load_userpic2(dtex));
		return null;
	}

	//-------------------------------------------------------------------------
	IEnumerator load_userpic2(dtex_t dtex)
	{
		// no more than two downloads at once
		while (num_userpic_threads >= 2) yield return null;
		// The counter drops only after the request returns, so at most two requests are in flight
		// and the rest wait one frame at a time.
		num_userpic_threads++;
		WWW www = new WWW(dtex.url);
		yield return www;
		num_userpic_threads--;
		// On error the entry stays marked loaded with a null tex, so get keeps returning null and
		// never retries.
		if (www.error != null) yield break;
		dtex.tex = www.texture;
	}
};

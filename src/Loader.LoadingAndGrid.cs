/*
 * Downloads and opens asset bundles for disassembly models, a shooting range scene and per-model
 * info pages, and lays out and drives the scrollable, zoomable grid of model icons. Each download
 * coroutine waits for the cache, fetches a versioned URL, stores the bundle in g_bundle or
 * info_bundle and then changes the loader state. The grid code gives every info a cell, creates
 * grid-owned HUD elements and links for them, and derives node states from purchases. Scrolling,
 * zooming and focus animations all move scroll_offset and the element rects together, then
 * recompute map_borders, which the per-frame scroll update uses to pull the map back into view.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;

using Debug = UnityEngine.Debug;

public partial class Loader : MonoBehaviour {

	/// <summary>
	/// Looks up name1 in g_bundle and falls back to name2 unless name2 is empty, so Load(id +
	/// "_hd", id, ...) prefers the high-detail asset. A failure is logged only when show_error is
	/// true; either way null is returned.
	/// </summary>
	public UnityEngine.Object Load(string name1, string name2, System.Type type, bool show_error = true) {
		UnityEngine.Object res;

		if ((res = g_bundle.Load(name1, type)) == null && name2 != string.Empty) {
			res = g_bundle.Load(name2, type);
		}

		if (res == null && show_error) {
			Console.echo("*** failed to load " + type + " by " + name1 + " or " + name2);
		}

		return res;
	}

	/// <summary>
	/// Actions are ';'-separated commands whose first space-separated word is the verb; only
	/// "unlock" matters here. Any number of unlocks leads to a single purchases refresh from sp and
	/// one visibility rebuild.
	/// </summary>
	void process_finish_action(string actions, server_param_t sp) {
		if (actions == string.Empty) {
			return;
		}
		
		bool build_sg_visibility = false;

		string[] commands = actions.Split(';');
		foreach (string command in commands) {
			string[] args = command.Split(' ');
			
			if (args[0] == "unlock") {
				build_sg_visibility = true;
			}
		}
		
		if (build_sg_visibility) {
			self_acc_info.purchases = sp.get_byte_array("purchases");
			build_spheregrid_visibility();
		}
	}
	
	/// <summary>
	/// The id is taken from the URL before the prefix is inserted, so assets inside the bundle are
	/// still looked up by the unprefixed name.
	/// </summary>
	IEnumerator load_disasm_model(string url, int ver) {
		while (!UnityEngine.Caching.ready) { yield return null; }

		string id = M.get_short_name_wo_ext(url);

		// Inserts model_prefix before the file name, so "a/b/x.unity3d" with prefix "p_" becomes
		// "a/b/p_x.unity3d".
		if (model_prefix != string.Empty) {
			int p = url.LastIndexOf('/');
			string first = url.Substring(0, p + 1);
			string last = url.Substring(p + 1);
			url = first + model_prefix + last;
		}
		
		url = url + "?version=" + ver;
		// www is a field, and it is set back to null on both the error path and the success path.
		using (www = WWW.LoadFromCacheOrDownload(url, ver)) {
			yield return www;
			if (www.error != null) {
				Console.echo("*** WWW download had an error:" + www.error);
				HUD.me.hide_progress(true);
				Console.echo("*** failed to download: " + url);
				Console.echo("*** error: " + www.error);
				set_state(LS.MODEL_DOWNLOAD_ERROR, www.error);
				www = null;
				yield break;
			}
			
			// The downloaded bundle holds one TextAsset named id, whose bytes are decrypted and
			// opened as a second, in-memory bundle; that inner bundle becomes g_bundle.
			TextAsset text = www.assetBundle.Load(id, typeof(TextAsset)) as TextAsset;
			byte[] encrypted_data = text.bytes;
			byte[] decrypted_data = M.me.decrypt(encrypted_data, id);
			
			AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(decrypted_data);
			while (!request.isDone) { yield return null; }
			HUD.me.hide_progress(false);

			g_bundle = request.assetBundle;
			
			// to show interactive progress bar
			while (HUD.me.is_progress_visible()) { yield return null; }

			// The prefab and the Disasm fields are filled on g_obj before Instantiate, so the
			// instantiated copy is created with them already set.
			GameObject g_obj = Load(id + "_hd", id, typeof(GameObject)) as GameObject;
			Disasm DA = g_obj.AddComponent<Disasm>();
			Disasm.me = DA;

			// interactive part
			info_t info = curr_info();
			info.increment_highlighted_model(g_desired_game_mode);
			DA.model_name_full = info.full_name;
			// Each asset tries a high-detail or specific name first and a fallback second; the
			// optional script assets pass false so that a missing one is not logged.
			DA.a_detachables = (TextAsset)Load(id + "_parts", string.Empty, typeof(TextAsset));
			DA.a_config = (TextAsset)Load(id + "_hd", id, typeof(TextAsset));
			DA.a_edges = (TextAsset)Load(id + "_hd_edges_bin", string.Empty, typeof(TextAsset));
			DA.a_sequences = (TextAsset)Load(id + "_seq_hd", id + "_seq", typeof(TextAsset));
			DA.a_script = (TextAsset)Load(id + "_script", string.Empty, typeof(TextAsset), false);
			DA.a_script_disasm = (TextAsset)Load(id + "_script_disassembly", string.Empty, typeof(TextAsset), false);
			DA.a_script_asm = (TextAsset)Load(id + "_script_assembly", string.Empty, typeof(TextAsset), false);
			DA.a_script_game = (TextAsset)Load(id + "_script_game", string.Empty, typeof(TextAsset), false);
			DA.a_script_operate = (TextAsset)Load(id + "_script_operate", string.Empty, typeof(TextAsset));
			DA.a_scaled = (TextAsset)Load(id + "_hd_scaled", id + "_scaled", typeof(TextAsset));
			
			// The bundle may contain an animation clip named "mine_anim"; when it does, the clip
			// is registered under "main_anim".
			AnimationClip clip = g_bundle.Load("mine_anim", typeof(AnimationClip)) as AnimationClip;
			if (clip != null) {
				g_obj.animation.AddClip(clip, "main_anim");
			}
			
			DA.g_forced_game_mode = g_desired_game_mode;

			Instantiate(g_obj);

			set_state(LS.DISASM);
			// Only the downloaded outer bundle is unloaded here; g_bundle, the inner bundle
			// created from memory, stays loaded.
			www.assetBundle.Unload(true);
			
			g_disasm_start_time = M.get_time();
		}
		
		www = null;
	}

	IEnumerator load_shooting_range(string url, int ver) {
		Console.echo("loading bundle: "+url);
		while (!UnityEngine.Caching.ready) { yield return null; }
		
		// The version query is appended before the scene name is extracted. For
		// "h/d/range.unity3d?version=3" the last '/' and the last '.' still bracket "range", as
		// long as the query holds neither character.
		url = url + "?version=" + ver;
		using (www = WWW.LoadFromCacheOrDownload(url, ver)) {
			yield return www;
			if (www.error != null) {
				Console.echo("*** WWW download had an error:" + www.error);
				HUD.me.hide_progress(true);
				set_state(LS.SHOOTING_DOWNLOAD_ERROR, www.error);
				www = null;
				yield break;
			}

			HUD.me.hide_progress(false);
			g_bundle = www.assetBundle;

			// to show interactive progress bar
			while (HUD.me.is_progress_visible()) { yield return null; }

			// Loads every asset in the bundle before the scene inside it is loaded additively by
			// the name taken from the URL.
			www.assetBundle.LoadAll();
			int slash_pos = url.LastIndexOf('/');
			int dot_pos = url.LastIndexOf('.');
			string scene_name = url.Substring(slash_pos + 1, dot_pos - slash_pos -1);
			Console.echo("loading level: " + scene_name);
			
			g_additive_level = scene_name;
			// Stores the unload flag, version, an empty achievements string and the current
			// language in PlayerPrefs before the additive load.
			PlayerPrefs.SetInt("unload_shooting_range", 0);
			PlayerPrefs.SetString("shooting_version", ver.ToString());
			PlayerPrefs.SetString("shooting_range_achievements", string.Empty);
			PlayerPrefs.SetString("lang", HUD.me.curr_lang);
			Application.LoadLevelAdditive(scene_name);

			HUD.me.hide_progress(false);
			
			// The grid camera and its light are switched off while the range runs.
			CameraController.me.gameObject.SetActive(false);
			CameraController.me.cameraLight.enabled = false;

			shooting_start_time = M.me.world_time();
			
			set_state(LS.SHOOTING_RANGE);
		}
		
		www = null;
	}

	/// <summary>
	/// Returns at once when no info bundle is loaded; otherwise it unloads the bundle with its
	/// assets and clears the cached texts.
	/// </summary>
	private void unload_info_bundle() {
		if (info_bundle == null) {
			return;
		}

		info_bundle.Unload(true);
		info_bundle = null;
		info_text = string.Empty;
		info_specs = string.Empty;
	}

	/// <summary>
	/// Tries the language-specific asset first, e.g. "x_text" plus "_" plus the language code, then
	/// the plain name, and returns an empty string when neither exists. info_bundle must already be
	/// loaded.
	/// </summary>
	public string load_localizable_text(string name) {
		
		string name_l = name + "_" + HUD.me.cv_lang.get_string();
		
		TextAsset asset = info_bundle.Load(name_l, typeof(TextAsset)) as TextAsset;
		if (asset == null) {
			asset = info_bundle.Load(name, typeof(TextAsset)) as TextAsset;
		}
		
		if (asset == null) {
			return string.Empty;
		}
		
		return asset.text;
	}
	
	IEnumerator load_disasm_info(string url, int ver) {
		while (!UnityEngine.Caching.ready) { yield return null; }

		Console.echo("Downloading info: " + url);
		Console.echo("Version: " + ver);
		url = url + "?version=" + ver;
		
		using (www = WWW.LoadFromCacheOrDownload(url, ver)) {
			Console.echo("LoadFromCacheOrDownload " + www.progress);
			yield return www;
			if (www.error != null) {
				Console.echo("WWW download had an error:" + www.error);
				HUD.me.hide_progress(false);
				
				pop_state(); // to allow push/pop from load_hints() and not to mess up the order
				push_state(LS.INFO_DOWNLOAD_ERROR, string.Empty);
				
				www = null;
				yield break;
			}
			
			Console.echo("Downloading finished");
			info_bundle = www.assetBundle;
			
			// The info is looked up by spidergrid_selected as a reg_order. When none matches, the
			// texts and photos are left as they are and the state still switches to MODEL_INFO.
			info_t info = find_info_by_order(spidergrid_selected);
			if (info != null) {
				info.increment_highlighted_info();
				info_text = load_localizable_text(info.identifier + "_text");
				info_specs = load_localizable_text(info.identifier + "_specs");

				// The full-size photo list is only parsed, while the "_photoss" list with postfix
				// "s" also has its textures preloaded. If either config is missing, the state is
				// popped without pushing MODEL_INFO.
				bool bres = load_mi_photos(mi_photos, info.identifier + "_photos", string.Empty, false);
				bool bress = load_mi_photos(mi_photos_s, info.identifier + "_photoss", "s", true);
				
				if (!bres || !bress) {
					pop_state(); // to allow push/pop from load_hints() and not to mess up the order
					HUD.me.hide_progress(false);
					yield break;
				}
			}
			
			HUD.me.hide_progress(false);

			pop_state(); // to allow push/pop from load_hints() and not to mess up the order
			push_state(LS.MODEL_INFO, string.Empty);
		}
		www = null;
	}

	/// <summary>
	/// Maps the photo at index mi_curr_photo in the small list to the full-size photo with the same
	/// name, or null when none matches. The index must be within range for mi_photos_s.
	/// </summary>
	public photo_t mi_get_curr_photo() {
		string name_s = mi_photos_s[mi_curr_photo].name;

		foreach (photo_t p in mi_photos) {
			if (p.name == name_s) {
				return p;
			}
		}

		return null;
	}

	/// <summary>
	/// The UV rect uses only the photo's own w and h within a possibly larger texture. For example,
	/// a 300x200 photo in a 512x256 texture yields a rect of about 0.586 by 0.781.
	/// </summary>
	public void preload_mi_photo(photo_t p, string postfix) {
		string bundle_name = p.name + postfix;

		Texture t = info_bundle.Load(bundle_name, typeof(Texture)) as Texture;
		if (t == null) {
			Console.echo("photo " + bundle_name + " not found");
			return;
		}

		Rect r = new Rect(0, 0, (float)p.w / (float)t.width, (float)p.h / (float)t.height);
		
		p.IA = new hud_img_array_t(t, new Rect[] { r }, false);
	}

	/// <summary>
	/// The list is cleared first, so a missing config leaves it empty and returns false. Lines are
	/// split on CR and LF with empty entries dropped, lines that fail parse are skipped, and true
	/// is returned even when no photo parsed.
	/// </summary>
	bool load_mi_photos(List<photo_t> lst, string name, string postfix, bool preload) {
		lst.Clear();

		TextAsset text = info_bundle.Load(name, typeof(TextAsset)) as TextAsset;
		if (text == null) {
			Console.echo("photos config " + name + " not found");
			return false;
		}
		string data = text.text;

		string[] lines = data.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines) {
			photo_t p = new photo_t();
			if (p.parse(line)) {
				lst.Add(p);
			}
		}

		if (preload) {
			foreach (photo_t p in lst) {
				preload_mi_photo(p, postfix);
			}
		}

		return true;
	}

	/// <summary>
	/// Refreshes every language-dependent piece after a language change: each info's texts, the
	/// hints and, when a model is loaded, the Disasm aliases.
	/// </summary>
	public void reload_localizables() {
		Console.echo("reload_localizables()");
		Console.echo("curr_lang = " + HUD.me.curr_lang);
		
		foreach (KeyValuePair<string, info_t> entry in infos) {
			entry.Value.reload_localizable();
		}

		load_hints();

		if (Disasm.me != null) {
			Disasm.me.localize_aliases();
		}
	}

	/// <summary>
	/// A linear scan that returns the first match in the dictionary's enumeration order, or null.
	/// </summary>
	public info_t find_info_by_full_name(string n) {
		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.full_name == n) {
				return entry.Value;
			}
		}
		return null;
	}

	public info_t find_info_by_order(int order) {
		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.reg_order == order) {
				return entry.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Only cells marked cell_defined count as occupied, which lets query_cell ignore infos that
	/// have not been placed yet. get_info_by_cell below does not check that flag.
	/// </summary>
	info_t find_info_by_cell(int cell_x, int cell_y) {
		foreach (KeyValuePair<string, info_t> entry in infos) {
			info_t info = entry.Value;
			if (info.cell_x == cell_x && info.cell_y == cell_y && info.cell_defined) {
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks (0,0) if it is free; otherwise it walks square rings outward, with limit as the ring's
	/// distance. Each ring is scanned along the top row, right column, bottom row and left column,
	/// which visits its 8*limit cells exactly once. With (0,0) taken, the order is (-1,1), (0,1),
	/// (1,1), (1,0), (1,-1), (0,-1), (-1,-1), (-1,0). The loop has no bound and ends at the first
	/// free cell.
	/// </summary>
	void query_cell(ref int _x, ref int _y) {
		if (find_info_by_cell(0, 0) == null) {
			_x = 0;
			_y = 0;
			return;
		}

		for (int limit = 1; ; limit++) {

			for (int x = -limit; x < limit; x++) {
				if (find_info_by_cell(x, limit) == null) {
					_x = x;
					_y = limit;
					return;
				}
			}

			for (int y = limit; y > -limit; y--) {
				if (find_info_by_cell(limit, y) == null) {
					_x = limit;
					_y = y;
					return;
				}
			}

			for (int x = limit; x > -limit; x--) {
				if (find_info_by_cell(x, -limit) == null) {
					_x = x;
					_y = -limit;
					return;
				}
			}

			for (int y = -limit; y < limit; y++) {
				if (find_info_by_cell(-limit, y) == null) {
					_x = -limit;
					_y = y;
					return;
				}
			}

		}
	}

	/// <summary>
	/// A negative s means the current scale. At rest the value comes from the sg_scales table,
	/// while during a zoom animation it is derived from the interpolated icon width divided by 512.
	/// </summary>
	public float get_sg_scale(int s = -1) {
		if (s < 0) {
			s = spidergrid_scale;
		}

		if (animating_sg_scale == false) {
			return sg_scales[s];
		}
		
		return get_icon_width() / 512f;
	}

	/// <summary>
	/// Offsets the p-th flag by quarter flag-width steps from FLAG_X, multiplied by the current
	/// grid scale; flag_dy does the same vertically.
	/// </summary>
	public float flag_dx(int p) {
		return get_sg_scale(-1) * (FLAG_X + p * FLAG_WIDTH / 4);
	}

	public float flag_dy(int p) {
		return get_sg_scale(-1) * (FLAG_Y + p * FLAG_HEIGHT / 4);
	}
	
	/// <summary>
	/// Sets every info to COLORED if purchased. Otherwise it uses the default: COLORED for lifetime
	/// access, GRAYED when the map is opened, else UNDEFINED. States are then spread over linked
	/// nodes, and spread_state passes repeat until a full pass reports zero changes, so states
	/// settle at a fixed point before the temporary link lists are destroyed.
	/// </summary>
	public void build_spheregrid_visibility() {
		Console.echo("build_spheregrid_visibility()");

		bool is_sphere_opened = acc_info().is_map_opened();
		bool is_lifetime = acc_info().is_lifetime_access();
		
		Console.echo("  marknig purchased infos");
		foreach (KeyValuePair<string, info_t> entry in infos) {
			info_t info = entry.Value;
			
			int default_state = info_t.UNDEFINED;
			if (is_lifetime) {
				default_state = info_t.COLORED;
			} else if (is_sphere_opened) {
				default_state = info_t.GRAYED;
			}
			info.state = is_purchased(info.reg_order, true) ? info_t.COLORED : default_state;
		}

		Console.echo("  marking infos connected to purchased");
		foreach (KeyValuePair<string, info_t> entry in infos) {
			entry.Value.build_linked_nodes();
		}

		while (true) {
			int q = 0;
			foreach (KeyValuePair<string, info_t> entry in infos) {
				q += entry.Value.spread_state();
			}

			if (q == 0) {
				break;
			}
		}

		foreach (KeyValuePair<string, info_t> entry in infos) {
			entry.Value.destroy_linked_nodes();
		}

		Console.echo("  mark nodes visible");
		foreach (KeyValuePair<string, info_t> entry in infos) {
			// debug_show_all forces every node and link visible, whatever its state.
			entry.Value.el.set_visible(debug_show_all || entry.Value.is_visible());
		}
		foreach (sg_link_handler_t one_link in links) {
			one_link.el.set_visible(debug_show_all || one_link.is_visible());
		}

		Console.echo("  calculating map borders");
		calculate_map_borders();
		Console.echo("  build_spheregrid_visibility() finished");
	}

	/// <summary>
	/// Starts from a rect with negative size and grows it with the rect of every visible node and
	/// link. The result is extended by 250, and by a further 500 in edit mode.
	/// </summary>
	public void calculate_map_borders() {
		map_borders = new Rect(0, 0, -1, -1);
		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.el.is_visible_ignore_hidden_level()) {
				M.rect_resize(ref map_borders, entry.Value.el.r);
			}
		}
		foreach (sg_link_handler_t one_link in links) {
			if (one_link.el.is_visible_ignore_hidden_level()) {
				M.rect_resize(ref map_borders, one_link.el.r);
			}
		}

		M.rect_extend(ref map_borders, 250f);
		if (edit_mode) {
			M.rect_extend(ref map_borders, 500f);
		}
	}
	
	/// <summary>
	/// Only shows the notifier window; the grid is not rebuilt here.
	/// </summary>
	public void rebuild_grid() {
		loader_notifier.show_wnd(true);
	}
	
	/// <summary>
	/// Returns early while any grid-owned HUD element exists, so the grid is built once until those
	/// elements are deleted.
	/// </summary>
	public void build_grid() {
		Console.echo("building grid..");
		if (HUD.me.find_first_by_owner(C.OWNER_GRID) != null) {
			return;
		}

		HUD.me.delete_by_owner(C.OWNER_GRID);

		// unassign all grid cells
		foreach (KeyValuePair<string, info_t> entry in infos) {
			entry.Value.cell_defined = false;
		}

		// query for grid

		string grid_cfg = null;

		// A grid stored in player prefs takes precedence over the bundled spidermenu/grid
		// resource.
		if (!player_prefs.TryGetValue("grid", out grid_cfg)) {
			TextAsset config = (TextAsset)Resources.Load("spidermenu/grid", typeof(TextAsset));
			grid_cfg = config.text;
		} else {
			Console.echo("grid loaded from prefs");
		}

		// Items are separated by newlines, carriage returns or '|', and each item is "order x y
		// [links]" split on spaces or tabs. "12 3 -1" puts the info with reg_order 12 at cell
		// (3,-1) with no links. Unknown orders are logged and skipped, and int.Parse throws on a
		// malformed number.
		string[] items = grid_cfg.Split(new char[] { '\n', '\r', '|' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in items) {
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int order = int.Parse(words[0]);

			info_t info = find_info_by_order(order);
			if (info == null) {
				Console.echo("*** grid item not found: " + order);
				continue;
			}

			info.cell_defined = true;
			info.cell_x = int.Parse(words[1]);
			info.cell_y = int.Parse(words[2]);

			if (words.Length > 3) {
				int[] curr_links = M.parse_int_arr(words[3]);
				info.links = new List<int>(curr_links);
			} else {
				info.links = new List<int>();
			}
		}

		// Infos that are absent from the config still get an empty links list.
		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.links == null) {
				entry.Value.links = new List<int>();
			}
		}

		Rect purchased_rect = new Rect(0, 0, -1, -1);
		foreach (KeyValuePair<string, info_t> entry in infos) {
			info_t info = entry.Value;

			info.el = null;

			// Unplaced infos get the nearest free cell, taken in dictionary enumeration order.
			// Setting cell_defined right after the query keeps later queries from reusing that
			// cell.
			if (info.cell_defined == false) {
				query_cell(ref info.cell_x, ref info.cell_y);
				info.cell_defined = true;
			}
			
			Rect cell = get_cell_rect(info.cell_x, info.cell_y);
			info.el = HUD.me.add_custom(C.H.AUTO_ID, (int)cell.x, (int)cell.y, (int)cell.width, (int)cell.height, new sg_btn_handler_t(info), 0x04000000, C.OWNER_GRID);

			if (is_purchased(info.reg_order, true)) {
				M.rect_resize(ref purchased_rect, info.el.r);
			}
		}

		Console.echo("  building links..");
		build_links();

		Console.echo("  building visibility..");
		build_spheregrid_visibility();
		
		Console.echo("  centering map..");
		// Centers the map instantly on its borders once visibility and borders are known.
		animate_focus(map_borders.center, true, false);

		Console.echo("  build_grid() finished");
	}

	/// <summary>
	/// Old link elements are deleted first, so calling this again does not duplicate links. One
	/// directed link is created per entry in an info's links list whose target exists, which means
	/// two infos listing each other get two links.
	/// </summary>
	public void build_links() {
		foreach (sg_link_handler_t one_link in links) {
			HUD.me.delete_elem(one_link.el);
		}
		links.Clear();

		foreach (KeyValuePair<string, info_t> entry in infos) {
			info_t info_from = entry.Value;
			if (info_from.links == null) {
				continue;
			}

			foreach (int reg_order in info_from.links) {
				info_t info_to = me.find_info_by_order(reg_order);
				if (info_to == null) {
					continue;
				}
				
				sg_link_handler_t link = new sg_link_handler_t(info_from, info_to);
				links.Add(link);
				hud_elem_t h = HUD.me.add_custom(C.H.AUTO_ID, 0, 0, 1, 1, link, 0, C.OWNER_GRID);
				// Sent to the back so that links draw beneath the icon elements.
				HUD.me.send_to_back(h);
				h.set_visible(link.is_visible());
			}
		}
	}

	public void rebuild_links_geometry() {
		foreach (sg_link_handler_t one_link in links) {
			one_link.build();
		}
	}

	/// <summary>
	/// scroll_offset and every element rect move by the same delta, which keeps get_cell_rect
	/// consistent with the rects already on screen; delta.z only affects scroll_offset.
	/// </summary>
	private void do_scroll(Vector3 delta) {
		scroll_offset += delta;

		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.el == null) {
				continue;
			}
			entry.Value.el.r.x += delta.x;
			entry.Value.el.r.y += delta.y;
		}
		foreach (sg_link_handler_t one_link in links) {
			one_link.offset_geometry(delta.x, delta.y);
		}

		calculate_map_borders();
	}

	/// <summary>
	/// True only when the map lies entirely beyond one edge of the screen.
	/// </summary>
	bool is_map_outside_screen() {
		if (map_borders.x > Screen.width) { return true; }
		if (map_borders.x + map_borders.width < 0) { return true; }
		if (map_borders.y > Screen.height) { return true; }
		if (map_borders.y + map_borders.height < 0) { return true; }

		return false;
	}

	/// <summary>
	/// A running focus animation takes over the frame completely. Manual input is ignored outside
	/// the two grid states or while a modal is open.
	/// </summary>
	public void update_spidergrid_scroll() {
		if (update_focus_anim(M.delta_time(), true)) {
			return;
		}

		UnityEngine.Vector3 hc = M.mouse_pos();

		if (loader_state != LS.GRID && loader_state != LS.GRID_MODEL) {
			return;
		}

		if (HUD.me.get_curr_modal() > 0) {
			return;
		}

		bool press_handled = false;
		if (HUD.GetMouseButtonDown(0) && HUD.me.pressed_el == null) {
			
			if (HUD.me.touch_captured == null || HUD.me.capture_cancelled) {
				
				// A press starts a drag only when the map is at least partly on screen and the
				// press hits empty space or a grid element. press_handled keeps a same-frame
				// button-up from cancelling the drag that has just started.
				if (is_map_outside_screen() == false) {
					
					hud_elem_t ce = HUD.me.find_elem_by_pos(hc.x, hc.y, true);
					if (ce == null || ce.owner == C.OWNER_GRID) {
						scroll_started = true;
						mouse_pos = M.mouse_pos();
						scroll_movement = 0;
						scroll_filter.reset();
					}
					press_handled = true;
				}
			}
		}

		if (!press_handled && HUD.GetMouseButtonUp(0)) {
			scroll_started = false;
		}

		if (scroll_started) {
			UnityEngine.Vector3 new_pos = M.mouse_pos();
			UnityEngine.Vector3 delta2 = new_pos - mouse_pos;
			// scroll_movement adds up the total distance dragged since the press, and the filtered
			// drag velocity becomes the inertia used after release.
			scroll_movement += delta2.magnitude;
			mouse_pos = new_pos;
			do_scroll(delta2);

			scroll_inertia = scroll_filter.push(new Vector2(delta2.x, delta2.y));
		} else {
			// add quantained inertia
			if (scroll_inertia.sqrMagnitude > 0.01f) {
				// Inertia decays by k per frame, for example 5 * 0.02 = 0.1 at 50 fps, or twice as
				// fast while the map is being pulled back. It stops once its squared length is
				// 0.01 or less.
				float k = map_outside_screen ? 10f : 5f;
				k *= M.delta_time();
				M.CLAMP_HI(ref k, 1f);
				scroll_inertia -= k * scroll_inertia;
				do_scroll(scroll_inertia);
			}
		}
		
		float scroll_input = HUD.GetAxis("Mouse ScrollWheel");
		// The sign is flipped because a positive do_zoom direction raises the scale index, which
		// shifts icon sizes down. Wheel-up therefore enlarges the icons.
		if (scroll_input != 0 && M.INSIDE(hc.x, 0, Screen.width - 1) && M.INSIDE(hc.y, 0, Screen.height - 1) && animating_sg_scale == false) {
			do_zoom(-scroll_input);
		}

		// move map to inside of screen or to center
		
		UnityEngine.Vector3 final_delta = new UnityEngine.Vector3();

		float map_x = map_borders.x;
		float map_y = map_borders.y;
		float map_r = map_borders.x + map_borders.width;
		float map_b = map_borders.y + map_borders.height;

		float SW, SH;
		get_area_size(out SW, out SH);

		// When the map is wider than the area, it is corrected only when a gap shows on one side.
		// M.abs_min chooses between moving the left edge to 0 and moving the right edge to SW. A
		// narrower map is centered, with a 10-pixel dead zone.
		if (map_borders.width > SW) {

			if ((map_x > 0 && map_r > SW) || (map_x <= 0 && map_r < SW)) {
				final_delta.x = M.abs_min(-map_x, SW - map_r);
			}

		} else {
			final_delta.x = SW / 2f - map_borders.center.x;
			if (Mathf.Abs(final_delta.x) < 10) { final_delta.x = 0; }
		}

		if (map_borders.height > SH) {
			// Same as the horizontal case, with 20 pixels kept free at the top.
			if ((map_y > 20 && map_b > SH) || (map_y <= 20 && map_b < SH)) {
				final_delta.y = M.abs_min(20f - map_y, SH - map_b);
			}

		} else {
			final_delta.y = SH / 2f - map_borders.center.y;
			if (Mathf.Abs(final_delta.y) < 10) { final_delta.y = 0; }
		}

		// The correction is eased in: 75% clamped to ±100 when the map is fully off screen,
		// otherwise 10% clamped to ±20, so a 300-pixel gap moves 20 pixels per frame. Sub-pixel
		// steps are rounded up to one pixel so the map always arrives.
		if (final_delta.sqrMagnitude > 0) {
			
			if (is_map_outside_screen()) {
				final_delta *= 0.75f;
				M.CLAMP(ref final_delta.x, -100, 100);
				M.CLAMP(ref final_delta.y, -100, 100);
			} else {
				final_delta *= 0.1f;
				M.CLAMP(ref final_delta.x, -20, 20);
				M.CLAMP(ref final_delta.y, -20, 20);
			}

			if (Mathf.Abs(final_delta.x) < 1 && final_delta.x != 0) {
				final_delta.x = Mathf.Sign(final_delta.x);
			}
			if (Mathf.Abs(final_delta.y) < 1 && final_delta.y != 0) {
				final_delta.y = Mathf.Sign(final_delta.y);
			}

			do_scroll(final_delta);
			// While the map is still moving back, map_outside_screen doubles the inertia decay on
			// the next frame.
			map_outside_screen = final_delta.sqrMagnitude > 0.1f;
		} else {
			map_outside_screen = false;
		}
	}

	/// <summary>
	/// Returns false when no animation is running. Otherwise it moves the map by the difference
	/// between the animated position and scroll_offset, and returns true even on the frame that
	/// finishes. On that frame it may save the selection, though not for a friend's grid or during
	/// a resize, and it requests details if they are missing.
	/// </summary>
	bool update_focus_anim(float dt, bool save_selection) {
		if (focus_anim.Ct.finished) {
			return false;
		}

		focus_anim.update(dt);
		Vector3 pos = focus_anim.get_v3();
		Vector3 delta = pos - scroll_offset;
		do_scroll(delta);
		
		if (focus_anim.Ct.finished) {
			info_t info_selected = find_info_by_order(spidergrid_selected);
			if (info_selected != null) {
				if (save_selection && curr_friend_id < 0 && !loader_notifier.is_resizing) {
					save_player_pref("selected", info_selected.reg_order.ToString());
				}

				// query server for details when map positioning and scaling animation are done
				if (info_selected.bonuses_str == null) {
					server_query(C.SERVER_QUERY.DETAILS, new string[] { "model" }, new string[] {
						spidergrid_selected.ToString()
					});
				}
			}
		}

		return true;
	}
	
	/// <summary>
	/// Records the offset and scale before the change, so update_spidergrid_scale can interpolate
	/// from them. The zoom pivot is the screen center, or the center of the area left of the panel
	/// while something is selected. A clamped, unchanged scale starts no animation.
	/// </summary>
	private void do_zoom(float dir) {
		scroll_offset0 = scroll_offset;
		
		scroll_center = new Vector2(Screen.width / 2, Screen.height / 2);
		if (spidergrid_selected >= 0) {
			scroll_center.x = (Screen.width - panel_w) / 2;
		}

		spidergrid_scale0 = spidergrid_scale;
		if (dir > 0) {
			spidergrid_scale++;
			M.CLAMP(ref spidergrid_scale, MIN_SCALE, MAX_SCALE);
		}
		if (dir < 0) {
			spidergrid_scale--;
			M.CLAMP(ref spidergrid_scale, MIN_SCALE, MAX_SCALE);
		}

		if (spidergrid_scale0 != spidergrid_scale) {
			animating_sg_scale = true;
			sg_scale_factor = 0;
		}
	}

	/// <summary>
	/// Screen size minus 20 pixels of height and the friends strip, and minus the side panel width
	/// while an info is selected.
	/// </summary>
	public void get_area_size(out float SW, out float SH) {
		SW = Screen.width;
		SH = Screen.height - 20;
		if (spidergrid_selected >= 0) {
			SW -= panel_w;
		}
		SH -= friends_height;
	}

	/// <summary>
	/// Does nothing in edit mode. The shift that brings center to the middle of the area is clamped
	/// so the map edges are not pulled inside the area when the map is larger than it; a smaller
	/// map is centered instead.
	/// </summary>
	public void animate_focus(Vector2 center, bool instant, bool save_selection) {
		if (edit_mode) {
			return;
		}

		float SW, SH;
		get_area_size(out SW, out SH);

		float screen_cx = SW / 2f;
		float screen_cy = SH / 2f;

		Vector2 screen_c = new Vector2(screen_cx, screen_cy);
		Vector2 delta = screen_c - center;

		if (map_borders.width > SW) {
			M.CLAMP_HI(ref delta.x, -map_borders.x); // do not show glashview if best position is outside map
			M.CLAMP_LO(ref delta.x, SW - (map_borders.x + map_borders.width));
		} else {
			delta.x = SW / 2f - map_borders.center.x;
			if (Mathf.Abs(delta.x) < 10) { delta.x = 0; }
		}

		if (map_borders.height > SH) {
			M.CLAMP_HI(ref delta.y, 20f - map_borders.y);
			M.CLAMP_LO(ref delta.y, SH - (map_borders.y + map_borders.height));
		} else {
			delta.y = SH / 2f - map_borders.center.y;
			if (Mathf.Abs(delta.y) < 10) { delta.y = 0; }
		}

		focus_anim.force_stop();
		
		Vector3 v1 = scroll_offset + new Vector3(delta.x, delta.y);
		focus_anim.animate_v3(scroll_offset, v1, 0.5f, 0, C.CODE.UNDEFINED);

		// Passing 999.99 seconds finishes the 0.5-second animation in one step.
		if (instant) {
			update_focus_anim(999.99f, save_selection);
		}
	}

	/// <summary>
	/// sg_scale_factor runs from 0 to 1 over 0.25 seconds. k is the current icon width divided by
	/// the pre-zoom width, and the offset is scaled about scroll_center, so a step from scale 1 to
	/// 2 ends with k = 0.5 and the offset halfway toward the pivot.
	/// </summary>
	public void update_spidergrid_scale() {
		if (animating_sg_scale == false) {
			return;
		}

		sg_scale_factor += 4 * M.delta_time();
		if (sg_scale_factor > 1f) {
			sg_scale_factor = 1f;
			animating_sg_scale = false;
		}

		float k = get_icon_width() / (ICON_WIDTH >> spidergrid_scale0);
		scroll_offset = scroll_center + k * (scroll_offset0 - scroll_center);

		foreach (KeyValuePair<string, info_t> entry in infos) {
			var info = entry.Value;
			if (info.el == null) {
				continue;
			}
			info.el.r = get_cell_rect(info.cell_x, info.cell_y);
		}
		rebuild_links_geometry();

		calculate_map_borders();
	}

	/// <summary>
	/// Each scale step halves the size through the right shift. While animating, the value is
	/// interpolated between old and new; with a = 512, going from scale 1 to 2 runs from 256 at
	/// factor 0 to 128 at factor 1.
	/// </summary>
	public float shift_sg_int(int a) {
		if (animating_sg_scale == true) {
			return M.LERP(a >> spidergrid_scale0, a >> spidergrid_scale, M.smooth_step(sg_scale_factor));
		}
		
		return a >> spidergrid_scale;
	}

	float get_icon_width() {
		return shift_sg_int(ICON_WIDTH);
	}

	float get_icon_height() {
		return shift_sg_int(ICON_HEIGHT);
	}
	
	/// <summary>
	/// Cell indices multiplied by the current icon size, plus scroll_offset; get_cell_coords below
	/// performs the inverse mapping.
	/// </summary>
	public Rect get_cell_rect(int cell_x, int cell_y) {
		float icon_width = get_icon_width();
		float icon_height = get_icon_height();
		float x = cell_x * icon_width + scroll_offset.x;
		float y = cell_y * icon_height + scroll_offset.y;

		return new Rect(x, y, icon_width, icon_height);
	}

	/// <summary>
	/// Rounds toward negative infinity: positive values truncate, and negative ones use
	/// RoundToInt(f - 0.5), so fx = -0.3 gives cell -1 rather than 0.
	/// </summary>
	public void get_cell_coords(Vector2 c, out int cell_x, out int cell_y, bool verbose = false) {
		float fx = ((c.x - scroll_offset.x) / get_icon_width());
		float fy = ((c.y - scroll_offset.y) / get_icon_height());

		cell_x = (fx > 0) ? (int)fx : (Mathf.RoundToInt(fx - 0.5f));
		cell_y = (fy > 0) ? (int)fy : (Mathf.RoundToInt(fy - 0.5f));
	}

	/// <summary>
	/// Unlike find_info_by_cell, this ignores cell_defined, and it can skip one given info.
	/// </summary>
	public info_t get_info_by_cell(int cell_x, int cell_y, info_t ignored_info = null) {
		foreach (KeyValuePair<string, info_t> entry in infos) {
			if (entry.Value.cell_x == cell_x && entry.Value.cell_y == cell_y && entry.Value != ignored_info) {
				return entry.Value;
			}
		}
		return null;
	}

	//-----------------------------------------------------------------------------

	public void add_top_panel(int height, uint owner, cvar_t c) {
		HUD.me.add_rect(C.H.AUTO_ID, 0, 0, Screen.width, height, c, HUD.HUDF_ACT_AS_BUTTON, owner);
		horiz_bevel_bottom(0, height - 1, Screen.width, owner);
	}

	public void add_bottom_panel(int height, uint owner, cvar_t c) {
		HUD.me.add_rect(C.H.AUTO_ID, 0, Screen.height - height, Screen.width, height, c, HUD.HUDF_ACT_AS_BUTTON, owner);
		horiz_bevel_top(0, Screen.height - height, Screen.width, owner);
	}

	/// <summary>
	/// The button cursor is reset on every call. The player's own grid gets four buttons; a
	/// friend's grid gets only the friend page button, and only when the social network object
	/// exists.
	/// </summary>
	public void configure_top_buttons(bool update_tasks) {
		top_buttons_x = 70;
		top_buttons_y = 22;

		if (curr_friend_id < 0) {
			add_spec_mission_btn(update_tasks);
			add_quizz_btn();
			add_permissions_btn();
			add_booster_btn();
		} else { // can show these buttons in friend spheregrid
			
			if (SN != null) {
				// The friend page button is shown only when the social network reports support for
				// the friend page feature.
				if (SN.feature_supported(C.SOCIAL_FEATURE_FRIEND_PAGE)) {
					add_friend_page_btn();
				}
			}
		}
	}

	private void add_friend_page_btn() {
		hud_elem_t b = HUD.me.add_button(C.H.BTN_FRIEND_PAGE, top_buttons_x, top_buttons_y, -20, 22, "btn_friend_page", 0, C.OWNER_COMMON);
		// Advances the shared cursor by the button's actual width plus a 4-pixel gap, so the next
		// button starts beside it.
		top_buttons_x += (int)b.r.width + 4;
		b.hud_renderer = HUD.me.mb_green_buttons_renderer;
	}
}

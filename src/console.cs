/*
 * Implements an in-game drop-down console: each typed line is split into commands, each command is
 * routed by name to its registered Notifier, and output is echoed into a scrolling text buffer.
 * Console.me is the single instance; Update drives update_p for keys, history, paging and
 * fullscreen, while OnGUI drives render_p, which also collects typed characters. Commands and
 * cvars live in lists that are re-sorted after each insert so BinarySearch can find them, and
 * commands named "module:name" form modules that can become the current prefix. Cvars changed by
 * reg, set or window are saved as reg lines: in the editor to the file the constructor replays
 * through exec_bat, otherwise to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Console : Notifier
{
	/// <summary>
	/// Row height in pixels, used both for console lines and for the input strip below them.
	/// </summary>
	const int lh = 18;

	/// <summary>
	/// The ordering puts plain commands before module-qualified ones and sorts alphabetically
	/// within each group, so "zz" sorts before "a:b". Both BinarySearch calls depend on commands
	/// being sorted this way.
	/// </summary>
	public class cmd_t : IComparable<cmd_t> {
		public string command;
		public Notifier notifier;
		public C.CC id;
		public bool enabled;
		
		public cmd_t(string c, Notifier n, C.CC i) {
			command = c; notifier = n; id = i; enabled = true;
		}
		
		/// <summary>
		/// Builds a lookup key only; notifier stays null and enabled stays false, so the key is
		/// never registered.
		/// </summary>
		public cmd_t(string c) {
			command = c;
		}
		
		/// <summary>
		/// "net:ping" gives "net"; a name without a colon gives an empty string, which
		/// enable_module can then match.
		/// </summary>
		public string get_module() {
			int i = command.IndexOf(':');
			if (i < 0) return string.Empty;
			return command.Substring(0,i);
		}
		
		public int CompareTo(cmd_t other) {
			bool a = command.IndexOf(':')>=0;
			bool b = other.command.IndexOf(':')>=0;
			if (a == b) return string.Compare(command, other.command);
			if (a) return 1;
			return -1;
		}
	}

	/// <summary>
	/// Sorted after every insert in get_cvar_p so find_cvar_p and get_cvar_p can use BinarySearch.
	/// </summary>
	List<cvar_t> cvars;
	List<cmd_t> commands;
	/// <summary>
	/// Output lines, newest last; render_p and the scroll offset count back from the end.
	/// </summary>
	List<string> display;
	/// <summary>
	/// Executed lines in canonical form (resolved command name plus arguments), browsed with the
	/// arrow keys.
	/// </summary>
	List<string> history;
	/// <summary>
	/// Sorted module names, so module switches can use BinarySearch.
	/// </summary>
	List<string> modules;
	
	/// <summary>
	/// Fraction of the screen height used by the console area. A 700-pixel screen gives 600, which
	/// is 33 rows of 18.
	/// </summary>
	const float con_h_factor = 0.85714287f;
	static public int get_con_h() { return (int)(Screen.height * con_h_factor); }
	
	string cmdline_info = string.Empty;
	public void set_cmdline_info(string s) { cmdline_info = s; }
	
	/// <summary>
	/// Because this initializer runs the constructor, which executes the cvars bat, `me` is still
	/// null during that run.
	/// </summary>
	public static Console me = new Console();

	bool visible;
	
	public static bool is_visible() { return me.visible; }
	public static void hide() { me.visible = false; }
	public static void show() { me.visible = true; }

	/// <summary>
	/// Only blocks the backquote toggle; Return, history and paging keys still work.
	/// </summary>
	bool locked; //console locked
	public static void lock_console() { me.locked = true; }
	public static void unlock_console() { me.locked = false; }

	public fps_counter_t fps_counter;
	
	public static void update() { me.update_p(); } //called from MonoBehaviour::Update
	public static void render() { me.render_p(); } //called from MonoBehaviour::OnGUI
	
	public static void register_cmd(string c, Notifier n, C.CC i) { me.register_cmd_p(c,n,i); }
	
	public static cvar_t get_cvar(string n, CVAR_TYPE t, string d) { return me.get_cvar_p(n, t, d); }
	public static cvar_t find_cvar(string n) { return me.find_cvar_p(n); }
	
	public static cvar_t cv_color(string n, string v) { return get_cvar(n, CVAR_TYPE.COLOR, v); }
	public static cvar_t cv_int(string n, string v) { return get_cvar(n, CVAR_TYPE.INT, v); }
	public static cvar_t cv_float(string n, string v) { return get_cvar(n, CVAR_TYPE.FLOAT, v); }
	public static cvar_t cv_vector2(string n, string v) { return get_cvar(n, CVAR_TYPE.VECTOR2, v); }
	public static cvar_t cv_vector3(string n, string v) { return get_cvar(n, CVAR_TYPE.VECTOR3, v); }
	public static cvar_t cv_vector4(string n, string v) { return get_cvar(n, CVAR_TYPE.VECTOR4, v); }
	
	string curr_module = string.Empty;
	string hint = string.Empty;
	
	/// <summary>
	/// The null check drops messages produced while the constructor runs, since `me` is not
	/// assigned until it returns.
	/// </summary>
	public static void echo(string s) { if (me != null) me.echo_p(s); }
	
	/// <summary>
	/// Lines starting with "***" also reach the Unity error log in the editor. A multi-line string
	/// is split on CR/LF with empty pieces dropped, and only the first 10 are kept; 14 lines become
	/// 10 plus "(4 more lines)". A single line starting with '$' loses the '$' and gains a time
	/// prefix built by M.print_time.
	/// </summary>
	public void echo_p(string s) {
		if (Application.isEditor) {
			if (s.IndexOf("***") == 0) Debug.LogError(s);
		}
		
		int n = s.IndexOf('\n');
		if (n >= 0) {
			string[] arr = s.Split(new Char[] {'\n','\r'}, StringSplitOptions.RemoveEmptyEntries);
			for (int k = 0; k < Math.Min(10,arr.Length); k++) {
				me.display.Add(arr[k]);
			}
			if (arr.Length > 10) me.display.Add("("+(arr.Length - 10).ToString()+" more lines)");
		}
		else {

			if (s.IndexOf('$') == 0) {
				me.display.Add(M.print_time(Time.realtimeSinceStartup) + " " + s.Substring(1));
			}
			else me.display.Add(s);
		}
		me.log_p(">"+s);
	}
	
	public static void log(string s) { me.log_p(s); }
	
	public void log_p(string s) {
	}
	
	/// <summary>
	/// ll[0] is the command word as typed and the remaining entries are its arguments, as split by
	/// execute_strings.
	/// </summary>
	public override void handle_con_cmd(C.CC id, string[] ll) {
		switch(id) {
			case C.CC.HELP: {
				echo("available commands:");
				// With a current module, help lists that module's commands plus all plain ones,
				// but not other modules' commands.
				if (curr_module == string.Empty) {
					foreach (cmd_t cmd in commands) {
						if (!cmd.enabled) continue;
						echo("  "+cmd.command);
					}

				}
				else {
					string prefix = curr_module+":";
					foreach (cmd_t cmd in commands) {
						if (!cmd.enabled) continue;
						if (cmd.command.IndexOf(prefix)==0 || cmd.command.IndexOf(':')<0) {
							echo("  "+cmd.command);
						}
					}
				}
			} break;
			case C.CC.HELP2: {
				echo("all available commands:");
				foreach (cmd_t cmd in commands) {
					if (!cmd.enabled) continue;
					echo("  "+cmd.command);
				}
			} break;
			case C.CC.CLEAR: {
				display.Clear();
			} break;
			case C.CC.MODULES: {
				foreach(string m in modules) echo(m);
			} break;
			
			// Expects "reg name TYPE value". A new cvar takes the value as its default; an
			// existing one keeps its type and gets the value through set_value. Echo and save are
			// skipped while a bat runs, so replaying cvars.txt at startup does not rewrite it.
			case C.CC.REG: {
				if (ll.Length > 3) {
					CVAR_TYPE t;
					
					     if (ll[2]=="STRING" ) t = CVAR_TYPE.STRING;
					else if (ll[2]=="INT"    ) t = CVAR_TYPE.INT;
					else if (ll[2]=="FLOAT"  ) t = CVAR_TYPE.FLOAT;
					else if (ll[2]=="COLOR"  ) t = CVAR_TYPE.COLOR;
					else if (ll[2]=="VECTOR2") t = CVAR_TYPE.VECTOR2;
					else if (ll[2]=="VECTOR3") t = CVAR_TYPE.VECTOR3;
					else if (ll[2]=="VECTOR4") t = CVAR_TYPE.VECTOR4;
					else {
						echo("*** wrong type: "+ll[2]);
						break;
					}
					
					cvar_t cv = get_cvar_p(ll[1], t, ll[3]);
					if (!cvar_was_created) cv.set_value(ll[3]);
					if (executing_bat == 0) {
						echo(cv.print_line());
						save_cvars("C.CC.REG");
					}
				}
				else {
					echo("syntax: reg <name> <type> <value>");
				}
			} break;
			case C.CC.SET: {
				if (ll.Length == 1) { echo("syntax: set <name> {\"<value\"}"); }
				else {
					cvar_t cv = null;
					int digit = 0;
					// A numeric name selects a cvar by the number the last "cvars" listing
					// printed, so "set 3 1" changes entry 3. temp_ind starts unset, so this only
					// works after a listing.
					if (int.TryParse(ll[1],out digit)) {
					    cv = find_cvar_by_temp_ind(digit);
					}
					else cv = find_cvar_p(ll[1]);
					
					if (cv == null) { echo("cvar not found: "+ll[1]); }
					else {
						if (ll.Length > 2) { 
							cv.set_value(ll[2]);
							if (executing_bat == 0) save_cvars("C.CC.SET");
						}
						else if (ll.Length > 1) { echo(cv.print_line()); }
					}
				}
			} break;
			// Every index is cleared first so that stale numbers from an earlier listing cannot be
			// used by set.
			case C.CC.CVARS: {
				foreach(cvar_t cv in cvars) { cv.temp_ind = -1; }
				if (ll.Length == 1) {
					int i = 0;
					int ind = 1;
					while(i < cvars.Count) {
						cvar_t cv = cvars[i++];
						string pref = cv.get_name();
						string line = cv.print_line();
						cv.temp_ind = ind;
						// A run of following names where M.similarity against the run's first name
						// is at least 3 is printed as one bracketed line. That line's cvar gets no
						// temp_ind, so set cannot reach the grouped cvars by number, and the
						// printed numbers count lines rather than cvars.
						if (i < cvars.Count) {
							int sim_match = M.similarity(pref, cvars[i].get_name());
							if (sim_match >= 3) {
								cv.temp_ind = -1;
								line = "["+pref;
								while(i < cvars.Count) {
									string n = cvars[i].get_name();
									if (M.similarity(pref, n) < 3) break;
									line += ","+n;
									i++;
								}
								line += "]";
							}
						}
						echo(ind.ToString()+": "+line);
						ind++;
					}
				}
				else  {
					int ind = 1;
					foreach(cvar_t cv in cvars) {
						// With a filter, only names starting with it are listed, and each one is
						// numbered individually.
						if (cv.get_name().IndexOf(ll[1]) != 0) continue;
						echo(ind.ToString()+": "+cv.print_line());
						cv.temp_ind = ind++;
					}
				}
			} break;
			case C.CC.EXEC: {
				exec_bat(ll[1]);
				
			} break;
			case C.CC.ALIAS: {
				echo("*** not implemented");
			} break;
			case C.CC.LANG: {
				if (ll.Length > 1) {
					HUD.me.set_lang(ll[1], true, true);
					if (HUD.me.notifier != null) HUD.me.notifier.notify(NOTIFY_MESSAGE.LANGUAGE_CHANGED);
				}
				else {
					echo("*** syntax: lang <language>");
				}
			} break;
			case C.CC.ECHO: {
				echo(ll.Length > 1 ? ll[1] : string.Empty);
			} break;
			// Two arguments set the pixel positions of the yellow guide lines drawn in render_p;
			// any other count stores -1, which hides them.
			case C.CC.WINDOW: {
				if (ll.Length == 3) {
					cv_win_w.set_value(ll[1]);
					cv_win_h.set_value(ll[2]);
				}
				else {
					cv_win_w.set_value("-1");
					cv_win_h.set_value("-1");
				}
				save_cvars("C.CC.WINDOW");
			} break;
			
			// Appends the current display buffer to log_file_name; the file is emptied once in the
			// constructor.
			case C.CC.SAVE_LOG: {
				using(TextWriter w = new StreamWriter(log_file_name, true))
				{
					foreach(string s in display) w.WriteLine(s);
				}
				echo("console saved to: "+log_file_name);
			} break;
			
			case C.CC.FULLSCREEN: {
				toggle_fullscreen();
			} break;
			
			// Without an argument, the current value is saved to PlayerPrefs again; the
			// constructor reads it back.
			case C.CC.SHOW_FPS: {
				if (ll.Length > 1) {
					show_fps = int.Parse(ll[1]);
				}
				PlayerPrefs.SetInt("show_fps", show_fps);
			} break;
			
			case C.CC.INPUT: {
				if (ll.Length > 1) {
					HUD.me.input_enabled = int.Parse(ll[1]) > 0;
				}
				echo("input enabled = "+HUD.me.input_enabled);
			} break;
		}
	}
	
	/// <summary>
	/// origin_w of zero means the sizes have not been captured yet. They are captured on the first
	/// real mode change, so later switches return to the first windowed size.
	/// </summary>
	int origin_w, origin_h;
	int resolution_w, resolution_h;

	public void toggle_fullscreen() {
		set_fullscreen(!Screen.fullScreen);
	}
	
	public void set_fullscreen(bool fullscreen) {
		if (fullscreen == Screen.fullScreen) return;
		
		if (origin_w==0) {
			origin_w = Screen.width;
			origin_h = Screen.height;
			resolution_w = Screen.currentResolution.width;
			resolution_h = Screen.currentResolution.height;
		}

		if (fullscreen) {
			echo("entering fullscreen mode: "+resolution_w+"x"+resolution_h);
			Screen.SetResolution(resolution_w, resolution_h, true);
		}
		else {
			echo("entering windowed mode: "+origin_w+"x"+origin_h);
			Screen.SetResolution(origin_w, origin_h, false);
		}
	}
	
	/// <summary>
	/// The editor branch writes one "reg" line per cvar to the file that exec_bat("cvars") loads at
	/// startup. sys_lang is left out of that file.
	/// </summary>
	public void save_cvars(string from_where) {
		if (Application.isEditor) {
			string path = Application.dataPath + "/resources/console/cvars.txt";
			using(var outf = new System.IO.StreamWriter(path))
			{
			    foreach (var cvar in cvars) {
					if (cvar.get_name()=="sys_lang") continue;
			        outf.WriteLine("reg "+cvar.print_line());
			    }
			}
		}
		else {
			echo("trying to send cvars on server: "+from_where);
			if (Loader.me != null) {
				System.Text.StringBuilder bld = new System.Text.StringBuilder(string.Empty);
			    foreach (var cvar in cvars) {
					bld.Append("reg ");
					bld.Append(cvar.print_line());
					bld.Append(";");
			    }
				// Outside the editor all cvars go to the server (the emulator for a guest) as one
				// semicolon-joined reg string.
				Loader.me.server_query(C.SERVER_QUERY.PREF, new string[2] {"key","value"}, new string[2] {"cvars",bld.ToString()});
			}
			else echo("*** impossible -- loader not initialized");
		}
	}
	
	/// <summary>
	/// Disabled commands are hidden from help and hints, and they print an error instead of
	/// running.
	/// </summary>
	public void enable_module(string name, bool enable) {
		foreach(cmd_t cmd in commands) {
			if (name.Equals(cmd.get_module())) {
				cmd.enabled = enable;
			}
		}
	}
	
	int show_fps;

	/// <summary>
	/// Each semicolon-separated piece is handled separately. Without a colon, the current module is
	/// prefixed; a leading colon forces a plain name; "name:" switches module; ":" alone clears it.
	/// With module "net" set, "clear" becomes "net:clear", which is not found, so lookup falls back
	/// to the plain "clear".
	/// </summary>
	void execute_strings(string the_line, bool display_and_history=false) {
		string[] smc = M.split_string_w_semicolons(the_line);
		for(int semicolon_cmd = 0; semicolon_cmd < smc.Length; semicolon_cmd++) {
		string line = smc[semicolon_cmd];
		bool module_used = false;
		int ind = line.IndexOf(':');
		if (ind < 0 && curr_module != string.Empty) {
			line = curr_module + ":" + line;
			module_used = true;
		}
		else if (ind == 0 && line.Length > 1) {
			line = line.Substring(1);
		}
		
		if (display_and_history) display.Add(line);
			
		string[] ll = M.split_string_w_quotes(line);
		string hist_copy = line;
		// A lone colon stays intact because the strip above needs a longer line, so it reaches
		// this reset.
		if (ll[0]==":") { //point
			curr_module = string.Empty;
		}
		else if (ll[0].IndexOf(':') == ll[0].Length-1) { //module change
			string module = ll[0].Substring(0, ll[0].Length-1);
			if (modules.BinarySearch(module) < 0) {
				echo("*** module "+module+" not found");
			}
			else {
				curr_module = module;
			}
		}
		else {
			cmd_t c = new cmd_t(ll[0]);
			int k = commands.BinarySearch(c);
			if (module_used && k < 0) {
				int ind2 = ll[0].IndexOf(':');
				string cmd_name = ll[0].Substring(ind2+1);
				k = commands.BinarySearch(new cmd_t(cmd_name));
			}
			if (k >= 0) {
				cmd_t cmd = commands[k];
				if (cmd.enabled) {
					cmd.notifier.handle_con_cmd(cmd.id, ll);
				}
				else {
					echo("*** command '"+ll[0]+"' disabled");
				}
				// History stores the resolved name, so recalling a fallback command replays
				// "clear", not "net:clear".
				hist_copy = cmd.command;
				for (int j = 1; j < ll.Length; j++) hist_copy += " "+ll[j];
			}
			else {
				echo("*** command '"+ll[0]+"' not found");
			}
		}
		
		if (display_and_history) history.Add(hist_copy);
		}
	}

	public void exec_text(string text) {
		string[] ss_arr = text.Split(new Char [] {'\n','\r'}, StringSplitOptions.RemoveEmptyEntries);
						
		// This is a depth counter rather than a flag, so an exec inside a bat keeps REG and SET
		// quiet until the outermost bat ends.
		executing_bat++;
		foreach(string _s in ss_arr) {
			execute_strings(_s);
		}
		executing_bat--;
	}
	
	public void exec_bat(string file_name) {
		TextAsset ta = (TextAsset)Resources.Load("console/"+file_name, typeof(TextAsset));
		if (ta == null) {
			echo("*** bat file not found: "+file_name);
			Debug.LogWarning("*** bat file not found: "+file_name);
			return;
		}
		exec_text(ta.text);
	}
	
	/// <summary>
	/// For "set &lt;prefix&gt;", the hint completes the first cvar in sorted order whose name
	/// starts with the prefix; any other command that already has arguments gets no hint. Otherwise
	/// the first enabled command starting with s wins, and plain input skips module-qualified
	/// commands. With split set, only the part after the colon is returned.
	/// </summary>
	string search_hint(string s, bool split) {
		int ind = s.IndexOf(' ');
		if (ind >= 0) {
			string first = s.Substring(0, ind);
			if (first == "set") {
				string rest_s = s.Substring(ind+1).Trim();
				if (rest_s == string.Empty) return string.Empty;
				cvar_t cv = find_cvar_by_prefix(rest_s);
				if (cv == null) return string.Empty;
				return "set "+cv.get_name();
			}
			return string.Empty;
		}
		
		string backup = string.Empty;
		bool contains_module_separator = s.IndexOf(':') > 0;
		foreach (cmd_t cmd in commands) {
			if (!cmd.enabled) continue;
			if (!contains_module_separator && cmd.command.IndexOf(':')>0) continue;
			if (cmd.command.IndexOf(s)==0) {
				if (split) {
					int i = cmd.command.IndexOf(':');
					return (i>=0) ? cmd.command.Substring(i+1) : cmd.command;
				}
				else
				return cmd.command;
			}
		}
		return backup;
	}
	
	bool module_has_enabled_commands(string m) {
		m += ":";
		foreach (cmd_t cmd in commands) {
			if (!cmd.enabled) continue;
			if (cmd.command.Contains(m)) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Tries, in order: the current module's commands, then plain input, then module names. Text
	/// ending in ':' goes straight to module names, and a module only qualifies if it has an
	/// enabled command.
	/// </summary>
	void update_hint() {
		hint = string.Empty;
		if (line == string.Empty) return;
		if (line[line.Length-1] != ':') {
			bool line_has_module_named = line.IndexOf(':') >= 0;
			if (!line_has_module_named && curr_module != string.Empty) {
				hint = search_hint(curr_module+":"+line, true);
				if (hint != string.Empty) return;
			}
			hint = search_hint(line, !line_has_module_named);
			if (hint != string.Empty) return;
		}
		
		foreach (string m in modules) {
			if (!module_has_enabled_commands(m)) continue;
			if (m.IndexOf(line)==0) {
				hint = m+":";
				return;
			}
		}
	}
	
	/// <summary>
	/// Return, backquote, history, paging and Ctrl/Cmd+F are handled whether or not the console is
	/// visible; only text editing needs it open.
	/// </summary>
	void update_p() {
		fps_counter.update();
		if (visible) {
			float t = Time.timeSinceLevelLoad;
			// Holding Backspace deletes one character every 100 ms, and the 11th deletion in a row
			// clears the line. A frame without Backspace, Escape or Tab resets the count.
			if (Input.GetKey(KeyCode.Backspace)) {
				if (line.Length > 0 && t - last_remove > 0.100f) {
					line = line.Substring(0, line.Length-1);
					last_remove = t;
					num_removes++;
					if (num_removes > 10) line = string.Empty;
					update_hint();
				}
		    }
			else if (Input.GetKeyDown(KeyCode.Escape)) { 
				line = string.Empty; 
				update_hint();
				history_pos = -1;
			}
			else if (Input.GetKeyDown(KeyCode.Tab)) {
				if (hint != string.Empty) {
					line = hint;
					if (line[line.Length-1] != ':') line = line + " ";
					update_hint();
				}
			}
			else num_removes = 0;

		}
		if (Input.GetKeyDown(KeyCode.Return) && line != string.Empty) {
			execute_strings(line, true);
			history_pos = -1;
			display_offset = 0;
			
			line = string.Empty;
			update_hint();
		}
		else if (Input.GetKeyDown(KeyCode.BackQuote) && !locked) visible = !visible;
		else if (Input.GetKeyDown(KeyCode.UpArrow)) {
			if (history.Count > 0) {
				history_pos--;
				if (history_pos < 0) history_pos = history.Count-1;
				line = history[history_pos];
			}
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow)) {
			if (history.Count > 0) {
				history_pos++;
				if (history_pos >= history.Count) history_pos = 0;
				line = history[history_pos];
			}
		}
				
		else if (Input.GetKeyDown(KeyCode.PageUp))   { page_up(); }
		else if (Input.GetKeyDown(KeyCode.PageDown)) { page_down(); }
		
		// The hit zones match the arrows drawn in render_p: the top arrow near y 0-12 and the
		// bottom arrow just above con_h.
		int con_h = get_con_h();
		int num_lines = con_h / lh;

		if (display.Count > num_lines) {
			float rx = Screen.width - 10 - 2;
			float xx = Screen.width - 2 + 2;
			
			Vector3 pos = M.mouse_pos();
			if (Input.GetMouseButtonDown(0) && M.INSIDE(pos.x, rx, xx)) {
				if (M.INSIDE(pos.y, 0, 12)) page_up();
				else if (M.INSIDE(pos.y, con_h - 10 - 2, con_h - 2 + 2)) page_down();
			}
		}

		if (Input.GetKeyDown(KeyCode.F)) {
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
				Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)
				) {
				// A notifier can veto the Ctrl/Cmd+F toggle; with no notifier the toggle always
				// happens.
				if (HUD.me.notifier == null || HUD.me.notifier.can_toggle_fullscreen()) {
					toggle_fullscreen();
				}
			}
		}
	}
	
	/// <summary>
	/// display_offset counts lines scrolled back from the newest one. A page is num_lines-2,
	/// leaving two lines of overlap; 33 rows give a step of 31.
	/// </summary>
	void page_up() {
		int con_h = get_con_h();
		int num_lines = con_h / lh;
		if (display_offset < display.Count - num_lines) {
			display_offset += num_lines - 2;
			M.CLAMP_HI(ref display_offset, display.Count-1);
		}
	}
	
	void page_down() {
       	int con_h = get_con_h();
		int num_lines = con_h / lh;
		if (display_offset > 0) {
			display_offset -= num_lines - 2;
			M.CLAMP_LO(ref display_offset, 0);
		}
	}
	
	/// <summary>
	/// Typed characters arrive here as OnGUI KeyDown events with keyCode 0. Newline, tab and
	/// backquote are dropped because they are handled as keys.
	/// </summary>
	void render_p() {
		
		if (show_fps > 0) {
			HUD.me.draw_string(Screen.width - 70, 2, fps_counter.fps_str, C.me.yellow_100, HUD.HUDF_SHADOW | HUD.HUDF_BOLD);
		}
		
		if (!visible) return;
		
		if (Event.current.type == EventType.KeyDown && Event.current.keyCode == 0) {
			char ch = Event.current.character;
			int ci = ch;
			if (ci > 0 && (ch != '\n' && ch != '\r' && ch != '`' && ch != '\t')) {
				line = line+ch;
				update_hint();
			}
		}
		
		int con_h = get_con_h();
		int num_lines = con_h / lh;
		// Rounds the height down to whole rows: 600 becomes 33*18 = 594.
		con_h = num_lines*lh;
		
		HUD.me.draw_rect(0, 0, Screen.width, con_h, new Color(0.25f,0,0,0.7f));
		HUD.me.draw_rect(0, con_h, Screen.width, lh, new Color(0.5f,0,0,0.9f));

		// Toggles the cursor underscore every 0.35 s.
		float t = Time.timeSinceLevelLoad;
		if (t - last_underline > 0.350f) {
			last_underline = t;
			show_underline = !show_underline;
		}
		
		string bottom = curr_module + ">" + (show_underline ? line+"_" : line);

		// The hint is drawn at half alpha in the same place as the typed line, so the completion
		// shows past the typed text.
		if (hint != string.Empty) {
			HUD.me.draw_string(0, con_h+1, curr_module + ">" + hint,  new Color(1,1,0,0.5f));
		}
		HUD.me.draw_string(0, con_h+1, bottom,  new Color(1,1,0,1.0f));
		
		if (cmdline_info != string.Empty) {
			Rect r = new Rect(0, con_h+1, Screen.width, lh);
			HUD.me.draw_string(r, cmdline_info,  new Color(1,1,0,0.5f), HUD.HUDF_RIGHT, false);
		}
		
		// Lines are drawn upward from just above the input strip, starting display_offset lines
		// back from the newest.
		int ind = display.Count-1 - display_offset;
		int count = 0;
		int yy = con_h - lh;
		while (ind >= 0 && count < num_lines) {
			HUD.me.draw_string(0, yy+1, display[ind],  new Color(1,1,0,0.75f));
			ind--;
			count++;
			yy-=lh;
		}
		
		if (display.Count > num_lines) { //draw slider
			float track_h = con_h - 26;
			// Thumb height is the visible share of the track; offset counts from the bottom, so
			// position is measured from the top as thumb_y.
			float thumb_h = track_h*num_lines/display.Count;
			float thumb_offset = track_h*display_offset/display.Count;
			float thumb_y = track_h - thumb_h - thumb_offset;
			M.CLAMP_LO(ref thumb_y, 0);
			
			// For con_h 594 the track is 568, and adding (594-568)/2 = 13 places it between the
			// arrows. With 66 lines and 33 rows, the thumb is 284 pixels tall.
			HUD.me.draw_rect(Screen.width-9, thumb_y + (con_h-track_h)/2, 6, thumb_h, C.me.white_50);
			
			float rx = Screen.width - 10;
			float xx = Screen.width - 2;
			float mxf = (rx+xx)/2;
			
			HUD.me.draw_triangle(rx,10, mxf,2, xx,10, C.me.white_50);
			HUD.me.draw_triangle(rx,con_h-10, mxf,con_h-2, xx,con_h-10, C.me.white_50);
		}
		
		if (cv_win_w.get_int() > 0 && cv_win_h.get_int() > 0) {
			HUD.me.draw_rect(cv_win_w.get_int(), 0, 2, Screen.height, Color.yellow);
			HUD.me.draw_rect(0, cv_win_h.get_int(), Screen.width, 2, Color.yellow);
		}
	}
	
	int history_pos = -1;
	
	/// <summary>
	/// A duplicate name returns silently. Empty parts are discarded, so "a::b" counts as two parts
	/// and is accepted, while "a:b:c" is rejected.
	/// </summary>
	void register_cmd_p(string command, Notifier notifier, C.CC id) {
		
		cmd_t cmd2reg = new cmd_t(command, notifier, id);

		if (commands.BinarySearch(cmd2reg) >= 0) return;
		
		string[] ss = command.Split(new Char [] {':'}, StringSplitOptions.RemoveEmptyEntries);
		if (ss.Length > 2) {
	
			Debug.LogError("invalid command: ["+command+"] ::"+ss.Length);
			return;
		}
		
		// Re-sorting after each add keeps every BinarySearch on commands valid.
		commands.Add(cmd2reg);
		commands.Sort();
		
		if (ss.Length > 1) {
			if (modules.BinarySearch(ss[0]) < 0) { //no such module earlier
				modules.Add(ss[0]);
				modules.Sort();
			}
		}
	}
	
	/// <summary>
	/// Returns the first match in sorted order, which the set hint then completes.
	/// </summary>
	cvar_t find_cvar_by_prefix(string pref) {
		foreach (var cv in cvars) {
			if (cv.get_name().IndexOf(pref)==0) return cv;
		}
		return null;
	}
	
	cvar_t find_cvar_p(string name) {
		cvar_t cv = new cvar_t(name);
		int v = cvars.BinarySearch(cv);
		if (v >= 0) {
			return cvars[v];
		}
		
		return null;
	}
	
	cvar_t find_cvar_by_temp_ind(int temp_ind) {
		foreach (var cv in cvars) {
			if (cv.temp_ind == temp_ind)
				return cv;
		}
		
		return null;
	}
	
	/// <summary>
	/// An existing cvar keeps its value, and def_value only seeds a new one. A type mismatch is
	/// echoed, but the existing cvar is still returned.
	/// </summary>
	cvar_t get_cvar_p(string name, CVAR_TYPE t, string def_value) {
		cvar_t cv = new cvar_t(name, t, def_value);
		
		int v = cvars.BinarySearch(cv);
		if (v >= 0) { //exists
			cvar_t cv2 = cvars[v];
			if (cv2.get_type() != t) {
				echo("*** cvar '"+name+"' type conflict: "+cv2.get_type()+" <-> "+t);
			}
			cvar_was_created = false;
			return cv2;
		}
		
		cvars.Add(cv);
		cvars.Sort();
		cvar_was_created = true;
		return cv;
		
	}
	/// <summary>
	/// Set by each get_cvar_p call and read by REG right afterwards to decide whether the value
	/// still needs set_value.
	/// </summary>
	bool cvar_was_created;
	
	string line;
	float last_remove;
	float last_underline;
	bool show_underline = true;
	int num_removes;
	int display_offset;
	
	int executing_bat;
	
	public string log_file_name;
	
	cvar_t cv_win_w;
	cvar_t cv_win_h;
	
	public Console() {
		fps_counter = new fps_counter_t();
		cvars = new List<cvar_t>();
		commands = new List<cmd_t>();
		display = new List<string>();
		history = new List<string>();
		modules = new List<string>();
		
		visible = false;
		line = string.Empty;
		last_remove = 0;
		last_underline = 0;
		show_underline = true;
		num_removes = 0;

		curr_module = string.Empty;
		hint = string.Empty;
		
		register_cmd_p("?", this, C.CC.HELP);
		register_cmd_p("??", this, C.CC.HELP2);
		register_cmd_p("clear", this, C.CC.CLEAR);
		register_cmd_p("modules", this, C.CC.MODULES);
		register_cmd_p("reg", this, C.CC.REG);
		register_cmd_p("set", this, C.CC.SET);
		register_cmd_p("cvars", this, C.CC.CVARS);
		register_cmd_p("exec", this, C.CC.EXEC);
		register_cmd_p("echo", this, C.CC.ECHO);
		register_cmd_p("alias", this, C.CC.ALIAS);
		register_cmd_p("lang", this, C.CC.LANG);
		register_cmd_p("window", this, C.CC.WINDOW);
		register_cmd_p("save_log", this, C.CC.SAVE_LOG);
		register_cmd_p("fullscreen", this, C.CC.FULLSCREEN);
		register_cmd_p("show_fps", this, C.CC.SHOW_FPS);
		register_cmd_p("input", this, C.CC.INPUT);
		
		// These are created before the bat runs, so a "reg win_w" line there updates this same
		// cvar instead of adding a second one.
		cv_win_w = get_cvar_p("win_w", CVAR_TYPE.INT, "-1");
		cv_win_h = get_cvar_p("win_h", CVAR_TYPE.INT, "-1");
		
		show_fps = PlayerPrefs.GetInt("show_fps");

		log_file_name = Application.dataPath + "/log.txt";
		// Clears the log left by save_log in earlier runs, except on the web player.
		if (!Application.isWebPlayer) File.Delete(log_file_name);
		
		exec_bat("cvars");
	}
}

public struct ia_row_entry_t {
	public hud_img_array_t IA;
	public int n;
	public Color color;
	public float scale;
	
	public void init(hud_img_array_t _IA, int _n, Color _color, float _scale) {
		IA = _IA; n = _n; color = _color; scale = _scale;
	}
	
	/// <summary>
	/// Width of image n in the array, scaled and truncated to an int.
	/// </summary>
	public int get_width() { return (int)(IA.get_rect(n).W * scale); }
}

public class formatter_t {
	public formatter_t() {
	}

	/// <summary>
	/// Virtual hook that lets a subclass change one table cell's flags and colour; the base version
	/// leaves both unchanged.
	/// </summary>
	public virtual void override_column(int table, int column, ref uint flags, ref uint color) {
	}
}

/*
 * Runs developer-console commands. handle_con_cmd takes a command id and the split command line. A
 * loader-state check comes first, then one switch case runs. Each case prints diagnostics, edits
 * PlayerPrefs or local flags, pushes a loader state, or calls server_query with two parallel
 * arrays of keys and values. Most account and promo cases push a loader state next to their query.
 * The BUNDLE case starts the dump_asset_content coroutine, the quiz helpers compare a stored
 * timestamp against a configured interval, and initiate_purchase sends a purchase id either to SN
 * or to start_2co_purchase.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
public partial class Loader : MonoBehaviour {
#region GENERICS & INIT
	/// <summary>
	/// Arguments start at ll[1] and each case reads them by that offset; ll[0] is never read here.
	/// Cases that show a syntax line check ll.Length before indexing.
	/// </summary>
	public void handle_con_cmd(C.CC id,string[]ll) {
		Console.echo(id.ToString ());
		// Outside GRID and GRID_MODEL only the ids listed here get through; every other command is
		// refused before the switch. A new command that must work in other loader states has to be
		// added to this list.
		if(loader_state!=LS.GRID && loader_state!=LS.GRID_MODEL &&
			id!=C.CC.CLEARPREFS && id!=C.CC.DBG_FINISH && id!=C.CC.INFO && id!=C.CC.DBG_ENUM_OBJECTS &&
			id!=C.CC.UNLOAD_ADDITIVE && id!=C.CC.RELOAD && id!=C.CC.SCREENSHOT && id!=C.CC.SN_SIGNUP &&
			id!=C.CC.URL_TASK_WALL && id!=C.CC.URL_TASK_LINK && id!=C.CC.URL_TASK_GROUP && id!=C.CC.URL_TASK_FRIENDS) {
			Console.echo("*** command available in GRID or GRID_MODEL state"); return;
		}
		// The current selection is looked up once for all cases. It can be null, which is why the
		// model cases check info before they use it.
		info_t info = find_info_by_order(spidergrid_selected);
		string unauth = "*** you are not authorized to invoke this command";
		switch(id) {
		case C.CC.CLEARPREFS:
			PlayerPrefs.DeleteAll ();
			break;
		case C.CC.MODELS:
			foreach(var k in categories) {
				Console.echo("Category '" + k.name + "' (" + k.count()
					+ " members): ");
				foreach(var m in k.members)
					Console.echo("  " + m.identifier);
			}
			break;
		case C.CC.MODEL_INFO:
			// An identifier argument overrides the current selection; with no argument the
			// selected model's info is dumped.
			var info2 = ll.Length > 1 ? find_info_by_identifier(ll[1]) : info;
			if (info2 == null)
				Console.echo("*** no info defined");
			else
				info2.dump_info();
			break;
		case C.CC.SN_SIGNUP:
            Console.echo("C.CC.SN_SIGNUP");
            SN.handle_sign_up_btn(0);
            Console.echo("called");
			break;
		case C.CC.INFO:
			Console.echo("Engine version: " + get_version());
			Console.echo("Session: " + session);
			Console.echo("Loader state: " + loader_state);
			Console.echo("Application:");
			Console.echo("  Data path: " + Application.dataPath);
			Console.echo("  Runtime platform: " + Application.platform);
			Console.echo("  Is editor: " + Application.isEditor);
			Console.echo("  Is Web player: " + Application.isWebPlayer);
			Console.echo("  Absolute URL: " + Application.absoluteURL);
			Console.echo("  Unity Version: " + Application.unityVersion);
			Console.echo("  Genuine: " + Application.genuine);
			Console.echo("  Genuine Check: " + Application.genuineCheckAvailable);
			Console.echo("  Web security: " + Application.webSecurityEnabled);
			Console.echo("System Info:");
			Console.echo("  operatingSystem: " + SystemInfo.operatingSystem);
			Console.echo("  processorType: " + SystemInfo.processorType);
			Console.echo("  processorCount: " + SystemInfo.processorCount);
			Console.echo("  systemMemorySize: " + SystemInfo.systemMemorySize);
			Console.echo("  graphicsMemorySize: "
				+ SystemInfo.graphicsMemorySize);
			Console.echo("  graphicsDeviceName: "
				+ SystemInfo.graphicsDeviceName);
			Console.echo("  graphicsDeviceVendor: "
				+ SystemInfo.graphicsDeviceVendor);
			Console.echo("  graphicsDeviceID: "
				+ SystemInfo.graphicsDeviceID);
			Console.echo("  graphicsDeviceVendorID: "
				+ SystemInfo.graphicsDeviceVendorID);
			Console.echo("  graphicsDeviceVersion: "
				+ SystemInfo.graphicsDeviceVersion);
			Console.echo("  graphicsShaderLevel: "
				+ SystemInfo.graphicsShaderLevel);
			Console.echo("  supportsShadows: "
				+ SystemInfo.supportsShadows);
			Console.echo("  supportsRenderTextures: "
				+ SystemInfo.supportsRenderTextures);
			Console.echo("  supportsImageEffects: "
				+ SystemInfo.supportsImageEffects);
			Console.echo("  supportsComputeShaders: "
				+ SystemInfo.supportsComputeShaders);
			Console.echo("  supportedRenderTargetCount: "
				+ SystemInfo.supportedRenderTargetCount);
			Console.echo("  deviceUniqueIdentifier: "
				+ SystemInfo.deviceUniqueIdentifier);
			Console.echo("  deviceName: " + SystemInfo.deviceName);
			Console.echo("  deviceModel: " + SystemInfo.deviceModel);
			Console.echo("  supportsAccelerometer: "
				+ SystemInfo.supportsAccelerometer);
			Console.echo("  supportsGyroscope: "
				+ SystemInfo.supportsGyroscope);
			Console.echo("  supportsLocationService: "
				+ SystemInfo.supportsLocationService);
			Console.echo("  supportsVibration: "
				+ SystemInfo.supportsVibration);
			Console.echo("  deviceType: " + SystemInfo.deviceType);
			Console.echo("  maxTextureSize: " + SystemInfo.maxTextureSize);
			break;
		case C.CC.DBG_ENABLE_ALL:
			// Both debug toggles flip a flag and rebuild sphere-grid visibility so the change
			// shows at once. Without the is_debug flag they only print the refusal.
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			debug_enable_all = !debug_enable_all;
			build_spheregrid_visibility();
			break;
		case C.CC.DBG_SHOW_ALL:
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			debug_show_all = !debug_show_all;
			build_spheregrid_visibility();
			break;
		case C.CC.UNLOAD_ADDITIVE:
			unload_additive();
			break;
		case C.CC.LOGOUT:
			// Logout is refused whenever SN is set. Otherwise the console is hidden and the
			// session is destroyed with LOGIN_BOX passed as the state.
			if(SN!=null) { Console.echo("*** not supported in " + SN.id.ToUpper()); break; }
			Console.hide();
			destroy_session(LS.LOGIN_BOX, true); break;
		case C.CC.RELOAD:
			if(ll.Length<2) {
				Console.echo("*** syntax: reload {1|2|3}");
			} else {
				// Each mode evaluates a different page-reload expression in the hosting page
				// through Application.ExternalEval; any other argument only prints the error.
				if (ll[1] == "1")
					Application.ExternalEval ("window.location.reload(true)");
				else if (ll[1] == "2")
					Application.ExternalEval ("history.go(0)");
				else if (ll[1] == "3")
					Application.ExternalEval ("window.location.href=window.location.href");
				else
					Console.echo("*** unsupported mode: " + ll[1]);
			}
			break;
		case C.CC.DBG_RESET_QUIZZ:
			server_query(C.SERVER_QUERY.DEBUG_RESET_QUIZZ, null, null);
			break;
		case C.CC.DBG_BOOSTER:
			// A bare command with no argument sends enable=1.
			var enable = ll.Length>1 ? ll[1] : "1";
			server_query(C.SERVER_QUERY.DEBUG_BOOSTER, new[]{"enable"}, new[]{enable});
			break;
		case C.CC.PROMO:
			if (ll.Length < 2) Console.echo ("*** syntax: promo <promo-code>");
			else {
				// The loader moves into GET_PROMO before the promo query is sent.
				push_state(LS.GET_PROMO, string.Empty);
				server_query(C.SERVER_QUERY.PROMO,
					new[]{"code"},
					new[]{ll[1]});
			} break;
		case C.CC.DBG_VK_POST:
			if(SN==null) { Console.echo("*** available in vk only"); }
			else if(ll.Length < 2) { Console.echo("*** syntax: vk_post <message>"); }
			else {
				// Fullscreen is switched off before the call goes out through SN.post; the
				// external-call and URL-task cases do the same.
				Console.me.set_fullscreen(false);
				SN.post (ll[1]);
			} break;
		case C.CC.DBG_QUERY_TEST:
			if (ll.Length >= 2) {
				// Only "1" or a case-insensitive "on" enables test mode, and any other argument
				// turns it off. With no argument the current value is just printed.
				M.me.query_test_mode = (ll[1] == "1" || ll[1].ToLower() == "on");
			}
			Console.echo("query test: " + (M.me.query_test_mode ? "On" : "Off"));
			break;
		case C.CC.DBG_EXTERNAL_CALL:
			if(ll.Length<2) { Console.echo("*** syntax: external_call <function> <param>"); }
			else {
				Console.me.set_fullscreen(false);
				// A third token is passed as the single parameter; tokens after ll[2] are ignored.
				if (ll.Length > 2)
					Application.ExternalCall (ll [1], ll[2]);
				else
					Application.ExternalCall (ll [1]);
			}
			break;
		case C.CC.DBG_ALL_ACHS:
			if(!is_debug.get_bool()) { Console.echo(unauth); }
			else if(info==null) { Console.echo("*** no model selected"); }
			else {
				Console.echo("DEBUG_ALL_ACHS model '" + info.identifier
					+"' (" + info.reg_order + ")..");
				Console.echo("  contacting server..");
				server_query(C.SERVER_QUERY.DEBUG_ALL_ACHS,
					new[]{"model"},
					new string[]{info.reg_order.ToString()});
			}
			break;
		case C.CC.DBG_UNLOCK:
			if(!is_debug.get_bool()) { Console.echo(unauth); }
			else {
				// _info starts as the grid selection. A numeric argument replaces it by reg order,
				// and any other argument replaces it by key lookup in infos. Either lookup that
				// fails leaves the switch early.
				info_t _info = info;

				if (ll.Length > 1) {
					int sch;
					if (int.TryParse (ll [1], out sch)) {
						Console.echo ("  by order: " + sch);
						_info = find_info_by_order (sch);
						if (_info == null) { Console.echo ("*** info not found"); break; }
					} else {
						Console.echo ("  by identifier: " + ll [1]);
						if (!infos.TryGetValue (ll [1], out _info))
							{ Console.echo ("*** info not found"); break; }
					}
				} else if (info == null)
					{ Console.echo ("*** no model selected"); break; }

				// This works as a toggle: a model that is_purchased reports as owned is locked,
				// otherwise it is unlocked. For example, a purchased model with reg_order 7 sends
				// DEBUG_LOCK with model=7.
				C.SERVER_QUERY q =
					is_purchased(_info.reg_order, false)
						? C.SERVER_QUERY.DEBUG_LOCK
						: C.SERVER_QUERY.DEBUG_UNLOCK;
				Console.echo(q+" model '" + _info.identifier
					+"' (" + _info.reg_order + ")..");
				Console.echo("  contacting server..");
				server_query(q,
					new[]{"model"},
					new string[]{_info.reg_order.ToString()});
			} break;
		case C.CC.DBG_POINTS:
		case C.CC.DBG_CREDITS:
			if(!is_debug.get_bool()) { Console.echo(unauth); }
			else {
				// Points and credits share this body; only the query kind differs, and neither
				// query sends parameters.
				var x = id==C.CC.DBG_POINTS
					? C.SERVER_QUERY.DEBUG_GIVE_POINTS
					: C.SERVER_QUERY.DEBUG_GIVE_CREDITS;
				Console.echo("contacting server..");
				server_query(x, null, null);
			} break;
		case C.CC.DBG_PREFS_ACC:
			if(!is_debug.get_bool()) { Console.echo(unauth); }
			else if(ll.Length<2) { Console.echo("*** email or id must be specified"); }
			else { server_query(C.SERVER_QUERY.PREFS_ACC, new[]{"other_email"}, new[]{ll[1]}); }
			break;
		case C.CC.DBG_CLEAR_PREF:
			if(!is_debug.get_bool()) { Console.echo(unauth); }
			else if(ll.Length<2) { Console.echo("*** key name must be specified"); }
			else { server_query(C.SERVER_QUERY.CLEAR_PREF, new[]{"key"}, new[]{ll[1]}); }
			break;
		case C.CC.DBG_SET_PREF_I:
		{
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			// With a value given, the key is written first. In every case the stored value is
			// echoed, so a key with no value just reads it back.
			if(ll.Length >= 3) {
				int tmp;
				if (!int.TryParse(ll[2], out tmp)) {
					Console.echo("*** failed to parse int " + ll[2]); break;
				}
				PlayerPrefs.SetInt(ll[1], tmp);
			}
			Console.echo(ll[1] + " = " + PlayerPrefs.GetInt(ll[1]));
			break;
		}
		case C.CC.DBG_SET_PREF_F:
		{
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			// Same flow as the int case: a value that fails to parse leaves the stored value
			// unchanged and skips the echo.
			if(ll.Length >= 3) {
				float tmp;
				if (!float.TryParse(ll[2], out tmp)) {
					Console.echo("*** failed to parse int " + ll[2]); break;
				}
				PlayerPrefs.SetFloat(ll[1], tmp);
			}
			Console.echo(ll[1] + " = " + PlayerPrefs.GetFloat(ll[1]));
			break;
		}
		case C.CC.DBG_SET_PREF_S:
		{
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			if(ll.Length >= 3)
				PlayerPrefs.SetString(ll[1], ll[2]);
			Console.echo(ll[1] + " = " + PlayerPrefs.GetString(ll[1]));
			break;
		}
		case C.CC.DBG_MODEL_PREFIX:
			// With no argument the prefix is cleared to an empty string.
			model_prefix = ll.Length > 1 ? ll[1] : string.Empty;
			Console.echo("model prefix set to '" + model_prefix + "'");
			break;
		case C.CC.DBG_ENUM_OBJECTS:
		{
			// Unity's FindObjectsOfType lists active GameObjects. For each one, Array.IndexOf
			// reports its position in g_main_objs, or -1 when it is not in that array.
			GameObject[] objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
			Console.echo("LoadedLevel = " + Application.loadedLevel);
			Console.echo("LoadedLevelName = " + Application.loadedLevelName);
			Console.echo(objs.Length + " game objects found");
			int i = 1;
			foreach (GameObject g in objs)
			{
				Console.echo(i + ": '" + g.name
					+ "' type=" + g.GetType() + " tag=" + g.tag
					+ " index_in_main=" + System.Array.IndexOf(g_main_objs, g));
				i++;
			}
			break;
		}
		case C.CC.DBG_DEMO:
		{
			// A spidergrid_selected value below zero means no model is selected.
			if (spidergrid_selected < 0) {
				Console.echo("*** select model first"); break;
			}
			if(ll.Length<2) { Console.echo("*** syntax: debug:demo {0|1}");
				Console.echo("1 -- with autofocus to calculate demo time");
				Console.echo("0 -- no autofocus to calculate super time"); } else
			{
				// The argument is stored in cv_autofocus (1 with autofocus, 0 without, as the
				// syntax text says). The console is then hidden and locked before the demo-mode
				// disasm starts for the selected identifier.
				cv_autofocus.set_value(ll[1]);
				Console.hide();
				Console.lock_console();
				start_disasm(C.H.AUTO_ID, info.identifier, Disasm.GAMEMODE.DEMO);
			}
			break;
		}
		case C.CC.DBG_FINISH:
		{
			if(!is_debug.get_bool()) { Console.echo(unauth); break; }
			// OPERATE mode is finished by marking every mark done, not through finish_disasm, and
			// it skips the DISASM state check below.
			if (Disasm.me == null)
				{ Console.echo("*** available in disasm state only"); break; }
			if (Disasm.me.g_mode == Disasm.GAMEMODE.OPERATE) {
				notify_all_marks_done(true);
				Console.hide();
				break;
			}
			if (loader_state != LS.DISASM)
				{ Console.echo("*** command available in the DISASM mode only"); break; }
			// Defaults apply position by position: time 123, 4 hints, 5 misses. For example,
			// "finish 60" gives time 60 with 4 hints and 5 misses, and "finish 60 2" gives 2 hints
			// and 5 misses.
			float time = 123;
			if (ll.Length > 1) { time = float.Parse(ll[1]); }

			int num_hints = 4;
			if (ll.Length > 2) { num_hints = int.Parse(ll[2]); }

			int num_misses = 5;
			if (ll.Length > 3) { num_misses = int.Parse(ll[3]); }

			Console.echo("finishing disasm with time=" + time + ", " +
				"num_hints=" + num_hints + ", num_misses=" + num_misses);
			finish_disasm(Disasm.me.g_mode, time, num_hints, num_misses, true);
			break;
		}
		case C.CC.DBG_PURCHASES:
		{
			dump_purchases();
			break;
		}
		case C.CC.SERVER_GET:
			break;
		case C.CC.EDIT_EDIT_MODE:
		{
			if(ll.Length >= 2) {
				// Any integer above zero turns edit mode on. Map borders are recomputed so they
				// match the new mode.
				edit_mode = int.Parse(ll[1])>0;
				calculate_map_borders();
			} else Console.echo("syntax: edit:edit_mode {0|1}");
			break;
		}
		case C.CC.BUNDLE:
		{
			Console.echo("command disabled");
			StartCoroutine(dump_asset_content(ll[1], int.Parse(ll[2])));
			break;
		}
		case C.CC.SERVER_CMD:
			if(!is_master.get_bool()) { Console.echo(unauth); }
			else if(ll.Length<=1) { Console.echo("*** command must be specified"); }
			else {
				// Arguments get positional key names. For example, ll = [cmd-word, "a", "b", "c"]
				// gives keys cmd, cmd_1, cmd_2 and values a, b, c, and the two arrays stay the
				// same length.
				string[] a = new string[ll.Length - 1], b = new string[ll.Length - 1];
				for (int i = 0; i < ll.Length - 1; i++) {
					a[i] = (i > 0) ? ("cmd_" + i) : "cmd";
					b[i] = ll [i + 1];
				}
				server_query(C.SERVER_QUERY.SERVER_CMD, a, b);
			}
			break;
		case C.CC.PRIV_INC_SHOOTING:
			// This case needs a selected model but no debug or master flag; it sends the
			// selection's reg order.
			if(info==null) { Console.echo("*** select model first"); }
			else { server_query(C.SERVER_QUERY.INC_SHOOTING,
				new[]{"model"}, new string[]{info.reg_order.ToString()}); }
			break;
		case C.CC.SERVER_SET_VER:
			if(!is_master.get_bool()) { Console.echo(unauth); }
			else { server_query(C.SERVER_QUERY.SERVER_SET_VER, null, null); }
			break;
		case C.CC.SERVER_INC_INFO:
		case C.CC.SERVER_INC_MODEL:
			// The identifier must already be known locally through find_info_by_identifier before
			// the query is sent; the query then carries the identifier text itself, not a reg
			// order.
			if(!is_master.get_bool()) { Console.echo(unauth); }
			else if(ll.Length<2) { Console.echo("*** identifier must be specified"); }
			else if(find_info_by_identifier(ll[1])==null) { Console.echo("*** identifier must be specified"); }
			else {
				var q = id==C.CC.SERVER_INC_INFO
					? C.SERVER_QUERY.SERVER_INC_INFO
					: C.SERVER_QUERY.SERVER_INC_MODEL;
				server_query(q, new[]{"model"}, new[]{ll[1]});
			} break;
		case C.CC.REFRESH_FRIENDS:
			refresh_friends(0);
			break;
		case C.CC.REBUILD_GRID:
			rebuild_grid();
			break;
		case C.CC.SCREENSHOT:
			Console.hide();
			// Console.hide runs first, and the screenshot is requested for the next frame number,
			// Time.frameCount+1.
			if(SN!=null) { SN.take_screenshot(Time.frameCount+1); }
			else { Console.echo("*** screenshots supported only for social networks ***"); }
			break;

		case C.CC.ACC_EDIT:
			push_state(LS.ACCESS_ACC, string.Empty);
			server_query(C.SERVER_QUERY.ACC_EDIT, null, null);
			break;
		case C.CC.ACC_RESET:
			// The literal argument "yes" acts as a confirmation; anything else only prints the
			// format. The loader moves to ACCESS_ACC before the query, as in each account case.
			if (ll.Length < 2 || ll [1] != "yes") { Console.echo ("format: acc:reset yes"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				server_query(C.SERVER_QUERY.ACC_RESET, null, null);
			}
			break;
		case C.CC.ACC_DELETE:
			if(SN!=null) { Console.echo("*** not supported in " + SN.id.ToUpper()); break; }
			if (ll.Length < 2 || ll [1] != "yes") { Console.echo ("format: acc:delete yes"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				server_query(C.SERVER_QUERY.ACC_DELETE, null, null);
			}
			break;
		case C.CC.ACC_PASSWORD:
			// The new value must be typed twice and both copies must match exactly; only ll[1] is
			// sent. The name and email cases below follow the same rule.
			if (ll.Length < 3 || ll [1] != ll [2]) { Console.echo ("format: acc:password <new password> <new password again>"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				server_query(C.SERVER_QUERY.ACC_PASSWORD, new[]{"new_password"}, new[]{ll[1]});
			}
			break;
		case C.CC.ACC_NAME:
			if (ll.Length < 3 || ll [1] != ll [2]) { Console.echo ("format: acc:name <new name> <new name again>"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				server_query(C.SERVER_QUERY.ACC_NAME, new[]{"new_name"}, new[]{ll[1]});
			}
			break;
		case C.CC.ACC_EMAIL:
			if (ll.Length < 3 || ll [1] != ll [2]) { Console.echo ("format: acc:email <new email> <new email again>"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				server_query(C.SERVER_QUERY.ACC_EMAIL, new[]{"new_email"}, new[]{ll[1]});
			}
			break;
		case C.CC.ACC_IMPORT:
			if (ll.Length < 3) { Console.echo ("format: acc:import <acc email> <acc password>"); } else {
				push_state(LS.ACCESS_ACC, string.Empty);
				// Another account's credentials go out under the keys email2 and password2, so
				// they are kept apart from the session's own login.
				server_query(C.SERVER_QUERY.ACC_IMPORT, new[]{"email2", "password2"}, new[]{ll[1], ll[2]});
			}
			break;

		// The URL task cases pass the state gate in any loader state.
		case C.CC.URL_TASK_WALL:
			Console.me.set_fullscreen(false);
			SN.post_about_game();
			break;
		case C.CC.URL_TASK_LINK:
			Console.me.set_fullscreen(false);
			SN.add_to_menu();
			break;
		case C.CC.URL_TASK_GROUP:
			open_url("http://vk.com/example_group");
			break;
		case C.CC.URL_TASK_FRIENDS:
			// Adding a friend is only a state push; no query is sent from here.
			push_state(LS.ADD_FRIEND, string.Empty);
			break;
		}
	}
	/// <summary>
	/// The coroutine waits for Caching.ready, then fetches the bundle at url with version ver from
	/// the cache or the network. The using block disposes the WWW when the coroutine ends, on the
	/// error path too.
	/// </summary>
	private IEnumerator dump_asset_content(string url, int ver) {
		while(!Caching.ready) yield return null;
		Console.echo("downloading bundle: " + url);
		// Start a download of the given URL
		using (WWW www = WWW.LoadFromCacheOrDownload(url, ver)){
			// Wait for download to complete
			yield return www;

			// Check if there was an error
			if (www.error != null) {
				Console.echo("WWW download had an error:" + www.error);
				yield break;
			}
			M.show_bundle_content(www.assetBundle);

			// Unload(true) also destroys the objects loaded from the bundle; it runs after
			// show_bundle_content has listed them.
			www.assetBundle.Unload(true);
		}
	}

#endregion
#region QUIZZ
	/// <summary>
	/// The finished flag is cleared before the start query is sent, and the loader moves to
	/// QUIZZ_START after the query goes out.
	/// </summary>
	private void send_start_quizz_query() {
		quizz_finished = false;
		server_query(C.SERVER_QUERY.QUIZZ_START, null, null);
		push_state(LS.QUIZZ_START, string.Empty);
	}
	private bool is_quizz_enabled() {
		// The elapsed world time is divided by 60 and compared strictly with quizz_interval. For
		// example, 1800 elapsed gives 30, which passes for an interval of 25 but not for an
		// interval of 30.
		double ct = M.me.world_time() - last_quizz;
		return (ct / 60) > quizz_interval.get_val();
	}
#endregion

	/// <summary>
	/// NEW_MODEL_BUY_LIFETIME is mapped to BUY_LIFETIME, so both are bought under one id. The id's
	/// enum name goes to SN.purchase after fullscreen is switched off, or to start_2co_purchase
	/// when SN is null.
	/// </summary>
	void initiate_purchase(C.H id) {
		Console.echo ("initiate_purchase ( " + id + " )");
		var _id = id;
		if (id == C.H.NEW_MODEL_BUY_LIFETIME) { _id = C.H.BUY_LIFETIME; }
		if (SN != null) { Console.me.set_fullscreen (false); SN.purchase (_id.ToString ()); }
		else {
			Console.echo ("executing 2co purchase " + _id);
			start_2co_purchase (_id.ToString ());
		}
	}
}

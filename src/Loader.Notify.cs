/*
 * Routes every notification the loader receives to the code that reacts to it: HUD input events,
 * event-queue codes, language changes and server replies. notify switches first on the message
 * kind and then, for most kinds, on the current loader state, the element id or the server query.
 * Server replies drive most of the work: the shared account data, quiz, tutorial and friends state
 * are updated, and screens change through push_state, pop_state and set_state. For many queries
 * the reply pops the waiting state that was pushed when the query was sent and then pushes the
 * result screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;


public partial class Loader : MonoBehaviour
{
	/// <summary>
	/// Returns 1 in only two cases: the login box asks to register, or a message box is asked
	/// whether it may close while a social login is pending. Every other path returns 0. nparam is
	/// cast to the payload type that each message kind expects, and param carries a button index,
	/// an element id or a choice, depending on the kind.
	/// </summary>
	public int notify(NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED, owner_t owner = null, int param = 0, notify_param_t nparam = null)
	{
		switch (notify_message)
		{
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.EVENT_QUEUE:
		//-------------------------------------------------------------------------------
			switch (notify_code)
			{
			// The value read from quizz_handler.num is passed on as the quiz outcome.
			case C.CODE.QUIZZ_FINISH:
				finish_quizz(quizz_handler.num.get_val());
				break;
			case C.CODE.QUIZZ_SOLUTION:
				{
					// Marks the modal button at quizz_offset as the right answer by giving it the
					// green renderer. If no button exists at that offset, nothing changes.
					hud_elem_t el = HUD.me.get_modal_btn(quizz_offset);
					if (el != null)
						el.hud_renderer = HUD.me.mb_green_buttons_renderer;
				} break;

			// Input is turned back on before the tutorial box opens so the player can press its
			// single continue button.
			case C.CODE.SHOW_TUTORIAL:
				HUD.me.input_enabled = true;
				// The message key is built from the stage number. For example, stage 4 gives
				// "mb_tutorial_4".
				HUD.me.message_box(tutorial_title(), "mb_tutorial_" + tutorial_stage, new string[] { "b_continue" }, 0);
				break;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.UNHANDLED_RETURN:
		//-------------------------------------------------------------------------------

			break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.UNHANDLED_ESCAPE:
		//-------------------------------------------------------------------------------
			switch (get_state())
			{
			// Escape acts as a button-up on the close button of the open screen, so it runs the
			// same close logic as the button. States not listed here ignore escape.
			case LS.MODEL_INFO:
				handle_hud_btn(C.H.MI_CLOSE, BTN_EVENT.UP);
				break;
			case LS.CATALOGUE:
				handle_hud_btn(C.H.CAT_CLOSE, BTN_EVENT.UP);
				break;
			case LS.HISCORES:
				handle_hud_btn(C.H.BTN_CLOSE_HISCORES, BTN_EVENT.UP);
				break;
			case LS.CHARTS:
				handle_hud_btn(C.H.BTN_CLOSE_CHARTS, BTN_EVENT.UP);
				break;
			}
			break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.LANGUAGE_CHANGED:
		//-------------------------------------------------------------------------------
			reload_localizables();
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.TEXT_FIELD_CHANGED:
		//-------------------------------------------------------------------------------
			switch ((C.H)param)
			{
			// The search list is rebuilt from the field's current text, and the cursor goes back
			// to the first line because the old index may point past the new list.
			case C.H.CAT_SEARCH_FIELD:
				cat_search_handler.set_list(build_sorted_infos_list(HUD.me.find_elem((C.H)param).label));
				cat_search_handler.cur_line = 0;
				break;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.LIST_DBL_CLICK:
		//-------------------------------------------------------------------------------
			switch ((C.H)param)
			{
			case C.H.CAT_SEARCH_LIST:
				// A double click closes the search modal and then behaves like pressing the
				// message box's first button (index 0).
				HUD.me.pop_curr_modal();
				handle_message_box(0);
				break;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_IAS_ROW_CLICK:
		//-------------------------------------------------------------------------------
			ias_row_param_t ias_param = (ias_row_param_t)nparam;
			// Only a missing payload is checked here. The row's element handler is then cast to
			// ias_row_handler_t so the element id can be read from it.
			if (ias_param == null) break;
			ias_row_handler_t ias_handler = (ias_row_handler_t)ias_param.el.handler;
			switch (ias_handler.el.id)
			{
			case C.H.MI_THUMBS:
				// Thumbnail rows select a photo by the clicked row index.
				mi_select_photo(ias_param.index);
				break;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_INPUT_BOX:
		//-------------------------------------------------------------------------------
			switch (loader_state)
			{
			case LS.ADD_FRIEND:
				// The input-box state is popped whatever the answer, and only param 0 sends the
				// request.
				pop_state();
				if (param == 0)
				{
					string_param_t str_param = (string_param_t)nparam;
					// ADDING_FRIEND is pushed before the query goes out. The ADD_FRIEND reply
					// further down pops it again.
					push_state(LS.ADDING_FRIEND, str_param.s);
					server_query(C.SERVER_QUERY.ADD_FRIEND, new string[] { "friend_name" }, new string[] { str_param.s });
				}
				break;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_NOTHING_PICKED_UP:
		//-------------------------------------------------------------------------------
			if (loader_state == LS.GRID || loader_state == LS.GRID_MODEL)
				if (scroll_movement < 2)
					select_model(-1, false, true, true);
			// A tap on empty space clears the selection in grid states, but only while
			// scroll_movement is below 2, so larger scroll movements keep the selection.
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_LOGIN_BOX:
		//-------------------------------------------------------------------------------
		{
			// The typed email is stored even when the player then chooses to register.
			login_param_t login_param = (login_param_t)nparam;
			name_or_email = login_param.email;
			switch (param)
			{
			// Choice 2 logs in without registering: the name is cleared and only the password from
			// the box is sent. Choice 0 is a normal login.
			case 0:case 2:
				unregistered = param == 2;
				if (unregistered) name_or_email = string.Empty;
				do_login(name_or_email, login_param.pass);
				break;
			case 1:
				// The two states are pushed in this order so that REGISTER ends up on top, with
				// REGISTER_PREVENT_LOGIN_BOX underneath it.
				push_state(LS.REGISTER_PREVENT_LOGIN_BOX, string.Empty);
				push_state(LS.REGISTER, string.Empty);
				return 1;
			}
		} break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_MESSAGE_BOX_CAN_CLOSE:
		//-------------------------------------------------------------------------------
			switch (loader_state)
			{
			// Returning 1 here tells the caller the box must stay open during a social login.
			case LS.WAITING_SOCIAL_LOGIN: return 1;
			}
			break;

		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.HUD_MESSAGE_BOX:
		//-------------------------------------------------------------------------------
			handle_message_box(param);
			break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.SERVER_REPLY_OK:
		//-------------------------------------------------------------------------------
		{
			// nparam must be a server_param_t for every server message. Any reply field that is
			// missing is read with its default value, such as 0 for "result".
			server_param_t sp = (server_param_t)nparam;
			HUD.me.hide_splash();
			int result = sp.get_int("result", 0);
			string errmsg = sp.get_string("errmsg");
			if (result != 0)
			{
				// A non-zero result is logged with a full dump before any handling. The reply
				// still goes on to the per-query code, which decides what a failure means.
				Console.echo("query " + sp.query + " failed with code " + result + " msg=" + errmsg);
				sp.dump();
			}

			// is_debug is updated from login replies before the debug check below, so the dump for
			// the login reply itself already follows the new flag.
			if (sp.query == C.SERVER_QUERY.LOGIN || sp.query == C.SERVER_QUERY.LOGIN_BY_CLIENT)
				is_debug.set_val(sp.get_int("debug", 0));

			// for debugging only (editor): detailed 
			if (Application.isEditor || is_debug.get_bool())
			{
				Console.echo("###### Server responce for " + sp.query + " result=" + result + " ######");
				sp.dump();
			}

			// handle result code

			switch (result)
			{
			// Code 1000 ends the session and skips all per-query handling. Code 1001 is only
			// logged, and also returns before the per-query switch.
			case 1000:
				Console.echo("*** Invalid session. Query = " + sp.query);
				destroy_session(LS.INVALID_SESSION, true);
				return 0;
			case 1001:
				Console.echo("*** Access denied: " + sp.query + ". Account must be marked as Debug");
				return 0;
			}

			// handle query type

			switch (sp.query)
			{
			case C.SERVER_QUERY.LOGIN:
			case C.SERVER_QUERY.LOGIN_BY_CLIENT:
				switch (result)
				{
				case 0:
					Console.echo("=== login reply received: " + sp.query + " ===");

					// The session id read here is kept for later queries.
					session = sp.get_uint("session");
		
					// Scale 2 is the value used for the player's own grid. SELECT_FRIEND switches
					// between 2 for the player and 4 for a friend.
					spidergrid_scale = 2;
					string server_ver = sp.get_string("ver");
					// When the client and server versions differ, both are shown, as "client
					// (server)".
					if (get_version() != server_ver)
						Console.me.set_cmdline_info(get_version() + " (" + server_ver + ")");
					else
						Console.me.set_cmdline_info(get_version());

					self_acc_info.parse(sp);
					is_debug.set_val(sp.get_int("debug", 0));
					is_master.set_val(sp.get_int("master", 0));
					re_enable_console_commands();

					prefs_overriden = sp.get_int("prefs_id", 0) != 0;

					get_achievements(sp);

					// The language is captured before the prefs are applied, so a language stored
					// in the player's prefs can be detected and applied.
					string old_lang = HUD.me.cv_lang.get_string();
					Console.echo("lang before prefs = " + old_lang);
					get_player_prefs(sp);
					string new_lang = HUD.me.cv_lang.get_string();
					Console.echo("prefs lang = " + new_lang);
					if (new_lang != old_lang && new_lang != "default")
					{
						Console.echo("language changed " + old_lang + " -> " + HUD.me.cv_lang.get_string());
						HUD.me.cv_lang.set_value("??");
						HUD.me.set_lang(new_lang, false, false);
						reload_localizables();
					}

					// The country code is lowercased before it is stored and compared.
					string ccode = sp.get_string("ccode").ToLower();
					HUD.me.ccode = ccode;
					// When the prefs still say "default", the language follows the country code,
					// with "ua" mapped to "ru". The earlier block is skipped in this case because
					// it excludes "default".
					if (new_lang == "default")
					{
						Console.echo("default lang by ccode " + ccode);
						if (ccode == "ua") ccode = "ru";
						HUD.me.set_lang(ccode, false, false);
						reload_localizables();
					}

					get_item_prices(sp.get_string("prices"));
					get_shop(sp.get_string("shop"));
					get_new_buttons(sp.get_string("new_buttons"));

					booster_duration = sp.get_int("booster_duration", 0);
					booster_ratio = sp.get_float("booster_ratio", 2);

					// special_prize stays null when the field cannot be parsed. The
					// SPECIAL_MISSION reply later sets it back to null.
					special_prize = M.parse_array<int>(sp.get_string("special_prize"));
					if (special_prize != null)
					{
						Console.echo("=== special prizes received ! ===");
						Console.echo("special_prize[0]=" + special_prize[0]);
						Console.echo("special_prize[1]=" + special_prize[1]);
					}

					hidden_price_coeff = sp.get_float("hidden_price_coeff", 0);

					string qp_str = sp.get_string("quizz_params");
					int[] qp = M.parse_int_arr(qp_str);
					// At least three integers are needed, read as limit, score and interval. With
					// fewer values, or none, the previous quiz settings stay.
					if (qp != null && qp.Length >= 3)
					{
						quizz_limit = new cint_t(qp[0]);
						quizz_score = new cint_t(qp[1]);
						quizz_interval = new cint_t(qp[2]);
					}

					int delay = sp.get_int("quizz_delay", 0);
					// last_quizz is moved back by the server-side delay. For example, a world time
					// of 1000 with a delay of 300 gives 700. QUIZZ_FINISH and DEBUG_RESET_QUIZZ
					// use the same formula.
					last_quizz = (int)M.me.world_time() - delay;

					// GRID is set before the saved selection and the tutorial, welcome and news
					// screens are handled, so any state pushed below sits on top of GRID.
					set_state(LS.GRID);

					unlock_modes_price = sp.get_int("unlock_modes_price", 0);

					// The model saved in the "selected" pref is selected again, parsed as an
					// integer order.
					if (player_prefs.TryGetValue("selected", out string str_selected))
						select_model(int.Parse(str_selected), true, true, false);

					tutorial_stage = sp.get_int("tutorial_stage", 0);
					// When the stage is 7 and is_purchased(1, true) holds, the stage is moved on
					// right away.
					if (tutorial_stage == 7 && is_purchased(1, true))
						inc_tutorial_stage();

					qp_str = sp.get_string("news");
					// News entries are separated by '|', and each one is split on '/' into a date
					// part and an id. The text is read from the key "news_" + id; for id 7 that is
					// "news_7". An empty field keeps the old news list.
					if (qp_str != string.Empty)
					{
						string[] arr = qp_str.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						news.Clear();
						foreach (string n in arr)
						{
							string[] srr = n.Split(new[] { '/' });
							string n_date = srr[0];
							string n_id = srr[1];
							string n_text = sp.get_string("news_" + n_id);
							news.Add(new news_t(n_date, n_id, n_text));
						}
					}

					welcome_day = sp.get_int("welcome_day", 0);
					welcome_prizes = M.parse_array<int>(sp.get_string("welcome_prizes"));

					// Stages inside the range that M.INSIDE(…, 0, 3) tests select the first model
					// and run the disassembly tutorial. Other non-negative stages try
					// configure_tutorial first. Only when that returns false is the welcome prize
					// or the news shown, with the welcome prize taking priority.
					if (M.INSIDE(tutorial_stage, 0, 3))
					{
						select_model(Emulator.get_first_model(), true, true, true);
						run_tutorial_disasm();
					}
					else if (tutorial_stage >= 0)
					{
						if (!configure_tutorial())
						{
							if (welcome_day > 0)
							{
								// The welcome points replace the points shown before the
								// WELCOME_PRIZE state opens.
								self_acc_info.points = sp.get_int("welcome_points", 0);
								push_state(LS.WELCOME_PRIZE, string.Empty);
							}
							else if (news.Count > 0)
								push_state(LS.NEWS, string.Empty);
						}
					}
				
					if (SN != null)
						SN.check_permissions_asked();

					download_music(sp);

					break;
				// Each failure code maps to one FAIL_REASON and opens the same LOGIN_FAIL state.
				// Only version failures also keep the server version, and only unknown codes keep
				// the raw code in fail_code.
				case 1:
					fail_reason = FAIL_REASON.PASSWORD;
					set_state(LS.LOGIN_FAIL);
					break;
				case 2:
					fail_reason = FAIL_REASON.NOT_ACT;
					set_state(LS.LOGIN_FAIL);
					break;
				case 3:
					new_version = sp.get_string("ver");
					fail_reason = FAIL_REASON.VERSION;
					set_state(LS.LOGIN_FAIL);
					break;
				case 4:
					fail_reason = FAIL_REASON.BANNED;
					set_state(LS.LOGIN_FAIL);
					break;
				case 5:
					fail_reason = FAIL_REASON.DELETED;
					set_state(LS.LOGIN_FAIL);
					break;
				case 100:
					fail_reason = FAIL_REASON.USER;
					set_state(LS.LOGIN_FAIL);
					break;
				default:
					fail_code = result;
					fail_reason = FAIL_REASON.UNKNOWN;
					set_state(LS.LOGIN_FAIL);
					break;
				}
				break;

			case C.SERVER_QUERY.REGISTER:
				// The waiting state is popped before the outcome state is pushed, so REGISTER_OK
				// or REGISTER_FAIL replaces it.
				HUD.me.hide_splash();
				pop_state();
				switch (result)
				{
				case 0:
					// On success the email is saved in Unity PlayerPrefs.
					PlayerPrefs.SetString("email", reg_email_str);
					push_state(LS.REGISTER_OK);
					break;
				default:
					// The server's error text is kept for the failure screen.
					reg_fail_msg = errmsg;
					push_state(LS.REGISTER_FAIL);
					break;
				}
				break;
			
			case C.SERVER_QUERY.DETAILS:
				int detail_order = sp.get_int("model", 0);
				// The reply names the model by its order. If no info matches, the details are
				// dropped.
				info_t detail_inf = find_info_by_order(detail_order);
				if (detail_inf == null) break;
				// Each achievement's bonus text is read from the reply key equal to that
				// achievement's id in lower case. The array gets one slot for each of the
				// C.ACH_MAX achievements.
				detail_inf.bonuses_str = new string[C.ACH_MAX];
				for (int i=0; i<C.ACH_MAX; i++)
				{
					string _id = C.me.achs[i].id.ToLower();
					detail_inf.bonuses_str[i] = sp.get_string(_id);
				}
				detail_inf.time1 = sp.get_string("time1");
				detail_inf.time2 = sp.get_string("time2");
				detail_inf.time3 = sp.get_string("time3");
				// The server can ask for a friends refresh along with this reply. The GET reply
				// uses the same flag.
				if (sp.get_int("refresh_friends", 0) != 0)
				{
					Console.echo("refresh friends flag passed");
					refresh_friends(1);
				}
				break;
			
			case C.SERVER_QUERY.SELECT_FRIEND:
				// The waiting state is popped even when the selection fails, so a failed reply
				// returns to the previous screen.
				pop_state();
				if (result != 0)
				{
					Console.echo("*** failed to select friend error: " + result);
					break;
				}
				// The previous selection and friend data are cleared before the new grid is
				// parsed.
				spidergrid_selected = -1;
				friend_acc_info = null;
				curr_friend_id = sp.get_int("friend_id", 0);
				// A negative friend_id means the player's own grid, which is parsed into
				// self_acc_info. Otherwise a new friend_acc_info is filled and the grid uses scale
				// 4.
				if (curr_friend_id < 0)
				{
					spidergrid_scale = 2;
					self_acc_info.parse(sp);
				}
				else
				{
					spidergrid_scale = 4;
					friend_acc_info = new acc_info_t();
					friend_acc_info.parse(sp);
				}
				get_achievements(sp);
				// Grid HUD elements are deleted so that configure_common and the forced GRID state
				// rebuild them for the new owner.
				HUD.me.delete_by_owner(C.OWNER_GRID);
				configure_common();
				set_state(LS.GRID, string.Empty, true);
				break;
			
			case C.SERVER_QUERY.QUIZZ_START:
				HUD.me.hide_splash();
				pop_state();
				// quizz_result is reset to -1 so it holds no answer until QUIZZ_FINISH stores the
				// server's result.
				quizz_result = -1;
				if (result == 0)
				{
					finish_key = new cstring_t(sp.get_string("finish_key"));
					push_state(LS.QUIZZ);
				}
				else
				{
					push_state(LS.INTERNAL_ERROR);
				}
				break;

			case C.SERVER_QUERY.QUIZZ_FINISH:
				HUD.me.hide_splash();
				// The quiz state is left with pop_state_silent, and quizz_finished records that
				// the server has answered.
				pop_state_silent();
				quizz_result = result;
				quizz_finished = true;
				switch (result)
				{
				case 0:
					quizz_prize = sp.get_int("prize", 0);
					quizz_prize_0 = sp.get_int("prize_0", 0);
					quizz_boosted = sp.get_float("was_boosted", 0);
					self_acc_info.points = sp.get_int("new_points", 0);
					last_quizz = (int)M.me.world_time() - sp.get_int("quizz_delay", 0);
					// The finish button is added only if the quiz is not paused.
					if (!quizz_handler.paused.get_bool())
						add_finish_quizz_button();
					break;
				case 1:
					// Result 1 only restarts the quiz timer. Other codes change nothing beyond
					// quizz_result.
					last_quizz = (int)M.me.world_time() - sp.get_int("quizz_delay", 0);
					break;
				default:
					break;
				}
				break;
			
			case C.SERVER_QUERY.DEBUG_BOOSTER:
				self_acc_info.booster = sp.get_float("booster", 0);
				// parse_time is stamped with the current world time together with the new booster
				// value.
				self_acc_info.parse_time = M.me.world_time();
				booster_state = BOOSTER_STATE.UNKNOWN;
				update_booster_btn_time();
				break;

			case C.SERVER_QUERY.DEBUG_RESET_QUIZZ:
				// The quiz timer is reset only while a grid is on screen, because configure_common
				// redraws it.
				if (loader_state == LS.GRID || loader_state == LS.GRID_MODEL)
				{
					int delay = sp.get_int("quizz_delay", 0);
					last_quizz = (int)M.me.world_time() - delay;
					configure_common();
				}
				break;

			case C.SERVER_QUERY.GET:
				switch (result)
				{
				case 0:
					finish_key = new cstring_t(sp.get_string("finish_key"));
					// The finish key is stored and the download state is entered before the load
					// coroutine starts.
					set_state(LS.MODEL_DOWNLOADING, string.Empty, false);
					string url = sp.get_string("url");
					int ver = sp.get_int("ver", 0);
					g_show_help = sp.get_int("show_help", 0) > 0;
					StartCoroutine(load_disasm_model(url, ver));
					if (sp.get_int("refresh_friends", 0) != 0)
					{
						Console.echo("refresh friends flag passed");
						refresh_friends(1);
					}
					break;
				// Result 2 blocks access to the model. Result 3 is the same version failure as at
				// login. Other codes leave the state as it is.
				case 2:
					set_state(LS.MODEL_ACCESS_DENIED, string.Empty, false);
					break;
				case 3:
					new_version = sp.get_string("ver");
					fail_reason = FAIL_REASON.VERSION;
					set_state(LS.LOGIN_FAIL);
					break;
				}
				break;
			
			case C.SERVER_QUERY.GET_INFO:
				HUD.me.hide_splash();
				pop_state();
				if (result == 0)
				{
					push_state(LS.INFO_DOWNLOADING);
					string info_url = sp.get_string("url");
					int info_ver = sp.get_int("ver", 0);
					// The previous info bundle is unloaded before the new one is loaded.
					unload_info_bundle();
					StartCoroutine(load_disasm_info(info_url, info_ver));
				}
				else
				{
					push_state(LS.INTERNAL_ERROR);
				}
				break;
			
			case C.SERVER_QUERY.GET_SHOOTING:
				HUD.me.hide_splash();
				pop_state();
				if (result == 0)
				{
					push_state(LS.SHOOTING_DOWNLOADING);
					string url = sp.get_string("url");
					int ver = sp.get_int("ver", 0);
					finish_key = new cstring_t(sp.get_string("finish_key"));
					StartCoroutine(load_shooting_range(url, ver));
				}
				else
				{
					push_state(LS.INTERNAL_ERROR);
				}
				break;
			
			case C.SERVER_QUERY.SERVER_CMD:
				string cmd = sp.get_string("cmd");
				// Only the "import_grid" command is handled. On success the grid is saved both as
				// a pref and as a file, and the session is then dropped back to the login box.
				if (cmd == "import_grid")
				{
					if (result == 0)
					{
						string grid = sp.get_string("grid");
						if (grid != string.Empty)
						{
							save_player_pref("grid", grid);
							save_grid_text_to_file(grid);
							destroy_session(LS.LOGIN_BOX, false);
						}
						else
						{
							Console.echo("*** import grid failed: grid not found");
						}
					}
					else
					{
						Console.echo("*** import grid failed: " + result);
					}
				}
				break;
			case C.SERVER_QUERY.SERVER_SET_VER:
				// On success the command line shows the current version again. The server's
				// message is echoed either way.
				if (result == 0)
					Console.me.set_cmdline_info(get_version());
				Console.echo((result == 0? "Succeeded: ":"Failed: ") + errmsg);
				break;
			case C.SERVER_QUERY.SERVER_INC_INFO:
			case C.SERVER_QUERY.SERVER_INC_MODEL:
				Console.echo((result == 0? "Succeeded: ":"Failed: ") + errmsg);
				break;

			case C.SERVER_QUERY.DEBUG_ALL_ACHS:
				int mdl_order = sp.get_int("model", 0);
				// The model info is looked up first so the model is selected again only if it
				// exists. The achievements are refreshed in any case.
				info_t info_aa = find_info_by_order(mdl_order);
				get_achievements(sp);
				if (info_aa != null)
					select_model(mdl_order, false, true, true);
				break;
			case C.SERVER_QUERY.UNLOCK_TELL_PRIZE:
				if (result == 0)
				{
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					hud_elem_t common_owner = HUD.me.find_first_by_owner(C.OWNER_COMMON);
					// The common UI is rebuilt only when it exists and its hidden_level is 0.
					if (common_owner != null && common_owner.hidden_level == 0)
						configure_common();
				}
				break;

			case C.SERVER_QUERY.GET_VK_ORDER:
			case C.SERVER_QUERY.PROCESS_KONG_PURCHASE:
            case C.SERVER_QUERY.PROCESS_FACEBOOK_PURCHASE:

				// Only the two purchase-processing queries pop a waiting state and hide the
				// splash. The order query shares the rest of the handling.
				if (sp.query == C.SERVER_QUERY.PROCESS_KONG_PURCHASE || sp.query == C.SERVER_QUERY.PROCESS_FACEBOOK_PURCHASE)
				{
					pop_state();
					HUD.me.hide_splash();
				}
			
				if (result == 0)
				{
					// The item name is uppercased before the shop lookup and the prefix checks.
					string item_name = sp.get_string("item_name").ToUpper();
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					self_acc_info.cflags.set_val(sp.get_string("flags"));
					self_acc_info.booster = sp.get_float("booster", 0);
					self_acc_info.parse_time = M.me.world_time();
					booster_state = BOOSTER_STATE.UNKNOWN;
					rebuild_grid();
					// Balances use the "#,0" invariant format, so 1234567 is shown as "1,234,567".
					int balance_points = sp.get_int("points", 0);
					int balance_credits = sp.get_int("credits", 0);
					if (shop.TryGetValue(item_name, out shop_t it))
					{
						if (item_name == "BUY_MAP") 
							vk_order_msg = HUD.me.get_string("vk_order_map");
						else if (item_name == "BUY_LIFETIME")
							vk_order_msg = HUD.me.get_string("vk_order_lifetime");
						else if (item_name == "BUY_BOOSTER")
							vk_order_msg = HUD.me.get_string("vk_order_booster");
						else if (item_name.Contains("BUY_EXP_"))
							vk_order_msg = string.Format(HUD.me.get_string("vk_order_exp"), it.count, balance_points.ToString("#,0", CultureInfo.InvariantCulture));
						else if (item_name.Contains("BUY_CR_"))
							vk_order_msg = string.Format(HUD.me.get_string("vk_order_cr"), it.count, balance_credits.ToString("#,0", CultureInfo.InvariantCulture));
						// The success state opens for every item found in the shop, even if none
						// of the names above matched.
						push_state(LS.VK_ORDER_SUCCEEDED);
					}
					else
					{
						// An item missing from the shop counts as an order error, even though the
						// server reported success.
						push_state(LS.VK_ORDER_ERROR, "item " + item_name + " not found");
					}
				}
				else
				{
					push_state(LS.VK_ORDER_ERROR, sp.get_string("errmsg"));
				}
				break;

			case C.SERVER_QUERY.PREPARE_FACEBOOK_PURCHASE:
				// The reply is passed on unchanged.
				SN.handle_server_query(sp);
				break;

			case C.SERVER_QUERY.GET_FRIENDS:
				// Only a reply with cargo 0 pops a waiting state. The friend list is parsed in
				// both cases.
				if (sp.get_int("cargo", 0) == 0) pop_state();
				Console.echo("friends received. parsing..");
				self_acc_info.parse_friends(sp);
				// The friends UI is rebuilt only in GRID or MODEL_INFO.
				if (loader_state == LS.GRID || loader_state == LS.MODEL_INFO)
				{
					Console.echo("re-configuring interface..");
					configure_friends();
				}
				break;

			case C.SERVER_QUERY.DEBUG_LOCK:
			case C.SERVER_QUERY.DEBUG_UNLOCK:
				switch (result)
				{
				case 0:
					// The purchases array is replaced and the sphere-grid visibility rebuilt
					// before the selection changes.
					self_acc_info.purchases = sp.get_byte_array("purchases");
					dump_purchases();
					build_spheregrid_visibility();
					// A lock clears the selection. An unlock selects the affected model if it
					// exists.
					if (sp.query == C.SERVER_QUERY.DEBUG_LOCK)
					{
						select_model(-1, false, true, true);
					}
					else
					{
						int model = sp.get_int("model", 0);
						info_t inf = find_info_by_order(model);
						if (inf != null)
							select_model(model, false, true, true);
					}
					break;
				}
				break;
			
			case C.SERVER_QUERY.DEBUG_GIVE_POINTS:
			case C.SERVER_QUERY.DEBUG_GIVE_CREDITS:
				switch (result)
				{
				case 0:
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					configure_common();
					Console.echo("  done");
					break;
				}
				break;
			
			case C.SERVER_QUERY.UNLOCK_MODES:
				pop_state();
				switch (result)
				{
				case 0:
					int model = sp.get_int("model", 0);
					info_t inf = find_info_by_order(model);
					// The unlocked modes arrive as a decimal string that is parsed into
					// achievements2.
					inf.achievements2 = uint.Parse(sp.get_string("achs"));
					self_acc_info.points = sp.get_int("points", 0);
					configure_common();
					select_model(model, false, true, true);
					break;
				default:
					Console.echo(sp.get_string("errmsg"));
					break;
				}
				break;
			
			case C.SERVER_QUERY.UNLOCK:
				pop_state();
				switch (result)
				{
				case 0:
					self_acc_info.purchases = sp.get_byte_array("purchases");
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					build_spheregrid_visibility();
					// unlocked_order is kept in a field and read again by the tutorial check
					// below.
					unlocked_order = sp.get_int("model", 0);
					info_t inf = find_info_by_order(unlocked_order);
					// Both flags are read from the HUD before anything is reconfigured: whether an
					// unlocked-model panel is open and whether the catalogue is open.
					bool new_model_unlocked = HUD.me.find_first_by_owner(C.OWNER_NEW_MODEL) != null;
					bool opened_catalogue = HUD.me.find_first_by_owner(C.OWNER_CATALOGUE) != null;
					if (!opened_catalogue)
						configure_common();
					if (inf != null  && !new_model_unlocked && !opened_catalogue)
						select_model(unlocked_order, false, true, true);
				
					// The branches are checked in order. FEATURED first closes its modal and
					// selects the model. With both the catalogue and the panel open, the catalogue
					// is closed and the model selected. With only the catalogue open, its current
					// line is refreshed. With only the panel open, it is brought to the front
					// under the NEWS state.
					if (loader_state == LS.FEATURED)
					{
						pop_state();
						HUD.me.pop_curr_modal();
						select_model(unlocked_order, false, true, true);
					}
					else
					if (opened_catalogue && new_model_unlocked)
					{
						pop_state();
						HUD.me.pop_curr_modal();
						handle_hud_btn(C.H.CAT_CLOSE, BTN_EVENT.UP);
						select_model(unlocked_order, false, true, true);
					}
					else
					if (opened_catalogue)
					{
						cat_list_handler.cur_line_changed();
					}
					else
					if (new_model_unlocked)
					{
						set_state(LS.NEWS, string.Empty, false);
						HUD.me.bring_owner_to_front(C.OWNER_NEW_MODEL);
						update_new_model_unlocked();
					}

					// Unlocking model order 1 at tutorial stage 7 moves the tutorial on and
					// configures the next step.
					if (unlocked_order == 1 && tutorial_stage == 7)
					{
						inc_tutorial_stage();
						configure_tutorial();
					}

					if (Application.isEditor)
					{
						push_state(LS.PRIZE_FOR_POST);
					}
					else
					if (SN != null)
					{
						string feed_img = sp.get_string(SN.id + "_image");
						// The feed text is "full_name|image", with a third part added for shooting
						// ranges.
						string feed_txt = inf.full_name + "|" + feed_img;
						if (inf.is_shooting_range()) feed_txt += "|" + HUD.me.get_string("shooting_unlocked_sens");
						if (SN.feature_supported(C.SOCIAL_FEATURE_WALL_POSTS))
						{
							if (SN.feature_supported(C.SOCIAL_FEATURE_PRIZE_FOR_POST))
								push_state(LS.PRIZE_FOR_POST);
							else
							{
								// When wall posts are supported but prize-for-post is not, full
								// screen is turned off before the model_unlocked call.
								Console.me.set_fullscreen(false);
								SN.model_unlocked(inf, feed_txt);
							}
						}
					}
					break;
				case 1:
					Console.echo("*** undefined model");
					break;
				case 2:
					Console.echo("*** insufficient funds");
					break;
				default:
					Console.echo("*** unknown error: " + result);
					break;
				}
				break;
			
			case C.SERVER_QUERY.CANCEL_TUTORIAL:
				break;
			
			case C.SERVER_QUERY.CLEAR_PREF:
				// The result is read again directly from the reply rather than from the shared
				// result variable.
				int rc = sp.get_int("result", 0);
				if (rc == 0)
				{
					Console.hide();
					destroy_session(LS.LOGIN_BOX, false);
				}
				else
				{
					Console.echo("*** CLEAR_PREF failed. error code " + rc);
					Console.echo("error message: " + sp.get_string("errmsg"));
				}
				break;
			
			case C.SERVER_QUERY.PREFS_ACC:
				Console.hide();
				destroy_session(LS.LOGIN_BOX, false);
				break;
			
			case C.SERVER_QUERY.PREF:
				if (sp.get_int("result", 0) != 0)
				{
					Console.echo("*** failed to send prefs " + spp_name + "=" + spp_val + ". error code " + sp.get_int("result", 0));
				}
				break;
			
			case C.SERVER_QUERY.FINISH:
			case C.SERVER_QUERY.FINISH_SHOOTING:
			case C.SERVER_QUERY.OPER_ACH:
			{
				// The increments start at 0 so that a failed reply leaves them at zero.
				// FINISH_SHOOTING relies on this to pop back instead of showing bonuses.
				int pi = 0;
				int cr = 0, p0 = 0;
				if (result == 0)
				{
					self_acc_info.score = sp.get_int("score", 0);
					// A zero score is only logged, and handling continues.
					if (self_acc_info.score == 0)
						Console.echo("*** zero score in query " + sp.query);
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					self_acc_info.progress = sp.get_string("progress");

					string action = sp.get_string("action");
					float was_boosted = sp.get_float("was_boosted", 0);

					get_achievements(sp);

					pi = sp.get_int("points_inc", 0);
					p0 = sp.get_int("points_inc_0", 0);
					cr = sp.get_int("credits_inc", 0);

					// game_fin_msg is rebuilt from scratch, as markup that the HUD renders.
					game_fin_msg = string.Empty;
					if (was_boosted > 0)
						game_fin_msg += "<bold><color ff00ff00>" + string.Format(HUD.me.get_string("l_was_boosted"), was_boosted) + "</color></bold>\n\n";;

					foreach (KeyValuePair<string, string> pair in sp.keys)
					{
						// Keys starting with "newach_" are newly unlocked achievements, and keys
						// starting with "oldach_" are completed ones.
						bool is_new = pair.Key.IndexOf("newach_") == 0;
						bool is_old = pair.Key.IndexOf("oldach_") == 0;
						if (is_new || is_old)
						{
							game_fin_msg += HUD.me.get_string(is_new? "mb_ach_unlocked":"mb_ach_complted");
							// The id follows the 7-character prefix and is two digits when the key
							// is longer than 8 characters. For example, "newach_3" gives "3" and
							// "oldach_12" gives "12".
							string str_id = pair.Key.Substring(7, pair.Key.Length > 8? 2 : 1);
							int id = int.Parse(str_id);
							game_fin_msg += " <italic><color ff00ff00>'" + HUD.me.get_string(C.me.achs[id].title()) + "'</color></italic> :<rt><bold>" + M.number_format(pair.Value) + "</bold>\n";
						}
					}
					
					game_fin_msg += "\n" + HUD.me.get_string("mb_points_earned") + "<bold>";
					// A boosted finish shows base points times the boost. For example, p0 = 100
					// and a boost of 2 give "100x2=200".
					if (was_boosted > 0)
						game_fin_msg += M.number_format(p0) + "x" + was_boosted + "=";
					game_fin_msg += M.number_format(pi) + "</bold>";

					if (cr > 0) game_fin_msg += "\n" + HUD.me.get_string("mb_credits_earned") + "<bold>" + cr + "</bold>";

					// An unboosted finish shows what the booster would have given. For example, pi
					// = 150 with booster_ratio 2 gives "150x2=300".
					if (was_boosted == 0)
						game_fin_msg += "\n\n<color 80ffffff>" + HUD.me.get_string("l_was_not_boosted") + "<bold>" + pi + "x" + booster_ratio + "=" + pi * booster_ratio + "</bold></color>";

					process_finish_action(action, sp);
				}
				else
				{
                	game_fin_msg = "*** FINISH QUERY CORRUPTED";
				}

				switch (sp.query)
				{
				case C.SERVER_QUERY.FINISH:
					HUD.me.hide_splash();
					configure_common();
					configure_model();
					// When a tutorial box is due, the stage is advanced first, and the BONUSES
					// screen opens only if run_tutorial_disasm returns false.
					if (need_to_show_tutorial_box())
					{
						inc_tutorial_stage();
						if (!run_tutorial_disasm())
							set_state(LS.BONUSES, string.Empty, false);
					}
					else
					{
						set_state(LS.BONUSES, string.Empty, false);
					}
					break;
				case C.SERVER_QUERY.OPER_ACH:
					push_state(LS.OPER_ACH);
					break;
				case C.SERVER_QUERY.FINISH_SHOOTING:
					// A shooting finish with no points and no credits pops back instead of showing
					// bonuses.
					if (pi > 0 || cr > 0)
						set_state(LS.BONUSES_SHOOTING, string.Empty, false);
					else
						pop_state();
					break;
				}

			} break;
		
			case C.SERVER_QUERY.GET_CHARTS:
			{
				charts.Clear();
				string S = sp.get_string("charts");
				// The chart text is split into lines with empty lines dropped. Each line is parsed
				// with its index, and a line that fails to parse is logged and skipped.
				string[] lines = S.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				for (int j=0; j<lines.Length; j++)
				{
					string ln = lines[j];
					chart_t ch = new chart_t();
					int rslt = ch.parse(ln, j);
					if (rslt == 0)
						charts.Add(ch);
					else
						Console.echo("error " + rslt + " parsing chart line " + j + " [" + ln + "]");
				}

				HUD.me.hide_splash();
				pop_state();
				push_state(LS.CHARTS);
			} break;
		
			case C.SERVER_QUERY.GET_HISCORES:
			{
				hiscores.Clear();
				string S = sp.get_string("scores");
				string[] lines = S.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				int latest_mine_tt = 0;
				score2_t latest_mine_sc = null;
				for (int j = 0; j < lines.Length; j++)
				{
					string ln = lines[j];
					score2_t sc = new score2_t();
					int rslt = sc.parse(ln, j);
					if (rslt == 0)
					{
						// Among the player's own scores, the one with the largest tt is marked as
						// the latest. Because the test is a strict >, the first of equal tt values
						// wins, and a score whose tt is not above 0 is never marked.
						if (sc.is_mine && sc.tt > latest_mine_tt)
						{
							latest_mine_tt = sc.tt;
							latest_mine_sc = sc;
						}
						hiscores.Add(sc);
					}
					else
						Console.echo("error " + rslt + " parsing score line " + j + " [" + ln + "]");
				}
				if (latest_mine_sc != null) latest_mine_sc.is_latest_mine = true;

				HUD.me.hide_splash();
				pop_state();
				push_state(LS.HISCORES);
			} break;

			case C.SERVER_QUERY.GET_ACCOUNT:
				HUD.me.hide_splash();
				// acc_info() chooses which account object receives the data.
				acc_info().parse(sp);
				pop_state();
				// cargo 1, which the ACC_IMPORT chain sends, also refreshes achievements and
				// rebuilds the grid.
				if (sp.get_int("cargo", 0) == 1)
				{
					get_achievements(sp);
					rebuild_grid();
				}
				push_state(LS.ACCOUNT);
				break;
			
			case C.SERVER_QUERY.PROMO:
				HUD.me.hide_splash();
				pop_state();
				switch (result)
				{
				case 0:
					string unlocked = sp.get_string("unlocked");
					// "lifetime" updates the account flags. Any other value is a comma-separated
					// list of model orders.
					if (unlocked == "lifetime")
					{
						Console.echo("Promo-code accepted.");
						Console.echo("Lifetime Access unlocked");
						string flags = sp.get_string("flags");
						self_acc_info.cflags.set_val(flags);
					}
					else
					{
						self_acc_info.purchases = sp.get_byte_array("purchases");
						string[] models = unlocked.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						Console.echo("Promo-code accepted.");
						Console.echo("Models unlocked:");
						// Only models that are found are counted, so the numbering starts at 1 and
						// skips unknown orders.
						int num = 0;
						foreach (string m in models)
						{
							info_t inf = find_info_by_order(int.Parse(m));
							if (inf == null) continue;
							num++;
							Console.echo("  " + num + ": " + inf.full_name);
						}
					}
					// Visibility is rebuilt for both kinds of unlock.
					build_spheregrid_visibility();
					break;
				default:
					Console.echo("Promo-code declined. Error code = " + result);
					break;
				}
				break;
			
			case C.SERVER_QUERY.GET_PURCHASES:
				HUD.me.hide_splash();
				pop_state();
				purchases_history = sp.get_string("purchases");
				push_state(LS.PURCHASES);
				break;
			
			case C.SERVER_QUERY.ADD_FRIEND:
				pop_state();
				// errmsg is reused to hold the friend's name, which goes to the result screens and
				// the list.
				errmsg = sp.get_string("friend_name");
				switch (result)
				{
				case 0:
					int friend_id = sp.get_int("friend_id", 0);
					string friend_pic = sp.get_string("friend_photo");
					int friend_score = sp.get_int("friend_score", 0);
					string friend_dt = sp.get_string("friend_dt");
					// The result state is pushed before the friend is added. The on-screen list is
					// extended only if it exists, and need_configure_friends asks for a later
					// rebuild.
					push_state(LS.ADD_FRIEND_RES_0, errmsg);
					self_acc_info.friends.Add(new friend_t(friend_id, errmsg, friend_pic, friend_score, friend_dt));
					// The userpic load starts only when the reply includes a photo.
					if (friend_pic != string.Empty)
						start_load_userpic(friend_pic);
					// update friends list on screen
					hud_elem_t el_list = HUD.me.find_elem(C.H.FRIENDS_LIST);
					if (el_list != null)
					{
						string_list_handler_t list_handler = (string_list_handler_t)el_list.handler;
						list_handler.list.Add(errmsg);
						list_handler.num_lines++;
						need_configure_friends = true;
					}
					break;
				case 1:
					push_state(LS.ADD_FRIEND_RES_1, errmsg);
					break;
				case 2:
					push_state(LS.ADD_FRIEND_RES_2, errmsg);
					break;
				}
				break;
			
			case C.SERVER_QUERY.DELETE_FRIEND:
				pop_state();
				errmsg = sp.get_string("friend_name");
				switch (result)
				{
				case 0:
					int deleted_id = sp.get_int("friend_id", 0);
					// The friend is removed from the account by id and from the visible list by
					// name.
					self_acc_info.remove_friend(deleted_id);
					// refresh friends list on screen
					hud_elem_t el_list = HUD.me.find_elem(C.H.FRIENDS_LIST);
					string_list_handler_t list_handler = (string_list_handler_t)el_list.handler;
					list_handler.list.Remove(errmsg);
					list_handler.num_lines--;
					// The cursor is moved back when it pointed past the end. For example, with 5
					// lines and the cursor on 4, removing one leaves 4 lines, so the cursor moves
					// to 3.
					if (list_handler.cur_line >= list_handler.list.Count)
						list_handler.cur_line--;
					// show result
					push_state(LS.DEL_FRIEND_RES_0, errmsg);
					need_configure_friends = true;
					break;
				case 1:
					push_state(LS.DEL_FRIEND_RES_1, errmsg);
					break;
				}
				break;
			
			case C.SERVER_QUERY.ACC_EDIT:
				HUD.me.hide_splash();
				pop_state();
				string edit_key = sp.get_string("edit_key");
				// The edit key from the reply is appended to the account-edit page URL, which is
				// opened outside the game.
				open_url(M.server_url() + "/v/edit_account.php?edit_key=" + edit_key);
				break;
			
			case C.SERVER_QUERY.ACC_RESET:
				HUD.me.hide_splash();
				pop_state();
				Console.hide();
				// The HUD is cleared before the session is dropped back to the login box.
				HUD.me.clear();
				destroy_session(LS.LOGIN_BOX, false);
				break;
			
			case C.SERVER_QUERY.ACC_DELETE:
				HUD.me.hide_splash();
				pop_state();
				Console.hide();
				// Deletion passes true to destroy_session, unlike a reset.
				destroy_session(LS.LOGIN_BOX, true);
				break;
			
			case C.SERVER_QUERY.ACC_PASSWORD:
				HUD.me.hide_splash();
				pop_state();
				Console.echo("result=" + result + "; errmsg=" + errmsg);
				break;
			
			case C.SERVER_QUERY.ACC_NAME:
				HUD.me.hide_splash();
				pop_state();
				Console.echo("result=" + result + "; errmsg=" + errmsg);
				if (result == 0)
				{
					self_acc_info.name = sp.get_string("new_name");
					configure_common();
				}
				break;
			
			case C.SERVER_QUERY.ACC_EMAIL:
				HUD.me.hide_splash();
				pop_state();
				Console.echo("result=" + result + "; errmsg=" + errmsg);
				if (result == 0)
				{
					self_acc_info.email = sp.get_string("new_email");
				}
				break;
			
			case C.SERVER_QUERY.ACC_IMPORT:
				if (result == 0)
				{
					// A successful import triggers GET_ACCOUNT with cargo 1. That reply hides the
					// splash, pops the waiting state and refreshes achievements and the grid, so
					// none of that happens here.
					server_query(C.SERVER_QUERY.GET_ACCOUNT, new[] { "acc_id", "cargo", "get_purchases", "get_achievements" }, new[] { self_acc_info.id.ToString(), "1", "1", "1" });
				}
				else
				{
					HUD.me.hide_splash();
					pop_state();
					Console.echo("result=" + result + "; errmsg=" + errmsg);
				}
				break;

			case C.SERVER_QUERY.SPECIAL_MISSION:
				HUD.me.hide_splash();
				pop_state();
				// The special prize and its button are removed whatever the result. Balances and
				// flags are updated only on success.
				special_prize = null;
				HUD.me.delete_by_id(C.H.BTN_SPECIAL_MISSION);
				if (result == 0)
				{
					self_acc_info.points = sp.get_int("points", 0);
					self_acc_info.credits = sp.get_int("credits", 0);
					self_acc_info.cflags.set_val(sp.get_string("flags"));
					configure_common();
				}
				break;
			}
		} break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.SERVER_NETWORK_ERROR:
		//-------------------------------------------------------------------------------
			HUD.me.hide_splash();
			// The failed query's name is passed as the state argument. The same holds for the two
			// error kinds below.
			set_state(LS.SERVER_NETWORK_ERROR, ((server_param_t)nparam).query.ToString(), false);
			break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.SERVER_REPLY_ERROR:
		//-------------------------------------------------------------------------------
			HUD.me.hide_splash();
			set_state(LS.SERVER_REPLY_ERROR, ((server_param_t)nparam).query.ToString(), false);
			break;
		
		//-------------------------------------------------------------------------------
		case NOTIFY_MESSAGE.SERVER_REPLY_CORRUPTED:
		//-------------------------------------------------------------------------------
			HUD.me.hide_splash();
			set_state(LS.SERVER_REPLY_CORRUPTED, ((server_param_t)nparam).query.ToString(), false);
			break;
		}
		// Every message that has not already returned ends here with 0.
		return 0;
	}
}

/*
 * Turns a loader state (LS) into what the HUD shows for it: a message box whose text comes from
 * localized keys through HUD.me.get_string and string.Format, a splash, a progress bar, or a call
 * into a configure_* builder or the SN object. show_wnd swaps HUD.me.notifier to loader_notifier
 * while it builds, then puts the previous notifier back. The SHOOTING_RANGE case is the one
 * exception: it leaves the notifier null. start_disasm checks a mode button's flag bits and either
 * diverts to MODE_LOCKED or enters MODEL_ACCESS and sends a GET query for the model and mode.
 * refresh_friends can show a wait splash first, then hands the refresh to the social network or to
 * a server query.
 */
using UnityEngine;
using System;

public partial class Loader : MonoBehaviour
{
	/// <summary>
	/// Builds the window for one state. param is only read by states whose text fills a "{0}" slot,
	/// such as the server, download, VK and friend messages. A state with no case here leaves the
	/// HUD as it is, apart from the notifier swap and restore.
	/// </summary>
	public void show_wnd( LS state, string param = "" )
	{
		// t collects the message body. Several cases pass a plain key instead, which message_box
		// receives as it stands.
		string t = string.Empty;
		// The current notifier is kept in n so it can be restored after the switch. While the
		// switch runs, HUD calls see loader_notifier.
		Notifier n = HUD.me.notifier;
		HUD.me.notifier = loader_notifier;

		switch ( state)
		{
			case LS.WAITING_SOCIAL_LOGIN:
			{
				SN.configure_sign_up();
				break;
			}

			case LS.PRIZE_FOR_POST:
			{
				// The item just unlocked is found by unlocked_order. A category name containing
				// "Shooting" selects the shooting title key. The same key plus "_text" gives the
				// body format.
				info_t info = find_info_by_order( unlocked_order);
				string label = info.cat_name.Contains( "Shooting") ? "l_shooting_unlocked" : "l_model_unlocked";
				t = string.Format( HUD.me.get_string( label + "_text"), info.full_name);
				// The reward is 5% of the item's point price, truncated, with a minimum of 100.
				// For example, 1000 points gives 50, raised to 100, while 4000 points gives 200.
				int tell_points = (int)(info.price.points * 0.05f);
				if ( tell_points < 100)
					tell_points = 100;
				string tt = string.Format( HUD.me.get_string( "b_tell"), tell_points);
				// This box is built by hand between begin_box and end_box, so elements can be
				// placed under the body text. body_text returns the text size used for that
				// placement.
				HUD.me.begin_box( label, new string[]{ "b_close"}, HUD.HUDF_MSG_BOX, C.OWNER_PRIZE_FOR_POST);
				Vector2 sz = HUD.me.box.body_text( t);
				Console.echo( "HUD.me.box.mb_width = " + HUD.me.box.mb_width);
				// The button sits at x 5, directly below the text (y equals text height). It is 10
				// narrower than the text and 40 high.
				hud_elem_t btn = HUD.me.add_button( C.H.TELL, 5, (int)sz.y, (int)(sz.x - 10), 40, tt, HUD.HUDF_MSG_BOX, C.OWNER_PRIZE_FOR_POST);
				// An empty label, 15 high, starts at the button's bottom edge.
				HUD.me.add_label( C.H.AUTO_ID, 0, (int)(btn.r.y + btn.r.height), 10, 15, string.Empty, Color.white, 0, C.OWNER_PRIZE_FOR_POST);
				btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
				HUD.me.end_box();
				break;
			}

			case LS.BOOSTER_STORE:
			{
				string price = string.Empty;
				shop_t item;
				// If the shop has no BUY_BOOSTER entry, price stays empty and the purchase button
				// text is formatted with an empty price.
				if ( shop.TryGetValue( "BUY_BOOSTER", out item))
					price = item.price;
				string tbtn = string.Format( HUD.me.get_string( "b_booster_purchase"), price);
				// The second argument is booster_duration divided by 60.
				t = string.Format( HUD.me.get_string( "mb_booster_info"), booster_ratio, booster_duration/60);
					
				HUD.me.message_box( "l_booster_info", t, new string[]{ tbtn, "b_close"}, 0, -1);
				break;
			}

			case LS.QUIZZ_WAIT:
			{
				// Remaining wait = quizz_interval × 60 − (now − last_quizz). For example, interval
				// 30, last_quizz 1000 and now 1600 gives 600 passed and 1800 − 600 = 1200 left.
				var time_now = (int)M.me.world_time();
				var time_passed = time_now - last_quizz;
				var time_wait = quizz_interval.get_val() * 60 - time_passed;
				Console.echo( "world time = " + time_now);
				Console.echo( "time passed = " + time_passed);
				Console.echo( "time wait = " + time_wait);
				t = string.Format( HUD.me.get_string( "mb_quizz_wait"), M.print_time( time_wait, false));
				HUD.me.message_box( "l_quizz", t, new string[]{ "b_close"}, -1, 0);
				break;
			}

			case LS.QUIZZ_INFO:
			{
				t = string.Format( HUD.me.get_string( "mb_quizz_info"), quizz_limit.get_val(), quizz_score.get_val(), quizz_interval.get_val());
				HUD.me.message_box( "l_quizz", t, new string[]{ "b_never_more", "b_start_quizz"}, 1, -1);
				break;
			}

			case LS.QUIZZ_CHEAT:
			{
				HUD.me.message_box( "l_quizz", "mb_quizz_cheat", new string[]{ "b_close"}, -1, 0);
				break;
			}

			case LS.QUIZZ_RESULTS:
			{
				// A paused quiz handler means the run failed; only the failure key is shown.
				if ( quizz_handler.paused.get_bool())
					t = "mb_quizz_failed";
				else
				{
					// The first paragraph picks the boosted or the plain result format. Both
					// receive the answer count and the formatted prize.
					t = string.Format( HUD.me.get_string( quizz_boosted > 0 ? "mb_quizz_result1b" : "mb_quizz_result1"),
						quizz_handler.num.get_val(), M.number_format( quizz_prize));
					if ( quizz_boosted > 0)
					{
						// When boosted, the line shows the base prize, the multiplier and the
						// boosted prize, e.g. "100x2=200".
						t += "<bold><color ff00ff00>" + HUD.me.get_string( "mb_quizz_result_boost") + " " +
							M.number_format( quizz_prize_0) + "x" + quizz_boosted + "=" +
							M.number_format( quizz_prize) +
							"</color></bold>" + "\n\n";
					}
					else
					{
						// Without a boost, the line shows what the boost would have given: prize ×
						// booster_ratio, truncated. For example, 150 with ratio 2 gives
						// "150x2=300".
						t += "<color 80ffffff>" + HUD.me.get_string( "mb_quizz_result_no_boost") + " " +
							M.number_format( quizz_prize) + "x" + booster_ratio + "=" +
							M.number_format( (int)(quizz_prize * booster_ratio)) + "</color>" + "\n\n";
					}
					t += string.Format( HUD.me.get_string( "mb_quizz_result2"), quizz_interval.get_val());
				}

				HUD.me.message_box( "l_quizz", t, new string[]{ "b_close"}, 0, -1);
			}
			break;

			case LS.QUIZZ_START:
			{
				HUD.me.show_splash( "sp_quizz_start");
				break;
			}

			case LS.QUIZZ_FINISH:
			{
				HUD.me.show_splash( "sp_quizz_finish");
				break;
			}

			case LS.QUIZZ:
			{
				configure_quizz();
				break;
			}

			case LS.SPECIAL_MISSION:
			{
				Console.echo( "--- configuring special mission ---");
				SN.configure_special_mission();
				break;
			}

			case LS.WELCOME_PRIZE:
			{
				// welcome_day is read as 1-based here, both for the text and for indexing
				// welcome_prizes. welcome_prizes needs at least seven entries, and welcome_day
				// must be 1 to 7.
				t = string.Format( HUD.me.get_string( "mb_welcome_prize"), welcome_day, welcome_prizes[ welcome_day - 1]);
				t += "\n\n<color ff00ff00>";
				// This decrement changes the field itself, not a local copy. After it, welcome_day
				// is the 0-based index used by the loop below.
				welcome_day--;
				// All seven prizes are listed, and the green colour opened above spans every prize
				// up to the current one, which is bolded and closes the colour. Arrows before the
				// current day are plain; arrows after it are dimmed. For day 3 (index 2) this
				// gives p0 >> p1 >> bold p2, then dimmed arrows before p3 to p6.
				for ( int i = 0; i < 7; i++)
				{
					if ( welcome_day == i)
						t += "<bold>";
					t += M.number_format( welcome_prizes[i]);
					if ( welcome_day == i)
						t += "</bold></color>";
					if ( i < 6)
					{
						if ( i < welcome_day)
						{
							t += " >> ";
						}
						else
						{
							t += " <color 80ffffff>>></color> ";
						}
					}
				}
				HUD.me.message_box( "l_welcome_prize", t, new string[]{ "b_continue"}, 0, -1);
				break;
			}

			case LS.SHOOTING_DISABLED:
			{
				// The unlock price uses the "#,0" format with the invariant culture, so thousands
				// are always comma-grouped.
				t = HUD.me.get_string( "t_shooting_disabled") + string.Format( HUD.me.get_string( "mb_mode_locked_prompt"), unlock_modes_price.ToString( "#,0", System.Globalization.CultureInfo.InvariantCulture));
				HUD.me.message_box( "l_shooting_disabled", t, new string[]{ "b_unlock_mode", "b_cancel"}, 0, 1);
				break;
			}

			case LS.MODE_LOCKED:
			{
				// The message key ends with the enum name of locked_btn_id minus its first four
				// characters. A name shorter than four characters makes Substring throw. The
				// unlock price is formatted as in SHOOTING_DISABLED.
				t = HUD.me.get_string( "mb_mode_locked_" + locked_btn_id.ToString().Substring( 4)) + string.Format( HUD.me.get_string( "mb_mode_locked_prompt"), unlock_modes_price.ToString( "#,0", System.Globalization.CultureInfo.InvariantCulture));
				HUD.me.message_box( "l_mode_locked", t, new string[]{ "b_unlock_mode", "b_cancel"}, 0, 1);
				break;
			}

			case LS.VK_ORDER_SUCCEEDED:
			{
				HUD.me.message_box( "mb_vk_order_ok", vk_order_msg, new string[]{ "b_continue"}, 0, -1);
				break;
			}

            case LS.VK_ORDER_ERROR:
            {
                HUD.me.message_box("mb_vk_order_err", string.Format(HUD.me.get_string("mb_vk_order_err_msg"), param), new string[]{ "b_close"}, -1, -1);
                break;
            }

			case LS.WAIT_SPECIAL_MISSION:
			{
				HUD.me.show_splash( "sp_wait_special_mission");
				break;
			}

			case LS.WAIT_TRANSACTION:
			{
				HUD.me.show_splash( "sp_wait_transaction");
				break;
			}

			case LS.WAITING_LOGIN:
			{
				HUD.me.show_splash( "sp_waiting_login");
				break;
			}

			case LS.CAT_MODEL:
			{
				// If the catalogue list has no current item, the state is popped and no model
				// window is built.
				info_t info = cat_list_handler.get_curr_info();
				if ( info == null)
				{
					pop_state();
					break;
				}
				configure_new_model( info.identifier);
				break;
			}

			case LS.FEATURED:
			{
				configure_new_model( featured_info.identifier);
				break;
			}

			case LS.LOGIN_BOX:
			{
				// Grid zoom and scrolling are reset before the login box appears.
				spidergrid_scale = 2;
				scroll_offset = Vector3.zero;
				scroll_inertia = Vector3.zero;

				HUD.me.login_box( "login_title", new string[]{ "b_login", "b_register", "b_without"}, 20, 2);
				break;
			}

			case LS.PROMPT_REGISTER:
			{
				HUD.me.message_box( "mb_prompt_reg", "mb_prompt_reg_text", new string[]{ "b_p_register", "b_p_no"}, 0, -1);
				break;
			}

			case LS.INVALID_SESSION:
			{
				HUD.me.message_box( "mb_sess", "mb_sess_text", new string[]{ "b_logout"}, -1, 0);
				break;
			}

			case LS.SERVER_NETWORK_ERROR:
			{
				t = string.Format( HUD.me.get_string( "mb_net_err_text"), param);
				HUD.me.message_box( "mb_net_err", t, new string[]{ "b_logout"}, -1, 0);
				break;
			}

			case LS.SERVER_REPLY_ERROR:
			{
				t = string.Format( HUD.me.get_string( "mb_serv_intern"), param);
				HUD.me.message_box( "mb_serv_err", t, new string[]{ "b_logout"}, -1, 0);
				break;
			}

			case LS.SERVER_REPLY_CORRUPTED:
			{
				t = string.Format( HUD.me.get_string( "mb_serv_compro"), param);
				HUD.me.message_box( "mb_serv_err", t, new string[]{ "b_logout"}, -1, 0);
				break;
			}

			case LS.LOGGING_SPLASH:
			{
				HUD.me.show_splash( "sp_logging");
                break;
			}

			case LS.LOGIN_FAIL:
			{
				// Each failure reason gets its own box. A reason not listed here shows nothing.
				switch ( fail_reason)
				{
					case FAIL_REASON.PASSWORD:
						HUD.me.message_box( "mb_login", "mb_wrong_pass", new string[]{ "b_retry", "b_restore"}, -1, 1);
						break;
					case FAIL_REASON.USER:
						HUD.me.message_box( "mb_login", "mb_wrong_user", new string[]{ "b_retry"}, -1, -1);
						break;
					case FAIL_REASON.NOT_ACT:
						HUD.me.message_box( "mb_login", "mb_not_activated", new string[]{ "b_retry"}, -1, -1);
						break;
					case FAIL_REASON.BANNED:
						HUD.me.message_box( "mb_login", "mb_banned", new string[]{ "b_cancel"}, -1, -1);
						break;
					case FAIL_REASON.DELETED:
						HUD.me.message_box( "mb_login", "mb_deleted", new string[]{ "b_cancel"}, -1, -1);
						break;
					case FAIL_REASON.UNKNOWN:
						t = string.Format( HUD.me.get_string( "mb_fail_unkown"), fail_code);
						HUD.me.message_box( "mb_login", t, new string[]{ "b_go_new"}, 0, -1);
						break;
					case FAIL_REASON.VERSION:
						// Shows the running version from get_version beside new_version.
						t = string.Format( HUD.me.get_string( "mb_old_version"), get_version(), new_version);
						HUD.me.message_box( "mb_login", t, new string[]{ "b_go_new"}, 0, -1);
						break;
				}
				break;
			}

			case LS.GRID:
			{
				// The grid is rebuilt, and any model panel elements are removed before the common
				// elements are configured.
				build_grid();
				
				HUD.me.delete_by_owner( C.OWNER_MODEL_PANEL);
				
				configure_common();
				break;
			}

			case LS.GRID_MODEL:
			{
				// The grid is built only if no element owned by OWNER_GRID exists, so an existing
				// grid is kept when the model panel is added on top.
				if ( HUD.me.find_first_by_owner( C.OWNER_GRID) == null)
					build_grid();
					
				configure_common();
				
				configure_model();
				
				break;
			}

			case LS.MODEL_ACCESS:
			{
				// In the tutorial the whole HUD is cleared before the splash.
				if ( is_tutorial())
					HUD.me.clear();
				HUD.me.show_splash( "sp_contacting");
				break;
			}

			case LS.MODEL_ACCESS_DENIED:
			{
				HUD.me.message_box( "mb_get", "mb_get_denied", new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.MODEL_DOWNLOADING:
			{
				if ( is_tutorial())
					HUD.me.clear();

				if ( hints != null)
				{
					Console.echo( "LS.MODEL_DOWNLOADING last_hint=" + last_hint);
					Console.echo( "loader_notifier.is_resizing=" + loader_notifier.is_resizing);
					// The hint index moves forward by a random step of 0 to Length − 2 and wraps
					// around. For example, with 5 hints, last_hint 3 and rand()%4 = 2, it becomes
					// (3+2)%5 = 0. A step of 0 shows the same hint again.
					last_hint = (last_hint + M.me.rand()%( hints.Length - 1)) % hints.Length;
					HUD.me.show_progress_with_hint( HUD.me.get_string( "sp_downloading") + " " + curr_info().full_name, hints[ last_hint]);
					// When g_bundle is set, hide_progress(false) is called right after the
					// progress is shown.
					if ( g_bundle != null)
						HUD.me.hide_progress( false);
				}
				else
					HUD.me.show_progress( HUD.me.get_string( "sp_downloading") + " " + curr_info().full_name);
				break;
			}

			case LS.SHOOTING_DOWNLOADING:
			{
				if ( hints != null)
				{
					last_hint = (last_hint + M.me.rand() % (hints.Length - 1)) % hints.Length;
					HUD.me.show_progress_with_hint( HUD.me.get_string( "sp_sh_downloading") + " " + curr_info().full_name, hints[last_hint]);
					if (g_bundle != null)
						HUD.me.hide_progress( false);
				}
				else
					HUD.me.show_progress( HUD.me.get_string( "sp_sh_downloading") + " " + curr_info().full_name);
				break;
			}

			case LS.MODEL_DOWNLOAD_ERROR:
			{
				HUD.me.message_box( "mb_download", string.Format( HUD.me.get_string( "mb_download_error"), param), new string[]{ "b_ok"}, -1, 0);
				break;
			}

			case LS.SHOOTING_DOWNLOAD_ERROR:
			{
				HUD.me.message_box( "mb_sr_download", string.Format( HUD.me.get_string( "mb_sr_download_error"), param), new string[]{ "b_ok"}, -1, 0);
				break;
			}

			case LS.INFO_DOWNLOAD_ERROR:
			{
				HUD.me.message_box( "mb_info_download", "mb_info_download_error", new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.DISASM:
			{
				// X-ray mode clears the camera to a flat colour; otherwise the skybox is drawn.
				Camera.main.clearFlags = Disasm.me.is_xray_enabled() ? CameraClearFlags.Color : CameraClearFlags.Skybox;
				
				HUD.me.clear();

				// The HUD is cleared first; then the Disasm notifier's own window is shown with
				// false.
				Disasm.me.get_notifier().show_wnd( false);
				
				break;
			}

			case LS.SHOOTING_RANGE:
			{
				// Setting n to null means the restore at the end leaves HUD.me.notifier null for
				// the shooting range.
				n = null;
				
				HUD.me.clear();
				
				break;
			}

			case LS.FINISHING_DISASM:
			{
				HUD.me.show_splash( "sp_finishing_game");
				break;
			}

			case LS.FINISHING_SHOOTING:
			{
				HUD.me.show_splash( "sp_finishing_shooting");
				break;
			}

			case LS.ACCESS_ACC:
			{
				HUD.me.show_splash( "sp_get_edit_acc");
				break;
			}

			case LS.GET_PROMO:
			{
				HUD.me.show_splash( "sp_get_promo");
				break;
			}

			case LS.OPER_ACH:
			{
				// In the tutorial this advances the tutorial stage and shows the tutorial's next
				// prompt instead of the achievement message.
				if ( is_tutorial())
				{
					inc_tutorial_stage();
					HUD.me.message_box( tutorial_title(), "mb_tutorial_operate2", new string[]{ "b_oper_continue", "b_oper_main_menu"}, 1, 0);
				}
				else
					HUD.me.message_box( "mb_oper_learned", game_fin_msg, new string[]{ "b_oper_continue", "b_oper_exit"}, -1, 1);
				break;
			}

			case LS.WAIT_UNLOCK:
			{
				HUD.me.show_splash( "sp_wait_unlock");
				break;
			}

			case LS.WAIT_UNLOCK_MODES:
			{
				HUD.me.show_splash( "sp_wait_unlock_modes");
				break;
			}

			case LS.BUY_EXP_CRED:
			{
				HUD.me.message_box( "mb_no_funds", "mb_no_funds_text", new string[]{ "b_purchase", "b_cancel"}, 0, 1);
				break;
			}

			case LS.INVITE_FRIENDS:
			{
				HUD.me.message_box( "mb_no_friends", string.Format( HUD.me.get_string( "mb_no_friends_text"), friends_need), new string[]{ "b_invite", "b_cancel"}, 0, 1);
				break;
			}

			case LS.BONUSES:
			{
				// The tutorial text rectangle is cleared only for the pairs reg_order 1 with stage
				// 8, and reg_order 6 with stage 13.
				if ( curr_info().reg_order == 1 && tutorial_stage == 8)
					clear_tutorial_text_rect();
				
				if ( curr_info().reg_order == 6 && tutorial_stage == 13)
					clear_tutorial_text_rect();
				
				HUD.me.message_box( "mb_finished", game_fin_msg, new string[]{ "b_ok"}, 0, -1);
				break;
			}

			case LS.BONUSES_SHOOTING:
			{
				HUD.me.message_box( "mb_shooting_finished", game_fin_msg, new string[]{ "b_ok"}, 0, -1);
				break;
			}

			case LS.GET_HISCORES:
			{
				HUD.me.show_splash( "sp_get_hiscores");
				break;
			}

			case LS.HISCORES:
			{
				// The score list is built only once per owner. configure_hiscores_elems runs on
				// every entry, for both hiscores and charts.
				if ( HUD.me.find_first_by_owner( C.OWNER_HISCRORES) == null)
					configure_score_list( C.OWNER_HISCRORES);

				configure_hiscores_elems();
				break;
			}

			case LS.GET_CHARTS:
			{
				HUD.me.show_splash( "sp_get_charts");
				break;
			}

			case LS.CHARTS:
			{
				if ( HUD.me.find_first_by_owner( C.OWNER_CHARTS) == null)
					configure_score_list( C.OWNER_CHARTS);

				configure_hiscores_elems();
				break;
			}

			case LS.ACH_INFO:
			{
				string ach_text = HUD.me.get_string( "ach_" + ach_info_index + "_text");
				
				info_t info = find_info_by_order( spidergrid_selected);
				if ( info != null && info.bonuses_str != null)
				{
					// The bonus entry for this achievement is split on ',', '-', '/' and ':'. One
					// part shows it as a points bonus. Two parts use both values when the first is
					// non-empty, so "5-200" uses 5 and 200, while "-200" uses only 200. More than
					// two parts adds nothing.
					string[] ss = info.bonuses_str[ ach_info_index].Split( new char[]{ ',', '-', '/', ':'});
					if ( ss.Length == 1)
						ach_text += "\n\n" + string.Format( HUD.me.get_string( "ach_bonus_p"), ss[0]);
					else if ( ss.Length == 2)
					{
						if ( ss[0] != string.Empty)
							ach_text += "\n\n" + string.Format( HUD.me.get_string( "ach_bonus_cp"), ss[0], ss[1]);
						else
							ach_text += "\n\n" + string.Format( HUD.me.get_string( "ach_bonus_c"), ss[1]);
					}
				}
				
				// For indices 6, 7 and 8, the finished text is formatted again with the matching
				// time1, time2 or time3 of the item as {0}.
				if ( M.INSIDE( ach_info_index, 6, 8) && info != null)
				{
					string score = string.Empty;
					switch ( ach_info_index)
					{
						case 6: score = info.time1; break;
						case 7: score = info.time2; break;
						case 8: score = info.time3; break;
					}
					ach_text = string.Format( ach_text, score);
				}
				
				// Every ACH_INFO display counts. The third one during tutorial stage 10 marks that
				// stage as finished.
				ach_click_count++;
				if ( tutorial_stage == 10 && ach_click_count == 3)
					tutorial_stage_finished = true;

				HUD.me.message_box( "ach_" + ach_info_index + "_title", ach_text, new string[]{ "b_close"}, 0, -1);
			
				break;
			}

			case LS.SETTINGS:
			{
				configure_settings();
				break;
			}

			case LS.GET_ACCOUNT:
			{
				// The account query for curr_friend_id is sent before the splash is shown.
				server_query( C.SERVER_QUERY.GET_ACCOUNT, new string[]{ "acc_id"}, new string[]{ curr_friend_id.ToString()});
				HUD.me.show_splash( "sp_get_account");
				break;
			}

			case LS.REGISTER:
			{
				configure_register();
				break;
			}

			case LS.REGISTERING:
			{
				HUD.me.show_splash( "sp_registering");
				break;
			}

			case LS.REGISTER_OK:
			{
				t = string.Format( HUD.me.get_string( "mb_reg_ok_text"), reg_email_str);
				HUD.me.message_box( "mb_reg_ok", t, new string[]{ "b_close"}, -1, -1);
				break;
			}

			case LS.REGISTER_FAIL:
			{
				t = HUD.me.get_string( "mb_reg_fail_text") + "\n" + HUD.me.get_string( reg_fail_msg);
				HUD.me.message_box( "mb_reg_fail", t, new string[]{ "b_close"}, -1, -1);
				break;
			}

			case LS.INVALID_REGISTER_PARAMS:
			{
				HUD.me.message_box( "mb_reg_error", "mb_inv_reg_params", new string[]{ "b_close"}, -1, -1);
				break;
			}

            case LS.NON_ASCII_PARAMS:
            {
                HUD.me.message_box("mb_reg_error", "mb_non_ascii_params", new string[]{ "b_close"}, -1, -1);
                break;
            }

			case LS.REGISTER_PASS_MISMATCH:
			{
				HUD.me.message_box( "mb_reg_error", "mb_reg_pass_mismatch", new string[]{ "b_close"}, -1, -1);
				break;
			}

			case LS.ACCOUNT:
			{
				configure_account();
				break;
			}

			case LS.STORE:
			{
				configure_store();
				break;
			}

			case LS.CATALOGUE:
			{
				configure_catalogue();
				break;
			}

			case LS.CAT_SEARCH:
			{
				configure_cat_search();
				break;
			}

			case LS.NOT_IMPLEMENTED:
			{
				HUD.me.message_box( "mb_notimp_title", "mb_notimp_text", new string[]{ "b_close"}, -1, 0);
				break;
			}

			case LS.ADD_FRIEND:
			{
				// With a social network object, the state is popped without a window, fullscreen
				// is left, and SN handles adding the friend. Without one, a name input box owned
				// by OWNER_FRIEND_NAME is shown.
				if ( SN != null)
				{
					pop_state_silent();
					Console.me.set_fullscreen( false);
					SN.add_friend();
				}
				else
					HUD.me.input_box( "ib_add_friend", "ib_friend", new string[]{ "b_ok", "b_cancel"}, 20, 10, C.OWNER_FRIEND_NAME);
				break;
			}

			case LS.ADDING_FRIEND:
			{
				HUD.me.show_splash( "sp_adding_friend", param);
				break;
			}

			case LS.ADD_FRIEND_RES_0:
			{
				t = string.Format( HUD.me.get_string( "mb_add_friend_ok"), param);
				HUD.me.message_box( "mb_add_friend_res", t, new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.ADD_FRIEND_RES_1:
			{
				t = string.Format( HUD.me.get_string( "mb_add_friend_no_acc"), param);
				HUD.me.message_box( "mb_add_friend_res", t, new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.ADD_FRIEND_RES_2:
			{
				t = string.Format( HUD.me.get_string( "mb_add_friend_added"), param);
				HUD.me.message_box( "mb_add_friend_res", t, new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.DELETE_FRIEND:
			{
				t = string.Format( HUD.me.get_string( "mb_del_friend_confirm"), param);
				HUD.me.message_box( "mb_del_friend", t, new string[]{ "b_ok", "b_cancel"}, -1, -1);
				break;
			}

			case LS.DELETING_FRIEND:
			{
				HUD.me.show_splash( "sp_deleting_friend", param);
				break;
			}

			case LS.DEL_FRIEND_RES_0:
			{
				t = string.Format( HUD.me.get_string( "mb_del_friend_ok"), param);
				HUD.me.message_box( "mb_del_friend_res", t, new string[]{ "b_ok"}, -1, -1);
				break;
			}
			
			case LS.DEL_FRIEND_RES_1:
			{
				t = string.Format( HUD.me.get_string( "mb_del_friend_fail"), param);
				HUD.me.message_box( "mb_del_friend_res", t, new string[]{ "b_ok"}, -1, -1);
				break;
			}
			
			case LS.SELECTING_FRIEND:
			{
				HUD.me.show_splash( "sp_selecting_friend");
				break;
			}
			
			case LS.SELECTING_PLAYER:
			{
				HUD.me.show_splash( "sp_selecting_player");
				break;
			}
			
			case LS.GET_INFO:
			{
				HUD.me.show_splash( "sp_get_info");
				break;
			}

			case LS.GET_SHOOTING:
			{
				HUD.me.show_splash( "sp_get_shooting");
				break;
			}

			case LS.INFO_DOWNLOADING:
			{
				HUD.me.show_progress( HUD.me.get_string( "sp_info_downloading") + " " + curr_info().full_name);
				break;
			}

			case LS.INTERNAL_ERROR:
			{
				HUD.me.message_box( "mb_internal_error", "mb_internal_error_text", new string[]{ "b_ok"}, -1, -1);
				break;
			}

			case LS.MODEL_INFO:
			{
				configure_model_info();
				break;
			}

			case LS.PREPARE_PURCHASE:
			{
				HUD.me.show_splash( "sp_prepare_purchase");
				break;
			}

			case LS.NEWS:
			{
				show_news_dialog();
				break;
			}

			case LS.GET_PURCHASES:
			{
				HUD.me.show_splash( "sp_get_purchases");
				break;
			}

			case LS.PURCHASES:
			{
				configure_purchases();
				break;
			}

			case LS.MENU_TUTORIAL:
			{
				// A SHOW_TUTORIAL event for loader_notifier is queued after C.TUTORIAL_DELAY, and
				// HUD input is turned off.
				event_queue_t.me.add_event( loader_notifier, C.TUTORIAL_DELAY, C.CODE.SHOW_TUTORIAL, 0, 0, C.EVENTS_GROUP_LOADER, null, 1, 0);
				HUD.me.input_enabled = false;
				break;
			}

			case LS.SCREENSHOT_TAKEN:
			{
				SN.screenshot_msg_box();
				break;
			}
		}
		
		// The notifier saved at the start is restored; for SHOOTING_RANGE, n was set to null
		// above.
		HUD.me.notifier = n;
	}
	
	/// <summary>
	/// id AUTO_ID skips the button check entirely. A real id is looked up so its flag bits can be
	/// read.
	/// </summary>
	public void start_disasm( C.H id, string model, Disasm.GAMEMODE mode)
	{
        if (id != C.H.AUTO_ID)
        {
            hud_elem_t btn = HUD.me.find_elem(id);

            // Flag bit 4 marks a locked mode. The id is stored because the MODE_LOCKED window
            // builds its message key from locked_btn_id.
            if ((btn.user_flags & 4u) != 0)
            {
                locked_btn_id = id;
                push_state(LS.MODE_LOCKED);
                return;
            }
            else
            {
                if (btn != null)
                    btn.user_flags &= ~2u;
            }
        }
		
		// The state is set to MODEL_ACCESS and the desired mode is stored before the GET query
		// goes out. The query sends the model and the mode's enum name.
		set_state( LS.MODEL_ACCESS);
		g_desired_game_mode = mode;
        server_query(C.SERVER_QUERY.GET, new string[] { "model", "mode" }, new string[] { model, mode.ToString() });
    }
	
	/// <summary>
	/// silent == 0 shows a wait splash first. Social networks with the refresh-friends feature refresh
	/// friends themselves; otherwise the server is queried.
	/// </summary>
	private void refresh_friends( int silent)
	{
		Console.echo( "refresh_friends ( " + silent + " )");

		if ( silent == 0)
			push_state( LS.ACCESS_ACC);
		// The silent value is passed unchanged to whichever path does the refresh.
		if ( SN != null && SN.feature_supported( C.SOCIAL_FEATURE_REFRESH_FRIENDS))
			SN.refresh_friends( silent);
		else
			query_GET_FRIENDS( silent);
	}
}

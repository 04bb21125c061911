/*
 * Reacts to message-box button presses and builds the catalogue search, settings, account and
 * store dialogs. handle_message_box switches on the current loader_state; most cases first
 * pop_state the dialog's own state and then push_state a follow-up state, set_state a new one or
 * send a server_query. The configure_* methods fill a modal box between begin_box and end_box. The
 * handler later reads the widgets they store in fields (cat_search_handler, the sett_* checkboxes,
 * sett_language). The chosen catalogue rubric and list line persist across runs in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Loader : MonoBehaviour
{
	/// <summary>
	/// Gets the index of the pressed button. Popping first means any state pushed afterwards sits
	/// on the state beneath the dialog, not on the dialog itself.
	/// </summary>
	void handle_message_box( int button )
	{
		switch ( loader_state )
		{
			case LS.PRIZE_FOR_POST :
				pop_state();		
				// In the editor the prize is queried directly; elsewhere the unlocked model is
				// reported through SN only when SN exists, and nothing happens otherwise.
				if( button == (int)C.H.TELL )
				{
					Console.echo( "TELL PRESSED" );
					
					if( Application.isEditor )
						query_unlocked_prize();
					else
					if( SN != null )
					{					
						info_t info = find_info_by_order( unlocked_order );
						
						SN.model_unlocked( info, "" );
					}
				}
				break;

			// This case pops no state here; SN's handler receives the button.
			case LS.WAITING_SOCIAL_LOGIN : SN.handle_sign_up_btn( button );							break;

			case LS.MENU_TUTORIAL :
				pop_state();
				handle_tutorial_box();
				break;

			case LS.PROMPT_REGISTER:
				pop_state();
				switch( button )
				{
					// Button 0 opens the registration form; button 1 only dismisses the prompt.
					case 0 : push_state( LS.REGISTER, "" );			break;
					case 1 :										break;
				}
				break;

			case LS.INVALID_REGISTER_PARAMS		:
			case LS.REGISTER_PASS_MISMATCH		:
			case LS.REGISTER_FAIL				:
			case LS.NON_ASCII_PARAMS			:
				// Each registration error box leads straight back to the registration form.
				pop_state();
				push_state( LS.REGISTER, "" );
				break;

			case LS.REGISTER_OK:
				pop_state();
				
				// When the state under REGISTER_OK is REGISTER_PREVENT_LOGIN_BOX, it is removed
				// too, so destroy_session starts from the state below it.
				if( loader_state == LS.REGISTER_PREVENT_LOGIN_BOX )	pop_state(); // special

				destroy_session( LS.LOGIN_BOX );
				break;

			case LS.REGISTER :
				pop_state();
				
				switch( button )
				{
					case 0 :
						
						// The widget values are copied into fields before validation and before
						// the query is built from them.
						reg_name_str  = reg_name_el.label;
					    reg_email_str = reg_email_el.label;
					    reg_pass_str  = reg_pass_el .label;
					    reg_pass2_str = reg_pass_el2.label;
					    reg_check     = reg_check_el.check;
						
						// The name must have at least 4 characters, the email must be non-empty
						// and pass IsValidEmail, and both passwords need at least 6 characters.
						// For example "bob" fails at length 3. The passwords are compared only
						// after these checks pass.
						if( reg_name_str.Length < 4 || reg_email_str == "" || reg_pass_str.Length < 6 || reg_pass2_str.Length < 6 || !IsValidEmail( reg_email_str ) )	push_state( LS.INVALID_REGISTER_PARAMS, "" );
						else
						if( reg_pass_str != reg_pass2_str )				push_state( LS.REGISTER_PASS_MISMATCH, "" );					
						else
						{
							// The two lists run in parallel: args[i] is the key for params_[i], so
							// both Add calls on a line must stay together.
							List<string> args = new List<string>();
							List<string> params_ = new List<string>();
	
							args.Add( "reg_name" ); params_.Add( reg_name_str );							
							args.Add( "reg_email" ); params_.Add( reg_email_str );
							args.Add( "reg_pass" ); params_.Add( reg_pass_str );
							// The checkbox is sent as "1" or "0".
							args.Add( "reg_subs" ); params_.Add( reg_check ? "1" : "0" );
							
							// The emulator copy of the query is made only when LOGIN_BOX is not
							// anywhere in the state stack.
							if( !contain_state( LS.LOGIN_BOX ) )
								Emulator.make_register_query( args, params_ );	
							
							// REGISTERING is pushed before the query goes out.
							push_state( LS.REGISTERING, "" );	
							server_query( C.SERVER_QUERY.REGISTER, args.ToArray(), params_.ToArray() );
						}
						break;
						
					// Cancel drops the extra REGISTER_PREVENT_LOGIN_BOX state in the same way
					// REGISTER_OK does.
					case 1 : if( loader_state == LS.REGISTER_PREVENT_LOGIN_BOX )	pop_state();	break; // special
				}
				break;

			// Expects at least one item in news. Each press marks news[0] as read on the server
			// and removes it. Button 1 then discards the rest, and button 0 shows the next item or
			// closes when none are left.
			case LS.NEWS :
				new_model_info = null;
				server_query( C.SERVER_QUERY.NEWS_READED, new string[]{ "news_id" }, new string[]{ news[ 0 ].news_id } );
				news.RemoveAt( 0 );
				
				switch( button )
				{
					case 1 : news.Clear(); pop_state();							break;
					case 0 : if( news.Count > 0 ) show_news_dialog(); else pop_state();	break;
				}				
				break;
			
			case LS.CAT_SEARCH :
				pop_state();

				// Only button 0 with a non-empty result list opens a model.
				if( button == 0 && cat_search_handler.list.Count > 0 )
				{
					// The list holds full names from build_sorted_infos_list, so
					// find_info_by_full_name maps the chosen row back to its info_t.
					string str = cat_search_handler.list[ cat_search_handler.cur_line ];
					info_t info = find_info_by_full_name( str );

					if( info != null )
					{
						// A cat_name containing "Gun" selects the guns rubric; anything else
						// selects maps. The table is rebuilt before the scan below.
						select_catalogue_rubric( info.cat_name.Contains( "Gun" ) ? C.H.CAT_GUNS : C.H.CAT_MAPS );

						// Rows are matched by reference. The first matching row is selected,
						// announced and opened as if double-clicked, and then the loop stops.
						for( int i = 0; i < cat_list_handler.num_lines; i++ )
						{
							cat_line_t line; info_t info_;
							cat_list_handler.get_line_or_info( i, out line, out info_ );

							if( info == info_ )
							{								
								cat_list_handler.sel_custom_list_line( i );
								cat_list_handler.cur_line_changed();
								cat_list_handler.handle_dbl_click( 0 );
								break;
							}
						}
					}
				}

				break;
			
			case LS.FEATURED :			pop_state();		break;
			case LS.CAT_MODEL :			pop_state();		break;
			case LS.INTERNAL_ERROR :	pop_state();		break;
			
			case LS.DELETE_FRIEND :
				pop_state();
				
				if( button == 0 )
				{
					// The friend name is read before the state changes and is passed both as the
					// state argument and as the query parameter.
					string name = get_curr_friend();
					push_state( LS.DELETING_FRIEND, name );
					server_query( C.SERVER_QUERY.DELETE_FRIEND, new string[]{ "friend_name" }, new string[]{ name } );											
				}
				break;
			
			// These errors do not pop the dialog; destroy_session moves to LOGIN_BOX instead.
			case LS.INVALID_SESSION		:	destroy_session( LS.LOGIN_BOX );	break;
			case LS.SERVER_NETWORK_ERROR:	destroy_session( LS.LOGIN_BOX );	break;
			case LS.SERVER_REPLY_ERROR	:	destroy_session( LS.LOGIN_BOX );	break;
			case LS.SERVER_REPLY_CORRUPTED:	destroy_session( LS.LOGIN_BOX );	break;

			case LS.VK_ORDER_SUCCEEDED	:
			case LS.VK_ORDER_ERROR		:
				pop_state();
				break;

			case LS.SPECIAL_MISSION :
				pop_state();
				// The reward query is sent only if the mission was completed.
				if( special_mission_done )
				{
					server_query( C.SERVER_QUERY.SPECIAL_MISSION, null, null );
                	push_state( LS.WAIT_SPECIAL_MISSION, "" );
               	}
				break;

			case LS.WELCOME_PRIZE :
				pop_state();
				// After the welcome prize, pending news is shown.
				if( news.Count > 0 )
					push_state( LS.NEWS, "" );
				break;

			case LS.SHOOTING_DISABLED :
			case LS.MODE_LOCKED :
				pop_state();
				if( button == 0 )
				{
					// Needs points >= price: with price 100 and 80 points, the credits prompt
					// appears instead. The query sends the current model's reg_order and the SN
					// id, or "" without SN.
					if( unlock_modes_price <= self_acc_info.points )
					{
						push_state( LS.WAIT_UNLOCK_MODES );
						server_query( C.SERVER_QUERY.UNLOCK_MODES, new string[]{ "model", "client" }, new string[]{ "" + curr_info().reg_order, SN != null ? SN.id : "" } );
					}
					else push_state( LS.BUY_EXP_CRED );
				}
				break;
			
			case LS.LOGIN_FAIL :				
				switch( fail_reason )
				{
					// After a password failure, button 1 also opens the restore page. Either way
					// the cached credentials are deleted and the login box returns. A version
					// failure runs the console command "reload 1" and leaves the state as it is.
					case FAIL_REASON.PASSWORD : if( button == 1 ) open_url( M.server_url() + "/v/restore.php" );
												HUD.me.delete_cached_login_pass();
												set_state( LS.LOGIN_BOX );
												break;
					
					case FAIL_REASON.VERSION : Console.me.exec_text( "reload 1" ); break;
					
					default : HUD.me.delete_cached_login_pass();
							  set_state( LS.LOGIN_BOX );
							  break;
				}
				break;
			
			// Download and access errors on a model replace the whole state with GRID_MODEL
			// instead of popping.
			case LS.MODEL_ACCESS_DENIED :		set_state( LS.GRID_MODEL );		break;
			case LS.MODEL_DOWNLOAD_ERROR :		set_state( LS.GRID_MODEL );		break;
			case LS.SHOOTING_DOWNLOAD_ERROR :	pop_state();					break;
			case LS.INFO_DOWNLOAD_ERROR :		pop_state();					break;

			case LS.OPER_ACH :
				pop_state();
				
				// Button 1 ends the disasm session with zero values and false.
				if( button == 1 )	finish_disasm( Disasm.me.g_mode, 0, 0, 0, false );
				break;

			case LS.WAIT_UNLOCK :				pop_state();					break;
			case LS.WAIT_UNLOCK_MODES :			pop_state();					break;

			case LS.INVITE_FRIENDS :
				pop_state();
				// Unregistered users are sent to the registration prompt instead of the requested
				// action.
				if( button == 0 )	push_state( unregistered ? LS.PROMPT_REGISTER : LS.ADD_FRIEND );
				break;

			case LS.BUY_EXP_CRED :
				pop_state();
				if( button == 0 )	push_state( unregistered ? LS.PROMPT_REGISTER : LS.STORE );
				break;

			case LS.BONUSES_SHOOTING :			pop_state();					break;

			case LS.BONUSES :
				// Two tutorial checks run one after the other. Model order 1 at stage 8 also
				// resets ach_click_count before advancing, and model order 6 at stage 13 advances.
				set_state( LS.GRID_MODEL );
				
				if( curr_info().reg_order == 1 )
				if( tutorial_stage == 8 )
				{
					ach_click_count = 0;
					inc_tutorial_stage();
					configure_tutorial();
				}

				if( curr_info().reg_order == 6 )
				if( tutorial_stage == 13 )
				{
					inc_tutorial_stage();
					configure_tutorial();
				}
				break;

			case LS.ACH_INFO :
				pop_state();
				// Achievement info advances the tutorial only at stage 10, after exactly 3
				// achievement clicks.
				if( tutorial_stage == 10 && ach_click_count == 3 )
				{
					inc_tutorial_stage();
					configure_tutorial();
				}
				break;

			case LS.NOT_IMPLEMENTED :			pop_state();					break;
			
			case LS.SETTINGS :			
				pop_state();
				// Only button 0 commits the settings; any other button drops the edits. The Disasm
				// pop below runs for every button.
				switch( button )
				{
					case 0 :
						
						Console.echo( ">>>>> Changing Language" );
						
						cv_autofocus.set_value  ( sett_autofocus  .check ? "1" : "0" );
						HUD.me.cv_playsounds.set_value( sett_playsounds.check ? "1" : "0" );
						
						// Music is touched only when the checkbox differs from the cvar. Turning
						// it on plays the existing source or, when no music is loaded yet, starts
						// a download.
						if( HUD.me.cv_playmusic.get_bool() != sett_playmusic.check )
						{
							HUD.me.cv_playmusic.set_value( sett_playmusic.check ? "1" : "0" );
							
							if( sett_playmusic.check )
							{
								if( music_source != null )				music_source.Play();
								else
								if( !music_loaded )						download_music( null );
							}
							else
							if( music_source != null )					music_source.Stop();
						}
						
						// Rows of sett_language index into languages, so the list built in
						// configure_settings must keep the same order as that array.
						HUD.me.set_lang( languages[ sett_language.cur_line ], false, true );
						reload_localizables();
						
						loader_notifier.show_wnd( true );
						
						// The cvars are saved once every value above has been set.
						Console.me.save_cvars( "LS.SETTINGS" );

						// Fullscreen is switched only when the checkbox differs from the current
						// mode.
						if( sett_fullscreen.check != Screen.fullScreen )
						    Console.me.set_fullscreen( sett_fullscreen.check );
						
						break;
				}

				if( Disasm.me != null )				Disasm.me.pop_gamestate( 1 );		// exit from disasm
				break;

			case LS.BOOSTER_STORE :
				pop_state();
				if( button == 0 )
				{
					initiate_purchase( C.H.BUY_BOOSTER );
				}
				break;

			case LS.QUIZZ_RESULTS :							
				quizz_handler = null;
				pop_state();
				break;

			case LS.QUIZZ_CHEAT :				pop_state();	break;
			case LS.QUIZZ_WAIT :				pop_state();	break;

			case LS.QUIZZ_INFO :
				// Button 0 stores quizz_info = 1. The quiz start query is sent for either button.
				if( button == 0 )	PlayerPrefs.SetInt( "quizz_info", 1 );
				pop_state();
				send_start_quizz_query();
				break;

			case LS.QUIZZ :						pop_state();	break;

			case LS.ACCOUNT :
				// Cleared here so that closing the store does not reopen the account unless
				// configure_account runs again.
				account_shown = false;	// for automatic account open from Store or Purchases
				pop_state();
				
				// Same condition configure_account uses to offer the edit and purchases buttons;
				// otherwise the box has only the close button.
				if( SN == null && curr_friend_id < 0 )
				switch( button )
				{
					case 0 : push_state( LS.ACCESS_ACC ); server_query( C.SERVER_QUERY.ACC_EDIT, null, null ); break;
					case 1 : push_state( LS.GET_PURCHASES ); server_query( C.SERVER_QUERY.GET_PURCHASES, null, null ); break;
				}

				if( need_configure_friends )	configure_friends();
				break;

			case LS.STORE :				
				pop_state();
				// A store opened while the account was shown returns to the account.
				if( account_shown )	push_state( LS.ACCOUNT );
				break;

		    case LS.ADD_FRIEND_RES_0 :
		    case LS.ADD_FRIEND_RES_1 :
		    case LS.ADD_FRIEND_RES_2 :
			case LS.DEL_FRIEND_RES_0 :
			case LS.DEL_FRIEND_RES_1 :
				pop_state();
	          	break;

			case LS.PURCHASES :
				pop_state();
				// Closing purchases returns to the account view.
				push_state( LS.ACCOUNT );
                break;
            
			case LS.SCREENSHOT_TAKEN :
				pop_state();
				break;
		}
	}
	
	/// <summary>
	/// Keeps the full names of me.infos that contain mask, ignoring case, and sorts them with
	/// List.Sort. An empty mask keeps every entry. For example "GUN" becomes "gun" and matches "Big
	/// Gun". Equal full names appear once per entry.
	/// </summary>
	public List< string > build_sorted_infos_list( string mask )
	{
		List< string > sorted_infos = new List< string >();
		mask = mask.ToLower();
		
		foreach( KeyValuePair< string, info_t > kvp in me.infos )
		{
			info_t info = kvp.Value;

			if( mask != "" && !info.full_name.ToLower().Contains( mask ) ) continue;
		
			sorted_infos.Add( info.full_name );
		}		
		sorted_infos.Sort();
	
		return sorted_infos;
	}

	public void configure_cat_search()
	{
		// When begin_box returns false, nothing is built and cat_search_handler is left unchanged.
		if( !HUD.me.begin_box( "cat_search_title", new string[]{ "cat_b_search", "b_cancel" }, HUD.HUDF_MSG_BOX, C.OWNER_CAT_SEARCH, 400 ) )
			return;
		
		HUD.me.box.mb_width = 400;

		hud_elem_t label = HUD.me.add_label( C.H.AUTO_ID, 0, 0, 0, 0, "cat_search_prompt", HUD.me.box.text_color, HUD.HUDF_INPUT_BOX | HUD.HUDF_SHADOW, C.OWNER_CAT_SEARCH );
		// The field sits 5 pixels under the prompt, a blank spacer label at +25 and the list at
		// +35, all measured from the prompt's height.
		hud_elem_t field = HUD.me.add_text_field( C.H.CAT_SEARCH_FIELD, 0, (int)label.r.height + 5, HUD.me.box.mb_width, 20, "", Color.white, HUD.HUDF_INPUT_BOX, C.OWNER_CAT_SEARCH );
		HUD.me.add_label( C.H.AUTO_ID, 0, (int)label.r.height + 25, 0, 10, " ", HUD.me.box.text_color, HUD.HUDF_INPUT_BOX | HUD.HUDF_SHADOW, C.OWNER_CAT_SEARCH );
		
		// Keyboard input goes to the search field first.
		HUD.me.focused_control = field;
		
		// The label variable is reused for the list. Its handler is stored in cat_search_handler,
		// which the CAT_SEARCH case reads for list and cur_line.
		label = HUD.me.add_list( C.H.CAT_SEARCH_LIST, 0, (int)label.r.height + 35, HUD.me.box.mb_width, 300, build_sorted_infos_list( "" ), 10, 0, C.OWNER_CAT_SEARCH );
		string_list_handler_t sh = (string_list_handler_t)label.handler;
		cat_search_handler = sh;
		label.f_color = C.me.white_60;
		label.f_color_press = C.me.white_100;
		// The first row is preselected.
		sh.cur_line = 0;
		sh.scrollbar_w = 4;
		sh.scrollbar_dx = -6;
		sh.scrollbar_color = C.me.white_60;

		HUD.me.end_box();
	}

	public void configure_settings()
	{
		if( !HUD.me.begin_box( "sett_title", new string[]{ "b_save", "b_cancel" }, HUD.HUDF_MSG_BOX, C.OWNER_SETTINGS, 400 ) )
			return;

		HUD.me.box.mb_width = 400;
		// Doubles the body borders set by begin_box.
		HUD.me.box.body_border_x *= 2;
		HUD.me.box.body_border_y *= 2;

		// Each checkbox starts from its current setting. The rows are 25 pixels apart.
		sett_fullscreen   		= new hud_elem_t( HUD_ELEM.CHECK_BOX, C.H.AUTO_ID, 0,  0, -1, -1, "sett_fullscreen"  , HUD.HUDF_SHADOW, C.OWNER_SETTINGS ); sett_fullscreen  .check = Screen.fullScreen; sett_fullscreen.f_color = HUD.me.box.text_color; HUD.me.add_elem( sett_fullscreen   );
		sett_autofocus    		= new hud_elem_t( HUD_ELEM.CHECK_BOX, C.H.AUTO_ID, 0, 25, -1, -1, "sett_autofocus"   , HUD.HUDF_SHADOW, C.OWNER_SETTINGS ); sett_autofocus  .check = cv_autofocus.get_int() != 0; sett_autofocus.f_color = HUD.me.box.text_color; HUD.me.add_elem( sett_autofocus    );
		sett_playsounds	 		= new hud_elem_t( HUD_ELEM.CHECK_BOX, C.H.AUTO_ID, 0, 50, -1, -1, "sett_playsounds"  , HUD.HUDF_SHADOW, C.OWNER_SETTINGS ); sett_playsounds .check = HUD.me.cv_playsounds.get_int() != 0; sett_playsounds.f_color = HUD.me.box.text_color; HUD.me.add_elem( sett_playsounds 	);
		sett_playmusic   		= new hud_elem_t( HUD_ELEM.CHECK_BOX, C.H.AUTO_ID, 0, 75, -1, -1, "sett_playmusic"   , HUD.HUDF_SHADOW, C.OWNER_SETTINGS ); sett_playmusic  .check = HUD.me.cv_playmusic.get_int() != 0; sett_playmusic.f_color = HUD.me.box.text_color; HUD.me.add_elem( sett_playmusic    );

		List< string > lang_list = new List< string >();
		
		// Row order auto, en, ru must match the languages array used by the SETTINGS handler.
		lang_list.Add( HUD.me.get_string( "lang_auto" ) );
		lang_list.Add( HUD.me.get_string( "lang_en" ) );
		lang_list.Add( HUD.me.get_string( "lang_ru" ) );

		hud_elem_t label = HUD.me.add_list( C.H.AUTO_ID, 200, 0, 200, 200, lang_list, 10, 0, C.OWNER_SETTINGS );
		sett_language = (string_list_handler_t)label.handler;
		label.f_color = C.me.green_50;
		label.f_color_press = C.me.green_90;
		// Row 0 is the default. It is replaced by the index whose languages entry equals the
		// current cv_lang value, if any.
		sett_language.cur_line = 0;
		string cur_lang = HUD.me.cv_lang.get_string();
		for( int i = 0; i < languages.Length; i++ )
			if( languages[ i ] == cur_lang )
			{
				sett_language.cur_line = i;
				break;
			}

		// The caption is placed 15 pixels above the list, across its full width.
		HUD.me.add_label( C.H.AUTO_ID, (int)label.r.x, (int)label.r.y - 15, (int)label.r.width, (int)label.r.height, "sett_language", C.me.white_80, 2, C.OWNER_SETTINGS );

		HUD.me.end_box( 0 );
	}

	public void configure_account()
	{
		// Own non-SN accounts get edit and purchases buttons before close; friends and SN accounts
		// get only close.
		if( !HUD.me.begin_box( HUD.me.get_string( "acc_title" ) + " '" + acc_info().name + "'", SN == null && curr_friend_id < 0 ? new string[]{ "acc_edit_account", "acc_purchases", "b_close" } : new string[]{ "b_close" }, HUD.HUDF_MSG_BOX, C.OWNER_ACCOUNT, 400 ) )
			return;

		// account_shown lets STORE and PURCHASES come back here. need_configure_friends is cleared
		// until the handler sees it set again.
		account_shown = true;
		need_configure_friends = false;

			// account
		
		int x = 0;
		int y = 0;
		
		// The left column is dx1 (80) for captions plus dx2 (170) for values. The second column
		// starts at dx1+dx2+dx3 = 270, with values at +dx4 (90) and dx5 (60) wide.
		int dy = 24;
		int dx1 = 80;
		int dx2 = 170;
		int dx3 = 20;
		int dx4 = 90;
		int dx5 = 60;
		int dx6 = 64;
		int dx7 = 5;
		int dx8 = 30;
	
		uint style = 0;
		Color header_color = HUD.me.cv_mb_text_color.get_color();

		Color text_color = C.me.white_90;
		Color box_color = C.me.white_15;
		Color btn_color = C.me.green_50;

			// _ACCOUNT_INFO_
		
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_account_info", header_color, 0, HUD.me.get_curr_modal() );

			// _NAME_
		
		y += dy;
		// The name is shortened to fit the 170-pixel value box.
		string str = HUD.me.cut_string_to_fit_width( style, acc_info().name, dx2 );
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_name", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx1 + x, y, dx2, 20, str, text_color, box_color, 0, HUD.me.get_curr_modal() );

			// _EMAIL_
		
		y += dy;
		
		// y still advances when a row is skipped, so the rows below stay aligned.
		if( SN == null ) // no email for SN account
		{
			// A friend's email is replaced by "email_hidden" rather than shown shortened.
			str = curr_friend_id < 0 ? HUD.me.cut_string_to_fit_width( style, acc_info().email, dx2 ) : "email_hidden"; // do not show email partially

			HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_email", header_color, 0, HUD.me.get_curr_modal() );
			HUD.me.add_label_with_rect( C.H.AUTO_ID, dx1 + x, y, dx2, 20, str, text_color, box_color, 0, HUD.me.get_curr_modal() );
		}
		
			// _SUBSCRIBE_
		
		y += dy;

		if( SN == null && curr_friend_id < 0 ) // not for SN account
		{		
			HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_subscribe", header_color, 0, HUD.me.get_curr_modal() );

			// Right-aligned in the value column: x = 80+170-64 = 186.
			HUD.me.add_label_with_rect( C.H.AUTO_ID, x + dx1 + dx2 - dx6, y, dx6, 20, "Yes", text_color, box_color, 2, HUD.me.get_curr_modal() );
		}
		
		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_userpic", header_color, 0, HUD.me.get_curr_modal() );
		// A 64×64 userpic at x = 186, the same right edge as the value boxes.
		HUD.me.add_custom( C.H.AUTO_ID, x + dx2 + dx1 - 64, y, 64, 64, new userpic_handler_t( acc_info().photo ), 0, HUD.me.get_curr_modal() );

		// separator
		x = dx1 + dx2 + dx3;
		y = 0;

			// _SCORE_
		
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_game_state", header_color, 0, HUD.me.get_curr_modal() );

		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_score", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx4 + x, y, dx5, 20, acc_info().score_str(), text_color, box_color, 1, HUD.me.get_curr_modal() );

			// _POINTS_
		
		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_points", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx4 + x, y, dx5, 20, acc_info().points_str(), text_color, box_color, 1, HUD.me.get_curr_modal() );
		// "+" buttons appear only on the own account, at 90+60+5 = 155 pixels into the column.
		if( curr_friend_id < 0 ) HUD.me.add_button( C.H.ADD_POINTS, dx4 + dx5 + dx7 + x, y, dx8, 20, "+", 0, HUD.me.get_curr_modal() );

			// _CREDITS_
		
		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_credits", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx4 + x, y, dx5, 20, acc_info().credits_str(), text_color, box_color, 1, HUD.me.get_curr_modal() );
		if( curr_friend_id < 0 ) HUD.me.add_button( C.H.ADD_CREDITS, dx4 + dx5 + dx7 + x, y, dx8, 20, "+", 0, HUD.me.get_curr_modal() );

			// _PLACE_

		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_place", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx4 + x, y, dx5, 20, acc_info().place.ToString(), text_color, box_color, 1, HUD.me.get_curr_modal() );

			// _PROGRESS_
		
		y += dy;
		HUD.me.add_label( C.H.AUTO_ID, x, y, 0, 0, "acc_progress", header_color, 0, HUD.me.get_curr_modal() );
		HUD.me.add_label_with_rect( C.H.AUTO_ID, dx4 + x, y, dx5, 20, acc_info().progress, text_color, box_color, 1, HUD.me.get_curr_modal() );
		
			// _SERVICES_
		
				// stats
		
		int tmp_y = y;

		// Stats go below the left column, 48 pixels down, 250 wide and 140 high.
		x = 0; y += 2*dy;
		int w = dx1 + dx2;
		int h = 140;
		
		// Each line joins a localized caption and a value with the <rt> tag.
		string[] stats = new string[]
		{
			HUD.me.get_string( "acc_sessions" 		) + "<rt>" + acc_info().num_sessions.ToString(),
			HUD.me.get_string( "acc_models" 		) + "<rt>" + acc_info().num_models.ToString(),
			HUD.me.get_string( "acc_achievements" 	) + "<rt>" + acc_info().num_achs.ToString(),
			HUD.me.get_string( "acc_time_spent" 	) + "<rt>" + acc_info().game_time,
			HUD.me.get_string( "acc_register" 		) + "<rt>" + acc_info().register_date,
		};
		
		List< string > stats_list =  new List< string >();
		
		foreach( string line in stats )
			stats_list.Add( line );
		
		// Only a friend's view adds the last-game time.
		if( curr_friend_id >= 0 )
		{
			string[] more_stats = new string[]
			{
				HUD.me.get_string( "acc_lg_time" 		) + "<rt>" + acc_info().lg_time
			};
			
			foreach( string line in more_stats )
				stats_list.Add( line );
		}
		
		if( acc_info().is_debug() )
			stats_list.Add( HUD.me.get_string( "acc_debug_account" ) + "<rt>" + "+" );

		if( acc_info().is_map_opened() )
			stats_list.Add( HUD.me.get_string( "acc_map_opened" ) + "<rt>" + "+" );
		
		if( acc_info().is_lifetime_access() )
			stats_list.Add( HUD.me.get_string( "acc_lifetime_access" ) + "<rt>" + "+" );
		
		// The header label is added after the list at y+2, so it lands over the list's top edge.
		hud_elem_t label = HUD.me.add_list( C.H.STATS_LIST, x, y, w, h, stats_list, 20, 0, HUD.me.get_curr_modal() );
		label.f_color = btn_color;
		label.f_color_press = btn_color;
			
		HUD.me.add_label( C.H.AUTO_ID, x, y + 2, 0, 0, "acc_stats", header_color, 0, HUD.me.get_curr_modal() );
		
				// friends

		x = dx1 + dx2 + dx3; y = tmp_y + 2*dy;
		
		// fw = 90+60+5+30 = 185, the width of the second column including the "+" buttons.
		int fw = dx4 + dx5 + dx7 + dx8;

		if( SN == null )
		{
			List< string > friends_list =  new List< string >();
			foreach( friend_t friend in acc_info().friends )
				friends_list.Add( friend.name );

		    label = HUD.me.add_list( C.H.FRIENDS_LIST, x, y, fw, h, friends_list, 20, 0, HUD.me.get_curr_modal() );
		    label.f_color = C.me.green_50;
		    label.f_color_press = C.me.green_90;
	   
			HUD.me.add_label( C.H.AUTO_ID, x, y + 2, 0, 0, "acc_friends", header_color, 0, HUD.me.get_curr_modal() );
		
				// friends menu
		
			if( curr_friend_id < 0 )
				HUD.me.label_menu( x, y + h - 20, fw, 1, new string[]{ "b_add_friend", "b_delete_friend" }, new C.H[]{ C.H.BTN_ADD_FRIEND, C.H.BTN_DEL_FRIEND }, C.me.white_65, label_menu_color_h, 0, HUD.me.get_curr_modal() );
		}

			// other
		
		x += fw + 10;
		// The third column starts at 270+185+10 = 465 and is reset to the top.
		y = 0;
		w = 160;
		
		List< string > latest_list = new List< string >();
				
		string latest_flags = acc_info().latest;
		// latest holds model orders separated by '|'; empty pieces are dropped, so "3|12|" gives 3
		// and 12. int.Parse throws on a non-numeric piece.
		string[] latest_flags_list = latest_flags.Split( new char[]{ '|' }, StringSplitOptions.RemoveEmptyEntries );
		
		foreach( string flag in latest_flags_list )
		{
			int order = int.Parse( flag );
			info_t info = find_info_by_order( order );
			
			// Orders with no matching info are logged and skipped.
			if( info == null )
			{
				Console.echo( "*** order of last model not found: " + order );
				continue;
			}
			
			latest_list.Add( info.short_name );
		}
		
		// Height 10*20+9 = 209.
		label = HUD.me.add_list( C.H.LATEST_MODELS, x, y, w, 10*20 + 9, latest_list, 10, 0, HUD.me.get_curr_modal() );
		label.f_color = C.me.green_50;
		label.f_color_press = C.me.green_90;

		HUD.me.add_label( C.H.AUTO_ID, x + 1, y + 2, 0, 0, "acc_latest", header_color, 0, HUD.me.get_curr_modal() );
		
			// _END_

		HUD.me.end_box();
	}

	public void configure_store()
	{
		// buy and name are parallel, and k walks both. The grid below uses entries 0–6, and the
		// last two are BUY_MAP and BUY_LIFETIME.
		C.H[] buy = new C.H[]{ C.H.BUY_EXP_1, C.H.BUY_CR_1, C.H.BUY_EXP_2, C.H.BUY_CR_2, C.H.BUY_EXP_3, C.H.BUY_CR_3, C.H.BUY_EXP_4, C.H.BUY_MAP, C.H.BUY_LIFETIME };
		string[] name = new string[]{ "b_buy_exp_1", "b_buy_cr_1", "b_buy_exp_2", "b_buy_cr_2", "b_buy_exp_3", "b_buy_cr_3", "b_buy_exp_4", "b_buy_map", "b_buy_lifetime" };
		
		if( !HUD.me.begin_box( HUD.me.get_string( "shop_title" ), new string[]{ "b_close" }, HUD.HUDF_MSG_BOX, C.OWNER_STORE, 400 ) )
			return;

		int dy = 0;
		int dx = 180;
		int h = 40;
		
		int k = 0;
		
		for( int i = 0; i < 4; i++ )
		{
			for( int j = 0; j < 2; j++ )
			{
				// A 4×2 grid with its last cell skipped gives 7 buttons, in columns at x = 0 and
				// 195.
				if( i == 3 && j == 1 ) continue;
				
				int x = ( dx + 15 ) * j;
				HUD.me.add_button( buy[ k ], x, dy, dx, h, name[ k ], 0, HUD.me.get_curr_modal() );		k++;
			}
			// Rows are h+10 = 50 pixels apart.
			dy += h + 10;
		}

		dy += 20;
		// Flags 'M' and 'A' pair with BUY_MAP and BUY_LIFETIME. A button is hidden when its flag
		// is set or lifetime access is held, but k still advances to keep the pairing.
		char[] flags = new char[]{ 'M', 'A' };
		for( int i = 0; i < 2; i++ )
		{
			if( !self_acc_info.test_flag( flags[ i ] ) && !self_acc_info.is_lifetime_access() )
			{
				int x = ( dx + 15 ) * i;
				HUD.me.add_button( buy[ k ], x, dy, dx, h, name[ k ], 0, HUD.me.get_curr_modal() );		
			}
			k++;
		}		
		
		// The borders are set after the buttons and before end_box.
		HUD.me.box.body_border_x = 20;
		HUD.me.box.body_border_y = 20;

		HUD.me.end_box();
	}

	void select_catalogue_rubric( C.H id )
	{
		// Stores the enum name as text.
		PlayerPrefs.SetString( "cat_rubric", id.ToString() );
		
		// cat_highlighted supplies the id used in the PlayerPrefs key read by
		// select_stored_cat_line.
		cat_highlighted = HUD.me.find_elem( id );

		cat_list_handler.build_table( id );

		select_stored_cat_line();
	}

	void select_stored_cat_line()
	{
		// The stored line is 1-based. A missing key gives 0, which fails the range check, so
		// nothing is selected. A stored 3 selects row 2.
		int k = PlayerPrefs.GetInt( "cat_line_" + cat_highlighted.id );
		
		if( M.INSIDE( k, 1, cat_list_handler.num_lines ) )
		{
		    cat_list_handler.sel_custom_list_line( k - 1 );
		}		
	}
}

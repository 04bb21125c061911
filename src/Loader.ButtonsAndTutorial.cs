/*
 * Routes HUD button releases to state changes, server queries and purchases for the loader, parses
 * server replies (achievements, player preferences, shop entries, highlighted buttons, prices),
 * ends a login session, steps through a numbered tutorial and streams background music. Most
 * actions go through push_state/pop_state on a state stack and through server_query. Actions on
 * the selected model use the info found from spidergrid_selected. Tutorial progress lives in
 * tutorial_stage, which inc_tutorial_stage advances and reports to the server. Hiscore and chart
 * buttons set g_hiscore_range or g_rating_group before downloading, and configure_hiscores_elems
 * colors the matching button green.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;


public partial class Loader : MonoBehaviour
{
	/// <summary>
	/// Acts only on button-up events; while in QUIZZ state every id is passed to handle_quizz_btn
	/// as an int instead of the switch below.
	/// </summary>
	public void handle_hud_btn( C.H id, BTN_EVENT ev, bool is_pick = false )
	{
		if ( ev != BTN_EVENT.UP )
			return;

		if ( loader_state == LS.QUIZZ ) {
			handle_quizz_btn( (int) id );
			return;
		}

		// Looked up once for the cases that act on the selected model; it is null when no model
		// has that order, which the model-info and shooting-range cases check.
		info_t info = find_info_by_order( spidergrid_selected );

		switch ( id )
		{

		case C.H.BTN_FRIEND_PAGE:
			SN.open_friend_page( friend_acc_info );
			break;

		case C.H.BTN_SPECIAL_MISSION:
			push_state( LS.SPECIAL_MISSION );
			break;

		case C.H.BTN_PERMISSIONS:
			Console.me.set_fullscreen( false );
			SN.require_permissions();
			break;

		case C.H.BUY_BOOSTER:
			if ( booster_state == BOOSTER_STATE.ACTIVE )
				break;
			push_state( LS.BOOSTER_STORE );
			break;

		case C.H.BTN_QUIZZ:
			if ( !is_quizz_enabled() ) {
				push_state( LS.QUIZZ_WAIT );
				break;
			}
			// The info screen is shown until the quizz_info preference reads 1; PlayerPrefs.GetInt
			// returns 0 for a missing key, so a first-time player sees it before the quiz starts.
			if ( PlayerPrefs.GetInt( "quizz_info" ) != 1 ) {
				push_state( LS.QUIZZ_INFO );
				break;
			}
			send_start_quizz_query();
			break;

		case C.H.NEXT_HINT:
			// Cycles through hints; with 3 hints, last_hint 2 wraps to 0.
			last_hint = (last_hint + 1) % hints.Length;
			HUD.me.set_progress_hint( hints[last_hint] );
			break;

		case C.H.BTN_FRIENDS_PREV:
			friends_strip_offset -= friends_strip_size;
			M.CLAMP_LO( ref friends_strip_offset, 0 );
			break;

		case C.H.BTN_FRIENDS_NEXT:
			// Advances one strip only when the friend count is at least offset + size - 1; with
			// offset 0 and size 5, four friends are enough to move to offset 5.
			if ( self_acc_info.friends.Count >= friends_strip_offset + friends_strip_size - 1 )
				friends_strip_offset += friends_strip_size;
			break;

		case C.H.BTN_FRIENDS_REFRESH:
			refresh_friends( 0 );
			break;

		case C.H.LNK_NOBLE:
			open_url( "http://studio.example" );
			break;

		case C.H.BTN_FIELD_STRIP:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.FIELD_STRIP );
			break;
		case C.H.BTN_DISASSEMBLY:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.DISASSEMBLY );
			break;
		case C.H.BTN_ASSEMBLY:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.ASSEMBLY );
			break;
		case C.H.BTN_OPERATE:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.OPERATE );
			break;
		case C.H.BTN_GAME:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.GAME );
			break;
		case C.H.BTN_SUPER_GAME:
			start_disasm( id, info.identifier, Disasm.GAMEMODE.SUPER_GAME );
			break;

		case C.H.BTN_PURCHASE:
			// Registered players always go to the unlock check; unregistered ones do only when the
			// price asks for points, otherwise they are asked to register.
			if ( !unregistered || info.price.points > 0 )
				initiate_unlock( info, false );
			else
				push_state( LS.PROMPT_REGISTER );
			break;
		case C.H.BTN_PURCHASE2:
			if ( !unregistered || info.price2.points > 0 )
				initiate_unlock( info, true );
			else
				push_state( LS.PROMPT_REGISTER );
			break;

		case C.H.BTN_MODEL_INFO:
			if ( info == null )
				break;
			push_state( LS.GET_INFO );
			server_query( C.SERVER_QUERY.GET_INFO, new string[] { "model" }, new string[] { info.identifier } );
			break;

		case C.H.BTN_SHOOTING_RANGE:
			if ( info == null )
				break;
			if ( unregistered ) {
				push_state( LS.PROMPT_REGISTER );
				break;
			}
			// The range opens for a shooting-range model or one holding either of the two checked
			// achievements; anything else gets the disabled screen.
			if ( !info.is_shooting_range() && !info.have_ach( 2 ) && !info.have_ach( 14 ) ) {
				push_state( LS.SHOOTING_DISABLED );
				break;
			}
			push_state( LS.GET_SHOOTING );
			server_query( C.SERVER_QUERY.GET_SHOOTING, new string[] { "model" }, new string[] { info.identifier } );
			break;

		case C.H.BTN_HI_SCORES:
			start_downloading_hiscores();
			break;

		case C.H.CM_REGISTER:
			push_state( LS.REGISTER );
			break;

		case C.H.CM_CATALOGUE:
			push_state( LS.CATALOGUE );
			break;

		case C.H.CM_ACCOUNT:
			push_state( unregistered ? LS.PROMPT_REGISTER : LS.ACCOUNT );
			break;

		case C.H.CM_CHARTS:
			start_downloading_charts();
			break;

		case C.H.CM_STORE:
			push_state( unregistered ? LS.PROMPT_REGISTER : LS.STORE );
			break;

		case C.H.CM_SETTINGS:
			push_state( LS.SETTINGS );
			break;

		case C.H.CM_LOGOUT:
			// Logout ends the session and returns to the login box only when SN is null; otherwise
			// it just prints a message.
			if ( SN != null )
				Console.echo( "*** not supported in " + SN.id.ToUpper() );
			else
				destroy_session( LS.LOGIN_BOX );
			break;

		case C.H.CM_NOBLE:
			open_url( "http://studio.example/" );
			break;

		case C.H.FRIENDS_CHART:
			// Both chart buttons store the flag in PlayerPrefs and call configure_common so the
			// HUD is rebuilt with it.
			PlayerPrefs.SetInt( "friends_chart_visible", 0 );
			configure_common();
			break;

		case C.H.FRIENDS_CHART_CLOSE:
			PlayerPrefs.SetInt( "friends_chart_visible", 1 );
			configure_common();
			break;

		case C.H.FULLSCREEN: Console.me.toggle_fullscreen(); break;
		case C.H.SCREENSHOT:
			SN.take_screenshot( 0 );
			break;
		case C.H.ZOOM_IN:
			// A negative step zooms in and a positive one zooms out, as do_zoom receives it.
			do_zoom( -1.0f );
			break;
		case C.H.ZOOM_OUT:
			do_zoom( 1.0f );
			break;
		case C.H.FOCUS:
			animate_focus( map_borders.center, false, false );
			break;

		case C.H.BTN_CLOSE_HISCORES:
			HUD.me.pop_curr_modal();
			pop_state();
			// Closing hiscores during tutorial stage 12 is what moves the tutorial on from that
			// stage.
			if ( tutorial_stage == 12 ) {
				inc_tutorial_stage();
				configure_tutorial();
			}
			break;
		case C.H.BTN_REFRESH_HISCORES:
			start_downloading_hiscores();
			break;
		case C.H.BTN_HISCORE_ALL_TIME:
			g_hiscore_range = C.HISCORE_RANGE.ALL_TIME;
			start_downloading_hiscores();
			break;
		case C.H.BTN_HISCORE_MONTH:
			g_hiscore_range = C.HISCORE_RANGE.MONTH;
			start_downloading_hiscores();
			break;
		case C.H.BTN_HISCORE_WEEK:
			g_hiscore_range = C.HISCORE_RANGE.WEEK;
			start_downloading_hiscores();
			break;
		case C.H.BTN_HISCORE_DAY:
			g_hiscore_range = C.HISCORE_RANGE.DAY;
			start_downloading_hiscores();
			break;

		case C.H.BTN_CHARTS_WORLD:
			g_rating_group = C.RATING_GROUP.WORLD;
			start_downloading_charts();
			break;
		case C.H.BTN_CHARTS_COUNTRY:
			g_rating_group = C.RATING_GROUP.COUNTRY;
			start_downloading_charts();
			break;
		case C.H.BTN_CHARTS_FRIENDS:
			g_rating_group = C.RATING_GROUP.FRIENDS;
			start_downloading_charts();
			break;
		case C.H.BTN_CLOSE_CHARTS:
			HUD.me.pop_curr_modal();
			pop_state();
			break;

		case C.H.BTN_REFRESH_CHARTS:
			start_downloading_charts();
			break;

		case C.H.BTN_ADD_FRIEND:
			push_state( unregistered ? LS.PROMPT_REGISTER : LS.ADD_FRIEND );
			break;

		case C.H.BTN_DEL_FRIEND:
			if ( get_curr_friend() != string.Empty )
				push_state( LS.DELETE_FRIEND, get_curr_friend() );
			break;

		case C.H.ADD_POINTS:
		// Both buttons close the current modal and state, then open the store in their place.
		case C.H.ADD_CREDITS:
			HUD.me.pop_curr_modal();
			HUD.me.play_btn_sound();
			pop_state();
			push_state( LS.STORE );
			break;

		case C.H.MI_CLOSE:
			HUD.me.pop_curr_modal();
			HUD.me.pop_hide();
			pop_state();
			// Closing model info during the stage equal to num_rubricators advances the tutorial.
			if ( tutorial_stage == num_rubricators ) {
				inc_tutorial_stage();
				configure_tutorial();
			}
			break;
		case C.H.MI_HIDE:
			hide_mi_text();
			break;
		case C.H.MI_SHOW:
			show_mi_text();
			break;
		case C.H.MI_INFO:
			show_mi_page( 1 );
			break;
		case C.H.MI_SPECS:
			show_mi_page( 2 );
			break;

		case C.H.BUY_EXP_1:
		case C.H.BUY_CR_1:
		case C.H.BUY_EXP_2:
		case C.H.BUY_CR_2:
		case C.H.BUY_EXP_3:
		case C.H.BUY_CR_3:
		case C.H.BUY_EXP_4:
		case C.H.BUY_MAP:
		case C.H.BUY_LIFETIME:
		case C.H.NEW_MODEL_BUY_LIFETIME:
			initiate_purchase( id );
			break;

		case C.H.NEW_MODEL_UNLOCK:
			initiate_unlock( new_model_info );
			break;
		case C.H.NEW_MODEL_UNLOCK2:
			initiate_unlock( new_model_info, true );
			break;
		case C.H.NEW_MODEL_SELECT:
			// From the featured screen the modal and state are dropped before selecting; with the
			// catalogue open it also closes the catalogue by re-entering this method with
			// CAT_CLOSE. Otherwise the model is selected behind the new-model window, that window
			// is raised, the state becomes NEWS without a push, and the GRID entry in the stack is
			// replaced by GRID_MODEL.
			if ( loader_state == LS.FEATURED ) {
				pop_state();
				HUD.me.pop_curr_modal();
				select_model( new_model_info.reg_order, false, true, true );
			}
			else if ( HUD.me.find_first_by_owner( C.OWNER_CATALOGUE ) != null ) {
				pop_state();
				HUD.me.pop_curr_modal();
				handle_hud_btn( C.H.CAT_CLOSE, BTN_EVENT.UP, false );
				select_model( new_model_info.reg_order, false, true, true );
			}
			else {
				select_model( new_model_info.reg_order, false, true, true );
				HUD.me.bring_owner_to_front( C.OWNER_NEW_MODEL );
				set_state( LS.NEWS, string.Empty, false );
				replace_state_in_stack( LS.GRID, LS.GRID_MODEL );
			}
			break;
		case C.H.NEW_MODEL_REGISTER:
			push_state( LS.REGISTER );
			break;

		case C.H.CAT_CLOSE:
			HUD.me.pop_curr_modal();
			HUD.me.pop_hide();
			configure_common();
			pop_state();
			break;

		case C.H.CAT_NEW:
		case C.H.CAT_POPULAR:
		case C.H.CAT_SHOOTING:
		case C.H.CAT_TABLE:
		case C.H.CAT_ALPHABET:
		case C.H.CAT_TYPE:
		case C.H.CAT_TIME:
		case C.H.CAT_COUNTRY:
		case C.H.CAT_MANUFACT:
		case C.H.CAT_OPENED:
		case C.H.CAT_BONUS:
			select_catalogue_rubric( id );
			break;
		case C.H.CAT_SEARCH:
			push_state( LS.CAT_SEARCH );
			break;
		}
	}

	/// <summary>
	/// Points are scaled by price_multiplier, while credits and friend count are compared as they
	/// are. A friends shortfall takes priority over other shortfalls and stores the gap in
	/// friends_need; e.g. price.friends 5 with 3 friends gives 2 and INVITE_FRIENDS. Otherwise the
	/// query names the price used as method "1" or "2" and sends hidden "1" for models whose state
	/// is below GRAYED.
	/// </summary>
	public void initiate_unlock( info_t info, bool use_price2 = false )
	{
		if ( info == null )
			return;
		price_t price = use_price2 ? info.price2 : info.price;
		bool points_ok = info.price_multiplier() * price.points <= self_acc_info.points;
		bool credits_ok = price.credits <= self_acc_info.credits;
		bool friends_ok = price.friends <= self_acc_info.friends.Count;
		if ( !points_ok || !credits_ok || !friends_ok ) {
			if ( !friends_ok )
				friends_need = price.friends - self_acc_info.friends.Count;
			push_state( !friends_ok ? LS.INVITE_FRIENDS : LS.BUY_EXP_CRED );
			return;
		}

		push_state( LS.WAIT_UNLOCK );
		string p = use_price2 ? "2" : "1";
		server_query( C.SERVER_QUERY.UNLOCK,
			new string[] { "model", "client", "hidden", "method" },
			new string[] { info.reg_order.ToString(), get_client(), (info.state < info_t.GRAYED) ? "1" : string.Empty, p } );
	}

	/// <summary>
	/// Colors the active hiscore range and rating group green and the other buttons in each group
	/// label_menu_color.
	/// </summary>
	void configure_hiscores_elems()
	{
		HUD.me.set_elem_color( C.H.BTN_HISCORE_DAY, g_hiscore_range == C.HISCORE_RANGE.DAY ? Color.green : label_menu_color );
		HUD.me.set_elem_color( C.H.BTN_HISCORE_WEEK, g_hiscore_range == C.HISCORE_RANGE.WEEK ? Color.green : label_menu_color );
		HUD.me.set_elem_color( C.H.BTN_HISCORE_MONTH, g_hiscore_range == C.HISCORE_RANGE.MONTH ? Color.green : label_menu_color );
		HUD.me.set_elem_color( C.H.BTN_HISCORE_ALL_TIME, g_hiscore_range == C.HISCORE_RANGE.ALL_TIME ? Color.green : label_menu_color );

		HUD.me.set_elem_color( C.H.BTN_CHARTS_WORLD, g_rating_group == C.RATING_GROUP.WORLD ? Color.green : label_menu_color );
		HUD.me.set_elem_color( C.H.BTN_CHARTS_COUNTRY, g_rating_group == C.RATING_GROUP.COUNTRY ? Color.green : label_menu_color );
		HUD.me.set_elem_color( C.H.BTN_CHARTS_FRIENDS, g_rating_group == C.RATING_GROUP.FRIENDS ? Color.green : label_menu_color );
	}

	public void start_downloading_charts()
	{
		// An already open charts modal is closed before the new query is sent.
		if ( HUD.me.get_curr_modal() == C.OWNER_CHARTS )
			HUD.me.pop_curr_modal();
		push_state( LS.GET_CHARTS );
		server_query( C.SERVER_QUERY.GET_CHARTS, new string[] { "group" }, new string[] { g_rating_group.ToString() } );
	}

	public void start_downloading_hiscores()
	{
		// With no selected model nothing happens: no state is pushed and no query is sent.
		info_t info = find_info_by_order( spidergrid_selected );
		if ( info == null )
			return;
		if ( HUD.me.get_curr_modal() == C.OWNER_HISCRORES )
			HUD.me.pop_curr_modal();
		push_state( LS.GET_HISCORES );
		server_query( C.SERVER_QUERY.GET_HISCORES,
			new string[] { "model", "range", "client" },
			new string[] { info.reg_order.ToString(), g_hiscore_range.ToString(), get_client() } );
	}

	/// <summary>
	/// Cancels a running disassembly, clears account, friend, session, preference and HUD data,
	/// resets per-model session fields, player settings and the debug and master flags, then moves
	/// to state. For LOGIN_BOX it first tries initiate_login_by_client and shows the login box only
	/// when that returns false. Passing clear_pass false keeps the cached login and password.
	/// </summary>
	void destroy_session( LS state, bool clear_pass = true )
	{
		if ( Disasm.me != null )
			cancel_disasm( false );

		self_acc_info.reset();
		friend_acc_info = null;
		curr_friend_id = -1;
		session = 0;
		player_prefs.Clear();
		HUD.me.clear();

		if ( clear_pass )
			HUD.me.delete_cached_login_pass();

		// Only session-dependent fields of each model are cleared; the models themselves stay in
		// infos.
		foreach ( KeyValuePair< string, info_t > kvp in infos ) {
			kvp.Value.achievements2 = 0;
			kvp.Value.bonuses_str = null;
			kvp.Value.new_buttons_parsed = false;
			kvp.Value.show_bouncing_arrow = false;
		}

		reset_player_settings();
		is_debug.set_val( 0 );
		is_master.set_val( 0 );
		re_enable_console_commands();

		if ( state == LS.LOGIN_BOX ) {
			if ( !initiate_login_by_client() )
				set_state( LS.LOGIN_BOX );
		} else
			set_state( state );
	}

	/// <summary>
	/// All models start at 0, so models missing from the reply end with no achievements. Keys are
	/// ach_ followed by a reg order: ach_17 with value 5 sets achievements2 of model 17 to 5.
	/// Unknown orders are skipped; the suffix and the value must parse as numbers.
	/// </summary>
	void get_achievements( server_param_t p )
	{
		foreach ( KeyValuePair< string, info_t > kvp in infos )
			kvp.Value.achievements2 = 0;
		foreach ( KeyValuePair< string, string > kvp in p.keys ) {
			if ( kvp.Key.IndexOf( "ach_" ) != 0 )
				continue;
			int reg_order = int.Parse( kvp.Key.Substring( 4 ) );
			uint ach2 = uint.Parse( kvp.Value );
			info_t info = find_info_by_order( reg_order );
			if ( info == null )
				continue;
			info.achievements2 = ach2;
		}
	}

	/// <summary>
	/// Keys with the pref_ prefix lose it and go into player_prefs; pref_cvars is run as console
	/// text instead, except inside the editor.
	/// </summary>
	void get_player_prefs( server_param_t p )
	{
		foreach ( KeyValuePair< string,string > kvp in p.keys ) {
			string k = kvp.Key;
			if ( k.IndexOf( "pref_" ) != 0 )
				continue;
			k = k.Substring( 5 );
			if ( k == "cvars" ) {
				if ( !Application.isEditor )
					Console.me.exec_text( kvp.Value );
			} else
				player_prefs.Add( k, kvp.Value );
		}
	}

	/// <summary>
	/// Entries are separated by '|' and split on ';' into key, first field and second field, and
	/// each needs at least three fields; e.g. "a;b;3" adds key a with shop_t("b", "3"). The old
	/// entries are cleared first.
	/// </summary>
	void get_shop( string str )
	{
		shop.Clear();
		string[] a = str.Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries );
		foreach ( string s in a ) {
			string[] sa = s.Split( new char[] { ';' } );
			string cur = string.Empty;
			// When SN_VK.me exists, the second field picks a localized suffix: below 2, 2 to 4, or
			// 5 and above.
			if ( SN_VK.me != null ) {
				int t = 0;
				// A non-numeric field leaves t at 0, which picks the first suffix.
				int.TryParse( sa[2], out t );
				if ( t < 2 )
					cur = " " + HUD.me.get_string( "price_postfix_vk1" );
				else if ( t < 5 )
					cur = " " + HUD.me.get_string( "price_postfix_vk24" );
				else
					cur = " " + HUD.me.get_string( "price_postfix_vk5" );
			}
			shop.Add( sa[0], new shop_t( sa[1], sa[2] + cur ) );
		}
	}

	/// <summary>
	/// Entries are reg_order:button separated by '|'. A negative button stores its absolute value
	/// and also flags the info button, so 12:-3 gives highlighted_button 3 with highlight_info_btn
	/// set.
	/// </summary>
	void get_new_buttons( string str )
	{
		string[] a = str.Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries );
		foreach ( string s in a ) {
			string[] sa = s.Split( new char[] { ':' } );
			info_t info = find_info_by_order( int.Parse( sa[0] ) );
			if ( info == null )
				continue;
			info.new_buttons_parsed = true;
			info.highlighted_button = int.Parse( sa[1] );
			if ( info.highlighted_button < 0 ) {
				info.highlighted_button = -info.highlighted_button;
				info.highlight_info_btn = true;
			}
		}
	}

	/// <summary>
	/// Entries are split on '-' and ';' into reg order, price and an optional second price; e.g.
	/// "0-10|5-20;30" gives model 5 prices built from "20" and "30", and every other model the
	/// default built from "10". Reg order 0 sets the default that is applied after the loop, so it
	/// may appear anywhere in the string. Without a 0 entry, models left unpriced keep null, and
	/// price2 stays null unless a third field is given.
	/// </summary>
	void get_item_prices( string str )
	{
		foreach ( KeyValuePair< string, info_t > kvp in infos )
			kvp.Value.price = kvp.Value.price2 = null;
		string[] sa = str.Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries );
		price_t default_price = null;
		foreach ( string s in sa ) {
			string[] a = s.Split( new char[] { '-', ';' }, StringSplitOptions.RemoveEmptyEntries );
			int reg_order = int.Parse( a[0] );
			price_t price = new price_t( a[1] );
			if ( reg_order == 0 ) {
				default_price = price;
				continue;
			}
			info_t info = find_info_by_order( reg_order );
			if ( info == null )
				continue;
			info.price = price;
			if ( a.Length > 2 )
				info.price2 = new price_t( a[2] );
		}
		foreach ( KeyValuePair< string, info_t > kvp in infos ) {
			if ( kvp.Value.price != null )
				continue;
			kvp.Value.price = default_price;
		}
	}

	/// <summary>
	/// Scans reg orders 0 to 1023 and prints each purchased one, naming it by identifier or
	/// "(unknown)" when no model has that order.
	/// </summary>
	void dump_purchases()
	{
		Console.echo( "Purchases: " );
		for ( int i = 0; i < 1024; i++ ) {
			if ( !is_purchased( i, false ) )
				continue;
			info_t info = find_info_by_order( i );
			string str = info != null ? info.identifier : "(unknown)";
			Console.echo( "  " + i + "  " + str );
		}
	}

	public void start_load_userpic( string skey )
	{
		string url = skey.IndexOf( "http://" ) == 0 ? skey : M.server_url() + "/upload/" + skey + ".jpg";
		TexCache.register( skey, url, false );
	}

	/// <summary>
	/// Queries from unregistered players, except REGISTER, go to Emulator.server_query instead of
	/// M.me; all others carry loader_notifier.
	/// </summary>
	public void server_query( C.SERVER_QUERY query, string[] param_names, string[] values )
	{
		if ( unregistered && query != C.SERVER_QUERY.REGISTER ) {
			Emulator.server_query( query, param_names, values );
			return;
		}

		M.me.server_query( loader_notifier, query, param_names, values, C.CODE.UNDEFINED );
	}

	/// <summary>
	/// An empty name logs in with a fixed unregistered account. The password is sent through
	/// M.GetMd5Hash together with the current language, after the state switches to LOGGING_SPLASH.
	/// </summary>
	void do_login( string name_or_email, string pass )
	{
		if ( name_or_email == string.Empty ) {
			name_or_email = "Unregistered";
			pass = "123456";
		}
		set_state( LS.LOGGING_SPLASH, string.Empty, false );
		server_query( C.SERVER_QUERY.LOGIN,
			new string[] { "email", "pass", "lang" },
			new string[] { name_or_email, M.GetMd5Hash( pass ), HUD.me.cv_lang.get_string() } );
   	}

	// returns true if action need be performed further (e.g. start disasm. games, menu dialogs etc)
	bool configure_tutorial()
	{
		// Any earlier wait text is removed first; stages 4 to 15 then open the menu tutorial and
		// all other stages return false.
		clear_tutorial_text_rect();

		switch ( tutorial_stage ) {
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
			push_state( LS.MENU_TUTORIAL );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets the arrow flag on the model with that reg order.
	/// </summary>
	void show_bouncing_arrow_for_info( int reg_order, bool show )
	{
		info_t info = find_info_by_order( reg_order );
		info.show_bouncing_arrow = show;
	}

	/// <summary>
	/// Shows the wait text for text_rect_tutorial_stage (6 to 8 and 10 to 13). For 7, 8 and 13 it
	/// points an arrow at model 1 or 6 unless that model is already selected, and for 6 always at
	/// model 1. tutorial_stage_finished is cleared for every stage, including stages without text.
	/// </summary>
	void configure_tutorial_text_rect( bool reset_finished = false )
	{
		switch ( text_rect_tutorial_stage ) {
		case 6:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_6w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			show_bouncing_arrow_for_info( 1, true );
			break;
		case 7:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_7w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			if ( spidergrid_selected != 1 )
				show_bouncing_arrow_for_info( 1, true );
			break;
		case 8:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_8w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			if ( spidergrid_selected != 1 )
				show_bouncing_arrow_for_info( 1, true );
			break;
		case 10:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_10w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			break;
		case 11:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_11w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			break;
		case 12:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_12w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			break;
		case 13:
			HUD.me.add_text_rect( C.H.TUTORIAL_WAIT_TEXT, HUD.me.get_string( "mb_tutorial_13w" ), 20, 30, 200, Color.yellow, HUD.HUDF_SHADOW, C.OWNER_COMMON );
			if ( spidergrid_selected != 6 )
				show_bouncing_arrow_for_info( 6, true );
			break;
		}
		tutorial_stage_finished = false;
	}

	/// <summary>
	/// Sets text_rect_tutorial_stage to -1 and marks the stage finished, the reverse of
	/// configure_tutorial_text_rect.
	/// </summary>
	void clear_tutorial_text_rect()
	{
		text_rect_tutorial_stage = -1;
		tutorial_stage_finished = true;
		HUD.me.delete_by_id( C.H.TUTORIAL_WAIT_TEXT );
	}

	/// <summary>
	/// Stages 4, 5, 9 and 14 advance at once and reconfigure. Stages with wait text show it and
	/// stay until an action elsewhere advances them; e.g. stage 12 moves on only when hiscores are
	/// closed. Stage 15 advances without reconfiguring.
	/// </summary>
	void handle_tutorial_box()
	{
		switch ( tutorial_stage ) {
		case 4:
		case 5:
		case 9:
		case 14:
			inc_tutorial_stage();
			configure_tutorial();
			break;
		case 6:
		case 7:
		case 8:
		case 10:
		case 11:
		case 12:
		case 13:
			text_rect_tutorial_stage = tutorial_stage;
			configure_tutorial_text_rect();
			break;
		case 15:
			inc_tutorial_stage();
			break;
		}
	}

	void inc_tutorial_stage()
	{
		// Each increment is reported to the server and clears tutorial_stage_finished.
		tutorial_stage++;
		server_query( C.SERVER_QUERY.TUTORIAL_STAGE, new string[] { "stage" }, new string[] { tutorial_stage.ToString() } );
		tutorial_stage_finished = false;
	}

	public void cancel_tutorial()
	{
		server_query( C.SERVER_QUERY.CANCEL_TUTORIAL, null, null );

		// 999 matches no case of the tutorial switches here, so the tutorial stays inactive after
		// this.
		tutorial_stage = 999;
		text_rect_tutorial_stage = -1;
		tutorial_stage_finished = true;
	}

	public string tutorial_title()
	{
		// Looks up mb_tutorial_<stage>t and fills in the one-based stage and max_tutorial_stages;
		// at stage 3 the first placeholder gets 4.
		string key = "mb_tutorial_" + tutorial_stage.ToString() + "t";
		string msg = HUD.me.get_string( key );
		string text = string.Format( msg, tutorial_stage + 1, max_tutorial_stages );
		return text;
	}

	/// <summary>
	/// Stages 0 to 3 start FIELD_STRIP, DISASSEMBLY, ASSEMBLY and OPERATE on the current model.
	/// MENU marks that no mode was chosen, so any other stage returns false without starting
	/// anything.
	/// </summary>
	bool run_tutorial_disasm()
	{
		Disasm.GAMEMODE mode = Disasm.GAMEMODE.MENU;
		switch ( tutorial_stage ) {
		case 0: mode = Disasm.GAMEMODE.FIELD_STRIP; break;
		case 1: mode = Disasm.GAMEMODE.DISASSEMBLY; break;
		case 2: mode = Disasm.GAMEMODE.ASSEMBLY; break;
		case 3: mode = Disasm.GAMEMODE.OPERATE; break;
		}
		if ( mode == Disasm.GAMEMODE.MENU )
			return false;
		start_disasm( C.H.AUTO_ID, curr_info().identifier, mode );
		return true;
	}

	/// <summary>
	/// Takes the URL and version from p when given; otherwise the stored ones are reused. Nothing
	/// is marked loaded while music is off, so a later call can still start it.
	/// </summary>
	void download_music( server_param_t p )
	{
		if ( music_loaded )
			return;

		if ( p != null ) {
			music_url = p.get_string( "music_url" );
			music_ver = p.get_int( "music_ver" );
		}
		if ( !HUD.me.cv_playmusic.get_bool() )
			return;

		// Once this is set, an empty URL or a failed download is not retried.
		music_loaded = true; // don't load twice

		if ( music_url == string.Empty )
			return;

		StartCoroutine( load_music_proc( music_url, music_ver ) );
	}

	/// <summary>
	/// Waits for Caching.ready, then loads the bundle through the cache keyed by version, with the
	/// version also appended as a query string.
	/// </summary>
	IEnumerator load_music_proc( string url, int ver )
	{
		while ( !Caching.ready )
			yield return null;

		Console.echo( "$Downloading music: " + url );
		Console.echo( "Version: " + ver.ToString() );
		url += "?version=" + ver.ToString();
		using ( WWW www = WWW.LoadFromCacheOrDownload( url, ver ) ) {
			yield return www;
			// On a download error it hides the progress display and stops, so no music source is
			// created.
			if ( www.error != null ) {
				HUD.me.hide_progress( false );
				yield break;
			}
			Console.echo( "$Music downloading finished" );
			music_bundle = www.assetBundle;
			// The clip named "01" plays in a loop at quarter volume on a new AudioSource added to
			// the camera object.
			music_clip = ( AudioClip ) music_bundle.Load( "01", typeof( AudioClip ) );
			if ( music_clip != null ) {
				music_source = CameraController.me.gameObject.AddComponent<AudioSource>();
				music_source.volume = 0.25f;
				music_source.clip = music_clip;
				music_source.loop = true;
				music_source.Play();
			} else
				Console.echo( "*** music clip 01 not found" );
		}
	}
}

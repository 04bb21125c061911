/*
 * Builds the loader's menu HUD: the top bar with mini icon buttons, account caption and userpic,
 * the bottom label menu, the friends strip with two featured boxes, the friends score chart, and
 * the model side panel with its action or purchase buttons. Top-row buttons share the running
 * cursor top_buttons_x, which each add_*_btn method advances by the new button's width plus 4, so
 * their left-to-right order is the order they are called. Elements are tagged with an owner
 * (common, friends or model panel), and each configure_* method first deletes its owner's elements
 * so it can be called again to rebuild. Model selection, the end or cancel of a disassembly
 * session (reported through server_query), the news dialog and a few small helpers live here too.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Math=System.Math;
using Random=System.Random;

public partial class Loader : MonoBehaviour {

	/// <summary>
	/// Skips when there is no special prize or the loader is not in a grid, grid-model or
	/// special-mission state; the button is deleted and re-added each call so its label, which
	/// carries SN.special_mission_progress(do_update), is rebuilt.
	/// </summary>
	void add_spec_mission_btn(bool do_update) {
		if(special_prize == null) {
			return;
		}
		Console.echo("add_special_mission_btn("+do_update+")");
		if(loader_state != LS.GRID && loader_state != LS.GRID_MODEL && loader_state != LS.SPECIAL_MISSION) {
			return;
		}
		string text = HUD.me.get_string("btn_special_mission") + " " + SN.special_mission_progress(do_update);
		HUD.me.delete_by_id(C.H.BTN_SPECIAL_MISSION);
		hud_elem_t btn = HUD.me.add_button(C.H.BTN_SPECIAL_MISSION,top_buttons_x,top_buttons_y,-20,22,text,0,C.OWNER_COMMON);
		// Advances the shared cursor so the next top button sits 4 px right of this one: a 90 px
		// button at x=10 moves the cursor to 104.
		top_buttons_x += (int)(btn.r.width)+4;
		btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
		// On entering the special mission state with a modal already open, that modal is popped
		// and the special mission window is shown in its place.
		if(loader_state == LS.SPECIAL_MISSION && HUD.me.get_curr_modal() != 0) {
			Console.echo("  special mission detected. popping cur modal");
			HUD.me.pop_curr_modal();
			Console.echo("  configuring special mission");
			show_wnd(LS.SPECIAL_MISSION,string.Empty);
		}
	}
	/// <summary>
	/// Added only on the player's own view (negative curr_friend_id) and only once a quiz limit
	/// exists; the button is added either way, green when is_quizz_enabled() is true and gray
	/// otherwise.
	/// </summary>
	void add_quizz_btn() {
		if(curr_friend_id >= 0) {
			return;
		}
		if(quizz_limit == null) {
			return;
		}
		HUD.me.delete_by_id(C.H.BTN_QUIZZ);
		hud_elem_t btn = HUD.me.add_button(C.H.BTN_QUIZZ,top_buttons_x,top_buttons_y,-20,22,"l_quizz",0,C.OWNER_COMMON);
		top_buttons_x += (int)(btn.r.width)+4;
		if(is_quizz_enabled()) {
			btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
		} else {
			btn.hud_renderer = HUD.me.mb_gray_buttons_renderer;
		}
	}
	/// <summary>
	/// Needs SN and a true need_permissions_btn(); as with the other top buttons, any earlier copy
	/// is deleted first so repeated calls don't duplicate it.
	/// </summary>
	void add_permissions_btn() {
		if(SN == null) {
			return;
		}
		if(!SN.need_permissions_btn()) {
			return;
		}
		HUD.me.delete_by_id(C.H.BTN_PERMISSIONS);
		hud_elem_t btn = HUD.me.add_button(C.H.BTN_PERMISSIONS,top_buttons_x,top_buttons_y,-20,22,"l_permissions",0,C.OWNER_COMMON);
		btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
		top_buttons_x += (int)(btn.r.width)+4;
	}
	/// <summary>
	/// Recomputes the booster label from world time: the time left is self_acc_info.booster minus
	/// seconds since parse_time, e.g. booster 3600, parsed at 1000, world time 1600 leaves 3000,
	/// shown through booster_format.
	/// </summary>
	void update_booster_btn_time() {
		double ggtime = M.me.world_time();
		double local_time = ggtime - self_acc_info.parse_time;
		double booster = self_acc_info.booster - (float)local_time;
		BOOSTER_STATE new_state = (booster>0.0?BOOSTER_STATE.ACTIVE:BOOSTER_STATE.INACTIVE);
		// Once the booster is inactive and already marked so, the label is left alone; while
		// active it is rewritten on every call.
		if(new_state == BOOSTER_STATE.INACTIVE && booster_state == new_state) {
			return;
		}
		booster_state = new_state;
		string text = booster_label;
		if(new_state == BOOSTER_STATE.ACTIVE) {
			int h,m,s,c;
			// Each of the four parts from split_time is printed as two digits.
			M.split_time((float)booster,out h,out m,out s,out c);
			text += string.Format(
				booster_format
				,h.ToString("D2")
				,m.ToString("D2")
				,s.ToString("D2")
				,c.ToString("D2")
				);
		} else {
			text += booster_buy;
		}
		HUD.me.set_elem_label(C.H.BUY_BOOSTER,text);
	}
	/// <summary>
	/// Caches the three localized pieces that update_booster_btn_time combines, then creates the
	/// button and fills in the real label at once.
	/// </summary>
	void add_booster_btn() {
		HUD.me.delete_by_id(C.H.BUY_BOOSTER);
		booster_label = HUD.me.get_string("l_booster")+" ";
		booster_format = HUD.me.get_string("l_booster_format");
		booster_buy = HUD.me.get_string("l_booster_buy");
		// A zero-filled countdown gives the template text; the button is created with the longer
		// of that and the buy text, so its initial label is the widest of the two forms it
		// alternates between.
		string fake = string.Format(booster_format,0,0,0,0);
		string text = booster_label + (booster_buy.Length>fake.Length?booster_buy:fake);
		hud_elem_t btn = HUD.me.add_button(C.H.BUY_BOOSTER,top_buttons_x,top_buttons_y,-20,22,text,0,C.OWNER_COMMON);
		btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
		top_buttons_x += (int)(btn.r.width)+4;
		// Runs only after booster_label, booster_format and booster_buy are set, since it reads
		// all three.
		update_booster_btn_time();
	}
	/// <summary>
	/// Draws either a collapsed title link or the full ranked list of friends plus the player;
	/// nothing is drawn when the friends list is null or empty.
	/// </summary>
	public void configure_friends_chart() {
		if(ReferenceEquals(self_acc_info.friends,null) || self_acc_info.friends.Count == 0) {
			return;
		}
		int x = 3;
		int y = 90;
		int w = 90;
		int max_y = Screen.height - 50;
		int place = 1;
		// A nonzero friends_chart_visible pref means the collapsed form: a dark rect 8 px wider
		// than the title and a clickable title, then return.
		if(PlayerPrefs.GetInt("friends_chart_visible") != 0) {
			string title = HUD.me.get_string("l_friends_chart");
			Vector2 title_size = HUD.me.get_string_size(0,title);
			HUD.me.add_rect(C.H.AUTO_ID,0,y-2,(int)(title_size.x+8),22,C.me.black_80,0,C.OWNER_FRIENDS);
			HUD.me.label_button(
				C.H.FRIENDS_CHART
				,x,y
				,-1
				,title
				,C.me.white_70
				,C.me.link_color
				,(uint)hud_elem_t.FLAGS.TEXT_BORDERS
				|(uint)hud_elem_t.FLAGS.CENTER_VERT
				,C.OWNER_FRIENDS);
			return;
		}
		// Friends with a negative score_int are left out; the player is appended as a friend_t so
		// they are ranked among them by friend_comparer_score_t.
		List<friend_t> friends = new List<friend_t>();
		foreach(friend_t fr in self_acc_info.friends) {
			if(fr.score_int < 0) {
				continue;
			}
			friends.Add(fr);
		}
		friend_t self_friend = new friend_t(self_acc_info.id
			,self_acc_info.name
			,string.Empty
			,self_acc_info.score
			,"0"
			);
		friends.Add(self_friend);
		// The place column is 18 px when there are more than nine entries, so two-digit places
		// fit, else 9 px.
		int name_w = friends.Count>9?9*2:9;
		friends.Sort(new friend_comparer_score_t());
		hud_elem_t title_label = HUD.me.add_label(C.H.AUTO_ID,x,y,-1,-1,"l_friends_chart"
			,C.me.white_80
			,(uint)hud_elem_t.FLAGS.TEXT_BORDERS
			,C.OWNER_FRIENDS);
		HUD.me.label_button(
			C.H.FRIENDS_CHART_CLOSE
			,w+max_tutorial_stages+name_w
			,y
			,-1
			,"X"
			,C.me.white_80
			,C.me.link_color
			,(uint)hud_elem_t.FLAGS.TEXT_BORDERS
			|(uint)hud_elem_t.FLAGS.CENTER_VERT
			,C.OWNER_FRIENDS);
		// Rows may go down to Screen.height-155: on a 600 px screen the limit is 445, so from y=90
		// with 20 px steps at most 17 rows fit.
		max_y -= 105;
		int rect_y = y;
		foreach(friend_t fr in friends) {
			y += 20;
			// The overflowing row is undone so y stays on the last drawn row, which the background
			// height below relies on.
			if(y > max_y) {
				y -= 20;
				break;
			}
			// The player's own row is yellow, all others white.
			Color clr = (fr.id == self_acc_info.id)?C.me.yellow_80:C.me.white_70;
			string name = HUD.me.cut_string_to_fit_width(0,fr.name,w);
			HUD.me.add_label(C.H.AUTO_ID,x,y,name_w+1,-1,place.ToString()+".",clr,
				(uint)hud_elem_t.FLAGS.TEXT_RIGHT_ALIGNED
				|(uint)hud_elem_t.FLAGS.TEXT_BORDERS
				,C.OWNER_FRIENDS);
			HUD.me.add_label(C.H.AUTO_ID,x+name_w+2,y,-1,-1,name,clr
				,(uint)hud_elem_t.FLAGS.TEXT_BORDERS
				,C.OWNER_FRIENDS);
			// Only score_str up to its first comma is shown; with no comma, or a comma at index 0,
			// the score shows as 0.
			int comma = fr.score_str.IndexOf(',');
			string score = (comma > 0) ? fr.score_str.Substring(0,comma) : "0";
			HUD.me.add_label(C.H.AUTO_ID,x,y,w+23+name_w,-1,score,clr,
				(uint)hud_elem_t.FLAGS.TEXT_RIGHT_ALIGNED
				|(uint)hud_elem_t.FLAGS.TEXT_BORDERS
				,C.OWNER_FRIENDS);
			place++;
		}
		// Both rects are made after the rows and moved before title_label with send_before: the
		// first spans the header and all rows (height y-rect_y+22), the second covers the header
		// row again, making it darker.
		HUD.me.send_before(
			HUD.me.add_rect(C.H.AUTO_ID,0,rect_y-2,w+32+name_w,y-rect_y+22,C.me.black_50,0,C.OWNER_FRIENDS)
			,title_label);
		HUD.me.send_before(
			HUD.me.add_rect(C.H.AUTO_ID,0,rect_y-2,w+32+name_w,22,C.me.black_50,0,C.OWNER_FRIENDS)
			,title_label);
	}

	/// <summary>
	/// Rebuilds everything owned by OWNER_COMMON: top panel, mini icons spaced 22 px from x=2,
	/// caption, userpic, top-row buttons, friends panel and bottom menu.
	/// </summary>
	public void configure_common() {
		// delete all loader elems
		HUD.me.delete_by_owner(C.OWNER_COMMON);

		add_top_panel(20,C.OWNER_COMMON,cv_panel_color);
		hud_elem_t img_el;
		int ico = 2;
		// The fullscreen icon uses frame 7 when already fullscreen and 6 otherwise.
		img_el = HUD.me.add_image2(
			C.H.FULLSCREEN
			,ico,0
			,mini_btns_arr
			,Screen.fullScreen?7:6
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_COMMON);
		img_el.cv_color = cv_mini_color;
		img_el.cv_color_hover = cv_hover_color;
		ico += 22;
		
		// When SN is set the screenshot icon takes a slot, pushing the zoom and focus icons 22 px
		// to the right.
		if(SN != null) {
			// add facebook screenshot button
			img_el = HUD.me.add_image2(
				C.H.SCREENSHOT
				,ico,0
				,mini_btns_arr
				,8
				,(uint)hud_elem_t.FLAGS.TOOLTIPPED
				,C.OWNER_COMMON);
			img_el.cv_color = cv_mini_color;
			img_el.cv_color_hover = cv_hover_color;
			ico += 22;
		}

		img_el = HUD.me.add_image2(
			C.H.ZOOM_IN
			,ico,0
			,mini_btns_arr
			,1
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_COMMON);
		img_el.cv_color = cv_mini_color;
		img_el.cv_color_hover = cv_hover_color;
		ico += 22;

		img_el = HUD.me.add_image2(
			C.H.ZOOM_OUT
			,ico,0
			,mini_btns_arr
			,0
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_COMMON);
		img_el.cv_color = cv_mini_color;
		img_el.cv_color_hover = cv_hover_color;
		ico += 22;

		img_el = HUD.me.add_image2(
			C.H.FOCUS
			,ico,0
			,mini_btns_arr
			,2
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_COMMON);
		img_el.cv_color = cv_mini_color;
		img_el.cv_color_hover = cv_hover_color;
		ico += 22;
		
		// The caption starts 2 px after the last icon, so its x depends on how many icons were
		// added.
		string caption = acc_info().format_caption();
		img_el = HUD.me.add_label(C.H.CM_EMAIL,ico+2,2
			,Screen.width,20,caption,Color.white,0,C.OWNER_COMMON);
		img_el.f_color = C.me.white_75;
		HUD.me.add_custom(C.H.AUTO_ID,2,22,64,64
			,new userpic_handler_t(acc_info().photo)
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_COMMON);
		string[] common_btn_ids;
		C.H[] common_btn_capts;
		// Unregistered users get a register entry first; the id and caption arrays must stay the
		// same length and order, as they describe the same entries side by side.
		if(unregistered) {
			common_btn_ids = new string[]{
				"b_register",
				"b_armory",
				"b_account",
				"b_charts",
				"b_store",
				"b_settings"
				};
			common_btn_capts = new C.H[]{
				C.H.CM_REGISTER,
				C.H.CM_CATALOGUE,
				C.H.CM_ACCOUNT,
				C.H.CM_CHARTS,
				C.H.CM_STORE,
				C.H.CM_SETTINGS
				};
		} else {
			common_btn_ids = new string[]{
				"b_armory",
				"b_account",
				"b_charts",
				"b_store",
				"b_settings"
				};
			common_btn_capts = new C.H[]{
				C.H.CM_CATALOGUE,
				C.H.CM_ACCOUNT,
				C.H.CM_CHARTS,
				C.H.CM_STORE,
				C.H.CM_SETTINGS
				};
		}
		// The top buttons and the friends panel are rebuilt from here as well, the latter under
		// its own owner.
		configure_top_buttons(true);
		configure_friends();
		
		// bottom panel
		add_bottom_panel(20,C.OWNER_COMMON,cv_panel_color);

		HUD.me.label_button(
			C.H.CM_NOBLE
			,2
			,Screen.height-18
			,-1
			,"l_noble"
			,C.me.white_50
			,cv_hover_color.get_color()
			,(uint)hud_elem_t.FLAGS.CENTER_VERT
			,C.OWNER_COMMON);
		hud_elem_t[] common_btns = HUD.me.label_menu(
			0
			,Screen.height-18
			,Screen.width
			,0
			,common_btn_ids
			,common_btn_capts
			,label_menu_color
			,cv_hover_color.get_color()
			,0
			,C.OWNER_COMMON);
		// Index 0 is the register entry only in the unregistered case, which is why it blinks only
		// then.
		if(unregistered) {
			common_btns[0].flags |= (uint)hud_elem_t.FLAGS.BLINK;
		}
		configure_tutorial_text_rect(false);
	}
	/// <summary>
	/// Measures the localized label, pads it 10 px wide and 2 px high, and places the tab so its
	/// bottom edge sits at y; the button is given the label key, not the measured text.
	/// </summary>
	private void add_bottom_tab(C.H id,int x,int y,string label) {
		string ch = HUD.me.get_string(label);
		Vector2 sz = HUD.me.get_string_size(0,ch);
		int w = (int)(sz.x)+10;
		int h = (int)(sz.y)+2;
		HUD.me.add_button(
				id
				,x,y-h,w,h,label,0,C.OWNER_FRIENDS);
	}
	/// <summary>
	/// Rebuilds the OWNER_FRIENDS elements: chart, bottom panel, friend tabs, scroll arrows,
	/// refresh icon, friend icon slots and two featured boxes.
	/// </summary>
	public void configure_friends() {
		// delete all friends elems
		HUD.me.delete_by_owner(C.OWNER_FRIENDS);

		// add friends chart
		configure_friends_chart();
		
		int panel_ofs = Screen.width;
		// The model side panel takes panel_w from the right in grid-model, bonus and
		// bonus-shooting states, or whenever contain_state reports GRID_MODEL.
		if(loader_state == LS.GRID_MODEL || loader_state == LS.BONUSES || loader_state == LS.BONUSES_SHOOTING || contain_state(LS.GRID_MODEL))
			panel_ofs -= panel_w;
		// add top panel
		int fsz = friends_height;
		int fy = Screen.height-fsz-20;
		HUD.me.add_rect(C.H.AUTO_ID,0,fy,panel_ofs,fsz,cv_panel_color,(uint)hud_elem_t.FLAGS.TOOLTIPPED,C.OWNER_FRIENDS);
		horiz_bevel_top(0,fy,panel_ofs,C.OWNER_FRIENDS);

		// featured friends box width
		panel_ofs -= 260;

		// adjust to the whole 64 px box
		int strip_width = panel_ofs-40;
		// Slots are 68 px (64 icon plus 4 gap) with 40 px margin: a 1024 px screen minus 260 gives
		// 764, strip 724, 10 slots, so the strip is trimmed to 720 px.
		int num_ppl = strip_width/68;
		// reevaluate friends strip panel width
		panel_ofs = num_ppl*68+40;
		// immediately repanel featured box to the left
		vertical_bevel_left(panel_ofs,fy,friends_height,C.OWNER_FRIENDS);

		//bynomous tabs
		int tab_y = fy+2;
		add_bottom_tab(C.H.BTN_FRIENDS,0,tab_y,"b_friends");
		add_bottom_tab(C.H.BTN_FEATURED,panel_ofs,tab_y,"b_featured");

		// friends arrows
		hud_elem_t arrow_el;
		arrow_el = HUD.me.add_image2(
			C.H.BTN_FRIENDS_PREV
			,2,fy+16
			,friends_arrow_arr
			,0
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_FRIENDS);
		hud_elem_t arrow_el2;
		arrow_el2 = HUD.me.add_image2(
			C.H.BTN_FRIENDS_NEXT
			,panel_ofs-18,fy+16
			,friends_arrow_arr
			,1
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_FRIENDS);

		// refresh friends list button
		hud_elem_t mag_img = HUD.me.add_image2(
			C.H.BTN_FRIENDS_REFRESH
			,panel_ofs-18-1,fy+2
			,mini_btns_arr
			,5
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_FRIENDS);
		arrow_el.f_color = C.me.white_40;
		arrow_el.cv_color_hover = cv_hover_color;
		arrow_el2.f_color = C.me.white_40;
		arrow_el2.cv_color_hover = cv_hover_color;
		mag_img.f_color = C.me.white_40;
		mag_img.cv_color_hover = cv_hover_color;
		// create friend handlers
		int iconx = panel_ofs - 40;
		int ofs = 4;
		// The division is done on ints before the cast, so the ceiling has no effect and the count
		// equals the floor, matching num_ppl.
		int how_many = Mathf.CeilToInt((float)(iconx/(64+ofs)));
		// friends_strip_size keeps the uncapped count while at most 20 handlers are made, with ids
		// FRIENDS_ICO1+i; the strip offset returns to 0 on every rebuild.
		friends_strip_size = how_many;
		friends_strip_offset = 0;
		M.CLAMP_HI(ref how_many,20);
		int x = 22;
		hud_elem_t friend_btn;
		for(int i = 0; i < how_many; i++) {
			friend_btn = HUD.me.add_custom(
				C.H.FRIENDS_ICO1+i
				,x,fy+2
				,64,91
				,new friend_handler_t(i)
				,(uint)hud_elem_t.FLAGS.TOOLTIPPED
				,C.OWNER_FRIENDS);
			x += 64+ofs;
		}
		
		// width of the whole panel without the side panel
		int x0 = Screen.width;
		// Only GRID_MODEL subtracts the side panel here, unlike the wider check above.
		if(loader_state == LS.GRID_MODEL)
			x0 -= panel_w;
		// available space for featured panel
		int fea_width = x0 - panel_ofs;
		// space between the icons
		int fea_ofs = (fea_width-256)/4;
		x = panel_ofs+1+fea_ofs;
		// create featured handlers
		int iw = 128;
		int ih = 91;
		// Each featured box resolves its model from g_featured_1 or g_featured_2 through
		// find_info_by_identifier.
		HUD.me.add_custom(C.H.FEATURED_1
			,x,fy-4
			,iw,ih
			,new featured_handler_t(find_info_by_identifier(g_featured_1))
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_FRIENDS);
		HUD.me.add_custom(C.H.FEATURED_2
			,x+iw+fea_ofs,fy-4
			,iw,ih
			,new featured_handler_t(find_info_by_identifier(g_featured_2))
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_FRIENDS);
	}
	/// <summary>
	/// Stores the selection and switches to GRID_MODEL for model 0 or above, or back to GRID for a
	/// negative one, optionally focusing the camera on the model's grid element; calls in the frame
	/// held by ignore_select_model_frame are dropped.
	/// </summary>
	public void select_model(int model,bool instant,bool do_focus,bool save_selection) {
		if(ignore_select_model_frame == Time.frameCount) {
			// ignore
			return;
		}
		spidergrid_selected = model;
		if(save_selection) {
			// Only the player's own selection is saved, and only when model is 0 or below.
			if(curr_friend_id < 0) {
				// save user selection
				if(model <= 0) {
					save_player_pref("selected",model.ToString());
				}
			}
		}
		if(model >= 0) {
			info_t inf = curr_info();
			hud_elem_t el = inf.el;

			set_state(LS.GRID_MODEL,string.Empty,true);
			if(do_focus)
				animate_focus(el.r.center,instant,save_selection);
		} else {
			// deselection
			set_state(LS.GRID,string.Empty,false);
		}
		// Model 1 at tutorial stage 6 hides its arrow, advances the tutorial and rebuilds it; in
		// stages 7 and 8 only the arrow is hidden.
		if(model == 1 && tutorial_stage == 6) {
			// AK47 selected
			curr_info().show_bouncing_arrow = false;
			inc_tutorial_stage();
			configure_tutorial();
		}
		if(model == 1) {
			if(tutorial_stage == 7 || tutorial_stage == 8) {
				curr_info().show_bouncing_arrow = false;
			}
		}
		if(model == 6 && tutorial_stage == 13) {
			curr_info().show_bouncing_arrow = false;
		}
	}

	/// <summary>
	/// Two 1 px lines, dark then light, mark a top edge at y; the bottom variant puts light above
	/// dark ending at y, and the left variant does the same vertically at x.
	/// </summary>
	private void horiz_bevel_top(int x,int y,int w,uint owner) {
		HUD.me.add_rect(C.H.AUTO_ID,x,y,w,1,C.me.black_15,0,owner);
		HUD.me.add_rect(C.H.AUTO_ID,x,y+1,w,1,C.me.white_20,0,owner);
	}
	private void horiz_bevel_bottom(int x,int y,int w,uint owner) {
		HUD.me.add_rect(C.H.AUTO_ID,x,y-1,w,1,C.me.white_15,0,owner);
		HUD.me.add_rect(C.H.AUTO_ID,x,y  ,w,1,C.me.black_30,0,owner);
	}
	private void vertical_bevel_left(int x,int y,int h,uint owner) {
		HUD.me.add_rect(C.H.AUTO_ID,x  ,y,1,h,C.me.black_10,0,owner);
		HUD.me.add_rect(C.H.AUTO_ID,x+1,y,1,h,C.me.white_15,0,owner);
	}
	/// <summary>
	/// Rebuilds the right panel for the selected model: background, picture, achievements, bottom
	/// scores and info buttons, then either action or purchase buttons on the player's own view;
	/// old panel elements are deleted even when nothing is selected.
	/// </summary>
	public void configure_model() {
		// delete all loader elems
		HUD.me.delete_by_owner(C.OWNER_MODEL_PANEL);
		if(spidergrid_selected < 0) {
			return;
		}
		info_t info = find_info_by_order(spidergrid_selected);
		// model panel
		HUD.me.add_rect(
			C.H.AUTO_ID
			,Screen.width-panel_w
			,20
			,panel_w
			,Screen.height-20-20
			,cv_panel_color
			,(uint)hud_elem_t.FLAGS.TOOLTIPPED
			,C.OWNER_MODEL_PANEL);
		vertical_bevel_left(Screen.width-panel_w,20,Screen.height-20-20,C.OWNER_MODEL_PANEL);
		HUD.me.add_custom(C.H.AUTO_ID
			,Screen.width-(256-4)
			,-15
			,256,256
			,new panel_picture_handler_t(info,true)
			,0
			,C.OWNER_MODEL_PANEL);
		achievements_handler_t ach_handler = new achievements_handler_t(info);
		HUD.me.add_custom(C.H.AUTO_ID
			,Screen.width-panel_w+4
			,175
			,215
			,75
			,ach_handler
			,0
			,C.OWNER_MODEL_PANEL);
		int x = Screen.width-panel_w;
		int y = 350;
		int h = 26;
		int ofs = h;
		int w = panel_w;
		// Buttons stack up 26 px at a time from the bottom bar: at height 768 scores sits at 722,
		// info at 696, and shooting_range_y ends at 670, or 722 for a shooting range, which has no
		// info button.
		y = Screen.height-20-ofs;
		hud_elem_t el;
		el = HUD.me.add_button(
			C.H.BTN_HI_SCORES
			,x,y,w,h,"b_scores"
			,(uint)hud_elem_t.FLAGS.DISABLED
			,C.OWNER_MODEL_PANEL);
		if(tutorial_stage == 12) {
			el.user_flags |= (uint)hud_elem_t.U_FLAGS.BLINK_THROB;
		}
		if(!info.is_shooting_range()) {
			y -= ofs;
			el = HUD.me.add_button(
				C.H.BTN_MODEL_INFO
				,x,y,w,h,"b_info"
				,(uint)hud_elem_t.FLAGS.DISABLED
				,C.OWNER_MODEL_PANEL);
			if(tutorial_stage == num_rubricators) {
				el.user_flags |= (uint)hud_elem_t.U_FLAGS.BLINK_THROB;
			}
			y -= ofs;
		}
		shooting_range_y = y;
		// The upper group starts at 282, or 247 for a shooting range to leave room for tutorial
		// text.
		y = 210+72;
		if(info.is_shooting_range()) {
			// extra room for tutorial text
			y -= 35;
		}
		if(curr_friend_id < 0) {
			// is_purchased(reg_order,true) chooses between the action buttons and the unlock
			// buttons.
			if(is_purchased(info.reg_order,true)) {
				// featured
				if(info.is_shooting_range()) {
					// extra room for tutorial text
					last_button = HUD.me.add_button(
						C.H.BTN_SHOOTING_RANGE
						,x,y,w,h,"b_shooting_range"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
				} else {
					hud_elem_t bt_strip = HUD.me.add_button(
						C.H.BTN_FIELD_STRIP
						,x,y,w,h,"b_field_strip"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					hud_elem_t bt_dis = HUD.me.add_button(
						C.H.BTN_DISASSEMBLY
						,x,y,w,h,"b_disasm"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					hud_elem_t bt_as = HUD.me.add_button(
						C.H.BTN_ASSEMBLY
						,x,y,w,h,"b_asm"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					hud_elem_t bt_op = HUD.me.add_button(
						C.H.BTN_OPERATE
						,x,y,w,h,"b_oper"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					hud_elem_t bt_game = HUD.me.add_button(
						C.H.BTN_GAME
						,x,y,w,h,"b_game"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					hud_elem_t bt_super = HUD.me.add_button(
						C.H.BTN_SUPER_GAME
						,x,y,w,h,"b_super"
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
					y+=ofs;
					last_button = bt_super;
					// Tutorial blinking applies only while the stage isn't finished: field strip
					// for model 1 at stage 8, game for model 6 at stage 13.
					if(!tutorial_stage_finished && tutorial_stage == 8 && curr_info().reg_order == 1) {
						// blink demo button
						bt_strip.user_flags |= (uint)hud_elem_t.U_FLAGS.BLINK_THROB;
					}
					if(!tutorial_stage_finished && tutorial_stage == 13 && curr_info().reg_order == 6) {
						// blink operate button
						bt_game.user_flags |= (uint)hud_elem_t.U_FLAGS.BLINK_THROB;
					}
					// Until ACH_12_FULL is earned, each action without its achievement gets a red
					// blur and one button is highlighted: the one named by highlighted_button once
					// new_buttons_parsed is set, else field strip.
					if(!info.have_ach(C.ACH_12_FULL)) {
						if(!info.have_ach(C.ACH_0_DISASM)) {
							bt_dis.user_flags |= (uint)hud_elem_t.U_FLAGS.BLUR_RED;
						}
						if(!info.have_ach(C.ACH_1_ASM)) {
							bt_as.user_flags |= (uint)hud_elem_t.U_FLAGS.BLUR_RED;
						}
						if(!info.have_ach(C.ACH_2_OPER)) {
							bt_op.user_flags |= (uint)hud_elem_t.U_FLAGS.BLUR_RED;
						}
						if(!info.have_ach(C.ACH_3_GAME)) {
							bt_game.user_flags |= (uint)hud_elem_t.U_FLAGS.BLUR_RED;
						}
						if(!info.have_ach(C.ACH_9_SUPER)) {
							bt_super.user_flags |= (uint)hud_elem_t.U_FLAGS.BLUR_RED;
						}
						if(info.new_buttons_parsed) {
							// highlighted_button indexes the six buttons in on-screen order;
							// M.INSIDE bounds it to 0..5 before the array lookup.
							if(M.INSIDE(info.highlighted_button,0f,5f)) {
								C.H[] buttons = {
									C.H.BTN_FIELD_STRIP,
									C.H.BTN_DISASSEMBLY,
									C.H.BTN_ASSEMBLY,
									C.H.BTN_OPERATE,
									C.H.BTN_GAME,
									C.H.BTN_SUPER_GAME
								};
								highlight_model_button(buttons[info.highlighted_button]);
							}
						} else {
							highlight_model_button(C.H.BTN_FIELD_STRIP);
						}
					}
				}
			} else {
				// buy
				string fb_text = btn_purchase_title("b_unlock_",info,info.price);
				// Purchase buttons are 1.5 times taller: 39 px for h=26.
				int ofs2 = (int)(ofs*1.5f);
				last_button = HUD.me.add_button(
					C.H.BTN_PURCHASE
					,x,y,w,ofs2,fb_text
					,(uint)hud_elem_t.FLAGS.DISABLED
					,C.OWNER_MODEL_PANEL);
				if(tutorial_stage == 7 && curr_info().identifier == "colt_1911") {
					// blink buy button
					last_button.user_flags |= (uint)hud_elem_t.U_FLAGS.BLINK_THROB;
				}
				// A second price adds a second purchase button just below the first.
				if(info.price2 != null) {
					y+=ofs2;
					fb_text = btn_purchase_title("b_unlock_",info,info.price2);
					last_button = HUD.me.add_button(
						C.H.BTN_PURCHASE2
						,x,y,w,ofs2,fb_text
						,(uint)hud_elem_t.FLAGS.DISABLED
						,C.OWNER_MODEL_PANEL);
				}
			}
		}
	}
	/// <summary>
	/// Adds the boiler effect unless the button already has the red blur, so a button never gets
	/// both; a missing button is ignored. The rect moves 1 px right and grows 10 px upward:
	/// (10,100,200,26) becomes (11,90,199,36).
	/// </summary>
	private void highlight_model_button(C.H id) {
		hud_elem_t bt = HUD.me.find_elem(id);
		if(bt == null) {
			return;
		}
		if((bt.user_flags & (uint)hud_elem_t.U_FLAGS.BLUR_RED) != 0) {
			// red box
			return;
		}
		bt.user_flags |= (uint)hud_elem_t.U_FLAGS.BOILER;
		Rect r = bt.r;
		r.x += 1;
		r.width -= 1;
		r.y -= 10;
		r.height += 10;
		bt.user_cargo = new boiler_t(r,50,2,-6);
	}
	/// <summary>
	/// Picks a localized template by suffix: cp for points and credits, pf for points and friends,
	/// p for points alone, c otherwise; a null price gives reg or free depending on unregistered.
	/// </summary>
	public string btn_purchase_title(string format,info_t inf,price_t price) {
		if(price == null)
			return unregistered?HUD.me.get_string(format+"reg"):HUD.me.get_string(format+"free");
		string title;
		// Points are scaled by price_multiplier and rounded: 1000 points at 1.25 show as 1250
		// through M.number_format.
		int useprice = Mathf.RoundToInt(inf.price_multiplier()*(float)(price.points));
		string prs = M.number_format(useprice);
		if(price.points > 0 && price.credits > 0) {
			title = string.Format(
				HUD.me.get_string(format+"cp")
				,prs
				,price.credits);
		} else if(price.points > 0 && price.friends > 0) {
			title = string.Format(
				HUD.me.get_string(format+"pf")
				,prs
				,price.friends);
		} else if(price.points > 0) {
			title = string.Format(
				HUD.me.get_string(format+"p")
				,prs);
		} else {
			// Also reached when points is 0 or less, so the credits template is used even with
			// zero credits.
			title = string.Format(
				HUD.me.get_string(format+"c")
				,price.credits);
		}
		return title;
	}

	/// <summary>
	/// Sends OPER_ACH for the selected model with zero duration, hints and misses; a forced call is
	/// refused unless is_debug is set.
	/// </summary>
	public void notify_all_marks_done(bool is_forced) {
		if(is_forced && !is_debug.get_bool()) {
			Console.echo("*** available for debug accounts only");
			return;
		}
		info_t inf = find_info_by_order(spidergrid_selected);
		server_query(
			C.SERVER_QUERY.OPER_ACH
			,new string[]{"model","g_mode","duration","hints","misses","finish_key"}
			,new string[]{
				inf.reg_order.ToString()
				,"OPERATE"
				,"0","0","0"
				,finish_key.get_val()
				});
	}
	/// <summary>
	/// Ends a session through cancel_disasm, then by mode: demo unlocks the console and reports
	/// demo time for debug accounts, operate returns to GRID_MODEL, any other mode enters
	/// FINISHING_DISASM and sends FINISH.
	/// </summary>
	public void finish_disasm(Disasm.GAMEMODE g_mode,float total_time,int num_hints,int num_misses,bool debug_finish) {
		info_t inf = find_info_by_order(spidergrid_selected);
		// Finishing the field strip of colt_1911 at stage 8 marks the stage finished, which stops
		// the demo button blinking in configure_model.
		if(tutorial_stage == 8 && g_mode == Disasm.GAMEMODE.FIELD_STRIP && inf.identifier == "colt_1911") {
			tutorial_stage_finished = true;
		}
		// cancel_disasm already sets GRID_MODEL, so the branches below override that state where
		// needed.
		cancel_disasm(false);
		if(g_mode == Disasm.GAMEMODE.DEMO) {
			Console.unlock_console();
			if(is_debug.get_bool()) {
				server_query(
					C.SERVER_QUERY.DEMO_TIME
					,new string[]{"model_name","demo_time","autofocus"}
					,new string[]{
						inf.identifier
						,M.print_time(total_time,false)
						,cv_autofocus.get_int().ToString()
						});
			}
		} else if(g_mode == Disasm.GAMEMODE.OPERATE) {
			set_state(LS.GRID_MODEL,string.Empty,false);
		} else {
			set_state(LS.FINISHING_DISASM,string.Empty,false);
			// The duration goes out as the float's ToString, while the demo branch uses
			// M.print_time.
			string duration = total_time.ToString();
			Console.echo("duration = "+duration);
			List<string>keys = new List<string>(
					new string[]{
						"model"
						,"g_mode"
						,"duration"
						,"hints"
						,"misses"
						,"finish_key"
						});
			List<string>vals = new List<string>(
					new string[]{
						inf.reg_order.ToString()
						,g_mode.ToString()
						,duration
						,num_hints.ToString()
						,num_misses.ToString()
						,finish_key.get_val()
						});
			// debug_finish appends debug=1 as a seventh key and value, keeping both lists aligned.
			if(debug_finish) {
				keys.Add("debug");
				vals.Add("1");
			}
			server_query(C.SERVER_QUERY.FINISH,keys.ToArray(),vals.ToArray());
		}
		Console.hide();
		if(tutorial_stage == 4) {
			configure_tutorial();
		}
	}
	/// <summary>
	/// Clears the grid, debris and any Disasm object; only when one existed is the time since
	/// g_disasm_start_time sent as GAME_TIME. The shared cleanup runs either way.
	/// </summary>
	public void cancel_disasm(bool from_ingame_menu = false) {
		// clear Grid grids
		CameraController.me.ivy_scene.destroy_grid();
		debris_manager_t.me.clear();
		if(Disasm.me != null) {
			Destroy(Disasm.me.gameObject);
			Disasm.me = null;
			float elapsed = M.get_time()-g_disasm_start_time;
			server_query(C.SERVER_QUERY.GAME_TIME,new string[]{"game_time"},new string[]{elapsed.ToString()});
		}
		common_cancel_procedure();
		if(from_ingame_menu && tutorial_stage == 4) {
			configure_tutorial();
		}
	}
	/// <summary>
	/// Resets the HUD and its notifier, rebuilds the grid, returns to GRID_MODEL and refocuses
	/// instantly on the current model; g_bundle must be set here, as it is unloaded and then
	/// nulled.
	/// </summary>
	private void common_cancel_procedure() {
		Console.unlock_console();

		HUD.me.clear();
		HUD.me.notifier = loader_notifier;
		build_grid();
		Camera.main.clearFlags = CameraClearFlags.SolidColor;
		set_state(LS.GRID_MODEL,string.Empty,false);
		scroll_started = false;
		g_bundle.Unload(false);
		g_bundle = null;
		info_t inf = curr_info();
		animate_focus(inf.el.r.center,true,false);
		Screen.showCursor = true;
	}
	
	/// <summary>
	/// Reads the selected line of the FRIENDS_LIST handler, which must exist and be a
	/// string_list_handler_t; an out-of-range cur_line, such as -1, yields an empty string.
	/// </summary>
	private string get_curr_friend() {
		hud_elem_t fr_list = HUD.me.find_elem(C.H.FRIENDS_LIST);
		string_list_handler_t hand = (string_list_handler_t)fr_list.handler;
		if(hand.cur_line < 0 || hand.cur_line >= hand.list.Count) {
			return string.Empty;
		}
		string fr = hand.list[hand.cur_line];
		return fr;
	}
	/// <summary>
	/// Offers next only while more than one news item is queued.
	/// </summary>
	string[] news_dialog_buttons() {
		return (news.Count>1)?
			(new string[]{"b_next","b_close"}):
			(new string[]{"b_close"}
			);
	}
	/// <summary>
	/// Shows only news[0]. A text with new_model goes to configure_new_model with its second
	/// space-separated word, trailing line breaks trimmed, and no box is shown.
	/// </summary>
	private void show_news_dialog() {
		Console.echo("showing news dialog");
		string news_text = news[0].text;
		if(news_text.Contains("new_model")) {
			string[] words = news_text.Split(' ');
			string model = words[1].TrimEnd(new char[]{'\n','\r'});
			configure_new_model(model);
			return;
		}
		// A purchase text is split on '|': field 2 is the quantity, field 1 picks the b_ string in
		// lower case, and fields 3 and 4 fill the template, so "x|Gold|5|n|c" gives "5 " plus the
		// b_gold string.
		if(news_text.Contains("purchase_2co")) {
			string[] words = news_text.Split('|');
			string format = HUD.me.get_string("purchase_2co_news");
			string prs = words[1];
			string qty = words[2];
			string name = words[3];
			string curr = words[4];
			string mbtn = qty+" "+HUD.me.get_string("b_"+prs.ToLower());
			news_text = string.Format(format,mbtn,name,curr);
		}
		HUD.me.message_box(
			"mb_news_title"
			,news_text + "\r\n\r\n"+"("+news[0].dtime+")"
			,news_dialog_buttons()
			,-1,-1);
	}
	bool IsValidEmail(string email) {
		Regex regex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$");

		Match match = regex.Match(email);
		return match.Success;
	}
	/// <summary>
	/// Sends UNLOCK_TELL_PRIZE for unlocked_order, skipping it when that is 0 or below.
	/// </summary>
	public void query_unlocked_prize() {
		if(unlocked_order <= 0) {
			return;
		}
		me.server_query(C.SERVER_QUERY.UNLOCK_TELL_PRIZE,new string[]{"model"},new string[]{unlocked_order.ToString()});
	}
}

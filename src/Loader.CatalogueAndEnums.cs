using System;
using System.Text;
using UnityEngine;

public partial class Loader : MonoBehaviour
{
	public struct shop_t
	{
		public string count;
		public string price;

		public shop_t(string c, string p)
		{
			count = c;
			price = p;
		}
	}

	public struct news_t
	{
		public string dtime;
		public string news_id;
		public string text;

		public news_t(string d, string n, string t)
		{
			dtime = d;
			news_id = n;
			text = t;
		}
	}

	private enum BOOSTER_STATE
	{
		UNKNOWN = 0,
		ACTIVE,
		INACTIVE
	}

	public enum FAIL_REASON
	{
		NO_FAIL = 0,
		USER,
		PASSWORD,
		VERSION,
		BANNED,
		DELETED,
		NOT_ACT,
		UNKNOWN
	}

	private enum LOGIN_STATE
	{
		NOT_LOGGED = 0,
		LOGGED,
		WAITING_SOCIAL_NETWORK
	}

	// states
	public enum LS
	{
		UNDEFINED = 0,
		WAITING_LOGIN,
		INVALID_SESSION,
		SERVER_NETWORK_ERROR,
		SERVER_REPLY_ERROR,
		SERVER_REPLY_CORRUPTED,
		LOGIN_BOX,				// asking login/pass
		LOGGING_SPLASH,			// "logging in..."
		LOGIN_FAIL,				// fail info
		GRID,					// the most-nested state from where you can do most of menu manipulations
		GRID_MODEL,
		MODEL_ACCESS,
		MODEL_ACCESS_DENIED,
		MODEL_DOWNLOADING,
		MODEL_DOWNLOAD_ERROR,
		DISASM,
		ARMORY,
		ACCOUNT,
		GET_ACCOUNT,			// prepare for getting account information
		CATALOGUE,
		CAT_SEARCH,
		REGISTER,				// entry for registration
		INVALID_REGISTER_PARAMS,
		REGISTER_PASS_MISMATCH,
		REGISTERING,
		REGISTER_OK,
		REGISTER_FAIL,
		REGISTER_PREVENT_LOGIN_BOX,		// don't shot login box on user login after registration
		NON_ASCII_PARAMS,
		STORE,
		SETTINGS,
		FINISHING_DISASM,
		FINISHING_SHOOTING,
		OPER_ACH,				// showing achievement for operative
		WAIT_UNLOCK,			// waiting for unlock
		WAIT_UNLOCK_MODES,
		BUY_EXP_CRED,			// buying credits on exp boost
		INVITE_FRIENDS,
		BONUSES,
		BONUSES_SHOOTING,
		GET_HISCORES,
		HISCORES,
		GET_CHARTS,
		CHARTS,
		ACH_INFO,
		NOT_IMPLEMENTED,
		ACCESS_ACC,
		ADD_FRIEND,			// enter friend email dialog box
		ADDING_FRIEND,		// waiting for SERVER_QUERY.ADD_FRIEND reply
		PROMPT_REGISTER,	// promt to register

		ADD_FRIEND_RES_0,
		ADD_FRIEND_RES_1,
		ADD_FRIEND_RES_2,
		DELETE_FRIEND,
		DELETING_FRIEND,
		DEL_FRIEND_RES_0,
		DEL_FRIEND_RES_1,

		SELECTING_FRIEND,	// select friend from strip and show info
		SELECTING_PLAYER,	// select player after friend from srip
		GET_INFO,			// model info: getting server data
		INFO_DOWNLOADING,	// model info: waiting for resources
		INTERNAL_ERROR,		// display error from server & return back
		INFO_DOWNLOAD_ERROR,	// waiting for model info download failed
		MODEL_INFO,			// information about model or shooting range
		PREPARE_PURCHASE,
		NEWS,				// fetching news
		GET_PURCHASES,		// get purchases
		PURCHASES,
		CAT_MODEL,

		GET_PROMO,

		GET_SHOOTING,		// get SM stub
		SHOOTING_DOWNLOADING,
		SHOOTING_DOWNLOAD_ERROR,
		SHOOTING_RANGE,
		SHOOTING_DISABLED,

		MENU_TUTORIAL,
		VK_ORDER_SUCCEEDED,
		VK_ORDER_ERROR,
		SCREENSHOT_TAKEN,
		MODE_LOCKED,
		WELCOME_PRIZE,
		SPECIAL_MISSION,
		WAIT_SPECIAL_MISSION,
		QUIZZ,
		QUIZZ_INFO,
		QUIZZ_START,
		QUIZZ_FINISH,
		QUIZZ_RESULTS,
		QUIZZ_WAIT,
		QUIZZ_CHEAT,
		BOOSTER_STORE,
		WAIT_TRANSACTION,
		WAITING_SOCIAL_LOGIN,
		PRIZE_FOR_POST,
		FEATURED
	}

	public void configure_catalogue()
	{
		if (HUD.me.find_first_by_owner(C.OWNER_CATALOGUE) == null)
		{
			HUD.me.push_hide();
			HUD.me.push_curr_modal(C.OWNER_CATALOGUE);
		}
		else if (!loader_notifier.is_resizing)
		{
			return;
		}

		HUD.me.delete_by_owner(C.OWNER_CATALOGUE);

		int w = Screen.width;
		int h = Screen.height;

		int w1 = 160;
		int tinfo_h = 35;		// category info panel
		int th = 26;			// height of rubricator elem

		// background
		HUD.me.add_gradient(C.H.AUTO_ID, w1, tinfo_h, w - w1, h - tinfo_h - 20, cat_gradient, 0u, C.OWNER_CATALOGUE);
		HUD.me.add_rect(C.H.AUTO_ID, 0, tinfo_h, w1, Screen.height - tinfo_h - 20, cv_panel_color, HUD.HUDF_ACT_AS_BUTTON, C.OWNER_CATALOGUE);

		vertical_bevel_left(w1, tinfo_h, Screen.height - 20 - tinfo_h, C.OWNER_CATALOGUE);

		// rubricators
		string[] rubric_list = { "cat_new", "cat_popular", "cat_shooting", "cat_table", "cat_alphabet", "cat_type", "cat_time", "cat_country", "cat_manufact", "cat_opened", "cat_bonus" };
		C.H[] rubric_enum = { C.H.CAT_NEW, C.H.CAT_POPULAR, C.H.CAT_SHOOTING, C.H.CAT_TABLE, C.H.CAT_ALPHABET, C.H.CAT_TYPE, C.H.CAT_TIME, C.H.CAT_COUNTRY, C.H.CAT_MANUFACT, C.H.CAT_OPENED, C.H.CAT_BONUS };
		int to = tinfo_h;
		bool found = false;
		string st = PlayerPrefs.GetString("cat_rubric");
		C.H t = rubric_enum[0];
		if (st != string.Empty)
		{
#if UNITY_WEBPLAYER
			t = (C.H)Enum.Parse(typeof(C.H), st);
#else
			t = (C.H)System.Enum.Parse(typeof(C.H), st);
#endif
		}
		for (int i = 0; i < Loader.num_rubricators; i++)
		{
			cat_rubricators[i] = HUD.me.add_button(rubric_enum[i], 0, to, w1, th, rubric_list[i], 256u, C.OWNER_CATALOGUE);
			to += th;
			if (t == rubric_enum[i])
			{
				found = true;
				cat_highlighted = cat_rubricators[i];
			}
		}

		if (!found)
		{
			cat_highlighted = cat_rubricators[0];
		}

		HUD.me.add_button(C.H.CAT_SEARCH, 0, h - 20 - th, w1, th, "cat_search", 256u, C.OWNER_CATALOGUE);


		cat_list_handler = new cat_list_handler_t();
		HUD.me.add_custom_list(C.H.CAT_LIST, w1 + 10, tinfo_h, w - w1 - 20, h - tinfo_h - 20, cat_list_handler, 0u, C.OWNER_CATALOGUE);
		cat_list_handler.build_table(cat_highlighted.id);
		select_stored_cat_line();

		// top info panel
		add_top_panel(tinfo_h, C.OWNER_CATALOGUE, cv_info_panel_color);

		HUD.me.add_label(C.H.AUTO_ID, 10, 3, w, 0, "cat_title", C.me.white_90, 659456u, C.OWNER_CATALOGUE);

		// bottom panel
		add_bottom_panel(20, C.OWNER_CATALOGUE, cv_info_panel_color);

		// close button
		HUD.me.label_button(C.H.CAT_CLOSE, w - 2, h - 2, "cat_close", label_menu_color, cv_hover_color.get_color(), 9u, C.OWNER_CATALOGUE);
	}


	public void configure_model_info()
	{
		clear_tutorial_text_rect();

		if (HUD.me.find_first_by_owner(C.OWNER_MODEL_INFO) == null)
		{
			HUD.me.push_hide();
			HUD.me.push_curr_modal(C.OWNER_MODEL_INFO);
		}
		HUD.me.delete_by_owner(C.OWNER_MODEL_INFO);

		int w = Screen.width;
		int h = Screen.height;


		info_t mi = curr_info();

		// photoviewer
		mi_photo_handler = new photo_handler_t();
		{
			int x = 0;
			int y = 50;
			int tw = w;
			int th = h - 50 - 20;

			HUD.me.add_custom(C.H.AUTO_ID, x, y, tw, th, mi_photo_handler, 0u, C.OWNER_MODEL_INFO);
		}

		add_top_panel(50, C.OWNER_MODEL_INFO, cv_info_panel_color);

		// manufacturer icon
		hud_elem_t el;
		el = HUD.me.add_image2(C.H.AUTO_ID, 4, 4, manufact_arr, mi.manufact_image(), HUD.HUDF_ACT_AS_BUTTON, C.OWNER_MODEL_INFO);
		el.f_color_hover = Color.white;

		// flags highlight - optimization & compatibility with UnityWeb
		int flag_w = 54;
		int flag_h = 39;
		int flag_x = w - (flag_w + 4);
		if (mi.flags != null)
		{
			foreach (string f in mi.flags)
			{
				HUD.me.add_image3(C.H.AUTO_ID, flag_x, 4, flag_w, flag_h, (Texture2D)get_flag(f, true), this.FLAG_TC, 0u, C.OWNER_MODEL_INFO);
				flag_x -= flag_w + 2;
			}
		}
		else
		{
			HUD.me.add_image3(C.H.AUTO_ID, flag_x, 4, flag_w, flag_h, (Texture2D)mi.flag, this.FLAG_TC, 0u, C.OWNER_MODEL_INFO);
		}

		HUD.me.add_label(C.H.AUTO_ID, 60, 6, Screen.width, 0, mi.full_name, C.me.white_90, 790528u, C.OWNER_MODEL_INFO);

		// bottom panel
		add_bottom_panel(20, C.OWNER_MODEL_INFO, cv_info_panel_color);

		// links to wiki, imfdb, youtube and manufacturer
		HUD.me.label_menu_urls(
			0, h - 18, w, -1,
			new string[] { "b_wiki", "b_imfdb", "b_yout", "b_manuf" },
			new string[] { mi.get_wiki(), "http://www.imfdb.org/index.php/" + mi.imfdb, "http://youtube.com/watch?v=" + mi.youtube, mi.manufact },
			C.me.link_color, C.me.link_hover_color,
			0u, C.OWNER_MODEL_INFO
		);

		// close button
		HUD.me.label_button(C.H.MI_CLOSE, w - 2, h - 2, "mi_close", label_menu_color, cv_hover_color.get_color(), 9u, C.OWNER_MODEL_INFO);

		// flick photos
		mi_page = 1;
		show_mi_text();

		int thumb_count = mi_photos_s.Count;
		ia_row_entry_t[] ia_array = new ia_row_entry_t[thumb_count];
		for (int i = 0; i < thumb_count; i++)
		{
			ia_array[i].init(mi_photos_s[i].IA, 0, mi_thumb_color, 0.50f);
		}
		mi_curr_photo = 0;
		ia_array[0].color = C.me.white_80;
		HUD.me.add_ias_row(C.H.MI_THUMBS, 0, h - 20 - 64, w, 64, ia_array, 0u, C.OWNER_MODEL_INFO);

		preload_mi_photo(mi_get_curr_photo(), string.Empty);
	}


	public void mi_next_photo()
	{
		mi_select_photo((mi_curr_photo + 1) % mi_photos_s.Count, true);
	}


	private void mi_select_photo(int index, bool do_rewind = false)
	{
		if (index == mi_curr_photo)
		{
			return;
		}
		hud_elem_t el = HUD.me.find_elem(C.H.MI_THUMBS);
		ias_row_handler_t h = el.handler as ias_row_handler_t;
		photo_t p = mi_get_curr_photo();
		if (p != null)
		{
			p.IA = null;
		}
		h.ias[mi_curr_photo].color = mi_thumb_color;
		mi_curr_photo = index;
		h.ias[mi_curr_photo].color = C.me.white_90;
		p = mi_get_curr_photo();
		if (p != null)
		{
			preload_mi_photo(p, string.Empty);
		}
		mi_photo_handler.reset_offset();
		h.rewind(mi_curr_photo);
	}


	private void highlight_mi_page()
	{
		HUD.me.set_elem_color(C.H.MI_INFO, mi_page == 1 ? Color.green : label_menu_color);
		HUD.me.set_elem_color(C.H.MI_SPECS, mi_page == 2 ? Color.green : label_menu_color);
	}


	private void show_mi_page(int page)
	{
		if (mi_page == page)
		{
			return;
		}
		mi_page = page;
		hud_elem_t el = HUD.me.find_elem(C.H.MI_TEXT);
		rich_text_handler_t r = el.handler as rich_text_handler_t;

		r.set_text(page == 1 ? info_text : info_specs, page == 1 ? null : new specs_table_formatter_t());

		highlight_mi_page();

		// refresh label
		el = HUD.me.find_elem(C.H.MI_LABEL);
		el.label = HUD.me.get_string(mi_page == 1 ? "mi_information" : "mi_specification");
	}


	private void hide_mi_text()
	{
		HUD.me.delete_by_id(C.H.MI_TEXT);
		HUD.me.delete_by_id(C.H.MI_HIDE);
		HUD.me.delete_by_id(C.H.MI_INFO);
		HUD.me.delete_by_id(C.H.MI_SPECS);
		HUD.me.delete_by_id(C.H.MI_LABEL);

		string s = HUD.me.get_string(mi_page == 1 ? "mi_show_info" : "mi_show_specs");
		int w = 6 + (int)HUD.me.get_string_size(0u, s).x;
		int h = 20;
		int x = Screen.width - w - 10;
		int y = 80 - 20;

		hud_elem_t el = HUD.me.add_rect(C.H.AUTO_ID, x, y, w, h, C.me.black_75, 0u, C.OWNER_MODEL_INFO);
		el.parent_id = C.H.MI_SHOW;
		HUD.me.label_button(C.H.MI_SHOW, x + w / 2, y + 2, s, label_menu_color, cv_hover_color.get_color(), 2u, C.OWNER_MODEL_INFO);
	}


	private void show_mi_text()
	{
		HUD.me.delete_by_id(C.H.MI_SHOW);

		int w = Screen.width;
		int h = Screen.height;

		// w of rich text
		int tx = w / 2 - 10;
		M.CLAMP_HI(ref tx, 320);
		int th = h - 20 /* top panel */ - 50 /* bottom panel */ - 20 /* titles */ - 64 /* ias strip */;
		int x = w - tx - 10;
		int y = 80;

		HUD.me.add_rich_text_w_rects(C.me.black_50, Color.black, 20, 4, C.H.MI_TEXT, x, y, tx, th - 40, mi_page == 1 ? info_text : info_specs,
			Color.white, mi_page == 1 ? null : new specs_table_formatter_t(),
			0u, C.OWNER_MODEL_INFO);
		HUD.me.label_button(C.H.MI_HIDE, x + tx - 2, y - 2, "mi_hide", label_menu_color, cv_hover_color.get_color(), 9u, C.OWNER_MODEL_INFO);

		// label if specs or overview
		HUD.me.add_label(C.H.MI_LABEL, x + 2, y + 2 - 20, 0, 0, mi_page == 1 ? "mi_information" : "mi_specification",
			C.me.white_90, 0u, C.OWNER_MODEL_INFO);

		HUD.me.label_menu(x, y + th - 40 + 2, tx, 0,
			new string[] { "mi_info", "mi_specs" },
			new C.H[] { C.H.MI_INFO, C.H.MI_SPECS },
			label_menu_color, label_menu_color_h,
			0u, C.OWNER_MODEL_INFO);

		highlight_mi_page();
	}

	void start_2co_purchase( string product_name )
	{
		if (product_name == "NEW_MODEL_BUY_LIFETIME")	product_name = "BUY_LIFETIME";
		open_url(M.server_url() + "/v/2co_purchase.php?" +
											"email="+self_acc_info.email+
											"&product_name="+product_name);
	}

	void configure_purchases()
	{
		bool ok = HUD.me.begin_box("mb_purchases_title", new string[] { "b_close" }, HUD.HUDF_MSG_BOX, C.OWNER_PURCHASES, 400);

		if (!ok)
		{
			return;
		}

		StringBuilder ss = new StringBuilder();
		string[] purchase_lines = purchases_history.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

		// time; sale ; product ; price
		ss.Append("<table>");
		ss.Append("<color FF00FFFF>");
		ss.Append(HUD.me.get_string("l_dtime") + "<|>" + HUD.me.get_string("l_sale") + "<|>" + HUD.me.get_string("l_product") + "<|>" + HUD.me.get_string("l_price") + "\n");
		ss.Append("</color>");
		foreach (string purchase_line in purchase_lines)
		{
			string[] purchase_line_parts = purchase_line.Split(new[] { ';' } );

			string dtime = purchase_line_parts[0];
			dtime = dtime.Substring(0, dtime.LastIndexOf(':'));
			string date_sale = purchase_line_parts[1];
			string product_name = purchase_line_parts[2];
			string count = purchase_line_parts[3];
			string price = purchase_line_parts[4];


			string product_str = count != string.Empty ? count + " " + HUD.me.get_string("b_" + product_name.ToLower()) : HUD.me.get_string("b_" + product_name.ToLower());

			ss.Append(dtime + "<|>" + date_sale + "<|>" + product_str + "<|>" + price + "\n");
		}
		ss.Append("</table>");

		string slist = ss.ToString();

		HUD.me.add_rich_text_w_rects(C.me.black_50, Color.black, 20, 4, C.H.MI_TEXT, 0, 20, 450, 150, slist,
			C.me.green_50, null,
			0u, C.OWNER_PURCHASES);

		HUD.me.end_box(-1, -1);
	}

	public string load_localizable_text_local(string identifier)
	{
		TextAsset ta = (TextAsset)Resources.Load("spidermenu/texts/"+identifier+"_text_"+HUD.me.cv_lang.get_string(), typeof(TextAsset));
		if (ta == null)
		{
			ta = (TextAsset)Resources.Load("spidermenu/texts/"+identifier+"_text", typeof(TextAsset));
		}
		string text = (ta != null) ? ta.text : String.Empty;
		return text;
	}

	info_t find_info_by_identifier(string identifier)
	{
		info_t inf;
		bool ok = infos.TryGetValue(identifier, out inf);
		if (!ok)
		{
			return null;
		}
		return inf;
	}

	void configure_new_model(string identifier)
	{
		info_t inf = find_info_by_identifier(identifier);
		if (inf == null)
			return;

		string type = inf.is_shooting_range() ? "shooting" : "model";

		string name = HUD.me.find_first_by_owner(C.OWNER_CATALOGUE) != null ? "cat_mb_new_" + type : "mb_new_" + type;
		bool ok = HUD.me.begin_box(name, news_dialog_buttons(), HUD.HUDF_MSG_BOX, C.OWNER_NEW_MODEL, 400);
		if (!ok)
		{
			return;
		}

		new_model_info = inf;
		string text_html = load_localizable_text_local(identifier);

		int img_size = 256;
		int rt_width = 400;
		int rt_height = 300;

		HUD.me.add_custom(C.H.AUTO_ID, 0, 0, img_size, img_size, new panel_picture_handler_t(inf, false), 0u, C.OWNER_NEW_MODEL);
		int rt_x = img_size + 4;

		HUD.me.add_rich_text_w_rects(C.me.black_50, Color.black, 20, 4, C.H.MI_TEXT, rt_x, 20, rt_width, rt_height, text_html,
			Color.white, null,
			0u, C.OWNER_NEW_MODEL);

		HUD.me.add_label(C.H.AUTO_ID, rt_x, 2, rt_width, 0, inf.full_name, Color.white, 4098u, C.OWNER_NEW_MODEL);

		if (!inf.is_shooting_range())
		{
			HUD.me.label_menu_urls(
				rt_x, rt_height+20+2, rt_width, 0,
				new string[] { "b_wiki", "b_imfdb", "b_yout", "b_manuf" },
				new string[] { inf.get_wiki(), "http://www.imfdb.org/index.php/" + inf.imfdb, "http://youtube.com/watch?v=" + inf.youtube, inf.manufact },
				C.me.link_color, C.me.link_hover_color,
				0u, C.OWNER_NEW_MODEL
			);
		}

		// unlock buttons

		int b_width = 240;
		int b_height = 35;
		int b_x = (img_size - b_width) / 2;
		int b_y = img_size + b_height + 10;
		int r_b_size = b_height * 2;

		if (!is_purchased(inf.reg_order))
		{
			// buy once button
			if (!acc_info().is_lifetime_access() && !unregistered)
			{
				HUD.me.add_button(C.H.NEW_MODEL_BUY_LIFETIME,
					b_x, b_y,
					b_width, b_height,
					"b_new_" + type + "_lifetime", 0u, C.OWNER_NEW_MODEL);
				b_y -= b_height + 10;
			}

			string button_label = btn_purchase_title("b_new_"+type+"_unlock_", inf, inf.price);
			string button2_label = inf.price2 != null ? btn_purchase_title("b_new_"+type+"_unlock_", inf, inf.price2) : string.Empty;
			if (button_label == string.Empty && inf.state == info_t.GRAYED)
			{
				button_label = "b_new_"+type+"_unlock_grayed";
			}
			if (button_label == "b_new_"+type+"_unlock_reg")
			{
				HUD.me.add_button(C.H.NEW_MODEL_REGISTER, b_x, b_y, b_width, b_height,
					"b_new_" + type + "_reg", 0u, C.OWNER_NEW_MODEL);
				b_y -= b_height + 10;

				b_y -= r_b_size - b_height;
				HUD.me.add_rich_text(C.H.AUTO_ID, b_x, b_y, b_width, r_b_size, HUD.me.get_string("reg_required_" + type),
					C.me.white_80, null,
					0u, C.OWNER_NEW_MODEL);
			}
			else if (button_label != string.Empty)
			{
				// with_cost button

				hud_elem_t el = HUD.me.add_button(C.H.NEW_MODEL_UNLOCK, b_x, b_y, b_width, b_height,
					button_label, 0u, C.OWNER_NEW_MODEL);

				if (button2_label != string.Empty)
				{
					el.r.y -= b_height + 10;
					HUD.me.add_button(C.H.NEW_MODEL_UNLOCK2, b_x, b_y, b_width, b_height,
						button2_label, 0u, C.OWNER_NEW_MODEL);
				}
			}
			else
			{
				b_y -= r_b_size - b_height;
				HUD.me.add_rich_text(C.H.AUTO_ID, b_x, b_y, b_width, r_b_size, HUD.me.get_string("free_" + type + "_desc"),
					C.me.white_80, null,
					0u, C.OWNER_NEW_MODEL);
			}
		}
		else
		{
			// plain select button
			HUD.me.add_button(C.H.NEW_MODEL_SELECT, b_x, b_y, b_width, b_height,
				"b_new_" + type + "_select", 0u, C.OWNER_NEW_MODEL);
		}

		HUD.me.end_box(-1, -1);
	}

	void update_new_model_unlocked()
	{
		hud_elem_t el = HUD.me.find_elem(C.H.NEW_MODEL_BUY_LIFETIME);
		Rect r = el.r;
		HUD.me.delete_by_id(C.H.NEW_MODEL_BUY_LIFETIME);
		HUD.me.delete_by_id(C.H.NEW_MODEL_UNLOCK);
		HUD.me.delete_by_id(C.H.NEW_MODEL_UNLOCK2);
		HUD.me.add_button(C.H.NEW_MODEL_SELECT, (int)r.x, (int)r.y, (int)r.width, (int)r.height,
			"b_new_model_select", 0u, C.OWNER_NEW_MODEL);
	}


	private void configure_register()
	{
		HUD.me.begin_box("register_title", new string[] { "reg_b_register", "reg_b_cancel" }, HUD.HUDF_MSG_BOX, C.OWNER_REGISTER, 400);
		HUD.me.box.body_border_y *= 3;

		int cy = 0;

		hud_elem_t s1 = HUD.me.add_label(C.H.AUTO_ID, 0, cy, -1, -1, "reg_name", HUD.me.box.text_color, HUD.HUDF_SHADOW, HUD.me.get_curr_modal());
		hud_elem_t s2 = HUD.me.add_label(C.H.AUTO_ID, 0, HUD.me.box.inc_y(ref cy), -1, -1, "reg_email", HUD.me.box.text_color, HUD.HUDF_SHADOW, HUD.me.get_curr_modal());
		hud_elem_t s3 = HUD.me.add_label(C.H.AUTO_ID, 0, HUD.me.box.inc_y(ref cy), -1, -1, "reg_pass1", HUD.me.box.text_color, HUD.HUDF_SHADOW, HUD.me.get_curr_modal());
		hud_elem_t s4 = HUD.me.add_label(C.H.AUTO_ID, 0, HUD.me.box.inc_y(ref cy), -1, -1, "reg_pass2", HUD.me.box.text_color, HUD.HUDF_SHADOW, HUD.me.get_curr_modal());
		int mx_w = 10 + (int)Mathf.Max(Mathf.Max(s1.r.width, s2.r.width), Mathf.Max(s3.r.width, s4.r.width));

		int rx = 400 - mx_w;
		cy = 0;
		reg_name_el = new hud_elem_t(HUD_ELEM.TEXT_FIELD, C.H.AUTO_ID, mx_w, cy, rx, -1, reg_name_str, HUD.HUDF_LOGIN_BOX, HUD.me.get_curr_modal());
		HUD.me.add_elem(reg_name_el);
		reg_email_el = new hud_elem_t(HUD_ELEM.TEXT_FIELD, C.H.AUTO_ID, mx_w, HUD.me.box.inc_y(ref cy), rx, -1, reg_email_str, HUD.HUDF_LOGIN_BOX, HUD.me.get_curr_modal());
		HUD.me.add_elem(reg_email_el);
		reg_pass_el = new hud_elem_t(HUD_ELEM.PASS_FIELD, C.H.AUTO_ID, mx_w, HUD.me.box.inc_y(ref cy), rx, -1, reg_pass_str, HUD.HUDF_LOGIN_BOX, HUD.me.get_curr_modal());
		HUD.me.add_elem(reg_pass_el);
		reg_pass_el2 = new hud_elem_t(HUD_ELEM.PASS_FIELD, C.H.AUTO_ID, mx_w, HUD.me.box.inc_y(ref cy), rx, -1, reg_pass2_str, HUD.HUDF_LOGIN_BOX, HUD.me.get_curr_modal());
		HUD.me.add_elem(reg_pass_el2);

		HUD.me.focused_control = reg_name_el;

		reg_check_el = new hud_elem_t(HUD_ELEM.CHECK_BOX, C.H.SUBSCRIBE, mx_w - 4, HUD.me.box.inc_y(ref cy), -1, -1, "reg_subscribe", HUD.HUDF_LOGIN_BOX | HUD.HUDF_SHADOW, HUD.me.get_curr_modal());
		reg_check_el.check = true;
		reg_check_el.f_color = HUD.me.box.text_color;
		HUD.me.add_elem(reg_check_el);

		HUD.me.end_box(0, -1);
	}
}

// custom handlers
public class userpic_handler_t : hud_handler_t
{
	private string skey;

	public userpic_handler_t(string sk)
	{
		skey = sk;
	}

	public override void render()
	{
		Texture2D t = TexCache.get(skey);
		if (t == null)
		{
			t = Loader.me.get_userpic_dummy();
		}
		GUI.DrawTexture(el.r, t);
	}

	public override void handle_press()
	{
		if (Loader.me.is_unregistered())
		{
			Loader.me.push_state(Loader.LS.PROMPT_REGISTER);
		}
		else if (Loader.me.get_state() == Loader.LS.GRID|| Loader.me.get_state() == Loader.LS.GRID_MODEL)
		{
			Loader.me.push_state(Loader.LS.GET_ACCOUNT);
		}
	}
}

public class friend_handler_t : hud_handler_t
{
	public int index;

	public friend_handler_t(int ind)
	{
		this.index = ind;
	}

	public override void render()
	{
		Rect r = el.r;
		r.y = el.r.y + el.r.height - 64.0f - 13.0f;	// tune for 64 height
		r.height = 64.0f;

		string text;
		Texture2D t = null;
		int i = index + Loader.me.friends_strip_offset;
		string sc = string.Empty;
		Color textcolor = C.me.white_65;
		Color textcolor_h = C.me.green_65;
		bool curr = false;
		bool online = false;
		if (i == 0)
		{
			// self data
			text = Loader.me.self_acc_info.name;
			t = TexCache.get(Loader.me.self_acc_info.photo);
			sc = Loader.me.self_acc_info.score_str();
			curr = Loader.me.curr_friend_id < 0;
		}
		else
		{
			if (i <= Loader.me.self_acc_info.friends.Count)
			{
				// friend info
				friend_t fr = Loader.me.self_acc_info.friends[i - 1];
				text = fr.name;
				t = TexCache.get(fr.photo);
				curr = Loader.me.curr_friend_id == fr.id;
				online = fr.dt < 3600;
				if (fr.score_int >= 0)
				{
					sc = fr.score_str;
				}
				else
				{
					sc = HUD.me.get_string("l_request_friend");
					curr = online = false;
				}
			}
			else
			{
				// dummy
				text = string.Empty;
				t = Loader.me.get_userpic_dummy2();
			}
		}

		if (t == null)
		{
			t = Loader.me.get_userpic_dummy();
		}

		uint f = 0u;
		if (curr)
		{
			textcolor = Color.white;
			f |= HUD.HUDF_BOLD;
		}
		GUI.color = textcolor;
		GUI.DrawTexture(r, t);

		if (text == string.Empty)
		{
			return;
		}

		// draw strings
		text = HUD.me.cut_string_to_fit_width(f, text, 64.0f);

		GUI.color = Color.white;
		Color tc = online ? textcolor_h : textcolor;
		if (HUD.me.get_curr_modal() <= 0)
		{
			if (el.r.Contains(M.mouse_pos()) || HUD.me.pressed_el == el)
			{
				tc = Loader.me.cv_hover_color.get_color();
			}
		}
		HUD.me.draw_string(el.r.x, el.r.y, text, tc, f);
		r = el.r;
		r.y += r.height - 13;
		HUD.me.draw_string(r, sc, tc, f | HUD.HUDF_RIGHT, false);
	}

	public override void handle_press()
	{
		if (Loader.me.is_unregistered())
		{
			Loader.me.push_state(Loader.LS.PROMPT_REGISTER);
			return;
		}
		int i = index + Loader.me.friends_strip_offset;
		if (i == 0)
		{
			if (Loader.me.curr_friend_id > 0)
			{
				Loader.me.push_state(Loader.LS.SELECTING_PLAYER);
				Loader.me.server_query(C.SERVER_QUERY.SELECT_FRIEND, new string[] { "friend_id" }, new string[] { "-1" });
			}
		}
		else
		{
			if (i <= Loader.me.self_acc_info.friends.Count)
			{
				friend_t f = Loader.me.self_acc_info.friends[i - 1];
				if (f.score_int >= 0)
				{
					if (Loader.me.curr_friend_id != f.id)
					{
						Loader.me.push_state(Loader.LS.SELECTING_FRIEND);
						Loader.me.server_query(C.SERVER_QUERY.SELECT_FRIEND, new string[] { "friend_id" }, new string[] { f.id.ToString() });
					}
				}
				else
				{
					// request
					Console.echo("requesting friend " + f.id);
					SocialNetwork.sn.request_friend(f.social_id);
				}
			}
			else
			{
				Loader.me.push_state(Loader.LS.ADD_FRIEND);
			}
		}
	}
}

public class friend_t
{
	public int id;
	public string name;
	public string photo;
	public string social_id = String.Empty;
	public string score_str;
	public int dt;
	public int score_int;

	public friend_t(int _id, string _name, string _photo, int _score, string _dt)
	{
		id = _id;
		photo = _photo;
		name = _name;
		if (name.Length > 10)
		{
			string[] parts = name.Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
			name = string.Empty;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				name += parts[i].Substring(0, 1) + ".";
			}
			name += parts[parts.Length - 1];
		}
		score_int = _score;
		score_str = M.number_format(score_int);
		if (!int.TryParse(_dt, out dt))
		{
			UnityEngine.Debug.LogError("failed to parse friend delta time: " + _dt);
			dt = 999;
		}
	}
}

/*
 * Builds and draws a catalogue list of info_t items taken from Loader.me.infos, grouped into
 * cat_line_t lines according to the C.H mode passed to build_table. In list modes a line is a
 * header row that may be hidden, and its items appear as rows below it when the line is expanded;
 * get_line_or_info and calculate_num_lines must walk the lines the same way so that row indexes
 * match num_lines. In CAT_TABLE mode each line is instead one row of icon cells, and a cell is
 * chosen by clicking. The selected row draws buttons whose rectangles are kept in btn_rects;
 * mouse_released hit-tests them and calls handle_dbl_click with the button index. Selection
 * changes refresh curr_line, curr_info and the cached button labels, and save the row to
 * PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

public class cat_list_handler_t : hud_custom_list_handler_t
{
	/// <summary>
	/// Above this many counted rows, items are drawn as 23-pixel icon rows instead of 70-pixel
	/// banners. The same value also serves as the country flag offset and as the height of stacked
	/// buttons.
	/// </summary>
	private const int max_lines_for_banner = 20;
	private const int table_cell_dx = 4;
	private const int table_cell_width = 72;
	private const int table_cell_height = 40;

	/// <summary>
	/// Screen rectangles of the up to three buttons of the selected row, indexed by the number
	/// later passed to handle_dbl_click. A button with an empty label leaves its previous rectangle
	/// in place.
	/// </summary>
	Rect[] btn_rects = new Rect[3];
	private const int button_width = 120;
	public cat_line_t curr_line =null;
	private info_t curr_info = null;
	private string info_context = string.Empty;
	private string info_context2 = string.Empty;
	private List<cat_line_t> lines;
	/// <summary>
	/// Set by the last build_table call; it switches the layout, the row heights and the click
	/// handling.
	/// </summary>
	C.H table_mode;
	int icons_per_row;
	/// <summary>
	/// Written by mouse_released in table mode and read by render_line on the next render, which
	/// then clears clicked.
	/// </summary>
	Vector3 click_pos;
	bool clicked;

	public cat_list_handler_t()
	{
		do_render_background = false;
		scrollbar_w = 4;        					
		scrollbar_dx = 4;
		scrollbar_dh = 2;
		scrollbar_color = C.me.white_50;
		lines = new List<cat_line_t>();
	}
	
	public info_t get_curr_info()
	{
		return curr_info;
	}
	
	/// <summary>
	/// In table mode every row is a 40-pixel row of cells. Otherwise a header is 44 pixels in
	/// CAT_MANUFACT mode, which fits the logo and the link drawn 24 pixels down, and 23 pixels
	/// elsewhere. An item is a 70-pixel banner unless more than 20 rows are counted; for example,
	/// 21 rows gives 23.
	/// </summary>
	public override int get_line_height(int N)
	{
		if (table_mode == C.H.CAT_TABLE)
			return table_cell_height;
		cat_line_t line;
		info_t info;
		get_line_or_info(N, out line, out info);
		if (line!=null)
		{
			if (table_mode == C.H.CAT_MANUFACT)
				return 44;
			return 23;
		}
		return num_lines > max_lines_for_banner ? 23 : 70;
	}
	
	/// <summary>
	/// Maps a flat row index to either a header or an item by walking lines in order. A header
	/// counts only when show is set, and its items count only when expanded is set, whether or not
	/// the header is shown. For line A (shown, expanded, 2 items) followed by line B (shown), N=0
	/// gives A, 1 and 2 give A's items, and 3 gives B. An N past the end leaves both outputs null.
	/// </summary>
	public void get_line_or_info(int N, out cat_line_t line, out info_t info)
	{
		int n = 0;
		line = null;
		info = null;
		foreach(cat_line_t cline in lines)
		{
			if (cline.show)
			{
				if (n==N)
				{
					line = cline;
					return;
				}
				n++;
			}
			if (!cline.expanded)
				continue;
			foreach(info_t z in cline.infos)
			{
				if (n==N)
				{
					info = z;
					return;
				}
				n++;
			}
		}
	}
	
	public override void render()
	{
		base.render();
		// Clearing clicked here lets a click recorded by mouse_released affect only the one render
		// pass that follows it.
		clicked = false;
	}
	
	public override void render_line(int N, Rect r)
	{
		// Table mode: the row of cells is centred in r. For example, 5 icons per row give W 360,
		// and a 400-wide r gives DX 20. The bottom border is as wide as the wider of this row and
		// the next, because it also serves as the next row's top edge; only row 0 draws its own
		// top.
		if (table_mode == C.H.CAT_TABLE)
		{
			int W = icons_per_row*table_cell_width;
			int DX = (int)((r.width - W)/2);
			int X = (int)(r.x+DX);
			HUD.me.draw_rect(X, r.y, 1, r.height, C.me.white_25);
			int row_w = lines[N].infos.Count * table_cell_width;
			int border_w = row_w;
			if (N < lines.Count-1)
				M.set_max(ref border_w, lines[N+1].infos.Count * table_cell_width);
			HUD.me.draw_rect(X, r.y+r.height, border_w+1, 1, C.me.white_25);
			if (N == 0)
				HUD.me.draw_rect(X, r.y, row_w, 1, C.me.white_25);

			const uint flags = HUD.HUDF_FONT_ARIAL_NARROW;

			foreach(info_t i in lines[N].infos)
			{
				// A pending click selects the cell whose 72×40 box contains it. The selection
				// stays in curr_info on later frames until another cell is clicked.
				if (clicked && M.INSIDE(click_pos.x, X, X+table_cell_width) && M.INSIDE(click_pos.y, r.y, r.y+table_cell_height))
					curr_info = i;
				if (curr_info == i)
					HUD.me.draw_rect(X, r.y, table_cell_width+1, table_cell_height+1, C.me.green_40);
				Color color = i.is_purchased() ? C.me.white_100 : C.me.white_50;
				i.icon.draw(X+4, r.y+4, color);

				string name = i.short_name_cut.cut(flags, table_cell_width-4);
				HUD.me.draw_string(X+2, r.y+table_cell_height-18, name, color, flags);
				X += table_cell_width;
				HUD.me.draw_rect(X, r.y, 1, r.height, C.me.white_25);
			}
			return;
		}

		cat_line_t line;
		info_t info;
		get_line_or_info(N, out line, out info);
		if (line!=null)
		{
			draw_cat_line(r, line, N == cur_line);
		}
		else
		{
			draw_cat_info(r, info, N == cur_line);
		}
	}
	
	/// <summary>
	/// On a header row, any n toggles expansion and recounts the rows. On an item row, 0 opens the
	/// model screen. For 1 or 2, an owned item closes the catalogue and selects the model; an
	/// unowned item starts an unlock, with n == 2 (the button built from price2) passing true.
	/// </summary>
	public override void handle_dbl_click(int n)
	{
		if (curr_line!=null)
		{
			curr_line.expanded = !curr_line.expanded;
			num_lines = calculate_num_lines();
		}
		else if (curr_info!=null)
		{
			switch(n)
			{
			case 0: Loader.me.push_state(Loader.LS.CAT_MODEL, string.Empty); break;
			case 1:
			case 2:
				if (curr_info.is_purchased())
				{
					Loader.me.handle_hud_btn(C.H.CAT_CLOSE, BTN_EVENT.UP, false);
					Loader.me.select_model(curr_info.reg_order, false, true, true);
				}
				else
					Loader.me.initiate_unlock(curr_info, n == 2);
				break;
			}
		}
	}

	public override void mouse_released(Vector3 pos)
	{
		base.mouse_released(pos);

		// Double clicks return here, so this method does nothing more for them.
		if (is_dbl_click)
			return;

		if (table_mode == C.H.CAT_TABLE)
		{
			// A release counts as a table click only when it is less than 10 pixels from
			// touch_pos0, so a drag does not select a cell.
			if ((HUD.me.touch_pos0 - pos).magnitude < 10)
			{
				click_pos = pos;
				clicked = true;
			}
		}
		else
		{
			// Only the first button containing the pointer fires. The widths of buttons 1 and 2
			// are set to zero whenever the labels are rebuilt, so hidden buttons cannot match.
			for(int i=0; i<3; i++)
			{
				if (!btn_rects[i].Contains(M.mouse_pos()))
					continue;

				handle_dbl_click(i);
				break;
			}
		}
	}

	void draw_divider(Rect r)
	{
		float Y = r.y+r.height;
		HUD.me.draw_rect(r.x, Y, r.width, 1, C.me.white_25);
	}
	
	/// <summary>
	/// Records r as button i, resolves the label through get_string, and switches to the narrow
	/// font when the text at font 0 is wider than r. Hovering brightens the button.
	/// </summary>
	void draw_button(int i, Rect r, string l)
	{
		if (l == string.Empty)
			return;

		btn_rects[i] = r;
		string t = HUD.me.get_string(l);
		Color color,background;
		if (r.Contains(M.mouse_pos()))
		{
			background = C.me.white_25;
			color = C.me.white_100;
		}
		else
		{
			background = C.me.black_25;
			color = C.me.white_75;
		}
		HUD.me.draw_rect(r, background);
		uint flags = 0;
		if (HUD.me.get_string_size(0, t).x>r.width)
			flags = HUD.HUDF_FONT_ARIAL_NARROW;
		HUD.me.draw_string(r, t, color, HUD.HUDF_CENTER | HUD.HUDF_MIDDLE | flags, false);
	}

	/// <summary>
	/// Places buttons at the right edge. Button 0 is always drawn, and button 1 is skipped when its
	/// label is exactly cat_unlock_reg. Rows under 30 pixels line the buttons up leftward, each 122
	/// pixels further left, and button 2 appears whenever its label is non-empty. Taller banner
	/// rows put button 0 at the top; button 1 goes below it, or below and to the left when button 2
	/// takes the slot under button 0. In this layout button 2 is drawn only when button 1 is.
	/// </summary>
	void draw_two_buttons(Rect r, string l1, string l2, string l3)
	{
		if (r.height < 30)
		{
			Rect buyRect = new Rect(
				r.x + r.width - button_width - 2, 
				r.y + 2, 
				button_width, 
				r.height-3);
			
			Rect renumRect = buyRect;
			renumRect.x -= button_width+2;
			
			draw_button(0, buyRect, l1);
			if (l2!="cat_unlock_reg")
				draw_button(1, renumRect, l2);
			if (l3!=string.Empty)
			{
				Rect buyRect2 = renumRect;
				buyRect2.x -= button_width+2;
				draw_button(2, buyRect2, l3);
			}
		}
		else
		{
			int dy = max_lines_for_banner;
			Rect buyRect = new Rect(
				r.x + r.width - button_width - 2, 
				r.y + 2, 
				button_width, 
				dy);
			
			Rect renumRect = buyRect;
			renumRect.y += dy+2;
			
			draw_button(0, buyRect, l1);
			if (l2!="cat_unlock_reg")
			{
				Rect buyRect2 = renumRect;
				if (l3!=string.Empty)
					renumRect.x -= button_width+2;
				
				draw_button(1, renumRect, l2);
				if (l3!=string.Empty)
					draw_button(2, buyRect2, l3);
			}
		}
	}

	/// <summary>
	/// Header row: green when selected, otherwise the info panel colour with its alpha scaled to
	/// 60%. Country mode draws a flag before the name. Manufacturer mode draws a logo and the link
	/// held in context; the link opens only when the release is within 10 pixels of touch_pos0. A
	/// selected header gets one expand/collapse button as button 0.
	/// </summary>
	void draw_cat_line(Rect r, cat_line_t l, bool is_selected)
	{
		if (is_selected)
		{
			Rect r2 = r;
			r2.y += 1;
			r2.height--;
			HUD.me.draw_rect(r2, C.me.green_40);
		}
		else
		{
			Color c = Loader.me.cv_info_panel_color.get_color();
			c.a *= .6f;
			HUD.me.draw_rect(r, c);
		}

		int DX = 0;

		switch(table_mode)
		{
		case C.H.CAT_COUNTRY: 
			DX = max_lines_for_banner;
			Loader.me.IA_flags.draw(r.x+10, r.y+5, l.context);
			break;

		case C.H.CAT_MANUFACT: 
			DX = 62;
			Loader.me.manufact_arr.draw(r.x+14, r.y+2, l.icontext, 1);
			Rect rr = new Rect(r.x+74, r.y+24, r.width, r.height);
			bool clicked = HUD.me.draw_url_string(rr, l.context, C.me.link_color, C.me.link_hover_color, 0u);
			if (clicked && (HUD.me.touch_pos0 - M.mouse_pos()).magnitude < 10)
			{
				if (Loader.me != null)
					Loader.me.open_url(l.context);
				else
					Application.OpenURL(l.context);
			}
			break;
		}

		const uint flags = HUD.HUDF_SHADOW | HUD.HUDF_LARGE | HUD.HUDF_BOLD;
		HUD.me.draw_string(r.x+10+DX, r.y+4, l.name, Color.white, flags);

		draw_divider(r);
		if (!is_selected)
			return;

		r.x = r.x + r.width - button_width - 2;
		r.width = button_width;
		r.y += 2;
		r.height-=3;
		draw_button(0, r, l.expanded ? "cat_collapse" : "cat_expand");
	}
	
	/// <summary>
	/// Item row: owned items are drawn in full white and others at half. With more than 20 counted
	/// rows only the icon and the name appear. Otherwise the row shows the banner, the features and
	/// a brief info line cut to the remaining width, and the name is drawn white whether or not the
	/// item is owned.
	/// </summary>
	void draw_cat_info(Rect r, info_t info, bool is_selected)
	{
		Color color = info.is_purchased() ? C.me.white_100 : C.me.white_50;
		if (is_selected)
		{
			Rect r2 = r;
			r2.y += 1;
			r2.height--;
			HUD.me.draw_rect(r2, C.me.green_40);
		}

		int DX = 0;
		uint flags = HUD.HUDF_BOLD;

		if (num_lines > max_lines_for_banner)
		{
			info.icon.draw(r.x+4, r.y+4, color);
		}
		else
		{
			color = Color.white;
			
			info.banner.draw(r.x, r.y+3, color);
			
			DX = 60;
			flags = HUD.HUDF_LARGE | HUD.HUDF_BOLD;
			
			string info_str = info.get_brief_info_cut().cut(0u, (int)(r.width - table_cell_width - DX));
			HUD.me.draw_string(r.x+table_cell_width+DX, r.y + 28, info.features, C.me.white_80, 0);
			HUD.me.draw_string(r.x+table_cell_width+DX, r.y + 48, info_str, C.me.white_60, 0);
		}
		
		HUD.me.draw_string(r.x+table_cell_width+DX, r.y +  4, info.full_name, color, flags);

		draw_divider(r);
		if (!is_selected)
			return;

		// Labels are built once per selection and cached until cur_line_changed clears them. An
		// owned item gets cat_play. An unowned item gets a purchase title for price, plus a second
		// one for price2; if no title comes back for a GRAYED item, it gets the grayed text
		// instead.
		if (info_context == string.Empty)
		{
			btn_rects[1].width = 0;
			btn_rects[2].width = 0;
			info_context = "cat_play";
			if (!info.is_purchased())
			{
				info_context = Loader.me.btn_purchase_title("cat_unlock_", info, info.price);
				if (info_context==string.Empty && info.state == info_t.GRAYED)
					info_context = HUD.me.get_string("cat_unlock_grayed");
				else if (info.price2 != null)
					info_context2 = Loader.me.btn_purchase_title("cat_unlock_", info, info.price2);
			}			
		}
		
		draw_two_buttons(r, "cat_info", info_context, info_context2);
	}

	/// <summary>
	/// In list modes this resolves the new row to curr_line or curr_info and clears the cached
	/// labels so draw_cat_info rebuilds them. It also saves the row plus one under a key for the
	/// highlighted category. Table mode returns at once and keeps its click-based selection.
	/// </summary>
	public override void cur_line_changed()
	{
		if (table_mode == C.H.CAT_TABLE)
			return;
		get_line_or_info(cur_line, out curr_line, out curr_info);
		info_context = string.Empty;
		info_context2 = string.Empty;
		PlayerPrefs.SetInt("cat_line_" + 
			Loader.me.cat_highlighted.id.ToString(), cur_line+1);
	}
	
	private cat_line_t find_cat_line(string name)
	{
		foreach(cat_line_t z in lines)
		{
			if (z.name.Equals(name))
				return z;
		}
		return null;
	}
	
	private cat_line_t add_line(string line_name)
	{
		cat_line_t cline = new cat_line_t(line_name);
		lines.Add(cline);
		return cline;
	}
	/// <summary>
	/// Lines are matched by exact, case-sensitive name, and a line is created the first time its
	/// name is used. Lines stay in insertion order until build_table sorts them.
	/// </summary>
	private void add_info_to_line(string line_name, info_t info)
	{
		cat_line_t cline = find_cat_line(line_name);
		if (cline == null)
		{
			cline = new cat_line_t(line_name);
			lines.Add(cline);
		}
		cline.infos.Add(info);
	}
	
	/// <summary>
	/// Clears the list and then fills lines for mode id from Loader.me.infos. The new, popular and
	/// shooting modes each use a single line with show off, so they have no header row. Every mode
	/// ends by sorting lines with cat_line_t's own ordering and recounting the rows.
	/// </summary>
	public void build_table(C.H id)
	{
		table_mode = id;

		reset_custom_list();
		lines.Clear();
		switch(id)
		{
		case C.H.CAT_NEW:
			{
				cat_line_t cline = add_line("new");
				cline.show = false;
				foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
				{
					info_t info = kvp.Value;
					if (info.released == string.Empty)
						continue;
					cline.infos.Add(info);
				}
				cline.infos.Sort(new info_comparer_released_t());
				// Keeps only the first ten items in the order given by info_comparer_released_t.
				while (cline.infos.Count > 10)
					cline.infos.RemoveAt(cline.infos.Count - 1);
			}

			break;

		case C.H.CAT_POPULAR:
			{
				// Item keys are read one per line from the spidermenu/top_downloads text resource
				// and kept in file order. Blank lines and keys missing from infos are skipped, and
				// this list is not sorted.
				UnityEngine.TextAsset asset = (UnityEngine.TextAsset)Resources.Load("spidermenu/top_downloads", typeof(TextAsset));
				string[] ids = asset.text.Split(new char[] {'\n','\r'}, System.StringSplitOptions.RemoveEmptyEntries);
				
				cat_line_t line = add_line("top");
				line.show = false;
				foreach(string Nstr in ids)
				{
					info_t info;
					if (!Loader.me.infos.TryGetValue(Nstr, out info))
						continue;
					line.infos.Add(info);
				}
			}

			break;

		case C.H.CAT_SHOOTING:
			{
				cat_line_t cline = add_line("top");
				cline.show = false;
				foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
				{
					info_t info = kvp.Value;
					if (!info.cat_name.Contains("Shooting"))
						continue;
					cline.infos.Add(info);
				}
				cline.infos.Sort(new info_comparer_fullname_t());
			}
			break;

		case C.H.CAT_ALPHABET:
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;
				// Groups by the first character of full_name followed by "..", so a name starting
				// with M goes to line "M..".
				add_info_to_line(info.full_name.Substring(0,1)+"..", info);
			}
			// sort all infos alphabetically
			foreach(cat_line_t cline in lines)
				cline.infos.Sort(new info_comparer_fullname_t());
			break;

		case C.H.CAT_TABLE:
			// show table
			List<info_t> list_infos = new List<info_t>();
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;
				list_infos.Add(info);
			}
			list_infos.Sort(new info_comparer_cat_name_t());

			// Fits 72-pixel cells into the element width minus 8. For example, width 400 gives
			// 392/72, which is 5 per row.
			icons_per_row = (int)((el.r.width-8)/table_cell_width);

			int line_idx = 0;
			int line_n = 0;
			for(int i=0; i<list_infos.Count; i++)
			{
				// A new row starts when the current row is full or the category changes, so two
				// categories never share a row. With 5 per row, 7 items of one category followed
				// by 2 of another give rows of 5, 2 and 2.
				if (line_n==icons_per_row || (i>0 && list_infos[i-1].cat_name!=list_infos[i].cat_name))
				{ line_idx++; line_n = 0; }
				add_info_to_line("row_"+line_idx, list_infos[i]);
				line_n++;
			}
			break;

		case C.H.CAT_TYPE:
			// group by type
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;
				// Items with fewer than two cats entries are left out. cats[1], resolved through
				// get_string, names the group.
				if (info.cats.Length<2)
					continue;

				add_info_to_line(HUD.me.get_string(info.cats[1]), info);
			}
			foreach(cat_line_t z in lines)
				z.infos.Sort(new info_comparer_fullname_t());
			break;

		case C.H.CAT_TIME:
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;

				// Integer division rounds since down to a decade: 1943 gives y 1940 and the line
				// "1940-1950".
				int y = (info.since/10)*10;
				string line_id = y.ToString()+"-"+(y+10).ToString();

				add_info_to_line(line_id, info);
			}
			foreach(cat_line_t cline in lines)
				cline.infos.Sort(new info_comparer_fullname_t());
			break;

		case C.H.CAT_COUNTRY:
			// group by country
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;

				add_info_to_line(info.ccode, info);
			}
			foreach(cat_line_t z in lines)
			{
				z.infos.Sort(new info_comparer_fullname_t());
				// The raw code stays in context and picks the flag, with "su" drawn using the "ru"
				// flag. name becomes the localised ccode_ string.
				z.context = z.name;
				if (z.context == "su")
					z.context = "ru";
				z.name = HUD.me.get_string("ccode_" + z.name);
			}
			break;

		case C.H.CAT_MANUFACT:
			// group by manufacturer
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				if (!info.cat_name.Contains("Guns"))
					continue;

				add_info_to_line(info.manufact_image().ToString(), info);
			}
			foreach(cat_line_t z in lines)
			{
				z.infos.Sort(new info_comparer_fullname_t());
				// At this point name still holds the manufact_image number, so parsing it gives
				// back the logo index.
				z.icontext = int.Parse(z.name);
				// Ids at or above the number of image rects fall back to image 0.
				if (z.icontext >= Loader.me.manufact_arr.get_num_rects())
					z.icontext = 0;				
				// The localised man_ string can hold "name|link". The second field becomes
				// context, which draw_cat_line shows as the link, and it is empty when there is no
				// bar.
				z.name = HUD.me.get_string("man_" + z.name);
				string[] s = z.name.Split('|');
				z.name = s[0];
				z.context = s.Length>1 ? s[1] : string.Empty;
			}
			break;

		case C.H.CAT_OPENED:
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				// Only owned guns, grouped by first letter. Unlike the other grouped modes, the
				// items inside each line are not re-sorted.
				if (!info.is_purchased())
					continue;
				if (!info.cat_name.Contains("Guns"))
					continue;
				add_info_to_line(info.full_name.Substring(0,1)+"..", info);
			}
			break;

		case C.H.CAT_BONUS:
			// group by category
			foreach(KeyValuePair<string, info_t> kvp in Loader.me.infos)
			{
				info_t info = kvp.Value;
				// Takes everything that is neither a gun nor a shooting entry and groups it by its
				// localised cat_name.
				if (info.cat_name.Contains("Guns"))
					continue;
				if (info.cat_name.Contains("Shooting"))
					continue;

				add_info_to_line(HUD.me.get_string(info.cat_name), info);
			}
			foreach(cat_line_t z in lines)
				z.infos.Sort(new info_comparer_fullname_t());
			break;
		}

		lines.Sort();
		if (id == C.H.CAT_MANUFACT) // shift first line to the last one
		{
			cat_line_t z = lines[0];
			lines.RemoveAt(0);
			lines.Add(z);
		}

		num_lines = calculate_num_lines();
	}
	
	/// <summary>
	/// Must count exactly as get_line_or_info walks the lines. In table mode this is one row per
	/// line. Otherwise it is the shown headers plus the items of every expanded line, so a hidden,
	/// expanded line with 10 items adds 10.
	/// </summary>
	private int calculate_num_lines()
	{
		int n = 0;
		if (table_mode == C.H.CAT_TABLE)
		{
			n = lines.Count;
		}
		else
		{
			foreach(cat_line_t cline in lines)
			{
				if (cline.show)	n++;
				if (!cline.expanded)
					continue;
				n+=cline.infos.Count;
			}
		}
		return n;
	}
}

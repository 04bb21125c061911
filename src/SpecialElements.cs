/*
 * Defines HUD element handlers for the grid screen: link lines between two cells, a divider, a
 * timed quiz panel, draggable grid buttons, and picture, featured and achievement panels.
 * sg_link_handler_t builds its polyline in start or on any later build call, render only draws the
 * stored points, and offset_geometry shifts them in place. sg_btn_handler_t's mouse_captured,
 * mouse_moved and mouse_released share origin and left_btn_pressed, so its drag and revert logic
 * relies on that call order. All handlers read and change shared state through Loader.me and
 * HUD.me.
 */
using UnityEngine;
using System.Collections.Generic;

public class sg_link_handler_t : hud_handler_t
{
	private info_t info;
	private info_t info2;
	/// <summary>
	/// Polyline built by build: the start anchor, then any quarter-circle arc points, then the end
	/// anchor.
	/// </summary>
	private Vector2[] line;
	
	public sg_link_handler_t(info_t _info, info_t _info2)
	{
		info = _info;
		info2 = _info2;
	}
	
	/// <summary>
	/// Indexed in render by the larger of the two endpoint states. This table is used when
	/// curr_friend_id is negative, and colors_bw is used otherwise.
	/// </summary>
	static Color[] colors = new Color[5] {
		new Color(1, 0, 0, 1),
		new Color(1, 0.75f, 0.25f, 0.4f),
		new Color(1, 0.75f, 0.25f, 0.6f),
		new Color(1, 0.75f, 0.25f, 0.8f),
		new Color(1, 0.75f, 0.25f, 1f)
	};
	
	static Color[] colors_bw = new Color[5] {
		new Color(1, 1, 1, 0.4f),
		new Color(1, 1, 1, 0.2f),
		new Color(1, 1, 1, 0.3f),
		new Color(1, 1, 1, 0.4f),
		new Color(1, 1, 1, 0.4f)
	};
	
	public override void start()
	{
		build();
	}
	
	// to draw links in frame
	public void build()
	{
		// Picks anchor indices for flag_point from the relative cell positions. When both axes
		// differ there are two L-shaped candidates, 'V' (vertical run first) and 'H' (horizontal
		// run first); otherwise a single straight pair marked ' ' is used.
		pair_t[] arr = null;
		float cx1 = info.cell_x;
		float cy1 = info.cell_y;
		float cx2 = info2.cell_x;
		float cy2 = info2.cell_y;
		 
		// simple cases
		if (cy2 < cy1)
		{
		    if (cx2 < cx1)
		    {
				arr = new pair_t[2] {
					new pair_t(1, 0, 4, 3, 'V'),
					new pair_t(0, 1, 3, 4, 'H')
				};
			}
		    else if (cx2 > cx1)
		    {
				arr = new pair_t[2] {
					new pair_t(3, 0, 0, 3, 'V'),
					new pair_t(4, 1, 1, 4, 'H')
				};
			}
		    else
		    {
				arr = new pair_t[1] {
					new pair_t(2, 0, 2, 4, ' ')
				};
			}
		}
		else if (cy2 > cy1)
		{
		    if (cx2 < cx1)
		    {
				arr = new pair_t[2] {
					new pair_t(1, 4, 4, 1, 'V'),
					new pair_t(0, 3, 3, 0, 'H')
				};
			}
		    else if (cx2 > cx1)
		    {
				arr = new pair_t[2] {
					new pair_t(3, 4, 0, 1, 'V'),
					new pair_t(4, 3, 1, 0, 'H')
				};
			}
		    else
		    {
				arr = new pair_t[1] {
					new pair_t(2, 4, 2, 0, ' ')
				};
			}
		}
		else
		{
		    if (cx2 < cx1)
		    {
				arr = new pair_t[1] {
					new pair_t(0, 2, 4, 2, ' ')
				};
			}
		    else
		    {
				arr = new pair_t[1] {
					new pair_t(4, 2, 0, 2, ' ')
				};
			}
		}
		
		
		// With two candidates, each route is scanned for occupied cells and the first with none
		// wins; if both are blocked, pp stays at the last one, 'H'. Example: from (2,3) to (4,1)
		// the 'V' route checks (2,2), the corner (2,1) and (3,1); the destination cell itself is
		// never checked.
		pair_t pp = arr[0];
		
		if (arr.Length > 1)
		{
			// Both axes differ in this branch, so each step is +1 or -1 and the != loops reach the
			// target coordinate.
			int step_x = System.Math.Sign(cx2 - cx1);
			int step_y = System.Math.Sign(cy2 - cy1);
			
			for (int i = 0; i < arr.Length; i++)
			{
				pp = arr[i];
				int count = 0;
				
				switch (pp.first)
				{
					case 'V':
						for (int y = info.cell_y + step_y; y != info2.cell_y; y += step_y)
						{
							if (Loader.me.get_info_by_cell(info.cell_x, y) != null)
								count++;
						}
						if (Loader.me.get_info_by_cell(info.cell_x, info2.cell_y) != null)
							count++;
						for (int x = info.cell_x + step_x; x != info2.cell_x; x += step_x)
						{
							if (Loader.me.get_info_by_cell(x, info2.cell_y) != null)
								count++;
						}
					break;
					
					case 'H':
						for (int x = info.cell_x + step_x; x != info2.cell_x; x += step_x)
						{
							if (Loader.me.get_info_by_cell(x, info.cell_y) != null)
								count++;
						}
						if (Loader.me.get_info_by_cell(info2.cell_x, info.cell_y) != null)
							count++;
						for (int y = info.cell_y + step_y; y != info2.cell_y; y += step_y)
						{
							if (Loader.me.get_info_by_cell(info2.cell_x, y) != null)
								count++;
						}
					break;
				}

				if (count == 0)
					break;
			}
		}
		
		// s and d are anchors on the source and destination cells, and el.r becomes their bounding
		// box.
		Vector2 s = info.flag_point(pp.ix1, pp.iy1);
		Vector2 d = info2.flag_point(pp.ix2, pp.iy2);
		
		el.r.x = Mathf.Min(s.x, d.x);
		el.r.y = Mathf.Min(s.y, d.y);
		el.r.width = Mathf.Abs(s.x - d.x);
		el.r.height = Mathf.Abs(s.y - d.y);

		List<Vector2> lst = new List<Vector2>();
		lst.Add(s);
		// The arc radius is 50 at scale 1, and each case centres the arc one radius inside the
		// corner where the runs meet. Example: 'V' with s.y < d.y and s.x > d.x centres it at (s.x
		// - r, d.y - r) with sector 1 (0 to 90 degrees). At 0 degrees the point is (s.x, d.y - r),
		// on the vertical run from s. At 90 degrees it is (s.x - r, d.y), on the horizontal run to
		// d. Straight ' ' cases add no arc, so line is just s and d.
		float radius = 50 * Loader.me.get_sg_scale();
		
		switch (pp.first)
		{
			case 'V':
				if (s.y < d.y)
				{
					if (s.x > d.x)
						add_sector(lst, s.x - radius, d.y - radius, 1, radius);
					else
						add_sector(lst, s.x + radius, d.y - radius, -2, radius);
				}
				else
				{
					if (s.x > d.x)
						add_sector(lst, s.x - radius, d.y + radius, -4, radius);
					else
						add_sector(lst, s.x + radius, d.y + radius, 3, radius);
				}
			break;
			
			case 'H':
				if (s.y < d.y)
				{
					if (s.x > d.x)
						add_sector(lst, d.x + radius, s.y + radius, -3, radius);
					else
						add_sector(lst, d.x - radius, s.y + radius, 4, radius);
				}
				else
				{
					if (s.x > d.x)
						add_sector(lst, d.x + radius, s.y - radius, 2, radius);
					else
						add_sector(lst, d.x - radius, s.y - radius, -1, radius);
				}
			break;
		}
		
		lst.Add(d);
		line = lst.ToArray();
	}
	
	void add_sector(List<Vector2> lst, float cx, float cy, int sector, float r)
	{
		// The sector's magnitude k sets aa = 90*(k-1) and bb = 90*k degrees, so 3 or -3 gives 180
		// and 270. A negative sector sends both bounds through M.SWAP, and the build cases choose
		// the sign so the first point lies on the run leaving s.
		float aa = (90 * (System.Math.Abs(sector) - 1));
		float bb = aa + 90;
		int sign = System.Math.Sign(sector);
		if (sign < 0) M.SWAP(ref aa, ref bb);
		
		// Sixteen points at scale 1, passed through M.CLAMP_LO with 4. The fraction i/(num-1) then
		// goes from 0 up to 1 inclusive, which needs num above 1.
		int num = (int)(16 * Loader.me.get_sg_scale());
		M.CLAMP_LO(ref num, 4);
		for (int i = 0; i < num; i++)
		{
			float angle = M.LERP(aa, bb, (float)i / (float)(num - 1));
			float rad = angle * Mathf.Deg2Rad;
			float x = cx + r * Mathf.Cos(rad);
			float y = cy + r * Mathf.Sin(rad);
			lst.Add(new Vector2(x, y));
		}
	}
	
	/// <summary>
	/// True when at least one endpoint's state is BLACKED or higher.
	/// </summary>
	public bool is_visible()
	{	
		return info.state >= info_t.BLACKED || info2.state >= info_t.BLACKED;
	}
	
	public override void render()
	{
		// Width is 10 at scale 1, passed through M.CLAMP_LO with 2. The fin texture is used only
		// when the endpoints straddle BLACKED, one at or above it and one below. The texture
		// coordinates are exchanged when info2 is the end below it.
		float w = 10 * Loader.me.get_sg_scale();
		M.CLAMP_LO(ref w, 2);
		Texture tex = 
			(is_visible() && (info.state < info_t.BLACKED || info2.state < info_t.BLACKED)) ? 
			Loader.me.get_line_fin_texture() : 
			Loader.me.get_line_texture();
		
		float tex_x1 = 0;
		float tex_x2 = 1;
		if (info2.state < info_t.BLACKED)
			M.SWAP(ref tex_x1, ref tex_x2);
		
		// Both colour tables have five entries, so the larger state must be 0 to 4.
		int state = System.Math.Max(info.state, info2.state);
		Color col = (Loader.me.curr_friend_id < 0) ? colors[state] : colors_bw[state];
		HUD.me.draw_thick_line(line, w, col, tex, false, tex_x1, tex_x2);
	}
	
	/// <summary>
	/// Moves the bounds and every stored point without rebuilding, so line must already have been
	/// built.
	/// </summary>
	public void offset_geometry(float dx, float dy)
	{
		el.r.x += dx;
		el.r.y += dy;
		for (int i = 0; i < line.Length; i++)
		{
			line[i].x += dx;
			line[i].y += dy;
		}
	}
}

public class divider_handler_t : hud_handler_t
{
	public divider_handler_t(): base() { }
	
	public override void render()
	{
		loader_hud_renderer_1_t.draw_divider(el.r.x, el.r.y, el.r.width);
	}
	
}

/// <summary>
/// Quiz countdown panel. Its limit, start time, counters and flags are held in cint_t and cfloat_t
/// fields, and render both draws the timer and detects the timeout.
/// </summary>
public class quizz_handler_t : hud_handler_t
{
	public info_t info;
	
	public cint_t num;
	public cint_t score;
	public cint_t paused;
	public cint_t is_finished;
	public cfloat_t time_limit;
	public cfloat_t start_time;
	public string score_str = "0";
	
	public quizz_handler_t(info_t _info) : base()
	{
		info = _info;
		
		// The background texture is static, so only the first constructor that finds it null loads
		// it.
		if (quizz_back == null)
			quizz_back = (Texture2D)Resources.Load("spidermenu/quizz_back", typeof(Texture2D));
		
		num = new cint_t(0);
		score = new cint_t(0);
		paused = new cint_t(0);
		is_finished = new cint_t(0);
		// time_limit starts at 0, so if it is not set before the first unpaused render, the
		// remaining time goes negative as soon as any real time passes and the quiz finishes.
		time_limit = new cfloat_t(0);
		
		start_time = new cfloat_t(Time.realtimeSinceStartup);
	}
	
	static Texture2D quizz_back = null;
	
	public override void render()
	{
		float alpha = el.get_color().a;
		Color col = C.me.white_90;
		col.a *= alpha;
		GUI.color = col;
		Rect rr = el.r;
		M.rect_extend(ref rr, 40);
		rr.y += 10;
		GUI.DrawTexture(rr, quizz_back);
		GUI.color = C.me.white_100;
		info.render_picture(false, el.r, 1, info_t.PIC.SILUETTE, false, alpha);

		// Elapsed time is measured from start_time alone. paused only skips this block (the
		// countdown, its display and the timeout check) and does not hold back the clock computed
		// here.
		if (!paused.get_bool())
		{
			float realtime = Time.realtimeSinceStartup;
			float time_passed = realtime - start_time.get_val_f();
			float tlimit = time_limit.get_val_f();
			float quizz_time_remain = tlimit - time_passed;
			if (quizz_time_remain < 0)
			{
				quizz_time_remain = 0;
				// is_finished makes the finish and button-removal calls happen once, and later
				// frames just show zero.
				if (is_finished.get_bool() == false)
				{
					is_finished.set_val(1);
					Loader.me.finish_quizz(num.get_val());
					Loader.me.remove_quizz_buttons();
				}
			}
	    	Color remain_col = C.me.green_80;
			// Under 5 seconds the colour alternates every quarter second: 3.3 s gives 13, odd, so
			// red_60, while 3.1 s gives 12, so red_100. Then red_80 applies under 10, yellow_80
			// under 20, and green_80 otherwise.
			if (quizz_time_remain < 5)
				remain_col = ((int)(quizz_time_remain * 4) % 2 == 0) ? C.me.red_100 : C.me.red_60;
			else if (quizz_time_remain < 10)
				remain_col = C.me.red_80;
			else if (quizz_time_remain < 20)
				remain_col = C.me.yellow_80;
			// The time and the right-aligned score_str are both drawn in el.r shortened by 10.
			rr = el.r;
			rr.height -= 10;
			HUD.me.draw_string(rr, M.print_time(quizz_time_remain, false), remain_col, HUD.HUDF_HUGE | HUD.HUDF_BOLD | HUD.HUDF_BOTTOM);
			HUD.me.draw_string(rr, score_str, C.me.white_80, HUD.HUDF_HUGE | HUD.HUDF_BOLD | HUD.HUDF_BOTTOM | HUD.HUDF_RIGHT);
		}
	}
}

public class sg_btn_handler_t : hud_handler_t
{
	private info_t info;
	private Rect origin;
	private int origin_cell_x;
	private int origin_cell_y;
	private bool left_btn_pressed;
	
	public sg_btn_handler_t(info_t _info) : base()
	{
		info = _info;
	}
	
	public override void render()
	{
		info.render_picture
		(
			Loader.me.spidergrid_selected == info.reg_order, 
			el.r,
			Loader.me.get_spidergrid_scale()
		);
	}
	
	public override bool mouse_captured(Vector3 pos)
	{
		// left_btn_pressed is kept for mouse_moved and mouse_released. A left press is never
		// captured here, so it cannot drag, and outside debug nothing is captured.
		left_btn_pressed = HUD.GetMouseButtonDown(0);
		if (left_btn_pressed) return false;
		if (!Loader.me.can_debug()) return false;
		
		// Shift toggles the link between the selected info and this one. A link stored on either
		// side is removed, and a new one is added to this info's list only when neither side had
		// it. Links and visibility are rebuilt every time, but the grid is saved only after a
		// change.
		if (HUD.GetKey(KeyCode.LeftShift) || HUD.GetKey(KeyCode.RightShift))
		{
			if (Loader.me.spidergrid_selected >= 0)
			{
				info_t nfo = Loader.me.find_info_by_order(Loader.me.spidergrid_selected);
				bool hit = false;
				bool changed = false;
				if (nfo != null) 
				{
					if (nfo.links.IndexOf(info.reg_order) >= 0)
					{
						nfo.links.Remove(info.reg_order);
						hit = true;
						changed = true;
					}
				}

				if (info.links.IndexOf(nfo.reg_order) >= 0)
				{
					info.links.Remove(nfo.reg_order);
					changed = true;
				}
				else if (!hit)
				{
					info.links.Add(nfo.reg_order);
					changed = true;
				}
				
				if (changed) Loader.me.save_grid2();
				Loader.me.build_links();
				Loader.me.build_spheregrid_visibility();
			}
			else
				Debug.LogError("*** no one selected");
			return false;
		}
		
		// Other presses select the model and record the starting rect and cell so that
		// mouse_released can restore them.
		Loader.me.select_model(info.reg_order, false, left_btn_pressed, true);
		
		origin = el.r;
		origin_cell_x = info.cell_x;
		origin_cell_y = info.cell_y;
		return true;
	}
	
	public override void mouse_released(Vector3 pos)
	{
		// A left click with touch_movement below 2 selects the model if its state is at least
		// GRAYED and reg_order is below 1000. This runs before the debug check.
		if (left_btn_pressed && HUD.me.touch_movement < 2 && info.state >= info_t.GRAYED && info.reg_order < 1000)
			Loader.me.select_model(info.reg_order, false, true, true);
		
		if (!Loader.me.can_debug()) return;
		
		// After a drag the new cell is kept only when get_info_by_cell, given info as the extra
		// argument, returns null. The rect then snaps to that cell, and the grid is saved if the
		// cell changed. Otherwise the rect and cell go back to their origin values.
		if (!left_btn_pressed)
		{
			if (Loader.me.get_info_by_cell(info.cell_x, info.cell_y, info) == null)
			{
				if (info.cell_x != origin_cell_x ||
				    info.cell_y != origin_cell_y)
				{
					Loader.me.save_grid2();
				}
				el.r = Loader.me.get_cell_rect(info.cell_x, info.cell_y);
			}
			else
			{
				el.r = origin;
				info.cell_x = origin_cell_x;
				info.cell_y = origin_cell_y;
			}
		}
		Loader.me.rebuild_links_geometry();
		Loader.me.calculate_map_borders();
	}
	
	public override void mouse_moved(Vector3 delta)
	{
		if (left_btn_pressed) return;
		
		// The rect moves freely and the cell is recomputed from its centre on every move, so links
		// follow the button before the drop is checked.
		el.r.x += delta.x;
		el.r.y += delta.y;
		Loader.me.get_cell_coords(el.r.center, out info.cell_x, out info.cell_y);
		
		Loader.me.rebuild_links_geometry();
	}
}

class panel_picture_handler_t : hud_handler_t
{
	private info_t info;
	private bool draw_label;
	
	public panel_picture_handler_t(info_t _info, bool _draw_label)
	{
		info = _info;
		draw_label = _draw_label;
	}
	
	public override void render()
	{
		info.render_picture(false, el.r, 1, info_t.PIC.MODEL, draw_label, el.f_color.a);
	}
}

class featured_handler_t : hud_handler_t
{
	private info_t info;
	
	public featured_handler_t(info_t _info)
	{
		info = _info;
	}
	
	public override void render()
	{
		Vector3 mouse = M.mouse_pos();
		// Hovered pictures draw at alpha 1 and others at 0.9, and both are scaled by the element's
		// own alpha.
		bool hover = M.INSIDE(mouse.x - el.r.x, 0, el.r.width) && M.INSIDE(mouse.y - el.r.y, 0, el.r.height);

		float alpha = hover ? 1f : 0.9f;
		info.render_picture(false, el.r, 2, info_t.PIC.MODEL, true, alpha * el.f_color.a, false);
	}
	
	public override void handle_press()
	{
		// Stores this info in Loader.me.featured_info, then pushes the FEATURED state.
		Loader.me.featured_info = info;
		Loader.me.push_state(Loader.LS.FEATURED);
	}
}

class achievements_handler_t : hud_handler_t
{
	private info_t info;
	
	public achievements_handler_t(info_t _info)
	{
		info = _info;
	}

	/// <summary>
	/// Indices into C.me.achs in display order; shooting-range infos use the shorter table.
	/// </summary>
	public static int[] model_achs = {0, 1, 2, 4, 3, 6, 7, 8, 10, 9, 5, 11};
	public static int[] shooting_achs = {15, 16, 17, 18, 5, 11};
	
	public override void render()
	{
		float fx = el.r.x;
		float fy = el.r.y;
		
		// Owning C.ACH_12_FULL tints every icon golden_75. Otherwise each icon is green_50 if
		// owned and white_25 if not.
		bool all = info.have_ach(C.ACH_12_FULL);
		
		Vector3 mouse = M.mouse_pos();
		
		int[] tbl = info.is_shooting_range() ? shooting_achs : model_achs;
		if (all) GUI.color = C.me.golden_75;
		int l = 0;
		int c = 0;
		for (int i = 0; i < tbl.Length; i++)
		{
			C.ach_info_t ach_info = C.me.achs[tbl[i]];

			if (!all) GUI.color = info.have_ach(ach_info.index) ? C.me.green_50 : C.me.white_25;
			
			// Icons sit 35 points apart, four per row, so entry 5 lands on the second row at (fx +
			// 35, fy + 35). The 12-entry table fills three rows, and the 6-entry table fills one
			// row plus two icons.
			float x = fx + l * 35;
			// Hover works only when nothing holds the touch capture and the state is GRID_MODEL.
			// It raises the icon's alpha by 1.5, and a left press opens ACH_INFO for that
			// achievement.
			if (HUD.me.touch_captured == null && 
			    M.INSIDE(mouse.x, x, x + 35) && 
			    M.INSIDE(mouse.y, fy, fy + 35) && 
			    Loader.me.get_state() == Loader.LS.GRID_MODEL)
			{
				Color cc = GUI.color;
				cc.a *= 1.5f;
				GUI.color = cc;
				if (Input.GetMouseButtonDown(0))
				{
					HUD.me.play_btn_sound();
					Loader.me.ach_info_index = ach_info.index;
					Loader.me.push_state(Loader.LS.ACH_INFO);
				}
			}
			
			Loader.me.achiev_arr.draw(x, fy, ach_info.pic);
			l++;
			if (l == 4)
			{
				l = 0;
				c++;
				fy += 35;
			}
		}
		
		GUI.color = Color.white;
		
		if (!Loader.me.tutorial_stage_finished && Loader.me.tutorial_stage == 10)
			Loader.me.draw_bouncing_arrow(el.r.x, el.r.y + (el.r.height / 2));
	}
}

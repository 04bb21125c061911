/// <summary>
/// Draws the leaderboard entries held by Loader.me as 32-pixel rows. Each row shows the flag, name
/// and score, with progress and game time 15 pixels lower, and the player's own entry is drawn in
/// gold. num_lines is fixed when the list is constructed, but render_line checks each index against
/// the current chart count and asserts when it is out of range. Every row except the last gets a
/// shadowed divider.
/// </summary>
public class charts_list_handler_t : hud_custom_list_handler_t 
{
	public const int CHART_LINE_HEIGHT = 32;

	public charts_list_handler_t()
	{
		num_lines = Loader.me.get_num_charts();
	}

	public override int get_line_height(int n)
	{
		return CHART_LINE_HEIGHT;
	}
	
	public override void render_line(int n, UnityEngine.Rect r)
	{
		r.x+=2; r.y+=1; r.width-=4; r.height-=2;
		if (M.OUTSIDE(n, 0, Loader.me.get_num_charts()-1))
		{
			M.assert(false); return;
		}

		chart_t chart = Loader.me.get_chart(n);
		UnityEngine.Color color = UnityEngine.Color.white;
		if (chart.is_me)
			color = C.me.golden_100;
		UnityEngine.Color color2 = C.me.white_75;
		if (chart.is_me)
			color2 = C.me.golden_75;

		Loader.me.IA_flags.draw(r.x, r.y, chart.ccode);

		const uint flags = HUD.HUDF_SHADOW | HUD.HUDF_BOLD;
		HUD.me.draw_string(r.x+18, r.y, chart.name, color, flags);
		HUD.me.draw_string(r, chart.score, color, HUD.HUDF_SHADOW | HUD.HUDF_BOLD | HUD.HUDF_RIGHT, false);
		r.y+=15;
		HUD.me.draw_string(r, chart.progress, color2, HUD.HUDF_SHADOW, false);
		HUD.me.draw_string(r, chart.game_time, color2, HUD.HUDF_SHADOW | HUD.HUDF_RIGHT, false);
		
		if (n<num_lines-1)
		{
			float X = r.x;
			float Y = r.y+15;
			HUD.me.draw_rect(X+1, Y+1, r.width, 1, C.me.black_50);
			HUD.me.draw_rect(X+0, Y+0, r.width, 1, C.me.white_50);
		}
	}
}

/*
 * score2_t turns one '|'-separated high-score record into display strings.
 * hiscores_list_handler2_t draws Loader.me's parsed records as 32-pixel rows in the same layout as
 * the charts list, with the player's own entries in gold. parse returns 0 on success and a nonzero
 * code for the step that failed, keeping any fields set before the failure.
 */
using System.Globalization;
using UnityEngine;

// 1: id
// 2: time
// 3: score
// 4: tt (game time)
// 5: hint_used
// 6: misses
// 7: country

public class score2_t
{
	public string name;
	public string score;
	
	public string date;
	public string time;
	public string hints;
	public string misses;
	public string ccode;
	public bool is_mine;
	public bool is_latest_mine;
	public int tt; 

	public score2_t()
	{
	}
	
	/// <summary>
	/// n is the zero-based rank and is shown one-based, so n 0 with name "Bob" gives "1: Bob". At
	/// least seven fields are needed. Field 1 is read as Unix seconds and shown as a date, and
	/// field 3 as game time, with the hint count appended when field 4 is not "0".
	/// </summary>
	public int parse(string s, int n)
	{
		is_latest_mine = false;

		string[] vec = s.Split('|');
		if (vec.Length < 7)
			return 1;
		name = (n+1) + ": " + vec[0];
		int si;
		if (!int.TryParse(vec[2], out si))
			return 2;
		// With the "#,0" format, 1234567 becomes "1,234,567" and 0 becomes "0".
		score = si.ToString("#,0", CultureInfo.InvariantCulture);

		double sd;
		if (!double.TryParse(vec[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sd))
			return 3;
		tt = (int)sd;
		System.DateTime datetime = new System.DateTime(1970, 1, 1);
		datetime = datetime.AddSeconds(sd);
		date = datetime.ToString("MMMM dd, yyyy");

		hints = vec[4];
		misses = vec[5];

		float sf;
		if (!float.TryParse(vec[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sf))
			return 6;
		time = "Time: " + M.print_time(sf, true);
		if (hints!="0")
			time = time + "  " + hints + " hints";

		ccode = vec[6].ToLower();

		// Only an eighth field equal to "1" sets is_mine; nothing in parse clears it.
		if (vec.Length>7 && vec[7]=="1")
			is_mine = true;
		
		return 0;
	}
}


public class  hiscores_list_handler2_t : hud_custom_list_handler_t
{
	public const int SCORE_LINE_HEIGHT = 32;
	public hiscores_list_handler2_t()
	{
		num_lines = Loader.me.get_num_hiscores();
	}
	public override int get_line_height(int n)
	{
		return SCORE_LINE_HEIGHT;
	}
	public override void render_line(int n, UnityEngine.Rect r)
	{
		r.x+=2; r.y+=1;
		r.width-=4; r.height-=2;
		if (M.OUTSIDE(n, 0, Loader.me.get_num_hiscores()-1))
		{
			M.assert(false); return;
		}
		score2_t score = Loader.me.get_hiscore(n);
		UnityEngine.Color color = UnityEngine.Color.white;
		if (score.is_mine)
			color = C.me.golden_100;
		UnityEngine.Color color2 = C.me.white_75;
		if (score.is_mine)
			color2 = C.me.golden_75;

		Loader.me.IA_flags.draw(r.x, r.y, score.ccode);

        uint flags = HUD.HUDF_SHADOW | HUD.HUDF_BOLD;
		HUD.me.draw_string(r.x+18, r.y, score.name, color, flags);
		HUD.me.draw_string(r, score.score, color, HUD.HUDF_SHADOW | HUD.HUDF_BOLD | HUD.HUDF_RIGHT, false);
		r.y+=15;
		HUD.me.draw_string(r, score.time, color2, HUD.HUDF_SHADOW, false);
		HUD.me.draw_string(r, score.date, color2, HUD.HUDF_SHADOW | HUD.HUDF_RIGHT, false);

		if (n<num_lines-1)
		{
			float X = r.x;
			float Y = r.y+15;
			HUD.me.draw_rect(X+1, Y+1, r.width, 1, C.me.black_50);
			HUD.me.draw_rect(X+0, Y+0, r.width, 1, C.me.white_50);
		}
	}
}

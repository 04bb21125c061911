/*
 * chart_t parses one leaderboard record, photo_t reads a photo's name, width and height from a
 * whitespace-separated line, and photo_handler_t pans the current photo across its element.
 * poffset runs from -0.1 up past 1.1, or back down past -0.1, depending on dir. When it passes the
 * far end, the handler asks Loader.me for the next photo; reset_offset flips the direction.
 */
using System.Globalization;
using UnityEngine;

public class chart_t
{
	public string name;
	public string score;
	public string ccode;
	public string progress;
	public string game_time;
	public bool is_me;
	
	public chart_t()
	{
	}
	
	public int parse(string s, int n)
	{
		string[] vec =  s.Split(new char[] {'|'}, System.StringSplitOptions.RemoveEmptyEntries);
		if (vec.Length<6)
			return 1;
		name = (n+1)+" " + vec[0];
		int si;
		if (!int.TryParse(vec[1], out si))
			return 2;
		// A score of 0 or below shows "0", because "#,#" formats zero as an empty string; 1234
		// shows "1,234".
		score = si > 0 ? si.ToString("#,#", CultureInfo.InvariantCulture) : "0";

		ccode = vec[2].ToLower();
		progress = vec[3];
		progress = vec[4] + " (" + progress + ")";
		game_time = vec[5];

		if (vec.Length>6)
			is_me = true;
		return 0;
	}
}



public class photo_t
{
	public string name;
	public int w;
	public int h;
	public hud_img_array_t IA;
	public photo_t() {}
	
	public bool parse(string str)
	{
		string[] vec = str.Split(new char[]{' ', '\t'}, System.StringSplitOptions.RemoveEmptyEntries);
		if (vec.Length < 3)
			return false;
		name = vec[0];
		w = int.Parse(vec[1]);
		h = int.Parse(vec[2]);
		return true;
	}
}

public class photo_handler_t : hud_handler_t
{
	public float poffset;
	public int dir = 1;

	public photo_handler_t()
	{
		poffset = -0.1f;
		dir = 1;
	}
	
	
	public void reset_offset()
	{
		if (dir>0)
		{
			poffset = +1.1f;
			dir = -1;
		}
		else
		{
			poffset = -0.1f;
			dir = +1;
		}
	}
	
	public override void render()
	{
		photo_t curr_photo = Loader.me.mi_get_curr_photo();
		if (curr_photo == null)
			return;
		
		float SW = el.r.width;
		float SH = el.r.height;

		if (curr_photo.IA == null)
			return;

		hud_img_rect_t rect = curr_photo.IA.get_rect(0);
		float k1 = rect.W/SW;
		float k2 = rect.H/SH;

		// Scales the photo to cover the element. A 200×100 image in a 100×100 element gives k1 2,
		// k2 1 and mk 1, so the image is drawn 200×100 and the pan slides it 100 pixels along x.
		float mk = 1f/Mathf.Min(k1, k2);
		
		float W = rect.W*mk;
		float H = rect.H*mk;
		float X = poffset;
		// Clamping holds the image still at each end while poffset travels the extra 0.1.
		M.CLAMP(ref X, 0f, 1f);
		X = M.smooth_step(X);
		float x = el.r.x + X*(SW-W);
		float y = el.r.y + X*(SH-H);
		curr_photo.IA.draw(x, y, 0, mk);
		
		poffset += 0.1f*dir*M.delta_time();
		if (dir>0)
		{
			if (poffset>1.1f)
				Loader.me.mi_next_photo();
		}
		else
		{
			if (poffset<-0.1f)
				Loader.me.mi_next_photo();
		}
	}
}

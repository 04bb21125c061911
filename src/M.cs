using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System;

public class M
{
	public const float _E = 2.7182817f;
	public const float _PI = 3.1415926535897932384626433832795f;
	public const float _2_PI = 2.0f * _PI;
	public const float _PI_DIV_2 = 0.5f * _PI;
	public const float _PI_DIV_4 = 0.25f * _PI;
	public const float _INV_PI = 0.31830988618379067153776752674503f;
	public const float DEGTORAD = _PI/180.0f;
	public const float RADTODEG = 180.0f/_PI;
	public const float EPSILON = 0.00001f;
	public const float _HUGE = 1e+38f;

	/// <summary>
	/// Gesture codes are distinct powers of two, so they can be combined and tested as bit flags
	/// with SET_FLAG and TOGGLE_FLAG.
	/// </summary>
	public const uint GESTURE2_ZERO		= 0u;		// None
	public const uint GESTURE2_UNKNOWN	= 1u;		// Too small movement takes place. Or mess. Or purely rotation.
	public const uint GESTURE1_ROTATION	= 2u;		// rotate left/right
	public const uint GESTURE2_SCROLL	= 4u;		// Uniform swift.
	public const uint GESTURE2_ZOOM		= 8u;		// One side joins, another pulls off.
	public const uint GESTURE2_ROTATE	= 16u;		// All fingers are raised. Plus, high speed of movement.
	public const uint GESTURE2_SCREW0	= 32u;		// One finger is raised. Plus, high speed of movement. First finger is top one
	public const uint GESTURE2_SCREW1	= 64u;		// One finger is raised. Plus, high speed of movement. Second finger is top one
	public const uint GESTURE2_SPRING0	= 128u;		// Same as SCREW, but slow emotion.
	public const uint GESTURE2_SPRING1	= 256u;		// Same as SCREW, but slow emotion.
	public const uint GESTURE2_TOOSMALL	= 512u;		// Fingers are too close to each other to perform gesture
	public const uint GESTURE_HUD		= 1024u;	// gestures above the HUD are forbidden

	/// <summary>
	/// Used as the exclusive upper bound for RND.Next, so rand() yields 0..32766.
	/// </summary>
	public const int RAND_MAX			= 32767;

    /// <summary>
    /// Multiplier, increment and modulus of the linear congruential step in tnt_gamma.
    /// </summary>
    private const uint _A_CONST			= 29;
    private const uint _C_CONST			= 27;
    private const uint _M_CONST			= 1928055550;

	/// <summary>
	/// When true, server_query posts to the test script path instead of the normal one.
	/// </summary>
	public bool query_test_mode = false;
	/// <summary>
	/// Keystream register for tnt_gamma; it is reseeded at the start of every decrypt call, and
	/// calls share this one instance field.
	/// </summary>
	private uint gamma;
	public static M me = new M();

	public System.Random RND = new System.Random();

	
	//------------------------------------------------------------------------
	public static void SWAP(ref float a, ref float b)
	{
		// Exchanges the two referenced variables through a temporary; the b and i variants do the
		// same for bool and int.
		float tmp = a; a = b; b = tmp;
	}

	public static void SWAPb(ref bool a, ref bool b)
	{
		bool tmp = a; a = b; b = tmp;
	}

	public static void SWAPi(ref int a, ref int b)
	{
		int tmp = a; a = b; b = tmp;
	}

	public static float LERP(float a, float b, float f)
	{
		// f is not clamped, so values outside 0..1 extrapolate: LERP(0, 10, 1.5) gives 15.
		return a * (1.0f - f) + (b * f);
	}

	public static void SET_FLAG(ref uint f, uint m, bool s)
	{
		if(s) f = f | m;
		else f = f & (~m);
	}

	public static void TOGGLE_FLAG(ref uint f, uint m)
	{
		// With a multi-bit mask, bits are cleared only when all of them are set; a partial match
		// sets them all, e.g. f=0b01, m=0b11 gives 0b11.
		if((f & m) == m) f = f & (~m);
		else f = f | m;
	}

	public static void CLAMP(ref float x, float l, float h)
	{
		// Expects l <= h; if not, any x below l ends up as l, even though l is above h.
		if (x < l) x = l;
		else if (x > h) x = h;
	}

	public static void CLAMP(ref int x, int l, int h)
	{
		if (x < l) x = l;
		else if (x > h) x = h;
	}

	public static void CLAMP_LO(ref float x, float l)
    {
        if (x < l) x = l;
    }

	public static void CLAMP_HI(ref float x, float h)
    {
        if (x > h) x = h;
    }

	public static void CLAMP_LO(ref int x, int l)
    {
        if (x < l) x = l;
    }

	public static void CLAMP_HI(ref int x, int h)
    {
        if (x > h) x = h;
    }

	public static void set_max(ref float v, float x)
	{
		if (v < x) v = x;
	}

	public static void set_min(ref float v, float x)
	{
		if (v > x) v = x;
	}

	public static void set_max(ref int v, int x)
	{
		if (v < x) v = x;
	}

	public static void set_min(ref int v, int x)
	{
		if (v > x) v = x;
	}

	public static float min(float a, float b)
	{
		if(a<b) return a;
		return b;
	}

	public static float max(float a, float b)
	{
		if(a>b) return a;
		return b;
	}


	public static float abs_min(float a, float b)
	{
	    // Returns the argument with the smaller magnitude, keeping its own sign: (-3, 5) compares
	    // 3 and 5, picks 3 and restores the sign to give -3.
	    float a_sign = Mathf.Sign(a);
        float b_sign = Mathf.Sign(b);
        float aa = a_sign * a;
        float bb = b_sign * b;

        float lower = min(aa, bb);
        // On equal magnitudes lower equals aa, so a's sign is used.
        if (lower == aa)
        {
            lower *= a_sign;
        }
        else
        {
            lower *= b_sign;
        }

		return lower;
	}

    // helpful for clipping
    public static float minf3(float a, float b, float c)
    {
        // Smallest of three values, built from a two-way min followed by set_min.
        float res = min(a, b);
        set_min(ref res, c);
        return res;
    }

    public static float maxf3(float a, float b, float c)
    {
        float res = max(a, b);
        set_max(ref res, c);
        return res;
    }

    public static Vector3 vec3_set_min3(Vector3 a, Vector3 b)
    {
        return new Vector3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
    }

    public static Vector3 vec3_set_max3(Vector3 a, Vector3 b)
    {
        return new Vector3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
    }

    public static void vec3_set_min(ref Vector3 v, Vector3 a)
    {
        set_min(ref v.x, a.x);
        set_min(ref v.y, a.y);
        set_min(ref v.z, a.z);
    }

    public static void vec3_set_max(ref Vector3 v, Vector3 a)
    {
        set_max(ref v.x, a.x);
        set_max(ref v.y, a.y);
        set_max(ref v.z, a.z);
    }

	public static float prim_pulse(float f)
	{
		// Triangle pulse over 0..1: rises to 1 at f=0.5 and falls back to 0 at f=1; f=0.75 doubles
		// to 1.5 and folds to 0.5.
		f *= 2.0f;
		if (f > 1.0f) f = 2.0f - f;
		return f;
	}

	public static string number_format(int n)
	{
		// Invariant-culture thousands grouping: 1234567 becomes "1,234,567" whatever the device
		// locale.
		return n.ToString("#,0", CultureInfo.InvariantCulture);
	}

    public static string number_format(string s)
    {
        int n = 0;
        // Text that is not a valid int is returned unchanged.
        if (!int.TryParse(s, out n)) return s;
        return n.ToString("#,0", CultureInfo.InvariantCulture);
    }


    public static string get_device_id()
    {
        // Appends a fixed suffix to the platform device identifier and strips every hyphen.
        string res = SystemInfo.deviceUniqueIdentifier + "95";
        return res.Replace("-", string.Empty);
    }

	public static UnityEngine.Rect Rect(float x, float y, float w, float h)
	{
		return new UnityEngine.Rect(x, y, w, h);
	}

	public static Vector2 V2(float x, float y)
	{
		return new Vector2(x, y);
	}

	public static UnityEngine.Rect int_rect(UnityEngine.Rect _r)
	{
		// Each field is rounded to a whole number and then nudged up by EPSILON.
		return new UnityEngine.Rect(
			Mathf.Round(_r.x) + EPSILON,
			Mathf.Round(_r.y) + EPSILON,
			Mathf.Round(_r.width) + EPSILON,
			Mathf.Round(_r.height) + EPSILON);
	}

	/// <summary>
	/// Piecewise quadratic ease-in/ease-out over 0..1: x=0.25 gives 0.5*0.5*0.5=0.125; x=0.75 maps
	/// to 0.5, k=0.5, 1-0.25=0.75, giving 0.5+0.375=0.875.
	/// </summary>
	public static float smooth_step(float x)
	{
		float res;
		if (x < 0.5)
		{
			x *= 2.0f;
			res = 0.5f * x * x;
		}
		else
		{
			x = (x - 0.5f) * 2.0f;
			float k = 1.0f - x;
			res = 1.0f - (k * k);
			res = 0.5f + (res * 0.5f);
		}
		return res;
	}

	public static float smooth_step_r(float x, float l, float h)
	{
		float length = h - l;
		// A zero-width range returns x unchanged before the assert, so l==h never divides by zero.
		if (zero(length, 1e-6f)) return x;
		// Throws when x lies outside [l,h]; inside, x is normalised to 0..1, eased, then mapped
		// back to the range.
		M.assert(INSIDE(x, l, h));
		float val = (x - l) / length;
		x = l + smooth_step(val) * length;
		return x;
	}

	public static uint color_to_uint(UnityEngine.Color c)
	{
		// Each channel is scaled to 0..255, truncated and clamped, then packed with R in the
		// lowest byte and A in the highest: Color(1, 0.5, 0, 1) gives R=255, G=127, B=0, A=255,
		// i.e. 0xFF007FFF.
		int R = (int)(c.r * 255.0f);
		CLAMP(ref R, 0, 255);
		int G = (int)(c.g * 255.0f);
		CLAMP(ref G, 0, 255);
		int B = (int)(c.b * 255.0f);
		CLAMP(ref B, 0, 255);
		int A = (int)(c.a * 255.0f);
		CLAMP(ref A, 0, 255);

		return (uint)(R | (G << 8) | (B << 16) | (A << 24));
	}

	public static UnityEngine.Color uint_to_color(uint N)
	{
		// Inverse of color_to_uint, using the same byte order, R lowest.
		uint R = N & 0xFF;
		uint G = (N & 0xFF00) >> 8;
		uint B = (N & 0xFF0000) >> 16;
		uint A = (N & 0xFF000000) >> 24;

		return new UnityEngine.Color((float)R / 255.0f, (float)G / 255.0f, (float)B / 255.0f, (float)A / 255.0f);
	}

	public static Vector4 color_split(ref Vector4 p, uint c)
	{
		// Fills p with the four channels in 0..1, using the same byte layout, and also returns it.
		p.x = (float)(c & 0xFF) / 255.0f;
		p.y = (float)((c & 0xFF00) >> 8) / 255.0f;
		p.z = (float)((c & 0xFF0000) >> 16) / 255.0f;
		p.w = (float)((c & 0xFF000000) >> 24) / 255.0f;
		return p;
	}

	public static uint make_color4f(float _r, float _g, float _b, float _a)
	{
		int R = (int)(_r * 255.0f);
		CLAMP(ref R, 0, 255);
		int G = (int)(_g * 255.0f);
		CLAMP(ref G, 0, 255);
		int B = (int)(_b * 255.0f);
		CLAMP(ref B, 0, 255);
		int A = (int)(_a * 255.0f);
		CLAMP(ref A, 0, 255);

		uint res = (uint)((A << 24) | (B << 16) | (G << 8) | R);
		return res;
	}

	public static uint color_make(Vector4 p)
	{
		return make_color4f(p.x, p.y, p.z, p.w);
	}

	public static uint color_lerp_dw(uint a, uint b, float f)
	{
		// Unpacks both packed colours, interpolates each channel linearly and repacks; repacking
		// truncates, so results can fall one step below the exact midpoint.
		Vector4 a_v = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		Vector4 b_v = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		
		color_split(ref a_v, a); 
		color_split(ref b_v, b);
		Vector4 r_v = Vector4.Lerp(a_v, b_v, f);

		uint r = color_make(r_v);
		return r;
	}

	public static void log_time(string l)
	{
	}

	public static float delta_time()
	{
		return Time.deltaTime;
	}

	public static float get_time()
	{
		return Time.time;
	}

	public static int get_frame()
	{
		return Time.frameCount;
	}

    public double world_time()
    {
        // Seconds since the Unix epoch in UTC, with a fractional part; server_query truncates it
        // to whole seconds.
        double ss = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
        double ss2 = ss * 0.001;
        return ss2;
    }

	public static int round(float f)
	{
		// Truncates, then adds one when the fractional part is at least 0.5: 2.5 gives 3 and 2.4
		// gives 2.
		int n = (int)f;
		if ((f - n) >= 0.5f) 
			n += 1;
		return n;
	}

	public static string[] remove_from_string_array(string[] arr, int index)
	{
		// Returns a new array without the element at index; an index outside the array throws from
		// List.RemoveAt.
		List<string> lst = new List<string>(arr);
		lst.RemoveAt(index);
		return lst.ToArray();
	}


    public static bool is_ascii2(string str)
    {
        // True only for a non-empty string whose every character is printable ASCII, space through
        // '~'.
        if (str == string.Empty) return false;

        for (int i = 0; i < str.Length; i++)
            if (str[i] < ' ' || str[i] > '~')
                return false;

        return true;
    }


	public static bool INSIDE(float x, float l, float h)
	{
		return (l <= x && x <= h);
	}

	public static bool OUTSIDE(float x, float l, float h)
	{
		return l > x || x > h;
	}

	/// <summary>
	/// Tolerance check with inclusive bounds, so |x| equal to e still counts as zero.
	/// </summary>
	public static bool zero(float x, float e = 1e-6f)
	{
		return INSIDE(x, -e, e);
	}

	public static bool equal(float x, float y, float e)
	{
		return zero(x - y, e);
	}

	public static bool relative_equal(float x, float y, float percent)
	{
		// Opposite signs never match. Otherwise the values are ordered so x <= y, and they match
		// when 1 - x/y is below percent: 8 and 10 give 0.2, which passes at 0.5. A y near zero
		// counts as a match.
		if (Mathf.Sign(x) != Mathf.Sign(y))
			return false;

		if (x > y) 
			SWAP(ref x, ref y);
		if (M.zero(y, 0.0001f))
			return true;
		float p = 1.0f - (x / y);
		if (p < percent)
			return true;

		return false;
	}

	public static float degree_to_180(float x)
	{
		while (x > 180.0f) x -= 360.0f;
		while (x < -180.0f) x += 360.0f;
		return x;
	}

	public static float degree_to_360(float x)
	{
		while (x > 360.0f) x -= 360.0f;
		while (x < 0.0f)   x += 360.0f;
		return x;
	}

	//------------------------------------------------------------------------
	public static float closest_degree(float src, ref float dst)
	{
		// Rewrites src and dst into a shared range so that they differ by at most 180 where
		// possible, and updates dst in place. For example, src=350 and dst=10 differ by 340; after
		// wrapping to ±180 they are -10 and 10, so -10 is returned and dst stays 10.
		float dif = Mathf.Abs(src - dst);
		if (dif <= 180.0f)
			return src;
		src = degree_to_180(src);
		dst = degree_to_180(dst);
		dif = Mathf.Abs(src - dst);
		if (dif <= 180.0f)
			return src;
		src = degree_to_360(src);
		dst = degree_to_360(dst);
		dif = Mathf.Abs(src - dst);
		if (dif <= 180.0f)
			return src;
		return src;
	}

	//------------------------------------------------------------------------
	public static float vec2_cross(Vector2 a, Vector2 b)
	{
		// Z component of the 3D cross product of the two vectors, i.e. |a||b| times the sine of
		// the angle from a to b; gesture2_type feeds it unit vectors so that Asin gives that
		// angle.
		return a.x * b.y - a.y * b.x;
	}

	//------------------------------------------------------------------------
	public static uint gesture2_type(Vector2[] p, Vector2[] q, ref Vector2 f)
	{
		// p and q each hold two touch points. p_vec0 and p_vec1 are each finger's displacement
		// from q to p, p_vec2 and q_vec2 are the finger-to-finger separations. Movements are
		// classified by whether they run along or across the separation axis and whether they
		// point the same way. f returns the gesture parameter: an angle in radians, a separation
		// ratio or an average displacement.
		Vector2 p_vec0 = p[0] - q[0];
		Vector2 p_vec1 = p[1] - q[1];

		float p_len0 = p_vec0.magnitude;
		float p_len1 = p_vec1.magnitude;
		Vector2 mid_vec = 0.5f * (p_vec0 + p_vec1);

		bool p_zero0 = M.zero(p_len0, 0.0001f);
		bool p_zero1 = M.zero(p_len1, 0.0001f);

		// A finger that barely moved keeps its raw, near-zero vector, which avoids dividing by a
		// zero length.
		if (!p_zero0) 
			p_vec0 /= p_len0;
		if (!p_zero1) 
			p_vec1 /= p_len1;

		// Check crossing tracks
		Vector2 p_vec2 = p[0] - p[1];
		Vector2 q_vec2 = q[0] - q[1];

		float p_len2 = p_vec2.magnitude;
		float q_len2 = q_vec2.magnitude;
		p_vec2 /= p_len2;
		q_vec2 /= q_len2;

		float short_len = Mathf.Min(p_len0, p_len1);
		float long_len = Mathf.Max(p_len0, p_len1);
		float init_len = Mathf.Max(p_len2, q_len2);

		// Bisector of the two separation directions, used as the common finger-to-finger axis.
		Vector2 init_vec = p_vec2 + q_vec2;
		init_vec.Normalize();

		float p_0 = Vector2.Dot(p_vec0, init_vec);
		float p_1 = Vector2.Dot(p_vec1, init_vec);

		// c = cos(30°) ≈ 0.866, so a flag is true when that finger's movement lies within 30° of
		// the axis, in either direction.
		float c = Mathf.Cos(0.5f * (Mathf.PI / 3.0f));
		bool q_p_0 = Mathf.Abs(p_0) > c;
		bool q_p_1 = Mathf.Abs(p_1) > c;
		// Cosine between the two movement directions: negative when the fingers move in opposing
		// directions, positive when roughly parallel.
		float q_dot = Vector2.Dot(p_vec0, p_vec1);

		// rotate vs scroll vs zoom vs too small
		if (init_len < 50.0f)
			return GESTURE2_UNKNOWN;

		// Reached only when the fingers were at least 50 units apart in one of the snapshots; if
		// neither finger moved 5 units, the gesture is too small to classify.
		if (long_len < 5.0f)
			return GESTURE2_TOOSMALL;

		if (short_len > 5.0f)
		{
			// Both moved across the axis in opposite directions, which is a twist; f.x is the
			// signed angle between the separations, limited by Asin to ±π/2.
			if (!q_p_0 && !q_p_1 && q_dot < 0.0f)
			{
				f.x = Mathf.Asin(vec2_cross(p_vec2, q_vec2));
				return GESTURE2_ROTATE;
			}

			if (q_p_0 && q_p_1 && q_dot < 0.0f)
			{
				// Both moved along the axis in opposite directions; f.x is the ratio of
				// separations, e.g. 200/100 gives 2.
				f.x = p_len2 / q_len2;
				return GESTURE2_ZOOM;
			}

			// same sign - scrolling
			if ((q_p_0 == q_p_1) && q_dot > 0.0f)
			{
				// Parallel movements with matching axis alignment scroll; f receives the average
				// of the two displacements.
				f = mid_vec;
				return GESTURE2_SCROLL;
			}

			return GESTURE2_UNKNOWN;
		}

		// find stable
		bool p_stable = true;
		// Only one finger moved more than 5 units. Lengths and alignment flags are swapped so that
		// index 0 is the finger that moved more; p_stable records whether that was finger 0. The
		// direction vectors are not swapped.
		if (p_len0 < p_len1)
		{
			SWAP(ref p_len0, ref p_len1);
			SWAPb(ref q_p_0, ref q_p_1);
			p_stable = false;
		}
		
		if (!q_p_0)
		{
			// The moving finger went across the axis, so this is a screw around the other finger,
			// with f.x as the angle.
			f.x = Mathf.Asin(vec2_cross(p_vec2, q_vec2));
			return p_stable ? GESTURE2_SCREW0 : GESTURE2_SCREW1;
		}

		// Movements of comparable size, e.g. 8 and 5 give 1-5/8 = 0.375 < 0.5, are treated as a
		// two-finger zoom or scroll depending on direction.
		if (relative_equal(p_len0, p_len1, 0.5f))
		{
			if (q_dot < 0.0f)
			{
				f.x = p_len2 / q_len2;
				return GESTURE2_ZOOM;
			}
			else
			{
				f = mid_vec;
				return GESTURE2_SCROLL;
			}
		}

		if (q_p_0)
		{
			// The moving finger went along the axis, so this is a spring, with f.x as the
			// separation ratio.
			f.x = p_len2 / q_len2;
			return p_stable ? GESTURE2_SPRING0 : GESTURE2_SPRING1;
		}

		return GESTURE2_UNKNOWN;
	}

	public static void assert(bool cond)
	{
		if (cond) return;
		
		// Every failed condition throws a plain Exception with no message; the check is not
		// compiled out in any build.
		throw new System.Exception();
	}

	public static int count_chars(string s, char c)
	{
		int n = 0;

		foreach (char t in s)
			if (t == c)
				n++;

		return n;
	}

	public static string int_array_to_string(int[] arr)
	{
		// Null gives "(null)"; otherwise every number is followed by a space, so the result has a
		// trailing space.
		if (arr == null) return "(null)";

		StringBuilder bld = new StringBuilder();

		foreach (int n in arr)
		{
			bld.Append(n.ToString());
			bld.Append(' ');
		}

		return bld.ToString();
	}

	/// <summary>
	/// An empty array returns false.
	/// </summary>
	public static bool _array_have_non_zero(int[] arr)
	{
		foreach (int n in arr)
			if (n != 0)
				return true;

		return false;
	}
	
	public static string string_array_to_string(string[] array)
	{
		StringBuilder b = new StringBuilder();

		foreach (string s in array)
		{
			b.Append(s + " ");
		}

		return b.ToString();
	}

	public static int[] parse_int_arr(string str)
	{
		if (str == null) return null;
		
		// Hyphen is a separator, so "3-5" yields [3, 5] and negative numbers cannot be written.
		// Tokens go to int.Parse, which throws on non-numeric text.
		char[] terms = { '"', ',', ';', '-', '\t' };
		string[] parts = str.Split(terms, System.StringSplitOptions.RemoveEmptyEntries);

		// Null input and input with no tokens both return null rather than an empty array.
		if (parts.Length == 0) return null;

		int[] arr = new int[parts.Length];

		for (int i = 0; i < parts.Length; i++)
			arr[i] = int.Parse(parts[i]);

		return arr;
	}

	public static string[] split_string_w_semicolons(string str)
	{
		List<string> res = new List<string>();
		
		bool in_quotes = false;
		
		int start = 0;
		int i = 0;
		for ( ; i < str.Length; i++)
		{
			// Splits on semicolons outside double quotes. Pieces are trimmed, keep their quote
			// characters and are dropped when empty: a; "b;c" ; gives ["a", "\"b;c\""].
			char c = str[i];
			
			switch (c)
			{
			case '"':
				in_quotes = !in_quotes;
				break;
				
			case ';':
				if (in_quotes) continue;
				
				string ss = str.Substring(start, i - start).Trim();
				start = i + 1;
				if (ss != string.Empty)
					res.Add(ss);
				break;
			}
		}
		
		// Text after the last semicolon is flushed here, because the loop only emits a piece when
		// it meets a separator.
		string fin = str.Substring(start, i - start).Trim();
		if (fin != string.Empty)
			res.Add(fin);
		
		return res.ToArray();
	}

	public static string[] split_string_w_quotes(string str)
	{
		char[] terms = { ' ', '\t' };
		// Splits on whitespace, then rejoins tokens between a leading and a trailing double quote.
		// go "big red" x gives ["go", "big red", "x"]. Runs of whitespace inside quotes collapse
		// to one space.
		string[] parts = str.Split(terms, System.StringSplitOptions.RemoveEmptyEntries);

		List<string> res = new List<string>();

		string quoted = string.Empty;

		for (int i = 0; i < parts.Length; i++)
		{
			string s = parts[i];
			int p = s.IndexOf('"');

			if (quoted == string.Empty)
			{
				if (p < 0)
				{
					res.Add(s);
				}
				else
				{
					if (p != 0)
					{
						Debug.LogWarning("*** wrong syntax in '" + str + "' error #1");
					}
					// The opening quote is dropped; a token that also closes its own quote, such
					// as "a", is emitted at once.
					quoted = s.Substring(1);
					int f = quoted.IndexOf('"');
					if (f > 0)
					{
						res.Add(quoted.Substring(0, f));
						quoted = string.Empty;
					}
				}
			}
			else
			{
				if (p < 0)
				{
					quoted = quoted + " " + s;
				}
				else
				{
					if (p != s.Length - 1)
					{
						Debug.LogWarning("*** wrong syntax in '" + str + "' error #2");
					}
					// The closing quote and anything after it in that token are dropped.
					quoted = quoted + " " + s.Substring(0, p);
					res.Add(quoted);
					quoted = string.Empty;
				}
			}
		}

		// An unclosed quote logs a warning and its collected text is discarded.
		if (quoted != string.Empty)
		{
			Debug.LogWarning("*** wrong syntax in '" + str + "' error #3");
		}

		return res.ToArray();
	}

	public static int similarity(string a, string b)
	{
		int n = 0;
		
		// Length of the common prefix: "abcd" and "abxy" give 2.
		for (; n < a.Length && n < b.Length; n++)
		{
			if (a[n] != b[n]) break;
		}

		return n;
	}

    public static string make_short_name(string full_name)
    {
        // Returns the text after the last '|', or the whole name when there is none.
        int dl = full_name.LastIndexOf("|");
        if (dl < 0) return full_name;
        return full_name.Substring(dl + 1);
    }

	public static void zero_array(int[] arr)
	{
		for (int i = 0; i < arr.Length; i++) arr[i] = 0;
	}

	public static T[] parse_array<T>(string str, bool verbose = false) where T: System.IConvertible
	{
		char[] terms = { ' ', '\t', ',', ';' };
		// Splits on spaces, tabs, commas and semicolons, so "1, 2;3" gives [1, 2, 3]. Each token
		// is converted with Convert.ChangeType in the current culture.
		string[] parts = str.Split(terms, System.StringSplitOptions.RemoveEmptyEntries);
		if (parts == null || parts.Length == 0) return null;

		T[] res = new T[parts.Length];
		for (int i = 0; i < parts.Length; i++)
		{
			try
			{
				res[i] = (T)Convert.ChangeType(parts[i], typeof(T));
			}
			catch (System.FormatException)
			{
				// A malformed token makes the whole parse return null. Only FormatException is
				// caught; other conversion exceptions, such as overflow, propagate.
				if (verbose)
				    Console.echo("*** Failed to parse array [" + str + "]. Value #" + i + " [" + parts[i] + "]");
				return null;
			}
		}

		return res;
	}

	public static string print_number(int n)
	{
		return n.ToString("#,0", CultureInfo.InvariantCulture);
	}

	public static void split_time(float t, out int hours, out int minutes, out int seconds, out int mseconds)
	{
		// Worked example for t=3725.5: minutes=62, which gives hours=1, seconds=3725-3720=5 and
		// minutes=2. mseconds holds hundredths of a second, here 50.
		minutes = (int)(t / 60.0f);
		if (minutes >= 60)
		{
			hours = (int)(minutes / 60.0f);
			seconds = (int)t - (minutes * 60);
			minutes = minutes % 60;
			mseconds = (int)(t * 100.0f % 100.0f);
		}
		else
		{
			hours = 0;
			seconds = (int)t - (minutes * 60);
			mseconds = (int)(t * 100.0f % 100.0f);
		}
	}

	public static string print_time(float t, bool msec = false)
	{
		int hours, minutes, seconds, mseconds;
		split_time(t, out hours, out minutes, out seconds, out mseconds);

		if (msec)
		{
			// Hours, when present, are separated by '.', and the rest by ':'; t=75.25 with msec
			// prints "01:15:25".
			if (hours > 0)
				return hours.ToString("D2") + "." + minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + mseconds.ToString("D2");
			else
				return minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + mseconds.ToString("D2");
		}
		else
		{
			if (hours > 0)
				return hours.ToString("D2") + "." + minutes.ToString("D2") + ":" + seconds.ToString("D2");
			else
				return minutes.ToString("D2") + ":" + seconds.ToString("D2");
		}
	}

    //------------------------------------------------------------------------
    public int rand()
    {
        return RND.Next(RAND_MAX);
    }

    //------------------------------------------------------------------------
    public int rand_to(int N)
    {
        // N must be positive; a zero N throws from the modulo.
        return RND.Next(RAND_MAX) % N;
    }

	//------------------------------------------------------------------------
	public float randf(float lo, float hi)
	{
		// The result is in [lo, hi), because rand() tops out at 32766/32767 of the span.
		return lo + ((hi - lo) * (float)rand() / (float)RAND_MAX);
	}

	//------------------------------------------------------------------------
	public int randn(int lo, int hi)
	{
        // hi is exclusive, as with System.Random.Next.
        return RND.Next(lo, hi);
	}

	//------------------------------------------------------------------------
	public float variation(float percent)
	{
		// Returns a multiplier near 1: variation(10) lies in [0.9, 1.1).
		return 0.01f * randf(100.0f - percent, 100.0f + percent);
	}

	//------------------------------------------------------------------------
	public static Matrix4x4 matr_translate(float x, float y, float z)
	{
		// Translation goes in the last column, the layout that Matrix4x4.MultiplyPoint applies;
		// the _T variant puts it in the bottom row, i.e. the transpose.
		Matrix4x4 m = Matrix4x4.identity;
		m.m03 = x;
		m.m13 = y;
		m.m23 = z;
		return m;
	}

	//------------------------------------------------------------------------
	public static Matrix4x4 matr_translate_T(float x, float y, float z)
	{
		Matrix4x4 m = Matrix4x4.identity;
		m.m30 = x;
		m.m31 = y;
		m.m32 = z;
		return m;
	}

	//------------------------------------------------------------------------
	public static Matrix4x4 matr_rotate_axis(float a, Vector3 axis)
	{
		// Rodrigues axis-angle rotation with the angle in radians; the formula assumes a
		// unit-length axis. The diagonal form 1+(1-cos)(u²-1) equals cos+u²(1-cos).
		float ux = axis.x;
		float uy = axis.y;
		float uz = axis.z;

		Matrix4x4 m = Matrix4x4.identity;

		m.m00  = 1.0f + (1.0f - Mathf.Cos(a)) * (ux*ux - 1.0f);
		m.m01 = -uz * Mathf.Sin(a) + (1.0f- Mathf.Cos(a)) * ux * uy;
		m.m02  = uy * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uz;
		    
		m.m10  = uz * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uy;
		m.m11  = 1.0f + (1.0f - Mathf.Cos(a)) * (uy * uy - 1.0f);
		m.m12 = -ux * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * uy * uz;
		   
		m.m20 = -uy * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uz;
		m.m21  = ux * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * uy * uz;
		m.m22  = 1.0f + (1.0f - Mathf.Cos(a)) * (uz * uz - 1.0f);

		return m;
	}

	//------------------------------------------------------------------------
	public static Matrix4x4 matr_rotate_axis_T(float a, Vector3 axis)
	{
		// Transpose of matr_rotate_axis, which for a unit axis is the rotation by -a.
		float ux = axis.x;
		float uy = axis.y;
		float uz = axis.z;
		
		Matrix4x4 m = Matrix4x4.identity;
		
		m.m00  = 1.0f + (1.0f - Mathf.Cos(a)) * (ux*ux - 1.0f);
		m.m10 = -uz * Mathf.Sin(a) + (1.0f- Mathf.Cos(a)) * ux * uy;
		m.m20  = uy * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uz;
		
		m.m01  = uz * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uy;
		m.m11  = 1.0f + (1.0f - Mathf.Cos(a)) * (uy * uy - 1.0f);
		m.m21 = -ux * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * uy * uz;
		
		m.m02 = -uy * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * ux * uz;
		m.m12  = ux * Mathf.Sin(a) + (1.0f - Mathf.Cos(a)) * uy * uz;
		m.m22  = 1.0f + (1.0f - Mathf.Cos(a)) * (uz * uz - 1.0f);
		
		return m;
	}
	
	//------------------------------------------------------------------------
    public static byte[] string_to_bytes(string str)
    {
        // Copies the raw UTF-16 code units in memory order, two bytes per character, with no text
        // encoding applied.
        byte[] bytes = new byte[str.Length * 2];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length); 
        return bytes;
    }

	public static string GetMd5Hash(string input)
	{
		MD5 md5 = MD5.Create();

		// Hashes the UTF-8 bytes and returns 32 lowercase hex digits.
		byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < hash.Length; i++ )
			sb.Append(hash[i].ToString("x2"));

		return sb.ToString();
	}

    //------------------------------------------------------------------------
    public static string get_token(string text, char term, ref int start)
    {
        // Reads from start up to, but not including, the terminator; start is left on the
        // terminator, or at text.Length when there is none, so the caller must step past it before
        // the next call.
        StringBuilder token = new StringBuilder();
		int i = start;
        for ( ; i < text.Length; i++)
        {
            if (text[i] == term) break;
            token.Append(text[i]);
        }
		start = i;
        return token.ToString();
    }

	//------------------------------------------------------------------------
	public static string get_token(string text, char[] terms, ref int start)
	{
		StringBuilder token = new StringBuilder();
		int i = start;
		for ( ; i < text.Length; i++)
		{
			if (System.Array.IndexOf(terms, text[i]) >= 0) break;
			token.Append(text[i]);
		}
		start = i;
		return token.ToString();
	}

    public static string uppercase_sentension(string alias)
    {
		if (alias == null)
		{
			Debug.Log("uppercase_sentension(null)");
			return null;
		}

        if (alias == string.Empty) 
            return string.Empty;

        // Underscores become spaces, and the first character and each character after a space are
        // upper-cased: "my_item name" gives "My Item Name". Trim runs first, so a space is never
        // the last character and res[n] stays in range.
        alias = alias.Replace('_', ' ');
        alias = alias.Trim();
        StringBuilder res = new StringBuilder(alias);

        int n = 0;
        res[0] = char.ToUpper(res[0]);

        while (true)
        {
            n = alias.IndexOf(' ', n);
            if (n < 0) break;
            n++;
            res[n] = char.ToUpper(res[n]);
        }

        return res.ToString();
    }

    public static bool is_arrow_name(string n)
    {
        // True when the name ends in "_out" or "_in" with at least one character before it:
        // "door_in" passes, "_in" does not.
        if (n.Length < 4) return false;

        int out_pos = n.LastIndexOf("_out");
        int in_pos = n.LastIndexOf("_in");

        return ((out_pos > 0) && (out_pos == n.Length - 4)) ||
            ((in_pos > 0) && (in_pos == n.Length - 3));
    }


    public static bool is_virtual_name(string n)
    {
        // A name starting with '_' is virtual unless it is an arrow name.
        return n[0] == '_' && !is_arrow_name(n);
    }

    public static string extract_mesh_name(string name)
    {
        // Cuts at the first space, then at the "__no_cull" marker: "Wall__no_cull 2" gives "Wall".
        // Neither cut applies when the match is at index 0.
        int sp = name.IndexOf(' ');
        if (sp > 0) name = name.Substring(0, sp);
		int nc = name.IndexOf("__no_cull");
		if (nc > 0) name = name.Substring(0, nc);
        return name;
    }

	public static UnityEngine.Rect rect_scale(UnityEngine.Rect r, float s)
	{
		// Scales about the centre: a rect at (0,0) of 100x50 with s=0.5 becomes 50x25 at
		// (25,12.5).
		UnityEngine.Rect res = r;
		res.width *= s;
		res.height *= s;
		res.x += 0.5f * (r.width - res.width);
		res.y += 0.5f * (r.height - res.height);
		return res;
	}

    public static void rect_extend(ref UnityEngine.Rect r, float sx, float sy)
    {
        // Grows the rect by sx and sy in total, half on each side, keeping its centre.
        r.x -= sx * 0.5f;
        r.y -= sy * 0.5f;
        r.width += sx;
        r.height += sy;
    }

    public static void rect_extend(ref UnityEngine.Rect r, float s)
    {
		rect_extend(ref r, s, s);
    }

	public static void rect_resize(ref UnityEngine.Rect R, UnityEngine.Rect r)
	{
		// A negative width or height marks an empty accumulator, which takes r as it is; otherwise
		// R becomes the bounding box of both rects.
		if (R.width < 0.0f || R.height < 0.0f)
		{
			R = r;
			return;
		}
		
		float nx = min(R.x, r.x);
		float ny = min(R.y, r.y);
		float nx2 = max(R.x + R.width, r.x + r.width);
		float ny2 = max(R.y + R.height, r.y + r.height);
		
		R.x = nx;
		R.y = ny;
		R.width = nx2 - nx;
		R.height = ny2 - ny;
	}

	public static bool rects_overlaps(UnityEngine.Rect a, UnityEngine.Rect b)
	{
		float ax2 = a.x + a.width;
		float ay2 = a.y + a.height;
		float bx2 = b.x + b.width;
		float by2 = b.y + b.height;
		
		// Comparisons are strict, so rects that only touch at an edge count as overlapping.
		if (ax2 < b.x || a.x > bx2 || ay2 < b.y || a.y > by2)
			return false;
		
		if (bx2 < a.x || b.x > ax2 || by2 < a.y || b.y > ay2)
			return false;
		
		return true;
	}

	public static bool rects_overlaps(UnityEngine.Rect a, float bx1, float by1, float bwidth, float bheight)
	{
		float ax2 = a.x + a.width;
		float ay2 = a.y + a.height;
		float bx2 = bx1 + bwidth;
		float by2 = by1 + bheight;
		
		if (ax2 < bx1 || a.x > bx2 || ay2 < by1 || a.y > by2)
			return false;
		
		if (bx2 < a.x || bx1 > ax2 || by2 < a.y || by1 > ay2)
			return false;

		return true;
	}
	
	public static string emu_server_url()
	{
		return "http://emu-server.example";
	}

	public static string server_url()
	{
		return "http://game-server.example";
	}

    public void server_query(
   		Notifier notifier,
		C.SERVER_QUERY query,
		string[] param_names,
		string[] values,
		C.CODE code
    )
	{
		// When names are given, values must match them one for one; values may be null only when
		// names is null.
		if (param_names != null)
		{
			M.assert(param_names.Length == values.Length);
		}

		StringBuilder str = new StringBuilder();
		str.Append("query=" + query + "&");

		if (param_names != null)
		{
			for (int i = 0; i < param_names.Length; i++)
			{
				// Names go in unescaped and are only checked for '&'; values are URL-escaped.
				M.assert(param_names[i].IndexOf('&') < 0);
				str.Append(param_names[i] + "=" + WWW.EscapeURL(values[i]) + "&");
			}
		}

		// Version, device, session, account id and whole Unix seconds are appended after the
		// caller's parameters.
		str.Append("ver=" + Loader.get_version() + "&");
		str.Append("dev=" + SystemInfo.deviceUniqueIdentifier + "&");
		str.Append("session=" + Loader.me.get_session() + "&");		// all queries have a session parameter
		str.Append("id=" + Loader.me.get_acc_id() + "&");

		int now_time = (int)world_time();

		str.Append("time=" + now_time + "&");

        // calculating hash
		string salt = "SALT_PLACEHOLDER";
		// The MD5 covers the whole string built so far, including its trailing '&', with the salt
		// appended; the salt itself is not sent, and hash is the last field.
		string hash = GetMd5Hash(str.ToString() + salt);
		str.Append("hash=" + hash);

		// Except for LOGIN and REGISTER, a caller parameter named ver, dev, session, email, time
		// or hash aborts the query: it is logged and nothing is sent.
		if (query != C.SERVER_QUERY.LOGIN)
		{
			if (query != C.SERVER_QUERY.REGISTER)
			{
				if (param_names != null)
				{
					if (System.Array.IndexOf(param_names, "ver") >= 0 ||
						System.Array.IndexOf(param_names, "dev") >= 0 ||
						System.Array.IndexOf(param_names, "session") >= 0 ||
						System.Array.IndexOf(param_names, "email") >= 0 ||
						System.Array.IndexOf(param_names, "time") >= 0 ||
						System.Array.IndexOf(param_names, "hash") >= 0)
					{
						Console.echo("*** internal param used: " + query);
						return;
					}
				}
			}
		}

		string packet = str.ToString();

		StringBuilder shifted = new StringBuilder();
		// Each character is XORed with the salt character at the same position modulo the salt
		// length, and written as hex. Reading it back needs the same salt.
		for (int i = 0; i < packet.Length; ++i)
		{
			int c1 = (int)packet[i];
			int c2 = (int)salt[i % salt.Length];
			int cc = (int)(c1 ^ c2);
			shifted.Append(cc.ToString("x2"));
		}

		string post_packet = shifted.ToString();

		// query_test_mode picks between the two script paths on the server_url base.
		string the_url = server_url() + 
			(query_test_mode ? "/v/query2_test.php" : "/v/query2.php");

		var form = new WWWForm();
		form.AddField("v", post_packet);

		// The packet goes out as form field "v" through the shared async downloader, together with
		// a cargo object that carries the notifier, query, send time, code and URL.
		async_downloader_t.me.add_query(ServerQuery_Notifier.me,
			the_url,
			C.CODE.SERVER_RESPONCE,
			form,
            new server_cargo_t(notifier, query, now_time, code, the_url));
    }

    private byte tnt_gamma(byte ySeed = 0)
    {
        // A non-zero seed byte is copied into all four bytes of gamma and returned as it is,
        // without advancing. A zero argument advances the register instead.
        if (ySeed != 0)
        {
            gamma = (uint)(((uint)ySeed << 24) |
                            ((uint)ySeed << 16) |
                            ((uint)ySeed << 8) |
                            ((uint)ySeed));
            return ySeed;
        }
        // The multiply wraps in C#'s default unchecked context before the modulo. The output byte
        // is the XOR of the register's four bytes.
        gamma = (_A_CONST * gamma + _C_CONST) % _M_CONST;
        byte cry = (byte)((gamma & 0xFF) ^
                            ((gamma & 0xFF00) >> 8) ^
                            ((gamma & 0xFF0000) >> 16) ^
                            ((gamma & 0xFF000000) >> 24));
        return cry;
    }

    public static string get_short_name_wo_ext(string filename)
    {
        int s_index = filename.LastIndexOf('/');
        if (s_index < 0) s_index = 0;
        else s_index++;

        int e_index = filename.LastIndexOf('.');
        if (e_index < 0) e_index = filename.Length;

        string shrt = filename.Substring(s_index, e_index - s_index);
        return shrt;
    }

    /// <summary>
    /// Seed byte derived from the file's base name, without directory or extension. Characters at
    /// indexes divisible by 3 are XORed, other even indexes are XORed complemented, and odd ones
    /// are added. For "ab": 0x61, plus 0x62 gives 0xC3; XOR with 16*2=0x20 gives 0xE3; XOR with
    /// ~6=0xF9 gives 0x1A.
    /// </summary>
    private byte tnt_syncro(string filename)
    {
        string shrt = get_short_name_wo_ext(filename);

        byte syncro = 0;
        for (int i = 0; i < shrt.Length; ++i)
        {
            if (i % 3 == 0)
            {
                syncro ^= (byte)shrt[i];
            }
            else
            if (i % 2 == 0)
            {
                syncro ^= (byte)~shrt[i];
            }
            else
            {
                syncro += (byte)shrt[i];
            }
        }
        syncro ^= (byte)(4 * shrt.Length << 2);
        syncro ^= (byte)~(shrt.Length + 4);
        // A zero result would make tnt_gamma advance instead of reseeding, so the middle
        // character's complement is used instead.
        if (syncro == 0)
            syncro = (byte)~shrt[shrt.Length / 2];
        return syncro;
    }

    public byte[] decrypt(byte[] enc_data, string filename)
    {
        // Reseeds from the file name, then XORs each byte with the next keystream byte; the same
        // call therefore also encrypts. Each call restarts the stream, so results do not depend on
        // earlier calls.
        tnt_gamma(tnt_syncro(filename));
        byte[] dec = new byte[enc_data.Length];
        for (int i = 0; i < enc_data.Length; i++)
        {
            dec[i] = (byte)(enc_data[i] ^ tnt_gamma());
        }
        return dec;
    }

    public static void show_bundle_content(AssetBundle bundle)
    {
        Console.echo("Asset '" + bundle.name + "' content:");
        
        // Logs the main asset and every loaded object except meshes; the counter numbers only the
        // lines actually logged.
        Console.echo("  main asset: " + (bundle.mainAsset != null ? (bundle.mainAsset.name + " (" + bundle.mainAsset.GetType().ToString() + ")") : "NULL"));
        UnityEngine.Object[] objects = bundle.LoadAll();

        int c = 0;
        foreach (UnityEngine.Object o in objects)
        {
            System.Type t = o.GetType();
            if (t == typeof(Mesh)) continue;
            Console.echo("  " + c + ". " + o.name + " -- " + o.GetType());
            c++;
        }
    }

    public static void open_url(string url)
    {
        // Backslashes are escaped before single quotes so the backslashes added for quotes are not
        // doubled, and the URL stays inside the single-quoted script string.
        string safe_url = url == null ? null : url.Replace("\\", "\\\\").Replace("'", "\\'");
        Application.ExternalEval("window.open('" + safe_url + "','Window title')");
    }

    public static UnityEngine.Vector3 mouse_pos()
    {
        // Returns (-1,-1) while HUD input is disabled; otherwise y is flipped from Unity's
        // bottom-left screen origin to a top-left origin.
        if (!HUD.me.input_enabled)
            return new UnityEngine.Vector2(-1, -1);

        UnityEngine.Vector3 mouse = UnityEngine.Input.mousePosition;
        mouse.y = UnityEngine.Screen.height - mouse.y;

        return mouse;
    }


	public static Dictionary<string, string> dictionary_from_param(string param)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();

		// Parses name=value pairs separated by '&', trimming both sides without URL-decoding. A
		// pair with no '=' gets an empty value, and a repeated name keeps its first value and logs
		// the repeat: "a=1&b&a=2" gives a="1", b="".
		string[] arr = param.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string s in arr)
        {
            int ds = s.IndexOf('=');

			string name = string.Empty;
			string val = string.Empty;

            if (ds < 0)
			{
                name = s;
			}
            else
            {
                name = s.Substring(0, ds).Trim();
                val = s.Substring(ds + 1).Trim();
            }

			string t;
			if (dict.TryGetValue(name, out t))
			{
				Console.echo("*** dublicated key " + name + " in params " + param);
				continue;
			}
			dict.Add(name, val);
        }

		return dict;
	}

    public static void dump_dictionary(Dictionary<string, string> dict)
    {
        foreach (KeyValuePair<string, string> kv in dict)
        {
			Console.echo(kv.Key + " = " + kv.Value);
        }
    }
}

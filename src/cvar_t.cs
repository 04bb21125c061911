using UnityEngine;
using System;

public class cvar_t : IComparable<cvar_t> {

	// This is a generic class that can support all kind of values

	CVAR_TYPE type;
	string name;

	// Type of values
	string v_string;
	int v_int;
	uint v_uint;
	float v_float;
	Color v_color;
	Vector2 v_vector2;
	Vector3 v_vector3;
	Vector4 v_vector4;

	// Temporary cvar value management
	public int temp_ind;

	// ------------------------------
	// INLINE METHODS
	// ------------------------------

	// Create a cvar that has no values yet
	public cvar_t(string _name) {
		name = _name;
		type = CVAR_TYPE.UNDEFINED;
		temp_ind = -1;
	}

 	public cvar_t(string _name, CVAR_TYPE _type, string _value_str) {
		name = _name;
		type = _type;
		bool ok = set_value(_value_str);
		// The value text must parse for the declared type.
		M.assert(ok);
	}

	public string get_name() {
		return name;
	}

	public CVAR_TYPE get_type() {
		return type;
	}

	public string get_string() {
		M.assert(type == CVAR_TYPE.STRING);
		return v_string;
	}

	public int get_int() {
		M.assert(type == CVAR_TYPE.INT);
		return v_int;
	}

	public bool get_bool() {
		// A boolean is stored as an INT cvar, and any nonzero value counts as true.
		return get_int() != 0;
	}

	public float get_float() {
		M.assert(type == CVAR_TYPE.FLOAT); 
		return v_float;
	}

	public Color get_color() {
		M.assert(type == CVAR_TYPE.COLOR);
		return v_color;
	}

	public uint get_color_as_uint() {
		M.assert(type == CVAR_TYPE.COLOR);
		return v_uint;
	}

	public Vector2 get_vector2() {
		M.assert(type == CVAR_TYPE.VECTOR2); 
		return v_vector2;
	}

	public Vector3 get_vector3() {
		M.assert(type == CVAR_TYPE.VECTOR3); 
		return v_vector3;
	}

	public Vector4 get_vector4() {
		M.assert(type == CVAR_TYPE.VECTOR4); 
		return v_vector4;
	}

	// ------------------------------
	// METHODS
	// ------------------------------

	public string get_value_as_string() {
		// An UNDEFINED cvar falls through to the empty string.
		switch(type) {
			case CVAR_TYPE.STRING:
				return v_string;
			case CVAR_TYPE.INT:
				return v_int.ToString();
			case CVAR_TYPE.FLOAT:
				// Floats are written with three decimals, so reading the text back loses any finer
				// precision.
				return v_float.ToString("0.000");
			case CVAR_TYPE.COLOR:
				int r = (int)(255.0f*v_color.r);
				// Components outside 0..1 would give bytes outside 0..255 and spill into the
				// neighbouring byte once shifted, so each one is clamped first.
				M.CLAMP(ref r, 0, 255);
				int g = (int)(255.0f*v_color.g);
				M.CLAMP(ref g, 0, 255);
				int b = (int)(255.0f*v_color.b);
				M.CLAMP(ref b, 0, 255);
				int a = (int)(255.0f*v_color.a);
				M.CLAMP(ref a, 0, 255);
				// Packs the colour as A B G R from high byte to low, so red sits in the lowest
				// byte. Opaque pure red (1,0,0,1) becomes 0xff0000ff.
				uint c = (uint)((a<<24) | (b<<16) | (g<<8) | r);
				return "0x" + c.ToString("x");
			case CVAR_TYPE.VECTOR2:
				return v_vector2.x.ToString("0.000") + " " + v_vector2.y.ToString("0.000");
			case CVAR_TYPE.VECTOR3:
				return v_vector3.x.ToString("0.000") + " " + v_vector3.y.ToString("0.000") + " " + v_vector3.z.ToString("0.000");
			case CVAR_TYPE.VECTOR4:
				return v_vector4.x.ToString("0.000") + " " + v_vector4.y.ToString("0.000") + " " + v_vector4.z.ToString("0.000") + " " + v_vector4.w.ToString("0.000");
		}
		// Invalid string
		return string.Empty;
	}

	// Returns the name, the type and the value on a single line
	public string print_line() {
		return name + " " + type.ToString() + " \"" + get_value_as_string() + "\"";
	}

	// Returns true if the conversion was successful
	public bool set_value(string s) {
		switch(type) {
			case CVAR_TYPE.STRING:
				v_string = s;
				break;
			case CVAR_TYPE.INT:
				return Int32.TryParse(s, out v_int);
			case CVAR_TYPE.FLOAT:
				return Single.TryParse(s, out v_float);
			case CVAR_TYPE.COLOR:
				// 2 different formats are supported:
				// 1) as a hexa value prefixed with 0x
				// 2) as a list of integers ranging from 0 to 255, like this:
				//    <R> <G> <B> <A>
				//    it easy to obtain those values from any graphics editors

				// is it hexa format?
				if(s.IndexOf("0x") == 0) {
					uint hex_color;
					if(!UInt32.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out hex_color)) {
						return false;
					}
					v_color = M.uint_to_color(hex_color);
				}
				else {
					string[] cs = s.Split(' ');
					// Fewer than four tokens fails and extra tokens are ignored. Splitting on a
					// single space means a double space yields an empty token, which then fails
					// TryParse.
					if(cs.Length < 4) {
						return false;
					}
					int red;
					int green;
					int blue;
					int alpha;
					if(!Int32.TryParse(cs[0], out red) ||
						!Int32.TryParse(cs[1], out green) ||
						!Int32.TryParse(cs[2], out blue) ||
						!Int32.TryParse(cs[3], out alpha)) {
						return false;
					}
					// The integers are not clamped here, so 255 maps to 1.0 and larger values give
					// components above 1.
					v_color = new Color(red/255.0f, green/255.0f, blue/255.0f, alpha/255.0f);
				}
				// This runs after either colour format so that get_color_as_uint always matches
				// v_color.
				v_uint = M.color_to_uint(v_color);
				break;
			case CVAR_TYPE.VECTOR2:
				// A vector2 is a list of 2 floats separated by a space like this:
				// <X> <Y>
				string[] cs2 = s.Split(' ');
				if(cs2.Length < 2) {
					return false;
				}
				return Single.TryParse(cs2[0], out v_vector2.x) &&
					   Single.TryParse(cs2[1], out v_vector2.y);
			case CVAR_TYPE.VECTOR3:
				// A vector3 is a list of 3 floats separated by a space like this:
				// <X> <Y> <Z>
				string[] cs3 = s.Split(' ');
				if(cs3.Length < 3) {
					return false;
				}
				return Single.TryParse(cs3[0], out v_vector3.x) &&
					   Single.TryParse(cs3[1], out v_vector3.y) &&
					   Single.TryParse(cs3[2], out v_vector3.z);
			case CVAR_TYPE.VECTOR4:
				// A vector4 is a list of 4 floats separated by a space like this:
				// <X> <Y> <Z> <W>
				string[] cs4 = s.Split(' ');
				if(cs4.Length < 4) {
					return false;
				}
				return Single.TryParse(cs4[0], out v_vector4.x) &&
					   Single.TryParse(cs4[1], out v_vector4.y) &&
					   Single.TryParse(cs4[2], out v_vector4.z) &&
					   Single.TryParse(cs4[3], out v_vector4.w);
		}
		// STRING and COLOR end here, and so does an UNDEFINED cvar, which reports success without
		// storing anything.
		return true;
	}

	// Implement IComparable to be used with a List (for sorting purpose)
	public int CompareTo(cvar_t other) {
		// Sorting is by name only, so two cvars with the same name compare equal whatever their
		// types.
		return string.Compare(name, other.name);
	}
}

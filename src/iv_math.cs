using UnityEngine;
using System;
using System.Text;

//----------------------------------------------------------------------------
public class BoundSphere
{
	public float radius;
	public Vector3 center = Vector3.zero;
	public Vector3 min = Vector3.zero;
	public Vector3 max = Vector3.zero;


	//------------------------------------------------------------------
	public BoundSphere() {}

	//------------------------------------------------------------------
	public void AddPoint(Vector3 point)
	{
		// min and max start at zero and only grow outward, so the bounds always contain the
		// origin.
		if (point.x < min.x)		min.x = point.x;
		else if (point.x > max.x)	max.x = point.x;
		if (point.y < min.y)		min.y = point.y;
		else if (point.y > max.y)	max.y = point.y;
		if (point.z < min.z)		min.z = point.z;
		else if (point.z > max.z)	max.z = point.z;
	}

	//------------------------------------------------------------------
	public void CalculateCenter()
	{
		float x = (min.x + max.x) * 0.5f;
		float y = (min.y + max.y) * 0.5f;
		float z = (min.z + max.z) * 0.5f;
		center = new Vector3(x, y, z);
		// radius is set to the full min-to-max diagonal length.
		radius = Vector3.Distance(min, max);
	}
};

// A pseudo-crypted integer type
public class cint_t
{
	private int val, key;
	
	public cint_t(int d = 0) 
	{
		// Each instance has its own random key; only value XOR key is stored, so the plain number
		// is not kept in memory.
		key = M.me.rand();
		val = d ^ key; 
	}
	
	public int set_val(int v)	{ val = v ^ key; return v; }
	public int get_val()		{ return val ^ key; }
	
	public bool get_bool()		{ return get_val() != 0; }
	public int inc(int n = 1)	{ return set_val(get_val() + n); }
	public int dec(int n = 1)	{ return set_val(get_val() - n); }
	/// <summary>
	/// Compares without calling get_val.
	/// </summary>
	public bool equal(int n)	{ return (n == (val^key)); }
}

// A pseudo-crypted float type
public class cfloat_t
{
	private const int MULT = 10000000;
	
	private cint_t a, b; // hackers won't guess what are those
	
	public cfloat_t(float d = 0.0f) 
	{ 
		a = new cint_t(0);
		b = new cint_t(0);
		
		set_val(d); 
	}
	
	// This is called to assign an encrypted variable with normal value.
	// Hackers can detect this assignment in memory so we need to add intecepting
	// code before/after this call sometimes. This code will take care about
	// extraction of float value and separating it into integer and fractional parts.
	public float set_val(float v)
	{
		// Splits into an integer part and a fraction scaled by MULT: 3.25 gives a=3, b=2500000;
		// -1.5 gives -1 and -5000000. Truncating the fraction means a read back can differ
		// slightly from v.
		int p = (int)v;
		float f = v - p;
		int q = (int)(f * MULT);
		
		a.set_val(p);
		b.set_val(q);
		return v;
	}

	// This returns hidden value back. For each encrypted value you should have two getters - as float
	// and as integer. This allows you to test-read variables in debugger without explicit conversion
	// inside watch window. i.e. on error you can read cfval.get_val_i() right from watch window
	public float get_val_f()
	{
		return a.get_val() + b.get_val() / (float)MULT;
	}
	
	public float get_val_i()
	{
		// Returns the truncated value, still typed as float.
		return (int)get_val_f();
	}
	
	public float inc(float n = 1.0f)
	{
		float v = get_val_f() + n;
		return set_val(v);
	}

	public float dec(float n = 1.0f)
	{
		float v = get_val_f() - n;
		return set_val(v);
	}
	
	public bool equal(float n)
	{
		// Exact compare against the rebuilt value, which may differ in the last bits from what was
		// set.
		return n == get_val_f();
	}
};

//-----------------------------------------------------------------------------
public class cstring_t
{
	// Hiding each char into integer wastes a lot of memory, of course
	// We can even write optimized version that uses smaller piece of memory
	// per char (8-bit for ASCIIs) or even use byte[] but anyways it'll work
	// 3-5 times slower than normal string.
	private cint_t[] arr;
	
	public cstring_t() { arr = null; }
	public cstring_t(string s) { set_val(s); }
	
	public void set_val(string s)
	{
		arr = new cint_t[s.Length];
		for (int i = 0; i < s.Length; i++)
			arr[i] = new cint_t(s[i]);
	}
	
	public string get_val() 
	{ 
		// A string that was never set reads back as empty.
		if (arr == null) return String.Empty;
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < arr.Length; i++)
		{
			char c = (char)(arr[i].get_val());
			sb.Append(c);
		}
		string r = sb.ToString();
		return r;
	}
};

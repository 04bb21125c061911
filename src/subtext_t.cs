using UnityEngine;

public class subtext_t {
	/// <summary>
	/// Set in spec_flags to keep the text on one line past max_width.
	/// </summary>
	public const uint SF_DONT_BREAK = 1u; // don't break line even if it goes beyond max_width

	public TAG tag;
	public string text;
	public string url;
	public uint color;
	public uint flags;			// style flags, eg align right
	public uint spec_flags;		// tags/engine internal
	public int x, y;
	public int width, height;

	public cvar_t cvar;

	public subtext_t(TAG t) { tag = t; }
	public subtext_t(string t) { tag = TAG.TEXT; text = t; }
}

/*
 * Provides shared game infrastructure: a list of debris objects, a global table that stores each
 * distinct string once, a text-config reader built on that table, box and sphere bounding volumes,
 * parameter classes for notifications, and a game-state stack with event helpers for the game
 * class. The config reader turns each line of a TextAsset into a pstr_t, which keeps only indices
 * into token_tree_t.me. A lookup by name first finds that name's index in the table, then scans
 * the parsed lines for a matching index. The debris list, the token table and the event queue are
 * shared through static "me" instances. The token table is never cleared, so its indices stay
 * valid for as long as the process runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the active debris objects and drives their per-frame update and render through one shared
/// instance.
/// </summary>
public class debris_manager_t
{
    public List<debris_t> debrises = new List<debris_t>();
    public static debris_manager_t me = new debris_manager_t();

    public void add_debris(debris_t d)
    {
        debrises.Add(d);
    }

    public void update()
    {
        int i = 0;
        // When an item's update returns true it is removed and i is not advanced, because the next
        // item has moved into slot i; for three items where only the first finishes, slots are
        // checked as 0, 0, 1.
        while (i < debrises.Count)
        {
            if (debrises[i].update())
                debrises.RemoveAt(i);
            else
                i++;
        }
    }

    public void render()
    {
        foreach (debris_t d in debrises)
            d.render();
    }

    public void clear()
    {
        debrises.Clear();
    }
}

/// <summary>
/// A node of the token tree. sides holds two child indices into the tree's entry list, and -1 means
/// there is no child on that side.
/// </summary>
struct tok_entry_t
{
    public string tok;
    public int[] sides;

    public tok_entry_t(string t)
    {
        tok = t;
        sides = new int[2];
        sides[0] = -1;
        sides[1] = -1;
    }
}

/// <summary>
/// Stores each distinct token once in a binary search tree kept inside a List. Each entry's index
/// is its handle and never changes, because entries are only appended.
/// </summary>
public class token_tree_t
{
    List<tok_entry_t> entries = new List<tok_entry_t>();
    public static token_tree_t me = new token_tree_t();

    /// <summary>
    /// Returns -1 for an empty tree or when no token matches. A token of the same case is preferred,
    /// else case is ignored. Only side 0 is followed when the stored token sorts before the searched
    /// one.
    /// </summary>
    public int find_token(string tok)
    {
        if (entries.Count == 0)
            return -1;
        int i = 0;
        int first = -1;
        while (i >= 0)
        {
            tok_entry_t e = entries[i];
            // Case is ignored here, so tokens that differ only in case compare as equal and lead
            // to side 1, the same side insert_token gives them.
            int r = String.Compare(e.tok, tok, StringComparison.OrdinalIgnoreCase);
            if (r == 0)
            {
                if (e.tok == tok)
                    return i;
                // Keeps the first match that ignores case as a fallback, and the search goes on
                // down side 1 in case an entry of the same case lies further down.
                if (first < 0)
                    first = i;
            }
            int side = (r < 0) ? 0 : 1;
            i = e.sides[side];
        }
        return first;
    }

    public string dump_list()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < entries.Count; i++)
            sb.Append(entries[i].tok + " ");
        return sb.ToString();
    }

    /// <summary>
    /// Returns the index of an entry whose text matches exactly, or appends a new entry and links
    /// it as a child. Example: inserting "b", "a", "c" gives b=0; "a" goes on b's side 1, since "b"
    /// does not sort before "a"; "c" goes on b's side 0.
    /// </summary>
    public int insert_token(string tok)
    {
        int index = entries.Count;
        if (entries.Count == 0)
        {
            entries.Add(new tok_entry_t(tok));
            return index;
        }
        int i = 0;
        while (true)
        {
            tok_entry_t e = entries[i];
            // Equality here respects case, so "Speed" and "speed" get separate entries that both
            // compare as equal in the case-blind ordering.
            if (e.tok == tok)
                return i;
            int side = (String.Compare(e.tok, tok, StringComparison.OrdinalIgnoreCase) < 0) ? 0 : 1;
            if (e.sides[side] < 0)
            {
                // e is a copy of the struct, but sides is an array reference shared with the
                // stored entry, so this write links the child in the list itself.
                e.sides[side] = index;
                entries.Add(new tok_entry_t(tok));
                break;
            }
            i = e.sides[side];
        }
        return index;
    }

    /// <summary>
    /// Index -1 yields an empty string, which is what pstr_t returns for a line without a value.
    /// </summary>
    public string get_token(int index)
    {
        if (index < 0)
            return string.Empty;
        return entries[index].tok;
    }
}

/// <summary>
/// A parsed config line held as two token indices, one for the name and one for the value, each -1
/// when absent.
/// </summary>
public class pstr_t
{
    public int tok_name = -1;
    public int tok_value = -1;

    /// <summary>
    /// Splits str at the first '=', space or tab into a name and a value, and stores both in the
    /// shared token tree. Every path returns true.
    /// </summary>
    public bool init_pstr(string str, string prefix = "")
    {
        tok_name = tok_value = -1;
        int i1 = str.IndexOf('=');
        // 9999 marks a separator that was not found, so that a smaller position wins when
        // positions are compared.
        if (i1 < 0) i1 = 9999;
        int i2 = str.IndexOf(' ');
        if (i2 < 0) i2 = 9999;
        int i3 = str.IndexOf('\t');
        if (i3 < 0) i3 = 9999;

        M.set_min(ref i2, i3);
        // ii is the smaller of i1 and i2, as i2 stands after the M.set_min call; the name ends
        // there.
        int ii = Mathf.Min(i1, i2);

        // With no separator the whole line, with the prefix in front, becomes the name, and
        // tok_value stays -1.
        if (ii == 9999)
        {
            tok_name = token_tree_t.me.insert_token(prefix + str);
            return true;
        }

        string p1 = str.Substring(0, ii);
        int i = ii;
        // Skips the whole run of separators, so "speed = 5", "speed=5" and "speed\t5" all give the
        // name "speed" and the value "5".
        while (i < str.Length && (str[i] == ' ' || str[i] == '\t' || str[i] == '='))
            i++;
        // A line made only of a name and trailing separators keeps no value.
        if (i == str.Length)
        {
            tok_name = token_tree_t.me.insert_token(prefix + p1);
            return true;
        }

        string p2 = str.Substring(i);
        // Trim removes double quotes from both ends of the value. The prefix is added to the name
        // only, never to the value.
        p2 = p2.Trim(new[] { '"' });
        tok_name = token_tree_t.me.insert_token(prefix + p1);
        tok_value = token_tree_t.me.insert_token(p2);
        return true;
    }

    /// <summary>
    /// A line without a value yields "name = ", because get_token(-1) returns an empty string.
    /// </summary>
    public string get_string()
    {
        return get_param() + " = " + get_value();
    }

    public int get_token()
    {
        return tok_name;
    }

    public string get_param()
    {
        return token_tree_t.me.get_token(tok_name);
    }

    public string get_value()
    {
        return token_tree_t.me.get_token(tok_value);
    }
}

/// <summary>
/// Parses a TextAsset of "name = value" lines into pstr_t entries and offers typed getters that
/// look entries up by name.
/// </summary>
public class stringparams_t
{
    private List<pstr_t> m_ppStrings = new List<pstr_t>();
    public int found_index;
    /// <summary>
    /// The index where FindParam2 starts scanning. A caller can set it past found_index to reach
    /// later lines that have the same name.
    /// </summary>
    public int find_from;

    public stringparams_t(UnityEngine.TextAsset TA, bool parse_blocks = true)
    {
        string curr_block = string.Empty, prefix = string.Empty;
        // Splitting on both '\r' and '\n' and dropping empty entries means CRLF endings and blank
        // lines produce no entries.
        string[] lines = TA.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string _line in lines)
        {
            string line = _line.Trim();
            // Lines starting with "//" are comments and are skipped.
            if (line == string.Empty || (line[0] == '/' && line[1] == '/'))
                continue;
            pstr_t str = new pstr_t();
            bool add_str = false;
            // Block handling. Given the lines "player", "{", "speed = 5", "}", the entries are
            // "player", then "player" with value "{}", then "player_speed" with value "5", and the
            // prefix resets after "}".
            if (parse_blocks && (line.IndexOf('{') >= 0 || line.IndexOf('}') >= 0))
            {
                int block_index = line.IndexOf('{');
                if (block_index == 0)
                {
                    // A lone "{" takes its block name from the line before it, which curr_block
                    // still holds; that line was already added as an entry of its own.
                    if (curr_block.Length > 0)
                    {
                        prefix = curr_block + "_";
                        add_str = str.init_pstr(curr_block + "={}", string.Empty);
                    }
                }
                else if (block_index > 0)
                {
                    line = line.Substring(0, block_index).Trim();
                    // The prefix is replaced rather than appended, so an inner block does not keep
                    // the outer block's name.
                    prefix = line + "_";
                    add_str = str.init_pstr(line + "={}", string.Empty);
                }
                else if (line.IndexOf('}') >= 0)
                {
                    // A closing brace clears the prefix completely, even after nested blocks.
                    prefix = string.Empty;
                }
                else
                {
                    curr_block = line;
                }
            }
            else
            {
                // Every ordinary line is remembered as curr_block in case the next line is a lone
                // "{".
                curr_block = line;
                add_str = str.init_pstr(line, prefix);
            }
            if (add_str)
                m_ppStrings.Add(str);
        }
    }

    /// <summary>
    /// Reads entry i in file order, for iterating over every parsed line; it returns false outside
    /// the range 0 to Count - 1.
    /// </summary>
    public bool GetLine(int i, out string pParam, out string pValue)
    {
        pParam = string.Empty;
        pValue = string.Empty;
        if (i < 0 || i >= m_ppStrings.Count)
            return false;
        pstr_t se = m_ppStrings[i];
        pParam = se.get_param();
        pValue = se.get_value();
        return true;
    }

    public int FindParam(string _pParam, ref string _pValue)
    {
        // A name that was never stored in the token tree cannot appear in any line, so the search
        // ends with -1.
        int t = token_tree_t.me.find_token(_pParam);
        if (t < 0)
            return -1;
        return FindParam2(t, ref _pValue);
    }

    public int FindParam2(int token, ref string _pValue)
    {
        // A linear scan from find_from comparing token indices. The first match wins, and its
        // value is copied into _pValue.
        for (int i = find_from; i < m_ppStrings.Count; i++)
        {
            if (m_ppStrings[i].get_token() != token)
                continue;
            _pValue = m_ppStrings[i].get_value();
            found_index = i;
            return i;
        }
        // When nothing matches, found_index is set to -1 and _pValue is left unchanged.
        found_index = -1;
        return -1;
    }

    public bool GetString(int token, ref string pValue)
    {
        if (token < 0)
            return false;
        int r = FindParam2(token, ref pValue);
        if (r < 0)
            return false;
        return true;
    }

    public bool GetString(string pParam, ref string pValue)
    {
        int t = token_tree_t.me.find_token(pParam);
        bool r = GetString(t, ref pValue);
        if (!r) return false;
        // A value of exactly "{" is treated as not found.
        if (pValue == "{") return false;
        return true;
    }

    public bool GetLocalizableString(string pParam, ref string pValue)
    {
        // The name with "_" and the current HUD language appended is tried first, and the plain
        // name is used only when that entry is missing.
        if (GetString(pParam + "_" + HUD.me.curr_lang, ref pValue))
            return true;
        return GetString(pParam, ref pValue);
    }

    public bool GetHex(string pParam, ref uint pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        // The HexNumber style does not accept a "0x" prefix; a parse failure returns false.
        return uint.TryParse(str, System.Globalization.NumberStyles.HexNumber, null, out pValue);
    }

    public bool GetInt(string pParam, ref int pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        // int.Parse throws on text that is not a number instead of returning false.
        pValue = int.Parse(str);
        return true;
    }

    public bool GetByte(string pParam, ref byte pValue)
    {
        int a = 0;
        if (!GetInt(pParam, ref a))
            return false;
        // The value is range-checked by assertion before the narrowing cast.
        M.assert(M.INSIDE(a, 0f, 255f));
        pValue = (byte)a;
        return true;
    }

    public bool GetWord(string pParam, ref ushort pValue)
    {
        int a = 0;
        if (!GetInt(pParam, ref a))
            return false;
        M.assert(M.INSIDE(a, 0f, 65535f));
        pValue = (ushort)a;
        return true;
    }

    public bool GetShort(string pParam, ref short pValue)
    {
        int a = 0;
        if (!GetInt(pParam, ref a))
            return false;
        M.assert(M.INSIDE(a, -32768f, 32767f));
        pValue = (short)a;
        return true;
    }

    public bool GetUInt(string pParam, ref uint pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        pValue = uint.Parse(str);
        return true;
    }

    public bool GetLong(string pParam, ref long pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        pValue = long.Parse(str);
        return true;
    }

    public bool GetULong(string pParam, ref ulong pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        // Values written as "0x..." are read as hexadecimal without the prefix, and other values
        // as decimal.
        if (str.Length > 1 && str[0] == '0' && str[1] == 'x')
            return ulong.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out pValue);
        pValue = ulong.Parse(str);
        return true;
    }

    public bool GetFloat(string pParam, ref float pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        // float.Parse reads the text with the current culture's number format.
        pValue = float.Parse(str);
        return true;
    }

    public T[] get_array<T>(string pParam) where T : IConvertible
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return null;
        // Returns null when the name is missing.
        return M.parse_array<T>(str);
    }

    public int GetIntArray(string pParam, int[] pArray)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return 0;
        int[] a = M.parse_array<int>(str);
        if (a == null)
            return 0;
        int num = Mathf.Min(a.Length, pArray.Length);
        for (int i = 0; i < num; i++)
            pArray[i] = a[i];
        // Copies only as many values as pArray holds, but returns the full parsed count, so a
        // caller can see that values were cut off.
        return a.Length;
    }

    public int GetFloatArray(string pParam, float[] pArray)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return 0;
        float[] a = M.parse_array<float>(str);
        if (a == null)
            return 0;
        int num = Mathf.Min(a.Length, pArray.Length);
        for (int i = 0; i < num; i++)
            pArray[i] = a[i];
        return a.Length;
    }

    public bool GetTime(string pParam, ref float pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        int[] a = M.parse_array<int>(str);
        if (a == null)
            return false;
        // One, two or three numbers are read as seconds, minutes and seconds, or hours, minutes
        // and seconds; for example 1, 2, 3 gives 3723. Any other count fails.
        switch (a.Length)
        {
            case 1:
                pValue = a[0];
                break;
            case 2:
                pValue = a[0] * 60 + a[1];
                break;
            case 3:
                pValue = a[0] * 3600 + a[1] * 60 + a[2];
                break;
            default:
                return false;
        }
        return true;
    }

    public bool GetColor(string pParam, ref uint pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        uint[] a = M.parse_array<uint>(str);
        if (a == null)
            return false;
        // Packs red into the low byte and alpha into the high byte. Missing green and blue default
        // to 0 and alpha to 255, so 255, 128 gives 0xFF0080FF.
        uint r = a[0];
        uint g = (a.Length > 1) ? a[1] : 0;
        uint b = (a.Length > 2) ? a[2] : 0;
        uint aa = (a.Length > 3) ? a[3] : 255;
        pValue = (aa << 24) | (b << 16) | (g << 8) | r;
        return true;
    }

    public void set_color(float[] color, float r, float g, float b, float a)
    {
        color[0] = r;
        color[1] = g;
        color[2] = b;
        color[3] = a;
    }

    public bool GetColor(string pParam, float[] pValue)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        uint[] a = M.parse_array<uint>(str);
        if (a == null)
            return false;
        // Channels start at 1 and are then overwritten by the values given, each divided by 255;
        // 255, 0 gives 1, 0, 1, 1.
        set_color(pValue, 1, 1, 1, 1);

        int cnt = Mathf.Min(4, a.Length);
        for (int i = 0; i < cnt; i++)
            pValue[i] = (float)a[i] / 255.0f;
        return true;
    }

    public bool Get2Longs(string pParam, ref long pValue1, ref long pValue2)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        long[] a = M.parse_array<long>(str);
        if (a == null)
            return false;
        if (a.Length < 2)
            return false;
        pValue1 = a[0];
        pValue2 = a[1];
        return true;
    }

    public bool GetVector(string pParam, ref Vector4 v)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        float[] a = M.parse_array<float>(str);
        if (a == null)
            return false;
        // Only the components present in the text are written, and the others keep the caller's
        // values.
        v.x = a[0];
        if (a.Length > 1)
            v.y = a[1];
        if (a.Length > 2)
            v.z = a[2];
        if (a.Length > 3)
            v.w = a[3];
        return true;
    }

    public bool GetVector(string pParam, ref Vector3 v)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        float[] a = M.parse_array<float>(str);
        if (a == null)
            return false;
        v.x = a[0];
        if (a.Length > 1)
            v.y = a[1];
        if (a.Length > 2)
            v.z = a[2];
        return true;
    }

    public bool GetVector(string pParam, ref Vector2 v)
    {
        string str = string.Empty;
        if (!GetString(pParam, ref str))
            return false;
        float[] a = M.parse_array<float>(str);
        if (a == null)
            return false;
        v.x = a[0];
        if (a.Length > 1)
            v.y = a[1];
        return true;
    }
}

/// <summary>
/// An axis-aligned box stored as a minimum corner and a maximum corner.
/// </summary>
public class box_t
{
    public Vector3 vmin, vmax;

    public box_t()
    {
        vmin = Vector3.zero;
        vmax = Vector3.zero;
    }

    /// <summary>
    /// Index 0 gives the minimum corner, and any other index gives the maximum corner.
    /// </summary>
    public Vector3 verts(int n)
    {
        return (n == 0) ? vmin : vmax;
    }

    public void set(box_t s)
    {
        vmin = s.vmin;
        vmax = s.vmax;
    }

    public void set_by_coords(float x_min, float y_min, float z_min, float x_max, float y_max, float z_max)
    {
        vmin.Set(x_min, y_min, z_min);
        vmax.Set(x_max, y_max, z_max);
    }

    public void set_by_tri(Vector3 a, Vector3 b, Vector3 c)
    {
        M.assert(false);
    }

    public void set_invalid()
    {
        // The extremes are inverted so that the first point or box merged in replaces both
        // corners.
        vmin.Set(+1e+38f, +1e+38f, +1e+38f);
        vmax.Set(-1e+38f, -1e+38f, -1e+38f);
    }

    public Vector3[] vertices()
    {
        M.assert(false);
        return null;
    }

    public Vector3[][] edges()
    {
        M.assert(false);
        return null;
    }

    public void resizev(Vector3 v)
    {
        M.set_min(ref vmin.x, v.x);
        M.set_max(ref vmax.x, v.x);
        M.set_min(ref vmin.y, v.y);
        M.set_max(ref vmax.y, v.y);
        M.set_min(ref vmin.z, v.z);
        M.set_max(ref vmax.z, v.z);
    }

    public void resizeb(box_t s)
    {
        M.set_min(ref vmin.x, s.vmin.x);
        M.set_max(ref vmax.x, s.vmax.x);
        M.set_min(ref vmin.y, s.vmin.y);
        M.set_max(ref vmax.y, s.vmax.y);
        M.set_min(ref vmin.z, s.vmin.z);
        M.set_max(ref vmax.z, s.vmax.z);
    }

    /// <summary>
    /// v1 is merged only into vmin and v2 only into vmax, so callers pass a minimum corner and then
    /// a maximum corner, as resize_mesh does with the bounds.
    /// </summary>
    public void resizeb2(Vector3 v1, Vector3 v2)
    {
        M.set_min(ref vmin.x, v1.x);
        M.set_max(ref vmax.x, v2.x);
        M.set_min(ref vmin.y, v1.y);
        M.set_max(ref vmax.y, v2.y);
        M.set_min(ref vmin.z, v1.z);
        M.set_max(ref vmax.z, v2.z);
    }

    public void resize_mesh(GameObject go)
    {
        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        if (mr == null)
            return;
        // A GameObject without a MeshRenderer leaves the box unchanged.
        resizeb2(mr.bounds.min, mr.bounds.max);
    }

    public bool inside(Vector3 v)
    {
        return (M.INSIDE(v.x, vmin.x, vmax.x) && M.INSIDE(v.y, vmin.y, vmax.y) && M.INSIDE(v.z, vmin.z, vmax.z));
    }

    public Vector3 get_size()
    {
        return vmax - vmin;
    }

    public float get_size_x()
    {
        return vmax.x - vmin.x;
    }

    public float get_size_y()
    {
        return vmax.y - vmin.y;
    }

    public float get_size_z()
    {
        return vmax.z - vmin.z;
    }

    public Vector3 get_center()
    {
        return 0.5f * (vmin + vmax);
    }

    /// <summary>
    /// Moves the box so that its center lies at the origin and keeps its size.
    /// </summary>
    public void centry()
    {
        Vector3 v = get_center();
        vmin = vmin - v;
        vmax = vmax - v;
    }

    /// <summary>
    /// Copies this box into a and b and splits them at the midpoint of the longest axis. It returns
    /// the axis as 0, 1 or 2; a 4x2x2 box is split at vmin.x + 2.
    /// </summary>
    public int divide_by_max_side(box_t a, box_t b)
    {
        Vector3 vs = new Vector3(0, 0, 0);
        float max = max_side(ref vs);
        a.set(this);
        b.set(this);
        // Ties between axes go to x, then y, then z.
        if (max == vs.x)
        {
            a.vmax.x = b.vmin.x = vmin.x + max * 0.5f;
            return 0;
        }
        if (max == vs.y)
        {
            a.vmax.y = b.vmin.y = vmin.y + max * 0.5f;
            return 1;
        }
        if (max == vs.z)
        {
            a.vmax.z = b.vmin.z = vmin.z + max * 0.5f;
            return 2;
        }
        M.assert(false);
        return -1;
    }

    public float max_side(ref Vector3 _vsize)
    {
        Vector3 v = get_size();
        _vsize = v;
        return M.maxf3(v.x, v.y, v.z);
    }

    /// <summary>
    /// Boxes that only touch count as intersecting, because the comparisons are strict.
    /// </summary>
    public static bool boxes_intersect(box_t a, box_t b)
    {
        if (a.vmax.x < b.vmin.x || a.vmin.x > b.vmax.x)
            return false;
        if (a.vmax.y < b.vmin.y || a.vmin.y > b.vmax.y)
            return false;
        if (a.vmax.z < b.vmin.z || a.vmin.z > b.vmax.z)
            return false;
        return true;
    }

    public void combine(box_t a, box_t b)
    {
        vmin = M.vec3_set_min3(a.vmin, b.vmin);
        vmax = M.vec3_set_max3(a.vmax, b.vmax);
    }
}

/// <summary>
/// A bounding sphere given by a center and a radius; a negative radius marks it as empty.
/// </summary>
public class sphere_t
{
    public Vector3 center;
    public float radius;

    public sphere_t()
    {
        center = Vector3.zero;
        radius = 0f;
    }

    public sphere_t(Vector3 c, float r)
    {
        center = c;
        radius = r;
    }

    public void set(float cx, float cy, float cz, float r)
    {
        center.Set(cx, cy, cz);
        radius = r;
    }

    public void setv(Vector3 c, float r)
    {
        center = c;
        radius = r;
    }

    public void sets(sphere_t v)
    {
        center = v.center;
        radius = v.radius;
    }

    public void set_box_inner(box_t b)
    {
        center = b.get_center();
        Vector3 v = b.get_size();
        // Half of the longest side, for example 1 for a 2x1x1 box.
        radius = 0.5f * M.maxf3(v.x, v.y, v.z);
    }

    public void set_box_outer(box_t b)
    {
        center = b.get_center();
        Vector3 v = b.get_size();
        // Half of the diagonal, so the sphere encloses every corner of the box.
        radius = 0.5f * v.magnitude;
    }

    public void set_by_tri(Vector3 v1, Vector3 v2, Vector3 v3)
    {
        float d1 = Vector3.Distance(v1, v2);
        float d2 = Vector3.Distance(v2, v3);
        float d3 = Vector3.Distance(v3, v1);
        float max = M.maxf3(d1, d2, d3);
        radius = max * 0.5f;
        // Uses the longest edge as the diameter. When edges tie, the later checks win, so d3 comes
        // before d2 and d2 before d1.
        if (max == d1)
            center = 0.5f * (v1 + v2);
        if (max == d2)
            center = 0.5f * (v2 + v3);
        if (max == d3)
            center = 0.5f * (v3 + v1);
    }

    public void set_invalid()
    {
        center = Vector3.zero;
        radius = -1;
    }

    /// <summary>
    /// Grows this sphere to enclose s. An empty sphere simply takes s, and when either sphere
    /// already contains the other, the larger one is kept.
    /// </summary>
    public void resize(sphere_t s)
    {
        if (radius < 0)
        {
            this.sets(s);
            return;
        }
        Vector3 dv = s.center - center;
        Vector3 d1, d2;
        float dv_mag = dv.magnitude;
        if (M.zero(dv_mag))
        {
            M.set_max(ref radius, s.radius);
            return;
        }
        float r_max_1 = dv_mag + s.radius;
        if (r_max_1 <= radius)   //curr includes s.
            return;
        float r_max_2 = dv_mag + radius;
        if (r_max_2 <= s.radius)   //s includes curr.
        {
            this.sets(s);
            return;
        }
        // Example: center 0 with r 1, and s at (3,0,0) with r 1. d1 is (-1,0,0), d2 is (4,0,0), r
        // is 2.5 and the center is (1.5,0,0).
        dv /= dv_mag;
        d1 = center - radius * dv;
        d2 = s.center + s.radius * dv;
        float r = (dv_mag + radius + s.radius) * 0.5f;
        M.CLAMP_LO(ref r, radius);
        radius = r;
        center = 0.5f * (d1 + d2);
    }

    /// <summary>
    /// Reports whether s lies within this sphere. When the centers coincide it also raises this
    /// radius to s.radius if that is larger, so this query can change the sphere.
    /// </summary>
    public bool sphere_inside_sphere(sphere_t s)
    {
        Vector3 dv = s.center - this.center;
        float dv_mag = dv.magnitude;
        float r;

        if (M.zero(dv_mag))
        {
            r = this.radius;
            M.set_max(ref r, s.radius);
            this.radius = r;
            return true;
        }
        r = dv_mag + s.radius;
        // A margin of 0.001 lets spheres that touch from inside count as contained.
        if (r <= this.radius + 0.001f)
            return true; //curr includes s.

        return false;
    }

    /// <summary>
    /// Returns 1 if this sphere contains s, including coinciding centers. Returns -1 if s contains
    /// this sphere. Otherwise it returns 0 and writes the two outermost points along the line
    /// between the centers into pts[point_offset] and pts[point_offset + 1].
    /// </summary>
    private int far_points(sphere_t s, ref Vector3[] pts, int point_offset)
    {
        Vector3 dv = s.center - this.center;
        float dv_mag = dv.magnitude;
        float r_max1;

        if (M.zero(dv_mag))
            return (s.radius > this.radius) ? -1 : 1; //sphere centers coincide

        r_max1 = dv_mag + s.radius;	// "outer" radius of "this" along (centers) line
        if (r_max1 <= this.radius)
            return 1; //curr includes s.

        float r_max2 = dv_mag + this.radius;  // "outer" radius of "s" along (centers) line
        if (r_max2 <= s.radius)
        {
            return -1; //s includes curr.
        }
        dv /= dv_mag; //normalize

        // These are the points of each sphere farthest from the other along the line through both
        // centers.
        pts[point_offset] = this.center - this.radius * dv;
        pts[point_offset + 1] = s.center + s.radius * dv;
        return 0;
    }

    /// <summary>
    /// Sets this sphere to enclose the given spheres. With no spheres it becomes a zero sphere at
    /// the origin, and with one sphere it copies it.
    /// </summary>
    public void superposition(sphere_t[] ss)
    {
        if (ss.Length < 2)
        {
            if (ss.Length > 0)
                sets(ss[0]);
            else
            {
                center = Vector3.zero;
                radius = 0;
            }
            return;
        }
        uint[] usage = new uint[ss.Length];
        for (int i = 0; i < ss.Length; i++) usage[i] = 0;
        // If the largest sphere contains every sphere, it is the result.
        sphere_t largest_usable = ss[0]; //the largest sphere
        int largest_index = 0;
        //1 find the largest usable sphere
        for (int i = 1; i < ss.Length; i++)
        {
            if (ss[i].radius > largest_usable.radius)
            {
                largest_usable = ss[i];
                largest_index = i;
            }
        }
        int count_includings = 0; //count how many spheres include the maximal one
        // The count includes the largest sphere itself, so it reaches ss.Length only when every
        // sphere lies within the largest one.
        for (int i = 0; i < ss.Length; i++)
        {
            if (largest_usable.sphere_inside_sphere(ss[i]))
                count_includings++;
        }

        usage[largest_index] = 0;

        //found the largest superpotision of all spheres
        if (count_includings == ss.Length)
        {
            this.sets(largest_usable);
            return;
        }
        //we need to check possible point-pair combinations as result
        int max_pts = ss.Length * (ss.Length - 1);
        // n(n-1) slots are enough, because each outer sphere adds at most one pair of points.
        Vector3[] pts = new Vector3[max_pts]; //all possible points (more than we need)
        Vector3 min_pt = new Vector3(99999, 99999, 99999);
        Vector3 max_pt = new Vector3(-99999, -99999, -99999);
        int filled_pts = 0, filled_pts2 = 0;

        // A sphere marked in usage lies within another sphere and adds no points of its own.
        for (int i = 0; i < ss.Length; i++)
        {
            if (usage[i] != 0) continue;
            sphere_t this_ball = ss[i]; //always start with "this" ball
            for (int j = i + 1; j < ss.Length; ++j)
            {
                if (usage[j] != 0) continue;
                M.assert(filled_pts < max_pts);
                sphere_t other_ball = ss[j];
                int nres = this_ball.far_points(other_ball, ref pts, filled_pts2);
                if (nres == 1)
                    usage[j] = 1; //"this" includes other ball
                else if (nres == -1)
                {	// "other" includes "this", to be removed and skip to next "this"
                    usage[i] = 1;
                    // Sphere i lies within sphere j, so its remaining pairs are skipped.
                    break;
                }
                else
                {	//new points pair ready
                    M.vec3_set_min(ref min_pt, pts[filled_pts2]);
                    M.vec3_set_min(ref min_pt, pts[filled_pts2 + 1]);
                    M.vec3_set_max(ref max_pt, pts[filled_pts2]);
                    M.vec3_set_max(ref max_pt, pts[filled_pts2 + 1]);
                    filled_pts2 += 2;
                    filled_pts += 2;
                    // After one pair of points the loop moves on to the next i, so each sphere is
                    // paired only with the first sphere after it that overlaps it only in part.
                    break;
                }//end of point-pair-adding chunk
            }//end of j
        }//end of i
        //resulting superpostion must be here, find its AABB, convert to ball-in-AABB
        M.assert(filled_pts > 0);
        // The center is the middle of the bounding box of the collected points, and the radius is
        // the distance from it to the farthest of those points.
        center = 0.5f * (min_pt + max_pt);
        float max_l = 0f;
        for (int i = 0; i < filled_pts; i++)
        {
            Vector3 dv = pts[i] - center;
            float l = dv.sqrMagnitude;
            M.set_max(ref max_l, l);
        }
        this.radius = Mathf.Sqrt(max_l);
    }

    public void resize_mesh(GameObject go)
    {
        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        if (mr == null)
            return;
        // The renderer bounds become a sphere reaching to the bounds' minimum corner, which is
        // half the diagonal, and this sphere is then grown to include it.
        sphere_t sp = new sphere_t(mr.bounds.center, Vector3.Distance(mr.bounds.center, mr.bounds.min));
        this.resize(sp);
    }
};

/// <summary>
/// The base class for parameters sent with notifications; the subclasses add a string or login
/// details.
/// </summary>
public class notify_param_t
{
    public int n;
    public notify_param_t() { }
}

public class string_param_t : notify_param_t
{
    public string s;
    public string_param_t(string _s) { s = _s; }
}

public class login_param_t : notify_param_t
{
    public string email;
    public string pass;
    public login_param_t(string e, string p)
    {
        email = e;
        pass = p;
    }
}

/// <summary>
/// Adds to Model a stack of game states, pause detection and helpers that put events into the game
/// or menu group of the shared event queue.
/// </summary>
public class BasicGame : Model
{
    public enum GAME_STATE
    {
        UNDEFINED = 0,
        WND_MAIN_MENU = 1,
        WND_STARTGAME = 2,
        WND_HI_SCORE_TYPE = 3
            , WND_HI_SCORES = 4
            , WND_OPTIONS = 5
            , WND_ABOUT = 6
            , WND_INGAME_MENU = 7
            , WND_INGAME_HELP = 8
            , WND_GAME_OVER = 9
        , WND_HI_SCORES_NAME = 10
            , WND_LEVEL_COMPLETED = 11
            , WND_TEXT = 12
        , WND_TUTORIAL2 = 13
        , WND_INGAME_CONTROLS = 14
        , RUNNING = 15
        , STARTING = 16
        , INTERSTATE = 17
        , MINUS_LIFE = 18
        , DISASM_COMPLETED = 19
        , RUNNING_ASM = 20
        , START_ANIMATED = 21
        , WND_STORE = 22
        , WND_GUN_CLASS_MENU = 23
        , WND_INGAME_ASK_RESTART = 24
        , WND_INGAME_SETTINGS = 25
        , WND_INGAME_ASK_CANCEL = 26
        , WND_DISASM_COMPLETED = 27
        , WND_ASM_COMPLETED = 28
        , WND_NEW_VERSION = 29
        , WND_ERROR_CONNECT = 30
        , WND_ERROR_CONNECT_CRITICAL = 31
        , WND_INGAME_ABOUT = 32
        , WND_STARTING_MENU = 33
        , WND_LOADING_HISCORES = 34
        , WND_ENTER_NAME = 35
        , WND_POSTING_HISCORE = 36
        , WND_CONFIRM_HINT = 37
        , WND_SUPER_GAME_FAILED = 38
        , WND_SCREENSHOT_TAKEN = 39
        , WND_SNIPER = 40
    };

    /// <summary>
    /// The stack holds at most 8 saved states; pushing onto a full stack asserts and returns -1.
    /// </summary>
    public const int MAX_GS_STACK = 8;
    public GAME_STATE GS;
    public float GS_time;
    public int GS_depth;
    public GAME_STATE[] GS_stack = new GAME_STATE[MAX_GS_STACK];

    public const int CODE_DELETE_ENTITY = 10001;
    public const int CODE_CHANGE_GAMESTATE = 10002;

    protected void Start_BasicGame()
    {
        Start_Model();
        // Saves the starting GS, which is UNDEFINED unless it was set earlier, as the bottom of
        // the stack.
        push_gamestate();
    }

    protected void Update_BasicGame()
    {
        var menu_level = HUD.me.get_curr_modal();
        // While no modal HUD level is open, only game-group events advance, and otherwise only
        // menu-group events do, so game timers stop while a menu is shown.
        event_queue_t.me.update_group(M.delta_time(), (menu_level == 0) ? event_queue_t.GROUP_GAME : event_queue_t.GROUP_MENU);
        Update_Model();
    }

    public int push_gamestate()
    {
        if (GS_depth == MAX_GS_STACK)
        {
            M.assert(false);
            return -1;
        }
        // Saves the current GS without changing it. The caller sets the new GS after pushing.
        GS_stack[GS_depth++] = GS;
        return 0;
    }

    public int push_gamestate_custom(GAME_STATE custom_GS)
    {
        if (GS_depth == MAX_GS_STACK)
        {
            M.assert(false);
            return -1;
        }
        // Pushes a given state instead of the current one, so that a later pop returns to that
        // state.
        GS_stack[GS_depth++] = custom_GS;
        return 0;
    }

    public int pop_gamestate(int num = 1)
    {
        if (GS_depth < 1)
        {
            M.assert(false);
            return -1;
        }
        for (int i = 0; i < num; i++)
            GS = GS_stack[--GS_depth];
        // Every pop hides the notifier window and calls the music hook for the restored state.
        notifier.show_wnd(false);
        play_gamestate_music();
        return 0;
    }

    public int discard_gamestate()
    {
        if (GS_depth < 1)
        {
            M.assert(false);
            return -1;
        }
        // Drops the top saved state without changing GS and without the window and music side
        // effects of pop_gamestate.
        --GS_depth;
        return 0;
    }

    /// <summary>
    /// Checks both the current state and every state saved below it.
    /// </summary>
    public bool has_gamestate(GAME_STATE gs)
    {
        if (GS == gs)
            return true;
        for (int i = 0; i < GS_depth; i++)
        {
            if (GS_stack[i] == gs)
                return true;
        }
        return false;
    }

    public override bool is_game_paused()
    {
        // The game counts as paused while the in-game menu or help is current or saved on the
        // stack.
        return has_gamestate(GAME_STATE.WND_INGAME_MENU) || has_gamestate(GAME_STATE.WND_INGAME_HELP);
    }

    /// <summary>
    /// Called after each pop; subclasses override it to play music for the state they return to.
    /// </summary>
    public virtual void play_gamestate_music() { }

    public uint add_event(float interval, C.CODE code, uint group = 0, owner_t owner = null, int count = 1, float delay = 0, NOTIFY_MESSAGE message = NOTIFY_MESSAGE.EVENT_QUEUE)
    {
        // The menu and game group bits are reserved for add_menu_event and add_game_event.
        M.assert((group & (event_queue_t.GROUP_MENU | event_queue_t.GROUP_GAME)) == 0);
        return event_queue_t.me.add_event(notifier, interval, code, 0, 0, group, owner, count, delay, message);
    }

    public uint add_menu_event(float interval, C.CODE code, owner_t owner = null, int count = 1, float delay = 0, NOTIFY_MESSAGE message = NOTIFY_MESSAGE.EVENT_QUEUE)
    {
        return event_queue_t.me.add_event(notifier, interval, code, 0, 0, event_queue_t.GROUP_MENU, owner, count, delay, message);
    }

    public uint add_game_event(float interval, C.CODE code, owner_t owner = null, int count = 1, float delay = 0, NOTIFY_MESSAGE message = NOTIFY_MESSAGE.EVENT_QUEUE)
    {
        return event_queue_t.me.add_event(notifier, interval, code, 0, 0, event_queue_t.GROUP_GAME, owner, count, delay, message);
    }

    public uint add_game_state_event(float interval, GAME_STATE state)
    {
        // The target state is passed to the event queue as an int parameter of a CHANGE_GAMESTATE
        // event in the game group.
        return event_queue_t.me.add_event(notifier, interval, C.CODE.CHANGE_GAMESTATE, (int)state, 0, event_queue_t.GROUP_GAME, null, 1, 0);
    }

    public bool has_menu_event(C.CODE code)
    {
        // A first match of 0 means no queued event has this code.
        return (event_queue_t.me.find_first_by_code(code, event_queue_t.GROUP_MENU) != 0);
    }

    public bool has_game_event(C.CODE code)
    {
        return (event_queue_t.me.find_first_by_code(code, event_queue_t.GROUP_GAME) != 0);
    }

    public void delete_events(C.CODE code)
    {
        event_queue_t.me.delete_by_code(code);
    }

    public void clean_events()
    {
        event_queue_t.me.clean();
    }

    public bool is_ingame_state_gs(GAME_STATE gs)
    {
        // Only RUNNING and RUNNING_ASM count as playing states.
        return (gs == GAME_STATE.RUNNING || gs == GAME_STATE.RUNNING_ASM);
    }

    public bool is_ingame_state()
    {
        return is_ingame_state_gs(GS);
    }
}

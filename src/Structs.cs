/*
 * Holds a category row type and the comparers used to order infos and friends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Category row: infos holds its members, rows sort by name, and show and expanded both start true.
/// </summary>
public class cat_line_t : System.IComparable<cat_line_t>
{
	public string name = "";
	public string context = "";
	public int icontext;
	public texture_t image;
	public bool show = true;
	public bool expanded = true;
	public List<info_t> infos = new List<info_t>();

	public cat_line_t(string s)
	{
		name = s;
	}
	
	// произвольный метод сортировки, можно использовать любой, необязательно CompareTo
    public int CompareTo(cat_line_t other)
    {
        return this.name.CompareTo(other.name);
    }
}

public class info_comparer_fullname_t : IComparer<info_t> 
{
	public int Compare(info_t a, info_t b)
	{
		return a.full_name.CompareTo(b.full_name);
	}
}

public class info_comparer_released_t : IComparer<info_t> 
{
	public int Compare(info_t a, info_t b)
	{
		// Negated, so larger released values come first.
		return -a.released.CompareTo(b.released);
	}
}

public class info_comparer_cat_name_t : IComparer<info_t> 
{
	public int Compare(info_t a, info_t b)
	{
		// Orders by cat_name, then by full_name within the same category.
		int res = a.cat_name.CompareTo(b.cat_name);
		if (res != 0) return res;
		return a.full_name.CompareTo(b.full_name);
	}
}

public class friend_comparer_score_t : IComparer<friend_t> 
{
	public int Compare(friend_t a, friend_t b)
	{
		// Higher score_int comes first, and equal scores fall back to ascending name.
		if (a.score_int < b.score_int) return 1;
		if (a.score_int > b.score_int) return -1;
		return a.name.CompareTo(b.name);
	}
}

/*
 * Holds the signed-in account as parsed from a server response. parse fills the fields, starts
 * user picture loads and rebuilds the friend list, while helpers answer flag, friend and purchase
 * queries. Flags are single characters kept in cflags, and purchases are a bitset indexed by item
 * order.
 */
using System;
using System.Collections.Generic;


public class acc_info_t {
  public int id;
  public string vk_id, kong_id, facebook_id;
  public string name, email, progress;
  public string game_time, register_date, latest, lg_time;
  public string photo;
  public int score, points, credits, num_achs, place, num_models, num_sessions;
  public double parse_time;
  public cstring_t cflags;
  public float booster;
  public List<friend_t> friends;
  public byte[] purchases;

  public acc_info_t() { reset(); }

  /// <summary>
  /// A flag is set if its character occurs anywhere in cflags; set_flag appends without checking,
  /// so repeated calls duplicate the character.
  /// </summary>
  public bool test_flag(char ch) { return cflags.get_val().IndexOf(ch) >= 0; }
  public void set_flag(char ch) { cflags.set_val(cflags.get_val() + ch); }

  /// <summary>
  /// Leaves the social ids, latest, lg_time and num_sessions untouched.
  /// </summary>
  public void reset() {
    id = 0; name = email = progress = photo = game_time = register_date = string.Empty;
    score = points = credits = num_achs = place = num_models = 0;
    booster = 0;
    purchases = null;
    friends = new List<friend_t>();
    cflags = new cstring_t();
  }

  public bool is_map_opened() { return test_flag('M'); }
  public bool is_lifetime_access() { return test_flag('A'); }
  public bool is_debug() { return test_flag('D'); }

  /// <summary>
  /// Always returns true; missing numeric fields fall back to 0.
  /// </summary>
  public bool parse(server_param_t p) {
    parse_time = M.me.world_time();
    // main info
    id = p.get_int("acc_id", 0);
    vk_id = p.get_string("vk_id");
    kong_id = p.get_string("kong_id");
    facebook_id = p.get_string("facebook_id");
    name = p.get_string("acc_name");
    email = p.get_string("acc_email");
    score = p.get_int("score", 0);
    points = p.get_int("points", 0);
    credits = p.get_int("credits", 0);
    num_sessions = p.get_int("num_sessions", 0);
    progress = p.get_string("progress");
    photo = p.get_string("photo");
    cflags.set_val(p.get_string("flags"));
    booster = p.get_float("booster", 0);
    lg_time = p.get_string("lg_time");
    byte[] purchases_array = p.get_byte_array("purchases");
    if(purchases_array != null) { // must not overwrite with null
      purchases = purchases_array;
    }
    if(photo != string.Empty) Loader.me.start_load_userpic(photo);

    // friends
    parse_friends(p);

    num_achs = p.get_int("num_achs", 0);
    place    = p.get_int("place",    0);
    num_models = p.get_int("num_models", 0);
    game_time = p.get_string("game_time");
    register_date = p.get_string("registered");
    latest = p.get_string("latest");
    return true;
  }

  /// <summary>
  /// Rebuilds friends from two '|'-separated lists of ';'-separated fields. A friends entry needs
  /// five fields, such as "7;n;;3;x"; a missing or non-numeric field throws. not_friends entries
  /// with fewer than three fields are skipped, and the rest become friend_t with id -1 that keep
  /// their social id.
  /// </summary>
  public void parse_friends(server_param_t p) {
    // let's parse friends now
    friends.Clear();
    string s = p.get_string("friends");
    string[] tokens = s.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
    foreach (string t in tokens) {
      string[] tt = t.Split(';');
      int id2 = int.Parse(tt[0]);
      friends.Add(new friend_t(id2, tt[1], tt[2], int.Parse(tt[3]), tt[4]));
      if(tt[2] != string.Empty) Loader.me.start_load_userpic(tt[2]);
    }

    s = p.get_string("not_friends");
    tokens = s.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
    foreach (string t in tokens) {
      string[] tt = t.Split(';');
      if(tt.Length < 3) {
        Console.echo("*** invalid entry");
        continue;
      }
      string name = tt[1];
      string pic = tt[2];
      if(pic != string.Empty) Loader.me.start_load_userpic(pic);
      friend_t f = new friend_t(-1, name, pic, -1, "999");
      f.social_id = tt[0];
      friends.Add(f);
    }
  }

  public friend_t find_friend(int id) {
    foreach (friend_t f1 in friends) if (f1.id == id) return f1;
    return null;
  }

  public bool remove_friend(int id) {
    // Removes only the first friend with that id and returns false if there is none.
    for (int i = 0; i < friends.Count; i++) if(friends[i].id == id) {
      friends.RemoveAt(i);
      return true;
    }
    return false;
  }

  public string format_caption() {
    string fmt = HUD.me.get_string("l_caption");
    string s = string.Format(fmt, name, score_str(), points_str(), credits_str(), progress);
    return s;
  }

  public string score_str() {
    // Groups thousands with commas whatever the culture, e.g. 1234567 gives "1,234,567". "#,#"
    // formats 0 as an empty string, hence the explicit "0", which zero and negative values get.
    return score > 0 ? score.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture) : "0";
  }

  public string points_str() {
    return points > 0 ? points.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture) : "0";
  }

  public string credits_str() {
    return credits > 0 ? credits.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture) : "0";
  }

  /// <summary>
  /// Tests bit order%8 of byte order/8, e.g. order 11 tests bit 3 of byte 1. A null array or an
  /// order past its end reads as not purchased.
  /// </summary>
  public bool is_purchased(int order) {
    int byte_num = order / 8;
    int bit_num  = order % 8;
    if(purchases == null || purchases.Length <= byte_num) return false;
    return (purchases[byte_num] & (1 << bit_num)) != 0;
  }
}

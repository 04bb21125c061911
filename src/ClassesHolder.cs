/*
 * Holds the data classes for catalogued items. Each info_t reads fixed key-value params from a
 * text asset, fills its localizable strings and textures, and draws itself as a grid cell with
 * flag, picture, label and an achievement bar. short_string_t caches a width-fitted copy of a
 * string, so labels are re-cut only when the style, flags or width change. State can spread to
 * linked items: build_linked_nodes must run before spread_state, and destroy_linked_nodes drops
 * the temporary list afterwards. price_t parses price strings, category_t groups infos, and pair_t
 * stores two grid coordinates with a tag character.
 */
using System;
using System.Globalization; // NumberFormat
using System.Text; // StringBuilder
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Caches one cut of origin, keyed by either a flag set or a GUIStyle plus a width; each overload
/// resets the other overload's key (style to null or flags to 0) when it re-cuts.
/// </summary>
public class short_string_t {
  string origin;
  string cutted;
  uint flags;
  GUIStyle style;

  int width;

  public short_string_t(string o) {
    init(o);
  }

  /// <summary>
  /// Replaces the source string and clears the cache key and result, so the next cut with a new key
  /// re-cuts the new origin.
  /// </summary>
  public void init(string o) {
    origin = o;
    cutted = string.Empty;
    flags = 0;
    style = null;
    width = 0;
  }

  /// <summary>
  /// Returns the cached result when both flags and width match the previous call; otherwise re-cuts
  /// origin through the HUD and nulls style so a later call with a non-null style cannot match.
  /// </summary>
  public string cut(uint f, int w) {
    if(f == flags && w == width) return cutted;
    flags = f;
    style = null;
    width = w;
    cutted = HUD.me.cut_string_to_fit_width(flags, origin, width);
    return cutted;
  }

  /// <summary>
  /// Same caching as the flag overload, but keyed on the style reference; flags is zeroed so a
  /// later call with non-zero flags re-cuts.
  /// </summary>
  public string cut(GUIStyle s, int w) {
    if(s == style && w == width) return cutted;
    flags = 0;
    style = s;
    width = w;
    cutted = HUD.me.cut_string_to_fit_width(style, origin, width);
    return cutted;
  }
}


/// <summary>
/// Named group of infos kept in insertion order; add does not check for duplicates.
/// </summary>
public class category_t {
  public string name;
  public List<info_t> members;

  public category_t(string _name) {
    name = _name;
    members = new List<info_t>();
  }

  public void add(info_t i) { members.Add(i); }
  public int  count() { return members.Count; }
}


/// <summary>
/// Holds a price in points and credits, plus a friends count.
/// </summary>
public class price_t {
  public int points, credits, friends;
  public price_t(string s) {
    // Splits on 'f' first, then on '-' or ','. For example "100-5f2" gives "100-5" and "2", so
    // points 100, credits 5, friends 2, while "30" gives 30, 0, 0. An empty string leaves no
    // tokens, so tokens[0] throws, and non-numeric parts make int.Parse throw.
    string[] tokens = s.Split(new char[]{'f', 'F'}, StringSplitOptions.RemoveEmptyEntries);
    var p = tokens[0].Split(new char[]{'-', ','}, StringSplitOptions.RemoveEmptyEntries);
    points = int.Parse(p[0]);
    credits = p.Length > 1 ? int.Parse(p[1]) : 0;
    friends = tokens.Length > 1 ? int.Parse(tokens[1]) : 0;
  }
}

public class info_t {
  /// <summary>
  /// Display states, ordered from least to most revealed; code compares them with &lt; and &gt;=,
  /// and they index the colour and material tables in render_picture, so their values must stay
  /// 0..4 in this order.
  /// </summary>
  public static int UNDEFINED = 0;
  public static int HIDDEN = 1;
  public static int BLACKED = 2;
  public static int GRAYED = 3;
  public static int COLORED = 4;
  public int state;
  /// <summary>
  /// Achievement bit numbers shown as bar segments, one segment per entry; the second list is used
  /// for items in the Shooting category.
  /// </summary>
  static int[] achs_in_bar_model    = new int[]{ 0,1,2,3,4,5,6,7,8,9,10,11,      13};
  static int[] achs_in_bar_shooting = new int[]{15,16,17,18,5,     11};

  public string identifier, full_name = string.Empty;
  public string short_name = string.Empty;
  public string ccode;
  public string[] cats;
  public string youtube = string.Empty, manufact = string.Empty, wiki = string.Empty, imfdb = string.Empty;
  public int reg_order;
  public string cat_name = string.Empty;
  public int cell_x, cell_y;
  public string time1 = string.Empty, time2 = string.Empty, time3 = string.Empty;
  public int since;
  public price_t price, price2;
  public string released = string.Empty;
  public List<int> links;
  public string features = string.Empty;
  public string brief_info = string.Empty;
  public string[] bonuses_str;
  public bool cell_defined;
  public Texture flag;
  public texture_t image;
  public texture_t icon;
  public texture_t banner;
  public bool highlight_info_btn = false;
  public bool new_buttons_parsed = false;
  public bool show_bouncing_arrow = false;
  public int highlighted_button = -1;
  public hud_elem_t el;
  public string[] flags;
  public uint achievements2;

  public short_string_t full_name_cut;
  public short_string_t short_name_cut;
  public short_string_t brief_info_cut = null;

  stringparams_t p; // contain all params (key-value pairs)
  public category_t cat;
  // list of temporary created nodes when modifying states
  info_t[] tmp_linked_nodes = null;

  /// <summary>
  /// Items below GRAYED use the loader's hidden price coefficient; GRAYED and COLORED items use a
  /// factor of 1.
  /// </summary>
  public float price_multiplier() { return state < GRAYED ? Loader.me.hidden_price_coeff : 1f; }
  public bool is_shooting_range() { return cat_name == "Shooting"; }

  /// <summary>
  /// The first call only starts the hint sequence at button 1 with the info button highlighted.
  /// Later calls map the current mode to a button index 0..5. If that index equals the highlighted
  /// one, the highlight moves to the next button, and past 5 it becomes -1, which ends the hints.
  /// For example, highlighted 2 in ASSEMBLY mode moves to 3; in any other mode nothing changes.
  /// </summary>
  public void increment_highlighted_model(Disasm.GAMEMODE mode) {
    if(!new_buttons_parsed) { // first invocation
      new_buttons_parsed = true;
      highlighted_button = 1;
      highlight_info_btn = true;
    }
    else {
      int b = 0;
      switch(mode) {
      case Disasm.GAMEMODE.FIELD_STRIP:   b = 0; break;
      case Disasm.GAMEMODE.DISASSEMBLY:   b = 1; break;
      case Disasm.GAMEMODE.ASSEMBLY:      b = 2; break;
      case Disasm.GAMEMODE.OPERATE:       b = 3; break;
      case Disasm.GAMEMODE.GAME:          b = 4; break;
      case Disasm.GAMEMODE.SUPER_GAME:    b = 5; break;
      }
      if(b == highlighted_button) {
        //double inc just to skip highlighting of current button state
        b++;
        if(b > 5) b = -1;
        highlighted_button = b;
      }
    }
  }

  /// <summary>
  /// The first call sets the highlighted button to 0; every call clears the info-button highlight.
  /// </summary>
  public void increment_highlighted_info() {
    if(!new_buttons_parsed) { // first invocation
      new_buttons_parsed = true;
      highlighted_button = 0;
    }
    highlight_info_btn = false;
  }

  public void dump_info() {
    Console.echo("  reg_order, identifier: " + reg_order + ", " + identifier);
    Console.echo("  short_name, full_name: '" + short_name + "', '" + full_name + "'");
    Console.echo("  features: " + features);
    Console.echo("  country, produced since: " + ccode + ", " + since);
    Console.echo("  released, category: " + released + ", '" + cat_name + "'");
    Console.echo("  brief_info: " + brief_info);
    if(price != null) Console.echo("  price_points, price_credits: " + price.points + ", " + price.credits);
    else Console.echo("  price not defined");
    Console.echo("  wiki: " + wiki);
    Console.echo("  youtube: " + youtube);
    Console.echo("  manufact: " + manufact);
    Console.echo("  imfdb: " + imfdb);
    Console.echo("  time1, time2, time3: " + time1 + ", " + time2 + ", " + time3);
  }

  /// <summary>
  /// Starts HIDDEN and reads the non-localized params. The name caches are created from the
  /// still-empty names, because reload_localizable re-inits them after filling the localized
  /// strings.
  /// </summary>
  public info_t(string id, string cc, TextAsset txt) {
    state = HIDDEN;
    identifier = id;
    ccode = cc;
    p = new stringparams_t(txt, false);

    p.GetString("youtube", ref youtube);
    p.GetString("manufacturer", ref manufact);
    p.GetString("imfdb", ref imfdb);
    p.GetString("category", ref cat_name);
    p.GetInt("registered_order", ref reg_order);
    p.GetInt("since", ref since);
    p.GetString("released", ref released);
    // Normalizes a space-separated year, month and day into zero-padded dash form, e.g. parts 5 3
    // 7 become 0005-03-07. With fewer than three parts the value is kept as is; non-numeric parts
    // make int.Parse throw.
    var da = released.Split(' ');
    if(da.Length >= 3) {
      int year  = int.Parse(da[0]);
      int month = int.Parse(da[1]);
      int day   = int.Parse(da[2]);
      released = year.ToString("d4") + "-" + month.ToString("d2") + "-" + day.ToString("d2");
    }

    if(cat_name.Contains("Guns") && since == 0) Debug.LogWarning("no 'since' for " + identifier);

    // The category is a backslash-separated path, and cats holds its levels, e.g. "A\B" gives
    // {"A","B"}.
    cats = cat_name.Split('\\');

    string s = string.Empty;
    // flags stays null when the param is absent.
    if(p.GetString("country_flags", ref s)) flags = s.Split(',');

    // Texture resource paths are built from the identifier with fixed folders and suffixes.
    image = new texture_t("spidermenu/models/" + identifier);
    icon  = new texture_t("spidermenu/icons/"  + identifier + "_dlc");
    banner = new texture_t("spidermenu/banners/" + identifier + "_ban");

    full_name_cut  = new short_string_t(full_name);
    short_name_cut = new short_string_t(short_name);
    reload_localizable();
  }

  /// <summary>
  /// Re-reads the localized strings and re-inits both name caches so stale cuts are dropped.
  /// brief_info_cut is nulled so get_brief_info_cut rebuilds it on its next use.
  /// </summary>
  public void reload_localizable() {
    p.GetLocalizableString("full_name", ref full_name);
    p.GetLocalizableString("short_name", ref short_name);
    p.GetLocalizableString("wikipedia", ref wiki);
    p.GetLocalizableString("features", ref features);
    p.GetLocalizableString("brief_info", ref brief_info);
    if(cat_name.Contains("Guns") && features == string.Empty) Debug.LogWarning("no 'features' for " + identifier);

    full_name_cut.init(full_name);
    short_name_cut.init(short_name);
    brief_info_cut = null; // lazy
  }

  public bool is_purchased() { return Loader.me.is_purchased(reg_order, true); }
  /// <summary>
  /// Tests bit ach of achievements2, so ach should be 0..31; e.g. achievements2 = 5 (binary 101)
  /// has achievements 0 and 2.
  /// </summary>
  public bool have_ach(int ach) { return ((achievements2 >> ach) & 1) != 0; }

  public string get_wiki() {
    // A value already containing "http:" is returned whole; otherwise it is treated as an article
    // name and appended to the fixed base URL.
    if(wiki.Contains("http:")) return wiki;
    return "http://en.wikipedia.org/wiki/" + wiki;
  }

  public enum PIC {
    NORMAL = 0,
    MODEL  = 1,
    SILUETTE = 2
  }
  /// <summary>
  /// Counts the set bits of achievements2 by testing each of the 32 positions.
  /// </summary>
  public int num_achs() {
    int r = 0;
    for(int i = 0; i < 32; ++i) {
      if(((achievements2 >> i) & 1) != 0) ++r;
    }
    return r;
  }

  public void load() {
    // Fills flag, which render_picture draws; until this call flag is null.
    flag = Loader.me.get_flag(ccode, true);
  }

  /// <summary>
  /// Offsets the grid element's rect origin by loader-provided per-index deltas, so el must be
  /// assigned first.
  /// </summary>
  public Vector2 flag_point(int ix, int iy) {
    Vector2 result;
    result.x = el.r.x + Loader.me.flag_dx(ix);
    result.y = el.r.y + Loader.me.flag_dy(iy);
    return result;
  }

  /// <summary>
  /// Only BLACKED, GRAYED and COLORED count as visible.
  /// </summary>
  public bool is_visible() { return state >= BLACKED; }

  // ACHTUNG! drawn rect will be square-shaped
  public void render_picture(bool is_selected, Rect el_r, int spidergrid_scale, PIC pic = PIC.NORMAL, bool draw_label = true, 
      float alpha = 1f, bool draw_shadow = true) {
    // MODEL pictures are drawn colored and SILUETTE pictures blacked, whatever the state. While a
    // friend is being viewed (curr_friend_id >= 0), a colored NORMAL picture is drawn grayed, but
    // colorize_silh still gives it a label and a bar.
    int draw_state = state;
    if(pic == PIC.MODEL) draw_state = COLORED;
    if(pic == PIC.SILUETTE) draw_state = BLACKED;
    bool colorize_silh = false;
    if(Loader.me.curr_friend_id >= 0 && pic == PIC.NORMAL && draw_state == COLORED) {
      draw_state = GRAYED;
      colorize_silh = true;
    }

    GUI.color = Color.white;

    // Layout is expressed for a 512-unit cell and scaled by asp. For example, a 256 px wide cell
    // gives asp 0.5 and a text rect at offset 32,24 sized 216 by 158.5.
    float asp = el_r.width / 512;

    Rect r1 = M.Rect(el_r.x, el_r.y, el_r.width, el_r.width); // for drawing picture
    Vector2 shift = M.V2(0, 0);
    Rect r2 = M.Rect(el_r.x + asp * 64, el_r.y + asp * 48, asp * 432, asp * 317); // for drawing text on it
    Rect r4 = r2;
    // The selection frame is drawn around r2, shrunk inward by the frame width. r4 is widened by
    // twice that width, so the achievement bar placed from r4 shifts right. The frame gets at
    // least 4 segments, and its colour depends on whether a friend is being viewed.
    if(is_selected && pic != PIC.SILUETTE) {
      Rect r3 = r2;
      float width = Loader.me.shift_sg_int(16);
      M.rect_extend(ref r3, -width);
      r4.width += 2 * width;
      float radius = 30 * Loader.me.get_sg_scale(spidergrid_scale);
      int segments = (int)(32 * Loader.me.get_sg_scale(spidergrid_scale));
      M.CLAMP_LO(ref segments, 4);
      Color color = Loader.me.curr_friend_id >= 0 ? C.me.white_50 : C.me.sg_color;
      HUD.me.draw_rounded_frame(r3, width, radius, segments, color, Loader.me.get_line2_texture());
    }

    Material m = Loader.me.get_mat_desaturate();

    // now draw picture itself
    Color[] cols = new Color[]{
      new Color(1,0,0,1),
      new Color(0.1f,0.1f,0.1f,0.2f),
      new Color(0.01f,0.01f,0.01f,0.5f),
      new Color(1,1,1,0.9f),
      new Color(1,1,1,1)
    };
    // Both tint tables are indexed by draw_state 0..4, the same index as the colour table above.
    Color[] flag_cols = new Color[]{
      new Color(1,0,0,1),
      new Color(0.2f,0.2f,0.2f,0.1f),
      new Color(0.5f,0.5f,0.5f,0.7f),
      new Color(0.7f,0.7f,0.7f,0.7f),   // 4-th state will not be colored anyway
      new Color(1,1,1,1)
    };
    // UNDEFINED and COLORED draw without a material; the three middle states use the desaturate
    // material.
    Material[] mats = new Material[]{ null, m, m, m, null};

    Color col = cols[draw_state];
    Color flag_col = flag_cols[draw_state];
    // The silhouette tint replaces the state colour with alpha 1 before the alpha multiply.
    if(pic == PIC.SILUETTE) col = new Color(0.5f, 0.5f, 0.5f);
    col.a *= alpha;
    flag_col.a *= alpha;

    Rect rr1 = M.int_rect(r1);
    Rect rr2 = M.int_rect(r2);
    // Shadow pass: the flag and the picture are drawn 6 px down and right in half-transparent
    // black. The rects are then shifted back so the main pass draws at the original place.
    if(pic == PIC.MODEL && draw_shadow) {
      int dd = 6;
      rr2.x += dd;
      rr2.y += dd;
      rr1.x += dd;
      rr1.y += dd;
      Color sh = C.me.black_50;
      sh.a *= alpha;
      HUD.draw_texture(rr2, Loader.me.FLAG_TC, mats[draw_state], flag, sh);
      HUD.draw_texture(rr1, new Rect(0,0,1,1), mats[draw_state], image.get_tex(), sh);
      rr2.x -= dd;
      rr2.y -= dd;
      rr1.x -= dd;
      rr1.y -= dd;
    }
    if(pic != PIC.SILUETTE) {
      HUD.draw_texture(rr2, Loader.me.FLAG_TC, mats[draw_state], flag, flag_col);
    }

    // The arrow is placed just left of the flag rect, at its vertical middle.
    if(show_bouncing_arrow && pic == PIC.NORMAL) Loader.me.draw_bouncing_arrow(rr2.x - 5, rr2.y + rr2.height / 2);

    HUD.draw_texture(rr1, new Rect(0,0,1,1), mats[draw_state], image.get_tex(), col);

    // Label and bar appear only for GRAYED or COLORED (or the friend-view case), not while the
    // grid scale animates unless drawing a MODEL, and only for scales 0..3.
    if(draw_state >= GRAYED || colorize_silh) {
      if(!Loader.me.animating_sg_scale || pic == PIC.MODEL) {
        if(spidergrid_scale < 4) {
          // For example, scale 1 moves the label right by 4 with a shadow offset d of 2, and scale
          // 3 moves it by 2 with d clamped to 1.
          r2.x += 5 - spidergrid_scale; // move label to the right
          int d = 3 - spidergrid_scale;
          if(d < 1) d = 1;
          if(pic != PIC.MODEL) {
            float dm = 60 * Loader.me.get_sg_scale(-1);
            r2.x += dm * shift.x;
            r2.y += dm * shift.y;
          }
          if(draw_label) {
            // The short name is cut to the flag rect width. The black copy is drawn offset by d as
            // a shadow, then the white copy at the original spot.
            string str = short_name_cut.cut(Loader.me.spidergrid_style_black[spidergrid_scale], (int)(rr2.width));
            r2.x += d;
            r2.y += d;
            GUI.Label(M.int_rect(r2), str, Loader.me.spidergrid_style_black[spidergrid_scale]);
            r2.x -= d;
            r2.y -= d;
            GUI.Label(M.int_rect(r2), str, Loader.me.spidergrid_style_white[spidergrid_scale]);
          }
          // workaround with spidergrid scale bar
          if(reg_order < 1000) {
            // Reached only for reg_order below 1000; which achievement bits are shown depends on
            // the category.
            int[] achs = achs_in_bar_model;
            if(is_shooting_range()) achs = achs_in_bar_shooting;
            int num = achs.Length;
            if(draw_state == COLORED || colorize_silh) {
              if(pic != PIC.MODEL) {
                // The bar is a column of num segments spanning r4's height, drawn bottom-up to the
                // right of r4 with a 1 px gap. For example, height 130 with 13 segments gives step
                // 10, segment height 9 and bar width 13 (minimum 7).
                int seg_step = (int)(r4.height / num);
                int seg_h = seg_step - 1;
                int bar_w = (int)(r4.height / 10f);
                M.CLAMP_LO(ref bar_w, 7);
                int xx = (int)(r4.x + r4.width + 3);
                int yy = (int)(r4.y + r4.height - seg_h);
                Color bright, dark, complete;
                if(draw_state == COLORED) {
                  bright = new Color(0,1, 0, 0.6f);
                  dark   = new Color(0,1, 0, 0.1f);
                  complete = new Color(1,0.75f,0, 0.8f);
                }
                else {
                  bright = new Color(1,1, 1, 0.35f);
                  dark   = new Color(1,1, 1, 0.1f);
                  complete = new Color(1,1,1,0.4f);
                }

                // let's calc how many achievements is opened
                int open_num = 0;
                for(var i = 0; i < achs.Length; ++i) {
                  if(have_ach(achs[i])) ++open_num;
                }

                // Fill is by count, not by which bits are set: the lowest open_num segments are
                // bright and the rest dark. Once every listed achievement is earned, all segments
                // take the complete colour.
                for(var i = 0; i < achs.Length; ++i) {
                  Color col2 = open_num == achs.Length ? complete : (i < open_num ? bright : dark);
                  HUD.me.draw_rect(xx, yy, bar_w, seg_h, col2);
                  yy -= seg_step;
                }
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Returns one step less revealed, but never below HIDDEN; UNDEFINED and HIDDEN are returned
  /// unchanged.
  /// </summary>
  public int prev_state() {
    if(state > HIDDEN) return state - 1;
    return state;
  }

  /// <summary>
  /// Collects neighbours in both directions: items this one links to by reg_order (unknown orders
  /// are skipped) and every loaded item whose links contain this reg_order. An item linked both
  /// ways appears twice.
  /// </summary>
  public void build_linked_nodes() {
    var r = new List<info_t>();
    if(links != null) {
      foreach (var l in links) {
        var n = Loader.me.find_info_by_order(l);
        if(n != null) r.Add(n);
      }
    }
    foreach (var el in Loader.me.infos) {
      if(el.Value.links == null) continue;
      if(el.Value.links.IndexOf(reg_order) >= 0) r.Add(el.Value);
    }

    tmp_linked_nodes = r.ToArray();
  }

  public void destroy_linked_nodes() { tmp_linked_nodes = null; }

  /// <summary>
  /// Raises each linked node to one state below this one (HIDDEN stays HIDDEN) and returns how many
  /// nodes changed; nodes already at or above that level are untouched. For example, a COLORED (4)
  /// item lifts a BLACKED (2) neighbour to GRAYED (3). UNDEFINED returns 0 at once; otherwise
  /// build_linked_nodes must have run, or the loop over the null array throws.
  /// </summary>
  public int spread_state() {
    if(state == UNDEFINED) return 0;
    int state2 = state > HIDDEN ? state - 1 : state;
    int count = 0;
    foreach (var n in tmp_linked_nodes) {
      if(n.state < state2) {
        n.state = state2;
        ++count;
      }
    }
    return count;
  }

  /// <summary>
  /// Maps the item to an image index by substring tests on the lowercased full name or on manufact.
  /// Tests run top-down and the first match wins, so a name containing "p228" gets 34 before the
  /// "sig " test is reached. manufact is not lowercased, so its tests are case-sensitive. Many
  /// patterns end in a space to match a whole word, and unmatched items get 1.
  /// </summary>
  public int manufact_image() {
    string s = full_name.ToLower();
    if(manufact.Contains("iwi.net"))    return 9; // IWI
    if(s == "ac cobra")                 return 40; // Shelby
    if(s.Contains("lotus"))             return 41; // Lotus
    if(s.Contains("p228"))              return 34; // Sauer
    if(s.Contains("desert eagle"))      return 2; // Desert Eagle
    if(manufact.Contains("colt") || s.Contains("m16"))          return 3;
    if(s.Contains("sig "))              return 4; // SiG
    if(s.Contains("glock"))             return 5; // Glock
    if(s == "m60")                      return 6; // FN Herstal
    if(s.Contains("dragunov"))          return 7;
    if(s.Contains("tokarev"))           return 7;
    if(s == "ak-47")                    return 7; // Izhevsk
    if(manufact.Contains("izhmash"))    return 7;
    if(s == "cz-75")                    return 8; // CZ
    if(s.Contains("scorpion"))          return 8; // CZ
    if(s.Contains("uzi "))              return 9; // IWI
    if(s.Contains("jericho "))          return 9; // IWI
    if(s.Contains("beretta "))          return 10; // Beretta
    if(s.Contains("ikea"))              return 11; // Ikea
    if(s.Contains("highstandart "))     return 12; // Highstandard
    if(s.Contains("amt "))              return 12; // AMT
    if(s.Contains("barrett "))          return 13; // Barrett
    if(s.Contains("benelli "))          return 14; // Benelli
    if(s.Contains("borchardt ") ||
       s.Contains("luger "))            return 15; // Borchardt
    if(s.Contains("browning "))         return 16;
    if(s.Contains("bushmaster "))       return 17;
    if(s.Contains("calico "))           return 18;
    if(s.Contains("chiappa "))          return 19; // Chiappa Double Action
    if(manufact.Contains("springfield")) return 20;
    if(s.Contains("kel tec"))           return 21;
    if(manufact.Contains("hkpro"))      return 22;
    if(s.Contains("fn "))               return 23;
    if(s.Contains("cop "))              return 24; // Cobray
    if(s.Contains("mauser "))           return 25;
    if(s.Contains("minigun"))           return 26; // Minigun
    if(s.Contains("remington "))        return 27;
    if(s.Contains("ruger "))            return 28;
    if(s.Contains("s&w "))              return 29; // Smith & Wesson
    if(s.Contains("walther "))          return 30;
    if(s.Contains("thompson "))         return 31; // Thompson
    if(s.Contains("intratec "))         return 32; // Intratec
    if(s.Contains("steyr "))            return 33;
    if(s.Contains("sauer "))            return 34;
    if(s.Contains("winchester "))       return 35;
    if(manufact.Contains("zmweapons"))  return 36; // Zeiss-Mikroma
    if(s.Contains("mossberg"))          return 37;
    if(manufact.Contains("digitilus"))  return 38;
    if(manufact.Contains("milkor"))     return 39;
    if(manufact.Contains("cheytac"))    return 42; // CheyTac

    return 1; // Magnum-34A
  }

  /// <summary>
  /// Built once and reused until reload_localizable clears it. If brief_info is empty, the local
  /// localizable text for the identifier is used instead. Only the text before the first newline is
  /// kept, e.g. "a\nb" gives "a"; a newline at index 0 is not cut.
  /// </summary>
  public short_string_t get_brief_info_cut() {
    if(brief_info_cut != null) return brief_info_cut;
    string s = brief_info;
    if(s == string.Empty) {
      s = Loader.me.load_localizable_text_local(identifier);
    }
    int end = s.IndexOf("\n");
    if(end > 0) s = s.Substring(0, end);
    brief_info_cut = new short_string_t(s);
    return brief_info_cut;
  }
}

/// <summary>
/// Two grid cells and a tag character. The parameterless constructor leaves everything zero for a
/// later init, which never touches first.
/// </summary>
public class pair_t {
  public int ix1, iy1, ix2, iy2;
  public char first;

  public pair_t() {}
  public pair_t(int x1, int y1, int x2, int y2, char f) { init(x1, y1, x2, y2); first = f; }

  public void init(int x1, int y1, int x2, int y2) {
    ix1 = x1; iy1 = y1;
    ix2 = x2; iy2 = y2;
  }
}

/*
 * Bootstraps the main menu component: Start picks a login path from the page URL, and do_Start
 * loads the model catalogue, textures, gradients and console variables and records the scene
 * objects that must survive level unloads. A stack of LS values with set_state, push_state and
 * pop_state drives which window show_wnd displays. Social network objects made by create_SN
 * refresh that survival list, so destroy_loaded_objects removes only what additive levels brought
 * in. The rest of the file covers editor-only tooling (nonloc strings, grid saving), hints,
 * purchase checks and preference saving through server_query.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

public partial class Loader : MonoBehaviour {

  static public Loader me = null;
  static public string get_version() { return "2.0.2w2"; }
  public const float FLAG_X = 64f;
  public const float FLAG_Y = 48f;
  public const float FLAG_WIDTH = 432f;
  public const float FLAG_HEIGHT = 317f;
  public bool is_unregistered() {return unregistered;}

  public const int ICON_WIDTH = 512;
  public const int ICON_HEIGHT = 412;
  public const int QUIZZ_VARIANTS = 6;

  /// <summary>
  /// Bit flags for model buttons; values are distinct powers of two, so they can be OR-ed together
  /// in one uint.
  /// </summary>
  public const uint MODEL_BTN_HIGHLIGHTED = 1u;
  public const uint MODEL_BTN_BOUNCING_ARROW = 2u;
  public const uint MODEL_BTN_DISABLED = 4u;

  private string game_fin_msg = String.Empty;
  private string reg_fail_msg = String.Empty;
  private string vk_order_msg = String.Empty;

  private UnityEngine.WWW www;
  private Material mat_desaturate;

  /// <summary>
  /// Returned by get_session; nothing in this file changes it from zero.
  /// </summary>
  private uint session = 0;

  private LS loader_state;
  public Stack<LS> LS_stack;
  public uint get_session()  {return session;}

  public Material get_mat_desaturate() { return mat_desaturate;}

  /// <summary>
  /// Reports download progress of the current WWW request; the type test is false when www is null,
  /// so callers get 0 before any request exists.
  /// </summary>
  public float get_www_progress() {
    if(www is WWW) return www.progress;
    return 0;
  }
  /// <summary>
  /// Texture coordinates for the flag image, assigned in do_Start; zero until do_Start runs.
  /// </summary>
  public Rect FLAG_TC;
  /// <summary>
  /// Debug tools are offered only while is_debug is set and curr_friend_id is negative, i.e. while
  /// the player is not viewing a friend.
  /// </summary>
  public bool can_debug() { return is_debug.get_bool() && curr_friend_id < 0; }
  public bool get_is_debug() { return is_debug.get_bool();}
  /// <summary>
  /// Checks run in order of precedence: orders of 1000 or more always pass, then the debug override
  /// (unless the caller passes enable_all_on = false), then lifetime access, then the per-order
  /// purchase list of whichever account acc_info returns, which is the friend's account while one
  /// is viewed.
  /// </summary>
  public bool is_purchased(int order, bool enable_all_on = true) {
    if(order >= 1000) return true; //tutorial model
    if(enable_all_on && debug_enable_all) return true;
    if(acc_info().is_lifetime_access()) return true;
    return acc_info().is_purchased(order);
  }
  public LS get_state() { return loader_state; }
  /// <summary>
  /// Re-entering the current state is a no-op unless force is true; force lets a caller redraw the
  /// same window with a new param through show_wnd.
  /// </summary>
  public void set_state(LS s, string param="", bool force=false) {
    if(loader_state == s && !force) return;
    loader_state = s;
    show_wnd(loader_state, param);
  }
  /// <summary>
  /// Saves the current state so pop_state can return to it; pushing the state already shown does
  /// nothing, so the stack never holds a self-return entry.
  /// </summary>
  public void push_state(LS s, string param="") {
    if(loader_state == s) return;
    LS_stack.Push(loader_state);
    set_state(s, param);
  }
  /// <summary>
  /// Stack.Pop throws InvalidOperationException on an empty stack, so each call must match an
  /// earlier push_state. The restored window is redrawn through set_state.
  /// </summary>
  public void pop_state() {
    var s = LS_stack.Pop();
    set_state(s);
  }
  /// <summary>
  /// Restores the previous state without calling show_wnd, for callers that rebuild the window
  /// themselves.
  /// </summary>
  public void pop_state_silent() {
    var s = LS_stack.Pop();
    loader_state = s;
  }
  /// <summary>
  /// Pops every entry into a second stack, which reverses the order, then pops that back so the
  /// original order is restored. Every occurrence of old_state is replaced, not just the first;
  /// e.g. stack [A,B,A] with A to C becomes [C,B,C].
  /// </summary>
  public void replace_state_in_stack(LS old_state, LS new_state) {
    var s2 = new Stack<LS>();
    while(LS_stack.Count > 0) {
      var s = LS_stack.Pop();
      if(s == old_state) s = new_state;
      s2.Push(s);
    }
    while(s2.Count > 0) LS_stack.Push(s2.Pop());
  }
  /// <summary>
  /// Uses the same double-reversal as replace_state_in_stack so the stack ends up unchanged; it
  /// does not stop at the first match, since every popped entry must be pushed back.
  /// </summary>
  public bool contain_state(LS state0) {
    bool found = false;
    Stack<LS> s2 = new Stack<LS>();
    while(LS_stack.Count > 0) {
      var state1 = LS_stack.Pop();
      if(state1 == state0) found = true;
      s2.Push(state1);
    }
    while(s2.Count > 0) LS_stack.Push(s2.Pop());
    return found;
  }
  private const int max_tutorial_stages = 16;
  public int tutorial_stage;
  public bool tutorial_stage_finished = false;
  /// <summary>
  /// Stages 0 through 15 count as tutorial; -1 or any value of 16 or more means the tutorial is off
  /// or finished.
  /// </summary>
  public bool is_tutorial() {
    return tutorial_stage >= 0 && tutorial_stage < max_tutorial_stages;
  }
  /// <summary>
  /// Of the tutorial stages, only 0 to 3 show the tutorial box.
  /// </summary>
  public bool need_to_show_tutorial_box() {
    if(tutorial_stage < 0) return false;
    if(tutorial_stage > 3) return false; //allow free play after disasm tutorial
    return true;
  }
  public int text_rect_tutorial_stage = -1;
  bool music_loaded = false;
  AssetBundle music_bundle = null;
  AudioClip music_clip = null;
  AudioSource music_source = null;
  AssetBundle g_bundle = null;
  public bool g_show_help = false;
  double shooting_start_time;

  int mi_curr_photo = 0;
  private string music_url = String.Empty;
  private int music_ver = 1;

  AssetBundle info_bundle = null;

  private string model_prefix = String.Empty;
  private string info_text = String.Empty;
  private string info_specs = String.Empty;
  private int mi_page = 1;
  List<photo_t> mi_photos = new List<photo_t>();
  List<photo_t> mi_photos_s = new List<photo_t>();
  Color mi_thumb_color = new Color(0.4f, 0.4f, 0.4f, 0.75f);

  private const int MIN_SCALE = 1;
  private const int MAX_SCALE = 4;
  /// <summary>
  /// Five zoom factors, each half of the previous one.
  /// </summary>
  float[] sg_scales = {1f, 0.5f, 0.25f, 0.125f, 0.0625f};

  Rect map_borders = new Rect(0, 0, -1, -1);
  Vector3 mouse_pos = Vector3.zero;
  Vector3 scroll_offset = new Vector3(0,0,0);
  bool scroll_started = false;
  float scroll_movement = 0f;
  /// <summary>
  /// Smoothing filter for scroll input, constructed with 5.
  /// </summary>
  ivy_filter2 scroll_filter = new ivy_filter2(5);
  Vector3 scroll_inertia = Vector3.zero;
  bool map_outside_screen = false;
  Vector3 scroll_offset0 = Vector3.zero;
  Vector3 scroll_center = Vector3.zero;
  public bool animating_sg_scale = false;
  float sg_scale_factor;
  ivy_anim_t focus_anim= new ivy_anim_t(8u);

  int spidergrid_scale0;
  int spidergrid_scale = 2;

  public int spidergrid_selected;
  public GUIStyle[] spidergrid_style_white;
  public GUIStyle[] spidergrid_style_black;

  string booster_label = String.Empty;
  string booster_format = String.Empty;
  string booster_buy = String.Empty;


  public const int friends_height = 95;

  // top-left buttons parameters.
  int top_buttons_x = 0;
  int top_buttons_y;

  LOGIN_STATE login_state = LOGIN_STATE.NOT_LOGGED;
  /// <summary>
  /// Filled in do_Start from the models list; Dictionary.Add there rejects a second line with the
  /// same model name by throwing.
  /// </summary>
  public Dictionary<string, info_t> infos;  // key = model name
  public List<category_t> categories;
  string g_featured_1 = "sw_schofield";
  string g_featured_2 = "beretta_cx4";
  System.Collections.Generic.Dictionary<String, Texture> flags;
  Dictionary<string, string> player_prefs;
  bool is_started = false;
  public Dictionary<string, shop_t> shop = new Dictionary<string, shop_t>();
  List<news_t> news = new List<news_t>();

  float booster_ratio = 2;
  BOOSTER_STATE booster_state = BOOSTER_STATE.UNKNOWN;

  Texture line_tex;
  Texture line_fin_tex;
  Texture line2_tex;
  Texture achiev_tex;
  Texture mini_btns_tex;
  Texture friends_arrow_tex;

  Texture2D userpic_dummy, userpic_dummy2;
  public Texture mirr_grad;

  public hud_img_array_t achiev_arr;
  public hud_img_array_t mini_btns_arr;
  public hud_img_array_t friends_arrow_arr;

  public hud_img_array_t manufact_arr;
  public hud_img_array_t arrow_arr;
  public hud_img_array_t misc_img_arr;

  public int friends_strip_offset = 0;
  const int num_rubricators = 11;
  hud_elem_t[] cat_rubricators = new hud_elem_t[num_rubricators];
  public int friends_strip_size;

  List<sg_link_handler_t> links;
  string[] hints;
  int last_hint = 0;
  int welcome_day;
  public Int32[] welcome_prizes;
  public Int32[] special_prize;

  cint_t quizz_limit;
  cint_t quizz_score;
  cint_t quizz_interval;
  int last_quizz = 0;
  string[] quizz_buttons = new string[QUIZZ_VARIANTS];
  int quizz_result = -1;
  int unlocked_order = -1;

  public gradient_t sg_gradient;
  public gradient_t sg_gradient2;
  public gradient_t cat_gradient;
  public gradient_t blue_gradient;
  public gradient_t green_gradient;
  public gradient_t yellow_gradient;

  int ignore_select_model_frame = 0;

  public acc_info_t friend_acc_info = null;
  public string friend_acc_name = null;
  public string friend_progress;
  public int friend_score;
  public int friend_points;
  public int friend_credits;

  public hud_img_array_t IA_flags;

  public hud_elem_t last_button;

  public loader_hud_renderer_1_t hud_renderer_1;
  public loader_hud_renderer_2_t hud_renderer_2;
  public loader_hud_renderer_3_t hud_renderer_3;
  public loader_shop_renderer_t shop_renderer;
  public loader_news_renderer_t news_renderer;

  public Loader_Notifier loader_notifier = new Loader_Notifier();

  public cvar_t cv_autofocus;
  public cvar_t cv_panel_color;
  public cvar_t cv_mini_color;
  public cvar_t cv_hover_color;
  public cvar_t cv_info_panel_color;

  string name_or_email = String.Empty;
  List<string> nonloc;

  public float hidden_price_coeff = 1f;

  /// <summary>
  /// Negative means the player's own account is shown; can_debug reads it that way.
  /// </summary>
  public int curr_friend_id = -1;
  public acc_info_t self_acc_info = new acc_info_t();
  List<score2_t> hiscores = new List<score2_t>();
  List<chart_t> charts = new List<chart_t>();

  SocialNetwork SN;

  public string g_additive_level = String.Empty;

  GameObject[] g_main_objs;

  Loader_Emulator Emulator;
  FAIL_REASON fail_reason = FAIL_REASON.NO_FAIL;
  int fail_code = 0;

  quizz_handler_t quizz_handler;
  int quizz_offset;

  int quizz_btn;
  List<info_t> quizz_tmp;
  int quizz_prize;
  int quizz_prize_0;
  float quizz_boosted;
  bool quizz_finished;
  cint_t is_debug = new cint_t(0);
  cint_t is_master = new cint_t(0);

  public bool special_mission_done;

  public info_t featured_info = null;
  Disasm.GAMEMODE g_desired_game_mode;

  float g_disasm_start_time;

  C.H locked_btn_id;
  int friends_need = 0;

  C.HISCORE_RANGE g_hiscore_range;
  C.RATING_GROUP g_rating_group;

  public int ach_info_index;
  bool debug_show_all = false;
  bool debug_enable_all = false;
  bool prefs_overriden = false;

  bool edit_mode= false;

  int booster_duration;

  private string new_version;

  string purchases_history = String.Empty;
  bool unregistered = false;

  string reg_name_str = String.Empty;
  string reg_email_str = String.Empty;
  string reg_pass_str = String.Empty;
  string reg_pass2_str = String.Empty;
  hud_elem_t reg_name_el;
  hud_elem_t reg_email_el;
  hud_elem_t reg_pass_el;
  hud_elem_t reg_pass_el2;

  bool reg_check = true;
  hud_elem_t reg_check_el;

  //---------settings-------------
  hud_elem_t sett_autofocus;
  hud_elem_t sett_playsounds;
  hud_elem_t sett_fullscreen;
  hud_elem_t sett_playmusic;
  string_list_handler_t sett_language;
  //------------------------------

  bool need_configure_friends = false;

  bool account_shown = false;

  int panel_w = 147;

  public Color label_menu_color = new Color(1f, 1f, 1f, .8f);
  public Color label_menu_color_h = new Color(1f, 0.8f, 0f, 1f);

  public hud_elem_t cat_highlighted = null;

  cat_list_handler_t cat_list_handler;
  photo_handler_t mi_photo_handler;

  info_t new_model_info = null;
  cstring_t finish_key = new cstring_t();

  string spp_name = String.Empty;
  string spp_val = String.Empty;

  public float time_to_login = 1f;

  /// <summary>
  /// "default" is listed ahead of the concrete language codes.
  /// </summary>
  string[] languages = { "default", "en", "ru" };
  string_list_handler_t cat_search_handler = null;
  int unlock_modes_price = 1;

  int shooting_range_y;

  int ach_click_count = 0;

  public int get_spidergrid_scale() { return spidergrid_scale; }
  /// <summary>
  /// Friend data takes precedence: while friend_acc_info is set, every lookup through acc_info,
  /// including is_purchased, sees the friend's account.
  /// </summary>
  public acc_info_t acc_info() { return friend_acc_info != null ? friend_acc_info : self_acc_info; }
  public string get_name_or_email() { return name_or_email; }
  public int get_acc_id() { return self_acc_info.id; }
  public Texture get_line_texture() { return line_tex; }
  public Texture get_line_fin_texture() { return line_fin_tex; }
  public Texture get_line2_texture() { return line2_tex; }
  public Texture2D get_userpic_dummy() { return userpic_dummy; }
  public Texture2D get_userpic_dummy2() { return userpic_dummy2; }
  public Vector2 get_scroll_offset() { return scroll_offset; }
  public Rect get_map_borders() { return map_borders; }
  public int get_num_hiscores() { return hiscores.Count; }
  public score2_t get_hiscore(int i) { return hiscores[i]; }
  public int get_num_charts() { return charts.Count; }
  public chart_t get_chart(int i) { return charts[i]; }

  //--------------------------------------------------------------------
  public void Start() {
    // Adds the TexCache component to this object.
    gameObject.AddComponent<TexCache>();
    Console.echo("$starting loader");
    Console.echo("Application.absoluteURL = " + Application.absoluteURL);
    Console.echo("Application.dataPath = " + Application.dataPath);
    if(Application.absoluteURL.IndexOf("kongregate") >= 0) {
      time_to_login = 999f;
      Console.echo("kongregate host detected. time_to_login raised to " + time_to_login);
      Console.echo("trying to init congregate..");
      // The injected script asks the page API to call back the GameObject named Loader at
      // OnKongregateAPILoaded, so both this object's name and that method name must stay as they
      // are.
      string js_emerg = "if(typeof(kongregateUnitySupport) != 'undefined'){   console.log ( 'kongregateUnitySupport found. executing initAPI()' );   kongregateUnitySupport.initAPI('Loader','OnKongregateAPILoaded');}else{   console.log ( 'kongregateUnitySupport not found' );};";
      Application.ExternalEval(js_emerg);
    }
    else if(Application.absoluteURL.IndexOf("_vk") > 0) {
      time_to_login = 999f;
      Console.echo("$trying to execute browser_init()..");
      // Calls the page's browser_init function with the version string; nothing in this file
      // awaits a reply.
      Application.ExternalCall("browser_init", get_version());
    }
    else if(Application.absoluteURL.IndexOf("_facebook") > 0) {
      time_to_login = 999f;
      Console.echo("$trying to initialize facebook..");
      // FB.Init calls fb_on_init_complete when ready, which starts the login path.
      FB.Init(fb_on_init_complete, fb_hide_unity);
    }
    // Editor-only: reads the list of non-localized strings that nonloc_save writes.
    if(Application.isEditor) {
      nonloc = new List<string>();
      TextAsset res = (TextAsset)Resources.Load("nonloc", typeof(TextAsset));
      if(res != null) {
        string[] lines = res.text.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
        foreach(string _line in lines) {
          // Each line looks like "text" = "", padded. Trimming quotes from both ends of  "abc"   =
          // ""  leaves  abc"   =  ; the quote is at 3 and '=' at 7, so pos is 3 and the key
          // becomes abc.
          string line = _line.Trim(new char[]{'"'});
          int pos = Math.Min(line.IndexOf('"'), line.IndexOf('='));
          if(pos > 0) line = line.Substring(0, pos);
          if(!nonloc.Contains(line)) nonloc.Add(line);
        }
      }
    }
  }

  /// <summary>
  /// Page callback named in the script from Start; params_str is passed unchanged to SN_Kong.init.
  /// </summary>
  public void OnKongregateAPILoaded(string params_str) {
    Console.echo("$OnKongregateAPILoaded ( " + params_str + " ) ==========================================");
    var go = create_SN();
    SN = go.AddComponent<SN_Kong>();
    SN.init(params_str);
  }

  //-----------------------------------------------------------------
  void fb_on_init_complete() {
    Console.echo("$fb_on_init_complete !!!! time_to_login = " + time_to_login);
    fb_execute_login();
  }
  void fb_hide_unity(bool is_game_shown) {
    Console.echo("fb_hide_unity ( " + is_game_shown + " )");
  }
  /// <summary>
  /// Creating the SN object before taking the snapshot puts it into g_main_objs, so
  /// destroy_loaded_objects will not remove the social network object.
  /// </summary>
  GameObject create_SN() {
    var sn_go = new GameObject("SN");
    g_main_objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
    return sn_go;
  }
  //-----------------------------------------------------------------
  void fb_auth_callback(FBResult res) {
    Console.echo("$fb_auth_callback ( )");
    Console.echo("user id: " + FB.UserId);
    Console.echo("access token received: " + !String.IsNullOrEmpty(FB.AccessToken));

    if(FB.UserId != String.Empty && FB.AccessToken != String.Empty) {
      Console.echo("facebook found !!!!");
      var sn_go = create_SN();
      SN = sn_go.AddComponent<SN_Facebook>();
      SN.init(FB.UserId + "|" + FB.AccessToken);
    }
  }
  //-----------------------------------------------------------------
  void fb_execute_login() {
    Console.echo("$fb_execute_login()");
    if(FB.IsLoggedIn) {
      Console.echo("user already logged in");
      fb_auth_callback(null);
    }
    else {
      Console.echo("executing FB.Login()");
      FB.Login(String.Empty, fb_auth_callback);
    }
  }

  //-----------------------------------------------------------------
  string nonloc_file_name() {
    return Application.dataPath + "/resources/nonloc.txt";
  }
  /// <summary>
  /// Keys are lowered before the duplicate check, so different casings of a string collapse into
  /// one entry. nonloc is created only in the editor by Start.
  /// </summary>
  public void nonloc_add(string str, bool save) {
    str = str.ToLower();
    if(nonloc.Contains(str)) return;
    nonloc.Add(str);
    if(save == true) {
      nonloc_save();
    }
  }
  /// <summary>
  /// Sorts, then pads each quoted key to the longest key length plus 2 so the = signs line up. E.g.
  /// longest "hello" (5) gives width 7; "hi" becomes "hi" plus 3 spaces, then = "". Start's reader
  /// parses exactly this layout.
  /// </summary>
  public void nonloc_save() {
    nonloc.Sort();
    int max_str_len = 0;
    foreach(string s in nonloc) M.set_max(ref max_str_len, s.Length);
    max_str_len += 2;
    using (StreamWriter sw = new StreamWriter(nonloc_file_name(), false)) {
      foreach(string s in nonloc) {
        string s2 = "\"" + s + "\"";
        while(s2.Length < max_str_len) s2 += " ";
        sw.WriteLine(s2 + " = \"\"");
      }
    }
  }
  //-----------------------------------------------------------------
  public string get_client() {
    // Empty string means no social network client was created.
    return SN != null ? SN.id : String.Empty;
  }
  /// <summary>
  /// Login entry for the remaining host; the param string goes straight to SN_VK.init.
  /// </summary>
  public void client_login(string param) {
    var sn_go = create_SN();
    SN = sn_go.AddComponent<SN_VK>();
    SN.init(param);
  }

  public void query_GET_FRIENDS(int silent) {
    server_query(C.SERVER_QUERY.GET_FRIENDS, new string[]{"cargo"}, new string[]{silent.ToString()});
  }
  //-----------------------------------------------------------------
  public void open_url(string url) {
    if(SN != null) {
      Console.me.set_fullscreen(false);
      SN.open_url(url);
    }
    else {
      Application.OpenURL(url);
    }
  }
  //-----------------------------------------------------------------
  category_t find_category(string name, bool create_if_absent) {
    foreach(var item in categories) {
      if(item.name == name) return item;
    }
    if(create_if_absent == false) return null;
    var c = new category_t(name);
    categories.Add(c);
    return c;
  }
  //-----------------------------------------------------------------
  public void do_Start() {
    Emulator = new Loader_Emulator();
    // Each cvar gets a default value used when none is stored: autofocus on, plus four ARGB
    // colors.
    cv_autofocus = Console.get_cvar("autofocus", CVAR_TYPE.INT, "1");
    cv_panel_color = Console.get_cvar("panel_color", CVAR_TYPE.COLOR, "0xb0000000");
    cv_info_panel_color = Console.get_cvar("info_panel_color", CVAR_TYPE.COLOR, "0xffb0b0b0");
    cv_hover_color = Console.get_cvar("hover_color", CVAR_TYPE.COLOR, "0xff00a0ff");
    cv_mini_color = Console.get_cvar("mini_color", CVAR_TYPE.COLOR, "0x80ffffff");

    hud_renderer_1 = new loader_hud_renderer_1_t();
    hud_renderer_2 = new loader_hud_renderer_2_t();
    hud_renderer_3 = new loader_hud_renderer_3_t();
    shop_renderer = new loader_shop_renderer_t();
    news_renderer = new loader_news_renderer_t();
    LS_stack = new Stack<LS>();
    Application.runInBackground = true;
    FLAG_TC = new Rect(0f, 0.38085938f, 0.84375f, 0.6191406f);
    me = this;
    renderer.enabled = false;
    spidergrid_selected = -1;

    player_prefs = new Dictionary<string, string>();
    infos = new Dictionary<string, info_t>();
    categories = new List<category_t>();
    flags = new Dictionary<string, Texture>();
    links = new List<sg_link_handler_t>();

    TextAsset res_models = (TextAsset)Resources.Load("spidermenu/models", typeof(TextAsset));
    // Each line of spidermenu/models holds a model name and a second token, separated by spaces or
    // tabs. Blank lines, lines starting with //, lines with fewer than two tokens and models
    // without a spidermenu/infos asset are skipped with a log message instead of stopping the
    // load.
    string[] lines = res_models.text.Split(new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
    foreach(var line in lines) {
      var parms = line.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
      if(parms == null || parms.Length == 0 || parms[0].IndexOf("//") == 0) continue;
      if(parms.Length < 2) {
        Console.echo("*** invalid model line: " + line);
        continue;
      }
      TextAsset ta = (TextAsset)Resources.Load("spidermenu/infos/" + parms[0], typeof(TextAsset));
      if(ta == null) {
        Console.echo("*** info not found: " + parms[0]);
        continue;
      }
      var info = new info_t(parms[0], parms[1], ta);
      info.load();
      infos.Add(parms[0], info);
      // Categories are created on first use, so their order in categories follows the first
      // appearance of each category in the models file.
      var cat = find_category(info.cat_name, true);
      info.cat = cat;
      cat.add(info);
    }

    // A missing texture is only logged; loading continues with a null field.
    line_tex = (Texture)Resources.Load("spidermenu/line", typeof(Texture));
    if(line_tex == null) Debug.LogError("*** line texture not found");

    line_fin_tex = (Texture)Resources.Load("spidermenu/line_fin", typeof(Texture));
    if(line_fin_tex == null) Debug.LogError("*** line_fin texture not found");

    line2_tex = (Texture)Resources.Load("spidermenu/line2", typeof(Texture));
    if(line2_tex == null) Debug.LogError("*** line2 texture not found");

    achiev_tex = (Texture)Resources.Load("spidermenu/achievements", typeof(Texture));
    if(achiev_tex == null) Debug.LogError("*** achiev_tex texture not found");

    mini_btns_tex = (Texture)Resources.Load("spidermenu/mini_btns", typeof(Texture));
    if(mini_btns_tex == null) Debug.LogError("*** mini_btns_tex texture not found");

    friends_arrow_tex = (Texture)Resources.Load("spidermenu/friends_arrow", typeof(Texture));
    if(friends_arrow_tex == null) Debug.LogError("*** friends_arrow_tex texture not found");


    userpic_dummy = (Texture2D)Resources.Load("spidermenu/userpic", typeof(Texture2D));
    if(userpic_dummy == null) Debug.LogError("*** userpic_dummy texture not found");

    userpic_dummy2 = (Texture2D)Resources.Load("spidermenu/userpic2", typeof(Texture2D));
    if(userpic_dummy2 == null) Debug.LogError("*** userpic_dummy2 texture not found");

    mirr_grad = (Texture2D)Resources.Load("spidermenu/mirr_grad", typeof(Texture2D));

    achiev_arr = new hud_img_array_t(achiev_tex, 35, 35);
    mini_btns_arr = new hud_img_array_t(mini_btns_tex, 20, 20);
    // The numbers appear to be cell width and height for slicing the texture into frames.
    friends_arrow_arr = new hud_img_array_t(friends_arrow_tex, 16, 64);
    manufact_arr = new hud_img_array_t("spidermenu/manufacts", 45, 45);

    arrow_arr = new hud_img_array_t(Resources.Load("spidermenu/arrow", typeof(Texture))
      as Texture, new Rect[] {new Rect(0, 0, 38, 32)}, true);

    Rect[] mia = {new Rect(0, 0, 18, 21), new Rect(19, 0, 20, 20)};

    misc_img_arr = new hud_img_array_t(Resources.Load("spidermenu/misc", typeof(Texture))
      as Texture, mia, true);

    // Needs the shader Noble/Desaturated to be findable at runtime.
    mat_desaturate = new Material(Shader.Find("Noble/Desaturated"));
    sg_gradient = new gradient_t();
    Color c1 = new Color(1f, 0.5f, 0.25f, 1);
    // Each gradient starts from two end entries, the base color and a quarter-intensity copy; two
    // entries are added at 50 and 75 and then moved to 25 and 60.
    sg_gradient.add_entry(100f, c1*0.25f);
    sg_gradient.add_entry(0f, c1);
    sg_gradient.move_entry(sg_gradient.add_entry(50f), 25f);
    sg_gradient.move_entry(sg_gradient.add_entry(75f), 60f);

    sg_gradient2 = new gradient_t();
    Color c2 = new Color(0.7f, 0.7f, 0.7f, 1f);
    sg_gradient2.add_entry(100f, c2*0.25f);
    sg_gradient2.add_entry(0f, c2);
    sg_gradient2.move_entry(sg_gradient2.add_entry(50f), 25f);
    sg_gradient2.move_entry(sg_gradient2.add_entry(75f), 60f);

    cat_gradient = new gradient_t();
    cat_gradient.vertical_by_default = false;
    c1 = new Color(0f, 0f, 0.75f, 1f);
    cat_gradient.add_entry(100f, c1*0.25f);
    cat_gradient.add_entry(0f, c1);
    cat_gradient.move_entry(cat_gradient.add_entry(50f), 40f);
    cat_gradient.move_entry(cat_gradient.add_entry(75f), 60f);
    // Unlike sg_gradient and sg_gradient2, this one is horizontal and then inverted.
    cat_gradient.invert();

    float hi = 0.4f;
    float lo = 0.2f;
    float med = 0.3f;
    // Each two-color gradient pairs a bright tint with a darker shade of the same hue.
    blue_gradient = new gradient_t(	new Color(hi, hi, 1f, 1f),	new Color(lo, lo, med, 1f));
    green_gradient = new gradient_t(	new Color(hi, 1f, hi, 1f),	new Color(lo, med, lo, 1f));
    yellow_gradient = new gradient_t(	new Color(1f, 1f, hi, 1f),	new Color(med, med, lo, 1f));

    IA_flags = new hud_img_array_t("flags");
    IA_flags.parse_tai(null);

    // Snapshot of every GameObject existing at this point; destroy_loaded_objects keeps exactly
    // these and removes anything added later.
    g_main_objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
    load_hints();
  }
  /// <summary>
  /// Reads hint1, hint2, ... until the first missing key, so numbering gaps cut the list short. The
  /// random offset on last_hint varies the first hint shown; with no hints, hints is null.
  /// </summary>
  public void load_hints() {
    bool found;
    var hint_list = new List<string>();
    for(int i = 1;;i++) {
      string str = HUD.me.get_string_ex("hint" + i, out found);
      if(found == false) break;
      hint_list.Add(str);
    }
    if(hint_list.Count > 0) {
      hints = hint_list.ToArray();
      last_hint += M.me.rand() % hints.Length;
    }
    else hints = null;
  }

  /// <summary>
  /// The arrow sits 40 px left of x and swings up to 15 px further left; |sin(6t)| repeats every
  /// pi/6 s, about 0.52 s. y - 16 centers the 32-px-tall arrow frame on y.
  /// </summary>
  public void draw_bouncing_arrow(float x, float y) {
    arrow_arr.draw(x - 40f - 15f*Mathf.Abs(Mathf.Sin(M.get_time() * 6f)), y - 16f, 0);
  }

  //-----------------------------------------------------------------
  public void destroy_loaded_objects() {
    List<GameObject> to_destroy = new List<GameObject>();
    {
      GameObject[] all_objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
      foreach(GameObject go in all_objs) {
        if(Array.IndexOf(g_main_objs, go) >= 0) continue;
        to_destroy.Add(go);
      }
    }
    GameObject[] arr = to_destroy.ToArray();
    for(int i=0; i<arr.Length; i++) Destroy(arr[i]);
  }
  /// <summary>
  /// Undoes an additive level load: clears the level name, removes every object not in the
  /// snapshot, drops the top entry of the state stack and cancels the disassembly with false.
  /// </summary>
  public void unload_additive() {
    if(g_additive_level == String.Empty) {
      Console.echo("*** no additive levels loaded");
      return;
    }
    Console.echo("unloading level " + g_additive_level);
    g_additive_level = String.Empty;
    destroy_loaded_objects();
    LS_stack.Pop();
    cancel_disasm(false);
  }
  public void reset_player_settings() {
    cv_autofocus.set_value("1");
    HUD.me.cv_playsounds.set_value("1");
  }
  /// <summary>
  /// Writing into the project's resources folder is possible only in the editor; elsewhere the call
  /// just logs.
  /// </summary>
  private void save_grid_text_to_file(string grid_text) {
    if( !Application.isEditor ) {
      Console.echo("*** can't save in webplayer");
      return;
    }
    string file_name = Application.dataPath + "/resources/spidermenu/grid.txt";
    using (StreamWriter sw = new StreamWriter(file_name)) {
      sw.Write(grid_text);
      Console.echo("  file saved: " + file_name);
    }
  }
  /// <summary>
  /// Writes one line per model: reg_order, cell_x, cell_y, then comma-separated link ids with
  /// negative ids left out. E.g. order 3 at cell (2,5) with links [7,9] gives "3 2 5 7,9".
  /// </summary>
  public void save_grid2() {
    StringBuilder total = new StringBuilder();
    foreach(KeyValuePair<string, info_t> kvp in infos) {
      StringBuilder sb = new StringBuilder();
      info_t info = kvp.Value;
      sb.Append(info.reg_order + " ");
      sb.Append(info.cell_x + " " + info.cell_y + " ");
      for(int i=0; i<info.links.Count; i++) {
        if(info.links[i] < 0) continue;
        sb.Append(info.links[i].ToString());
        if(i < info.links.Count - 1) sb.Append(",");
      }
      string line = sb.ToString();
      sb = null;
      total.Append(line);
      total.Append('\n');
    }
    // The editor writes the text to spidermenu/grid.txt; players store it as the "grid" preference
    // on the server.
    if(Application.isEditor) save_grid_text_to_file(total.ToString());
    else save_player_pref("grid", total.ToString());
  }
  /// <summary>
  /// Does nothing while preferences are overridden. The last key and value are kept in spp_name and
  /// spp_val, then sent to the server with the PREF query.
  /// </summary>
  public void save_player_pref(string name, string val) {
    if(prefs_overriden) return;
    spp_name = name;
    spp_val = val;
    server_query(C.SERVER_QUERY.PREF,
      new string[]{"key", "value"},
      new string[]{name, val}
    );
  }
}

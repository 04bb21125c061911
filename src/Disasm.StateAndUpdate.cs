/*
 * Sets up and drives one interactive model-viewing scene for disassembly, assembly, demo, operate
 * and game modes. Start runs once and builds all per-scene state: materials, SuperMesh components,
 * sequences, the root mesh, localized aliases and colliders. Each update then goes through
 * do_Update, which does nothing until is_started is set. On its first pass it picks a script from
 * g_forced_game_mode and chooses the starting game state. After that it routes keys through the
 * mode's key map, eases the camera orbit, and advances timers, demo auto-play and operate-mode
 * firing. It finally refreshes the highlight and x-ray shader values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public partial class Disasm : BasicGame
{
  private int g_disasm_version = 27;

  public TextAsset a_detachables;
  public TextAsset a_scaled;
  public TextAsset a_config;
  public TextAsset a_edges;
  public TextAsset a_sequences;
  public List<Texture> a_textures = new List<Texture>();
  public TextAsset a_script;
  public TextAsset a_script_demo;
  public TextAsset a_script_disasm;
  public TextAsset a_script_asm;
  public TextAsset a_script_game;
  public TextAsset a_script_operate;
  public TextAsset a_script_field_strip;
  public Texture a_icons;

  cvar_t cv_autofocus;
  
  private const uint MARK_FIRE_SINGLE = 0x00000001;
  private const uint MARK_FIRE_AUTO = 0x00000002;
  private const uint MARK_FIRE_BURST = 0x00000004;
  private const uint MARK_UNLOAD = 0x00000008;
  private const uint MARK_FIRE_ALL = 0x00000010;
  private const uint MARK_RELOAD = 0x00000020;
  private const uint MARK_SHUFFLE = 0x00000040;
  private const uint MARK_COCK = 0x00000080;
  
  public static Disasm me = null;

  public GAMEMODE g_mode = GAMEMODE.ASSEMBLY;
  
  GameObject chain_mesh = null;
  GameObject curr_mesh = null;
  GameObject curr_animated_mesh = null;
  SuperMesh cylinder_mesh = null;
  String model_name;
  public String model_name_full;
  int curr_anim_direction = 1;
  int g_last_frame = 0;
  int num_cut_away = 0;
  bool mark_fire_single = false;
  bool mark_fire_auto = false;
  bool mark_fire_burst = false;
  bool mark_unload = false;
  bool mark_reload = false;
  bool mark_shuffle = false;
  bool mark_cock = false;
  bool mark_fire_all = false;
  bool can_activate_current = false;
  bool casual_mode = false;
  bool g_force_disassembly = false;
  bool g_force_revert = false;
  bool first_time = true;
  bool lbutton_down = false;

  cint_t num_hints = new cint_t(0);
  cint_t num_misses = new cint_t(0);
  cint_t total_parts = new cint_t(0);
  cint_t parts_left = new cint_t(0);

  int burst_phase = 0;
  float DA_frame;
  uint flags = 0;
  uint flags2 = 0;
  public ModelSeq seq = null;
  uint state_flags = 0;

  List<MeshInfo> highligted_meshes = new List<MeshInfo>();

  List<MeshInfo> history = new List<MeshInfo>();
  uint detach_frame = 0;

  public List<SuperMesh> wireframed_meshes = new List<SuperMesh>();

  public Material mat_xray, mat_xray_selected, mat_oper_hint, mat_oper_act, mat_empty;
  int xray_max_level = 0;

  public int g_num_arr_icons = 0;
  public int g_current_arr = -1;
  public int saved_arr = -0;

  private uint[] custom_array_flags = new uint[C.MAX_CUSTOM_ANIMS];

  cyl_params_t cyl = new cyl_params_t();

  float demo_timer = 0;
  float orbit_speed = 0;
  float fire_delay = 0;

  cfloat_t disasm_time = new cfloat_t(0);
  cfloat_t asm_time = new cfloat_t(0);
  cfloat_t total_time = new cfloat_t(0);

  float mag_anim_fps;
  /// <summary>
  /// -1 is the value held until a custom magazine, barrel or plate is chosen.
  /// </summary>
  int custom_mag_index = -1, custom_barrel_index = -1, custom_plate_index = -1;
  MeshRenderer bullets_mesh;
  MeshRenderer mag_assembly_mesh;

  int burst_fires = 0;
  int last_frame = 0;
  int num_bullets = 0;
  int xray_level = 0;
  int game_score = 0;
  bool fire_pressed = false;

  bool g_inside_do_fire_executing_frame_ops = false;
  
  String g_mode_str = String.Empty;
  
  ivy_frame_anim_t fire_fa = null;

  float start_time = 0;

  public bool is_casual_mode()
  {
    return casual_mode;
  }

  bool g_hl_anim_enabled = true;
  
  public int get_first_frame_offset()
  {
    return seq.first_frame_offset;
  }

  private C.HISCORE_RANGE g_hiscore_range = C.HISCORE_RANGE.PER_DISASM_MODE;
  private C.HISCORE_PLATFORM g_hiscore_platf = C.HISCORE_PLATFORM.LOCAL;
  List<score_t> hiscores = new List<score_t>();
  public hud_img_array_t IA_flags;
  
  String g_player_name = String.Empty;

  float _hl_factor = 1f;
  float _t = 0;
  int _hl_frame = 0;
  
  /// <summary>
  /// Raises xray_max_level to n through M.set_max, so repeated calls keep the largest value passed.
  /// </summary>
  public void set_max_xray_level(int n)
  {
    M.set_max(ref xray_max_level, n);
  }
  
  public int get_num_hiscores()
  {
    return hiscores.Count;
  }
  
  public score_t get_hiscore(int n)
  {
    return hiscores[n];
  }
  
  public int get_mag_index()
  {
    return custom_mag_index;
  }
  
  public bool is_state_flag(uint f)
  {
    return (state_flags & f) != 0;
  }
  
  public bool is_flag2(uint f)
  {
    return (flags2 & f) != 0;
  }
  
  public uint get_detach_frame()
  {
    return detach_frame;
  }
  
  public bool is_xray_enabled()
  {
    return (state_flags & (uint)XRAY_LEVEL.LEVEL_1) != 0;
  }
  
  /// <summary>
  /// Keeps the highest frame number reported so far; lower or equal frames leave it unchanged, and
  /// m is not read.
  /// </summary>
  public void update_last_frame(int f, MeshInfo m)
  {
    if (g_last_frame < f)
    {
      g_last_frame = f;
    }
  }
  
  public bool is_unload_anim_playing()
  {
      return (Disasm.me.flags & C.GAME_FLAG_BLOCK_HUD) != 0;
  }

  /// <summary>
  /// True only when a Loader exists and its additive level name is empty.
  /// </summary>
  public static bool is_loader()
  {
    return Loader.me != null && Loader.me.g_additive_level == String.Empty;
  }
  
  public static bool is_tutorial()
  {
    return Loader.me != null && Loader.me.is_tutorial();
  }
  
  /// <summary>
  /// Returns 999 when there is no Loader, which compares as a very late stage.
  /// </summary>
  public static int tutorial_stage()
  {
    if (Loader.me == null)
      return 999;

    return Loader.me.tutorial_stage;
  }
  
  public static bool need_to_show_tutorial_box()
  {
    if (Loader.me == null)
      return false;
    
    return Loader.me.need_to_show_tutorial_box();
  }

  /// <summary>
  /// Pulsing highlight strength in the range 0 to 0.7, from (sin(_t * speed) + 1) * 0.35. It is
  /// recomputed at most once per M.get_frame value, so several callers in one frame share a value
  /// and _t advances only once. When the animation is disabled, the last value is held. Operate
  /// mode pulses at half the speed of the other modes (3 instead of 6).
  /// </summary>
  public float _get_hl_factor()
  {
    if (!g_hl_anim_enabled)
      return _hl_factor;

    int frame = M.get_frame();
    if (_hl_frame == frame)
      return _hl_factor;

    _hl_frame = frame;
    _t += M.delta_time();
    float speed = g_mode == GAMEMODE.OPERATE ? 3 : 6;
    _hl_factor = (Mathf.Sin(_t * speed) + 1f) * 0.35f;
    return _hl_factor;
  }

  /// <summary>
  /// The notifier is created on first use; Start calls this before registering console commands
  /// with it.
  /// </summary>
  public Notifier get_notifier()
  {
    if (notifier == null)
      notifier = new Disasm_Notifier();
    return notifier;
  }

  private bool check_debug(bool verbose = true)
  {
    if (Loader.me == null || !Loader.me.get_is_debug())
    {
      if (verbose)
        Console.echo("*** debug privelegies required");
      return false;
    }
    return true;
  }

  /// <summary>
  /// Numbering counts only the meshes that pass the mode filter. Only ALL mode marks detached
  /// meshes in its output.
  /// </summary>
  private void dump_meshes(DUMP_MODE mode)
  {
    if (!check_debug())
      return;
    
		Console.echo("Dumping meshes: " + mode);
    int i = 0;
    foreach (MeshInfo mi in gcic_MeshInfos)
    {
      if (mode == DUMP_MODE.ATTACHED && (mi.h_flags & (uint)MESH_INFO_FLAGS.DETACHED) != 0)
        continue;
      if (mode == DUMP_MODE.DETACHED && (mi.h_flags & (uint)MESH_INFO_FLAGS.DETACHED) == 0)
        continue;
      i++;
      if (mode == DUMP_MODE.ALL)
        Console.echo("" + i + "  " + mi.name + ((mi.h_flags & (uint)MESH_INFO_FLAGS.DETACHED) != 0 ? "  detached" : String.Empty));
      else
        Console.echo("" + i + "  " + mi.name);
      
    }
  }

  /// <summary>
  /// Runs over every MeshInfo, storing each alias with its first letter uppercased. In the editor,
  /// aliases without a translation are added to the Loader's non-localized list, and the list is
  /// saved once at the end. Start calls this only when Loader.me exists, which the editor branch
  /// relies on.
  /// </summary>
  public void localize_aliases()
  {
    foreach (MeshInfo mi in gcic_MeshInfos)
    {
      bool is_localized = false;
      mi.alias_localized = M.uppercase_sentension(alias_localized_ex(mi, out is_localized));
      // for Loader special handling
      if (Application.isEditor && is_localized == false)
      {
        Loader.me.nonloc_add(mi.alias, true);
      }
    }
    if (Application.isEditor)
      Loader.me.nonloc_save();
  }

  public disasm_hud_renderer_1_t disasm_hud_renderer_1;
  bool is_started = false;

  /// <summary>
  /// The order matters here. SuperMesh components are added to every renderer before
  /// gcic_SuperMeshes is gathered, so the new components are included. Sequences are loaded before
  /// seq is read for textures and the root name.
  /// </summary>
  void Start()
  {    
    Console.echo("starting disasm");
    Console.echo("loadedLevel = " + Application.loadedLevel);
    Console.echo("loadedLevelName = " + Application.loadedLevelName);
    disasm_hud_renderer_1 = new disasm_hud_renderer_1_t();
    cv_autofocus = Console.get_cvar("autofocus", CVAR_TYPE.INT, "1");
    is_started = false;

    get_notifier();

    float tmark = Time.realtimeSinceStartup;

    me = this;
    Start_BasicGame();
    g_mode = GAMEMODE.MENU;

    // init
    mat_xray = new Material(Shader.Find("XRay"));
    mat_empty = new Material(Shader.Find("Empty"));
    mat_xray_selected = new Material(Shader.Find("XRay_Selected"));

    // The name is cut at the first "_hd" found past index 0, so "rifle_hd" becomes "rifle", while
    // a name starting with "_hd" is kept whole.
    model_name = name;
    int n = model_name.IndexOf("_hd");
    if (n > 0)
      model_name = model_name.Substring(0, n);

    animation.Stop();

    gcic_SuperMeshes = null;

    // load all necessary configs
    load_config();
    
    // find meshes in hierarchy and init their states
    gcic_MeshInfos = GetComponentsInChildren<MeshInfo>();

    foreach (MeshRenderer mr in gcic_MeshRenderer)
    {
      var mesh = mr.GetComponent<SuperMesh>();
      if (mesh == null)
        mesh = mr.gameObject.AddComponent<SuperMesh>();
      mesh.SuperMesh_init();
      if (M.is_virtual_name(mesh.name))
        mesh.set_sm_flag(C.MESH_VIRTUAL, true);
      if (M.is_arrow_name(mesh.name))
      { // arrows are disabled by default
        mesh.set_sm_flag((uint)MESH_INFO_FLAGS.DISABLED, true);      
      }
      // Only names ending in "_cut" and longer than four characters count as cutaway parts, so
      // "gear_cut" counts and a bare "_cut" does not.
      if (mesh.name.Length > 4 && mesh.name.LastIndexOf("_cut") == mesh.name.Length - 4)
      {
        mesh.set_sm_flag((uint)MESH_INFO_FLAGS.GAME_CUTAWAY, true);      
        num_cut_away++;
      }
    }

    gcic_SuperMeshes = GetComponentsInChildren<SuperMesh>();

    load_sequences();

    // only loader is allowed to load specs
    // spec textures are separate files
    // find spec for single texture
    if (is_loader() && g_forced_game_mode == GAMEMODE.OPERATE)
    foreach (frame_op_t op in seq.frame_ops)
    {
      if (op.op != C.FRAME_OP.TOGGLE_TEXTURE)
        continue;
      if (op.param.IndexOf("_spec") > 0)
        continue;
      var names = op.param.Split('+');
      op.tex_array = new Texture[names.Length];
      for (int i = 0; i < names.Length; ++i)
        op.tex_array[i] = (Texture)Loader.me.Load(names[i], String.Empty, typeof(Texture), true);
    }
    
    // find root mesh
    root = find_mesh_by_short_name(seq.info_root);
    // Fallback root choice: the renderer with the most MeshRenderers under it, counting itself.
    // Because the comparison is strict, the first renderer reaching the maximum wins a tie.
    if (root == null)
    {
      Debug.LogWarning("Root mesh not found: " + seq.info_root + ". Looking for root...");
      MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
      int max_depth = 0;
      foreach (MeshRenderer mr in mrs)
      {
        MeshRenderer[] all_children = mr.GetComponentsInChildren<MeshRenderer>();
        if (all_children.Length > max_depth)
        {
          max_depth = all_children.Length;
          root = mr;
        }
      }
      Debug.Log("  mesh detected as root: " + root.name);
    }

    foreach (MeshInfo mi in gcic_MeshInfos)
      mi.post_init();
    
    if (Loader.me != null)
    {
      localize_aliases();
    }
    create_colliders();

    // start_time adds up real time spent in Start and in the first update pass.
    start_time += Time.realtimeSinceStartup - tmark;

    if (!is_loader())
    {
      IA_flags = new hud_img_array_t("flags");
      IA_flags.parse_tai(null);
    }

    Console.register_cmd("disasm:anims", notifier, C.CC.DISASM_ANIMS);
    Console.register_cmd("disasm:state", notifier, C.CC.DISASM_STATE);
    Console.register_cmd("disasm:scaled", notifier, C.CC.DISASM_SCALED);
    Console.register_cmd("disasm:hint", notifier, C.CC.DISASM_HINT);
    Console.register_cmd("disasm:dump_all", notifier, C.CC.DISASM_DUMP_ALL);
    Console.register_cmd("disasm:dump_attached", notifier, C.CC.DISASM_DUMP_ATTACHED);
    Console.register_cmd("disasm:dump_detached", notifier, C.CC.DISASM_DUMP_DETACHED);

    is_started = true;
  }
  
  /// <summary>
  /// Looks up the model-qualified key "model.alias" first, then the bare alias. is_localized
  /// reports the result of whichever lookup ran last.
  /// </summary>
  public string alias_localized_ex(MeshInfo mi, out bool is_localized)
  {
    string alias = HUD.me.get_string_ex(model_name + "." + mi.alias, out is_localized);
    if (is_localized)
      return alias;
    alias = HUD.me.get_string_ex(mi.alias, out is_localized);
    return alias;
  }
  
  public bool is_navigation_enabled()
  {
    return GS == GAME_STATE.RUNNING || GS == GAME_STATE.RUNNING_ASM;
  }

  /// <summary>
  /// Every active slowdown level multiplies in, so with all three set dt is scaled by 0.25 * 0.1 *
  /// 0.02 = 0.0005. For example, 0.02 with only level 1 gives 0.005.
  /// </summary>
  public float delta_time_w_slowdown()
  {
    float dt = M.delta_time();
    if ((state_flags & (uint)SLOWDOWN_LEVEL.LEVEL_1) != 0)
      dt *= 0.25f;
    if ((state_flags & (uint)SLOWDOWN_LEVEL.LEVEL_2) != 0)
      dt *= 0.1f;
    if ((state_flags & (uint)SLOWDOWN_LEVEL.LEVEL_3) != 0)
      dt *= 0.02f;
    return dt;
  }
  
  public Dictionary<KeyCode, C.H> asmdisasm_key_map = new Dictionary<KeyCode, C.H>()
  {
    {KeyCode.P, C.H.BTN_PAUSE},
    {KeyCode.F, C.H.BTN_FOCUS},
    {KeyCode.X, C.H.BTN_XRAY},
    {KeyCode.Backspace, C.H.BTN_BACK},
    {KeyCode.D, C.H.BTN_DEPENDSON},
    {KeyCode.L, C.H.BTN_LABELS},
    {KeyCode.H, C.H.BTN_HINT},
    {KeyCode.M, C.H.BTN_MULTIHINT},
    {KeyCode.A, C.H.BTN_ACTIVATE},
    {KeyCode.Escape, C.H.BTN_CLEAR},
  };
  
  public Dictionary<KeyCode, C.H> demo_key_map = new Dictionary<KeyCode, C.H>()
  {
    {KeyCode.P, C.H.BTN_PAUSE},
    {KeyCode.F, C.H.BTN_FOCUS},
    {KeyCode.X, C.H.BTN_XRAY},
    {KeyCode.M, C.H.BTN_MULTIHINT},
    {KeyCode.L, C.H.BTN_LABELS},
  };
  
  public Dictionary<KeyCode, C.H> game_key_map = new Dictionary<KeyCode, C.H>()
  {
    {KeyCode.P, C.H.BTN_PAUSE},
    {KeyCode.F, C.H.BTN_FOCUS},
    {KeyCode.H, C.H.BTN_HINT},
    {KeyCode.A, C.H.BTN_ACTIVATE},
    {KeyCode.Escape, C.H.BTN_CLEAR},
  };
  
  public Dictionary<KeyCode, C.H> operate_key_map = new Dictionary<KeyCode, C.H>()
  {
    {KeyCode.P, C.H.BTN_PAUSE},
    {KeyCode.F, C.H.BTN_FOCUS},
    {KeyCode.X, C.H.BTN_XRAY4},
    {KeyCode.O, C.H.BTN_ROTATE},
    {KeyCode.S, C.H.BTN_SLOW},
    {KeyCode.Space, C.H.BTN_FIRE},
    {KeyCode.U, C.H.BTN_UNLOAD},
    {KeyCode.R, C.H.BTN_RELOAD},
  };
  
  public Dictionary<KeyCode, C.H> customize_key_map = new Dictionary<KeyCode, C.H>()
  {
    {KeyCode.P, C.H.BTN_PAUSE},
    {KeyCode.F, C.H.BTN_FOCUS},
    {KeyCode.X, C.H.BTN_XRAY4},
    {KeyCode.O, C.H.BTN_ROTATE},
    {KeyCode.S, C.H.BTN_SLOW},
  };

  int all_marks_done = 0;
  uint show_mark_flags = 0;
  
  /// <summary>
  /// Keys are ignored while the console is visible, and for buttons whose HUD element is absent. A
  /// key pressed and released in the same frame sends both DOWN and UP.
  /// </summary>
  void process_key_map(Dictionary<KeyCode, C.H> dict)
  {
    if (Console.is_visible())
      return;
    
    foreach (KeyValuePair<KeyCode, C.H> p in dict)
    {
      if (HUD.me.find_elem(p.Value) == null)
        continue;

      if (Input.GetKeyDown(p.Key))
        handle_hud_btn(p.Value, BTN_EVENT.DOWN);
      if (Input.GetKeyUp(p.Key))
        handle_hud_btn(p.Value, BTN_EVENT.UP);
    }
  }
  
  /// <summary>
  /// With autofocus at 0 the timer resets to 0, so demo auto-play acts on every update that passes
  /// its conditions.
  /// </summary>
  float get_demo_timer()
  {
    return (cv_autofocus.get_int() > 0) ? C.DEMO_TIMER : 0f;
  }

  public void do_Update()
  {
    if (!is_started)
      return;

    async_downloader_t.me.update();
    
    Update_BasicGame();

    // The first pass runs once, after Start has finished. A forced mode resets with that mode's
    // script and enters RUNNING, or RUNNING_ASM for assembly. Otherwise the starting menu is shown
    // and reset_game runs with no script.
    if (first_time)
    {
      float tmark = Time.realtimeSinceStartup;

      first_time = false;

      if (g_forced_game_mode != GAMEMODE.MENU)
      {
        g_mode = g_forced_game_mode;
        
        switch (g_mode)
        {
          case GAMEMODE.FIELD_STRIP:
            reset_game(a_script_field_strip);
            set_gamestate(GAME_STATE.RUNNING);
            break;
          case GAMEMODE.DEMO:
            reset_game(a_script_demo);
            set_gamestate(GAME_STATE.RUNNING);
            break;
          case GAMEMODE.ASSEMBLY:
            reset_game(a_script_asm);
            set_gamestate(GAME_STATE.RUNNING_ASM);
            break;
          case GAMEMODE.DISASSEMBLY:
            reset_game(a_script_disasm);
            set_gamestate(GAME_STATE.RUNNING);
            break;
          case GAMEMODE.OPERATE:
            reset_game(a_script_operate);
            set_gamestate(GAME_STATE.RUNNING);
            break;
          case GAMEMODE.GAME:
          case GAMEMODE.SUPER_GAME:
            reset_game(a_script_game);
            set_gamestate(GAME_STATE.RUNNING);
            break;
        }
        
        // The tutorial box takes precedence over in-game help. The current state is pushed before
        // either window replaces it.
        if (need_to_show_tutorial_box())
        {
          push_gamestate();
          set_gamestate(GAME_STATE.WND_TUTORIAL2);
        }
        else if (Loader.me != null && Loader.me.g_show_help)
        {
          push_gamestate();
          set_gamestate(GAME_STATE.WND_INGAME_HELP);
        }
      }
      else
      {
        set_gamestate(GAME_STATE.WND_STARTING_MENU);
        reset_game();
      }

      // create grid
      CameraController.me.ivy_scene.create_grid(20, 30f, new Color(1f, 1f, 1f, 0.5f));
      CameraController.me.ivy_scene.grid_scale = seq.grid_scale;

      // Outside the loader scene, one stats query is queued. Spaces in the model name, OS,
      // processor and graphics device are replaced with underscores, and the version is added. The
      // hash is an MD5 of those same fields concatenated with a fixed suffix.
      if (!is_loader())
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("http://stats.example/ultimate/adm/iaps-api-stats-u.php");
        sb.Append("?app=" + model_name.Replace(' ', '_'));
        String os = SystemInfo.operatingSystem.Replace(' ', '_');
        String pt = SystemInfo.processorType.Replace(' ', '_');
        String gd = SystemInfo.graphicsDeviceName.Replace(' ', '_');
        sb.Append("&os=" + os);
        sb.Append("&pt=" + pt);
        sb.Append("&gd=" + gd);
        sb.Append("&ver=" + g_disasm_version);

        String s = model_name + os + pt + gd + "SALT_PLACEHOLDER";
        string md5 = M.GetMd5Hash(s);
        sb.Append("&hash=" + md5);
        async_downloader_t.me.add_query(notifier, sb.ToString(), C.CODE.ASYNC_PUT_STATS, null, null);
      }

      start_time += Time.realtimeSinceStartup - tmark;
    }


    if (Input.GetMouseButtonDown(0))
      handle_lbutton_down();
    if (Input.GetMouseButtonUp(0))
      handle_lbutton_up();

    switch (GS)
    {
      case GAME_STATE.RUNNING:
      case GAME_STATE.RUNNING_ASM:
        switch (g_mode)
        {
          case GAMEMODE.FIELD_STRIP:
          case GAMEMODE.DISASSEMBLY:
          case GAMEMODE.ASSEMBLY:
            process_key_map(asmdisasm_key_map);
            break;
          case GAMEMODE.DEMO:
            process_key_map(demo_key_map);
            break;
          case GAMEMODE.GAME:
          case GAMEMODE.SUPER_GAME:
            process_key_map(game_key_map);
            break;
          case GAMEMODE.OPERATE:
            process_key_map(is_gun() ? operate_key_map : customize_key_map);
            break;
        }
        break;
    }

    // The orbit speed decays by 5% per update until its magnitude drops to 0.01 or below, and the
    // shift is halved while the store window is open.
    if (Mathf.Abs(orbit_speed) > 0.01)
    {
      float shift = orbit_speed * M.delta_time();
      if (GS == GAME_STATE.WND_STORE) // turn slow in the market
        shift *= 0.5f;
      CameraController.me.ivy_scene.do_orbit(shift);
      orbit_speed *= 0.95f; // inertia
    }

    // While paused, rotating or under a modal window, the speed is reset to the auto speed on
    // every update, so the model keeps turning without decay.
    if (is_game_paused() || (state_flags & C.GAME_STATE_ROTATE) != 0 || HUD.me.get_curr_modal() > 0)
    {
      orbit_speed = C.AUTO_ORBIT_SPEED;
    }

    update_animation();

    float dt = delta_time_w_slowdown();

    switch (GS)
    {
      case GAME_STATE.RUNNING:
        if (!is_game_paused())
          disasm_time.inc(dt);

        print_game_mode();

        // Demo disassembly only steps when nothing is animating, the HUD is not blocked, no unload
        // event is pending and the state is in-game. Each step detaches the current mesh if there
        // is one, or else activates a hint.
        if (g_mode == GAMEMODE.DEMO && curr_animated_mesh == null && (flags & C.GAME_FLAG_BLOCK_HUD) == 0 && !has_game_event(C.CODE.UNLOAD) && is_ingame_state())
        {
          demo_timer -= M.delta_time();
          if (demo_timer < 0)
          {
            demo_timer = get_demo_timer();
            if (curr_mesh != null)
              detach_detail(false);
            else
              activate_hint(false);
          }
        }

        if (g_mode == GAMEMODE.OPERATE)
        {
          // Automatic fire is timer driven, unless the model uses its recoil animation. fire_delay
          // collects slowed-down dt, and at most one shot fires per update; the loop drops any
          // extra whole intervals. For example, with interval 0.1 and delay 0.25 it fires once and
          // keeps 0.05.
          if (fire_pressed && (seq.info_flags & (uint)AA_MODEL_FLAGS.USE_RECOIL_ANIM) == 0)
          {
            fire_delay += dt;
            float fire_interval = seq.fire_interval;
            if (fire_delay >= fire_interval)
            {
              while (fire_delay >= fire_interval)
                fire_delay -= fire_interval;
              do_fire();
              
              if (num_bullets == 0)
              {
                fire_pressed = false;
                if ((flags & (uint)ASM_FLAGS.FIRE_TYPE_BURST) != 0)
                  remove_frame_anim_by_owner(C.me.OWNER_BURST_EXTRA);
                // This break and the burst-cap break below leave the whole switch, so the cylinder
                // shuffle is not updated on that pass.
                break;
              }
              // In burst mode, firing stops once burst_fires reaches info_burst_cap.
              if ((flags & (uint)ASM_FLAGS.FIRE_TYPE_BURST) != 0)
              {
                burst_fires++;
                int burst_cap = seq.info_burst_cap;
                if (burst_fires >= burst_cap)
                {
                  fire_pressed = false;
                  break;
                }
              }
            }
          }
          if (cyl.shuffle_duration > 0)
            update_cylinder_shuffle(dt);
        }
        break;
        
      case GAME_STATE.RUNNING_ASM:
        // Assembly time uses the unslowed M.delta_time, while disassembly time above uses the
        // slowdown-scaled dt.
        if (!is_game_paused())
          asm_time.inc(M.delta_time());
        print_game_mode();

        if (g_mode == GAMEMODE.DEMO && (flags & C.GAME_FLAG_BLOCK_HUD) == 0)
        {
          demo_timer -= M.delta_time();
          if (demo_timer < 0)
          {
            demo_timer = get_demo_timer();
            if (curr_mesh != null)
              attach_detail();
            else
              activate_hint(false);
          }
        }
        break;
    }

    if ((state_flags & (uint)XRAY_LEVEL.LEVEL_1) != 0)
    {
      // d runs from 0 to 0.315, so the illumination colour swings from (0.1, 0.2, 0) to about
      // (0.415, 0.515, 0).
      float d = 0.45f * _get_hl_factor();
      Color illum_color = new Color (0.1f + d, 0.2f + d, 0.0f, 1.0f);
      mat_xray_selected.SetColor("_ColorIllum", illum_color);
    }
    
    Shader.SetGlobalFloat("_TimeV", _get_hl_factor());

    // The flag moves from 1 to 2 once no frame animations remain, so the loader is notified only
    // once.
    if (all_marks_done == 1 && frame_anims.Count == 0)
    {
      all_marks_done = 2;
      Console.echo("time to notify about all marks done");
      if (is_loader())
        Loader.me.notify_all_marks_done(false);
    }
  }

  /// <summary>
  /// The label gets an "(assembly)" or "(disassembly)" suffix in field strip, demo and game modes.
  /// A timer is appended only in demo and plain game modes. The rectangle is widened by 20, plus 44
  /// in game modes, and the sniper icon is placed 22 left of the new right edge. For example, a
  /// 100-pixel label in game mode becomes 164 wide, with the icon at x + 142.
  /// </summary>
  public void print_game_mode()
  {
    string mode = HUD.me.get_string(g_mode_str);
    if (casual_mode)
      mode = "Casual " + mode;

    if (g_mode == GAMEMODE.FIELD_STRIP || g_mode == GAMEMODE.DEMO || g_mode == GAMEMODE.GAME || g_mode == GAMEMODE.SUPER_GAME)
    {
      bool disassembly = is_disassembly();
      if (disassembly)
        mode = mode + "(" + HUD.me.get_string("l_disassembly") + ")";
      else
        mode = mode + "(" + HUD.me.get_string("l_assembly") + ")";

      if (g_mode != GAMEMODE.SUPER_GAME && g_mode != GAMEMODE.FIELD_STRIP)
        mode = mode + ": " + M.print_time(disassembly ? disasm_time.get_val_f() : asm_time.get_val_f(), false);
    }

    HUD.me.set_elem_label(C.H.STR_MODE, mode);
    int width = HUD.me.get_label_width(C.H.STR_MODE);
    Rect rc = HUD.me.get_elem_rect(C.H.STR_MODE);
    width += 20;
    if (g_mode == GAMEMODE.GAME || g_mode == GAMEMODE.SUPER_GAME)
      width += 44;
    HUD.me.set_elem_rect(C.H.STR_MODE, rc.x, rc.y, width, rc.height);
    HUD.me.set_elem_pos(C.H.SNIPER, rc.x + width - 22f, rc.y);
  }
  
  public GAMEMODE g_forced_game_mode = GAMEMODE.MENU;

  List<GameObject> box_colliders;
  List<MeshInfo> detach_order = new List<MeshInfo>();
  string tutorial_title = String.Empty;
  hud_elem_t[] custom_buttons;
  
  /// <summary>
  /// True when any filled custom animation slot carries the flag and that slot's save_flag is also
  /// set in flags. Empty slots are skipped.
  /// </summary>
  bool is_custom_flag_active(uint flag)
  {
    for (int i = 0; i < C.MAX_CUSTOM_ANIMS; ++i)
    {
      if (seq.custom_anims[i] == null)
        continue;
      
      bool custom_active = ((seq.custom_anims[i].flags & flag) != 0);
      bool style_active = ((flags & C.me.g_custom_flaggs[i].save_flag) != 0);

      if (custom_active && style_active)
        return true;
    }

    return false;
  }
  
  /// <summary>
  /// The checks run in order. The "m60" model always allows recoil; after that, slowdown levels 2
  /// or 3 or a custom anim disabling recoil turn it off. For revolvers, recoil is also off when the
  /// chamber is empty or MAG_FILLED is set.
  /// </summary>
  bool is_recoil_enabled()
  {
     if (is_model("m60"))
       return true;
    
    if ((state_flags & ((uint)SLOWDOWN_LEVEL.LEVEL_2 |
                        (uint)SLOWDOWN_LEVEL.LEVEL_3)) != 0)
      return false;
    
    if (is_custom_flag_active(C.ANIM_F_DISABLE_RECOIL))
      return false;
    
    if (seq.is_revolver())
    {
      if (cyl.is_empty_chamber() || ((flags & (uint)ASM_FLAGS.MAG_FILLED) != 0))
        return false;
    }
    
    return true;
  }

  /// <summary>
  /// NO_RECOIL on the root supermesh is set to the opposite of is_recoil_enabled, so this must be
  /// called again whenever its inputs change.
  /// </summary>
  void enable_recoil()
  {
    set_supermesh_flag(seq.info_root, (uint)MESH_INFO_FLAGS.NO_RECOIL, !is_recoil_enabled());
  }

  anim_t g_tmp_anim = new anim_t();
  
  List<frame_op_t> tex_events = new List<frame_op_t>();
  
  public uint op_flag = 0;
  public uint save_flag = 0;
  public C.H btn_id = 0;
  
  /// <summary>
  /// Only applies in operate mode. In burst fire, meshes flagged for the first two shots stop
  /// animating. Meshes flagged for the third shot animate only when ANIM_BURST_3RD is set.
  /// force_disable lets first-two meshes animate and stops third-shot meshes. For a mesh carrying
  /// both flags, the third-shot rule is applied last and decides.
  /// </summary>
  void update_burst_anim_filter(bool force_disable = false)
  {
    if (g_mode != GAMEMODE.OPERATE)
      return;
    bool need_burst_anim = ((flags & (uint)ASM_FLAGS.FIRE_TYPE_BURST) != 0);
    bool anim_burst_3rd = ((flags & (uint)ASM_FLAGS.ANIM_BURST_3RD) != 0);
    if (force_disable)
    {
      need_burst_anim = false;
      anim_burst_3rd = false;
    }

    foreach (MeshInfo mi in gcic_MeshInfos)
    {
      if ((mi.h_flags2 & (uint)AA_MESH_FLAGS.ANIM_BURST_FIRST_TWO) != 0)
        mi.set_sm_flag((uint)MESH_INFO_FLAGS.NO_ANIM, need_burst_anim);
      if ((mi.h_flags2 & (uint)AA_MESH_FLAGS.ANIM_BURST_3RD) != 0)
        mi.set_sm_flag((uint)MESH_INFO_FLAGS.NO_ANIM, !anim_burst_3rd);
    }
  }
}

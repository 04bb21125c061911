/*
 * Plays frame-range animations on a hierarchy of meshes and finds those meshes by path, short name
 * or id. Model keeps a list of active frame animations. On each Update_Model it advances them and
 * samples the shared animation clip at the current frame through cached_mixing_transforms_t. That
 * class keeps one cache_t, and so one AnimationState, per animation id, so different ids can pose
 * different subtrees. Mixing transforms must be registered again before every sample, because
 * cache_t drops entries that were not refreshed since its previous sample. Start_Model must run
 * before any update or lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Model : MonoBehaviour
{

  /// <summary>
  /// Active animations in start order; update_frame_anims removes finished ones, and add_frame_anim
  /// refuses a name already used by an unfinished one.
  /// </summary>
  public List<ivy_frame_anim_t> frame_anims = new List<ivy_frame_anim_t>();
  /// <summary>
  /// Non-null only while update_frame_anims is processing that animation, so frame-op overrides can
  /// see which one is current.
  /// </summary>
  public ivy_frame_anim_t g_curr_frame_anim = null;

  /// <summary>
  /// Fallback transform that set_frame_ex registers when nothing else was registered for an
  /// animation id and the frame is above 0.
  /// </summary>
  public MeshRenderer root=null;

  public cached_mixing_transforms_t CMT = new cached_mixing_transforms_t();

  /// <summary>
  /// Filled by Start_Model; gcic_MeshInfos and gcic_SuperMeshes are not set here, and
  /// find_mesh_by_short_name switches to gcic_SuperMeshes whenever it is non-null.
  /// </summary>
  public MeshRenderer[] gcic_MeshRenderer = null;
  public MeshInfo[] gcic_MeshInfos = null;
  public SuperMesh[] gcic_SuperMeshes = null;

  public Notifier notifier;

  /// <summary>
  /// Index of the last match from find_mesh_by_short_name, or -1 on a miss; loops resume searching
  /// from this value plus 1.
  /// </summary>
  public int find_result_index = -1;

  /// <summary>
  /// CMT.init reads the first AnimationState, so the component needs at least one clip; call this
  /// before Update_Model.
  /// </summary>
  public void Start_Model()
  {
    CMT.init(this);
    gcic_MeshRenderer = GetComponentsInChildren<MeshRenderer>();
  }

  public void Update_Model()
  {
    update_frame_anims(Disasm.me.delta_time_w_slowdown());
  }

  /// <summary>
  /// Walks a '|'-separated path down from this object, taking the first child at each level whose
  /// extracted name matches, e.g. "body|door" finds child body, then its child door. It logs an
  /// error and returns null at the first level with no match, and it returns null if the final
  /// object has no MeshRenderer.
  /// </summary>
  public MeshRenderer find_mesh_by_full_name(string full_name)
  {
    GameObject cur = gameObject;
    string[] names = full_name.Split(new char[] { '|' } );
    for( int i = 0; i < names.Length; i++ )
    {
      GameObject prev = null;
      foreach( Transform child_tr in cur.transform )
      {
        string short_name = M.extract_mesh_name(child_tr.name);
        if( short_name == names[i] )
        {
          prev = child_tr.gameObject;
          break;
        }
      }
      if( prev == null )
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach( Transform child_tr in cur.transform )
          sb.Append(child_tr.name+", ");
        Debug.LogError("MESH NOT FOUND: "+full_name+" AT LEVEL: "+names[i]);
        return null;
      }
      cur = prev;
    }
    return cur.GetComponent<MeshRenderer>();
  }

  /// <summary>
  /// Case-insensitive linear search starting at find_from, comparing true_name when super meshes
  /// are set and the GameObject name otherwise. A warning is logged only for a search from 0, so
  /// resuming loops stay quiet when they run out of matches.
  /// </summary>
  public MeshRenderer find_mesh_by_short_name(string short_name, int find_from = 0, bool verbose = true)
  {
    if( gcic_SuperMeshes!=null )
    {
      for( int i = find_from; i<gcic_SuperMeshes.Length; i++ )
        if( string.Compare(gcic_SuperMeshes[i].true_name, short_name, StringComparison.OrdinalIgnoreCase)==0 )
        {
          find_result_index = i;
          return gcic_SuperMeshes[i].gameObject.GetComponent<MeshRenderer>();
        }
    }
    else
    {
      for( int i = find_from; i<gcic_MeshRenderer.Length; i++ )
        if( string.Compare(gcic_MeshRenderer[i].name, short_name, StringComparison.OrdinalIgnoreCase)==0 )
        {
          find_result_index = i;
          return gcic_MeshRenderer[i];
        }
    }    

    if( verbose && find_from==0 )
      Debug.LogWarning("Mesh not found: "+short_name);
    find_result_index = -1;
    return null;
  }

  /// <summary>
  /// Returns the first renderer whose MeshInfo has this id; renderers without a MeshInfo are
  /// skipped.
  /// </summary>
  public MeshRenderer find_mesh_by_id(int id)
  {
    foreach( MeshRenderer r in gcic_MeshRenderer )
    {
      MeshInfo mi = r.GetComponent<MeshInfo>();
      if( !mi )
        continue;
      if( mi.id==id )
        return r;
    }
    return null;
  }

  /// <summary>
  /// Expects a SuperMesh on obj, and on every descendant when and_childs is set.
  /// </summary>
  public void set_hidden(GameObject obj, bool h, bool and_childs)
  {
    obj.GetComponent<SuperMesh>().set_visible(!h);

    if( and_childs ) foreach( Transform child in obj.transform )
      set_hidden(child.gameObject, h, and_childs);
  }

  /// <summary>
  /// Visits every renderer with this short name, not just the first, by restarting the search after
  /// each hit. It sums the counts returned by set_sm_flag.
  /// </summary>
  public int set_supermesh_flag(string name, uint flag, bool s, bool and_childs = false)
  {
    int start = 0;
    int ret = 0;
    while( true )
    {
      MeshRenderer con = find_mesh_by_short_name(name, start);
      if( con==null )
        break;
      start = find_result_index+1; // continue with next obj

      ret += con.GetComponent<SuperMesh>().set_sm_flag(flag, s, and_childs);
    }
    return ret; // how many flags were changed
  }

  /// <summary>
  /// By default matches names that start with prefix, e.g. "door" matches "door_left"; with
  /// any_place it also matches "big_door". It returns the number of meshes touched, not the number
  /// of flags changed.
  /// </summary>
  public int set_supermeshes_flag(string prefix, uint flag, bool s, bool any_place = false)
  {
    int ret = 0;
    foreach( MeshRenderer mr in gcic_MeshRenderer )
    {
      int ind = mr.name.IndexOf(prefix);
      if( any_place )
      {
        if( ind<0 )
          continue;
        // else - continue setting a flag
      }
      else if( ind!=0 )
        continue;
        
      SuperMesh sm = mr.gameObject.GetComponent<SuperMesh>();
      sm.set_sm_flag(flag, s);
      ret++;
    }
    return ret;
  }

  /// <summary>
  /// With the default filter every super mesh is updated. Otherwise a mesh is updated only if it
  /// already has a filter bit, e.g. filter 0x4 updates a mesh with flags 0x6 but not one with 0x1.
  /// </summary>
  public void set_supermesh_flags(uint flags, bool s, uint filter = uint.MaxValue)
  {
    foreach( SuperMesh sm in gcic_SuperMeshes )
    {
      if( ((sm.get_sm_flags() & filter)!=0) || (filter==uint.MaxValue) )
        sm.set_sm_flag(flags, s);
    }
  }

  /// <summary>
  /// Finished animations are ignored even while they are still in the list, waiting for removal by
  /// the next update.
  /// </summary>
  public ivy_frame_anim_t find_frame_anim(string anim_name)
  {
    foreach( ivy_frame_anim_t fa in frame_anims ) if( fa.anim_name==anim_name ) if( !fa.finished ) return fa;
    return null;
  }

  /// <summary>
  /// Returns null, and adds nothing, if an unfinished animation with this name exists. Otherwise
  /// the new animation is zeroed first and then configured, and it starts playing on the next
  /// update.
  /// </summary>
  public ivy_frame_anim_t add_frame_anim(string anim_name, GameObject[] anim_meshes, int first, int last, int loops, float fps,
    C.CODE code, owner_t owner, NOTIFY_MESSAGE message = NOTIFY_MESSAGE.FRAMEANIM_FINISHED)
  {
    if( find_frame_anim(anim_name)!=null )
    {
      Debug.LogError("frame anim already playing: "+anim_name);
      return null;
    }
    ivy_frame_anim_t fa = new ivy_frame_anim_t();
    fa.set_to_zero();
    fa.set_anim_name(anim_name);
    fa.anim_meshes = anim_meshes;
    fa.setup_animation(first, last, loops, fps);
    fa.setup_notification(code, owner, message);
    frame_anims.Add(fa);
    return fa;
  }

  /// <summary>
  /// Hook called once per whole frame crossed, with dir 1 forwards or -1 backwards; the base does
  /// nothing and returns 0.
  /// </summary>
  public virtual int execute_frame_ops(int frame, string anim_name, bool skip_sounds, float dir)
  {
    return 0;
  }

  /// <summary>
  /// Runs ops for each integer frame passed but not the starting one. From 2.5 to 5.2 it runs
  /// frames 3, 4 and 5; from 5.2 to 2.5 it runs 4, 3 and 2. Equal frames run nothing.
  /// </summary>
  public void update_frame_ops(float prev_frame, float cur_frame, string anim_name)
  {
    if( prev_frame <= cur_frame ) // play forwards
    {
      for( int f = (int)prev_frame + 1; f <= (int)cur_frame; f++ )
        execute_frame_ops(f, anim_name, false, 1f);
    }
    else // play backwards
    {
      for( int f = (int)prev_frame - 1; f >= (int)cur_frame; f-- )
        execute_frame_ops(f, anim_name, false, -1f);
    }
  }

  /// <summary>
  /// Hook; while it returns true, frame animations do not advance.
  /// </summary>
  public virtual bool is_game_paused()
  {
    return false;
  }

  public void clear_frame_anims()
  {
    frame_anims.Clear();
  }

  /// <summary>
  /// Each animation is advanced, posed through set_frame_ex, and reported. The index advances only
  /// when the animation is kept, because RemoveAt shifts later ones down. The all-finished
  /// notification fires only in the update where the list becomes empty, since an empty list
  /// returns early.
  /// </summary>
  void update_frame_anims(float dt)
  {
    if( frame_anims.Count == 0 )
      return;
    if (is_game_paused())
      return;
    for( int fi = 0; fi < frame_anims.Count; )
    {
      ivy_frame_anim_t cfa = frame_anims[fi];

      g_curr_frame_anim = cfa;
      cfa.update(dt);

      set_frame_ex(cfa.get_cur_frame(), cfa.anim_meshes, null, cfa.anim_name);

      notifier.notify(NOTIFY_MESSAGE.MODEL_FRAMEANIM_CHANGED, C.CODE.UNDEFINED, cfa.owner, 0, cfa);

      if (cfa.finished)
        frame_anims.RemoveAt(fi);
      else
        fi++;
    }

    g_curr_frame_anim = null;

    if (frame_anims.Count == 0)
      notifier.notify(NOTIFY_MESSAGE.IVY3DNOTIFY_FRAME_ANIMS_FINISHED, C.CODE.CHANGE_GAMESTATE, null, 0, null);
  }

  /// <summary>
  /// Matches by reference identity; the object casts bypass any overloaded == on owner_t.
  /// </summary>
  public void remove_frame_anim_by_owner(owner_t owner)
  {
    for( int i = 0; i < frame_anims.Count; )
    {
      if( (object)frame_anims[i].owner!=(object)owner )
        i++;
      else
        frame_anims.RemoveAt(i);
    }
  }

  /// <summary>
  /// Requires gcic_SuperMeshes to be set.
  /// </summary>
  public void apply_post_transformations()
  {
    foreach( SuperMesh sm in gcic_SuperMeshes )
      sm.apply_post_transform(false);
  }

  /// <summary>
  /// At frame 0 or below, meshes are registered recursively with no flag checks. Above 0, each node
  /// is checked for the disable flags. If nothing was registered for anim_id in the current round,
  /// the root subtree is used before sampling.
  /// </summary>
  public void set_frame_ex(float f, GameObject[] meshes, List<MeshInfo> infos, string anim_id)
  {
    bool do_check = f > 0;

    if( meshes!=null )
      foreach( GameObject mesh in meshes )
        if( mesh!=null )
          add_mixing_transform(mesh.transform, 0, do_check, anim_id);

    if( infos!=null )
      foreach( MeshInfo mi in infos )
        if( mi!=null )
          add_mixing_transform(mi.transform, 0, do_check, anim_id);

    if (CMT.cache_size(anim_id) == 0 && do_check)
      add_mixing_transform(root.transform, 0, true, anim_id);

    CMT.sample(f, anim_id);
  }

  /// <summary>
  /// Without checks, one recursive entry covers the whole subtree. With checks, each node is added
  /// non-recursively and its children are walked here, so per-node flags can exclude parts.
  /// </summary>
  public void add_mixing_transform(Transform t, int level, bool do_check, string anim_id)
  {
    if( !do_check )
    {
      CMT.add_mixing_transform(t, true, anim_id);
      return;
    }

    // else check
    uint flags = SuperMesh.get_sm_flags(t.gameObject);
    // MESH_DISABLE_ALL_ANIMS blocks a mesh and its subtree below the starting level; at level 0 it
    // is still added.
    bool disable_all_anims = (flags & C.MESH_DISABLE_ALL_ANIMS) != 0;
    // MESH_DISABLE_SELF_ANIM skips only this transform; its children are still visited.
    bool disable_self_anim = (flags & C.MESH_DISABLE_SELF_ANIM) != 0;
    if( disable_all_anims && level>0 )
      return;

    if( !disable_self_anim )
      CMT.add_mixing_transform(t, false, anim_id);
    
    foreach( Transform child in t.transform )
      add_mixing_transform(child, level + 1, do_check, anim_id);
  }

  public void show_meshes_by_mask(string prefix, bool show)
  {
    foreach( SuperMesh sm in gcic_SuperMeshes )
      if( sm.name.IndexOf(prefix)==0 )
        sm.set_visible(show);
  }

  public int show_mesh(string name, bool show)
  {
    int start = 0;
    int ret = 0;
    while( true )
    {
      MeshRenderer con = find_mesh_by_short_name(name, start);
      if( con==null )
        break;
      start = find_result_index+1; // continue with next obj
      con.GetComponent<SuperMesh>().set_visible(show);
      ret++;
    }
    return ret;
  }

  public int toggle_mesh(string name)
  {
    int start = 0;
    int ret = 0;
    while( true )
    {
      MeshRenderer con = find_mesh_by_short_name(name, start);
      if( con==null )
        break;
      start = find_result_index+1; // continue with next obj
      SuperMesh sm = con.GetComponent<SuperMesh>();
      sm.set_visible(!sm.is_visible(false));
      ret++;
    }
    return ret;
  }
}

/// <summary>
/// A registered mixing transform; rec is the recursion mode, and fr is the cache_t round in which
/// it was last registered.
/// </summary>
class mix_trans_t
{
  public Transform tr;
  public bool rec;
  public uint fr;
  public mix_trans_t(Transform t, bool r, uint f) { tr = t; rec = r; fr = f; }
}

/// <summary>
/// Owns one AnimationState for one animation id. frame counts sample rounds, not animation frames,
/// and starts at 1.
/// </summary>
class cache_t
{
  public string id;
  private List<mix_trans_t> list;
  private uint frame;
  private AnimationState anim_state;
  private Model model;

  public cache_t(string _id, Model m, AnimationState s)
  {
    id = _id;
    frame = 1;
    model = m;

    anim_state = s;
    if( anim_state == null )
    {
      // Looks the state up by id; query_cache adds a clip under this id before constructing.
      anim_state = model.animation[id];
      if( anim_state == null )
      {
        Debug.LogError("anim state not found: "+id);
        M.assert(false);
      }
    }
    anim_state.weight = 0; // do not sample if not registered

    list = new List<mix_trans_t>();
  }

  /// <summary>
  /// Counts only the transforms registered during the current round.
  /// </summary>
  public int cache_size()
  {
    int ret = 0;
    foreach( mix_trans_t t in list )
      if( t.fr==frame )
        ret++;
    return ret;
  }

  /// <summary>
  /// Removes the entry from the AnimationState and the list together, so both stay in step.
  /// </summary>
  public void remove_i(int i)
  {
    anim_state.RemoveMixingTransform(list[i].tr);
    list.RemoveAt(i);
  }

  /// <summary>
  /// Re-adding with the same recursion mode only refreshes the round. A different mode replaces the
  /// old entry. It warns only if the old entry was already registered this round.
  /// </summary>
  public void add_transform(Transform tr, bool rec)
  {
    for( int i = 0; i<list.Count; i++ )
    {
      mix_trans_t t = list[i];
      if( t.tr==tr )
      {
        if( t.rec!=rec )
        {
          if (t.fr == frame)
            Debug.LogWarning("Adding transform '"+tr.name+"' twice with different recursion: "+t.rec+" first time and "+rec+" second. Removing first one !");
          remove_i(i);
          break;
        }
        t.fr = frame;
        return;
      }
    }
    list.Add(new mix_trans_t(tr, rec, frame));
    anim_state.AddMixingTransform(tr, rec);
  }

  /// <summary>
  /// Frames are taken as 24 per second, e.g. frame 48 gives time 2. Stale entries are pruned before
  /// sampling. The state is enabled and weighted only around Sample, so at rest every cache_t state
  /// has weight 0 and is disabled.
  /// </summary>
  public void sample(float f)
  {
    anim_state.time = f/24f;
    anim_state.enabled = true;
    anim_state.weight = 1; // activate sampling

    for( int i = 0; i < list.Count; )
      if( list[i].fr<frame )
        remove_i(i);
      else
        i++;

    model.animation.Sample();
    anim_state.weight = 0; // disable animation sampling
    // Starts a new round; transforms not added again before the next sample will be removed.
    frame++;
    anim_state.enabled = false;

    // since rotations are working only on last frame, and the apply
    // them recursively, we must postpone rotations of post_trans
    // meshes, but do it quickly
    model.apply_post_transformations();
  }
}

/// <summary>
/// Maps animation ids to cache_t objects, creating them on first use.
/// </summary>
public class cached_mixing_transforms_t
{
  private Model model;
  private List<cache_t> cache = new List<cache_t>();
  private AnimationClip clip_used;

  public void init(Model m)
  {
    model = m;
    // find default & used anim clip
    AnimationState used = null;
    // Takes the first state, but a state named "main_anim" replaces it; its clip is the template
    // for every other id, and its cache uses the id "main".
    foreach( AnimationState state in model.animation )
    {
      if( used==null || state.name=="main_anim" )
        used = state;
    }
    clip_used = used.clip;
    cache.Add(new cache_t("main", model, used));
  }

  /// <summary>
  /// An unknown id, even from a size query, adds the template clip under that id. Each id therefore
  /// samples the same clip with its own state and mixing transforms.
  /// </summary>
  cache_t query_cache(string anim_id)
  {
    foreach( cache_t c in cache )
      if( c.id==anim_id )
        return c;
    
    // register a new anim
    model.animation.AddClip( clip_used, anim_id );

    // and a new cache_t
    cache_t new_cache = new cache_t(anim_id, model, null);
    cache.Add(new_cache);
    return new_cache;
  }

  public int cache_size(string anim_id)
  {
    cache_t cac = query_cache(anim_id);
    return cac.cache_size();
  }

  public void add_mixing_transform(Transform tr, bool rec, string anim_id)
  {
    cache_t cac = query_cache(anim_id);
    cac.add_transform(tr, rec);
  }

  public void sample(float f, string anim_id)
  {
    cache_t cac = query_cache(anim_id);
    cac.sample(f);
  }
}

/// <summary>
/// One operation tied to a frame of a named animation.
/// </summary>
public class frame_op_t : owner_t
{
  public int frame;
  public int global_frame;
  public C.FRAME_OP op;
  public string param, anim;
  public uint modifiers;
  public Texture[] tex_array;

  public frame_op_t() { frame=0; op=C.FRAME_OP.INVALID; param=anim=string.Empty; global_frame = 0; modifiers = 0; }

  public string frame_op_str() { return C.me.frame_op_str(op); }
};

/// <summary>
/// Orders by animation name, then frame number, then operation text, e.g. ("run", 5) sorts before
/// ("run", 12) and before ("walk", 1).
/// </summary>
public class frame_op_comparer_t : System.Collections.Generic.IComparer<frame_op_t>
{
  public int Compare(frame_op_t a, frame_op_t b)
  {
    int ret = string.Compare(a.anim, b.anim);
    if( ret!=0 )
      return ret;
    if( a.frame<b.frame )
      return -1;
    if( a.frame>b.frame )
      return 1;
    return string.Compare(a.frame_op_str(), b.frame_op_str());
  }
}

/// <summary>
/// Frame range, playback speed, icons and dependency flags for one animation.
/// </summary>
public class anim_t
{
  public string anim_name;
  public int first, last;
  public int icon_row, icon_col;
  public int custom_index;
  public int[] anim_icons = new int[C.MAX_CUSTOM_ICONS];
  public int[] arr_first = new int[C.MAX_CUSTOM_ICONS], arr_last = new int[C.MAX_CUSTOM_ICONS];
  public int times_played;
  public float fps;
  public float manbullet_fps;
  public string btn_title;
  public GameObject[] anim_meshes;
  public bool loaded_from_default, has_icons;
  public uint flags, conflicts, requires;
  public int[] arr_marks;
  public string[] arr_text;

  public anim_t()
  {

  }

  /// <summary>
  /// Looks arr_text[i] up through HUD and turns underscores into spaces. A missing entry or "-"
  /// gives the name of id instead.
  /// </summary>
  public string get_arr_label(int i, C.H id)
  {
    if (arr_text != null && arr_text.Length > i && arr_text[i] != "-")
    {
      string label = HUD.me.get_string(arr_text[i]);
      return label.Replace("_", " ");
    }
    return id.ToString();
  }

  /// <summary>
  /// A range with equal ends counts as invalid, which is how make_invalid marks it.
  /// </summary>
  public bool is_valid()
  {
    return first != last;
  }

  /// <summary>
  /// E.g. first 10 and last 25 give 15.
  /// </summary>
  public int num_frames()
  {
    return last - first;
  }

  public void make_invalid()
  {
    first = 0;
    last = 0;
    fps = 0;
  }

  /// <summary>
  /// Counts leading non-zero icons up to the first 0, e.g. {5, 7, 0, 9} gives 2.
  /// </summary>
  public int num_icons()
  {
    int ret = 0;
    for (; ret < C.MAX_CUSTOM_ICONS && anim_icons[ret] != 0; ret++) ;
    return ret;
  }

  public int find_icon_index(int img)
  {
    for (int i = 0; i < C.MAX_CUSTOM_ICONS; i++)
      if (anim_icons[i] == img)
        return i;
    return -1;
  }

  /// <summary>
  /// Copies every field except custom_index, times_played, btn_title, arr_marks and arr_text.
  /// Arrays and anim_meshes are shared by reference, so later edits show in both objects.
  /// </summary>
  public void copy_from(anim_t a_def)
  {
    anim_name = a_def.anim_name;
    first = a_def.first;
    last = a_def.last;
    icon_row = a_def.icon_row;
    icon_col = a_def.icon_col;
    fps = a_def.fps;
    manbullet_fps = a_def.manbullet_fps;
    anim_meshes = a_def.anim_meshes;
    has_icons = a_def.has_icons;
    flags = a_def.flags;
    conflicts = a_def.conflicts;
    requires = a_def.requires;
    anim_icons = a_def.anim_icons;
    arr_first = a_def.arr_first;
    arr_last = a_def.arr_last;
    loaded_from_default = a_def.loaded_from_default;
  }

  /// <summary>
  /// Strips the 7-character "custom_" prefix. A leading digit gives the number minus 1, e.g.
  /// "custom_2" gives 1; otherwise the suffix is looked up in the custom name table. Names without
  /// the prefix give -1, and an unknown suffix logs an error.
  /// </summary>
  public int _parse_custom_name(string _name)
  {
    if (_name.IndexOf("custom_") != 0) return -1;
    string sufix = _name.Substring(7);

    if (char.IsDigit(sufix[0]))
      return int.Parse(sufix) - 1;
    
    int ind = Array.IndexOf(C.me.g_custom_anim_names, sufix);
    if (ind >= 0) return ind;

    if (sufix == "auto_fire") return 3; // CUSTOM_ANIM_FIREBULLET
    
    Debug.LogError("Undefined custom name: " + sufix);
    M.assert(false);
    return -1;
  }
}

public class fire_anims_t
{
  public anim_t anim1, anim2, anim3, last_anim;

  public fire_anims_t()
  {

  }

  /// <summary>
  /// Only anim1 decides validity; the other three may be null.
  /// </summary>
  public bool is_valid()
  {
    return anim1 != null && anim1.is_valid();
  }
}

/// <summary>
/// Describes one magazine type.
/// </summary>
public class mag_info_t
{
  public string mag_name, bullets_name, assembly_name;
  public int capacity;
  public int icon;
  public uint flags;

  public mag_info_t() { mag_name = bullets_name = assembly_name = string.Empty; }

  /// <summary>
  /// Expects space-separated fields: mag, bullets, assembly, capacity, icon and hex flags. For
  /// example "m b a 30 4 1F" gives capacity 30, icon 4 and flags 0x1F. Unparsable flags leave 0,
  /// and a double space creates an empty field that shifts the rest.
  /// </summary>
  public mag_info_t(string long_string)
  {
    string[] split = long_string.Split(new char[] { ' ' });
    M.assert(split.Length >= 6);
    mag_name = split[0];
    bullets_name = split[1];
    assembly_name = split[2];
    capacity = int.Parse(split[3]);
    icon = int.Parse(split[4]);
    flags = 0;
    if( split.Length>5 )
    {
      uint.TryParse(split[5], System.Globalization.NumberStyles.HexNumber, null, out flags);
    }    
  }
}

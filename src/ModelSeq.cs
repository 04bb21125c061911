/*
 * Loads a weapon animation sequence from a text asset of "key = value" lines into public fields,
 * and writes the same model back out in that key format. parse reads the scalar settings and
 * info_flags first, then the named animations through load_anim_new, where later ones can default
 * to copies of earlier ones, then the custom animations, magazines and the "#frame" event lines.
 * It calls finish_load_anim on the custom animations only at the end, because that step asks
 * have_frame_op about events that must already be in frame_ops. Every animation built from a real
 * key is recorded in loaded_anims, except those with the extra custom index, and check_anim_marks,
 * configure_anim_marks and dump_anims walk the mark slots of that list. save writes the
 * parameters, the magazines, every animation through save_anim and then the sorted events.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;


/// <summary>
/// Most branches in loading and saving depend on bits of info_flags, such as revolver, magazine,
/// burst and fire mode, so info_flags must be set before any animation is loaded.
/// </summary>
public class ModelSeq
{
    public int ver;
    public List<frame_op_t>
        frame_ops = new List<frame_op_t>();
    public anim_t
        unload_anim;
    public fire_anims_t
        fire_single = new fire_anims_t(),
        fire_auto = new fire_anims_t(),
        slide_auto = new fire_anims_t();
    public anim_t
        reload_anim, reload_empty_anim, reload_empty_anim2, reload_empty_anim3,
        slide_anim, slide_2_anim, slide_last_anim;
    public anim_t
        rev_sa_cocking, rev_sa_cocking0, rev_sa_fire, rev_crane_open, rev_crane_close;
    /// <summary>
    /// Indexed by custom animation slot; parse fills slots 0 to HUD.CUSTOM_ANIM_MAX-1, and a slot
    /// stays null when its op_flag gate fails or none of its key names is found.
    /// </summary>
    public anim_t[] custom_anims = new anim_t[C.MAX_CUSTOM_ANIMS];
    public int max_bullets;
    /// <summary>
    /// These four come from the "magazine_anim" array; when it has fewer than four values, the
    /// empty pair falls back to mag_anim_first and mag_anim_frames.
    /// </summary>
    public int mag_anim_first;
    public int mag_anim_frames;
    public int mag_anim_first_empty;
    public int mag_anim_num_empty;
    /// <summary>
    /// Slot 0 is the primary value and slot 1 the second; parse copies slot 0 into slot 1 whenever
    /// the "...2" key is missing.
    /// </summary>
    public Vector3[]
        shell_spawns = new Vector3[2],
        shell_dir = new Vector3[2],
        shell_axis = new Vector3[2];
    public float shell_ang_speed;
    public float shell_speed_coeff;
    public float shell_life_coeff;
    public float grid_scale;
    public float text_scale;
    public string info_root;
    public uint info_flags;
    public uint info_flags2;
    /// <summary>
    /// The initializers are the values kept when the matching key is absent; parse passes these
    /// same arrays to GetFloatArray to be filled.
    /// </summary>
    public float[]
        focus_range_coeffs = new float[] { 1, -1 },
        focus_range_limits = new float[] { 20, 75 },
        start_angles = new float[] { -71, 31 };
    public int info_burst_cap;
    public int info_burst_seq;
    public int btn_fire, btn_reload, btn_unload, btn_shuffle, btn_cocking;
    /// <summary>
    /// Seconds between shots, derived from "fire_rate" in shots per minute: a rate of 300 gives
    /// 1/(300/60) = 0.2, and save turns it back with 60/0.2 = 300.
    /// </summary>
    public float fire_interval;
    public int first_frame_offset;

    /// <summary>
    /// parse fills only entries 0 to num_magazines()-1; any higher slots stay null.
    /// </summary>
    public mag_info_t[] info_mags = new mag_info_t[C.MAX_MAGS];

    public bool is_revolver()
    {
        return ((info_flags & HUD.IF_REVOLVER) != 0);
    }

    /// <summary>
    /// Returns false when both are null or both are invalid. Otherwise it ensures both are non-null
    /// and valid by copying the valid one over the other. A missing side is created as a copy
    /// marked loaded_from_default, so save_anim will not write it. parse ignores the return value.
    /// </summary>
    bool secure_two_anims(ref anim_t a, ref anim_t b)
    {
        if (a == null && b == null)
            return false; // no animations yet
        if (a == null)
        {
            a = new anim_t();
            a.copy_from(b);
            a.loaded_from_default = true;
        }
        else if (b == null)
        {
            b = new anim_t();
            b.copy_from(a);
            b.loaded_from_default = true;
        }

        if (a.is_valid() && b.is_valid())
            return true; // all right

        if (!a.is_valid() && !b.is_valid())
            return false; // present but invalid
        if (a.is_valid())
            b.copy_from(a);
        else
            a.copy_from(b);
        return true;
    }

    /// <summary>
    /// Sets the burst animation's fps so that its frame span plays in the time of info_burst_cap
    /// shots. For example, with first 10, last 40, fire_rate 600 (interval 0.1) and a cap of 3, dt
    /// is 0.3 and fps = 30/0.3 = 100. It must run after fire_interval and custom_anims are loaded,
    /// which is where parse calls it.
    /// </summary>
    void compute_burst_extra_speed()
    {
        // check if burst needed and compute burst animation speed
        if ((info_flags & HUD.IF_BURST) != 0)
        {
            anim_t burst_anim = custom_anims[C.CUSTOM_ANIM_INDEX_BURST_EXTRA];
            if (burst_anim != null)
            {
                // compute speed
                float dt = fire_interval * info_burst_cap;
                burst_anim.fps = (burst_anim.last - burst_anim.first)/dt;
            }
            else
                Debug.LogWarning("zero anim C.CUSTOM_ANIM_INDEX_BURST_EXTRA");
        }
    }

    /// <summary>
    /// Gives 1 unless IF_MAG is set in info_flags. The count bits are tested from 2 up to 5 and the
    /// first match wins, so if the 2-mag and 4-mag bits are both set, the result is 2. An IF_MAG
    /// set with no count bit still gives 1.
    /// </summary>
    public int num_magazines() 
    {
        int n = 1;
        if ((info_flags & HUD.IF_MAG) != 0)
        {
            if ((info_flags & C.GF_OP_2_MAGS) != 0)
                n = 2;
            else if ((info_flags & C.GF_OP_3_MAGS) != 0)
                n = 3;
            else if ((info_flags & C.GF_OP_4_MAGS) != 0)
                n = 4;
            else if ((info_flags & C.GF_OP_5_MAGS) != 0)
                n = 5;
        }
        return n;
    }

    /// <summary>
    /// Replaces only names equal to string.Empty and leaves given names untouched. Index 0 gets no
    /// suffix and index j gets "_" + (j+1), so j=1 yields "magazine_2", "custom_bullets_2" and
    /// "_magazine_assembly_2".
    /// </summary>
    void default_mag_names(int j, ref string mag_name, ref string bullets_name, ref string assembly_name)
    {
        string sx;
        if (j > 0)
            sx = "_" + (j+1);
        else
            sx = string.Empty;
        if (mag_name == string.Empty)
            mag_name = "magazine" + sx;
        if (bullets_name == string.Empty)
            bullets_name = "custom_bullets" + sx;
        if (assembly_name == string.Empty)
            assembly_name = "_magazine_assembly" + sx;
    }

    /// <summary>
    /// Overwrites slot j with a fresh entry and then gives it the default names for that index.
    /// </summary>
    void make_mag_info(int j)
    {
        mag_info_t mag_0 = info_mags[j] = new mag_info_t();
        default_mag_names(j, ref mag_0.mag_name, ref mag_0.bullets_name, ref mag_0.assembly_name);
    }

    /// <summary>
    /// Returns true only when every mark slot of every anim in loaded_anims is nonzero. Anims
    /// without marks are skipped, so an empty list or a list of anims with no marks counts as
    /// complete.
    /// </summary>
    public bool check_anim_marks()
    {
        // check if anim marks filled correctly
        foreach (anim_t anim in loaded_anims)
        {
            if (anim.arr_marks == null)
                continue;
            foreach (int m in anim.arr_marks)
            {
                if (m == 0)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a newline-separated list with one line per mark slot: a localized label, then
    /// "&lt;rt&gt;", then "Ok" for a nonzero mark or "-" for a zero one. The label is arr_text[j]
    /// when texts exist and btn_title otherwise. Labels equal to "-" are skipped.
    /// </summary>
    public string configure_anim_marks()
    {
        string text = string.Empty;
        string checked_str = "Ok";
        string unchecked_str = "-";
        foreach (anim_t anim in loaded_anims)
        {
            if (anim.arr_marks == null)
                continue;

            bool have_text = false;
            for (int j=0; j<anim.arr_marks.Length; j++)
            {
                string name = anim.arr_text != null ? anim.arr_text[j] : anim.btn_title;
                if (name == "-")
                    continue;
                // A null label is kept only for reload with several magazines: slot 0 is skipped
                // and slot j is named after magazine j-1. For example, j=2 gives "Magazine " plus
                // the capacity of info_mags[1], matching the num_magazines()+1 slots that
                // load_anim_new allocates for reload.
                if (name == null)
                {
                    if (anim.anim_name == "reload")
                    {
                        int n = num_magazines();
                        if (n > 1)
                        {
                            if (j == 0)
                                continue;
                            name = "Magazine " + info_mags[j-1].capacity;
                        }
                    }
                    if (name == null)
                        continue;
                }

                // Barrel slots are listed only when a TOGGLE_BARREL event exists, and are numbered
                // from 1, so slot 0 reads as its label followed by " 1".
                if (anim.anim_name == "custom_barrel")
                {
                    if (!have_frame_op(C.FRAME_OP.TOGGLE_BARREL))
                        continue;

                    name += " " + (j+1);
                }

                // For anims with several text slots, the btn_title header is written once before
                // the first listed slot, and every following slot line is indented with a tab.
                if (anim.arr_marks.Length > 1 && anim.arr_text != null && !have_text)
                {
                    text += "\n" + HUD.me.get_string(anim.btn_title);
                    have_text = true;
                }
                text += "\n";
                if (have_text)
                    text += "\t";
                text += HUD.me.get_string(name) + "<rt>"
                        + (anim.arr_marks[j] != 0 ? checked_str : unchecked_str);
            }
        }
        return text;
    }

    /// <summary>
    /// Echoes each anim in loaded_anims that has marks, as its name followed by 1 or 0 per slot.
    /// For example, the reload anim right after loading prints "reload 0 1" for a single magazine.
    /// </summary>
    public void dump_anims()
    {
        Console.echo("loaded anims:");
        foreach (anim_t anim in loaded_anims)
        {
            if (anim.arr_marks == null)
                continue;

            string s = string.Empty;
            foreach (int m in anim.arr_marks)
                s += m != 0 ? "1 " : "0 ";
            Console.echo(anim.anim_name + " " + s);
        }
    }

    /// <summary>
    /// Anims returned as default copies are never added, and neither is an anim whose custom index
    /// is CUSTOM_ANIM_INDEX_EXTRA.
    /// </summary>
    List<anim_t> loaded_anims = new List<anim_t>(); // list of custom load_anim_new() calls
    /// <summary>
    /// Parses a value of the form "first last [fps] [mesh,mesh,...]", with fields split on spaces
    /// or tabs. For example, "fire = 10 25" gives first 10, last 25 and fps 30, because a missing
    /// or zero fps becomes 30. A missing key returns a copy of a_def marked loaded_from_default, or
    /// null when there is no a_def. Fewer than two numbers makes the index or parse step throw out
    /// of parse.
    /// </summary>
    public anim_t load_anim_new(stringparams_t p, string name, bool warn=false, anim_t a_def=null)
    {
        anim_t a = null;
        string num = string.Empty;
        bool got = p.GetString(name, ref num);
        if (!got)
        {
            if (a_def != null)
            {
                a = new anim_t();
                a.copy_from(a_def);
                a.loaded_from_default = true;
                return a; // valid
            }
            return null; // invalid default
        }

        a = new anim_t();

        a.anim_name = name;
        a.custom_index = a._parse_custom_name(name);

        a.loaded_from_default = false;

        string[] arr = num.Split(new char[]{' ','\t'}, System.StringSplitOptions.RemoveEmptyEntries);
        a.first = int.Parse(arr[0]);
        a.last = int.Parse(arr[1]);
        if (arr.Length > 2)
            a.fps = float.Parse(arr[2]);
        else
            a.fps = 0;
        if (arr.Length > 3)
        {
            string[] tt = arr[3].Split(new char[]{','});
            a.anim_meshes = new GameObject[tt.Length];
            for (int j=0; j<tt.Length; j++)
            {
                MeshRenderer m = Disasm.me.find_mesh_by_short_name(tt[j], 0);
                // An unfound mesh leaves a null slot in anim_meshes, which save_anim skips.
                if (m == null)
                {
                    Debug.LogWarning("MESH NOT FOUND " + tt[j] + " FOR ANIM " + name);
                    continue;
                }
                a.anim_meshes[j] = m.gameObject;
            }
        }
        if (a.fps == 0)
            a.fps = 30;
        // Only custom animations, those with a custom index of 0 or more, read the hex "_flags",
        // "_conflicts" and "_requires" keys. So flags stays at its initial value for the standard
        // animations, and their AF_Text test below depends on that value.
        if (a.custom_index >= 0)
        {
            p.GetHex(name + "_flags", ref a.flags);
            p.GetHex(name + "_conflicts", ref a.conflicts);
            p.GetHex(name + "_requires", ref a.requires);
        }
        // Reset before reading so that an absent key leaves 0, which save_anim treats as "do not
        // write".
        a.manbullet_fps = 0.0f;
        p.GetFloat(name + "_manbullet_fps", ref a.manbullet_fps);
        p.GetString(name + "_btn_title", ref a.btn_title);
    
        if ((a.flags & HUD.AF_Text) != 0)
        {
            string s_texts = null;
            if (p.GetString(name + "_text", ref s_texts))
                a.arr_text = s_texts.Split(new char[]{','});
        }
        // Reload gets one slot per magazine plus one, with slot 1 preset to 2. This reads
        // num_magazines(), so info_flags must already be parsed; with one magazine the array has
        // two slots.
        if (a.anim_name == "reload")
        {
            a.arr_marks = new int[num_magazines() + 1];
            a.arr_marks[1] = 2;
        }

        if (a.custom_index != C.CUSTOM_ANIM_INDEX_EXTRA)
            loaded_anims.Add(a);

        return a;
    }

    /// <summary>
    /// Completes an anim once the whole file, events included, is parsed. It sets texts or the
    /// barrel/plate slots, then the icon position, then default marks for anims that still have
    /// none. Because &amp;&amp; binds tighter than ||, custom_plate always takes the plate branch,
    /// while custom_barrel does so only when a TOGGLE_BARREL event exists.
    /// </summary>
    public void finish_load_anim(anim_t a, stringparams_t p)
    {
        string name = a.anim_name;
        if ((a.flags & HUD.AF_Text) != 0)
        {
            // set text that will be shown instead of thumb icon
            string s_texts = null;
            if (p.GetString(name + "_text", ref s_texts))
                a.arr_text = s_texts.Split(new char[]{','});
        }
        else
        if (a.anim_name == "custom_plate"
            || a.anim_name == "custom_barrel" && have_frame_op(C.FRAME_OP.TOGGLE_BARREL))
        {
            // Plate and barrel positions get num_icons() slots with a minimum of 2. Only slot 0 is
            // preset to AR_Default.
            int n = a.num_icons();
            if (n < 2)
                n = 2; // min 2 positions
            a.arr_marks = new int[n];
            a.arr_marks[0] = HUD.AR_Default;
        }

        // A missing "_icon_pos" key leaves both at -1. A single value sets only the row. save_anim
        // writes the key back when either value is 0 or more.
        a.icon_row = a.icon_col = -1;
        int[] icon_pos = p.get_array<int>(name + "_icon_pos");
        if (icon_pos != null)
        {
            if (icon_pos.Length > 0)
                a.icon_row = icon_pos[0];
            if (icon_pos.Length > 1)
                a.icon_col = icon_pos[1];
        }

        // set marks
        if (a.arr_marks == null)
        {
            // Text anims get num_icons() slots with the first preset to AR_Default, and the last
            // one too unless AF_NoDefArr is set. With fewer than one icon, it warns and returns
            // with marks left null. This happens after the icon position is already set.
            if ((a.flags & HUD.AF_Text) != 0)
            {
                int n = a.num_icons();
                if (n < 1)
                {
                    Debug.LogWarning(n + " icons for animation " + a.anim_name);
                    return;
                }
                a.arr_marks = new int[n];
                a.arr_marks[0] = HUD.AR_Default;
                if ((a.flags & HUD.AF_NoDefArr) == 0)
                    a.arr_marks[a.arr_marks.Length-1] = HUD.AR_Default;
            }
            else if (a.anim_name.IndexOf("custom_") == 0
                    && a.anim_name.IndexOf("burst") < 0
                    && a.anim_name.IndexOf("fire_mode") < 0)
            {
                a.arr_marks = new int[1];
                if ((info_flags & HUD.IF_FIRE_MODE) != 0
                    && a.anim_name == "custom_fire_mode")

                    a.arr_marks[0] = HUD.AR_Default;
            }
        }
    }

    /// <summary>
    /// Clears every slot below AR_Default to 0 and keeps those at or above it, such as the defaults
    /// set by finish_load_anim. It walks only custom_anims, not the other entries of loaded_anims.
    /// </summary>
    public void reset_anim_marks()
    {
        foreach (anim_t a in custom_anims)
        {
            if (a == null || a.arr_marks == null)
                continue;
            for (int j=0; j<a.arr_marks.Length; j++)
            {
                if (a.arr_marks[j] < HUD.AR_Default)
                    a.arr_marks[j] = 0;
            }
        }
    }

    /// <summary>
    /// Loads a custom animation. The helper, extra and burst-extra slots stop after the base parse,
    /// with no icons or per-position frame arrays. The others read "_icons", "_first" and "_last"
    /// into their existing arrays, whose first eight entries save_anim writes. finish_load_anim
    /// runs here only for names without "custom_"; parse always passes "custom_" names, so it runs
    /// later instead.
    /// </summary>
    public anim_t load_anim_new_c(stringparams_t p, string name) // load_custom, load custom
    {
        anim_t a = load_anim_new(p, name);
        if (a == null)
            return null;

        if (a.custom_index == C.CUSTOM_ANIM_INDEX_HELPER 
            || a.custom_index == C.CUSTOM_ANIM_INDEX_EXTRA
            || a.custom_index == C.CUSTOM_ANIM_INDEX_BURST_EXTRA)
            return a;

        a.has_icons = true;
        p.GetIntArray(name + "_icons", a.anim_icons);

        p.GetIntArray(name + "_first", a.arr_first);
        p.GetIntArray(name + "_last", a.arr_last);

        if (a.anim_name.IndexOf("custom_") < 0)
            finish_load_anim(a, p);
        return a;
    }

    /// <summary>
    /// Uses a fixed order: flags and scalars first, because num_magazines() and the revolver branch
    /// read info_flags; then the standard anims, custom anims, numbers, shells and magazines; then
    /// the events; and finally finish_load_anim, which needs frame_ops.
    /// </summary>
    public void parse(TextAsset text)
    {
        bool got;
        stringparams_t p = new stringparams_t(text);
        p.GetInt("version", ref ver);
        p.GetString("info_root", ref info_root);
        p.GetHex("info_flags", ref info_flags);
        p.GetHex("info_flags2", ref info_flags2);
        p.GetInt("info_burst_cap", ref info_burst_cap);
        p.GetInt("info_burst_seq", ref info_burst_seq);

        p.GetInt("btn_fire", ref btn_fire);
        p.GetInt("btn_reload", ref btn_reload);
        p.GetInt("btn_unload", ref btn_unload);
        p.GetInt("btn_shuffle", ref btn_shuffle);
        p.GetInt("btn_cocking", ref btn_cocking);

        p.GetInt("first_frame_offset", ref first_frame_offset);

        unload_anim = load_anim_new(p, "unload", warn:true);
        // order is _important here_ because latter anims relies on unloaded first ones 
        fire_single.anim1 = load_anim_new(p, "fire", warn:true);
        fire_single.anim2 = load_anim_new(p, "fire_2");
        fire_single.anim3 = load_anim_new(p, "fire_3");
        fire_single.last_anim = load_anim_new(p, "fire_last", warn:true, a_def:fire_single.anim1);
        reload_anim = load_anim_new(p, "reload", warn:true);
        reload_empty_anim = load_anim_new(p, "reload_empty");
        reload_empty_anim2 = load_anim_new(p, "reload_empty2");
        reload_empty_anim3 = load_anim_new(p, "reload_empty3");
        // Non-revolver models load the slide and automatic-fire sets, and the automatic ones
        // default to the single-shot anims loaded just above. Revolvers load only the cocking,
        // single-action fire and crane anims.
        if ((info_flags & HUD.IF_REVOLVER) == 0)
        {
            slide_anim = load_anim_new(p, "slide", true);
            slide_2_anim = load_anim_new(p, "slide_2", a_def:slide_anim);
            slide_last_anim = load_anim_new(p, "slide_last", true, slide_anim);

            fire_auto.anim1 = load_anim_new(p, "fire_auto", a_def:fire_single.anim1); // default to single anims
            fire_auto.anim2 = load_anim_new(p, "fire_2_auto", a_def:fire_single.anim2);
            fire_auto.anim3 = load_anim_new(p, "fire_3_auto");
            fire_auto.last_anim = load_anim_new(p, "fire_last_auto", a_def:fire_single.last_anim);
            slide_auto.anim1 = load_anim_new(p, "slide_auto", a_def:slide_anim);
            slide_auto.anim2 = load_anim_new(p, "slide_2_auto", a_def:slide_2_anim);
            slide_auto.anim3 = load_anim_new(p, "slide_3_auto", a_def:slide_anim);
            slide_auto.last_anim = load_anim_new(p, "slide_last_auto", a_def:slide_last_anim);
        }
        else
        {
            rev_sa_cocking = load_anim_new(p, "sa_cocking");
            rev_sa_cocking0 = load_anim_new(p, "sa_cocking0");
            rev_sa_fire = load_anim_new(p, "sa_fire");
            rev_crane_open = load_anim_new(p, "crane_open");
            rev_crane_close = load_anim_new(p, "crane_close");
        }
        // If only one of reload/reload_empty is valid, it is copied into the other. When both are
        // null it returns before touching them, and a single null one is created as a copy of the
        // other.
        secure_two_anims(ref reload_anim, ref reload_empty_anim);

        // A slot is skipped when its op_flag is nonzero and absent from info_flags. Otherwise it
        // tries the 1-based numeric key, such as "custom_1" for j=0, then the named key, then for
        // the auto-fire slot "custom_auto_fire". save writes only the named form, so numeric keys
        // become named keys on a round trip.
        for (int j=0; j<HUD.CUSTOM_ANIM_MAX; j++)
        {
            if (C.me.g_custom_flaggs[j].op_flag != 0
                && (info_flags & C.me.g_custom_flaggs[j].op_flag) == 0)
                    continue;
            custom_anims[j] = load_anim_new_c(p, "custom_" + (j+1));
            if (custom_anims[j] == null)
            {
                custom_anims[j] = load_anim_new_c(p, "custom_" + C.me.g_custom_anim_names[j]);
                if (custom_anims[j] == null)
                {
                    if (j == C.CUSTOM_ANIM_INDEX_FIRE_AUTO)
                        custom_anims[j] = load_anim_new_c(p, "custom_auto_fire");
                }
            }
        }

        max_bullets = 10;
        p.GetInt("bullets", ref max_bullets);
        // "fire_rate" is read as a long with a default of 300 and converted to fire_interval in
        // seconds.
        long n_rate = 300;
        p.GetLong("fire_rate", ref n_rate);
        fire_interval = 1/(n_rate/(float)60);

        // Example: "magazine_anim = 5 10" gives first 5 and 10 frames, and the empty pair copies
        // them as 5 and 10.
        int[] arr = p.get_array<int>("magazine_anim");
        if (arr.Length > 0)
            mag_anim_first = arr[0];
        if (arr.Length > 1)
            mag_anim_frames = arr[1];
        if (arr.Length > 2)
            mag_anim_first_empty = arr[2]; // for multiple magazines
        else
            mag_anim_first_empty = mag_anim_first;
        if (arr.Length > 3)
            mag_anim_num_empty = arr[3]; // for multiple magazines
        else
            mag_anim_num_empty = mag_anim_frames;

        grid_scale = 1;
        text_scale = 1;
        p.GetFloat("grid_scale", ref grid_scale);
        p.GetFloat("text_scale", ref text_scale);

        shell_ang_speed = 15;
        shell_speed_coeff = 1;
        shell_life_coeff = 1;
        shell_dir[0].Set(0, 0.75f, 1.0f);
        got = p.GetVector("shell_spawn", ref shell_spawns[0]);
        got = p.GetVector("shell_spawn2", ref shell_spawns[1]);
        if (!got)
            shell_spawns[1] = shell_spawns[0];
        p.GetFloat("shell_ang_speed", ref shell_ang_speed);
        p.GetFloat("shell_speed_coeff", ref shell_speed_coeff);
        p.GetFloat("shell_life_coeff", ref shell_life_coeff);

        p.GetVector("shell_dir", ref shell_dir[0]);
        got = p.GetVector("shell_dir2", ref shell_dir[1]);
        // The copy into slot 1 happens before the negation below, so both directions are flipped
        // exactly once.
        if (!got)
            shell_dir[1] = shell_dir[0];
        shell_axis[0].Set(0, 0.75f, -1);
        p.GetVector("shell_axis", ref shell_axis[0]);
        got = p.GetVector("shell_axis2", ref shell_axis[1]);
        if (!got)
            shell_axis[1] = shell_axis[0];

        // The X of both directions is negated after loading, and save negates it back when
        // writing.
        shell_dir[0].x *= -1; // hack
        shell_dir[1].x *= -1;

        p.GetFloatArray("focus_coeff", focus_range_coeffs);
        p.GetFloatArray("focus_limit", focus_range_limits);

        p.GetFloatArray("start_angles", start_angles);

        compute_burst_extra_speed();

        // load other mags
        int n_mags = num_magazines();
        {
            // A magazine with no info_magazine_N line gets a new entry with default names from
            // make_mag_info.
            for (int j=0; j<n_mags; j++)
            {
                string mag_str = string.Empty;
                got = p.GetString("info_magazine_" + (j+1), ref mag_str);
                    if (got)
                        info_mags[j] = new mag_info_t(mag_str);
                        else
                        make_mag_info(j);
            }
        }

        // parse event data
        string sec_name = string.Empty;
        // Reads every line in order. A line containing "{" opens a section named by the text
        // before it, and a line with "}" on the left closes it. Only lines whose key starts with
        // '#' are events, of the form "#frame = op [param] [anim] [?modifiers]"; all other lines
        // are ignored here.
        for (int i=0; ; i++)
        {
            string left, right;
            got = p.GetLine(i, out left, out right);
            if (!got)
                break;

            if (left.IndexOf('{') >= 0 || right.IndexOf('{') >= 0)
            {
                sec_name = left;
                int ndx = sec_name.IndexOf('{');
                if (ndx >= 0)
                    sec_name = sec_name.Substring(0, ndx);
                sec_name = sec_name.Trim();
                continue;
            }
            if (left.IndexOf('}') >= 0)
            {
                sec_name = string.Empty;
                continue;
            }

            if (left[0] != '#')
                continue;

            int evt_frame = int.Parse(left.Substring(1));
            string[] pp = right.Split(new char[]{' ',',',';','\t'}, System.StringSplitOptions.RemoveEmptyEntries);
            if (pp == null || pp.Length == 0)
                continue;
            // The event's animation is the current section name unless the third token overrides
            // it. An unknown op name is logged, asserted and dropped.
            frame_op_t op = new frame_op_t();
            op.anim = sec_name;
            op.op = C.me.parse_frame_op(pp[0]);
            if (op.op == C.FRAME_OP.INVALID)
            {
                Debug.LogError("*** unknown frame op " + pp[0]);
                M.assert(false);
                continue;
            }
            op.frame = evt_frame;

            string s_anim_param = pp.Length > 1 ? pp[1] : string.Empty;
            string s_anim_name = pp.Length > 2 ? pp[2] : string.Empty;
            string s_modifiers = pp.Length > 3 ? pp[3] : string.Empty;

            // A token starting with "//" drops itself and every token after it.
            if (s_anim_param != string.Empty && s_anim_param[0] == '/' && s_anim_param[1] == '/')
            {
                s_anim_param = string.Empty;
                s_anim_name = string.Empty;
                s_modifiers = string.Empty;
            }
            if (s_anim_name != string.Empty && s_anim_name[0] == '/' && s_anim_name[1] == '/')
            {
                s_anim_name = string.Empty;
                s_modifiers = string.Empty;
            }
            if (s_modifiers != string.Empty && s_modifiers[0] == '/' && s_modifiers[1] == '/')
            {
                s_modifiers = string.Empty;
            }

            // A '?' token in the param or anim position is moved into the modifiers slot, and the
            // positions after it are cleared.
            if (s_anim_param != string.Empty && s_anim_param[0] == '?')
            {
                // shift params
                s_modifiers = s_anim_param;
                s_anim_param = string.Empty;
                s_anim_name = string.Empty;
            }
            if (s_anim_name != string.Empty && s_anim_name[0] == '?')
            {
                // shift params
                s_modifiers = s_anim_name;
                s_anim_name = string.Empty;
            }

            if (s_anim_param != string.Empty)
                op.param = s_anim_param;
            if (s_anim_name != string.Empty)
                op.anim = s_anim_name;
            // Modifiers are '&'-separated "key=value" pairs, and only "mod" is used, parsed as
            // hex. For example, "?mod=1f" gives 0x1f, and a value that fails to parse leaves 0.
            if (s_modifiers != string.Empty
                && s_modifiers[0] == '?')
            {
                s_modifiers = s_modifiers.Substring(1);
                string[] vv = s_modifiers.Split(new char[]{'&'});
                foreach (string y in vv)
                {
                    string[] qq = y.Split(new char[]{'='});
                    if (qq == null)
                        continue;
                    if (qq[0] == "mod")
                        uint.TryParse(qq[1], System.Globalization.NumberStyles.HexNumber, null, out op.modifiers);
                }
            }

            frame_ops.Add(op);
        }

        // This runs after all events are collected, because the custom_barrel branch of
        // finish_load_anim asks have_frame_op.
        foreach (anim_t a in custom_anims)
        {
            if (a == null)
                continue;
            finish_load_anim(a, p);
        }
    }

    /// <summary>
    /// A linear scan of frame_ops, which stays empty until the event lines are parsed.
    /// </summary>
    public bool have_frame_op(C.FRAME_OP op)
    {
        foreach (frame_op_t a in frame_ops)
        {
            if (a.op == op)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Writes nothing for a null or invalid anim, or for a copy made from a default, so these keys
    /// stay absent and the loader rebuilds them from the same defaults. The main line lists every
    /// found mesh name followed by a comma, including the last one.
    /// </summary>
    public void save_anim(StreamWriter file, string save_anim_name, anim_t a)
    {
        if (a == null)
            return;
        if (!a.is_valid() || a.loaded_from_default)
            return;

        StringBuilder sb = new StringBuilder();
        sb.Append(save_anim_name + " = " + a.first + " " + a.last + " " + a.fps + " ");
        if (a.anim_meshes != null)
        {
            foreach (GameObject m in a.anim_meshes)
                if (m != null)
                    sb.Append(m.name + ",");
        }
        file.WriteLine(sb.ToString());

        // The key written is "_icons", as the loader reads, and exactly 8 values are
        // assumed.
        if (a.has_icons)
            file.WriteLine(save_anim_name
                            + "_icons = "
                            + a.anim_icons[0] + " "
                            + a.anim_icons[1] + " "
                            + a.anim_icons[2] + " "
                            + a.anim_icons[3] + " "
                            + a.anim_icons[4] + " "
                            + a.anim_icons[5] + " "
                            + a.anim_icons[6] + " "
                            + a.anim_icons[7]);
        // Per-position frame lines are written for text anims, or when either array passes
        // M._array_have_non_zero. Each line writes eight values.
        if ((a.flags & HUD.AF_Text) != 0 || M._array_have_non_zero(a.arr_first) || M._array_have_non_zero(a.arr_last))
        {
            file.WriteLine(save_anim_name
                            + "_first = "
                            + a.arr_first[0] + " "
                            + a.arr_first[1] + " "
                            + a.arr_first[2] + " "
                            + a.arr_first[3] + " "
                            + a.arr_first[4] + " "
                            + a.arr_first[5] + " "
                            + a.arr_first[6] + " "
                            + a.arr_first[7]);
            file.WriteLine(save_anim_name
                            + "_last  = "
                            + a.arr_last[0] + " "
                            + a.arr_last[1] + " "
                            + a.arr_last[2] + " "
                            + a.arr_last[3] + " "
                            + a.arr_last[4] + " "
                            + a.arr_last[5] + " "
                            + a.arr_last[6] + " "
                            + a.arr_last[7]);
        }

        // The hex flag keys are written only for custom animations, matching the condition the
        // loader reads them under.
        if (a.custom_index >= 0)
        {
            file.WriteLine(save_anim_name + "_flags = " + a.flags.ToString("x"));
            file.WriteLine(save_anim_name + "_conflicts = " + a.conflicts.ToString("x"));
            file.WriteLine(save_anim_name + "_requires = " + a.requires.ToString("x"));
        }

        if (a.manbullet_fps > 0.0f)
            file.WriteLine(save_anim_name + "_manbullet_fps = " + a.manbullet_fps);

        if (a.icon_col >= 0 || a.icon_row >= 0)
            file.WriteLine(save_anim_name + "_icon_pos = " + a.icon_row + " " + a.icon_col);
    }

    /// <summary>
    /// Creates or overwrites file_name and writes params, magazines, standard anims, custom anims
    /// and events in that order. The version line holds a fixed text rather than ver. Saving also
    /// sorts frame_ops in place, so the in-memory event order changes.
    /// </summary>
    public void save(string file_name)
    {
        using (StreamWriter file = new StreamWriter(file_name))
        {
            file.WriteLine("\t// auto generated new sequence file");
            file.WriteLine(string.Empty);
            file.WriteLine("version = " + "<infos not supported yet>");
            file.WriteLine("\t// params");
            file.WriteLine("bullets            = " + this.max_bullets);
            file.WriteLine("fire_rate          = " + 60/this.fire_interval);
            file.WriteLine("magazine_anim      = " + mag_anim_first + " " + mag_anim_frames + " " + mag_anim_first_empty + " " + mag_anim_num_empty);
            file.WriteLine("shell_spawn        = " + shell_spawns[0].x + " " + shell_spawns[0].y + " " + shell_spawns[0].z);
            file.WriteLine("shell_spawn2       = " + shell_spawns[1].x + " " + shell_spawns[1].y + " " + shell_spawns[1].z);
            file.WriteLine("shell_axis         = " + shell_axis[0].x + " " + shell_axis[0].y + " " + shell_axis[0].z);
            file.WriteLine("shell_axis2        = " + shell_axis[1].x + " " + shell_axis[1].y + " " + shell_axis[1].z);
            file.WriteLine("shell_ang_speed    = " + this.shell_ang_speed);
            file.WriteLine("shell_speed_coeff  = " + this.shell_speed_coeff);
            file.WriteLine("shell_life_coeff   = " + this.shell_life_coeff);
            file.WriteLine("shell_dir          = " + (-shell_dir[0].x) + " " + shell_dir[0].y + " " + shell_dir[0].z);
            file.WriteLine("shell_dir2         = " + (-shell_dir[1].x) + " " + shell_dir[1].y + " " + shell_dir[1].z);
            file.WriteLine("focus_coeff        = " + focus_range_coeffs[0] + " " + focus_range_coeffs[1]);
            file.WriteLine("focus_limit        = " + focus_range_limits[0] + " " + focus_range_limits[1]);
            file.WriteLine("start_angles       = " + start_angles[0] + " " + start_angles[1]);
            file.WriteLine("info_root          = " + info_root);
            file.WriteLine("grid_scale         = " + grid_scale);
            file.WriteLine("text_scale         = " + text_scale);
            file.WriteLine("info_flags         = " + info_flags.ToString("x"));
            file.WriteLine("info_flags2        = " + info_flags2.ToString("x"));
            file.WriteLine("info_burst_cap     = " + info_burst_cap);
            file.WriteLine("info_burst_seq     = " + info_burst_seq);
            file.WriteLine("btn_fire           = " + this.btn_fire);
            file.WriteLine("btn_reload         = " + this.btn_reload);
            file.WriteLine("btn_unload         = " + this.btn_unload);
            file.WriteLine("btn_shuffle        = " + this.btn_shuffle);
            file.WriteLine("btn_cocking        = " + this.btn_cocking);
            file.WriteLine("first_frame_offset = " + this.first_frame_offset);

            file.WriteLine("\t// extra magazines");
            // Each magazine line writes name, bullets name, assembly name, capacity, icon and
            // flags, separated by spaces.
            for (int j=0; j<num_magazines(); j++)
            {
                file.WriteLine("info_magazine_" + (j+1)
                                + " = " + info_mags[j].mag_name
                                + " " + info_mags[j].bullets_name
                                + " " + info_mags[j].assembly_name
                                + " " + info_mags[j].capacity
                                + " " + info_mags[j].icon
                                + " " + info_mags[j].flags);
            }

            file.WriteLine("\t// animations (first frame, last frame, meshes)");
            save_anim(file, "unload", unload_anim);
            save_anim(file, "fire", fire_single.anim1);
            save_anim(file, "fire_2", fire_single.anim2);
            save_anim(file, "fire_3", fire_single.anim3);
            save_anim(file, "fire_last", fire_single.last_anim);
            save_anim(file, "reload", reload_anim);
            save_anim(file, "reload_empty", reload_empty_anim);
            save_anim(file, "reload_empty2", reload_empty_anim2);
            save_anim(file, "reload_empty3", reload_empty_anim3);
            if ((info_flags & HUD.IF_REVOLVER) == 0)
            {
                save_anim(file, "slide", slide_anim);
                save_anim(file, "slide_2", slide_2_anim);
                save_anim(file, "slide_last", slide_last_anim);
                save_anim(file, "fire_auto", fire_auto.anim1);
                save_anim(file, "fire_2_auto", fire_auto.anim2);
                save_anim(file, "fire_3_auto", fire_auto.anim3);
                save_anim(file, "fire_last_auto", fire_auto.last_anim);
                save_anim(file, "slide_auto", slide_auto.anim1);
                save_anim(file, "slide_2_auto", slide_auto.anim2);
                save_anim(file, "slide_3_auto", slide_auto.anim3);
                save_anim(file, "slide_last_auto", slide_auto.last_anim);
            }
            else
            {
                save_anim(file, "sa_cocking", rev_sa_cocking);
                save_anim(file, "sa_cocking0", rev_sa_cocking0);
                save_anim(file, "sa_fire", rev_sa_fire);
                save_anim(file, "crane_open", rev_crane_open);
                save_anim(file, "crane_close", rev_crane_close);
            }

            file.WriteLine("\t// customs");
            // Custom slots are saved under their named key, and save_anim skips the null slots.
            for (int j=0; j<HUD.CUSTOM_ANIM_MAX; j++)
                save_anim(file, "custom_" + C.me.g_custom_anim_names[j], custom_anims[j]);
    
            file.WriteLine("\t// events");
            {
                // After sorting with frame_op_comparer_t, runs of events sharing an anim name are
                // wrapped in "name {" and "}" lines, and events with an empty anim are written
                // outside any block. If one anim name occurs in two separate runs, it gets two
                // blocks.
                frame_op_comparer_t comp = new frame_op_comparer_t();
                frame_ops.Sort(comp);
                string sec_name = string.Empty;
                for (int i=0; i<frame_ops.Count; i++)
                {
                    frame_op_t op = frame_ops[i];
                    if (sec_name != op.anim)
                    {
                        if (sec_name != string.Empty)
                            file.WriteLine("}");
                        sec_name = op.anim;
                        if (sec_name != string.Empty)
                            file.WriteLine(sec_name + " {");
                    }
                    string str =
                        (sec_name != string.Empty ? "\t" : string.Empty)
                        + "#" + op.frame
                        + (sec_name != string.Empty? "\t" : "\t\t")
                        + "= " + op.frame_op_str()
                        + "\t " + op.param;
                    // The modifiers are written back as "?mod=" plus hex, the form the parser
                    // accepts in the modifiers position.
                    if (op.modifiers != 0)
                        str += " ?mod=" + op.modifiers.ToString("x");
                    file.WriteLine(str);
                }
                if (sec_name != string.Empty)
                    file.WriteLine("}");
            }
        }
    }

    /// <summary>
    /// With IF_MAG set, the capacity comes from the magazine selected by Disasm.me.get_mag_index();
    /// otherwise it is "bullets", which defaults to 10.
    /// </summary>
    public int get_max_bullets()
    {
        if ((info_flags & HUD.IF_MAG) != 0)
            return info_mags[Disasm.me.get_mag_index()].capacity;
        return max_bullets;
    }

    /// <summary>
    /// Each of these accessors reads entry n of info_mags, and parse fills only entries below
    /// num_magazines().
    /// </summary>
    public uint op_mag_flags(int n) { return info_mags[n].flags; }

    public string op_mag_name(int n) { return info_mags[n].mag_name; }

    public string op_bullets_name(int n) { return info_mags[n].bullets_name; }

    public string op_mag_assembly_name(int n) { return info_mags[n].assembly_name; }
}

/*
 * Runs the game's on-screen interface as one MonoBehaviour that keeps a single ordered list of
 * hud_elem_t records. The add_* methods build that list, and elements are removed by owner, id or
 * parent. List order is both draw order in OnGUI and reverse hit-test order in Update. Each
 * element carries an owner number, and a stack of modal_t records lets one owner at a time take
 * input; popping a modal deletes everything that owner made. Update runs animations and turns
 * mouse presses, releases, drags and wheel into events for handlers and notifiers, while OnGUI
 * handles Enter and Escape for boxes and paints every visible element. Start must run first,
 * because it sets HUD.me and the cvars that the static input wrappers, play_sound and load_strings
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Bit flags stored in hud_elem_t.flags and decoded by query_style. The low four bits pick
    /// alignment, the values 16 to 2048 pick a font face, 4096 and 8192 pick bold and italic, and
    /// 16384 to 262144 pick a size. The higher bits switch on behaviour such as shadow, a box
    /// background, membership of a message, input or login box, disabling, touch capture, acting as
    /// a button and underlining.
    /// </summary>
    public const uint HUDF_RIGHT = 1u;
    public const uint HUDF_CENTER = 2u;
    public const uint HUDF_MIDDLE = 4u;
    public const uint HUDF_BOTTOM = 8u;
    /// <summary>
    /// Each mask is the OR of its group. HUDF_ALIGN_MASK 15 covers RIGHT, CENTER, MIDDLE and
    /// BOTTOM, and the halves 3 and 12 split it into the horizontal and vertical bits used by
    /// add_label and draw_url_string.
    /// </summary>
    public const uint HUDF_ALIGN_MASK = 15u;
    public const uint HUDF_H_ALIGN_MASK = 3u;
    public const uint HUDF_V_ALIGN_MASK = 12u;
    public const uint HUDF_FONT_DECO_BOLD = 16u;
    public const uint HUDF_FONT_DECO = 32u;
    public const uint HUDF_FONT_DECO_BOLD_IT = 64u;
    public const uint HUDF_FONT_ARIAL_NARROW = 128u;
    public const uint HUDF_FONT_ARIAL_NARROW_BOLD = 256u;
    public const uint HUDF_FONT_MEIRYO = 512u;
    public const uint HUDF_FONT_MEIRYO_BOLD = 1024u;
    public const uint HUDF_FONT_VERDANA_BOLD = 2048u;
    /// <summary>
    /// 4080 is the OR of the eight font face bits from 16 to 2048, so query_style can switch on
    /// flags &amp; HUDF_FONT_MASK and match a single face.
    /// </summary>
    public const uint HUDF_FONT_MASK = 4080u;
    public const uint HUDF_BOLD = 4096u;
    public const uint HUDF_ITALIC = 8192u;
    public const uint HUDF_FONT_STYLE_MASK = 12288u;
    public const uint HUDF_TINY = 16384u;
    public const uint HUDF_SMALL = 32768u;
    public const uint HUDF_LARGE = 65536u;
    public const uint HUDF_HUGE = 131072u;
    public const uint HUDF_GIANT = 262144u;
    /// <summary>
    /// 507904 is the OR of the five size bits from 16384 to 262144. When none of them is set, the
    /// 14-point default from query_style applies.
    /// </summary>
    public const uint HUDF_FONT_SIZE_MASK = 507904u;
    public const uint HUDF_SHADOW = 524288u;
    public const uint HUDF_BOX = 1048576u;
    public const uint HUDF_INGAME_MENU = 2097152u;
    public const uint HUDF_MSG_BOX = 4194304u;
    public const uint HUDF_INPUT_BOX = 8388608u;
    public const uint HUDF_TEXTURE = 16777216u;
    public const uint HUDF_DISABLED = 33554432u;
    public const uint HUDF_TOUCH_CAPTURE = 67108864u;
    public const uint HUDF_ACT_AS_BUTTON = 134217728u;
    public const uint HUDF_REPEAT_BUTTON = 268435456u;
    public const uint HUDF_LOGIN_BOX = 536870912u;
    public const uint HUDF_UNDERLINE = 1073741824u;

    /// <summary>
    /// Width passed to box.init by message_box and empty_box, and used in login_box as the row
    /// width that the text fields fill up to.
    /// </summary>
    private const int DEFAULT_WIDTH = 400;

    /// <summary>
    /// Bits for draw_bevel_ex that choose which edges of a rect get a bevel; they can be combined.
    /// </summary>
    public const uint SIDE_TOP = 1u;
    public const uint SIDE_BOTTOM = 2u;
    public const uint SIDE_LEFT = 4u;
    public const uint SIDE_RIGHT = 8u;

    // model info flags (ModelSeq.info_flags)
    public const uint IF_MAG = C.GF_OP_MAGS;
    public const uint IF_FIRE_MODE = C.GF_OP_AUTO;
    public const uint IF_REVOLVER = C.GF_REVOLVER;
    public const uint IF_BURST = C.GF_OP_BURST;

    // animation flags (anim_t.flags)
    public const uint AF_Text = C.ANIM_F_ARRAY;
    public const uint AF_NoDefArr = C.ANIM_F_MULTI_ARRAY;

    // anim_t.arr_marks value of a preset default entry
    public const int AR_Default = 2;

    public const int CUSTOM_ANIM_MAX = C.MAX_CUSTOM_ANIMS;

    /// <summary>
    /// Visual state handed to hud_renderer.render_button. OnGUI picks it from the disabled flag,
    /// the touch capture, the current modal owner and whether the mouse is over the button.
    /// </summary>
    public enum BTN_STATE
    {
        NORMAL = 0,
        HIGHLIGHTED = 1,
        PRESSED = 2,
        DISABLED = 3,
    }

    /// <summary>
    /// Default button renderer instance. The coloured variants below are created in Start and
    /// assigned to particular elements, such as the in-game menu buttons and the progress window's
    /// continue button.
    /// </summary>
    public hud_renderer_t default_hud_renderer = new default_hud_renderer_t();
    public mb_gray_hud_renderer_t mb_gray_buttons_renderer;
    public mb_green_hud_renderer_t mb_green_buttons_renderer;
    public mb_red_hud_renderer_t mb_red_buttons_renderer;
    public mb_gold_hud_renderer_t mb_gold_buttons_renderer;
    public mb_igm_hud_renderer_t mb_igm_buttons_renderer;

    /// <summary>
    /// Four colour cvars created in Start. The two gradients share entry 1, which ends the title
    /// gradient and starts the body gradient.
    /// </summary>
    public cvar_t[] blue_colors;
    public gradient_t gr_blue_title;
    public gradient_t gr_blue_body;

    /// <summary>
    /// Screen size in pixels. It is read in Start and refreshed in OnGUI whenever Screen.width or
    /// Screen.height change, and the dialog builders centre their boxes with it.
    /// </summary>
    public int WW;
    public int HH;

    public Color default_color;

    /// <summary>
    /// Modal state. A nonzero owner means only that owner's elements get clicks, wheel input and
    /// hover colours. curr_modal_first is the id of the modal's first button, used to number
    /// buttons, and modal_was_closed makes Update skip the next frame.
    /// </summary>
    private uint curr_modal_owner;
    private bool modal_was_closed;
    private C.H curr_modal_first;

    /// <summary>
    /// Reset together with auto_owner in Start. auto_owner++ hands out a fresh owner number for
    /// each progress window, each splash and each call to push_curr_modal() without an argument.
    /// </summary>
    public uint auto_id = 65535u; // auto id generator

    public uint auto_owner = 65535u; // auto owner generator

    /// <summary>
    /// Caches filled by query_style and query_font. Both are searched linearly by name, and entries
    /// are never removed.
    /// </summary>
    public List<GUIStyle> styles = new List<GUIStyle>();

    public List<Font> fonts = new List<Font>();

    /// <summary>
    /// Every live element. Later elements are painted over earlier ones in OnGUI, and Update
    /// hit-tests from the end, so the element drawn on top wins a click.
    /// </summary>
    private List<hud_elem_t> elems = new List<hud_elem_t>();
    public bool input_enabled = true;
    public bool animations_enabled = true;
    /// <summary>
    /// Maps a lower-cased localization key to its translated text. parse_strings clears and refills
    /// it whenever a language loads.
    /// </summary>
    private Dictionary<string, string> strings = new Dictionary<string, string>();
    /// <summary>
    /// Holds modal_t entries. Each entry saves the owner and first button that were current before
    /// a push, so pop_curr_modal can restore them.
    /// </summary>
    public Stack modal_stack = new Stack();

    /// <summary>
    /// Snapshot of curr_modal_owner and curr_modal_first, taken by push_curr_modal and restored by
    /// pop_curr_modal.
    /// </summary>
    private class modal_t
    {
        public uint owner;
        public C.H modal_first;

        public modal_t(uint o, C.H f)
        {
            owner = o;
            modal_first = f;
        }
    }

    /// <summary>
    /// curr_lang is the language actually loaded, after "default" has been resolved. ccode, when
    /// not empty, takes precedence over the system language in get_default_lang.
    /// </summary>
    public string curr_lang = String.Empty;
    public string default_lang = "en";
    public string ccode = String.Empty;

    public Texture platforms;
    public hud_img_array_t IA_platforms;

    public hud_img_array_t social_login_arr;

    /// <summary>
    /// Receiver for HUD-wide events: nothing picked on press or release, unhandled Enter or Escape,
    /// finished animations, automatic login and the window refresh after a language or screen size
    /// change.
    /// </summary>
    public Notifier notifier;

    /// <summary>
    /// Pointer tracking for touch capture. touch_pos is the last position seen and touch_pos0 where
    /// the capture began. pressed_el is the button-like element under a press. capture_cancelled is
    /// set when a capturing handler declined the press, and touch_captured receives drags until
    /// release.
    /// </summary>
    public Vector3 touch_pos;
    public Vector3 touch_pos0;
    public hud_elem_t pressed_el;
    public bool capture_cancelled;
    public hud_elem_t touch_captured;
    /// <summary>
    /// Text or password field that should take keyboard focus on its next OnGUI draw; the draw
    /// clears it, so focus is given only once.
    /// </summary>
    public hud_elem_t focused_control;

    public cvar_t cv_lang;
    public cvar_t cv_playsounds;
    public cvar_t cv_playmusic;
    public cvar_t cv_mb_text_color;
    public cvar_t cv_cell;
    public cvar_t cv_cell_color;
    public cvar_t cv_frame_color;

    /// <summary>
    /// Loaded clips keyed by resource name. A name that failed to load is stored with a null clip,
    /// so the load attempt and its error message happen only once.
    /// </summary>
    private Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Clip names for the play_*_sound helpers. Each helper indexes its array with M.me.rand()
    /// modulo the array length, which keeps the index inside the array.
    /// </summary>
    private string[] g_forward_sounds = { "sl_dn_3", "sl_up_1" };
    private string[] g_back_sounds = { "mag_in", "sl_up", "sl_dn" };
    private string[] g_btn_sounds = { "noise_2", "noise_3", "noise_5", "noise_6", "noise_7" };
    private string[] g_pick_sounds = { "noise_8", "noise_11", "noise_16" };
    private string[] g_bone_sounds = { "noise_10", "noise_11", "noise_12", "noise_13", "noise_14", "noise_15", "noise_16" };

    /// <summary>
    /// Layout state shared by begin_btn_column, add_btn_to_column and end_btn_column. btn_refs
    /// collects the queued buttons until end_btn_column sizes and places them all together.
    /// </summary>
    private int btn_x, btn_y, btn_h, btn_dy, btn_align;
    private uint btn_owner;

    /// <summary>
    /// A button queued by add_btn_to_column, waiting for end_btn_column to create it.
    /// </summary>
    private class btn_ref_t
    {
        public C.H id;
        public string label;
        public uint flags;

        public btn_ref_t(C.H _id, string _label, uint _flags = 0)
        {
            id = _id;
            label = _label;
            flags = _flags;
        }
    };

    private List<btn_ref_t> btn_refs = new List<btn_ref_t>();

    public hud_box_t box = new hud_box_t();

    /// <summary>
    /// Handles to the parts of the progress window, so set_progress and set_progress_hint can
    /// resize and move them. progress_owner is nonzero only while the window exists.
    /// </summary>
    private uint progress_owner;
    private int progress_bar_width;
    private hud_elem_t progress_el;
    private hud_elem_t progress_perc;
    private hud_elem_t hint_el;
    private hud_elem_t progress_body;
    private hud_elem_t progress_label;
    private hud_elem_t progress_frame;
    private hud_elem_t progress_rect;
    private hud_elem_t progress_next_hint;
    private hud_elem_t progress_hide;
    private bool is_progress_with_hint;

    /// <summary>
    /// Owner of the splash currently shown, or zero when there is none.
    /// </summary>
    private uint splash_owner;
    /// <summary>
    /// One 1x1 texture per Color32, created by query_solid_texture and kept for the life of the
    /// HUD.
    /// </summary>
    private Dictionary<Color32, Texture2D> solid_textures = new Dictionary<Color32, Texture2D>();
    /// <summary>
    /// Characters XORed in turn with the password's characters by encrypt_pass and decrypt_pass.
    /// Both must use the same key, or a stored password will not read back.
    /// </summary>
    private string universal_key = "<password-obfuscation-key>";
    

    /// <summary>
    /// Instance set in Start. It is read by the static input wrappers and by the code paths that
    /// call me.add_* and me.get_string.
    /// </summary>
    public static HUD me = null;

    /// <summary>
    /// Materials built on first use by set_line_material, one for plain coloured GL primitives and
    /// one for textured ones.
    /// </summary>
    public Material line_material;
    public Material line_material_tex;

    /// <summary>
    /// Total pointer distance moved since the current touch capture began; it is reset at each new
    /// capture.
    /// </summary>
    public float touch_movement = 0.0f;

    /// <summary>
    /// Time.frameCount of the last press and release read in Update. A second Update within the
    /// same frame sees neither the press nor the release.
    /// </summary>
    private int down_frame = 0;
    private int up_frame = 0;

    public hud_elem_t get_touch_captured()
    {
        return touch_captured;
    }

    // *** MODAL HUD ***********************************************************************************************

    public uint get_curr_modal()
    {
        return curr_modal_owner;
    }

    /// <summary>
    /// Takes a fresh owner from auto_owner, makes it the current modal and returns it, so the
    /// caller can create that modal's elements under it.
    /// </summary>
    public uint push_curr_modal()
    {
        uint o = auto_owner++;
        push_curr_modal(o);
        return o;
    }

    /// <summary>
    /// Saves the current owner and first button on modal_stack before switching. Each push must be
    /// matched by one pop_curr_modal or remove_from_stack, or the saved states pile up.
    /// </summary>
    public void push_curr_modal(uint owner)
    {
        modal_stack.Push(new modal_t(curr_modal_owner, curr_modal_first));
        curr_modal_owner = owner;
    }

    /// <summary>
    /// Closes the current modal. It deletes all of that owner's elements, restores the owner and
    /// first button saved by the matching push, and sets modal_was_closed so Update ignores the
    /// next frame. With no modal open it only logs.
    /// </summary>
    public void pop_curr_modal()
    {
        if (curr_modal_owner == 0) {
            Console.echo("*** can't pop curr modal");
            return;
        }
        // remove all things made by curr_modal_owner
        delete_by_owner(curr_modal_owner);
        modal_t m = (modal_t)modal_stack.Pop();
        curr_modal_owner = m.owner;
        curr_modal_first = m.modal_first;
        modal_was_closed = true;
    }

    public void set_curr_modal_first(C.H f)
    {
        curr_modal_first = f;
    }

    public C.H get_curr_modal_first()
    {
        return curr_modal_first;
    }

    /// <summary>
    /// Returns the n-th button of the current modal by adding n to the first button's id, so it
    /// depends on a modal's buttons having consecutive ids.
    /// </summary>
    public hud_elem_t get_modal_btn(int n)
    {
        return find_elem(curr_modal_first + n);
    }

    /// <summary>
    /// Raises every element's hidden_level; each call is meant to be paired with pop_hide, which
    /// lowers the level of every element in the list at that time by one.
    /// </summary>
    public void push_hide()
    {
        foreach (hud_elem_t el in elems) {
            el.hidden_level++;
        }
    }
    public void pop_hide()
    {
        foreach (hud_elem_t el in elems) {
            el.hidden_level--;
        }
    }

    // ***************************************************************************************************************

    public void set_lang(string lang, bool force_show_wnd, bool do_save)
    {
        // Language codes are lower-cased before they are compared and stored, so "EN" and "en"
        // count as the same language.
        lang = lang.ToLower();

        string prev_lang = cv_lang.get_string();
        // Compares with the cvar's stored value, which may be "default". Asking again for the same
        // value does nothing, not even refresh the window.
        if (lang == prev_lang)
        {
            // already set
            return;
        }

        Console.echo("set_lang ( " + lang + ", " + force_show_wnd + " )");
        Console.echo("  prev lang = " + prev_lang);

        curr_lang = lang;
        // The cvar keeps "default", while curr_lang holds the resolved code used to find the
        // resource.
        if (curr_lang == "default")
        {
            curr_lang = this.get_default_lang();
        }

        Console.echo("curr_lang = " + curr_lang);
        // Strings come from a Resources text asset named strings/localizable_ followed by the
        // code, for example strings/localizable_en.
        TextAsset ta = (TextAsset)Resources.Load("strings/localizable_" + curr_lang, typeof(TextAsset));
        if (ta == null)
        {
            Console.echo("*** unsupported language: " + curr_lang);
            // When no asset exists for the language, the cvar and the loaded table stay as they
            // were, though curr_lang already holds the new code.
            return;
        }
        parse_strings(ta);

        cv_lang.set_value(lang);
        // A change made while the cvar still held "default" is not passed to save_cvars; any other
        // change is saved when do_save is set. Going from "default" to "de" only updates the cvar
        // in memory.
        if (prev_lang != "default" && do_save)
        {
            Console.me.save_cvars("set_lang()");
        }

        // update localization
        if (notifier!=null && force_show_wnd)
        {
            // Re-showing the window lets the visible text pick up the new strings.
            notifier.show_wnd(true);
        }
    }

    /// <summary>
    /// Parses lines of the form key = value into the strings table. Quotes, spaces and tabs are
    /// trimmed from both sides, and keys are lower-cased. A line without an equals sign that
    /// follows a pair is glued onto that pair's value with no separator: "k" = "ab on one line and
    /// cd" on the next give k = abcd.
    /// </summary>
    private void parse_strings(TextAsset asset)
    {
        strings.Clear();

        // Splitting on both CR and LF, with empty entries removed, handles either line ending and
        // drops blank lines before parsing starts.
        string[] lines = asset.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        char[] trim_chars = new char[] { ' ', '\t', '"' };
        for (int i = 0; i < lines.Length; )
        {
            string line = lines[i].Trim();
            // Lines shorter than three characters and lines starting with // are skipped.
            if (line.Length < 3 || (line[0]=='/' && line[1]=='/'))
            {
                // comment
                i++;
                continue;
            }

            int idx = line.IndexOf('=');
            string key = line.Substring(0,idx).Trim(trim_chars);
            string str = line.Substring(idx+1).Trim(trim_chars);

            i++;
            // Continuation stops at the next line that contains '=' or starts with //, leaving i
            // on that line for the outer loop to read as a new entry.
            for (; i < lines.Length; ++i)
            {
                if (lines[i].IndexOf('=') >= 0) // has '=' symbol inside => seems to be new translation pair
                {
                    break;
                }
                string l = lines[i].Trim(trim_chars);
                if (l.Length>1 && l[0]=='/' && l[1]=='/') // comment line
                {
                    break; 
                }
                str += l;
            }

            string dummy;
            // A repeated key keeps its first value. i already points past the duplicate's lines,
            // so continue moves on to the next entry and does not read the same line again.
            if (strings.TryGetValue(key.ToLower(), out dummy))
            {
                Debug.LogWarning("*** dublicated key in localizables: " + key);
                continue;
            }

            strings.Add(key.ToLower(), str);
        }
    }
    
    /// <summary>
    /// Picks a language when the cvar says "default". A non-empty ccode wins, with "ua" read as
    /// "ru". Otherwise the system language name maps "russian" and "ukrainian" to "ru" and
    /// everything else to "en".
    /// </summary>
    private string get_default_lang()
    {
        string lang;
        if (ccode != String.Empty)
        {
            lang = ccode;
            if (lang == "ua")
            {
                lang = "ru";
            }
        }
        else
        {
            lang = Application.systemLanguage.ToString().ToLower();
            Console.echo("Application.systemLanguage = " + lang);
            // localize "russian" "ukrainian" langs as "ru"
            if (lang == "russian" || lang == "ukrainian")
            {
                lang = "ru";
            }
            else
            {
                lang = "en";
            }
        }
        return lang;
    }

    /// <summary>
    /// Loads the table for the saved language at start-up. If no asset exists for it,
    /// set_lang("en") is tried without showing the window and without saving.
    /// </summary>
    private void load_strings()
    {
        Console.echo("load_strings()");
        curr_lang = cv_lang.get_string();
        Console.echo("lang = " + curr_lang);
        if (curr_lang == "default")
        {
            curr_lang = get_default_lang();
        }

        string asset_name = "strings/localizable_" + curr_lang;
        Console.echo("asset_name = " +  asset_name);
        TextAsset ta = (TextAsset)Resources.Load(asset_name, typeof(TextAsset));
        if (ta == null)
        {
            set_lang("en", false, false);
            return;
        }
        parse_strings(ta);
    }

    /// <summary>
    /// Looks a key up without regard to case and returns the key itself when no translation exists,
    /// so untranslated text still shows; is_localized tells the two cases apart. An empty key is
    /// returned as it is, and a null key logs an error and returns "null".
    /// </summary>
    public string get_string_ex(string key, out bool is_localized)
    {
        is_localized = false;
        if (key == String.Empty)
        {
            return key;
        }

        if (key == null)
        {
            Debug.LogError("null key");
            return "null";
        }

        string s;
        is_localized = strings.TryGetValue(key.ToLower(), out s);
        if (!is_localized)
        {
            s = key;
        }
        return s;
    }

    public string get_string(string key)
    {
        bool loc;
        return get_string_ex(key, out loc);
    }

    /// <summary>
    /// Runs once when the component starts. It sets the singleton, resets the id counters and modal
    /// state, creates or fetches the cvars, builds the gradients and renderers and records the
    /// screen size. load_strings comes last because it reads cv_lang.
    /// </summary>
    void Start()
    {
        HUD.me = this;
        auto_id = auto_owner = 65535u;
        curr_modal_owner = 0;

        // The editor keeps its language in a separate cvar from built players.
        string lang_cvar_name = Application.isEditor ? "editor_lang" : "sys_lang";
        
        cv_lang = Console.get_cvar(lang_cvar_name, CVAR_TYPE.STRING, "default");
        cv_playsounds = Console.get_cvar("playsounds", CVAR_TYPE.INT, "1");
        cv_playmusic = Console.get_cvar("playmusic", CVAR_TYPE.INT, "1");
        cv_mb_text_color = Console.get_cvar("mb_text_color", CVAR_TYPE.COLOR, "0xffffffff");

        blue_colors = new cvar_t[4];
        blue_colors[0] = Console.get_cvar("blue_1", CVAR_TYPE.COLOR, "0xffff8080");
        blue_colors[1] = Console.get_cvar("blue_2", CVAR_TYPE.COLOR, "0xffaa0000");
        blue_colors[2] = Console.get_cvar("blue_3", CVAR_TYPE.COLOR, "0xff200000");
        blue_colors[3] = Console.get_cvar("blue_4", CVAR_TYPE.COLOR, "0xff804040");
        cv_cell = Console.cv_int("mb_cell", "5");
        cv_cell_color = Console.cv_color("mb_cell_color", "0x20000000");
        cv_frame_color = Console.cv_color("mb_frame_color", "0x20ffffff");

        // The title gradient runs from blue_1 to blue_2 and the body from blue_2 to blue_3. Both
        // share the same cell and frame cvars, so changing one of those cvars restyles both
        // gradients.
        gr_blue_title = new gradient_t(blue_colors[0], blue_colors[1]);
        gr_blue_body = new gradient_t(blue_colors[1], blue_colors[2]);
        gr_blue_title.cv_cell = cv_cell;
        gr_blue_title.cv_cell_color = cv_cell_color;
        gr_blue_title.cv_frame_color = cv_frame_color;
        gr_blue_body.cv_cell = cv_cell;
        gr_blue_body.cv_cell_color = cv_cell_color;
        gr_blue_body.cv_frame_color = cv_frame_color;

        mb_gray_buttons_renderer = new mb_gray_hud_renderer_t();
        mb_green_buttons_renderer = new mb_green_hud_renderer_t();
        mb_red_buttons_renderer = new mb_red_hud_renderer_t();
        mb_gold_buttons_renderer = new mb_gold_hud_renderer_t();
        mb_igm_buttons_renderer = new mb_igm_hud_renderer_t();

        default_color = Color.white;
        WW = Screen.width;
        HH = Screen.height;

        pressed_el = null;
        touch_captured = null;
        IA_platforms = new hud_img_array_t(platforms, 29, 29);

        load_strings();
    }

    /// <summary>
    /// Input wrappers that report nothing while the console is visible or input is disabled, so
    /// keys typed into the console do not trigger game actions. They read me, so Start must have
    /// run.
    /// </summary>
    public static bool GetKeyDown(KeyCode key)
    {
        if (Console.is_visible() || !me.input_enabled)
        {
            return false;
        }
        return Input.GetKeyDown(key);
    }

    public static bool GetKeyUp(KeyCode key)
    {
        if (Console.is_visible() || !me.input_enabled)
        {
            return false;
        }
        return Input.GetKeyUp(key);
    }

    public static bool GetKey(KeyCode key)
    {
        if (Console.is_visible() || !me.input_enabled)
        {
            return false;
        }
        return Input.GetKey(key);
    }

    public static bool GetMouseButtonDown(int n)
    {
        if(Console.is_visible() || !me.input_enabled)
        {
            return false;
        }
        return Input.GetMouseButtonDown(n);
    }

    public static bool GetMouseButtonUp(int n)
    {
        if (Console.is_visible() || !me.input_enabled)
        {
            return false;
        }
        return Input.GetMouseButtonUp(n);
    }

    public static float GetAxis(string s)
    {
        if (Console.is_visible() || !me.input_enabled)
        {
            return 0.0f;
        }
        return Input.GetAxis(s);
    }

    /// <summary>
    /// Plays a clip once through CameraController.me.audio unless the playsounds cvar is 0. While
    /// the notifier reports slowed-down play, it first tries the name with "_slow" appended. When
    /// that variant is missing, it falls back to the normal clip.
    /// </summary>
    public void play_sound(string name)
    {
        if (cv_playsounds.get_int() == 0) {
            return;
        }

        AudioClip ac = null;
        bool has = false;
        if (notifier != null && notifier.is_slowed_down()) {
            string sn = name + "_slow";
            has = sounds.TryGetValue(sn, out ac);
            if (!has) {
                ac = Resources.Load("sounds/" + sn, typeof(AudioClip)) as AudioClip;
                sounds.Add(sn, ac);
            }
            // A slow variant cached as null counts as missing, so the plain name is tried next.
            has = ac != null;
        }
        if (!has) {
            has = sounds.TryGetValue(name, out ac);
            }
        // A missing clip logs once and is cached as null; later calls find the key, skip the load
        // and play nothing.
        if (!has)
        {
            ac = Resources.Load("sounds/" + name, typeof(AudioClip)) as AudioClip;
            if (ac == null)
            {
                Debug.LogError("Sound not found: " + name);
            }
            sounds.Add(name, ac);
        }
        if (ac != null)
        {
            CameraController.me.audio.PlayOneShot(ac);
        }
    }

    public void play_forward_sound()
    {
        play_sound(g_forward_sounds[M.me.rand() % g_forward_sounds.Length]);
    }

    public void play_back_sound()
    {
        play_sound(g_back_sounds[M.me.rand() % g_back_sounds.Length]);
    }

    public void play_btn_sound()
    {
        play_sound(g_btn_sounds[M.me.rand() % g_btn_sounds.Length]);
    }

    public void play_pick_sound()
    {
        play_sound(g_pick_sounds[M.me.rand() % g_pick_sounds.Length]);
    }

    public void play_bone_sound()
    {
        play_sound(g_bone_sounds[M.me.rand() % g_bone_sounds.Length]);
    }

    /// <summary>
    /// Returns a cached font by name, or loads fonts/&lt;name&gt; from Resources. The loaded font
    /// is renamed to the requested name, so the next lookup with the same string matches it.
    /// </summary>
    public Font query_font(string name)
    {
        foreach (Font f in fonts)
        {
            if (f.name == name)
            {
                return f;
            }
        }

        Font ff = Resources.Load("fonts/" + name, typeof(Font)) as Font;
        if(ff==null)
        {
            Debug.LogError("Font not found: " + name);
            M.assert(false);
        }

        ff.name = name;
        fonts.Add(ff);
        return ff;
    }

    /// <summary>
    /// Returns a GUIStyle for one combination of font, font style, size, colour and anchor, and
    /// builds it on the first request. The combination is folded into the style's name, separated
    /// by spaces, so styles that differ in any of the five are separate cache entries.
    /// </summary>
    public GUIStyle query_style(string font, FontStyle font_style, int size, Color color, TextAnchor align)
    {
        uint cl = M.color_to_uint(color);
        string name = font + " " + font_style + " " + size + " " + cl.ToString("X") + " " + align;

        foreach (GUIStyle gs in styles)
        {
            if (gs.name == name)
            {
                return gs;
            }
        }

        GUIStyle st = new GUIStyle();
        st.name = name;
        st.font = query_font(font);
        st.fontStyle = font_style;
        st.fontSize = size;
        st.alignment = align;
        st.normal.textColor = color;

        styles.Add(st);
        return st;
    }

    /// <summary>
    /// Turns HUDF_* bits into a style by reading the alignment, style, face and size groups through
    /// their masks. Unset groups default to UpperLeft, Normal, arial and 14 points. A group value
    /// that is none of the listed cases, such as RIGHT | CENTER or two face bits at once, also gets
    /// that default.
    /// </summary>
    public GUIStyle query_style(uint flags, Color color)
    {
        TextAnchor align = 0;
        string font_name = "arial";
        FontStyle font_style = 0;
        int font_size = 14;

        switch (flags & HUDF_ALIGN_MASK)
        {
            case HUDF_RIGHT:
                align = TextAnchor.UpperRight;
                break;
            case HUDF_CENTER:
                align = TextAnchor.UpperCenter;
                break;
            case HUDF_MIDDLE:
                align = TextAnchor.MiddleLeft;
                break;
            case HUDF_BOTTOM:
                align = TextAnchor.LowerLeft;
                break;
            // Combined bits give the middle and bottom anchors; for example HUDF_CENTER |
            // HUDF_MIDDLE, value 6, gives MiddleCenter.
            case (HUDF_CENTER | HUDF_MIDDLE):
                align = TextAnchor.MiddleCenter;
                break;
            case (HUDF_CENTER | HUDF_BOTTOM):
                align = TextAnchor.LowerCenter;
                break;
            case (HUDF_RIGHT | HUDF_MIDDLE):
                align = TextAnchor.MiddleRight;
                break;
            case (HUDF_RIGHT | HUDF_BOTTOM):
                align = TextAnchor.LowerRight;
                break;
        }

        switch ( flags & HUDF_FONT_STYLE_MASK )
        {
            case HUDF_BOLD:
                font_style = FontStyle.Bold;
                break;

            case HUDF_ITALIC:
                font_style = FontStyle.Italic;
                break;

            case HUDF_ITALIC | HUDF_BOLD:
                font_style = FontStyle.BoldAndItalic;
                break;
            default:
                font_style = FontStyle.Normal;
                break;
        }

        switch ( flags & HUDF_FONT_MASK )
        {
            case HUDF_FONT_DECO_BOLD:
                font_name = "Trebuchet MS Bold";
                break;

            case HUDF_FONT_DECO:
                font_name = "Trebuchet MS";
                break;

            case HUDF_FONT_DECO_BOLD_IT:
                font_name = "Trebuchet MS Bold Italic";
                break;

            case HUDF_FONT_ARIAL_NARROW:
                font_name = "Arial Narrow";
                break;

            case HUDF_FONT_ARIAL_NARROW_BOLD:
                font_name = "Arial Narrow Bold";
                break;

            case HUDF_FONT_VERDANA_BOLD:
                font_name = "Verdana Bold";
                break;

            default:
                font_name = "arial";
                break;
        }

        // A zero or combined size value matches no case and keeps 14.
        switch (flags & HUDF_FONT_SIZE_MASK)
        {
            case HUDF_TINY:
                font_size = 10;
                break;

            case HUDF_SMALL:
                font_size = 12;
                break;

            case HUDF_LARGE:
                font_size = 16;
                break;

            case HUDF_HUGE:
                font_size = 26;
                break;

            case HUDF_GIANT:
                font_size = 36;
                break;
        }

        return query_style(font_name, font_style, font_size, color, align);
        
    }

    /// <summary>
    /// Linear search that returns the first element with this id, or null.
    /// </summary>
    public hud_elem_t find_elem(C.H id)
    {
        foreach (hud_elem_t el in elems)
        {
            if (el.id == id)
            {
                return el;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the last element in list order whose rect holds the point, which is the one drawn on
    /// top. Non-interactive elements are skipped unless find_any is set.
    /// </summary>
    public hud_elem_t find_elem_by_pos(float x, float y, bool find_any = false)
    {
        hud_elem_t found_el = null;
        foreach (hud_elem_t el in elems)
        {
            if (!find_any && !el.is_interactive())
            {
                continue;
            }

            if (M.INSIDE(x-el.r.x, 0, el.r.width-1) && M.INSIDE(y-el.r.y, 0, el.r.height-1))
            {
                found_el = el;
            }
        }
        return found_el;
    }

    /// <summary>
    /// Any open modal claims every point. Otherwise the point belongs to the HUD only when an
    /// interactive element lies under it.
    /// </summary>
    public bool is_belong_to_hud(float x, float y)
    {
        if (curr_modal_owner != 0)
        {
            return true;
        }

        foreach (hud_elem_t el in elems)
        {
            if (!el.is_interactive())
            {
                continue;
            }

            if (M.INSIDE(x - el.r.x, 0, el.r.width - 1) && M.INSIDE(y - el.r.y, 0, el.r.height - 1))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves el to just before before_el in the list, so el draws beneath it and loses hit tests to
    /// it.
    /// </summary>
    public void send_before(hud_elem_t el, hud_elem_t before_el)
    {
        elems.Remove(el);
        for (int i = 0; i < elems.Count; i++)
        {
            if (elems[i] == before_el)
            {
                elems.Insert(i, el);
                break;
            }
        }
    }

    /// <summary>
    /// Index 0 is drawn first, so the element ends up under everything else and is hit-tested last.
    /// </summary>
    public void send_to_back(hud_elem_t el)
    {
        elems.Remove(el);
        elems.Insert(0, el);
    }

    /// <summary>
    /// The end of the list is drawn last and is the first to be hit-tested.
    /// </summary>
    public void bring_to_front(hud_elem_t el)
    {
        elems.Remove(el);
        elems.Add(el);
    }

    /// <summary>
    /// Matching elements are collected first, because bring_to_front changes the list and a foreach
    /// over it would throw. Moving them in the order collected keeps their stacking relative to
    /// each other.
    /// </summary>
    public void bring_owner_to_front(uint owner)
    {
        List<hud_elem_t> lst = new List<hud_elem_t>();
        foreach (hud_elem_t el in elems)
        {
            if (el.owner == owner)
            {
                lst.Add(el);
            }
        }
        foreach (hud_elem_t el in lst)
        {
            bring_to_front(el);
        }
        lst = null;
    }

    /// <summary>
    /// Adds an element after checking its id. A duplicate id is rejected with a warning and the
    /// element is left out of the list, though the add_* wrappers still return it to the caller.
    /// The handler's start runs only for an element that was actually added.
    /// </summary>
    public void add_elem(hud_elem_t el)
    {
        if (el.owner == 0)
        {
            Debug.LogWarning("HUD elem " + el.id + " zero owner");
        }
        hud_elem_t el_found = find_elem(el.id);
        if (el_found != null)
        {
            Debug.LogWarning("HUD elem " + el.id + " already present");
            return;
        }

        elems.Add(el);

        if (el.handler != null)
        {
            el.handler.start();
        }
    }

    /// <summary>
    /// Drops every element and every modal entry and forgets the progress window. It does not go
    /// through pop_curr_modal, so modal_was_closed stays as it was.
    /// </summary>
    public void clear()
    {
        elems.Clear();
        modal_stack.Clear();
        curr_modal_owner = 0;
        progress_owner = 0;
    }

    /// <summary>
    /// Rect with a fixed colour in f_color; the overload below stores a colour cvar in cv_color
    /// instead.
    /// </summary>
    public hud_elem_t add_rect(C.H id, int x, int y, int w, int h, Color color, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.RECT, id, x, y, w, h, String.Empty, flags, owner);
        el.f_color = color;
        add_elem(el);
        return el;
    }

    public hud_elem_t add_rect(C.H id, int x, int y, int w, int h, cvar_t color, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.RECT, id, x, y, w, h, String.Empty, flags, owner);
        el.cv_color = color;
        add_elem(el);
        return el;
    }

    public hud_elem_t add_gradient(C.H id, int x, int y, int w, int h, gradient_t g, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.GRADIENT, id, x, y, w, h, String.Empty, flags, owner);
        el.gradient = g;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Starts a column of equal-width buttons. x is the anchor: align -1 puts the left edge at x, 0
    /// centres the column on x and 1 puts the right edge at x. h is each button's height and dy the
    /// step from one top to the next.
    /// </summary>
    public void begin_btn_column(int x, int y, int h, int dy, int align, uint owner)
    {
        btn_refs.Clear();
        btn_x = x;
        btn_y = y;
        btn_h = h;
        btn_dy = dy;
        btn_align = align;
        btn_owner = owner;
    }

    public void add_btn_to_column(C.H id, String label, uint flags = 0)
    {
        btn_refs.Add(new btn_ref_t(id, label, flags));
    }

    /// <summary>
    /// Sizes every queued button to the widest localized label measured with "WW" appended as
    /// padding, then places the buttons downward from btn_y. If the widest measures 120 px, align 0
    /// with btn_x 400 gives X = 340. An align value outside -1..1 keeps X = btn_x.
    /// </summary>
    public hud_elem_t[] end_btn_column()
    {
        int W = 0;
        foreach (btn_ref_t r in btn_refs)
        {
            GUIStyle st = query_style(r.flags, Color.white);
            Vector2 v = st.CalcSize(new GUIContent(get_string(r.label) + "WW"));
            M.set_max(ref W, (int)v.x);
        }

        int X = btn_x;
        int Y = btn_y;
        switch (btn_align)
        {
            case -1:
                X = btn_x;
                break;
            case 0:
                X = btn_x - W / 2;
                break;
            case 1:
                X = btn_x - W;
                break;
        }

        List<hud_elem_t> btns = new List<hud_elem_t>();
        foreach (btn_ref_t r in btn_refs)
        {
            hud_elem_t el = add_button(r.id, X, Y, W, btn_h, r.label, r.flags, btn_owner);
            Y += btn_dy;
            btns.Add(el);
        }

        return btns.ToArray();
    }

    /// <summary>
    /// Frame with the given line width, drawn as four rects by draw_frame in OnGUI.
    /// </summary>
    public hud_elem_t add_frame(C.H id, int x, int y, int w, int h, int line_width, Color c, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.FRAME, id, x, y, w, h, String.Empty, flags, owner);
        add_elem(el);
        el.line_width = line_width;
        el.f_color = c;
        return el;
    }

    public hud_elem_t add_button(C.H id, int x, int y, Vector2 s, string label, uint flags = 0, uint owner = 0)
    {
        return add_button(id, x, y, (int)s.x, (int)s.y, label, flags, owner);
    }

    public hud_elem_t add_button(C.H id, Rect r, string label, uint flags = 0, uint owner = 0)
    {
        return add_button(id, (int)r.x, (int)r.y, (int)r.width, (int)r.height, label, flags, owner);
    }

    /// <summary>
    /// A negative w sizes the button to its localized label plus -w pixels; w = -20 with an 80 px
    /// label gives a width of 100.
    /// </summary>
    public hud_elem_t add_button(C.H id, int x, int y, int w, int h, string label, uint flags = 0, uint owner = 0)
    {
        if (w < 0)
        {
            Vector2 v = get_string_size(flags, get_string(label));
            w = (int)v.x - w;
        }
        hud_elem_t el = new hud_elem_t(HUD_ELEM.BUTTON, id, x, y, w, h, label, flags, owner);
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Button drawn from an image array. Its size is the rect of image img1 times scale, and
    /// arrbtn_hud_renderer_t receives the four image indices and the scale.
    /// </summary>
    public hud_elem_t add_button_arr(C.H id, int x, int y, hud_img_array_t arr, int img1, int img2, int img3, int img4, float scale, uint flags = 0, uint owner = 0)
    {
        hud_img_rect_t r = arr.get_rect(img1);
        int w = (int)(r.W * scale);
        int h = (int)(r.H * scale);

        hud_elem_t el = new hud_elem_t(HUD_ELEM.BUTTON, id, x, y, w, h, String.Empty, flags, owner);
        add_elem(el);
        el.hud_renderer = new arrbtn_hud_renderer_t(arr, img1, img2, img3, img4, scale);
        return el;
    }

    public hud_elem_t add_label(C.H id, int x, int y, Vector2 s, string label, Color color, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = add_label(id, x, y, (int)s.x, (int)s.y, label, color, flags, owner);
        return el;
    }


    /// <summary>
    /// Label that acts as a button and is sized from its text. hover_color is stored as the colour
    /// used under the pointer.
    /// </summary>
    public hud_elem_t label_button(C.H id, int x, int y, string label, Color color, Color hover_color, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = add_label(id, x, y, 0, 0, label, color, flags | HUDF_ACT_AS_BUTTON, owner);
        el.f_color_hover = hover_color;
        return el;
    }
    
    /// <summary>
    /// A zero width or height means the label is measured with a dot on each side as padding, and x
    /// or y is treated as the alignment anchor. Centred text at x = 200 that measures 60 px starts
    /// at 170; right-aligned, it starts at 140. The label is measured exactly as passed.
    /// </summary>
    public hud_elem_t add_label(C.H id, int x, int y, int w, int h, string label, Color color, uint flags = 0, uint owner = 0)
    {
        if (w == 0)
        {
            w = (int)query_style(flags, color).CalcSize(new GUIContent("." + label + ".")).x;

            switch (flags & HUDF_H_ALIGN_MASK)
            {
                case HUDF_CENTER:
                    x -= w / 2;
                    break;
                case HUDF_RIGHT:
                    x -= w;
                    break;
            }
        }
        if (h == 0)
        {
            h = (int)query_style(flags, color).CalcSize(new GUIContent("." + label + ".")).y;

            switch (flags & HUDF_V_ALIGN_MASK)
            {
                case HUDF_MIDDLE:
                    y -= h / 2;
                    break;
                case HUDF_BOTTOM:
                    y -= h;
                    break;
            }
        }

        hud_elem_t el = new hud_elem_t(HUD_ELEM.LABEL, id, x, y, w, h, label, flags, owner);
        el.f_color = color;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// The background rect is added first, so the label draws over it. Both share the owner and are
    /// removed together by delete_by_owner.
    /// </summary>
    public hud_elem_t add_label_with_rect(C.H id, int x, int y, int w, int h, string text, Color color, Color rect_color, uint flags = 0, uint owner = 0)
    {
        add_rect(C.H.AUTO_ID, x, y, w, h, rect_color, 0, owner);
        return add_label(id, x, y, w, h, text, color, flags, owner);
    }

    public hud_elem_t add_text_field(C.H id, int x, int y, int w, int h, string text, Color color, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.TEXT_FIELD, id, x, y, w, h, text, flags, owner);
        el.f_color = color;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Measures the localized label and shifts x by align (-1 left, 0 centre, 1 right). It then
    /// passes the measured size on, so add_label does not align the label a second time.
    /// </summary>
    public hud_elem_t label_button(C.H id, int x, int y, int align, string label, Color color, Color color_hover, uint flags, uint owner)
    {
        string s = get_string(label);
        Vector2 v = query_style(flags, color).CalcSize(new GUIContent(s));
        int w = (int)v.x;
        switch (align)
        {
            case -1:
                break;
            case 0:
                x -= w / 2;
                break;
            case 1:
                x -= w;
                break;
        }

        hud_elem_t el = add_label(id, x, y, v, label, color, flags | HUDF_ACT_AS_BUTTON, owner);
        el.f_color_hover = color_hover;
        return el;
    }

    /// <summary>
    /// Builds a label menu only for items that have a URL. Pairs with an empty URL are removed from
    /// both arrays in step, and null is returned when none remain. Each created label gets its URL,
    /// so a click opens the URL instead of sending a button event.
    /// </summary>
    public hud_elem_t[] label_menu_urls(
        int x,              // x-coord of leftmost button
        int y,              // y-coord of all buttons
        int width,          // total width
        int align,          // left-center-right
        string[] str_items_ids,   // item names
        string[] urls,      // items urls
        Color color,        // item label color
        Color color_hover,  // item label color on mouse hover
        uint flags,           // string flags
        uint owner

        )
    {
        // i advances only when nothing was removed, because a removal shifts the next item into
        // slot i.
        for (int i = 0; i < str_items_ids.Length; )
        {
            if (urls[i] == String.Empty)
            {
                str_items_ids = M.remove_from_string_array(str_items_ids, i);
                urls = M.remove_from_string_array(urls, i);
            }
            else
            {
                ++i;
            }
        }
        if (str_items_ids.Length == 0)
        {
            return null;
        }

        hud_elem_t[] els = label_menu(x, y, width, align, str_items_ids, null, color, color_hover, flags, owner);
        for (int i = 0; i < els.Length; i++)
        {
            els[i].url = urls[i];
        }
        return els;
    }

    /// <summary>
    /// Lays out a row of clickable labels. Each item takes its localized width plus 24 px and sits
    /// 12 px into its slot, and every item but the last is followed by a "|" separator. Two items
    /// of 50 and 70 px give a total of 168; with align 0 and width 400, x moves right by 116.
    /// </summary>
    public hud_elem_t[] label_menu(
        int x,              // x-coord of leftmost button
        int y,              // y-coord of all buttons
        int width,          // total width
        int align,          // left-center-right
        string[] str_items_ids, // item names
        C.H[] id_items,     // id's array
        Color color,        // item label color
        Color color_hover,  // item label color on mouse hover
        uint flags,           // string flags
        uint owner
        )
    {
        int n = str_items_ids.Length;
        int[] w = new int[n];
        string[] s = new string[str_items_ids.Length];
        for (int i = 0; i < n; i++)
        {
            s[i] = get_string(str_items_ids[i]);
        }

        int totw = 0;
        for (int i = 0; i < n; i++)
        {
            w[i] = (int)get_string_size(0, s[i]).x;
            totw += w[i] + 24;
        }
        int h = (int)get_string_size(0, "Ag").y;
        switch (align)
        {
            case -1:
                break;
            case 0:
                x += (width - totw) / 2;
                break;
            case 1:
                x += (width - totw);
                break;
        }

        hud_elem_t[] items = new hud_elem_t[n];
        for (int i = 0; i < n; i++)
        {
            C.H id = id_items != null ? id_items[i] : C.H.AUTO_ID;
            hud_elem_t e = add_label(id, x + 12, y, w[i], h, s[i], Color.white, (HUDF_ACT_AS_BUTTON | flags), owner);
            e.f_color = color;
            e.f_color_hover = color_hover;
            items[i] = e;
            x += w[i] + 24;

            // The separator is parented to its item, so delete_elem or delete_by_id on the item
            // removes the separator too.
            if (i < n - 1)
            {
                hud_elem_t e2 = add_label(C.H.AUTO_ID, x - 2, y, 1, h, "|", Color.white, flags, owner);
                e2.f_color = C.me.white_75;
                e2.parent_id = e.id;
            }
        }

        return items;
    }

    public hud_elem_t add_link(C.H id, int x, int y, int w, int h, string label, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.LINK, id, x, y, w, h, label, flags, owner);
        el.f_color = Color.white;
        add_elem(el);
        return el;
    }

    public hud_elem_t add_box(C.H id, int x, int y, int w, int h, string label = "", uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.BOX, id, x, y, w, h, label, flags, owner);
        add_elem(el);
        return el;
    }


    /// <summary>
    /// The element is sized from the texture's own pixel size.
    /// </summary>
    public hud_elem_t add_image(C.H id, int x, int y, Texture2D tex, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.IMAGE, id, x, y, tex.width, tex.height, String.Empty, flags, owner);
        el.texture = tex;
        el.flags |= HUDF_TEXTURE;
        add_elem(el);
        return el;
    }

    public hud_elem_t add_image(C.H id, int x, int y, int w, int h, string texture = "", uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.IMAGE, id, x, y, w, h, texture, flags | HUDF_TEXTURE, owner);
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Draws one entry of an image array; the element takes that entry's W and H as its size.
    /// </summary>
    public hud_elem_t add_image2(C.H id, int x, int y, hud_img_array_t arr, int img, uint flags = 0, uint owner = 0)
    {
        hud_img_rect_t r = arr.get_rect(img);
        hud_elem_t el = new hud_elem_t(HUD_ELEM.IMAGE2, id, x, y, r.W, r.H, String.Empty, flags, owner);
        el.img_arr = arr;
        el.img_ind = img;
        add_elem(el);
        return el;
    }

    public hud_elem_t add_image3(C.H id, int x, int y, int w, int h, Texture2D tex, Rect tc, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.IMAGE3, id, x, y, w, h, String.Empty, flags, owner);
        el.texture = tex;
        el.texcoords = tc;
        el.flags |= HUDF_TEXTURE;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// HUDF_TOUCH_CAPTURE is always added, so a press inside starts a capture and the drags and the
    /// release go to the handler. The handler and the element point at each other.
    /// </summary>
    public hud_elem_t add_custom_list(C.H id, int x, int y, int w, int h, hud_custom_list_handler_t handler, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.CUSTOM_LIST, id, x, y, w, h, String.Empty, flags | HUDF_TOUCH_CAPTURE, owner);
        el.handler = handler;
        handler.el = el;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Builds a string list between two black strips. top_h is raised to at least one line height,
    /// the list starts below it and ends one line above the bottom. With y 100, h 300, top_h 10 and
    /// a 16 px line, the list spans 116 to 384 and the bottom strip 384 to 400. The strips are
    /// added after the list, so they draw over its edges.
    /// </summary>
    public hud_elem_t add_list(C.H id, int x, int y, int w, int h, List<string> lst, int top_h, uint flags = 0, uint owner = 0)
    {
        // create custom elem as list
        string_list_handler_t lst_h = new string_list_handler_t(lst);
        int y_offs = (int)query_style(flags, Color.white).CalcSize(new GUIContent("Ag")).y;

        M.set_max(ref top_h, y_offs);
        hud_elem_t el = add_custom_list(id, x, y + top_h, w, h - y_offs - top_h, lst_h, flags, owner);

        // we need venetian lines
        add_rect(C.H.AUTO_ID, x, y, w, top_h, Color.black, 0, owner);
        add_rect(C.H.AUTO_ID, x, y + h - y_offs, w, y_offs, Color.black, 0, owner);
        return el;
    }

    public hud_elem_t add_custom(C.H id, int x, int y, int w, int h, hud_handler_t handler, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.CUSTOM_ELEM, id, x, y, w, h, String.Empty, flags, owner);
        el.handler = handler;
        handler.el = el;
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Rich text element whose rich_text_handler_t lays out and draws the text. HUDF_TOUCH_CAPTURE
    /// is added so that drags over it go to the handler.
    /// </summary>
    public hud_elem_t add_rich_text(C.H id, int x, int y, int w, int h, String text, Color color, formatter_t formatter, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.CUSTOM_ELEM, id, x, y, w, h, String.Empty, flags | HUDF_TOUCH_CAPTURE, owner);
        rich_text_handler_t rth = new rich_text_handler_t();
        el.handler = rth;
        el.f_color = color;
        rth.el = el;
        rth.set_text(text, formatter);
        add_elem(el);
        return el;
    }

    public hud_elem_t add_ias_row(C.H id, int x, int y, int w, int h, ia_row_entry_t[] ias, uint flags = 0, uint owner = 0)
    {
        hud_elem_t el = new hud_elem_t(HUD_ELEM.CUSTOM_ELEM, id, x, y, w, h, String.Empty, flags | HUDF_TOUCH_CAPTURE, owner);
        ias_row_handler_t r_h = new ias_row_handler_t();
        el.handler = r_h;
        r_h.el = el;
        r_h.init(ias);
        add_elem(el);
        return el;
    }

    /// <summary>
    /// Rich text over a background, inset by x_margin on each side, with bars of rect_height above
    /// and below. The background and the bars are made children of id, so deleting the text element
    /// by id removes them as well.
    /// </summary>
    public hud_elem_t add_rich_text_w_rects(
        Color bg_color,
        Color rect_color,
        int rect_height,
        int x_margin,
        C.H id, int x, int y, int w, int h, String text, Color color,
        formatter_t formatter, uint flags = 0, uint owner = 0)
    {
        hud_elem_t bg_el = add_rect(C.H.AUTO_ID, x, y, w, h, bg_color, 0, owner);

        hud_elem_t main_el = add_rich_text(id, x + x_margin, y, w - 2 * x_margin, h, text, color, formatter, flags, owner);

        hud_elem_t top_rect_el = add_rect(C.H.AUTO_ID, x, y - rect_height, w, rect_height, rect_color, 0, owner);
        hud_elem_t botton_rect_el = add_rect(C.H.AUTO_ID, x, y + h, w, rect_height, rect_color, 0, owner);

        bg_el.parent_id = top_rect_el.parent_id = botton_rect_el.parent_id = id;

        return main_el;
    }

    /// <summary>
    /// First element in list order with this owner, or null. begin_box and login_box use it to tell
    /// whether a box already exists.
    /// </summary>
    public hud_elem_t find_first_by_owner(uint owner)
    {
        foreach (hud_elem_t el in elems)
        {
            if (el.owner == owner)
            {
                return el;
            }
        }
        return null;
    }

    /// <summary>
    /// Removes every element whose parent_id is id, depth first, so grandchildren go before their
    /// parent. Index i stays put after a removal because the next element slides into that slot.
    /// The returned count covers direct children only.
    /// </summary>
    private int delete_elem_childs(C.H id)
    {
        int i = 0;
        int count = 0;
        while (i < elems.Count)
        {
            if (elems[i].parent_id == id)
            {
                delete_elem_childs(elems[i].id);
                elems.RemoveAt(i);
                count++;
                continue;
            }
            i++;
        }
        return count;
    }

    /// <summary>
    /// Selects the targets of an animation: by elem_group when ANIMF_BY_GROUP is set, else by owner
    /// when ANIMF_BY_OWNER is set, else the single element whose id equals the value. It returns
    /// null rather than an empty list.
    /// </summary>
    public List<hud_elem_t> get_elems_by(uint id, uint flags)
    {
        List<hud_elem_t> lst = new List<hud_elem_t>();

        if ((flags & ivy_anim_t.ANIMF_BY_GROUP) != 0)
        {
            foreach (hud_elem_t el in elems)
            {
                if (el.elem_group == id)
                {
                    lst.Add(el);
                }
            }
        }
        else
        if ((flags & ivy_anim_t.ANIMF_BY_OWNER) != 0)
        {
            foreach (hud_elem_t el in elems)
            {
                if (el.owner == id)
                {
                    lst.Add(el);
                }
            }
        }
        else
        {
            hud_elem_t el = find_elem((C.H)id);
            if (el != null)
            {
                lst.Add(el);
            }
        }

        if (lst.Count == 0)
        {
            return null;
        }

        return lst;
    }

    /// <summary>
    /// Starts a scale animation on each target. Only the first target keeps ANIMF_NOTIFY, because
    /// the flag is cleared after the first ivy_anim_t is made, so at most one finish event fires
    /// per call. With no delay, the animation's current value is written to the element at once.
    /// </summary>
    public void animate_scale(uint id, float s, float time, uint flags, C.CODE code = C.CODE.UNDEFINED, float delay = 0.0f)
    {
        List<hud_elem_t> lst = get_elems_by(id, flags);

        if (lst == null)
        {
            return;
        }

        foreach (hud_elem_t el in lst)
        {
            el.anim_scale = new ivy_anim_t(flags);
            flags &= ~ivy_anim_t.ANIMF_NOTIFY;
            if ((flags & ivy_anim_t.ANIMF_RELATIVE) != 0)
            {
                s += el.scale;
            }
            el.anim_scale.animate_f2(el.scale, s, time, delay);
            el.anim_scale.Ct.code = code;
            if (delay == 0.0f)
            {
                el.scale = el.anim_scale.get_f();
            }
        }
    }

    public void animate_pos(uint id, float x, float y, float time, uint flags, C.CODE code = C.CODE.UNDEFINED, float delay = 0.0f)
    {
        List<hud_elem_t> lst = get_elems_by(id, flags);
        if (lst == null)
        {
            return;
        }

        foreach (hud_elem_t el in lst)
        {
            el.anim_pos = new ivy_anim_t(flags);
            flags &= ~ivy_anim_t.ANIMF_NOTIFY;

            Vector2 v1 = new Vector2(el.r.x, el.r.y);
            Vector2 v2 = new Vector2(x, y);
            // With ANIMF_RELATIVE, (x, y) is an offset added to each element's own start position.
            if ((flags & ivy_anim_t.ANIMF_RELATIVE) != 0)
            {
                v2 += v1;
            }

            el.anim_pos.animate_v2(v1, v2, time, delay);
            el.anim_pos.Ct.code = code;
            if (delay == 0.0f)
            {
                el.r.x = el.anim_pos.get_v2().x;
                el.r.y = el.anim_pos.get_v2().y;
            }
        }
    }

    /// <summary>
    /// Fades each target from its current colour. With ANIMF_ALPHAONLY, the target keeps the start
    /// RGB and its alpha is multiplied by the current alpha, so fading to 0.5 from 0.8 ends at 0.4.
    /// </summary>
    public void animate_color(uint id, Color color, float time, uint flags, C.CODE code = C.CODE.UNDEFINED, float delay = 0.0f)
    {
        List<hud_elem_t> lst = get_elems_by(id, flags);

        if (lst == null)
        {
            return;
        }

        foreach (hud_elem_t el in lst)
        {
            Color v1 = el.get_color();
            Color v2 = color;

            el.anim_color = new ivy_anim_t(flags);
            flags &= ~ivy_anim_t.ANIMF_NOTIFY;

            if ((flags & ivy_anim_t.ANIMF_ALPHAONLY) != 0)
            {
                v2.r = v1.r;
                v2.g = v1.g;
                v2.b = v1.b;

                v2.a *= v1.a;
            }

            el.anim_color.animate_v4(v1, v2, time, delay);
            el.anim_color.Ct.code = code;
            if (delay == 0.0f)
            {
                // The cvar link is dropped and f_color takes the animated value.
                el.cv_color = null;
                el.f_color = (Color)el.anim_color.get_v4();
            }
        }
    }

    /// <summary>
    /// Bounding rect of an owner's elements. It starts from the first one's rect and folds in the
    /// rest with M.rect_resize. An owner with no elements gives an empty Rect.
    /// </summary>
    public Rect owner_rect(uint owner)
    {
        int z = 0;
        Rect r = new Rect();
        foreach (hud_elem_t el in elems)
        {
            if (el.owner == owner)
            {
                if (z == 0)
                {
                    r = el.r;
                }
                else
                {
                    M.rect_resize(ref r, el.r);
                }
                z++;
            }
        }

        return r;
    }

    /// <summary>
    /// Removes every element of the owner; the index advances only past elements that stay.
    /// </summary>
    public void delete_by_owner(uint owner)
    {
        int i = 0;
        while (i < elems.Count)
        {
            if (elems[i].owner == owner)
            {
                elems.RemoveAt(i);
                continue;
            }
            i++;
        }
    }

    public void delete_by_owner_and_type(uint owner, HUD_ELEM type)
    {
        int i = 0;
        Console.echo("delete_by_owner_and_type ( " + owner + ", " + type);
        while (i < elems.Count)
        {
            if (elems[i].owner == owner && elems[i].type == type)
            {
                Console.echo("found: " + elems[i].label);
                elems.RemoveAt(i);
                continue;
            }
            i++;
        }
    }

    /// <summary>
    /// The children are removed first, then the element itself.
    /// </summary>
    public void delete_elem(hud_elem_t el)
    {
        delete_elem_childs(el.id);
        elems.Remove(el);
    }

    /// <summary>
    /// Removes the first element with this id, then its children; the loop stops after one match.
    /// </summary>
    public void delete_by_id(C.H id)
    {
        for (int i = 0; i < elems.Count; i++)
        {
            hud_elem_t el = elems[i];
            if (el.id == id)
            {
                elems.RemoveAt(i);
                // remove childs
                delete_elem_childs(id);
                break;
            }
        }
    }

    public void show_elem(C.H id, bool show)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.set_visible(show);
    }

    public void set_elem_label(C.H id, String s)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.label = s;
    }

    public void set_elem_color(C.H id, Color c)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.f_color = c;
    }

    public void set_elem_colors_h(C.H id, Color c, Color c_h)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.f_color = c;
        el.f_color_hover = c_h;
    }

    public void set_elem_flag(C.H id, uint f, bool s)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        M.SET_FLAG(ref el.flags, f, s);
    }

    /// <summary>
    /// Pixel width of an element's current label in its own style, or 0 for an unknown id.
    /// </summary>
    public int get_label_width(C.H id)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return 0;
        }
        GUIStyle s = el.query_style();
        return (int)s.CalcSize(new GUIContent(el.label)).x;
    }

    /// <summary>
    /// Size of the text in the style chosen by flags. White is passed only so that every size query
    /// shares one cached style per flag set.
    /// </summary>
    public Vector2 get_string_size(uint flags, string str)
    {
        GUIStyle s = query_style(flags, Color.white);
        return s.CalcSize(new GUIContent(str));
    }

    /// <summary>
    /// Shortens text so it fits w: first by halving, then by removing one character at a time and
    /// appending "..".
    /// </summary>
    public String cut_string_to_fit_width(uint flags, string str, float w)
    {
        GUIStyle s = query_style(flags, Color.white);
        return cut_string_to_fit_width(s, str, w);
    }

    /// <summary>
    /// Text narrower than w is returned unchanged. Otherwise the label is halved until the half
    /// fits, keeping the shortest prefix that still did not fit. Then each round strips trailing
    /// dots, drops one character and appends "..": "Abcdefgh" becomes "Abcdefg..", then "Abcdef..",
    /// until it fits or is three characters or fewer.
    /// </summary>
    public String cut_string_to_fit_width(GUIStyle style, String str, float w)
    {
        String new_label = str;
        char[] buff_character_reject = "." .ToCharArray();
        if (style.CalcSize(new GUIContent(str)).x < w)
        {
            return str;
        }

        String half_label;
        while (true)         // cut the half
        {
            half_label = new_label.Substring(0, new_label.Length / 2);
            if (style.CalcSize(new GUIContent(half_label)).x < w)
            {
                break;
            }
            else
            {
                new_label = half_label;
            }
        }

        for (; new_label.Length > 3; new_label = new_label.Substring(0, new_label.Length-1), new_label += "..")
        {
            Vector2 vr = style.CalcSize(new GUIContent(new_label));
            if (vr.x < w)
            {
                break;
            }
            new_label = new_label.TrimEnd(buff_character_reject);
        }

        return new_label;
    }

    public void set_elem_rect(C.H id, float x, float y, float w, float h)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.r.Set(x, y, w, h);
    }

    public void set_elem_pos(C.H id, float x, float y)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        el.r.x = x;
        el.r.y = y;
    }

    public Rect get_elem_rect(C.H id)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return new Rect(0,0,0,0);
        }
        return el.r;
    }

    /// <summary>
    /// Enabling clears HUDF_DISABLED; a disabled button draws in BTN_STATE.DISABLED and ignores
    /// hover.
    /// </summary>
    public void enable_item(C.H id, bool b)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return;
        }
        M.SET_FLAG(ref el.flags, HUDF_DISABLED, !b);
    }

    /// <summary>
    /// An unknown id counts as disabled.
    /// </summary>
    public bool is_enabled(C.H id)
    {
        hud_elem_t el = find_elem(id);
        if (el == null)
        {
            return false;
        }
        return ((el.flags & HUDF_DISABLED) == 0);
    }

    public void enable_and_set_item_color(C.H id, bool b, Color c_en, Color c_dis)
    {
        enable_item(id, b);
        set_elem_color(id, b ? c_en : c_dis);
    }

    /// <summary>
    /// Builds a centred in-game menu whose buttons share one width: 1.25 times the widest bold text
    /// among the title and labels, plus three button heights. Buttons are spaced a third of a
    /// height apart, so max_w 100 and h 30 give a width of 215 and a gap of 10. The first button's
    /// id becomes curr_modal_first, so button numbers start at 0.
    /// </summary>
    public void ingame_menu(string title, string[] buttons, uint owner)
    {
        // calc largest width
        GUIStyle style = query_style(HUDF_BOLD, Color.white);
        int max_w = (int)style.CalcSize(new GUIContent(title)).x;
        foreach (string s in buttons)
        {
            M.set_max(ref max_w, (int)style.CalcSize(new GUIContent(s)).x);
        }

        begin_box(title, new string[] { "default" }, 0, owner, 0, 0);
        box.body_border_x *= 2;
        box.body_border_y *= 4;
        box.styleflags_title |= HUDF_CENTER;

        int y = 0;
        int h = box.btn_height;

        int w = (int)(1.25f * max_w + 3 * h);
        int dy = h / 3;

        for (int i = 0; i < buttons.Length; i++)
        {
            hud_elem_t el = new hud_elem_t(
                HUD_ELEM.BUTTON, C.H.AUTO_ID, 0, y, w, h, buttons[i],
                HUDF_INGAME_MENU | HUDF_BOLD | HUDF_CENTER, curr_modal_owner);
            el.hud_renderer = me.mb_igm_buttons_renderer;

            add_elem(el);

            if (i == 0)
            {
                set_curr_modal_first(el.id);
            }
            y += h + dy;
        }

        box.buttons = null;
        end_box(-1, -1);
    }

    public bool is_progress_visible()
    {
        return progress_owner != 0;
    }

    /// <summary>
    /// Replaces the hint text and lays the window out again around the text's new height. The body
    /// is 100 px plus the text height plus 20, centred vertically. A 40 px hint on a 600 px screen
    /// gives a 160 px body at y 220, the bar frame at 260 and the hint at 300.
    /// </summary>
    public void set_progress_hint(string _hint)
    {
        string hint = get_string("l_progress_hint") + _hint;
        rich_text_handler_t rth = (rich_text_handler_t)hint_el.handler;
        rth.set_text(hint, null);
        hint_el.r.height = rth.text_height + 1;

        int h_total = 100 + rth.text_height + 20;
        int h = (HH - h_total) / 2;
        int y = h + 40;
        int y_offs = 30;

        hint_el.r.y = y + y_offs + 10;
        progress_body.r.y = h;
        progress_body.r.height = h_total;
        progress_label.r.y = h + 15;
        progress_frame.r.y = y;
        y += 4;
        // The bar parts no longer exist once hide_progress has swapped them for the continue
        // button.
        if (progress_rect != null)
        {
            progress_rect.r.y = y;
            progress_el.r.y = y;
            progress_perc.r.y = y;
        }

        if (progress_hide != null)
        {
            progress_hide.r.y = y;
        }
        progress_next_hint.r.y = (int)(hint_el.r.y + hint_el.r.height) + 5;
    }

    /// <summary>
    /// Shows a modal progress window with a hint and a "next hint" link below it. If a progress
    /// window already exists, it is closed with force and nothing new is shown.
    /// </summary>
    public void show_progress_with_hint(string _text, string _hint)
    {
        Console.echo("show_progress_with_hint()");
        if (progress_owner != 0)
        {
            // we should never go here
            Console.echo("show_progress_with_hint() warning: progress_owner=" + progress_owner);
            hide_progress(true);
            return;
        }

        string s = me.get_string(_text);

        progress_owner = auto_owner++;
        push_curr_modal(progress_owner);

        int w = 400;
        int x = (WW - w) / 2;

        string hint = get_string("l_progress_hint") + _hint;
        // The hint is created 1000 px tall, then cut to the handler's measured text_height plus
        // one.
        hint_el = add_rich_text(C.H.AUTO_ID, x + 10, 0, w - 20, 1000, hint, C.me.white_80, null, 0, progress_owner);

        rich_text_handler_t rth = (rich_text_handler_t)hint_el.handler;
        hint_el.r.height = rth.text_height + 1;

        int h_total = 100 + rth.text_height + 20;
        int h = (HH - h_total) / 2;

        int bx = x + 4;
        int by = h + 40;
        int bw = w - 8;
        int bh = 30;
        hint_el.r.y = by + bh + 10;

        Console.echo("show_progress_with_hint()-20");
        progress_body = me.add_gradient(C.H.AUTO_ID, x, h, w, h_total, me.gr_blue_body, 0, progress_owner);
        s = cut_string_to_fit_width(0, s, w - 8);
        progress_label = new hud_elem_t(HUD_ELEM.LABEL, C.H.AUTO_ID, x + 4, h + 15, w - 8, 20, s, HUDF_CENTER, progress_owner);
        add_elem(progress_label);
        progress_frame = add_frame(C.H.AUTO_ID, bx, by, bw, bh, 1, C.me.white_70, 0, progress_owner);

        bx += 4;
        by += 4;
        bw -= 8;
        bh -= 8;

        // The inner track and the fill sit 4 px inside the frame. The fill starts 1 px wide, and
        // set_progress widens it.
        progress_rect = add_rect(C.H.AUTO_ID, bx, by, bw, bh, C.me.white_20, 0, progress_owner);
        progress_el = add_rect(C.H.AUTO_ID, bx, by, 1, bh, C.me.white_70, 0, progress_owner);
        progress_perc = add_label(C.H.AUTO_ID, bx, by, bw, bh, String.Empty, C.me.white_100, HUDF_SHADOW | HUDF_CENTER | HUDF_MIDDLE, progress_owner);
        progress_bar_width = bw;

        // The hint was added before the body gradient; without this it would draw underneath the
        // gradient.
        bring_to_front(hint_el);

        string next_hint = get_string("btn_progress_next_hint");
        Vector2 v = get_string_size(0, next_hint);
        int next_hint_x = x + w - 10 - (int)v.x;
        int next_hint_y = (int)(hint_el.r.y + hint_el.r.height) + 5;
        progress_next_hint = me.add_label(C.H.NEXT_HINT, next_hint_x, next_hint_y, v, next_hint,
            C.me.white_75, HUDF_UNDERLINE | HUDF_ACT_AS_BUTTON, progress_owner);
        progress_next_hint.f_color_hover = C.me.white_100;

        is_progress_with_hint = true;
        Console.echo("show_progress_with_hint()-done");
    }

    /// <summary>
    /// Plain progress window of 400 by 100 px, centred on screen. A second call while a window is
    /// shown is ignored.
    /// </summary>
    public void show_progress(string _text)
    {
        if (progress_owner != 0)
        {
            return;
        }

        string s = me.get_string(_text);

        progress_owner = auto_owner++;
        push_curr_modal(progress_owner);

        int w = 400;
        int h = 100;
        int x = (WW - w) / 2;
        int y = (HH - h) / 2;

        int bx = x + 4;
        int by = y + 40;
        int bw = w - 8;
        int bh = 30;

        me.add_gradient(C.H.AUTO_ID, x, y, w, h, me.gr_blue_body, 0, progress_owner);
        s = cut_string_to_fit_width(0, s, w - 8);
        add_elem(new hud_elem_t(HUD_ELEM.LABEL, C.H.AUTO_ID, x + 4, y + 15, w - 8, 20, s, HUDF_CENTER, progress_owner));
        add_frame(C.H.AUTO_ID, bx, by, bw, bh, 1, C.me.white_70, 0, progress_owner);

        bx += 4;
        by += 4;
        bw -= 8;
        bh -= 8;

        add_rect(C.H.AUTO_ID, bx, by, bw, bh, C.me.white_20, 0, progress_owner);
        progress_el = add_rect(C.H.AUTO_ID, bx, by, 1, bh, C.me.white_70, 0, progress_owner);
        progress_perc = add_label(C.H.AUTO_ID, bx, by, bw, bh, String.Empty, C.me.white_100, HUDF_SHADOW | HUDF_CENTER | HUDF_MIDDLE, progress_owner);
        progress_bar_width = bw;

        is_progress_with_hint = false;
    }

    /// <summary>
    /// For a window with a hint and no force, the bar is replaced by a continue button in the same
    /// rect, and the window stays modal until the next call with force. Otherwise every progress
    /// element is deleted and the modal is popped. When another modal was pushed on top, the entry
    /// is removed from deeper in the stack instead.
    /// </summary>
    public void hide_progress(bool force_hide = false)
    {
        if (is_progress_with_hint && !force_hide)
        {
            Rect r = progress_rect.r;
            delete_elem(progress_el);
            progress_el = null;
            delete_elem(progress_perc);
            progress_perc = null;
            delete_elem(progress_rect);
            progress_rect = null;

            // add hide progress button
            progress_hide = me.add_button(C.H.HIDE_PROGRESS, r, "btn_progress_continue", 0, progress_owner);
            progress_hide.hud_renderer = me.mb_green_buttons_renderer;
            return;
        }

        is_progress_with_hint = false;

        if (progress_owner == 0)
        {
            return;
        }
        delete_by_owner(progress_owner);

        if (get_curr_modal() == progress_owner)
        {
            pop_curr_modal();
        }
        else
        {
            remove_from_stack(progress_owner);
        }

        progress_owner = 0;
        progress_el = null;
        progress_perc = null;
        hint_el = null;
        progress_body = null;
        progress_label = null;
        progress_frame = null;
        progress_rect = null;

        progress_next_hint = null;
        progress_hide = null;
    }

    /// <summary>
    /// f is a percentage. With the 384 px track both windows use, 25 gives a 96 px fill and the
    /// text "25%". Nothing happens once the bar is gone.
    /// </summary>
    public void set_progress(float f)
    {
        if (progress_el == null)
        {
            return;
        }
        progress_el.r.width = progress_bar_width * f / 100.0f;
        progress_perc.label = Mathf.RoundToInt(f).ToString() + "%";
    }

    /// <summary>
    /// Shows a modal splash. The localized text is formatted with param as {0}, wrapped to a third
    /// of the screen width and centred in a box with 6 px padding. A splash that is already shown
    /// is closed first.
    /// </summary>
    public void show_splash(string _text, string param = "")
    {
        if (splash_owner != 0)
        {
            hide_splash();
        }

        string s = String.Format(me.get_string(_text), param);

        GUIStyle style = query_style(0, Color.white);
        Vector2 v = style.CalcSize(new GUIContent("A"));
        int max_w = 0;
        int line_height = (int)v.y;
        int num_lines;
        string text = wrap_text(query_style(0, Color.white), s, WW / 3, ref max_w, out num_lines);
        int w = max_w;
        int x = (WW - w) / 2;

        int d = 6;
        int N = num_lines;
        int T = N * line_height;
        int h = T;
        int y = (HH - h) / 2;

        splash_owner = auto_owner++;
        push_curr_modal(splash_owner);

        add_elem(new hud_elem_t(HUD_ELEM.BOX, C.H.AUTO_ID, x - d, y - d, w + 2 * d, h + 2 * d, String.Empty, 0, curr_modal_owner));
        add_elem(new hud_elem_t(HUD_ELEM.LABEL, C.H.AUTO_ID, x, y, w, h, text, 0, curr_modal_owner));
    }

    /// <summary>
    /// Removes one entry from inside modal_stack. Entries above the first one with this owner are
    /// set aside, that entry is dropped, and the set-aside entries go back in their original order.
    /// When no entry matches, the stack is rebuilt unchanged.
    /// </summary>
    private void remove_from_stack(uint owner)
    {
        Stack<modal_t> stk = new Stack<modal_t>();
        while (modal_stack.Count > 0)
        {
            modal_t m = (modal_t)modal_stack.Pop();
            if (m.owner == owner)
            {
                break;
            }
            stk.Push(m);
        }

        while (stk.Count > 0)
        {
            modal_stack.Push(stk.Pop());
        }
    }

    /// <summary>
    /// Deletes the splash's elements, then pops the modal if the splash is on top, or removes its
    /// entry from deeper in the stack.
    /// </summary>
    public void hide_splash()
    {
        if (splash_owner == 0)
        {
            return;
        }

        delete_by_owner(splash_owner);

        if (get_curr_modal() == splash_owner)
        {
            pop_curr_modal();
        }
        else
        {
            remove_from_stack(splash_owner);
        }

        splash_owner = 0;
    }

    /// <summary>
    /// Lays tagged text out as positioned subtext_t runs. It normalises punctuation and escapes,
    /// splits the text into words and tags, and ties RT lines and URL spans together. It then gives
    /// each word a style, width and colour, places words with wrapping and table columns,
    /// right-aligns RT tails and merges neighbouring words. max_w returns the widest line and max_h
    /// the line count times the line height.
    /// </summary>
    public subtext_t[] format_text(uint style_flags, String text, int desired_w, ref int max_w, out int max_h, formatter_t formatter = null)
    {
        // add spaces after dots and comma (excluding numbers "0.99", but not "for Mac.Windows")
        int n = 0;
        // A space is added after '.' or ',' unless a space, newline, digit or lower-case letter
        // follows, so "end.Next" becomes "end. Next" while "0.99" and "e.g" stay as they are.
        for (n = 0; n < text.Length - 1; n++)
        {
            if (text[n] != '.' && text[n] != ',')
            {
                continue;
            }
            if (text[n + 1] == ' ' || text[n + 1] == '\n')
            {
                continue;
            }
            char ch = text[n + 1];
            if (Char.IsDigit(ch))
            {
                continue;
            }
            if (Char.IsLower(ch))
            {
                continue;
            }
            if (ch == 'H' && text[n - 1] == 'b') // probably <bt>
            {
                continue;
            }
            text = text.Insert(n + 1, " ");
        }

        // replace \n
        if (text.IndexOf("\\n") >= 0)
        {
            // Literal backslash-n and backslash-t sequences from string tables become real newline
            // and tab characters.
            text = text.Replace("\\n", "\n");
        }
        // replace \t
        if (text.IndexOf("\\t") >= 0)
        {
            text = text.Replace("\\t", "\t");
        }

        // create subtexts
        List<subtext_t> Sub = new List<subtext_t>();
        n = 0;
        char[] characters = {' ', '\t', '\n', '<'};
        // Spaces only separate words and produce no entry. Tabs and newlines become TAB and
        // NEW_LINE entries, '<' starts a tag, and anything else is read as a word up to the next
        // space, tab, newline or '<'.
        while (n < text.Length)
        {
            char ch2 = text[n];
            switch (ch2)
            {
                case ' ':
                    n++;
                    break;
                case '\t':
                    Sub.Add(new subtext_t(TAG.TAB));
                    n++;
                    break;
                case '\n':
                    Sub.Add(new subtext_t(TAG.NEW_LINE));
                    n++;
                    break;
                case '<':
                {
                    // tag
                    string s = M.get_token(text, '>', ref n);
                    n++;
                    s = s.Trim(new char[] { '<', '>' });
                    string[] T = s.Split(new char[] { ' ', '\t' }); // parameters
                    if (T.Length == 0)
                    {
                        // undefined tag
                        break;
                    }

                    // multiline text
                    switch (T[0])
                    {
                        // Recognised tags: b or bold, i or italic and their closing forms, tab, br
                        // for a new line, bt for a new line that returns to the current column,
                        // table and /table, | for a column break, c or color with a hex value or a
                        // colour cvar name, url with a target, rt for a right-aligned tail, and x
                        // with a pixel position or an int cvar name.
                        case "bold":
                        case "b":
                            Sub.Add(new subtext_t(TAG.BOLD));
                            break;
                        case "/bold":
                        case "/b":
                            Sub.Add(new subtext_t(TAG.BOLD_END));
                            break;
                        case "italic":
                        case "i":
                            Sub.Add(new subtext_t(TAG.ITALIC));
                            break;
                        case "/italic":
                        case "/i":
                            Sub.Add(new subtext_t(TAG.ITALIC_END));
                            break;
                        case "tab":
                            Sub.Add(new subtext_t(TAG.TAB));
                            break;
                        case "br":
                            Sub.Add(new subtext_t(TAG.NEW_LINE));
                            break;
                        case "bt":
                            Sub.Add(new subtext_t(TAG.NEW_LINE2));
                            break;
                        case "table":
                            Sub.Add(new subtext_t(TAG.TABLE));
                            break;
                        case "/table":
                            Sub.Add(new subtext_t(TAG.TABLE_END));
                            break;
                        case "|":
                            Sub.Add(new subtext_t(TAG.COLUMN));
                            break;
                        case "color":
                        case "c":
					    {
						    subtext_t tg = new subtext_t(TAG.COLOR);
						    // A value that does not parse as hex is taken as a colour cvar name,
						    // created with the default 0xFFFFFFFF when it does not exist.
						    if ( !uint.TryParse(T[1], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out tg.color) )
						    {
							    tg.cvar = Console.get_cvar(T[1], CVAR_TYPE.COLOR, "0xFFFFFFFF");
						    }
						    Sub.Add(tg);
					    }
					    break;
                        case "/color":
                        case "/c":
                            Sub.Add(new subtext_t(TAG.COLOR_END));
                            break;
                        case "url": // URLs
                        {
                            subtext_t tg = new subtext_t(TAG.URL);
                            tg.text = T[1];
                            Sub.Add(tg);
						}
					    break;
                        case "/url":
                            Sub.Add(new subtext_t(TAG.URL_END));
                            break;
                        case "rt":
                            Sub.Add(new subtext_t(TAG.RT));
                            break;
                        case "x":
                        {
                            subtext_t tg = new subtext_t(TAG.X);
						    // An x value that is not an integer is read as an int cvar name with
						    // the default 0.
						    if ( !int.TryParse(T[1], out tg.x) )
						    {
							    tg.x = Console.cv_int(T[1], "0").get_int();
						    }
						    Sub.Add(tg);
					    }
						break;
					}
				}
				break;

			default:
				String token = M.get_token(text, characters, ref n);
				if (token == String.Empty)
				{
					break;
				}
				Sub.Add(new subtext_t(token));
				break;
			}
		}

        // retag subtexts
        n = 0;
        while (n < Sub.Count)
        {
            // An RT tag marks every entry on its line, before and after it, with SF_DONT_BREAK, so
            // the wrapper keeps that line whole.
            subtext_t t = Sub[n];

            // RT
            if (t.tag == TAG.RT)
            {
                // mark preceding text with RT-flag
                for (int i = n - 1; i >= 0; i--)
                {
                    if (Sub[i].tag == TAG.NEW_LINE || Sub[i].tag == TAG.NEW_LINE2)
                    {
                        break;
                    }
                    Sub[i].spec_flags |= subtext_t.SF_DONT_BREAK;
                }
                // mark succeeding text with RT-flag
                for (int i = n + 1; i < Sub.Count; i++)
                {
                    if (Sub[i].tag == TAG.NEW_LINE || Sub[i].tag == TAG.NEW_LINE2)
                    {
                        break;
                    }
                    Sub[i].spec_flags |= subtext_t.SF_DONT_BREAK;
                }
                n++;
            }
            else
            // URL
            if (t.tag == TAG.URL)
            {
                // add url to text
                subtext_t t2;
                // A URL tag attaches its target to the next word and folds the following words up
                // to URL_END into it. "<url T> Click here </url>" becomes the entries URL, "Click
                // here" and URL_END, which n += 3 steps over.
                t2 = Sub[n+1];
                M.assert(t2.tag == TAG.TEXT);
                t2.url = t.text;

                int i;
                for (i = n + 2; i < Sub.Count; i++)
                {
                    if (Sub[i].tag == TAG.URL_END)
                    {
                        break;
                    }
                    if (Sub[i].tag != TAG.TEXT)
                    {
                        continue;
                    }
                    t2.text += " " + Sub[i].text;
                }

                Sub.RemoveRange(n + 2, i - n - 2);
                n += 3;
            }
            else
            {
                n++;
            }
        }

        // paint subtexts
        Stack stack = new Stack(); // stack for bold / italic ...
        // Entries are walked in order, with bold and italic state on one stack and colour on
        // another, so nested tags restore the outer state. Each word gets its width in the current
        // style, the line height of "Wg", the flags and the colour, where colour 0 later means the
        // caller's default.
        Stack color_stack = new Stack(); // stack for color etc
        uint flags = style_flags;
        uint cur_color = 0;
        GUIStyle style = query_style(flags, Color.white);
        Vector2 v = style.CalcSize(new GUIContent("Wg"));
        int line_height = (int)v.y;
        n = 0;
        while (n < Sub.Count)
        {
            subtext_t t = Sub[n];
            switch (t.tag)
            {
                case TAG.TEXT:
                    t.width = (int)style.CalcSize(new GUIContent(t.text)).x;
                    t.height = line_height;
                    t.flags = flags;
                    t.color = cur_color;
                    break;

                case TAG.BOLD:
                case TAG.ITALIC:
                    stack.Push(flags);
                    flags |= (t.tag == TAG.BOLD ? HUDF_BOLD : HUDF_ITALIC);
                    style = query_style(flags, Color.white);
                    break;

                case TAG.BOLD_END:
                case TAG.ITALIC_END:
                    flags = (uint)stack.Pop();
                    style = query_style(flags, Color.white);
                    break;

                case TAG.COLOR:
                    color_stack.Push(cur_color);
                    cur_color = t.cvar != null ? t.cvar.get_color_as_uint() : t.color;
                    break;

                case TAG.COLOR_END:
                    cur_color = (uint)color_stack.Pop();
                    break;
            }
            n++;
        }

        // split text by desired w
        int tw = (int)style.CalcSize(new GUIContent("1 1")).x - (int)style.CalcSize(new GUIContent("11")).x; // space width
        // tw is the space width: "1 1" measured minus "11" leaves only the space. The tab advance
        // is the width of "Tab" and the RT gap the width of "__".
        int tw4 = (int)style.CalcSize(new GUIContent("Tab")).x; // TAB width
        int tw_rt = (int)style.CalcSize(new GUIContent("__")).x; // RT width
        int line_no = 1;
        // Two passes. If any line ended wider than desired_w, the first pass leaves max_w above
        // it, and the second pass lays the text out again with desired_w set to that width.
        for (int f = 0; f < 2; f++)
        {
            int x = 0;
            int y = 0;
            line_no = 1;
            max_w = 0;

            // tables
            bool table_mode = false;

            int column_no = 0;
            int[] tx = new int[10]; // 10 columns max
            for (n = 0; n < Sub.Count; n++)
            {
                subtext_t t = Sub[n];
                switch (t.tag)
                {
                    // TABLES
                    case TAG.TABLE:
                    {
                        // Measures each column as the widest run of word widths and spaces between
                        // column breaks, up to /table. It then sets each column start to the
                        // previous start plus that column's width plus two spaces. At most 10
                        // columns are supported.
                        int m = 0;
                        int x2 = 0;
                        int[] subtext_table_width = new int[10]; // 10 columns max
                        for (int i = n; i < Sub.Count && Sub[i].tag != TAG.TABLE_END; i++)
                        {
                            switch (Sub[i].tag)
                            {
                                case TAG.COLUMN:
                                    subtext_table_width[m] = Math.Max(subtext_table_width[m], x2);
                                    m++;
                                    x2 = 0;
                                    break;

                                case TAG.TEXT:
                                    x2 += Sub[i].width + tw;
                                    break;

                                case TAG.NEW_LINE:
                                case TAG.NEW_LINE2:
                                    if (m > 0)
                                    {
                                        subtext_table_width[m] = Math.Max(subtext_table_width[m], x2);
                                    }
                                    m = 0;
                                    x2 = 0;
                                    break;
                            }
                        }
                        tx[0] = 0;
                        for (int i = 1; i < 10; i++)
                        {
                            tx[i] = tx[i - 1] + subtext_table_width[i - 1] + 2*tw;
                        }
                        table_mode = true;
                    }
                        break;
                    case TAG.TABLE_END:
                        table_mode = false;
                        break;

                    case TAG.COLUMN:
                        if(!table_mode)
                        {
                            break;
                        }

                        // A column break jumps to that column's start minus one space, because the
                        // next word adds a space back and so lands exactly on the start.
                        column_no++;
                        x = tx[column_no] - tw;
                        break;

                    case TAG.TEXT:
                    {
                        // assign override column
                        if (formatter != null)
                        {
                            // A word in column 0 with no column break after it on its line is
                            // passed to the formatter as column -1, and other words with their
                            // column number. If the formatter changes the flags, the word is
                            // measured again.
                            bool override_column_no = column_no == 0;
                            // search for column or end of table
                            if (override_column_no)
                            {
                                for (int j = n + 1; j < Sub.Count; j++)
                                {
                                    TAG tag = Sub[j].tag;
                                    if (tag == TAG.COLUMN)
                                    {
                                        override_column_no = false;
                                        break;
                                    }
                                    if (tag == TAG.TABLE_END || tag == TAG.NEW_LINE)
                                    {
                                        break;
                                    }
                                }
                            }

                            uint save_flags = t.flags;
                            if (override_column_no)
                            {
                                formatter.override_column(0, -1, ref t.flags, ref t.color);
                            }
                            else
                            {
                                formatter.override_column(0, column_no, ref t.flags, ref t.color);
                            }
                            if (save_flags != t.flags)
                            {
                                t.width = (int)get_string_size(t.flags, t.text).x;
                            }
                        }

                        int new_x = t.width;
                        if (x > 0)
                        {
                            new_x += tw;
                        }

                        // A word that would pass desired_w starts a new line, at its column's
                        // start inside a table; words marked SF_DONT_BREAK never wrap. Otherwise
                        // one space is added before every word except the first on a line.
                        if (x + new_x > desired_w && (t.spec_flags & subtext_t.SF_DONT_BREAK) == 0)
                        {
                            x = 0;
                            y += line_height;
                            line_no++;
                            if (table_mode)
                              {
                                  x = tx[column_no]; // continue within column
                              }
                        }
                        else
                        {
                            if (x > 0)
                            {
                                x += tw;
                            }
                        }

                        t.x = x;
                        t.y = y;

                        x += t.width;
                    }
                    break;

                    case TAG.NEW_LINE:
                        column_no = 0;
                        x = 0;
                        y += line_height;
                        line_no++;
                        break;

                    case TAG.NEW_LINE2:
                        // bt starts the next line at the current column rather than at the left
                        // edge.
                        x = tx[column_no] - tw;
                        y += line_height;
                        line_no++;
                        break;

                    case TAG.TAB:
                        x += tw4;
                        break;

                    case TAG.X:
                        x = t.x;
                        break;

                    case TAG.RT:
                        x += tw_rt;
                        break;
                }
                M.set_max(ref max_w, x);
            }

            if (max_w <= desired_w)
            {
                break;
            }

            desired_w = max_w;
        }

        // RT alignment
        for (n = 0; n < Sub.Count; n++)
        {
            // For each RT tag, the words after it on its line are shifted right so the last one
            // ends at max_w. With max_w 300, words of 40 and 30 px, a 4 px space and the first
            // word at x 100, the line is 74 px wide and shifts by 126, ending at 300.
            subtext_t t = Sub[n];
            if (t.tag != TAG.RT)
            {
                continue;
            }

            // get subline width and x of the first subline
            int line_width = 0;
            int line_x = -1;
            for (int i = n + 1; i < Sub.Count && Sub[i].tag != TAG.NEW_LINE && Sub[i].tag != TAG.NEW_LINE2; i++)
            {
                if (Sub[i].tag != TAG.TEXT)
                {
                    continue;
                }
                line_width += Sub[i].width + tw;
                if (line_x < 0)
                {
                    line_x = Sub[i].x;
                }
            }
            line_width -= tw;

            // calc shift
            int right_pos = max_w;
            int width_to_shift = right_pos - line_width;
            int shift = width_to_shift - line_x;

            // shift sub-text fragments
            for (int i = n + 1; i < Sub.Count && Sub[i].tag != TAG.NEW_LINE && Sub[i].tag != TAG.NEW_LINE2; i++)
            {
                if (Sub[i].tag != TAG.TEXT)
                {
                    continue;
                }
                Sub[i].x += shift;
            }
        }

        // concatenate words with same color and same flags
        n = 0;
        // Adjacent words with the same colour, flags, URL and y are merged with a space, so fewer
        // runs are drawn later; the merged width adds one space width.
        while (n < Sub.Count-1)
        {
            subtext_t t = Sub[n];
            if (t.tag != TAG.TEXT)
            {
                n++;
                continue;
            }

            int i;
            for (i = n+1; i<Sub.Count; )
            {
                subtext_t t2 = Sub[i];
                if (t2.tag != TAG.TEXT)
                {
                    break;
                }
                if (t.color != t2.color || t.flags != t2.flags || t.url!=t2.url || t.y!=t2.y)
                {
                    break;
                }
                t.text += " " + t2.text;
                t.width += tw + t2.width;
                Sub.RemoveAt(i);     
            }

            // n jumps to the first entry that was not merged.
            n = i;
        }

        max_h = line_no * line_height;
        return Sub.ToArray();
    }

    /// <summary>
    /// Wraps plain text to desired_w and returns it with newlines inserted; num_lines counts output
    /// lines and max_w is raised to the widest line. Each word is measured with a trailing space,
    /// and a word moves to the next line only when the current line already has text, so one
    /// overlong word stays alone on its line. With 40 px words and desired_w 100, the third word
    /// starts line two.
    /// </summary>
    public string wrap_text(GUIStyle style, string _text, int desired_w, ref int max_w, out int num_lines)
    {
        // replace \n
        if (_text.IndexOf("\\n") >= 0)
        {
            _text = _text.Replace("\\n", "\n");
        }

        // add spaces after dots and comma (excluding numbers "0.99")
        for (int n = 0; n < _text.Length - 1; n++)
        {
            // A space is added after '.' or ',' unless a space, newline or another dot follows, so
            // "a,b" becomes "a, b" and "..." stays together.
            if (_text[n] != '.' && _text[n] != ',')
            {
                continue;
            }
            if (_text[n + 1] == ' ' || _text[n + 1] == '\n' || _text[n + 1] == '.')
            {
                continue;
            }

            _text = _text.Insert(n + 1, " ");
        }

        // split text by desired w
        StringBuilder sb = new StringBuilder();
        StringBuilder line = new StringBuilder();
        num_lines = 0;
        string[] lines = _text.Split('\n');

        foreach (string upper_line in lines)
        {
            int nl2 = 0;
            if (num_lines > 0)
            {
                sb.Append("\n");
            }
            // An empty paragraph counts as one line and adds only its separating newline.
            if (upper_line == String.Empty)
            {
                num_lines++;
                continue;
            }

            int line_len = 0;
            String[] words = upper_line.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                int w = (int)style.CalcSize(new GUIContent(words[i] + " ")).x;
                if (line_len > 0 && line_len + w > desired_w)
                {
                    if (nl2 > 0)
                    {
                        sb.Append("\n"); // multiple lines per \n
                    }
                    sb.Append(line);
                    M.set_max(ref max_w, (int)style.CalcSize(new GUIContent(line.ToString())).x);
                    num_lines++;
                    nl2++;
                    line.Length = 0;
                    line_len = 0;
                }
                line.Append(words[i] + " ");
                line_len += w;
            }

            if (line_len > 0)
            {
                if (nl2 > 0)
                {
                    sb.Append("\n"); // multiple lines per \n
                }
                sb.Append(line);
                M.set_max(ref max_w, (int)style.CalcSize(new GUIContent(line.ToString())).x);
                num_lines++;
                line.Length = 0;
                line_len = 0;
            }

        }
        return sb.ToString();
    }

    /// <summary>
    /// Removing the stored password means the next login_box shows the form instead of logging in
    /// automatically.
    /// </summary>
    public void delete_cached_login_pass()
    {
        PlayerPrefs.DeleteKey("pass");
    }

    /// <summary>
    /// Shows the login form unless its elements already exist. A stored password that decodes to
    /// non-empty text skips the form and sends HUD_LOGIN_BOX at once with the saved email.
    /// Otherwise the form gets email and password fields and an auto-login check box that starts
    /// checked.
    /// </summary>
    public void login_box(string title, string[] buttons, int btn_h, int btn_dy)
    {
        if (find_first_by_owner(C.OWNER_LOGIN) != null)
        {
            // all elems already added
            return;
        }

        string email = PlayerPrefs.GetString("email");
        string pass = PlayerPrefs.GetString("pass");

        // try to auto login with cached pass
        if (pass != String.Empty)
        {
            pass = decrypt_pass(pass);
            if (pass != String.Empty)
            {
                // auto log in
                notifier.notify(NOTIFY_MESSAGE.HUD_LOGIN_BOX, C.CODE.CHANGE_GAMESTATE, null, 0,
                    new login_param_t(email, pass));
                return;
            }
        }

        begin_box(title, buttons, HUDF_LOGIN_BOX, C.OWNER_LOGIN);
        box.body_border_y *= 3;

        int y = 0;
        const int X = HUD.DEFAULT_WIDTH;
        hud_elem_t l1 = add_label(C.H.AUTO_ID, 0, y, -1, -1, "login_name", box.text_color, HUDF_LOGIN_BOX | HUDF_SHADOW, curr_modal_owner);
        hud_elem_t l2 = add_label(C.H.AUTO_ID, 0, box.inc_y(ref y, 2), -1, -1, "login_pass", box.text_color, HUDF_LOGIN_BOX | HUDF_SHADOW, curr_modal_owner); 

        const int EW = 10;
        // The fields start 10 px right of the wider label and fill the rest of DEFAULT_WIDTH.
        int l = (int)Mathf.Max(l1.r.width, l2.r.width);
        int x = EW + l;
        int w = X - x;

        y = 0;
        hud_elem_t f1 = new hud_elem_t(HUD_ELEM.TEXT_FIELD, C.H.L_EMAIL_FIELD, x, y, w, -1, email, HUDF_LOGIN_BOX, curr_modal_owner);
        add_elem(f1);
        hud_elem_t f2 = new hud_elem_t(HUD_ELEM.PASS_FIELD, C.H.L_PASS_FIELD, x, box.inc_y(ref y,2), w, -1, pass, HUDF_LOGIN_BOX, curr_modal_owner);
        add_elem(f2);

        // When an email is remembered, focus goes to the password field; otherwise it goes to the
        // email field.
        focused_control = email != String.Empty ? f2 : f1;

        // auto login checkbox
        hud_elem_t el = new hud_elem_t(HUD_ELEM.CHECK_BOX, C.H.AUTO_LOGIN, x - 4, box.inc_y(ref y, 2), -1, -1, "auto_login_next", 
            HUDF_LOGIN_BOX | HUDF_SHADOW, curr_modal_owner);
        el.check = true;
        el.f_color = box.text_color;
        add_elem(el);

        end_box(0);
    }

    /// <summary>
    /// Modal with a prompt, one text field as wide as the box, and a one-space label that reserves
    /// 10 px below the field. Focus goes to the field, and finish_input_box reads it through
    /// C.H.TEXT_FIELD.
    /// </summary>
    public void input_box(string title, string str, string[] buttons, int btn_h, int btn_dy, uint owner)
    {
        begin_box(title, buttons, HUDF_INPUT_BOX, owner);

        hud_elem_t l = add_label(C.H.AUTO_ID, 0, 0, 0, 0, str, box.text_color, HUDF_INPUT_BOX | HUDF_SHADOW, curr_modal_owner);
        hud_elem_t tf = add_text_field(C.H.TEXT_FIELD, 0, (int)l.r.height + 5, box.mb_width, 20, String.Empty, Color.white, HUDF_INPUT_BOX, curr_modal_owner);
        add_label(C.H.AUTO_ID, 0, (int)l.r.height + 25, 0, 10, " ", box.text_color, HUDF_INPUT_BOX | HUDF_SHADOW, curr_modal_owner);

        focused_control = tf;

        end_box(0);
    }

    /// <summary>
    /// Draws the TEXT runs from format_text relative to r's corner, moved up by scroll. Runs
    /// outside r are skipped, and a colour of 0 uses def_color.
    /// </summary>
    public void draw_subtexts(Rect r, subtext_t[] ST, Color def_color, int scroll = 0)
    {
        for (int i = 0; i < ST.Length; i++)
        {
            subtext_t st = ST[i];
            if (st.tag != TAG.TEXT)
            {
                continue;
            }

            float sub_x = st.x + r.x;
            float sub_y = st.y + r.y - scroll;

            if (!M.rects_overlaps(r, sub_x, sub_y, st.width, st.height))
            {
                continue;
            }

            Color c = st.color != 0 ? M.uint_to_color(st.color) : def_color;
            draw_string(sub_x, sub_y, st.text, c, st.flags);
        }
    }

    /// <summary>
    /// Lays the text out at width w and wraps it in a custom element 10 px larger on every side.
    /// The handler gets the laid-out runs and the inner rect.
    /// </summary>
    public hud_elem_t add_text_rect(C.H id, String text, int x, int y, int w, Color color, uint flags, uint owner)
    {
        int w2 = 0;
        int h;
        int margin = 10;
        text_rect_handler_t text_rect_h = new text_rect_handler_t();
        text_rect_h.ST = format_text(flags, text, w, ref w2, out h);
        text_rect_h.text_rect = new Rect(x + margin, y + margin, w2, h);
        hud_elem_t text_rect = add_custom(id, x, y, w2 + 2 * margin, h + 2 * margin, text_rect_h, flags, owner);
        text_rect.f_color = color;

        return text_rect;
    }

    /// <summary>
    /// Message box with the given buttons at DEFAULT_WIDTH. green_button and red_button are button
    /// indices passed to box.create, and a warning is logged when both are negative.
    /// </summary>
    public void message_box(string _title, string _text, string[] _buttons, int green_button = -1, int red_button = -1)
    {
        if (green_button < 0 && red_button < 0)
        {
            Debug.LogWarning("!!! both dialog " + _title + " buttons undefined");
        }

        uint flags = HUDF_MSG_BOX;
        box.init(_title, _buttons, 0, 0, flags, 0, DEFAULT_WIDTH, 0);
        box.body_text(_text);
        box.create(green_button, red_button);
    }

    public void empty_box(string _title, string[] _buttons, int body_width, int body_height, uint e_flags)
    {
        box.init(_title, _buttons, body_width, body_height, e_flags, 0, DEFAULT_WIDTH, 0);
        box.create(-1, -1);
    }

    /// <summary>
    /// Returns false and builds nothing when the owner already has elements, so a repeated call
    /// does not duplicate the box.
    /// </summary>
    public bool begin_box(string _title, string[] _buttons, uint extra_flags, uint owner, int def_width = 400, uint mb_flags = 0)
    {
        if (find_first_by_owner(owner) != null)
        {
            // all elems already added
            return false;
        }

        box.init(_title, _buttons, 0, 0, extra_flags, owner, def_width, mb_flags);
        return true;
    }

    public void end_box(int green_btn = -1, int red_btn = -1)
    {
        box.create(green_btn, red_btn);
    }

    public hud_elem_t[] get_owner_elems(uint owner)
    {
        List<hud_elem_t> lst = new List<hud_elem_t>();

        foreach (hud_elem_t el in elems)
        {
            if (el.owner == owner)
            {
                lst.Add(el);
            }
        }

        return lst.Count > 0 ? lst.ToArray() : null;
    }

    /// <summary>
    /// Projects a world point to the screen and flips y, because screen space counts from the
    /// bottom and GUI space from the top. The label gets a fixed 200 by 20 rect.
    /// </summary>
    public void draw_3d_label(Vector3 pos, string label)
    {
        Vector3 v = Camera.main.WorldToScreenPoint(pos);
        Vector2 v2 = new Vector2(v.x, HH - v.y);

        GUI.Label(new Rect(v2.x, v2.y, 200, 20), label, query_style(0, C.me.label_3d_color));
    }

    /// <summary>
    /// Draws at a point inside a 100 px square with the alignment bits removed, so the text is
    /// anchored at its top-left corner.
    /// </summary>
    public void draw_string(float x, float y, string s, Color color, uint flags = 0)
    {
        draw_string(new Rect(x, y, 100.0f, 100.0f), s, color, flags & ~(HUDF_ALIGN_MASK), false);
    }

    /// <summary>
    /// A "&lt;rt&gt;" after the first character splits the string: the left part draws with the
    /// given flags and the rest is right-aligned in the same rect. With HUDF_SHADOW, a black copy
    /// is drawn first, 1 px down and right, with the text's alpha.
    /// </summary>
    public void draw_string(Rect r, string s, Color color, uint flags = 0, bool is_rich = false)
    {
        int j = s.IndexOf("<rt>");
        if (j > 0)
        {
            string s1 = s.Substring(0, j);
            string s2 = s.Substring(j + 4);
            draw_string(r, s1, color, flags, false);
            draw_string(r, s2, color, (flags & ~(HUDF_ALIGN_MASK)) | HUDF_RIGHT, false);
            return;
        }

        if ((flags & HUDF_SHADOW) != 0)
        {
            r.x++;
            r.y++;
            Color sh = Color.black;
            sh.a = color.a;
            GUI.Label(r, s, query_style(flags, sh));
            r.x--;
            r.y--;
        }
        GUI.Label(r, s, query_style(flags, color));
    }

    /// <summary>
    /// Draws underlined text aligned inside r by its flags. It returns true on a MouseUp while the
    /// pointer is over the text itself rather than the whole rect, and it switches to the hover
    /// colour under the pointer.
    /// </summary>
    public bool draw_url_string(Rect r, string s, Color color, Color hover, uint flags = 0)
    {
        Vector2 v = get_string_size(flags, s);

        Rect r2 = new Rect(r.x, r.y, v.x, v.y);
        switch (flags & HUDF_H_ALIGN_MASK)
        {
            case HUDF_RIGHT:
                r2.x += r.width - v.x;
                break;
            case HUDF_CENTER:
                r2.x += (r.width - v.x) / 2;
                break;
        }

        switch (flags & HUDF_V_ALIGN_MASK)
        {
            case HUDF_BOTTOM:
                r2.y += r.height - v.y;
                break;
            case HUDF_MIDDLE:
                r2.y += (r.height - v.y) / 2;
                break;
        }

        bool mouse_over = r2.Contains(M.mouse_pos());
        Color c = mouse_over ? hover : color;
        draw_string(r2, s, c, flags & ~(HUDF_ALIGN_MASK), false);
        draw_rect(r2.x, r2.y + r2.height - 1, r2.width, 1, c);

        if (mouse_over && Event.current.type == EventType.MouseUp)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Caches one 1x1 texture per colour. The keys are Color32, so colours that round to the same
    /// bytes share a texture.
    /// </summary>
    public Texture2D query_solid_texture(Color c)
    {
        Color32 c32 = c;
        Texture2D t = null;
        bool has_texture = solid_textures.TryGetValue(c32, out t);
        if (!has_texture)
        {
            t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            t.Apply();
            solid_textures.Add(c32, t);
        }
        return t;
    }

    public void draw_rect(Rect r, Color c)
    {
        draw_rect(r.x, r.y, r.width, r.height, c);
    }

    public void draw_default_box(Rect r, float alpha = 0.75f)
    {
        draw_rect(r, new Color(0, 0, 0, alpha));
    }

    /// <summary>
    /// GUI.color is reset so the solid texture is drawn in its own colour rather than tinted by the
    /// last element's colour.
    /// </summary>
    public void draw_rect(float x1, float y1, float w, float h, Color c)
    {
        Texture2D t = query_solid_texture(c);
        GUI.color = Color.white;
        GUI.DrawTexture(new Rect(x1, y1, w, h), t);
    }

    public void draw_grid(Rect r, int cell, Color color)
    {
        draw_grid(r.x, r.y, r.width, r.height, cell, color);
    }

    /// <summary>
    /// Draws grid lines every cell pixels from X to X + W and from Y to Y + H inclusive, in the
    /// pixel space set up by prepare_GL. cell must be positive for the loops to end.
    /// </summary>
    public void draw_grid(float X, float Y, float W, float H, int cell, Color color)
    {
        prepare_GL();
        me.set_line_material(null);
        GL.Begin(GL.LINES);
        GL.Color(color);
        for (int i = (int)(X); i <= X + W; i += cell)
        {
            GL.Vertex3(i, Y, 0);
            GL.Vertex3(i, Y + H, 0);
        }
        for (int i = (int)(Y); i <= Y + H; i += cell)
        {
            GL.Vertex3(X, i, 0);
            GL.Vertex3(X + W, i, 0);
        }

        GL.End();
        restore_GL();
    }

    /// <summary>
    /// The top and bottom strips span the full width and the sides fit between them, so each corner
    /// is drawn once and a translucent colour does not darken there.
    /// </summary>
    public void draw_frame(float x1, float y1, float x2, float y2, float line_width, Color c)
    {
        draw_rect(x1, y1, x2 - x1, line_width, c);
        draw_rect(x1, y2 - line_width, x2 - x1, line_width, c);
        draw_rect(x1, y1 + line_width, line_width, y2 - y1 - 2 * line_width, c);
        draw_rect(x2 - line_width, y1 + line_width, line_width, y2 - y1 - 2 * line_width, c);
    }

    /// <summary>
    /// Light edges on the top and left, dark edges on the bottom and right, both at the given alpha
    /// and laid out like draw_frame.
    /// </summary>
    public void draw_bevel(Rect r, float line_width, float alpha)
    {
        Color l = new Color(1, 1, 1, alpha);
        Color b = new Color(0, 0, 0, alpha);
        float x1 = r.x;
        float y1 = r.y;
        float x2 = r.x + r.width;
        float y2 = r.y + r.height;
        // lightings
        draw_rect(x1, y1, x2 - x1, line_width, l);
        draw_rect(x1, y2 - line_width, x2 - x1, line_width, b);
        draw_rect(x1, y1 + line_width, line_width, y2 - y1 - 2 * line_width, l);
        draw_rect(x2 - line_width, y1 + line_width, line_width, y2 - y1 - 2 * line_width, b);
    }

    /// <summary>
    /// Draws a dark outer line and a light inner line on each side chosen by the SIDE_* bits. w and
    /// h are one less than the rect's size, so the lines fall inside it.
    /// </summary>
    public void draw_bevel_ex(Rect r, uint sides)
    {
        float x = r.x;
        float y = r.y;
        float w = r.width - 1;
        float h = r.height - 1;

        // left
        if ((sides & SIDE_LEFT) != 0)
        {
            draw_rect(x, y, 1, h, C.me.black_10);
            draw_rect(x + 1, y + 2, 1, h - 2, C.me.white_15);
        }

        // right
        if ((sides & SIDE_RIGHT) != 0)
        {
            draw_rect(x + w, y, 1, h, C.me.black_10);
            draw_rect(x + w - 1, y + 2, 1, h - 2, C.me.white_15);
        }

        // top
        if ((sides & SIDE_TOP) != 0)
        {
            draw_rect(x, y, w, 1, C.me.black_15);
            draw_rect(x + 1, y + 1, w - 1, 1, C.me.white_20);
        }

        // bottom
        if ((sides & SIDE_BOTTOM) != 0)
        {
            draw_rect(x + 1, y + h, w - 2, 1, C.me.white_20);
            draw_rect(x, y + h - 1, w, 1, C.me.black_15);
        }
    }

    /// <summary>
    /// Same left bevel as draw_bevel_ex, but added as two owned rect elements instead of being
    /// drawn immediately.
    /// </summary>
    private void vertical_bevel_left(int x, int y, int h, uint owner)
    {
        me.add_rect(C.H.AUTO_ID, x, y, 1, h, C.me.black_10, 0, owner);
        me.add_rect(C.H.AUTO_ID, x + 1, y, 1, h, C.me.white_15, 0, owner);
    }

    public void draw_frame(Rect r, float line_width, Color c)
    {
        draw_frame(r.x, r.y, r.x + r.width, r.y + r.height, line_width, c);
    }

    /// <summary>
    /// Without a material, the texture goes through GUI.DrawTextureWithTexCoords tinted by c. With
    /// one, it is drawn as a GL quad in pixel space, where the top screen edge takes tc's upper v
    /// value because texture v grows upward while screen y grows downward.
    /// </summary>
    public static void draw_texture(Rect r, Rect tc, Material mat, Texture tex, Color c)
    {
        if (tex == null)
        {
            return;
        }

        if (mat == null)
        {
            GUI.color = c;
            GUI.DrawTextureWithTexCoords(r, tex, tc);
            GUI.color = Color.white;
            return;
        }

        prepare_GL();
        mat.mainTexture = tex;
        mat.SetPass(0);
        GL.Begin(GL.QUADS);
        GL.Color(c);
        float x1 = r.x;
        float y1 = r.y;
        float x2 = r.x + r.width;
        float y2 = r.y + r.height;

        GL.TexCoord2(tc.x, tc.y + tc.height);
        GL.Vertex3(x1, y1, 0);
        GL.TexCoord2(tc.x + tc.width, tc.y + tc.height);
        GL.Vertex3(x2, y1, 0);
        GL.TexCoord2(tc.x + tc.width, tc.y);
        GL.Vertex3(x2, y2, 0);
        GL.TexCoord2(tc.x, tc.y);
        GL.Vertex3(x1, y2, 0);

        GL.End();
        restore_GL();
    }

    /// <summary>
    /// Selects a material for the next GL primitives and builds it from shader source on first use.
    /// null gives an alpha-blended vertex-colour material; a texture gives one that multiplies the
    /// texture by the vertex colour. HideAndDontSave keeps the materials out of the hierarchy and
    /// out of saved scenes.
    /// </summary>
    public void set_line_material(Texture tex)
    {
        if (tex == null)
        {
            // set line color
            if (line_material == null)
            {
                line_material = new Material("Shader \"Lines/Colored Blended\" {" +
                                          "SubShader { Pass { " +
                                          "    Blend SrcAlpha OneMinusSrcAlpha " +
                                          "    ZWrite Off Cull Off Fog { Mode Off } " +
                                          "    BindChannels {" +
                                          "      Bind \"vertex\", vertex Bind \"color\", color }} } }");
                line_material.hideFlags = HideFlags.HideAndDontSave;
                line_material.shader.hideFlags = HideFlags.HideAndDontSave;
            }
            line_material.SetPass(0);
        }
        else
        {
            if (line_material_tex == null)
            {
                // set texture
                line_material_tex = new Material(
                                            "Shader \"noble/gl_textured\" {\n" +
                                            "  Properties { \n" +
                                            "    _MainTex (\"Base (RGB)\", 2D) = \"white\" {} \n" +
                                            "  } \n" +
                                            "  SubShader { \n" +
                                            "    Pass { \n" +
                                            "      Blend SrcAlpha OneMinusSrcAlpha \n" +
                                            "      ZWrite Off Cull Off Fog { Mode Off } \n" +
                                            "      BindChannels { Bind \"vertex\", vertex Bind \"color\", color } \n" +
                                            "      SetTexture [_MainTex] { \n" +
                                            "        combine texture * primary \n" +
                                            "      } \n" +
                                            "    } \n" +
                                            "  } \n" +
                                            "}"
                                            );
                line_material_tex.hideFlags = HideFlags.HideAndDontSave;
                line_material_tex.shader.hideFlags = HideFlags.HideAndDontSave;
            }
            line_material_tex.mainTexture = tex;
            line_material_tex.color = Color.white;
            line_material_tex.SetPass(0);
        }
    }

    /// <summary>
    /// Uses whatever GL matrix is current, so callers set up pixel space with prepare_GL first.
    /// </summary>
    public void draw_line(float x1, float y1, float x2, float y2, Color c)
    {
        set_line_material(null);
        GL.Begin(GL.LINES);
        GL.Color(c);
        GL.Vertex3(x1, y1, 0);
        GL.Vertex3(x2, y2, 0);
        GL.End();
    }

    /// <summary>
    /// Draws each consecutive pair of points as a segment; fewer than two points draw nothing.
    /// </summary>
    public void draw_line(Vector2[] line, Color c)
    {
        set_line_material(null);

        GL.Begin(GL.LINES);
        GL.Color(c);
        for (int i = 1; i < line.Length; i += 1)
        {
            GL.Vertex3(line[i - 1].x, line[i - 1].y, 0);
            GL.Vertex3(line[i].x, line[i].y, 0);
        }
        GL.End();
    }

    public void draw_triangle(float ax, float ay, float bx, float by, float cx, float cy, Color color)
    {
        prepare_GL();
        set_line_material(null);
        GL.Begin(GL.TRIANGLES);
        GL.Color(color);
        GL.Vertex3(ax, ay, 0);
        GL.Vertex3(bx, by, 0);
        GL.Vertex3(cx, cy, 0);
        GL.End();
        restore_GL();
    }

    /// <summary>
    /// Maps pixel coordinates with y pointing down onto GL's 0..1 orthographic space: x is divided
    /// by the screen width and y becomes 1 - y / height, so pixel (0, 0) is the top-left corner.
    /// Each call must be matched by restore_GL to pop the matrix.
    /// </summary>
    public static void prepare_GL()
    {
        GL.PushMatrix();
        GL.LoadOrtho();
        Matrix4x4 flip_mat = Matrix4x4.Scale(new Vector3(1.0f / Screen.width, -1.0f / Screen.height, 1));
        flip_mat.m13 = 1;
        GL.MultMatrix(flip_mat);
    }

    public static void restore_GL()
    {
        GL.PopMatrix();
    }

    /// <summary>
    /// Draws a polyline as a triangle strip extending width on each side. Each point is offset
    /// along the perpendicular of the average of its incoming and outgoing directions, and u runs
    /// along the accumulated length from u1 to u2. A looped line also joins the last point to the
    /// first and repeats the first pair at u2 to close the strip.
    /// </summary>
    public void draw_thick_line(Vector2[] line, float width, Color c, Texture tex, bool is_looped, float u1 = 0.0f, float u2 = 1.0f)
    {
        set_line_material(tex);

        prepare_GL();
        GUI.color = Color.white;
        GL.Begin(GL.TRIANGLE_STRIP);
        GUI.color = Color.white;
        GL.Color(c);
        Vector3 prev_dir = new Vector3(1.0f, 0.0f, 0.0f);
        Vector3 dir_normal = new Vector3(0.0f, 0.0f, 1.0f);
        float total_length = 0.0f;
        for (int n = 1; n < line.Length; n++)
        {
            Vector2 delta = line[n] - line[n - 1];
            total_length += delta.magnitude;
        }
        // For a loop, the closing segment counts toward the total length and sets the incoming
        // direction of point 0.
        if (is_looped)
        {
            Vector2 dv = line[0] - line[line.Length - 1];
            float dm = dv.magnitude;
            total_length += dm;
            prev_dir = dv / dm;
        }

        float curr_length = 0.0f;
        Vector2 last1 = Vector2.zero;
        Vector2 last2 = Vector2.zero;
        for (int n = 0; n < line.Length; n++)
        {
            Vector3 pos = new Vector3(line[n].x, line[n].y, 0.0f);

            Vector3 next_dir;
            Vector3 dir;
            float u = curr_length / total_length;

            if (n < line.Length - 1 || is_looped)
            {
                int n1 = (n + 1) % line.Length;
                Vector3 p1 = new Vector3(line[n1].x, line[n1].y, 0.0f);
                Vector3 next_vector = p1 - pos;
                float m = next_vector.magnitude;
                curr_length += m;
                next_dir = next_vector / m;
                // An open line's first point has no incoming segment, so its outgoing direction is
                // used for both.
                if (n == 0 && !is_looped)
                {
                    prev_dir = next_dir;
                }
                dir = next_dir + prev_dir;
                dir.Normalize();
                prev_dir = next_dir;
            }
            else
            {
                dir = prev_dir;
            }

            Vector3 v = Vector3.Cross(dir, dir_normal);
            v.Normalize();
            v *= width;

            Vector2 p_left = pos - v;
            Vector2 p_right = pos + v;

            float uu = M.LERP(u1, u2, u);

            if (tex != null)
            {
                GL.TexCoord2(uu, 0.0f);
            }
            GL.Vertex(p_left);
            if (tex != null)
            {
                GL.TexCoord2(uu, 1.0f);
            }
            GL.Vertex(p_right);

            if (n == 0 && is_looped)
            {
                last1 = p_left;
                last2 = p_right;
            }
        }

        if (is_looped)
        {
            if (tex != null)
            {
                GL.TexCoord2(u2, 0.0f);
            }
            GL.Vertex(last1);
            if (tex != null)
            {
                GL.TexCoord2(u2, 1.0f);
            }
            GL.Vertex(last2);
        }

        GL.End();
        restore_GL();
    }

    /// <summary>
    /// Builds an outline of four quarter arcs, each of segments points, centred on the rect's
    /// corners and turning clockwise on screen from the bottom-right one, so the outline lies
    /// radius pixels outside the rect. It is then drawn as a closed thick line. segments must be at
    /// least 2.
    /// </summary>
    public void draw_rounded_frame(Rect r, float width, float radius, int segments, Color c, Texture tex)
    {
        Vector2[] pts = new Vector2[segments * 4];

        int n = 0;
        for (int i = 0; i < 4; i++)
        {
            float deg1 = 90 * i;
            float deg2 = deg1 + 90.0f;
            float x0 = r.x + ((i == 0 || i == 3) ? r.width : 0.0f);
            float y0 = r.y + ((i == 0 || i == 1) ? r.height : 0.0f);

            for (int j = 0; j < segments; j++)
            {
                // 0.0174532924 converts degrees to radians; j / (segments - 1) makes the last
                // point of each arc land exactly on its end angle.
                float a = 0.0174532924f * M.LERP(deg1, deg2, j / ((float)(segments - 1)));
                pts[n].x = x0 + radius * Mathf.Cos(a);
                pts[n].y = y0 + radius * Mathf.Sin(a);
                n++;
            }
        }
        draw_thick_line(pts, width, c, tex, true);
    }

    /// <summary>
    /// Draws a straight line when the points share x or y; otherwise it draws vertically from the
    /// start, then horizontally to the end.
    /// </summary>
    public void draw_L_arrow(float x1, float y1, float x2, float y2, Color c)
    {
        if (x1 == x2)
        {
            draw_line(x1, y1, x2, y2, c);
        }
        else
        if (y1 == y2)
        {
            draw_line(x1, y1, x2, y2, c);
        }
        else
        {
            draw_line(x1, y1, x1, y2, c);
            draw_line(x1, y2, x2, y2, c);
        }
    }

    /// <summary>
    /// Finishes a completed animation of element i. It clears the reference and, when ANIMF_REMOVE
    /// is set, removes the element with its children. For a notifying animation with a code,
    /// HUD_POP_MODAL closes the current modal through the matching finish_* call, and other codes
    /// go to the notifier. Returns true when the element was removed, so the caller does not
    /// advance i.
    /// </summary>
    private bool check_anim_finished(int i, ref ivy_anim_t anim)
    {
        if (!anim.Ct.finished)
        {
            return false;
        }

        // The element's data is read before the animation is cleared and the element possibly
        // removed, because the notify code below still needs it.
        hud_elem_t el = elems[i];
        uint flags = anim.Ct.flags;
        C.CODE code = anim.Ct.code;
        C.H elem_id = el.id;
        uint el_flags = el.flags;
        anim = null;

        bool erase = ((flags & ivy_anim_t.ANIMF_REMOVE) != 0);
        if (erase)
        {
            delete_elem_childs(el.id);
            elems.RemoveAt(i);
        }

        // clear_code is called with this code on every animation of every element before the code
        // is acted on.
        if ((flags & ivy_anim_t.ANIMF_NOTIFY) != 0 && code != C.CODE.UNDEFINED)
        {
            clear_anim_code(code);
            switch (code)
            {
                // finish_* with anim_en false pops the modal and sends the box result; this
                // completes the fade started when a box button was chosen.
                case C.CODE.HUD_POP_MODAL:
                    if ((el_flags & HUDF_MSG_BOX) != 0)
                    {
                        finish_msg_box(el, false);
                    }
                    else
                    if ((el_flags & HUDF_INPUT_BOX) != 0)
                    {
                        finish_input_box(el, false);
                    }
                    else
                    if ((el_flags & HUDF_LOGIN_BOX) != 0)
                    {
                        finish_login_box(el, false);
                    }
                    else
                    {
                        pop_curr_modal();
                    }
                    break;

                default:
                    notifier.notify(NOTIFY_MESSAGE.HUD_ANIM_FINISHED, code, null, (int)elem_id, null);
                    break;
            }
        }

        return erase;
    }

    private void clear_anim_code(C.CODE code)
    {
        foreach (hud_elem_t elem in elems)
        {
            if (elem.anim_color != null)
            {
                elem.anim_color.clear_code(code);
            }
            if (elem.anim_pos != null)
            {
                elem.anim_pos.clear_code(code);
            }
            if (elem.anim_scale != null)
            {
                elem.anim_scale.clear_code(code);
            }
        }
    }

    /// <summary>
    /// Advances the position, colour and scale animations of every element by the frame time and
    /// copies the values into the element. When a finishing animation removes its element, the loop
    /// goes on with the element that slid into slot i.
    /// </summary>
    private void update_animations()
    {
        int i = 0;
        float d_time = M.delta_time();

        while (i < elems.Count)
        {
            hud_elem_t el = elems[i];

            if (el.anim_pos != null)
            {
                el.anim_pos.update(d_time, false);
                el.r.x = el.anim_pos.get_v2().x;
                el.r.y = el.anim_pos.get_v2().y;
                if (check_anim_finished(i, ref el.anim_pos))
                {
                    continue;
                }
            }

            if (el.anim_color != null)
            {
                el.anim_color.update(d_time, false);
                el.cv_color = null;
                el.f_color = (Color)el.anim_color.get_v4();
                if (check_anim_finished(i, ref el.anim_color))
                {
                    continue;
                }
            }

            if (el.anim_scale != null)
            {
                el.anim_scale.update(d_time, false);
                el.scale = el.anim_scale.get_f();
                if (check_anim_finished(i, ref el.anim_scale))
                {
                    continue;
                }
            }

            i++;
        }
    }

    /// <summary>
    /// Runs every frame. It skips the frame right after a modal closed, runs animations, turns
    /// mouse input into capture, press, release, drag and wheel events, and finally updates the
    /// console.
    /// </summary>
    void Update()
    {
        // In the frame after pop_curr_modal, neither input nor animations are processed.
        if (modal_was_closed)
        {
            modal_was_closed = false;
            return;
        }

        update_animations();

        bool mouse0_pressed = false;
        bool mouse0_released = false;
        float scroll_wheel_value = 0;
        if (!Console.is_visible() && input_enabled)
        {
            // Either mouse button counts as the primary one.
            mouse0_pressed = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
            mouse0_released = Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1);
            if (down_frame == Time.frameCount)
            {
                mouse0_pressed = false;
            }
            else
            {
                down_frame = Time.frameCount;
            }

            if (up_frame == Time.frameCount)
            {
                mouse0_released = false;
            }
            else
            {
                up_frame = Time.frameCount;
            }

            scroll_wheel_value = HUD.GetAxis("Mouse ScrollWheel");
        }

        // mouse press & release
        Vector3 mouse_pos = M.mouse_pos();
        // Presses are tested from the topmost element down, and under a modal only that owner's
        // elements qualify. The first capturing element wins; failing that, the first element that
        // acts as a button.
        if (mouse0_pressed)
        {
            for (int i = elems.Count - 1; i >= 0; i--)
            {
                hud_elem_t el = elems[i];
                if (!el.is_visible() || !el.r.Contains(mouse_pos))
                {
                    continue;
                }

                if (curr_modal_owner != 0 && el.owner != curr_modal_owner)
                {
                    continue;
                }

                // A capturing element is captured even when its handler declines.
                // capture_cancelled then keeps drags from reaching it, while the release is still
                // delivered.
                if ((el.flags & HUDF_TOUCH_CAPTURE) != 0 && el.handler != null && !capture_cancelled)
                {
                    // capture or not?
                    Vector3 v0 = M.mouse_pos();
                    if (!el.handler.mouse_captured(v0))
                    {
                        capture_cancelled = true;
                    }
                    touch_pos = v0;
                    touch_pos0 = v0;
                    touch_movement = 0.0f;
                    touch_captured = el;
                    break;
                }
                if ((el.flags & HUDF_ACT_AS_BUTTON) != 0)
                {
                    pressed_el = el;
                    break;
                }
            }
            // A press that hit nothing is reported to the notifier, unless a declined capture is
            // pending.
            if (pressed_el == null && touch_captured == null && !capture_cancelled && !Console.is_visible() && notifier != null) {
                notifier.notify(NOTIFY_MESSAGE.HUD_NOTHING_PICKED_DOWN, C.CODE.UNDEFINED, null, 0); // to hide tooltips in IGM
            }
        }
        else
        if (mouse0_released)
        {
            if (curr_modal_owner == 0 && pressed_el == null && touch_captured == null && !capture_cancelled && !Console.is_visible() && notifier != null) {
                notifier.notify(NOTIFY_MESSAGE.HUD_NOTHING_PICKED_UP, C.CODE.UNDEFINED, null, 0); // to hide tooltips in IGM
            }

            if (touch_captured != null)
            {
                touch_captured.handler.mouse_released(M.mouse_pos());
                touch_captured = null;
            }

            // A press counts only if it is released inside the same element. Check boxes toggle,
            // and plain buttons run their handler and notify. Labels with a URL open it: "cmd:"
            // URLs run as a console url: command and others go through Loader.me or
            // Application.OpenURL. An empty URL does nothing.
            if (pressed_el != null)
            {
                if (pressed_el.r.Contains(mouse_pos) && !Console.is_visible())
                {
                    if (pressed_el.url == null)
                    {
                        if (pressed_el.type == HUD_ELEM.CHECK_BOX)
                        {
                            pressed_el.check = !pressed_el.check;
                        }
                        else
                        {
                            if (pressed_el.handler != null)
                            {
                                pressed_el.handler.handle_press();
                            }
                            pressed_el.notifier.handle_hud_btn(pressed_el.id, BTN_EVENT.UP, false);
                        }
                    }
                    else
                    {
                        // url assigned
                        if (pressed_el.url != String.Empty)
                        {
                            if (pressed_el.url.IndexOf("cmd:") == 0)
                            {
                                string cmd = "url:" + pressed_el.url.Substring(4);
                                Console.me.exec_text(cmd);
                            }
                            else
                            {
                                if (Loader.me != null)
                                {
                                    Loader.me.open_url(pressed_el.url);
                                }
                                else
                                {
                                    Application.OpenURL(pressed_el.url);
                                }
                            }
                        }
                    }
                }
                pressed_el = null;
            }
            capture_cancelled = false;
        }
        else
        {
            // Between press and release, movement of a captured element is added to touch_movement
            // and passed to mouse_moved. A repeat button sends REPEAT every frame that the pointer
            // stays inside it.
            if (touch_captured != null)
            {
                Vector3 delta = M.mouse_pos() - touch_pos;
                float m = delta.magnitude;
                if (m > 0.0f)
                {
                    touch_movement += m;
                    touch_pos = mouse_pos;

                    // finger slided to another position => capture it as mouse moved
                    if (!capture_cancelled)
                    {
                        touch_captured.handler.mouse_moved(delta);
                    }
                }

                if ((touch_captured.flags & HUDF_REPEAT_BUTTON) != 0 && touch_captured.type == HUD_ELEM.BUTTON &&
                    touch_captured.r.Contains(mouse_pos))
                {
                    touch_captured.notifier.handle_hud_btn(touch_captured.id, BTN_EVENT.REPEAT, false);
                }
            }
        }

        // mouse wheel
        if (touch_captured == null && scroll_wheel_value != 0.0f)
        {
            // Wheel input goes to every visible element under the pointer that has a handler,
            // topmost first, not only to the top one.
            for (int i = elems.Count - 1; i >= 0; i--)
            {
                hud_elem_t el = elems[i];
                if (!el.is_visible() || !el.r.Contains(mouse_pos))
                {
                    continue;
                }

                if (curr_modal_owner != 0 && el.owner != curr_modal_owner)
                {
                    continue;
                }

                if (el.handler == null)
                {
                    continue;
                }

                el.handler.mouse_wheel(scroll_wheel_value);
            }
        }
        Console.update();
    }

    /// <summary>
    /// Runs for every GUI event. It handles Enter and Escape for the open modal box and tracks
    /// screen resizes. It then draws every visible on-screen element in list order between the
    /// notifier's begin_hud and end_hud, and finishes by rendering the console.
    /// </summary>
    void OnGUI()
    {
        // process Enter or Escape
        bool skip_enter = (Event.current != null &&
                           Event.current.type == EventType.KeyDown &&
                           Event.current.keyCode == KeyCode.Return);
        bool skip_esc = (Event.current != null &&
                           Event.current.type == EventType.KeyDown &&
                           Event.current.keyCode == KeyCode.Escape);

        // Enter picks the first button of the open message, input or login box, and Escape picks
        // the last when there are several; a login box ignores Escape. When there are no such
        // buttons, the key is reported as unhandled.
        if (skip_enter || skip_esc)
        {
            if (!Console.is_visible())
            {
                // check left button exists
                List<hud_elem_t> modal_buttons = new List<hud_elem_t>();
                foreach (hud_elem_t el in elems)
                {
                    if (el.owner != curr_modal_owner)
                    {
                        continue;
                    }
                    if (el.type == HUD_ELEM.BUTTON || (el.type == HUD_ELEM.LABEL && (el.flags & HUDF_ACT_AS_BUTTON) != 0))
                    {
                        if ((el.flags & (HUDF_MSG_BOX | HUDF_INPUT_BOX | HUDF_LOGIN_BOX)) != 0)
                        {
                            modal_buttons.Add(el);
                        }
                    }
                }

                if (modal_buttons.Count > 0)
                {
                    hud_elem_t el_modal = modal_buttons[0];
                    if (modal_buttons.Count > 1 && skip_esc)
                    {
                        el_modal = modal_buttons[modal_buttons.Count - 1];
                    }

                    if ((el_modal.flags & HUDF_MSG_BOX) != 0)
                    {
                        finish_msg_box(el_modal, true);
                    }
                    else
                    if ((el_modal.flags & HUDF_INPUT_BOX) != 0)
                    {
                        finish_input_box(el_modal, true);
                    }
                    else
                    if ((el_modal.flags & HUDF_LOGIN_BOX) != 0)
                    {
                        if (skip_enter)
                        {
                            finish_login_box(el_modal, true);
                        }
                        else
                        {
                            Debug.LogWarning("Escape is not supported for login boxes");
                        }
                    }
                    else
                    {
                        Debug.Log("el " + el_modal.id + " not identificied");
                    }
                }
                else
                {
                    if (notifier != null)
                    {
                        notifier.notify(skip_enter ? NOTIFY_MESSAGE.UNHANDLED_RETURN : NOTIFY_MESSAGE.UNHANDLED_ESCAPE, C.CODE.UNDEFINED, null, 0);
                    }
                }
            }
        }

        GUI.color = Color.white;

        // solve resize problems
        if (WW != Screen.width || HH != Screen.height)
        {
            // A size change refreshes the window through show_wnd, skipped while either side is 1
            // px or less.
            WW = Screen.width;
            HH = Screen.height;
            if (WW > 1 && HH > 1 && notifier != null)
            {
                notifier.show_wnd(true); // update loc
            }
        }

        if (notifier != null)
        {
            notifier.begin_hud();
        }

        Vector3 mouse_pos = M.mouse_pos();
        // A List enumerator throws InvalidOperationException when elems changes during the loop,
        // for example when a callback adds or removes elements; the rest of that event's drawing
        // is then skipped.
        try
        {
            foreach (hud_elem_t el in elems)
            {
                // not visible
                if (!el.is_visible())
                {
                    continue;
                }

                // out of screen
                if (el.r.x > Screen.width || el.r.y > Screen.height || el.r.x + el.r.width < 0 || el.r.y + el.r.height < 0)
                {
                    continue;
                }

                // el color
                Color c = el.get_color();
                GUI.color = c;

                switch (el.type)
                {
                    // Gradients get a black_40 drop shadow 3 px down and right, tinted by the
                    // element's colour.
                    case HUD_ELEM.GRADIENT:
                        draw_rect(el.r.x + 3, el.r.y + 3, el.r.width, el.r.height, C.me.black_40 * c);
                        el.gradient.draw(el.r, c);
                        break;

                    case HUD_ELEM.RECT:
                        draw_rect(el.r.x, el.r.y, el.r.width, el.r.height, c);
                        break;

                    case HUD_ELEM.FRAME:
                        draw_frame(el.r, el.line_width, c);
                        break;

                    case HUD_ELEM.IMAGE:
                        if (el.r.Contains(Event.current.mousePosition))
                        {
                            GUI.color = Color.white;
                        }
                        GUI.DrawTexture(el.r, el.texture);
                        break;

                    case HUD_ELEM.IMAGE2:
                        if (el.r.Contains(Event.current.mousePosition))
                        {
                            if (curr_modal_owner == 0 || curr_modal_owner == el.owner)
                            {
                                if (input_enabled)
                                {
                                    GUI.color = el.get_color_hover();
                                }
                            }
                        }
                        // A scaled image is drawn at the rect given by M.rect_scale, with the
                        // scale passed on to the image array.
                        if (el.scale != 1.0f)
                        {
                            Rect v = M.rect_scale(el.r, el.scale);
                            el.img_arr.draw(v.x, v.y, el.img_ind, el.scale);
                        }
                        else
                        {
                            el.img_arr.draw(el.r.x, el.r.y, el.img_ind);
                        }
                        break;

                    case HUD_ELEM.IMAGE3:
                        if (el.texture != null)
                        {
                            GUI.DrawTextureWithTexCoords(el.r, el.texture, el.texcoords);
                        }
                        break;

                    case HUD_ELEM.BUTTON:
                    case HUD_ELEM.CHECK_BOX:
                    {
                        // Disabled buttons draw DISABLED. A captured button shows PRESSED while
                        // the pointer is inside it and HIGHLIGHTED when the pointer slides out.
                        // Otherwise a button is highlighted on hover, but only when nothing is
                        // captured and no other owner is modal.
                        BTN_STATE state = BTN_STATE.NORMAL;
                        if ((el.flags & HUDF_DISABLED) == 0)
                        {
                            if (touch_captured == el) // finger slides from other button
                            {
                                state = (el.r.Contains(mouse_pos)) ? BTN_STATE.PRESSED : BTN_STATE.HIGHLIGHTED;
                            }
                            else
                            {
                                if (touch_captured == null)
                                {
                                    if (curr_modal_owner == 0 || curr_modal_owner == el.owner)
                                    {
                                        state = (el.r.Contains(mouse_pos)) ? BTN_STATE.HIGHLIGHTED : BTN_STATE.NORMAL;
                                    }
                                }
                            }
                        }
                        else
                        {
                            state = BTN_STATE.DISABLED;
                        }
                        el.hud_renderer.render_button(state, el);
                    }
                    break;

                    case HUD_ELEM.LINK:
                        if ((el.flags & HUDF_BOX) != 0)
                        {
                            draw_default_box(el.r);
                        }
                        if ((el.flags & HUDF_SHADOW) != 0)
                        {
                            GUI.Label(new Rect(el.r.x + 1, el.r.y + 1, el.r.width, el.r.height), el.label, query_style(el.flags, Color.black));
                        }
                        // Links fire on a MouseUp inside the rect here, during drawing, rather
                        // than through Update's press tracking.
                        if (Event.current.type == EventType.MouseUp && el.r.Contains(Event.current.mousePosition) && !Console.is_visible())
                        {
                            el.notifier.handle_hud_btn(el.id, BTN_EVENT.UP, false);
                        }
                        if (el.r.Contains(Event.current.mousePosition) && (curr_modal_owner == 0 || curr_modal_owner == el.owner))
                        {
                            GUI.Label(el.r, el.label, query_style(el.flags, C.me.link_color));
                        }
                        else
                        {
                            GUI.Label(el.r, el.label, query_style(el.flags, C.me.link_hover_color));
                        }
                        break;

                    case HUD_ELEM.LABEL:
                        GUI.color = Color.white;
                        
                        if ((el.flags & HUDF_BOX) != 0)
                        {
                            draw_default_box(el.r);
                        }
                        
                        // Labels that act as buttons take the hover colour when hovered, but only
                        // while input is enabled, no other element is pressed and no other owner
                        // is modal.
                        Color c2 = c;
                        if ((el.flags & HUDF_ACT_AS_BUTTON) != 0 && el.r.Contains(Event.current.mousePosition) && input_enabled)
                        {
                            if (pressed_el == null || pressed_el==el)
                            {
                                if (curr_modal_owner == 0 || curr_modal_owner == el.owner)
                                {
                                    c2 = el.get_color_hover();
                                }
                            }
                        }

                        // max_chars 0 draws no text, a negative value draws the whole label and a
                        // positive value only that many leading characters. The underline spans
                        // the whole rect for whole labels and only the drawn prefix otherwise.
                        if (el.max_chars == 0)
                        {
                            break;
                        }

                        float uw = 0.0f;

                        if (el.max_chars < 0)
                        {
                            if ((el.flags & HUDF_SHADOW) != 0)
                            {
                                GUI.Label(new Rect(el.r.x + 1, el.r.y + 1, el.r.width, el.r.height), el.label, query_style(el.flags, Color.black * c));
                            }
                            GUI.Label(el.r, el.label, query_style(el.flags, c2));
                            if (el.url != null || ((el.flags & HUDF_UNDERLINE) != 0))
                            {
                                // set "underline" width
                                uw = el.r.width;
                            }
                        }
                        else
                        {
                            // we should at least 1 required character
                            string label2 = el.label.Substring(0, el.max_chars);
                            if ((el.flags & HUDF_SHADOW) != 0)
                            {
                                GUI.Label(new Rect(el.r.x + 1, el.r.y + 1, el.r.width, el.r.height), label2, query_style(el.flags, Color.black * c));
                            }
                            GUI.Label(el.r, label2, query_style(el.flags, c2));
                            if (el.url != null || ((el.flags & HUDF_UNDERLINE) != 0))
                            {
                                // set "underline" width
                                uw = get_string_size(el.flags, label2).x;
                            }
                        }

                        // The underline sits 2 px above the bottom edge, is 1 px thick and uses
                        // the text colour.
                        if (uw > 0)
                        {
                            // add "underline"
                            draw_rect(el.r.x, el.r.y + el.r.height - 2, uw, 1, c2);
                        }

                        break;

                    case HUD_ELEM.BOX:
                        draw_default_box(el.r);
                        break;

                    case HUD_ELEM.CUSTOM_ELEM:
                        el.handler.render();
                        break;

                    case HUD_ELEM.CUSTOM_LIST:
                        el.handler.render();
                        break;

                    // An empty button slightly larger than the field catches clicks around it and
                    // moves focus to the field. focused_control forces focus once, and edits send
                    // TEXT_FIELD_CHANGED with the element's id.
                    case HUD_ELEM.TEXT_FIELD:
                        Rect active_area = new Rect(el.r);
                        active_area.x -= 4;
                        active_area.y -= 5;
                        active_area.width += 8;
                        active_area.height += 10;
                        if (GUI.Button(active_area, String.Empty))
                        {
                            GUI.FocusControl(el.ctrl_id());
                        }
                        GUI.SetNextControlName(el.ctrl_id());
                        el.label = GUI.TextField(el.r, el.label, el.query_style());
                        if (focused_control == el)
                        {
                            GUI.FocusControl(el.ctrl_id());
                            focused_control = null;
                        }
                        if (GUI.changed && el.notifier != null)
                        {
                            el.notifier.notify(NOTIFY_MESSAGE.TEXT_FIELD_CHANGED, C.CODE.UNDEFINED, null, (int)el.id, null);
                        }
                        break;
                    case HUD_ELEM.PASS_FIELD:
                        Rect active_area2 = new Rect(el.r);
                        active_area2.x -= 4;
                        active_area2.y -= 5;
                        active_area2.width += 8;
                        active_area2.height += 10;
                        if (GUI.Button(active_area2, String.Empty))
                        {
                            GUI.FocusControl(el.ctrl_id());
                        }
                        GUI.SetNextControlName(el.ctrl_id());
                        // The password is masked with '*' and limited to 25 characters.
                        el.label = GUI.PasswordField(el.r, el.label, '*', 25, el.query_style());
                        if (focused_control == el) {
                            GUI.FocusControl(el.ctrl_id());
                            focused_control = null;
                        }
                        break;

                    default:
                        Debug.LogError("*** unimplemented elem type: " + el.type);
                        break;
                }

                GUI.color = Color.white;
            }
        }
        catch (System.InvalidOperationException)
        {
        }

        GUI.color = Color.white;

        if (notifier != null)
        {
            notifier.end_hud();
        }

        Console.render();
    }

    /// <summary>
    /// Reports which button closed a message box. btn_no is the button's offset from
    /// curr_modal_first, or its raw id when that offset is negative. A nonzero reply to
    /// HUD_MESSAGE_BOX_CAN_CLOSE keeps the box open and only sends the result. Otherwise the box
    /// fades out over 0.2 s and check_anim_finished calls back here with anim_en false, or without
    /// animation it closes at once and notifies.
    /// </summary>
    public void finish_msg_box(hud_elem_t el, bool anim_en)
    {
        int btn_no = (int)el.id - (int)curr_modal_first;
        if (btn_no < 0)
        {
            btn_no = (int)el.id;
        }

        // ask if it is possible to close this box
        int can_close = el.notifier.notify(NOTIFY_MESSAGE.HUD_MESSAGE_BOX_CAN_CLOSE, C.CODE.CHANGE_GAMESTATE,  null, btn_no, null);
        if (can_close != 0)
        {
            el.notifier.notify(NOTIFY_MESSAGE.HUD_MESSAGE_BOX, C.CODE.CHANGE_GAMESTATE,  null, btn_no, null);
            return;
        }

        play_btn_sound();
        if(animations_enabled && anim_en)
        {
            animate_color(curr_modal_owner, new Color(1, 1, 1, 0), 0.2f, ivy_anim_t.ANIMF_ALPHAONLY | ivy_anim_t.ANIMF_BY_OWNER);
            el.anim_color.Ct.flags |= ivy_anim_t.ANIMF_NOTIFY;
            el.anim_color.Ct.code = C.CODE.HUD_POP_MODAL;
        }
        else
        {
            pop_curr_modal();
            el.notifier.notify(NOTIFY_MESSAGE.HUD_MESSAGE_BOX, C.CODE.CHANGE_GAMESTATE, null, btn_no, null);
        }
    }

    /// <summary>
    /// Same closing path as finish_msg_box, but the first button is refused while the text field is
    /// empty, and the typed text travels with the result.
    /// </summary>
    public void finish_input_box(hud_elem_t el, bool anim_en)
    {
        hud_elem_t tf = find_elem(C.H.TEXT_FIELD);
        string str = tf.label;

        int btn_no = (int)el.id - (int)curr_modal_first;
        if (str == String.Empty && btn_no == 0)
        {
            // empty string not allowed
            return;
        }

        play_btn_sound();
        if (animations_enabled && anim_en)
        {
            animate_color(curr_modal_owner, new Color(1, 1, 1, 0), 0.2f, ivy_anim_t.ANIMF_ALPHAONLY | ivy_anim_t.ANIMF_BY_OWNER);
            el.anim_color.Ct.flags |= ivy_anim_t.ANIMF_NOTIFY;
            el.anim_color.Ct.code = C.CODE.HUD_POP_MODAL;
        }
        else
        {
            pop_curr_modal();
            el.notifier.notify(NOTIFY_MESSAGE.HUD_INPUT_BOX, C.CODE.CHANGE_GAMESTATE, null, btn_no, new string_param_t(str));
        }
    }

    /// <summary>
    /// Encodes each character XORed with the key character at the same position modulo the key
    /// length, written as lower-case hex of at least two digits.
    /// </summary>
    public string encrypt_pass(string pass)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < pass.Length; i++)
        {
            int ch = pass[i];
            int key = universal_key[i % universal_key.Length];
            int enc = ch ^ key;
            sb.Append(enc.ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reverses encrypt_pass two hex digits at a time. An odd length returns empty. A pair that
    /// does not parse also deletes the stored password, so the next login_box shows the form.
    /// </summary>
    private string decrypt_pass(string enc_pass)
    {
        if ((enc_pass.Length % 2) != 0)
        {
            // should not be
            Console.echo("*** decrypt_pass(): invalid password length: " + enc_pass.Length);
            return String.Empty;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < enc_pass.Length; i += 2)
        {
            string str = enc_pass.Substring(i, 2);
            int key = universal_key[(i / 2) % universal_key.Length];
            int enc;
            if (!Int32.TryParse(str, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out enc))
            {
                PlayerPrefs.DeleteKey("pass");
                return String.Empty;
            }
            int dec = enc ^ key;
            sb.Append(Convert.ToChar(dec));
        }

        return sb.ToString();
    }
    
    /// <summary>
    /// Closes the login box; the first button requires both fields to be filled. After the fade, or
    /// at once without animation, the first button stores the email, then either stores the encoded
    /// password when auto login is checked or deletes it. Every button sends HUD_LOGIN_BOX with the
    /// typed email and password.
    /// </summary>
    public void finish_login_box(hud_elem_t el, bool anim_en)
    {
        hud_elem_t tf = find_elem(C.H.L_EMAIL_FIELD);
        hud_elem_t pf = find_elem(C.H.L_PASS_FIELD);
        hud_elem_t btn = find_elem(C.H.AUTO_LOGIN);

        int btn_no = (int)el.id - (int)curr_modal_first;
        if (tf.label == String.Empty || pf.label == String.Empty)
        {
            if (btn_no == 0)
            {
                Debug.LogWarning("Not all fields of input box filled");
                return;
            }
        }

        play_btn_sound();
        if (animations_enabled && anim_en)
        {
            animate_color(curr_modal_owner, new Color(1, 1, 1, 0), 0.2f, ivy_anim_t.ANIMF_ALPHAONLY | ivy_anim_t.ANIMF_BY_OWNER);
            el.anim_color.Ct.flags |= ivy_anim_t.ANIMF_NOTIFY;
            el.anim_color.Ct.code = C.CODE.HUD_POP_MODAL;
        }
        else
        {
            pop_curr_modal();
            if (btn_no == 0)
            {
                // store email as is
                PlayerPrefs.SetString("email", tf.label);
                // store cached password if "keep me logged" checked
                if (btn.check)
                {
                    PlayerPrefs.SetString("pass", encrypt_pass(pf.label));
                } 
                else
                {
                    PlayerPrefs.DeleteKey("pass");
                }
            }
            el.notifier.notify(NOTIFY_MESSAGE.HUD_LOGIN_BOX, C.CODE.CHANGE_GAMESTATE,  null, btn_no, new login_param_t(tf.label, pf.label));
        }
    }
}

/*
 * Provides immediate-mode HUD pieces built on Unity's GUI and GL calls: texture atlases cut into
 * UV rectangles, handler objects that give a hud_elem_t its rendering and pointer behaviour, and
 * multi-stop color gradients. hud_img_array_t fills a list of hud_img_rect_t from a grid, a UV
 * array or a text atlas description, then draws cells by index or by name. Each handler acts on
 * the element stored in its el field, and the scrollable handlers share a scroll offset that drag
 * and wheel input push and that each render pulls back into range with a rubber-band overshoot.
 * gradient_t keeps its stops sorted by percent, interpolates between them, and draws them as a GL
 * triangle strip.
 */
using UnityEngine;
using System;

/// <summary>
/// One sub-image of a texture: W and H are its pixel size, used as the on-screen draw size, and uv
/// is its rectangle in Unity texture coordinates, which start at the bottom of the image.
/// </summary>
public class hud_img_rect_t
{
    public Rect uv;
    public int W, H;
    public string name;

    // UV coordinates are given in normalized (0-1) form
    // vertical flip is handled here
    public hud_img_rect_t(float x, float y, float w, float h, int img_w, int img_h, string n = null, bool is_pixels = false)
    {
        // Pixel input is divided by the image size. For example, x=32 and w=16 on a 128-wide image
        // give uv.x=0.25, uv.width=0.125 and W=16.
        if (is_pixels) {
            W = (int)w;
            H = (int)h;
            uv = new Rect(x / img_w, y / img_h, w / img_w, h / img_h);
        } else {
            // Normalized input is multiplied back to pixels and truncated, so w=0.125 on a
            // 128-wide image gives W=16.
            W = (int)(img_w * w);
            H = (int)(img_h * h);
            uv = new Rect(x, y, w, h);
        }
        // Input y is measured from the top, so it is mirrored here. For example, y=0.25 and
        // h=0.125 become uv.y=0.625.
        uv.y = 1 - uv.y - uv.height;
        name = n;
    }

}

/// <summary>
/// Pairs a texture with an ordered list of sub-rectangles, and the list index is the n that draw(n)
/// takes.
/// </summary>
public class hud_img_array_t
{
    public Texture tex;
    string tex_name;
    System.Collections.Generic.List<hud_img_rect_t> rects = new System.Collections.Generic.List<hud_img_rect_t>();

    // simplest constructor - just take texture resource
    public hud_img_array_t(string _tex_name)
    {
        tex_name = _tex_name;

        // Only the texture is loaded, from the objects/common resources folder, so rects stays
        // empty until parse_tai fills it. On failure the error is logged and tex stays null.
        tex = Resources.Load("objects/common/" + tex_name, typeof(Texture)) as Texture;
        if(tex == null) Debug.LogError("*** Failed tp load img array: " + tex_name);

    }

    // constructor from custom array of UV coordinates
    public hud_img_array_t(Texture _tex, Rect[] uvs, bool is_pixels = false)
    {
        // tex must be non-null because its size is read for every rectangle.
        tex = _tex;
        foreach(Rect r in uvs) {
            rects.Add(new hud_img_rect_t(r.x, r.y, r.width, r.height, tex.width, tex.height, null, is_pixels));
        }
    }

    
    public hud_img_array_t(Texture _tex, int cell_w, int cell_h)
    {
        init_with_tex(_tex, cell_w, cell_h);
    }
    

    public hud_img_array_t(string _tex_name, int cell_w, int cell_h)
    {
        // Unlike the single-argument constructor, the path is used with no folder prefix. On
        // failure tex stays null and rects stays empty.
        Texture _tex = Resources.Load(_tex_name, typeof(Texture)) as Texture;
        if (_tex == null) Debug.LogError("*** Failed tp load img array: " + _tex_name);
        else init_with_tex(_tex, cell_w, cell_h);
    }

    /// <summary>
    /// Cuts the texture into a row-major grid that starts at the top row, because hud_img_rect_t
    /// flips y. Integer division drops partial cells: a 256x128 texture with 64x64 cells yields
    /// 4x2=8 rects, and index 5 is row 1, column 1.
    /// </summary>
    void init_with_tex(Texture _tex, int cell_w, int cell_h)
    {
        tex = _tex;
        int array_w = tex.width / cell_w;
        int array_h = tex.height / cell_h;
        float w = (float)cell_w / tex.width;
        float h = (float)cell_h / tex.height;

        for (int i = 0; i < array_h; i++)
            for (int j = 0; j < array_w; j++)
                rects.Add(new hud_img_rect_t((float)j * w, (float)i * h,
                                                          w, h, tex.width, tex.height, null, false));
    }


    /// <summary>
    /// Replaces all rects with entries read from a text asset in objects/common, named after the
    /// texture by default. tex must already be loaded because rectangle sizes come from it.
    /// </summary>
    public bool parse_tai(string tai_name = null)
    {
        if (tai_name == null) tai_name = tex_name;
        TextAsset A = (TextAsset)Resources.Load("objects/common/" + tai_name, typeof(TextAsset));
        if (A == null) {
            Debug.LogError("Failed to load TAI: " + tai_name);
            return false;
        }

        rects.Clear();

        // Splitting on both CR and LF with empty entries removed accepts either line ending and
        // drops blank lines, which keeps the line[0] read below in range.
        string[] lines = A.text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string line in lines)
        {
            if (line[0] == '#') continue;
            // A usable line has at least 9 fields. Field 0 is the name, fields 4 and 5 are x and
            // y, and fields 7 and 8 are w and h, all in normalized form. Every other field is
            // ignored.
            string[] tokens = line.Split(new char[] { ' ', '\t', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 9 || tokens[0][0] == '#') continue;
            // The name is lowercased and cut before its first dot, so "Icon.Big.png" is stored as
            // "icon". Lookups through find_rect must use that exact form.
            string n = tokens[0].ToLower();
            int last_dot = n.IndexOf('.');
            if (last_dot > 0) n = n.Substring(0, last_dot);

            // float.Parse throws on a malformed number, which stops the parse with rects already
            // cleared and only partly refilled.
            float x = float.Parse(tokens[4]);
            float y = float.Parse(tokens[5]);
            float w = float.Parse(tokens[7]);
            float h = float.Parse(tokens[8]);

            hud_img_rect_t R = new hud_img_rect_t(x, y, w, h, tex.width, tex.height, n);
            rects.Add(R);
        }
        return true;
    }

    /// <summary>
    /// The on-screen size is the rect's pixel size times scale, truncated to whole pixels. An index
    /// outside rects throws.
    /// </summary>
    public void draw(float x, float y, int n, float scale = 1f)
    {
        hud_img_rect_t R = rects[n];
        GUI.DrawTextureWithTexCoords(new Rect(x, y, (int)(R.W * scale), (int)(R.H * scale)), tex, R.uv);
    }

    /// <summary>
    /// Exact, case-sensitive linear search that returns the first match, or -1 when no rect has
    /// that name.
    /// </summary>
    public int find_rect(string name)
    {
        for(int i = 0; i < rects.Count; i++)
            if(rects[i].name == name) return i;
        return -1;
    }

    /// <summary>
    /// Draws nothing when the name is absent, and always draws at scale 1.
    /// </summary>
    public void draw(float x, float y, string name)
    {
        int n = find_rect(name);
        if(n < 0) return;
        draw(x, y, n);
    }

    public hud_img_rect_t get_rect(int i)
    {
        return rects[i];
    }

    public int get_num_rects()
    {
        return rects.Count;
    }
}



// various classes for extending hud_elem behavior as well as input capture


public class hud_handler_t
{
    /// <summary>
    /// Element this handler acts on. Every subclass dereferences it, so it must be set before any
    /// hook runs. All hooks in this base class do nothing, and mouse_captured returns false.
    /// </summary>
    public hud_elem_t el;

    public hud_handler_t()
    {
    }

    public virtual void start()
    {
    }

    public virtual void render()
    {
    }

    public virtual bool mouse_captured(Vector3 pos)
    {
        return false;
    }

    public virtual void mouse_released(Vector3 pos)
    {
    }

    public virtual void mouse_moved(Vector3 delta)
    {
    }
    public virtual void handle_press()
    {
    }

    public virtual void mouse_wheel(float dir)
    {
    }
}

/// <summary>
/// Reveals the labels of elems one after another like a typewriter by setting each element's
/// max_chars.
/// </summary>
public class cluster_handler_t : hud_handler_t
{
    public System.Collections.Generic.List<hud_elem_t> elems = new System.Collections.Generic.List<hud_elem_t>();

    public cluster_handler_t()
    {
    }

    /// <summary>
    /// Running count of revealed characters, growing by 25 per second of M.delta_time.
    /// </summary>
    float max_chars_f = 0;
    public override void render()
    {
        if (elems == null) return;

        // With cnt=25 and labels of 10 and 20 characters, the first label gets -1 and cnt drops to
        // 15, then the second gets max_chars=15 and the loop stops. Because the comparison is
        // strict, a label exactly cnt long gets max_chars=cnt. Once cnt passes the total length,
        // found stays false and elems is set to null, so later calls return at once.
        max_chars_f += M.delta_time() * 25;
        int cnt = (int)max_chars_f;
        bool found = false;
        foreach (hud_elem_t e in elems)
        {
            if (e.label.Length < cnt)
            {
                e.max_chars = -1;
                cnt -= e.label.Length;
            }
            else
            {
                e.max_chars = cnt;
                found = true;
                break;
            }
        }
        if (!found) elems = null;
    }
}

/// <summary>
/// Draws a body gradient behind the pre-formatted subtexts ST inside text_rect. With the tooltip
/// flag it first draws a shadow offset by 3 pixels and uses a white body; otherwise the body is
/// tinted with C.me.white_50.
/// </summary>
public class text_rect_handler_t : hud_handler_t
{
    public subtext_t[] ST;
    public Rect text_rect;
    public text_rect_handler_t()
    {
    }

    public override void render()
    {
        GUI.color = Color.white;
        if ((el.flags & (uint)LEDIT_FLAGS.LSTYLE_TOOL_TIP) != 0) {
            HUD.me.draw_rect(el.r.x + 3, el.r.y + 3, el.r.width, el.r.height, C.me.black_40);
            HUD.me.gr_blue_body.draw(el.r, Color.white);
        }
        else {
            HUD.me.gr_blue_body.draw(el.r, C.me.white_50);
        }
        HUD.me.draw_subtexts(text_rect, ST, el.get_color(), 0);

    }
}



/// <summary>
/// Turns press and release on an element into button events. On press, DOWN is sent only when
/// LBTN_DOWN_UP_NOTIFY is set, and the hook returns false.
/// </summary>
public class hud_btn_handler_t : hud_handler_t
{
    public hud_btn_handler_t()
    {
    }

    public override bool mouse_captured(Vector3 pos)
    {
        if ((el.flags & (uint)LEDIT_FLAGS.LBTN_DOWN_UP_NOTIFY) != 0) {
            el.notifier.handle_hud_btn(el.id, BTN_EVENT.DOWN, false);
        }
        return false;
    }

    public override void mouse_released(Vector3 pos)
    {
        // A release outside the element cancels the click: at most an UP notification is sent, and
        // none of the flag actions below run.
        if (!el.r.Contains(pos))
        {
            if((el.flags & (uint)LEDIT_FLAGS.LBTN_DOWN_UP_NOTIFY) != 0){
                el.notifier.handle_hud_btn(el.id, BTN_EVENT.UP, false);
            }
            return;
        }

        // The flags are checked in this order and only the first match acts.
        if ((el.flags & (uint)LEDIT_FLAGS.LBTN_IS_IN_GAME_MENU) != 0){
            // The button's offset from the current modal's first id is taken before that modal is
            // popped.
            int modal_n = el.id - HUD.me.get_curr_modal_first();
            HUD.me.play_btn_sound();
            HUD.me.pop_curr_modal();
            el.notifier.notify(NOTIFY_MESSAGE.HUD_INGAME_MENU, C.CODE.CHANGE_GAMESTATE, null, modal_n, null);

        }else if ((el.flags & (uint)LEDIT_FLAGS.LBTN_CLOSES_MSG_BOX) != 0){
            
            HUD.me.finish_msg_box(el, true);

        }else if ((el.flags & (uint)LEDIT_FLAGS.LBTN_CLOSES_INPUT_BOX) != 0){
            HUD.me.finish_input_box(el, true);
        }else if ((el.flags & (uint)LEDIT_FLAGS.LBTN_CLOSES_IFBOX) != 0){
            HUD.me.finish_login_box(el, true);
        }else{
            // convert modal id into non-modal
            C.H id = el.id;
            if (id >= HUD.me.get_curr_modal_first()) id -= HUD.me.get_curr_modal_first();
            // This test uses the unshifted el.id. HIDE_PROGRESS goes to hide_progress and never
            // reaches handle_hud_btn.
            if(el.id == C.H.HIDE_PROGRESS){
                HUD.me.hide_progress(true); // call as callback to be confirmed by handler
                return;
            }

            el.notifier.handle_hud_btn(id, BTN_EVENT.UP, false);
        }
    }

}


/// <summary>
/// Scrolls one axis by drag or wheel, letting content overshoot by up to MAX_SCROLL_OUTSIDE pixels
/// before the push is fully damped. scroll is the content offset in pixels, and subclasses give the
/// content length through get_max_size.
/// </summary>
public class hud_scrollable_handler_t : hud_handler_t
{
    public const float MAX_SCROLL_OUTSIDE = 60;

    public float scroll, scroll_speed;
    /// <summary>
    /// Drag deltas pass through this filter before they become scroll_speed, and it is reset on
    /// every release.
    /// </summary>
    public ivy_filter2 filter = new ivy_filter2(3);

    public bool is_horiz;

    public hud_scrollable_handler_t()
    {
    }

    /// <summary>
    /// A press stops any coasting, and the handler returns true.
    /// </summary>
    public override bool mouse_captured(Vector3 pos)
    {
        scroll_speed = 0;
        return true;
    }


    /// <summary>
    /// Hook for a tap, called with coordinates relative to the element's top-left corner.
    /// </summary>
    public virtual void mouse_up(int rel_x, int rel_y)
    {
    }

    public override void mouse_released(Vector3 pos)
    {
        // A release within 10 pixels of touch_pos0 counts as a tap and zeroes the speed. After a
        // drag the remaining scroll_speed is kept, and scroll_return_to_bounds then decays it.
        if (Vector3.Magnitude(HUD.me.touch_pos0 - pos) < 10)
        {
            scroll_speed = 0;
            // pos rel to element
            int rel_x = (int)(pos.x - el.r.x);
            int rel_y = (int)(pos.y - el.r.y);

            mouse_up(rel_x, rel_y);
        }
        filter.reset();
    }

    public override void mouse_moved(Vector3 delta)
    {
        // The sign is inverted, so dragging content toward positive coordinates lowers scroll.
        float d = is_horiz ? delta.x : delta.y;

        scroll_speed = filter.push(new Vector2(0, -d)).y;
        scroll_soft_bounds(scroll_speed, get_max_size());
    }

    public override void mouse_wheel(float dir)
    {
        // Each call adds only a quarter of the speed, so one wheel step with dir=1 moves the
        // content 25 pixels while it is in bounds.
        scroll_speed = new Vector2(0, -dir * 100).y;
        scroll_soft_bounds(scroll_speed, get_max_size());
    }

    public virtual int get_max_size()
    {
        return 0;
    }

    /// <summary>
    /// Adds a quarter of s to scroll, damping only outward motion in proportion to the overshoot.
    /// For example, with scroll=-30 and s=-8, d=0.5 halves s to -4 and scroll becomes -31. At 60
    /// pixels or more of overshoot d reaches 1 and outward pushes stop; inward pushes are never
    /// damped.
    /// </summary>
    public void scroll_soft_bounds(float s, int H)
    {
        float rect_sz = is_horiz ? el.r.width : el.r.height;

        float scroll2 = scroll + rect_sz;
        int max_scroll = H - (int)rect_sz;
        M.CLAMP_LO(ref max_scroll, 0);

        if (scroll < 0 && s < 0)
        {
            // scroll into the top
            float d = -scroll / MAX_SCROLL_OUTSIDE;
            M.CLAMP(ref d, 0, 1);
            s *= (1 - d);
        }
        else
        {
            // When the content is longer than the view, the overshoot is how far the view's end
            // passes H: with H=500, a 200-pixel view and scroll=320, that is 20, so s is scaled by
            // 2/3. When the content fits, any positive scroll counts as overshoot.
            float extra_h = (H > rect_sz) ? scroll2 - H : scroll;
            if (extra_h > 0 && s > 0)
            {
                // scroll into the bottom
                float d = extra_h / MAX_SCROLL_OUTSIDE;
                M.CLAMP(ref d, 0, 1);
                s *= (1 - d);
            }
        }
        scroll += 0.25f * s;
    }

    // additional partial scroll simulation to return the bounds
    public void scroll_return_to_bounds()
    {
        // Runs from render. When out of range, speed is set to a quarter of the overshoot and
        // points back inward, so scroll=-40 gives speed 10 and one step of +2.5. When in range,
        // the leftover drag speed coasts on and decays by 0.95 per call.
        float rect_sz = is_horiz ? el.r.width : el.r.height;
        int H = get_max_size();

        if (scroll < 0)
        {
            scroll_speed = -scroll * 0.25f;
        }

        // Unlike in scroll_soft_bounds, the view end is truncated to whole pixels here.
        int scroll2 = (int)(scroll + rect_sz);
        int max_scroll = (int)(H - rect_sz);
        M.CLAMP_LO(ref max_scroll, 0);

        float extra_scroll = (H > rect_sz) ? scroll2 - H : scroll;
        if (extra_scroll > 0)
        {
            scroll_speed = -extra_scroll * 0.25f;
        }

        float prev_scroll = scroll;

        // Near-zero speeds are skipped, so scroll stays still once coasting has died out.
        if (!M.zero(scroll_speed, 0.000001f))
        {
            scroll_soft_bounds(scroll_speed, H);
            scroll_speed *= 0.95f; // smooth-stop
        }

        // If a step crosses an edge from outside, scroll snaps to that edge and stops there
        // instead of passing it.
        if (prev_scroll < 0 && scroll > 0)
        {
            scroll = 0;
            scroll_speed = 0;
        }
        if (prev_scroll > max_scroll && scroll < max_scroll)
        {
            scroll = max_scroll;
            scroll_speed = 0;
        }
    }
}

/// <summary>
/// Vertical list of num_lines rows whose heights come from get_line_height and whose drawing comes
/// from render_line. cur_line is the selected row (-1 for none), and touched_line is the row under
/// the current press.
/// </summary>
public class hud_custom_list_handler_t : hud_scrollable_handler_t
{
    public int cur_line = -1;
    public int num_lines;
    public int touched_line;

    public Color scrollbar_color = Color.white;
    public int scrollbar_dx;
    public int scrollbar_dh;
    public int scrollbar_w;

    public bool do_render_background = true;


    /// <summary>
    /// Time of the previous release, used to detect a double click.
    /// </summary>
    private float last_time = 0;
    public bool is_dbl_click;


    public hud_custom_list_handler_t()
    {
    }

    public void reset_custom_list()
    {
        num_lines = 0;
        cur_line = -1;
        touched_line = 0;
        scroll = 0;
        scroll_speed = 0;
        filter.reset();
    }


    /// <summary>
    /// The base call zeroes the speed. The row under the press is recorded, or -1 when the press
    /// hits no row.
    /// </summary>
    public override bool mouse_captured(Vector3 pos)
    {
        base.mouse_captured(pos);
        touched_line = custom_list_line_by_y(pos.y);
        return true;
    }

    public virtual void cur_line_changed()
    {
    }
    public virtual void handle_dbl_click(int n)
    { }

    public override void mouse_released(Vector3 pos)
    {
        // The base class handles the tap and resets the filter first. The selection changes only
        // on a tap that started on a row.
        base.mouse_released(pos);
        
        if (Vector3.Magnitude(HUD.me.touch_pos0 - pos) < 10 && touched_line >= 0)
        {
            cur_line = touched_line;
            cur_line_changed();
        }
        touched_line = -1;
        // A double click is any two releases less than 0.3 s apart, whether taps or drags and on
        // any rows. realtimeSinceStartup is not scaled by Time.timeScale, and handle_dbl_click
        // always receives 0 here.
        float t = Time.realtimeSinceStartup;
        float dt = t - last_time;
        last_time = t;
        is_dbl_click = (dt < 0.3f); // dt in seconds
        if (is_dbl_click) {
            handle_dbl_click(0);
        }
    }

    /// <summary>
    /// Walks the rows from the scrolled top edge, adding heights until a row's span contains y.
    /// With 20-pixel rows, scroll=30 and el.r.y=100, row 0 spans 70 to 90 and row 1 spans 90 to
    /// 110, so y=95 gives 1.
    /// </summary>
    int custom_list_line_by_y(float y)
    {
        int custom_list_touched_line = -1;

        float v = el.r.y - scroll;
        for (int i = 0; i < num_lines && custom_list_touched_line < 0; i++)
        {
            int h = get_line_height(i);
            float v2 = v + h;
            if (M.INSIDE(y, v, v2)) custom_list_touched_line = i;
            v = v2;
        }
        return custom_list_touched_line;
    }

    public virtual int get_line_height(int n)
    {
        return 0;
    }

    public virtual void render_line(int n, Rect r)
    {
    }

    /// <summary>
    /// Content length is the summed height of all rows.
    /// </summary>
    public override int get_max_size()
    {
        return custom_list_height(9999);
    }

    /// <summary>
    /// Sums the heights of the first max_line rows, so custom_list_height(index) is the content
    /// offset of row index's top edge.
    /// </summary>
    public int custom_list_height(int max_line = 9999)
    {
        int h = 0;
        M.set_min(ref max_line, num_lines);
        for (int i = 0; i < max_line; i++) h += get_line_height(i);
        return h;
    }

    /// <summary>
    /// An out-of-range index asserts and changes nothing. Otherwise the row is selected and
    /// centered: with 50 rows of 20 pixels and a 200-pixel view, index 10 gives 200-90=110, clamped
    /// to 0..800. If the whole list fits, only cur_line changes.
    /// </summary>
    public void sel_custom_list_line(int index)
    {
        if (M.OUTSIDE(index, 0, num_lines - 1))
        {
            M.assert(false);
            return;
        }
        cur_line = index;
        scroll_speed = 0;
        int hs = custom_list_height(9999);
        if (hs < el.r.height) { return; }  // whole list fits window
        int max_scroll = hs - (int)el.r.height;
        scroll = custom_list_height(index) - (el.r.height - get_line_height (index)) / 2;
        M.CLAMP(ref scroll, 0, max_scroll); 
    }


    public override void render()
    {
        // The bounds pull runs before drawing, so rows are placed with this frame's scroll.
        scroll_return_to_bounds();

        if (do_render_background)
        {
            Rect box = new Rect(el.r);
            box.x -= 2; box.y -= 2; box.width += 4; box.height += 4;
            HUD.me.draw_default_box(el.r, el.get_color().a);
        }

        int i = 0, cur_v = 0, h = 0; ;
        // Finds the first row whose bottom passes scroll and converts its top to a screen y. With
        // 20-pixel rows and scroll=30, row 1 starts 10 pixels above el.r.y. With negative scroll,
        // row 0 starts below the top edge.
        for (i = 0; i < num_lines; i++) {
            h = get_line_height(i);
            if (cur_v + h > scroll) {
                cur_v = (int)(el.r.y - (scroll - cur_v));
                break;
            }
            cur_v += h;
        }

        Rect rr = new Rect(0, 0, 1, 1);
        
        // Rows are drawn until the next top reaches the view's bottom, so the last row may extend
        // past it.
        for (int n = i; cur_v < el.r.y + el.r.height && n < num_lines; n++)
        {
            h = get_line_height(n);
            rr.Set(el.r.x, cur_v, el.r.width, h);
            render_line(n, rr);
            cur_v += h;
        }


        // scrollbar
        if (scrollbar_w > 0)
        {
            // The thumb is shown only when the content is taller than the view. Its length is
            // v*v/H and its offset is v*scroll/H, so with v=200 and H=1000 it is 40 pixels long,
            // and at scroll=400 it sits 80 pixels down. It is drawn scrollbar_dx to the right of
            // the element.
            int H = 0;
            for (int n = 0; n < num_lines; n++) H += get_line_height(n);
            if (H > el.r.height)
            {
                float v = el.r.height - 2 * scrollbar_dh;
                float v1 = (v * v) / H;
                float v2 = (v * scroll) / H;
                HUD.me.draw_rect(el.r.x + el.r.width + scrollbar_dx, el.r.y + v2 + scrollbar_dh, scrollbar_w, (int)v1, scrollbar_color);
            }
        }

    }
}


/// <summary>
/// List of strings with one shared row height. lst must be non-null, and num_lines is a snapshot of
/// its Count, so later changes to the list need set_list.
/// </summary>
public class string_list_handler_t : hud_custom_list_handler_t
{
    public System.Collections.Generic.List<string> list;
    public int l_height;

    public string_list_handler_t(System.Collections.Generic.List<string> lst)
    {
        list = lst;
        l_height = -1;
        num_lines = list.Count;
    }
    public void set_list(System.Collections.Generic.List<string> lst)
    {
        reset_custom_list();
        list = lst;
        l_height = -1;
        num_lines = list.Count;
    }

    public override int get_line_height(int n)
    {
        // The height is cached in l_height, and -1 forces a lazy re-measure. It is measured from
        // "Ag" in the element's style so it covers letters that rise above and drop below the
        // line.
        if(l_height > 0) return l_height;
        GUIStyle st = el.query_style();
        Vector2 vv = st.CalcSize(new GUIContent("Ag"));
        l_height = (int)vv.y;
        return l_height;
    }

    public override void render_line(int n, Rect r)
    {
        // The selected row uses the press color unless anim_color is set.
        Color col = (n == cur_line && el.anim_color == null) ? el.get_color_press() : el.get_color();
        HUD.me.draw_string(r, list[n], col, el.flags, true);
        
    }

    public override void handle_dbl_click(int n)
    {
        // Only the element id is sent; the row index is not passed.
        el.notifier.notify(NOTIFY_MESSAGE.LIST_DBL_CLICK, C.CODE.UNDEFINED, null, (int)el.id, null);
    }
}

/// <summary>
/// Scrollable text laid out into subtexts, with text_height as the content length.
/// </summary>
public class rich_text_handler_t : hud_scrollable_handler_t
{
    public subtext_t[] ST;
    public int text_height;

    public rich_text_handler_t() {}

    /// <summary>
    /// Must run before render, which reads ST. Text wraps at the element width, scrolling returns
    /// to the top, and paragraph_w is discarded.
    /// </summary>
    public void set_text(String text, formatter_t formatter)
    {
        int paragraph_w = 0;
        ST = HUD.me.format_text(el.flags, text, (int)el.r.width, ref paragraph_w, out text_height, formatter);
        scroll = 0;
        scroll_speed = 0;
    }

    public override int get_max_size()
    {
        return text_height;
    }

    public override void render()
    {
        //leave text color logic to calling code
        GUI.color = Color.white;
        scroll_return_to_bounds();

        // Subtexts with a nonzero tag are skipped. Positions are relative to the element and
        // shifted by scroll, those not overlapping el.r are culled, and a color of 0 falls back to
        // the element color.
        for (int i = 0; i < ST.Length; i++)
        {
            subtext_t st = ST[i];
            if (st.tag != 0) continue;

            float x = st.x + el.r.x;
            float y = st.y + el.r.y - scroll;

            if (!M.rects_overlaps(el.r, x, y, st.width, st.height)) continue;

            Color t_col = st.color != 0 ? M.uint_to_color(st.color) : el.get_color();
            HUD.me.draw_string(x, y, st.text, t_col, st.flags);
        }
    }
}

/// <summary>
/// Notification payload carrying the row element and the index of the clicked entry.
/// </summary>
public class ias_row_param_t : notify_param_t {
    public hud_elem_t el;
    public int index;
    public ias_row_param_t(hud_elem_t _el, int _index) { el = _el; index = _index; }
}

/// <summary>
/// Horizontal strip of image entries, where a tap selects an entry and rewind animates the scroll
/// to center one.
/// </summary>
public class ias_row_handler_t : hud_scrollable_handler_t
{
    public ia_row_entry_t[] ias;
    public int max_size;
    float scroll_1, scroll_2, f;
    bool is_anim;

    public ias_row_handler_t()
    {
        is_anim = false;
    }

    /// <summary>
    /// Sets the axis and sums the entry widths. If the content is narrower than the element, el.r
    /// is centered and shrunk to fit: a 400-wide element with 300 of content moves right by 50 and
    /// becomes 300 wide. This leaves width at most max_size.
    /// </summary>
    public void init(ia_row_entry_t[] _ias)
    {
        is_horiz = true;
        ias = _ias;
        max_size = 0;
        foreach (ia_row_entry_t r in ias)
        {
            max_size += r.get_width();
        }
        if (max_size < el.r.width)
        {
            el.r.x += (el.r.width - max_size) * 0.5f;
            el.r.width = max_size;
        }
    }

    public override int get_max_size()
    {
        return max_size;
    }

    /// <summary>
    /// Targets the centre of entry index: with widths 50, 50 and 80, index 2 gives 100+40=140, and
    /// a 200-pixel view gives 40. init keeps max_size-width non-negative, so the clamp range is
    /// valid.
    /// </summary>
    public void rewind(int index)
    {
        // start position
        int x = 0;
        for (int i = 0; i < index; i++)
        {
            x += ias[i].get_width();
        }
        x += (ias[index].get_width() / 2);

        float v = x - el.r.width/2;
        M.CLAMP(ref v, 0f, max_size - el.r.width);

        scroll_1 = scroll;
        scroll_2 = v;
        is_anim = true;
        f = 0;
    }

    /// <summary>
    /// Converts the tap to a content x and subtracts widths until it falls inside one. With widths
    /// 50, 50 and 80, scroll=40 and rel_x=70, x=110 lands 10 pixels into entry 2. A tap past the
    /// end sends nothing.
    /// </summary>
    public override void mouse_up(int rel_x, int rel_y)
    {
        // determine which ia clicked
        int x = rel_x + (int)scroll;

        int ia_sel = -1;
        for (int i = 0; i < ias.Length; i++)
        {
            int w = ias[i].get_width();
            if (x < w)
            {
                ia_sel = i;
                break;
            }
            x -= w;
        }
        if (ia_sel >= 0)
        {
            el.notifier.notify(NOTIFY_MESSAGE.HUD_IAS_ROW_CLICK, C.CODE.CHANGE_GAMESTATE, null, 0, new ias_row_param_t(el, ia_sel));
        }
    }

    public override void render()
    {
        // animation trick
        if(is_anim)
        {
            // The animation lasts one second of delta time with smooth_step easing, then snaps to
            // the target. While it runs, any drag change to scroll is overwritten each frame.
            f += M.delta_time();
            if(f < 1) 
                scroll = M.LERP(scroll_1, scroll_2, M.smooth_step(f));
            else {
                scroll = scroll_2; 
                is_anim = false;
            }
        }


        // The bounds pull runs after the animation step.
        scroll_return_to_bounds();

        GUI.color = Color.white;        

        // render ias

        int x = (int)(el.r.x - scroll);
        // Entries lying fully left of the view are skipped and set the left flag. The loop stops
        // at the first entry starting past the right edge, which sets the right flag. Widths here
        // come from each image's rect 0 scaled by r.scale.
        int x2 = (int)(el.r.x + el.r.width);
        bool left = false;
        bool right = false;

        foreach (ia_row_entry_t r in ias)
        {
            if(x > x2) {
                right = true;
                break;
            }

            int w = (int)(r.IA.get_rect(0).W * r.scale);

            if (x + w > el.r.x) {
                GUI.color = r.color;
                r.IA.draw(x, el.r.y, 0, r.scale);
            }else {
                left = true;
            }
            x += w;
        }

        // arrows
        GUI.color = Color.white;
        // Each flag draws an 18-pixel dark strip at that edge with arrow cell 0 on the left or
        // cell 1 on the right.
        if (left)
        {
            HUD.me.draw_rect(el.r.x, el.r.y, 18, el.r.height, C.me.black_60); 
            Loader.me.friends_arrow_arr.draw(el.r.x, el.r.y, 0);
        }
        if (right)
        {
            HUD.me.draw_rect(el.r.x + el.r.width - 18, el.r.y, 18, el.r.height, C.me.black_60);
            Loader.me.friends_arrow_arr.draw(el.r.x + el.r.width - 16, el.r.y, 1);
        }
    }

}

/// <summary>
/// Color stops on a 0..100 scale, each holding a fixed color or a cvar color, kept sorted by
/// percent. The default runs from black at 0 to white at 100.
/// </summary>
public class gradient_t
{
    System.Collections.Generic.List<entry_t> entries;

    public cvar_t cv_cell, cv_cell_color, cv_frame_color;
    public bool vertical_by_default = true;

    public gradient_t()
    {
        entries = new System.Collections.Generic.List<entry_t>();
        add_entry(0, Color.black);
        add_entry(100, Color.white);
    }
    public gradient_t(Color top, Color bottom)
    {
        entries = new System.Collections.Generic.List<entry_t>();
        add_entry(0, top);
        add_entry(100, bottom);
    }
    public gradient_t(cvar_t top, cvar_t bottom)
    {
        entries = new System.Collections.Generic.List<entry_t>();
        add_entry(0, top);
        add_entry(100, bottom);
    }

    /// <summary>
    /// Finds the adjacent pair around percent and blends linearly, so with black at 0 and white at
    /// 100, 25 gives a quarter-white gray. A zero-span pair returns the first color, and a percent
    /// outside every pair returns white.
    /// </summary>
    public Color get_color(float percent)
    {
        for (int i = 0; i < entries.Count - 1; i++)
        {
            if (percent >= entries[i].percent && percent <= entries[i + 1].percent)
            {
                float span = entries[i + 1].percent - entries[i].percent;
                float f = span > 0 ? (percent - entries[i].percent) / span : 0;
                Color c = entries[i].get_color() * (1 - f) + entries[i + 1].get_color() * f;
                return c;
                
            }
        }
        
        return Color.white;
    }

    /// <summary>
    /// An exact float match replaces that stop's color and drops any cvar; otherwise a new stop is
    /// appended and the list re-sorted.
    /// </summary>
    public float add_entry(float percent, Color color)
    {
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].percent == percent)
            {
                entries[i].set_color(color);
                return percent;
            }

        entries.Add(new entry_t(percent, color));
        entries.Sort();
        return percent;
    }

    /// <summary>
    /// set_color(cvar) keeps the old fixed color, but get_color prefers the cvar.
    /// </summary>
    public float add_entry(float percent, cvar_t cv_color)
    {
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].percent == percent)
            {
                entries[i].set_color(cv_color);
                return percent;
            }

        entries.Add(new entry_t(percent, cv_color));
        entries.Sort();
        return percent;
    }


    /// <summary>
    /// Inserts a stop whose color is interpolated from its neighbours, so the gradient looks the
    /// same afterwards. Nothing is added when no pair encloses percent.
    /// </summary>
    public float add_entry(float percent)
    {
        for (int i = 0; i < entries.Count - 1; i++)
        {
            entry_t e1 = entries[i];
            entry_t e2 = entries[i + 1];
            if (M.INSIDE(percent, e1.percent, e2.percent))
            {
                float f = ((percent - e1.percent) / (e2.percent - e1.percent));
                Color c = e1.get_color() * (1 - f) + e2.get_color() * f;
                add_entry(percent, c);
                break;
            }
        }
        return percent;
    }


    /// <summary>
    /// Moves only the first stop exactly at percent and re-sorts. It returns the old percent, not
    /// percent2.
    /// </summary>
    public float move_entry(float percent, float percent2)
    {
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].percent == percent)
            {
                entries[i].percent = percent2;
                entries.Sort();
                break;
            }
        return percent;
    }

    public void invert()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            // Percents are mirrored here and resorted after the loop, so entries stay in
            // ascending order.
            entries[i].percent = 100 - entries[i].percent;
        }
        entries.Sort();
    }

    /// <summary>
    /// Ordered by percent only, for entries.Sort. get_color returns the cvar's color when one is
    /// set, otherwise the fixed color.
    /// </summary>
    private class entry_t : IComparable<entry_t>
    {
        public float percent;
        Color color;
        cvar_t cv_color;

        public entry_t(float p, Color c) { percent = p; color = c; }
        public entry_t(float p, cvar_t cv) { percent = p; cv_color = cv; }

        public void set_color(Color c)
        {
            color = c;
            cv_color = null;
        }

        public void set_color(cvar_t cv)
        {
            cv_color = cv;
        }

        public Color get_color()
        {
            if (cv_color != null) return cv_color.get_color();
            return color;
        }

        // IComparable<entry_t> implementation
        public int CompareTo(entry_t other)
        {
            if (percent < other.percent)
                return -1;
            else if (percent > other.percent)
                return 1;
            else
                return 0;
        }
        // end of IComparable<entry_t> implementation
    }


    // CV variables are optional grid parameters - style, color and cell size - defined in config
    void draw_grid_and_frame(Rect r, float alpha = 1)
    {
        // Multiplying by white with the given alpha scales only the alpha of the grid and frame
        // colors.
        Color c = new Color(1, 1, 1, alpha);
        if (cv_cell != null && cv_cell_color != null) HUD.me.draw_grid(r, cv_cell.get_int(), cv_cell_color.get_color() * c);
        if (cv_frame_color != null) HUD.me.draw_frame(r, 1, cv_frame_color.get_color() * c);
    }

    public void draw(float x, float y, float w, float h, Color color)
    {
        Rect r = new Rect(x, y, w, h);
        if (vertical_by_default == true) draw_vertical(r, color);
        else draw_horizontal(r, color);

        // This overload draws grid and frame at alpha 1, whereas the Rect overload passes color.a.
        draw_grid_and_frame(r); // optional grid and frame
    }

    public void draw(Rect r, Color color)
    {
        if (vertical_by_default == true) draw_vertical(r, color);
        else draw_horizontal(r, color);

        draw_grid_and_frame(r, color.a); // optional grid and frame
    }

    public void draw_vertical(float x, float y, float w, float h, Color color)
    {
        draw_vertical(new Rect(x, y, w, h), color);
    }

    public void draw_horizontal(float x, float y, float w, float h, Color color)
    {
        draw_horizontal(new Rect(x, y, w, h), color);
    }

    /// <summary>
    /// Emits two vertices per stop across the full width, so the triangle strip fills the band
    /// between each pair of consecutive stops with blended colors. The sorted order keeps the strip
    /// monotonic, and at least two stops are needed for any triangle. GL state is bracketed by
    /// prepare_GL and restore_GL.
    /// </summary>
    public void draw_vertical(Rect r, Color color)
    {
        GUI.color = Color.white;
        HUD.prepare_GL();
        HUD.me.set_line_material(HUD.me.query_solid_texture(Color.white));

        GL.Begin(GL.TRIANGLE_STRIP);

        for (int i = 0; i < entries.Count; i++)
        {
            entry_t E = entries[i];

            // Percent 0 maps to r.y and 100 to r.y+r.height, and each stop's color is tinted by
            // the color passed in.
            float y = r.y + (E.percent / 100 * r.height);
            Color c = E.get_color() * color;

            GL.Color(c);
            GL.Vertex3(r.x, y, 0);
            GL.Vertex3(r.x + r.width, y, 0);
        }
        GL.End();

        HUD.restore_GL();
    }

    public void draw_horizontal(Rect r, Color color)
    {
        GUI.color = Color.white;
        HUD.prepare_GL();
        HUD.me.set_line_material(HUD.me.query_solid_texture(Color.white));

        GL.Begin(GL.TRIANGLE_STRIP);

        for (int i = 0; i < entries.Count; i++)
        {
            entry_t E = entries[i];

            // Same mapping along x: 0 at r.x and 100 at r.x+r.width.
            float x = r.x + (E.percent / 100 * r.width);
            Color c = E.get_color() * color;

            GL.Color(c);
            GL.Vertex3(x, r.y, 0);
            GL.Vertex3(x, r.y + r.height, 0);
        }
        GL.End();

        HUD.restore_GL();
    }
}

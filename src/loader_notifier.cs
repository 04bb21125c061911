/*
 * Connects the loader screens to the shared HUD. Loader_Notifier forwards commands, buttons and
 * notifications to Loader.me, draws the scrolling background grid and debug text around the HUD
 * pass, and maps each button id to one of the renderer classes below. Those renderers draw button
 * backgrounds, dividers and labels according to press state, disabled or blink user flags, and
 * per-element alpha. The shop renderer also looks up its price and count in Loader.me.shop.
 */
using UnityEngine;

public class Loader_Notifier : Notifier {

    public	bool	is_resizing;

    public override bool can_toggle_fullscreen() {
        // Fullscreen toggling is allowed only on the grid screens.
        return Loader.me.get_state() == Loader.LS.GRID || Loader.me.get_state() == Loader.LS.GRID_MODEL;
    }

    public override void show_wnd(bool _is_resizing) {
        is_resizing = _is_resizing;
        // On a resize the HUD is cleared and every stacked window is rebuilt from the array's last
        // element to its first. Animations are switched off so nothing animates in during the
        // rebuild.
        if (_is_resizing) {
            HUD.me.clear();
            HUD.me.animations_enabled = false;
            Loader.LS[] stack = Loader.me.LS_stack.ToArray();
            for (int i = stack.Length - 1; i >= 0; i--) {
                Loader.LS ls = stack[i];
                // A GRID_MODEL window is shown on top of a GRID window, so the grid is rebuilt
                // first.
                if (ls == Loader.LS.GRID_MODEL) {
                    Loader.me.show_wnd(Loader.LS.GRID, "");
                }
                Loader.me.show_wnd(ls, "");
            }
            if (Loader.me.get_state() == Loader.LS.GRID_MODEL) {
                Loader.me.show_wnd(Loader.LS.GRID, "");
            }
        }
        // The current state is always shown last, and animations are switched back on whether or
        // not a resize happened.
        Loader.me.show_wnd(Loader.me.get_state(), "");
        HUD.me.animations_enabled = true;
    }

    public	override void	handle_hud_btn(C.H id, BTN_EVENT ev, bool is_pick = false) {
        Loader.me.handle_hud_btn(id, ev, is_pick);
    }

    public override int notify(NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED,
                                    owner_t owner = null, int param = 0, notify_param_t nparam = null) {
        return Loader.me.notify(notify_message, notify_code, owner, param, nparam);
    }

    public override	void	begin_hud() {
        switch (Loader.me.get_state()) {
            case Loader.LS.MODEL_INFO:
            case Loader.LS.CATALOGUE:
                break;
            default:
                // No background is drawn while a catalogue is anywhere on the state stack.
                if (Loader.me.contain_state(Loader.LS.CATALOGUE)) {
                    return;
                }
                // A negative friend id selects the primary gradient, and any other id selects the
                // second one.
                gradient_t g = (Loader.me.curr_friend_id < 0) ? Loader.me.sg_gradient : Loader.me.sg_gradient2;
                Color color = (Loader.me.get_state() == Loader.LS.MODEL_INFO) ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
                g.draw_vertical(0, 0, Screen.width, Screen.height, color);
                float scale = 128.0f * Loader.me.get_sg_scale(-1);
                Vector2 vo = Loader.me.get_scroll_offset();
                float xo = vo.x;
                // These loops wrap the scroll offset into [0, scale). For example, with scale 128,
                // an x of 300 goes to -84 and then to 44, and an x of -300 goes to 84.
                while (xo > 0) {
                    xo -= scale;
                }
                float yo = vo.y;
                while (yo > 0) {
                    yo -= scale;
                }
                while (xo < 0) {
                    xo += scale;
                }
                while (yo < 0) {
                    yo += scale;
                }
                // The grid starts one cell before the wrapped offset and extends two extra cells,
                // so the screen edges stay covered while scrolling.
                HUD.me.draw_grid(xo - scale, yo - scale,
                     Screen.width + 2 * scale,
                    Screen.height + 2 * scale, (int) scale, new Color(0, 0, 0, 0.1f));

                break;
        }
    }

    public override void handle_con_cmd(C.CC id, string[] ll) {
        Loader.me.handle_con_cmd(id, ll);
    }

    public override	void	end_hud() {
        switch (Loader.me.get_state()) {
            case Loader.LS.MODEL_INFO:
            case Loader.LS.CATALOGUE:
                break;
            default:
                // In the editor or debug mode, the current state and the stack entries are listed
                // 20 px apart.
                if (Application.isEditor || Loader.me.get_is_debug()) {
                    int ty = 20;
                    HUD.me.draw_string(2, ty, Loader.me.get_state().ToString(), C.me.white_100, HUD.HUDF_SHADOW);
                    ty += 20;
                    foreach (Loader.LS ls in Loader.me.LS_stack) {
                        HUD.me.draw_string(2, ty, ls.ToString(), C.me.white_100, HUD.HUDF_SHADOW);
                        ty += 20;
                    }
                }
                if (HUD.me.is_progress_visible()) {
                    // The loader's download progress is multiplied by 100 before being passed to
                    // set_progress.
                    HUD.me.set_progress(Loader.me.get_www_progress() * 100);
                }
                break;
        }
    }

    public override	hud_renderer_t get_hud_renderer(C.H id) {
        switch (id) {
            case C.H.ADD_POINTS:
            case C.H.ADD_CREDITS:
                return Loader.me.hud_renderer_3;

            case C.H.BTN_FIELD_STRIP:
            case C.H.BTN_DISASSEMBLY:
            case C.H.BTN_ASSEMBLY:
            case C.H.BTN_OPERATE:
            case C.H.BTN_GAME:
            case C.H.BTN_SUPER_GAME:
            case C.H.BTN_MODEL_INFO:
            case C.H.BTN_HI_SCORES:
            case C.H.BTN_SHOOTING_RANGE:
            case C.H.BTN_PURCHASE:
            case C.H.BTN_PURCHASE2:
                return Loader.me.hud_renderer_1;
            case C.H.CAT_SEARCH:
            case C.H.CAT_NEW:
            case C.H.CAT_POPULAR:
            case C.H.CAT_SHOOTING:
            case C.H.CAT_TABLE:
            case C.H.CAT_ALPHABET:
            case C.H.CAT_TYPE:
            case C.H.CAT_TIME:
            case C.H.CAT_COUNTRY:
            case C.H.CAT_MANUFACT:
            case C.H.CAT_OPENED:
            case C.H.CAT_BONUS:
                return Loader.me.hud_renderer_1;
            case C.H.BTN_FRIENDS:
            case C.H.BTN_FEATURED:
                return Loader.me.hud_renderer_2;
            case C.H.BUY_EXP_1:
            case C.H.BUY_CR_1:
            case C.H.BUY_EXP_2:
            case C.H.BUY_CR_2:
            case C.H.BUY_EXP_3:
            case C.H.BUY_CR_3:
            case C.H.BUY_EXP_4:
            case C.H.BUY_MAP:
            case C.H.BUY_LIFETIME:
            case C.H.NEW_MODEL_BUY_LIFETIME:
                return Loader.me.shop_renderer;
            case C.H.NEW_MODEL_UNLOCK:
            case C.H.NEW_MODEL_UNLOCK2:
            case C.H.NEW_MODEL_SELECT:
            case C.H.NEW_MODEL_REGISTER:
                return Loader.me.news_renderer;
            default:
                break;
        }
        // Ids not listed get null.
        return null;
    }
} // Loader_Notifier

public class loader_hud_renderer_1_t : hud_renderer_t {
    private gradient_t gr_pressed;
    private gradient_t gr_boiler;

    public loader_hud_renderer_1_t() {
        gr_pressed = new gradient_t(new Color(0.5f, 0.5f, 0.5f), Color.black);
        gr_boiler = new gradient_t(new Color(1.0f, 0.5f, 0.0f, 0.75f), new Color(1.0f, 1.0f, 0.0f, 0.0f));
    }

    public	static	void draw_divider(float x, float y, float w) {
        HUD.me.draw_rect(x, y - 1, w, 1, C.me.white_10);
        HUD.me.draw_rect(x, y    , w, 1, C.me.black_15);
        HUD.me.draw_rect(x, y + 1, w, 1, C.me.white_20);
    }

    public	override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
        Rect rr;
        Color cl = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        // Catalogue buttons other than search draw their divider below instead of above. The
        // highlighted catalogue entry is always drawn pressed.
        bool cat_mode = (el.owner == C.OWNER_CATALOGUE && el.id != C.H.CAT_SEARCH);
        if (cat_mode && Loader.me.cat_highlighted == el) {
            state = HUD.BTN_STATE.PRESSED;
            hud_elem_t tc = HUD.me.touch_captured;
            if (tc != null && tc != el) {
                // This range test relies on CAT_NEW through CAT_BONUS being contiguous in the
                // enum. It dims the highlighted entry to 0.7 alpha while another category button
                // holds the touch.
                if (tc.id >= C.H.CAT_NEW && tc.id <= C.H.CAT_BONUS) {
                    cl.a = 0.7f;
                }
            }
        }
        uint flags = el.flags & ~HUD.HUDF_CENTER;
        // Only the state with value 0 gets the dimmer text; disabled buttons override it with a
        // fainter color.
        Color text_color = ((int) state == 0) ? C.me.white_65 : Color.white;
        bool disabled = ((el.user_flags & E_USER_FLAGS.DISABLED) != 0);
        if (disabled) {
            text_color = C.me.white_15;
        }
        // Blinking buttons that are not pressed draw an animated boiler effect from their
        // user_cargo. They also get shadowed white text.
        if ((el.user_flags & E_USER_FLAGS.BLINK) != 0 && state != HUD.BTN_STATE.PRESSED) {
            HUD.me.draw_rect(el.r, C.me.black_10);
            boiler_t b = (boiler_t) el.user_cargo;
            b.update(M.delta_time());
            b.render(gr_boiler);
            flags |= HUD.HUDF_SHADOW;
            text_color = Color.white;
        }
        switch (state) {
            case HUD.BTN_STATE.HIGHLIGHTED:
                HUD.me.draw_rect(el.r, (disabled) ? C.me.white_2 : C.me.white_10);
                break;
            case HUD.BTN_STATE.PRESSED:
                rr = el.r;
                // The pressed background is offset one pixel right. It is edged with two-pixel red
                // lines at the top and bottom.
                rr.x++;
                if (disabled) {
                    cl.a *= 0.4f;
                }
                gr_pressed.draw_vertical(rr, Color.white * cl);
                HUD.me.draw_rect(rr.x, rr.y, rr.width, 1, C.me.red_25 * cl);
                HUD.me.draw_rect(rr.x, rr.y + 1, rr.width, 1, C.me.red_50 * cl);
                HUD.me.draw_rect(rr.x, rr.y + rr.height - 2, rr.width, 1, C.me.red_50 * cl);
                HUD.me.draw_rect(rr.x, rr.y + rr.height - 1, rr.width, 1, C.me.red_25 * cl);
                break;
        }
        if (cat_mode) {
            draw_divider(el.r.x, el.r.y + el.r.height, el.r.width);
        } else {
            draw_divider(el.r.x, el.r.y, el.r.width);
        }
        rr = el.r;
        rr.x += 7;
        rr.width -= 7;
        // A label with '|' is split into an upper-cased first line aligned to the bottom of the
        // top half and a small-font second line in the lower half.
        if (el.label.Contains("|")) {
            string[] l2 = el.label.Split('|');
            rr.height = rr.height / 2;
            flags = flags & ~HUD.HUDF_ALIGN_MASK;
            HUD.me.draw_string(rr, l2[0].ToUpper(), text_color, flags | HUD.HUDF_BOTTOM);
            rr.y += rr.height;
            HUD.me.draw_string(rr, l2[1], text_color, (flags & ~HUD.HUDF_FONT_SIZE_MASK) | HUD.HUDF_SMALL);
        } else {
            HUD.me.draw_string(rr, el.label.ToUpper(), text_color, flags);
        }

        if (disabled) {
            GUI.color = text_color;
            // Disabled buttons get an icon 19 px from the right edge, tinted with the disabled
            // text color.
            Loader.me.misc_img_arr.draw(el.r.x + el.r.width - 19, el.r.y + 3, 0);
            GUI.color = Color.white;
        }

        // The last pressed button gets an extra divider along its bottom edge.
        if (Loader.me.last_button == el) {
            draw_divider(el.r.x, el.r.y + el.r.height, el.r.width);
        }

        // The bouncing arrow is shown only until the tutorial stage is finished.
        if ((el.user_flags & E_USER_FLAGS.BOUNCING) != 0 && !Loader.me.tutorial_stage_finished) {
            Loader.me.draw_bouncing_arrow(el.r.x, el.r.y + el.r.height / 2);
        }
    }
}

public class loader_hud_renderer_2_t : hud_renderer_t {

    public loader_hud_renderer_2_t() {
    }

    public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
        HUD.me.draw_rect(el.r, Loader.me.cv_panel_color.get_color());
        HUD.me.draw_bevel_ex(el.r, 13u);
        HUD.me.draw_string(el.r, el.label, C.me.white_65, el.flags);
    }

} // loader_hud_renderer_2_t

public class loader_hud_renderer_3_t : hud_renderer_t {

    public loader_hud_renderer_3_t() {
    }

    public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
        int si = (int) state;
        // This table is indexed by the state's integer value, so states must fall within 0 to 3.
        Color[] cl = {
                C.me.white_15,
                C.me.white_25,
                C.me.white_50,
                C.me.black_50
            };
        HUD.me.draw_rect(el.r, cl[si]);
        HUD.me.draw_string(el.r, el.label, (si == 0) ? C.me.white_90 : Color.white, el.flags);
    }

} // loader_hud_renderer_3_t

public class loader_shop_renderer_t : hud_renderer_t {
    public 	loader_shop_renderer_t() {
    }

    public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
        int si = (int) state;
        Color[] cl = {C.me.white_60, C.me.white_80, C.me.white_100, C.me.black_50};
        gradient_t gr = Loader.me.yellow_gradient;
        C.H id = el.id;
        // NEW_MODEL_BUY_LIFETIME reuses the BUY_LIFETIME entry, since the id name is the key into
        // the shop table.
        if (id == C.H.NEW_MODEL_BUY_LIFETIME) {
            id = C.H.BUY_LIFETIME;
        }
        string s = id.ToString();
        // Ids whose names contain _EXP_ get the blue gradient and those containing _CR_ get green.
        // All others stay yellow.
        if (s.Contains("_EXP_")) {
            gr = Loader.me.blue_gradient;
        } else if (s.Contains("_CR_")) {
            gr = Loader.me.green_gradient;
        }
        Color a = new Color(1, 1, 1, el.get_color().a);
        gr.draw_vertical(el.r, cl[si] * a);
        Color cbg = cl[si] * a;
        cbg.a *= 0.5f;
        HUD.me.draw_frame(el.r.x - 2, el.r.y - 2, el.r.x + el.r.width + 2, el.r.y + el.r.height + 2, 1, cbg);
        Rect r = el.r;
        r.height *= 0.5f;
        Loader.shop_t bi;
        // Without a shop entry only the background and frame are drawn. With one, the top half
        // shows the count and label and the bottom half shows the price.
        if (!Loader.me.shop.TryGetValue(s, out bi)) {
            return;
        }
        HUD.me.draw_string(r, bi.count + " " + el.label, ((si == 0) ? C.me.white_90 : Color.white) * a,
                                0x8100Au);
        r.y += r.height;
        HUD.me.draw_string(r, bi.price, ((si == 0) ? C.me.white_90 : Color.white) * a, 0x88006u);
    }

} // loader_shop_renderer_t

public class loader_news_renderer_t : hud_renderer_t {
    public 	loader_news_renderer_t() {
    }

    public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
        int si = (int) state;
        Color[] cl = { C.me.white_60, C.me.white_80, C.me.white_100, C.me.black_50 };
        gradient_t gr = Loader.me.yellow_gradient;
        switch (el.id) {
            case C.H.NEW_MODEL_UNLOCK:
                gr = Loader.me.blue_gradient;
                break;
            case C.H.NEW_MODEL_UNLOCK2:
                gr = Loader.me.blue_gradient;
                break;
            case C.H.NEW_MODEL_SELECT:
                gr = Loader.me.green_gradient;
                break;
            case C.H.NEW_MODEL_REGISTER:
                gr = Loader.me.green_gradient;
                break;
        }
        // Every color here is multiplied by the element's f_color alpha, so fading the element
        // fades the background, frame and text together.
        Color a = cl[si];
        a.a *= el.f_color.a;
        gr.draw_vertical(el.r, a);
        Color cbg = cl[si];
        cbg.a *= 0.5f * el.f_color.a;
        HUD.me.draw_frame(el.r.x - 2, el.r.y - 2, el.r.x + el.r.width + 2, el.r.y + el.r.height + 2, 1, cbg);
        Rect r = el.r;
        string l1 = el.label;
        string l2 = string.Empty;
        uint f = HUD.HUDF_MIDDLE;
        // A '|' splits the label. The first part is bottom-aligned in the top half and the second
        // part is drawn in the lower half.
        if (l1.Contains("|")) {
            string[] l = l1.Split('|');
            l1 = l[0];
            l2 = l[1];
            r.height *= 0.5f;
            f = HUD.HUDF_BOTTOM;
        }
        Color text_color = (si == 0) ? C.me.white_90 : Color.white;
        text_color.a *= el.f_color.a;
        HUD.me.draw_string(r, l1, text_color, f | HUD.HUDF_CENTER | HUD.HUDF_SHADOW | HUD.HUDF_BOLD);
        if (l2 != string.Empty) {
            r.y += r.height;
            HUD.me.draw_string(r, l2, text_color, 0x88006u);
        }
    }

} // loader_news_renderer_t

/*
 * Connects the generic notifier and HUD button interfaces to the Disasm singleton, and supplies
 * the look of its buttons. Disasm_Notifier forwards notifications, button and console events
 * straight to Disasm.me. On a resize it rebuilds the windows of every stacked game state.
 * disasm_hud_renderer_1_t draws each button as a shadow, a per-state gradient, a label and a
 * frame.
 */
using System;
using UnityEngine;

public class Disasm_Notifier : Notifier {
    public override bool can_toggle_fullscreen() 
        { return Disasm.me.GS == BasicGame.GAME_STATE.RUNNING || Disasm.me.GS == BasicGame.GAME_STATE.RUNNING_ASM; }
    
    public override void show_wnd(bool is_resizing)
    {
        // A resize clears the HUD, so the windows of every stacked state are rebuilt from the
        // bottom up before the current one.
        if (is_resizing)
        {
            HUD.me.clear();
            for (int i = 0; i < Disasm.me.GS_depth; i++)
            {
                var state = Disasm.me.GS_stack[i];
                Disasm.me.show_wnd(state);                
            }
        }
        Disasm.me.show_wnd(Disasm.me.GS);            
    }

    public override void handle_hud_btn(C.H id, BTN_EVENT ev, bool is_pick = false)
    {
        Disasm.me.handle_hud_btn(id, ev, is_pick);
    }
    
    public override int notify(NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED, owner_t owner = null, int param = 0, notify_param_t nparam = null)
        { return Disasm.me.notify(notify_message, notify_code, owner, param, nparam); }
    
    public override void handle_con_cmd(C.CC id, string[] ll) { Disasm.me.handle_con_cmd(id, ll); }
    
    public override hud_renderer_t get_hud_renderer(C.H id) { return Disasm.me.disasm_hud_renderer_1; }
    
    public override void end_hud()
    {
        if (Application.isEditor)
        {
            // Editor-only debug view: the current state, then the stack from top to bottom, 20
            // pixels per row.
            int y = 20;
            HUD.me.draw_string(2, y, Disasm.me.GS.ToString(), C.me.white_100, HUD.HUDF_SHADOW);
            y += 20;
            for (int i = Disasm.me.GS_depth - 1; i >= 0; --i)
            {
                HUD.me.draw_string(2, y, Disasm.me.GS_stack[i].ToString(), C.me.white_100, HUD.HUDF_SHADOW);
                y += 20;
            }
        }

        // Labels are hidden while any modal window is open.
        if (Disasm.me.is_flag2(C.DISASM2_LABELS) && HUD.me.get_curr_modal() <= 0)
            Disasm.me.render_labels();

    }

    public override bool is_slowed_down()
    {
        // Slow motion needs OPERATE mode, a slow-motion state flag and the RUNNING state together.
        return Disasm.me.g_mode == Disasm.GAMEMODE.OPERATE &&
            Disasm.me.is_state_flag(C.DISASM_STATE_SLOW | C.DISASM_STATE_SLOW2 | C.DISASM_STATE_SLOW3) &&
            Disasm.me.GS == BasicGame.GAME_STATE.RUNNING;
    }
}

public class disasm_hud_renderer_1_t : hud_renderer_t
{
    cvar_t cv_label_color;
    gradient_t[] gr;
    public disasm_hud_renderer_1_t()
    {
        // One gradient per button state, indexed by the BTN_STATE value. Each colour is read from
        // a named console variable with the quoted RGBA default.
        gr = new gradient_t[4];
        gr[(int)HUD.BTN_STATE.NORMAL] = new gradient_t(Console.cv_color("dah_btn_n1", "160 160 160 100"), Console.cv_color("dah_btn_n2", "80 80 80 100"));
        gr[(int)HUD.BTN_STATE.HIGHLIGHTED] = new gradient_t(Console.cv_color("dah_btn_h1", "200 200 200 120"), Console.cv_color("dah_btn_h2", "100 100 100 120"));
        gr[(int)HUD.BTN_STATE.PRESSED] = new gradient_t(Console.cv_color("dah_btn_p1", "240 240 240 140"), Console.cv_color("dah_btn_p2", "120 120 120 140"));
        gr[(int)HUD.BTN_STATE.DISABLED] = new gradient_t(Console.cv_color("dah_btn_d1", "200 0 0 32"), Console.cv_color("dah_btn_d2", "100 0 0 32"));
        cv_label_color = Console.cv_color("dah_btn_label", "255 255 128 255");
    }
    

    public override void render_button(HUD.BTN_STATE state, hud_elem_t el)
    {
        int si = (int)state;
        // The drop shadow is offset by one pixel and is fainter for disabled buttons.
        HUD.me.draw_rect(el.r.x + 1, el.r.y + 1, el.r.width, el.r.height, state == HUD.BTN_STATE.DISABLED ? C.me.black_10 : C.me.black_40);
        gr[si].draw_vertical(el.r, el.get_color());
        Color lc = cv_label_color.get_color();
        // Disabled labels keep their colour at a quarter of the alpha.
        if (state == HUD.BTN_STATE.DISABLED) lc.a *= 0.25f;
        HUD.me.draw_string(el.r, el.label, lc, el.flags | HUD.HUDF_SHADOW, false);
        HUD.me.draw_frame(el.r, 1, HUD.me.cv_frame_color.get_color());
    }
}

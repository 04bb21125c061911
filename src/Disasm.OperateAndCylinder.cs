/*
 * Handles debug console commands, the central `notify` callback, and the operate-mode mechanics:
 * starting animations, revolver cylinder rotation and shuffle, action permission checks, texture
 * toggling and mesh setup scripts. `notify` routes each message in a fixed way. Frame-animation
 * ticks go into frame ops and cylinder interpolation. Finished-animation codes become flag changes
 * and follow-up animations. HUD menu and message-box answers become game-state moves through
 * `push_gamestate`, `set_gamestate` and `pop_gamestate`. Cylinder state lives in `cyl`:
 * `start_cylinder_rotation` records the base angle, `set_cylinder_rotation` sets a frame range and
 * target, `update_cylinder_rotation` interpolates per frame, and `finish_cylinder_rotation` snaps
 * to the target. A crane-open finish starts the shuffle, the shuffle plays the crane-close
 * animation when done, and that finish clears `DISASM2_CYL_SHUFFLE`.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////////////////////////////

public partial class Disasm : BasicGame
{
    /// <summary>
    /// Dispatches console commands by id; no branch reads the `ll` words, and ids not listed here
    /// are ignored.
    /// </summary>
    public void handle_con_cmd(C.CC id, string[] ll)
    {
        switch (id) {
            case C.CC.DISASM_ANIMS:
                Console.echo("mark_fire_single = "+mark_fire_single);
                Console.echo("mark_fire_auto   = "+mark_fire_auto);
                Console.echo("mark_fire_burst  = "+mark_fire_burst);
                Console.echo("mark_unload      = "+mark_unload);
                Console.echo("mark_reload      = "+mark_reload);
                Console.echo("mark_shuffle     = "+mark_shuffle);
                Console.echo("mark_cock        = "+mark_cock);
                Console.echo("mark_fire_all    = "+mark_fire_all);
                // After the mark values, the sequence prints its own animation list.
                seq.dump_anims();
                break;

            case C.CC.DISASM_STATE:
                Console.echo("game mode = "+g_mode);
                Console.echo("num hints = "+num_hints.get_val());
                Console.echo("num misses = "+num_misses.get_val());
                break;

            case C.CC.DISASM_SCALED:
                if(a_scaled != null) {
                    Console.echo("List of scaled meshes:");
					// Splits on both `\r` and `\n` with RemoveEmptyEntries, so CRLF text gives no
					// blank lines; each line is echoed indented by two spaces.
					string[] lines = a_scaled.text.Split(new[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
                    foreach(string line in lines){
                        Console.echo("  " + line);
                    }
                } else {
                    Debug.LogError("*** a_scaled not defined !");
                }
                break;

            case C.CC.DISASM_HINT:
                // The hint can be forced from the console only when `check_debug(true)` passes;
                // otherwise the method returns before `activate_hint`.
                if(!check_debug(true))
                    return;
                activate_hint(false);
                break;

			// The three dump commands differ only in the DUMP_MODE filter they pass.
			case C.CC.DISASM_DUMP_ALL:			dump_meshes(DUMP_MODE.ALL);			break;
			case C.CC.DISASM_DUMP_ATTACHED:		dump_meshes(DUMP_MODE.ATTACHED);	break;
			case C.CC.DISASM_DUMP_DETACHED:		dump_meshes(DUMP_MODE.DETACHED);	break;
        }
    }

    /// <summary>
    /// Single callback for animation, camera, event queue, HUD and async messages; it returns 0 on
    /// every path. `pparam` is cast to the type each message expects (`ivy_frame_anim_t`,
    /// `string_param_t`, `async_notify_param_t`) without a type check, so a caller passing another
    /// type gets an InvalidCastException.
    /// </summary>
    public int /*notify_ret_t*/ notify(NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED, owner_t owner = null, int param=0, notify_param_t pparam=null) {
        switch(notify_message) {

            case NOTIFY_MESSAGE.MODEL_FRAMEANIM_CHANGED: {

                ivy_frame_anim_t fa = (ivy_frame_anim_t)pparam;
                float frame = fa.get_cur_frame();
                // Frame ops between the previous and current frame run before the cylinder is
                // interpolated for the current frame.
                update_frame_ops(fa.get_prev_frame(), frame, fa.anim_name);
                update_cylinder_rotation(frame);
            }
            break;

            case NOTIFY_MESSAGE.CAMERA_ANIM_FINISHED: {
                // In casual mode, once the camera has finished moving onto the chain mesh and that
                // mesh is the current one, the detail is detached automatically.
                if(casual_mode && chain_mesh != null && chain_mesh == curr_mesh) {
                    detach_detail(false);
                }
            }
            break;

            case NOTIFY_MESSAGE.EVENT_QUEUE:

                switch(notify_code) {

                    case C.CODE.SHOW_TUTORIAL: {
                        HUD.me.input_enabled = true;
                        // Tutorial keys come from the lowercased mode name, e.g.
                        // GAMEMODE.FIELD_STRIP gives "mb_tutorial_field_strip" and the button
                        // "b_tutorial_field_strip"; input is re-enabled first so the box can be
                        // answered.
                        string tut_mode = g_mode.ToString().ToLower();
                        tutorial_title = Loader.me.tutorial_title();
                        string tut = "mb_tutorial_"+tut_mode;
                        string btn = "b_tutorial_"+tut_mode;
                        HUD.me.message_box(tutorial_title, tut, new string[]{btn}, 0, -1);
                    }
                    break;

                    case C.CODE.REVERT:

                        // Undoes the last step in the opposite direction of the current mode, then
                        // drops the last history entry; history must hold at least one entry, or
                        // RemoveAt(-1) throws.
                        if(is_disassembly()) {
                            attach_detail();
                        }else{
                            detach_detail(false);
                        }
                        history.RemoveAt(history.Count-1);
                    break;

                    case C.CODE.UNLOAD:
                        unload_gun();
                    break;

                    case C.CODE.DISASM_COMPLETED: {

                        // A demo run under the loader goes straight into assembly with a fresh
                        // demo timer and no completion window; otherwise the running state is
                        // pushed so the completion window can pop back to it.
                        if(g_mode == GAMEMODE.DEMO && is_loader()) {

                            set_gamestate(GAME_STATE.RUNNING_ASM);
                            demo_timer = get_demo_timer();

                        }else{
                            push_gamestate();
                            set_gamestate(GAME_STATE.WND_DISASM_COMPLETED);
                        }
                    }
                    break;

                    case C.CODE.ASM_COMPLETED: {

                        push_gamestate();
                        set_gamestate(GAME_STATE.WND_ASM_COMPLETED);
                    }
                    break;

                    case C.CODE.HIDE_FLASH:

                        // For this code the owner is the frame op that showed the flash; its param
                        // yields the flash mesh name to hide.
                        frame_op_t fo      = (frame_op_t)owner;
                        string     f_name  = make_flash_name(fo.param);
                        show_mesh(f_name, false);
                    break;
                }
            break;

            case NOTIFY_MESSAGE.FRAMEANIM_FINISHED:

                switch(notify_code) {

                    case C.CODE.ARRAY_UNINSTALL_FINISHED:
                        // An uninstall finishing chains directly into the install animation.
                        start_array_install_anim();
                    break;

                    case C.CODE.FIRE_FINISHED: {

                        ivy_frame_anim_t fa = (ivy_frame_anim_t)pparam;
                        // With `fire_fa` null, the next frame change makes
                        // `update_cylinder_rotation` snap to the target instead of interpolating.
                        fire_fa = null;                                                     // current fire animation has finished

                        if(seq.is_revolver()) {
                            flags2 &= ~C.DISASM2_REV_COCKED;                                           // revolver est acceptable a nouveau pour cock
                            // Snaps the cylinder to its target angle in case the last frame change
                            // stopped short of k = 1.
                            finish_cylinder_rotation();
                            configure_hud_elems(false);
                        }
                        // On a minigun, only the "fire_last" animation queues the
                        // MINIGUN_FIRE_LAST event; `fa` may be null, hence the check.
                        if((seq.info_flags & C.GF_MINIGUN) != 0 && fa != null && fa.anim_name == "fire_last") {
                            add_game_event(0, C.CODE.MINIGUN_FIRE_LAST, null, 1, 0f, NOTIFY_MESSAGE.EVENT_QUEUE);
                        }
                    }
                    break;

                    case C.CODE.UNLOAD_FINISHED:

                        // Releases the HUD block and hides the bullets; in autohint state the next
                        // hint is shown, and in one-part state the wireframe list is rebuilt.
                        flags &= ~C.GAME_FLAG_BLOCK_HUD;
                        show_bullets(false);

                        if((state_flags & C.DISASM_STATE_AUTOHINT) != 0) {
                            activate_hint(false);
                        }
                        if((state_flags & C.GAME_STATE_ONEPART) != 0) {
                            build_wireframed_meshes_list();
                        }

                    break;

                    case C.CODE.RELOAD_FINISHED:
                        // Refills bullets to the maximum, then refreshes the HUD so buttons follow
                        // the new `can_*` results.
                        update_burst_anim_filter(false);
                        set_bullets_to_max();
                        configure_hud_elems(false);
                    break;

                    case C.CODE.COCKING_FINISHED:

                        // Snaps the cylinder and marks it cocked. It then advances the chamber by
                        // one modulo capacity (capacity 6, pos 5 gives 0) and clears `fire_fa` so
                        // the next fire can start.
                        finish_cylinder_rotation();
                        flags2 |= C.DISASM2_REV_COCKED;                                    // cock ok
                        cyl.pos = (cyl.pos + 1) % seq.get_max_bullets();
                        fire_fa = null;
                        configure_hud_elems(false);
                    break;

                    case C.CODE.CRANE_OPEN_FINISHED:

                        // The shuffle itself plays the crane-close animation when it ends, which
                        // leads to CRANE_CLOSE_FINISHED.
                        start_cylinder_shuffle();
                        configure_hud_elems(false);
                    break;

                    case C.CODE.CRANE_CLOSE_FINISHED:

                        // Clearing the shuffle flag ends the transport state seen by
                        // `is_transport_state`, so the `can_*` checks allow actions again.
                        flags2 &= ~C.DISASM2_CYL_SHUFFLE;
                        configure_hud_elems(false);
                    break;
                }
            break;

            case NOTIFY_MESSAGE.HUD_INGAME_MENU:

                // The same `param` (chosen menu index) means different things depending on which
                // window is current.
                switch (GS) {

                    case GAME_STATE.WND_STARTING_MENU:

                        // When operate is unavailable the short menu has neither field strip nor
                        // operate, so entries from index 1 are shifted by one and from index 3 by two
                        // to keep matching the cases below.
                        if(param >= 1 && ! is_operate_available()) {
                            // Without operate, index 1 becomes 2 (assembly), 2 becomes 3
                            // (disassembly), 3 becomes 5 (game), 4 becomes 6, 5 becomes 7 and 6
                            // becomes 8; cases 1 and 4 are then never reached.
                            param += param >= 3 ? 2 : 1;
                        }

                        switch(param) {

                            case 0:
                                // Each mode choice sets `g_mode` before calling `reset_game` with
                                // that mode's script. Assembly starts in RUNNING_ASM and the other
                                // modes in RUNNING; cases 5 and 6 share `a_script_game` and differ
                                // only in mode.
                                g_mode = GAMEMODE.DEMO;
                                reset_game(a_script_demo, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 1:
                                g_mode = GAMEMODE.FIELD_STRIP;
                                reset_game(a_script_field_strip, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 2:
                                g_mode = GAMEMODE.ASSEMBLY;
                                reset_game(a_script_asm, true);
                                set_gamestate(GAME_STATE.RUNNING_ASM);
                                break;

                            case 3:
                                g_mode = GAMEMODE.DISASSEMBLY;
                                reset_game(a_script_disasm, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 4:
                                g_mode = GAMEMODE.OPERATE;
                                reset_game(a_script_operate, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 5:
                                g_mode = GAMEMODE.GAME;
                                reset_game(a_script_game, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 6:
                                g_mode = GAMEMODE.SUPER_GAME;
                                reset_game(a_script_game, true);
                                set_gamestate(GAME_STATE.RUNNING);
                                break;

                            case 7:
                                // Scores are downloaded only while the list is empty; otherwise
                                // the cached list is shown. The download result (ASYNC_GET_SCORES)
                                // opens the window itself.
                                if(hiscores.Count == 0) {
                                    start_downloading_hiscores();
                                }else{
                                    set_gamestate(GAME_STATE.WND_HI_SCORES);
                                }
                                break;

                            case 8:
                                Loader.me.unload_additive();
                                break;
                        }
                        break;

                    case GAME_STATE.WND_INGAME_MENU:

                        switch (param) {

                            case 0: // Resume
                                // Resume pops the menu; every other entry pushes the current state
                                // so its window can pop back to the menu.
                                pop_gamestate(1);
                            break;

                            case 1: // Restart
                                push_gamestate();
                                set_gamestate(GAME_STATE.WND_INGAME_ASK_RESTART);
                            break;

                            case 2: // Settings
                                // Without a loader the settings screen cannot open, so the menu
                                // simply closes.
                                if(Loader.me == null) {
                                    pop_gamestate(1);
                                }else{
                                    push_gamestate();
                                    set_gamestate(GAME_STATE.WND_INGAME_SETTINGS);
                                    Loader.me.push_state(Loader.LS.SETTINGS, string.Empty);
                                }
                            break;

                            case 3: // Help
                                push_gamestate();
                                set_gamestate(GAME_STATE.WND_INGAME_HELP);
                            break;

                            case 4: // Cancel
                                push_gamestate();
                                set_gamestate(GAME_STATE.WND_INGAME_ASK_CANCEL);
                            break;
                        }
                        break;
                }
            break;

            case NOTIFY_MESSAGE.HUD_INPUT_BOX: {

				if(GS == GAME_STATE.WND_ENTER_NAME) {

					if(param == 0) {
						// OK (param 0) stores the typed name, posts the score and waits in the
						// posting state; ASYNC_POST_SCORE then reloads the scores. Any other
						// button goes back to the main menu.
						string_param_t sp = (string_param_t)pparam;

						g_player_name = sp.s;
						post_hiscore(game_score, total_time.get_val_f(), num_hints.get_val(), 0);
						set_gamestate(GAME_STATE.WND_POSTING_HISCORE);
					}else{
						go_main_menu();
					}
				}

			} break;

            case NOTIFY_MESSAGE.HUD_MESSAGE_BOX:

                switch (GS) {

                    case GAME_STATE.WND_CONFIRM_HINT:
                        // The confirm window is popped first for either answer; the hint runs only
                        // on param 0.
                        pop_gamestate(1);
                        if(param == 0) {
                            activate_hint(false);
                        }
                    break;

                    case GAME_STATE.WND_TUTORIAL2:
                        pop_gamestate(1);
                        // Closing the second tutorial window resumes the paused reset, stops
                        // orbiting and refocuses the camera on the start angles.
                        resume_reset_game();
                        orbit_speed = 0;
                        focus_model(0.5f, seq.start_angles);
                    break;

                    case GAME_STATE.WND_INGAME_HELP:

                        if(param == 0) {
                            push_gamestate();
                            set_gamestate(GAME_STATE.WND_INGAME_CONTROLS);
                        }else{
                            pop_gamestate(1);
                            // A show-help request from the loader is honoured once: the flag is
                            // cleared and the camera refocused.
                            if(Loader.me != null && Loader.me.g_show_help) {
                                Loader.me.g_show_help = false;
                                orbit_speed = 0;
                                focus_model(0.5f, seq.start_angles);
                            }
                        }
                    break;

                    case GAME_STATE.WND_INGAME_CONTROLS:
                        pop_gamestate(1);
                    break;

                    case GAME_STATE.WND_INGAME_ASK_RESTART:

                        if(param == 0) {
                            // Pops two levels, because the ask window was pushed over the in-game
                            // menu, then resets with a null script.
                            pop_gamestate(2);
                            reset_game(null, true);
                        }else{
                            pop_gamestate(1);
                        }
                        break;

                    case GAME_STATE.WND_INGAME_ASK_CANCEL:

                        // Popped first for both answers. Param 0 leaves: under the loader, the
                        // tutorial is cancelled first except in operate mode, then the disassembly
                        // is cancelled; standalone, it goes to the main menu. Param 1 only closes.
                        pop_gamestate(1);
                        switch (param) {

                            case 0:
                                if(is_loader()) {
                                    if(is_tutorial() && g_mode != GAMEMODE.OPERATE) {
                                        Loader.me.cancel_tutorial();
                                    }
                                    Loader.me.cancel_disasm(true);
                                }else{
                                    go_main_menu();
                                }
                                break;

                            case 1:
                                break;
                        }
                    break;

                    case GAME_STATE.WND_INGAME_SETTINGS:
                        pop_gamestate(1);
                        break;

                    case GAME_STATE.WND_SUPER_GAME_FAILED:

                        // Param 0 retries; param 1 quits, unless `check_debug(false)` holds.
                        pop_gamestate(1);
                        switch (param) {
                            case 0:
                                reset_game(null, true);
                                break;
                            case 1:
                                if(!check_debug(false)) {
                                    if(is_loader()) {
                                        Loader.me.cancel_disasm(false);
                                    }else{
                                        go_main_menu();
                                    }
                                }
                                break;
                        }
                    break;

                    case GAME_STATE.WND_DISASM_COMPLETED:
                        pop_gamestate(1);

                        switch(g_mode) {

                            case GAMEMODE.GAME:
                            case GAMEMODE.DEMO:
                            case GAMEMODE.FIELD_STRIP:
                            case GAMEMODE.SUPER_GAME:

                                // In these four modes, finishing disassembly leads straight into
                                // assembly with history cleared, the demo timer restarted and, in
                                // autohint state, the first hint shown.
                                history.Clear();
                                set_gamestate(GAME_STATE.RUNNING_ASM);
                                demo_timer = get_demo_timer();
                                if((state_flags & C.DISASM_STATE_AUTOHINT) != 0) {
                                    activate_hint(false);
                                }
                                break;

                            case GAMEMODE.DISASSEMBLY:
                                if(is_loader()) {

                                    Loader.me.finish_disasm(g_mode,
                                            disasm_time.get_val_f() + asm_time.get_val_f(),
                                            num_hints.get_val(),num_misses.get_val(), false);

                                }else{
                                    // Standalone choices: 0 moves to assembly (state set before
                                    // mode and reset), 1 restarts disassembly, 2 goes to the main
                                    // menu.
                                    switch (param) {
                                        case 0:
                                            set_gamestate(GAME_STATE.RUNNING_ASM);
                                            g_mode = GAMEMODE.ASSEMBLY;
                                            reset_game(null, true);
                                            break;

                                        case 1:
                                            reset_game(null, true);
                                            break;

                                        case 2:
                                            go_main_menu();
                                            break;
                                    }
                                }
                                break;

                            // Operate and any unlisted mode only close the window.
                            default:
                            case GAMEMODE.OPERATE:
                                break;
                        }
                    break;

                    case GAME_STATE.WND_SCREENSHOT_TAKEN:
                        pop_gamestate(1);
                    break;

                    case GAME_STATE.WND_SNIPER:
                        pop_gamestate(1);
                    break;

                    case GAME_STATE.WND_ASM_COMPLETED:
                        pop_gamestate(1);

                        switch(g_mode) {

                            case GAMEMODE.FIELD_STRIP:

                                if(is_loader()) {

                                    // Under the loader each mode reports the summed disassembly
                                    // and assembly time, hints and misses.
                                    Loader.me.finish_disasm(g_mode,
                                            disasm_time.get_val_f() + asm_time.get_val_f(),
                                            num_hints.get_val(),num_misses.get_val(), false);

                                }else{
                                    go_main_menu();
                                }
                                break;

                            case GAMEMODE.ASSEMBLY:
                                if(is_loader()) {
                                    Loader.me.finish_disasm(g_mode,
                                            disasm_time.get_val_f() + asm_time.get_val_f(),
                                            num_hints.get_val(),num_misses.get_val(), false);

                                }else{
                                    switch (param) {
                                        case 0:
                                            // Standalone choices: 0 moves to disassembly and is
                                            // the only reset here passed false; 1 restarts; 2 goes
                                            // to the main menu.
                                            set_gamestate(GAME_STATE.RUNNING);
                                            g_mode = GAMEMODE.DISASSEMBLY;
                                            reset_game(null, false);
                                            break;

                                        case 1:
                                            reset_game(null, true);
                                            break;

                                        case 2:
                                            go_main_menu();
                                            break;
                                    }
                                }
                                break;

                            case GAMEMODE.DEMO:
                                if(is_loader()) {
                                    // The demo reports the time through `get_val_i` values, while
                                    // the other modes use `get_val_f`.
                                    Loader.me.finish_disasm(g_mode,
                                            disasm_time.get_val_i() + asm_time.get_val_i(),
                                            num_hints.get_val(),num_misses.get_val(), false);

                                }else{
                                    go_main_menu();
                                }
                                break;

                            case GAMEMODE.SUPER_GAME:

                                if(is_loader()) {
                                    Loader.me.finish_disasm(g_mode,
                                            disasm_time.get_val_f() + asm_time.get_val_f(),
                                            num_hints.get_val(),num_misses.get_val(), false);

                                }else{
                                    go_main_menu();
                                }
                                break;

                            case GAMEMODE.GAME: {

                                if(is_loader()) {
                                    float disasm_f  = disasm_time.get_val_f();
                                    float asm_f     = asm_time.get_val_f();
                                    float total_f   = disasm_f + asm_f;
                                    Loader.me.finish_disasm(g_mode, total_f, num_hints.get_val(), num_misses.get_val(), false);
                                }else{
                                    // A standalone game ends in name entry; its answer is handled
                                    // under HUD_INPUT_BOX.
                                    set_gamestate(GAME_STATE.WND_ENTER_NAME);
                                }
                            }
                            break;

                            default:
                            case GAMEMODE.OPERATE:
                                break;
                        }
                    break;

                    case GAME_STATE.WND_ERROR_CONNECT:
                        // Answering the connection error returns to the start menu.
                        set_gamestate(GAME_STATE.WND_STARTING_MENU);
                        break;

                    case GAME_STATE.WND_NEW_VERSION:
                    case GAME_STATE.WND_ERROR_CONNECT_CRITICAL:
                        // Opens the studio page through the loader when one exists, else through
                        // Application.OpenURL; this branch sets no new game state.
                        if(Loader.me != null) {
                            Loader.me.open_url("http://studio.example");
                        }else{
                            Application.OpenURL("http://studio.example");
                        }
                        break;
                 }
            break;

            case NOTIFY_MESSAGE.ASYNC_QUERY_COMPLETED:

                switch(notify_code) {

                    case C.CODE.ASYNC_PUT_STATS: {
                        async_notify_param_t ap = (async_notify_param_t)pparam;
                        if(ap.www.error == null) {
                            // The reply body must be a plain integer, or Int32.Parse throws a
                            // FormatException; a number above `g_disasm_version` opens the
                            // new-version window.
                            int online_version = System.Int32.Parse(ap.www.text);
                            if(online_version > g_disasm_version) {
                                set_gamestate(GAME_STATE.WND_NEW_VERSION);
                            }
                        }
                    }
                    break;

                    case C.CODE.ASYNC_GET_SCORES: {

                        async_notify_param_t ap = (async_notify_param_t)pparam;
                        if(ap.www.error == null) {
							// Clearing first makes each download replace the list. A line that
							// fails `score_t.parse` is logged with its index and skipped, and the
							// other lines are kept.
							hiscores.Clear();

							string[] lines = ap.www.text.Split(new[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
                            for(int i=0; i<lines.Length; ++i) {
                                string line = lines[i];
                                score_t score = new score_t();
                                int err = score.parse(i, line);
                                if(err != 0) {
                                    Debug.Log("error "+err+" parsing score line "+i+" ["+line+"]");
                                }else{
                                    hiscores.Add(score);
                                }
                            }
                            HUD.me.hide_splash();
                            set_gamestate(GAME_STATE.WND_HI_SCORES);
                        }else{
                            // Any request error shows the connect-error window, whose answer
                            // returns to the start menu.
                            set_gamestate(GAME_STATE.WND_ERROR_CONNECT);
                        }
                    }
                    break;

                    case C.CODE.ASYNC_POST_SCORE:
                        // After a post, the daily range is selected and the scores are downloaded
                        // again, which opens the score window.
                        g_hiscore_range = C.HISCORE_RANGE.DAY;
                        start_downloading_hiscores();
                        break;
                }
            break;
        }

        return 0;
    }

    /// <summary>
    /// Resets the state stack depth to 1, clears the HUD and sets the start menu and MENU mode
    /// before resetting with a null script.
    /// </summary>
    void go_main_menu() {
        GS_depth = 1;
        HUD.me.clear();
        set_gamestate(GAME_STATE.WND_STARTING_MENU);
        g_mode = GAMEMODE.MENU;
        reset_game(null, true);
    }

    ////////////////////////////////////////

    ivy_frame_anim_t play_operate_anim(anim_t a, C.CODE code, bool reversed = false, owner_t owner = null, int filter_value = -1) {

        // A null animation returns null with no side effects; `times_played` counts forward plays
        // only.
        if(a == null) {
            return null;
        }

        if(!reversed) {
            a.times_played++;
        }

        mag_anim_fps = a.manbullet_fps;

        // Frame ops at the starting frame (`last` when reversed, `first` otherwise) run with
        // direction -1 or +1 before the animation is queued.
        execute_frame_ops(reversed ? a.last : a.first, a.anim_name, false, reversed?-1:+1);

        if(code == C.CODE.UNDEFINED) {
            // Defaulting to GEN_FINISHED means the FRAMEANIM_FINISHED notification always carries
            // a code.
            code = C.CODE.GEN_FINISHED;
        }

        float fps = a.fps;
        if(reversed) {
            // Reversal only negates fps (30 becomes -30); `first` and `last` are passed unchanged.
            fps *= -1;
        }

        ivy_frame_anim_t fa = add_frame_anim(a.anim_name, a.anim_meshes, a.first, a.last, 1, fps, code, owner, NOTIFY_MESSAGE.FRAMEANIM_FINISHED);
        filter_operate_meshes();

        if((a.flags & C.ANIM_F_DISABLE_BULLETSANIM) != 0) {
            // Animations flagged to disable bullet animations set that flag on the top bullets
            // supermesh after the animation is added.
            set_supermesh_flag(C.TOP_BULLETS_NAME, C.MESH_DISABLE_ALL_ANIMS, true, false);
        }

        return fa;
    }

    public string this_version_str() {
        // The version is kept as an integer with one decimal digit, e.g. 23 gives "2.3" and 105
        // gives "10.5".
        return (g_disasm_version/10) + "." + (g_disasm_version%10);
    }

    void show_all_mag_bullets() {
        // For each magazine, its bullets mesh is passed to `hide_mesh` with false, and magazines
        // without one are skipped; the main `bullets_mesh` follows, with true as the last
        // argument.
        for (int i = 0; i < seq.num_magazines(); ++i) {
            MeshRenderer mr = find_mesh_by_short_name(seq.op_bullets_name(i), 0, true);
            if(mr == null)
                continue;
            hide_mesh(mr.gameObject, false, false);
        }

        if(bullets_mesh != null) {
            hide_mesh(bullets_mesh.gameObject, false, true);
        }
    }

    void start_cylinder_rotation() {
        if(cylinder_mesh == null)
            return;

        // Records the current x angle as the base and zeroes range and angles; with `frame1 ==
        // frame2`, update and finish do nothing until `set_cylinder_rotation`.
        cyl.saved_angle = cylinder_mesh.get_angle_x();
        cyl.frame1 = cyl.frame2 = 0;
        cyl.angle1 = cyl.angle2 = 0;
    }

    void finish_cylinder_rotation() {
        if(cylinder_mesh == null)
            return;

        // Equal frames mean no active rotation, either never set or already completed, so nothing
        // is applied.
        if(cyl.frame1 == cyl.frame2)
            return;

        apply_cylinder_rotation(cyl.saved_angle + cyl.angle2);
    }

    void set_cylinder_rotation(float first, float last, float angle) {
        if(cylinder_mesh == null) {
            Debug.LogError("zero cylinder mesh");
            return;
        }

        cyl.frame1 = first;
        cyl.frame2 = last;
        // The previous target becomes the new start, so segments chain relative to `saved_angle`:
        // set(10,20,60) then set(20,30,120) moves 0→60, then 60→120.
        cyl.angle1 = cyl.angle2;
        cyl.angle2 = angle;
    }

    // called from notify() - FRAMEANIM_CHANGED
    void update_cylinder_rotation(float frame) {

        if(cylinder_mesh == null) {
            return;
        }

        // With no fire animation running, the cylinder snaps to its target instead of following
        // frames.
        if(fire_fa == null) {
            finish_cylinder_rotation();
            return;
        }

        if(cyl.frame1 == cyl.frame2) {
            return;
        }

        // k is the fraction of the range covered: frame 15 in 10..20 gives 0.5, so angles 0→60 add
        // 30 to `saved_angle`.
        float k = (frame - cyl.frame1) / (cyl.frame2 - cyl.frame1);

        // Past the end, k is clamped and the range is zeroed, so the rotation lands on `angle2`
        // and then stops updating.
        if(k > 1) {
            k = 1;
            cyl.frame1 = cyl.frame2 = 0;
        }

        float angle = M.LERP(cyl.angle1, cyl.angle2, k);

        apply_cylinder_rotation(cyl.saved_angle + angle);
    }

    void apply_cylinder_rotation(float angle) {
        cylinder_mesh.set_angle_x(angle);
    }

    // called from notify() - CRANE_OPEN_FINISHED
    void start_cylinder_shuffle() {

        // Turns three full revolutions plus a random 0..m-1 chambers; a multiple of m is bumped by
        // one so the chamber always changes.
        float angular_speed = 500;
        int m = seq.get_max_bullets();
        int n = m * 3 + (M.me.rand() % m);
        if(n % m == 0) {
            n++;
        }

        // 360/m is integer division. With m = 6 and a random part of 0, n goes 18→19, the angle is
        // 60×19 = 1140 and the duration is 1140/500 = 2.28 s.
        cyl.shuffle_angle       = 360 / m * n;
        cyl.shuffle_time        = 0;
        cyl.shuffle_duration    = cyl.shuffle_angle / angular_speed;

        int sign                 = (seq.info_flags2 & C.GF2_REVOLVER_INV) != 0 ? 1 : -1;
        // The final chamber is set before the spin plays. Adding m keeps the value non-negative: m
        // = 6, pos 0, sign -1 and n % m = 1 give (6+0-1)%6 = 5.
        cyl.pos                  = (m + cyl.pos + sign * (n % m)) % m;
        cyl.shuffle_tick         = 0;

        // Stores the base angle and clears the interpolation range, so `update_cylinder_rotation`
        // returns without moving the cylinder during the spin.
        start_cylinder_rotation();
    }

    // called from execute_frame_ops()
    void update_cylinder_shuffle(float dt) {

        float bullet_angle = 360 / seq.get_max_bullets();

        // Time advances by `M.delta_time()`.
        cyl.shuffle_time += M.delta_time();

        float f = (cyl.shuffle_time / cyl.shuffle_duration);
        // On the tick that passes the end, `f` is clamped, the duration is zeroed and the
        // crane-close animation starts.
        if(f > 1) {
            f = 1;
            cyl.shuffle_duration = 0;
            play_operate_anim(seq.rev_crane_close, C.CODE.CRANE_CLOSE_FINISHED);
        }

        // Ease-out: f = 0.5 becomes 0.75, so the spin starts fast and slows; with 1140° that gives
        // 855°.
        f = 1 - Mathf.Pow(1 - f, 2);
        float deg = f * cyl.shuffle_angle;

        // `tick` counts chambers passed (855/60 gives 14); a click plays on each new chamber but
        // not on the final frame.
        int tick = (int)(deg / bullet_angle);
        if(tick != cyl.shuffle_tick && f < 1) {
            cyl.shuffle_tick = tick;
            HUD.me.play_sound("rev_shuffle");
        }

        // Rotation is subtracted from the base angle and the post transform is applied at once.
        apply_cylinder_rotation(cyl.saved_angle - deg);
        cylinder_mesh.apply_post_transform(true);
    }

    bool is_transport_state() {
        // Transport means a custom stock or stock2 is on and its animation carries the transport
        // flag, the safety is on, or a shuffle is running; every `can_*` check refuses in that
        // state.
        if( (
             (((flags & C.DISASM_CUSTOM_STOCK) != 0) && ((seq.custom_anims[C.CUSTOM_ANIM_INDEX_STOCK].flags & C.ANIM_F_STOCK_TRANSPORT) != 0))
          || (((flags & C.DISASM_CUSTOM_STOCK2) != 0) && ((seq.custom_anims[C.CUSTOM_ANIM_INDEX_STOCK2].flags & C.ANIM_F_STOCK_TRANSPORT) != 0))
          ||  ((flags & C.DISASM_CUSTOM_SAFETY) != 0))
        ) {
            return true;
        }

        if((flags2 & C.DISASM2_CYL_SHUFFLE) != 0) {
            return true;
        }

        return false;
    }

    bool can_cock() {
        if(is_transport_state())
            return false;

        // `can_cock` and `can_shuffle` apply identical checks: not transport and not already
        // cocked.
        if((flags2 & C.DISASM2_REV_COCKED) != 0) {
            return false;
        }

        return true;
    }

    bool can_shuffle() {
        if(is_transport_state())
            return false;

        if((flags2 & C.DISASM2_REV_COCKED) != 0) {
            return false;
        }

        return true;
    }

    bool can_reload() {
        if(is_transport_state())
            return false;

        if((flags2 & C.DISASM2_REV_COCKED) != 0) {
            return false;
        }

        // Reload is allowed when the magazine is empty, or at any count if the gun has
        // GF_OP_ANY_RELOAD.
        if(num_bullets == 0 || (seq.info_flags & C.GF_OP_ANY_RELOAD) != 0) {
            return true;
        }

        return false;
    }

    bool can_fire() {
        if(is_transport_state()) {
            return false;
        }

        // Revolvers may fire with no bullets counted. A no-shuffle revolver must be cocked first;
        // other guns need at least one bullet.
        if(num_bullets == 0 && ! seq.is_revolver()) {
            return false;
        }

        if(seq.is_revolver()) {
            if((seq.info_flags2 & C.GF2_REV_NO_SHUFFLE) != 0) {
                return ((flags2 & C.DISASM2_REV_COCKED) != 0);
            }
            return true;
        }

        return (num_bullets > 0);
    }

    bool can_slide() {
        if(is_transport_state()) {
            return false;
        }

        // Sliding needs bullets and no transport state.
        return (num_bullets > 0);
    }

    Texture find_a_texture(string name) {

        // Linear search returning the first texture with that name, or null if none matches.
        foreach(Texture t in a_textures) {
            if(t.name == name) {
                return t;
            }
        }
        return null;
    }

	void restore_toggled_textures() {
		// Each recorded op is toggled with `force_restore`, putting matching materials back on
		// their list's first texture; then the record is cleared.
		foreach(frame_op_t fo in tex_events) {
			toggle_textures(fo, true);
		}
		tex_events.Clear();
	}

    void toggle_textures(frame_op_t f, bool force_restore = false) {

        // A param containing "_spec" after its first character is ignored.
        if(f.param.IndexOf("_spec") > 0) {
            return;
        }

        // Two forms are handled. Names split on '+' are looked up through `find_a_texture`, or the
        // prebuilt `tex_array` is matched by reference. Each material whose main texture is in the
        // list moves to the next entry, wrapping: for "a+b+c", b becomes c and c becomes a.
        if(f.tex_array == null) {

            string[] texs = f.param.Split('+');

            foreach(SuperMesh sm in gcic_SuperMeshes) {
                foreach(Material mat in sm.renderer.materials) {

                    if(mat.mainTexture == null) {
                        continue;
                    }

                    int t = System.Array.IndexOf(texs, mat.mainTexture.name);
                    if(t < 0) {
                        continue;
                    }

					// The op is recorded once, when a material is on the first texture, so
					// `restore_toggled_textures` can undo it; IndexOf prevents duplicates.
					if(t == 0 && tex_events.IndexOf(f) < 0) {
						tex_events.Add(f);
					}

					int next_t = (t+1) % texs.Length;
					if(force_restore) {
						next_t = 0;
					}

                    Texture new_t = find_a_texture(texs[next_t]);
                    if(new_t != null) {
                        mat.mainTexture = new_t;
                    }else{
                        Debug.LogError("Texture '" + texs[next_t] + "' not found in the a_textures list. Add manually in the property panel");
                    }
                }
            }

        }else{

            foreach(SuperMesh sm in gcic_SuperMeshes) {
                foreach(Material mat in sm.renderer.materials) {

                    // Only this branch skips materials lacking a `_MainTex` property before
                    // reading `mainTexture`.
                    if( ! mat.HasProperty("_MainTex")) {
                        continue;
                    }

                    if(mat.mainTexture == null) {
                        continue;
                    }

                    int t = System.Array.IndexOf(f.tex_array, mat.mainTexture);
                    if(t < 0) {
                        continue;
                    }

					if(t == 0 && tex_events.IndexOf(f) < 0) {
						tex_events.Add(f);
					}

					int next_t = (t+1) % f.tex_array.Length;
					if(force_restore) {
						next_t = 0;
					}

                    Texture new_t = f.tex_array[next_t];
                    if(new_t != null) {
                        mat.mainTexture = new_t;
                    }else{
                        Debug.LogError("*** internal error in toggle_textures()");
                    }
                }
            }

        }
    }

    bool is_gun() {
        // A model counts as a gun when either its single or auto fire has an `anim1`.
        return (seq.fire_single.anim1 != null || seq.fire_auto.anim1 != null);
    }

    bool has_chains() {
        foreach(MeshInfo mi in gcic_MeshInfos) {
            // True as soon as one mesh is flagged chained or has chain ids.
            if((mi.h_flags2 & C.DA_MESH2_CHAINED) != 0 || mi.chains_ids != null) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies a setup script line by line; only `mesh_flag` and `mesh_action` lines have any
    /// effect, and other commands are skipped silently.
    /// </summary>
    void execute_script(TextAsset script) {

        if(script == null) {
            return;
        }

        string[] lines = script.text.Split(new[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

        for(int i=0; i<lines.Length; ++i) {

            string[] words = lines[i].Split(new[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);

            if(words == null || words.Length == 0) {        // skip empty lines
                continue;
            }

            if(words[0] == "execute") {                     // skip execute commands ("execute *new_game*")
                continue;
            }

            // Format: `mesh_flag <short name> <flag> <number>`, where any nonzero number turns the
            // flag on. HIDDEN toggles visibility. Other names are uppercased and looked up in
            // `mesh_flags_dict`; unknown names are logged and zero values skipped.
            if(words[0] == "mesh_flag") {                   // $mesh_flag
                string      name        = words[1];                                             // short mesh name (w/o "mesh_")
                string      flag_name   = words[2].ToUpper();
                bool        turn_on     = (int.Parse(words[3]) != 0);
                uint        flag_value  = 0;
                bool        hidden      = false;

                if(flag_name == "HIDDEN") {
                    hidden = true;
                }else{
                    if( ! C.me.mesh_flags_dict.TryGetValue(flag_name, out flag_value)) {
                        Debug.LogError("*** failed to parse flag: "+flag_name+" string: "+lines[i]);
                        continue;
                    }

                    if(flag_value == 0) {
                        continue;
                    }
                }

                // Visits every mesh with the short name: each search resumes after
                // `find_result_index` from the previous hit and stops on null; meshes without a
                // SuperMesh are skipped.
                int start = 0;
                while(true) {
                    MeshRenderer obj = find_mesh_by_short_name(name, start, true);
                    if(obj == null) {
                        break;
                    }
                    start = find_result_index+1;

                    SuperMesh sm = obj.gameObject.GetComponent<SuperMesh>();
                    if(sm == null) {
                        continue;
                    }

                    if(hidden) {
                        hide_mesh(sm.gameObject, turn_on, true);
                    }else{
                        sm.set_sm_flag(flag_value, turn_on);


                        // X-ray flags raise `xray_max_level` to at least 1–4 and never lower it.
                        switch(flag_value) {
                            case C.MESH_XRAY_1: M.set_max(ref xray_max_level, 1); break;
                            case C.MESH_XRAY_2: M.set_max(ref xray_max_level, 2); break;
                            case C.MESH_XRAY_3: M.set_max(ref xray_max_level, 3); break;
                            case C.MESH_XRAY_4: M.set_max(ref xray_max_level, 4); break;
                        }
                    }
                }
                continue;
            }

            if(words[0] == "mesh_action") {     // $mesh_action

                // Format: `mesh_action <short name> <action>`. Every matching SuperMesh gets the
                // action and a collider if it has none; an error is logged when nothing matched.
                if(words.Length < 3) {
                    Debug.LogError("insufficient params " + M.string_array_to_string(words));
                    continue;
                }

                string mesh_name    = words[1];
                string action       = words[2];
                int start           = 0;
                int foundn          = 0;

                while(true) {

                    MeshRenderer obj = find_mesh_by_short_name(mesh_name, start, true);
                    if(obj == null) {
                        break;
                    }
                    start = find_result_index+1;

                    SuperMesh sm = obj.gameObject.GetComponent<SuperMesh>();
                    if(sm == null) {
                        continue;
                    }

                    sm.action = action;
                    if(sm.collider == null) {
                        create_collider_for_mesh(sm.gameObject);
                    }
                    foundn++;
                }

                if(foundn == 0) {
                    Debug.LogError("  mesh_action " + mesh_name + " " + action + " : " + foundn + " meshes found");
                }
            }
        }
    }
}

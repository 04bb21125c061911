/*
 * Builds the windows, menus and in-play HUD for each game state, and also sends and fetches
 * hiscores and drives the operate-mode custom animations. set_gamestate stores the state in GS and
 * calls show_wnd, which switches on that state and creates HUD.me elements tagged with owner ids,
 * so a group can later be found or deleted as a unit. The running states build the HUD once,
 * choosing buttons from g_mode, the loader's achievements and the seq flags. toggle_custom and
 * start_array_install_anim share custom_array_flags, g_current_arr, saved_arr and g_tmp_anim, and
 * both play through play_operate_anim. Hiscore requests are queued on async_downloader_t with
 * notifier and a result code, so their replies arrive later and not as return values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Disasm : BasicGame {

    /// <summary>
    /// Creates the UI that belongs to one game state. Most cases build a single message box or
    /// menu; RUNNING and RUNNING_ASM build the whole play HUD, and WND_HI_SCORES rebuilds the score
    /// list and its filter buttons.
    /// </summary>
    public void show_wnd(GAME_STATE state) {
        // A null notifier makes the method return before the HUD is touched, so no window is shown
        // for the state even though set_gamestate has already stored it in GS.
        if (notifier == null) {
            return;
        }
        int sw = Screen.width;
        int sh = Screen.height;

        // The HUD gets the notifier before any element is created, so every window built below
        // reports to the current one.
        HUD.me.notifier = notifier;
        switch (state) {
        case BasicGame.GAME_STATE.WND_ENTER_NAME:
            HUD.me.input_box("Submit score. Enter your name:", g_player_name, new string[]{"OK", "Cancel"}, 20, 2, C.OWNER_SUBMIT_NAME);
            break;

        //menu
        case BasicGame.GAME_STATE.WND_STARTING_MENU:
            string[] labels;
            // With operate available the menu has eight entries, and the fifth reads Operate for
            // guns and Customize otherwise. Without it there are six entries, and Field Strip is
            // dropped as well, so positions shift: Game is index 5 in the first list and index 3
            // in the second.
            if (is_operate_available()) {
                labels = new string[]{ "Demo", "Field Strip", "Assembly", "Disassembly", is_gun() ? "Operate" : "Customize", "Game", "Super Game", "Hiscores"} ;
            } else {
                labels = new string[]{ "Demo", "Assembly", "Disassembly", "Game", "Super Game", "Hiscores"} ;
            }

            // Loader.me is checked first so the field is never read on a missing loader. "Unload
            // Level" is appended last, only when an additive level name is set.
            if (Loader.me != null && Loader.me.g_additive_level != string.Empty) {
                List<string> extended = new List<string>(labels);
                extended.Add("Unload Level");
                labels = extended.ToArray();
            }

            HUD.me.ingame_menu(M.uppercase_sentension(model_name)+" Disasm "+this_version_str(), labels, C.OWNER_DISASM_STARTING);
            break;

        case BasicGame.GAME_STATE.WND_INGAME_MENU:
            HUD.me.ingame_menu("l_pause", new string[] {"ig_resume", "ig_restart", "ig_settings", "ig_instructions", "ig_cancel"}, C.OWNER_INGAME_PAUSE);
            break;

        case BasicGame.GAME_STATE.WND_INGAME_CONTROLS:
            HUD.me.message_box("l_controls_title", "mb_controls_text", new string[]{"b_close"});
            break;
        

        case BasicGame.GAME_STATE.WND_INGAME_HELP:
            // text_name stays null for any mode not listed, and then no help box appears. Unlike
            // the other boxes, the help text is resolved through get_string before being passed
            // in.
            string text_name = null;
            switch (g_mode) {
            case GAMEMODE.FIELD_STRIP:	text_name = "mb_field_strip_text"; break; 
            case GAMEMODE.GAME:			text_name = "mb_game_text";		   break;
            case GAMEMODE.SUPER_GAME:	text_name = "mb_super_text";	   break;
            case GAMEMODE.DEMO:	 		text_name = "mb_demo_text";		   break;
            case GAMEMODE.OPERATE:	 	text_name = "mb_oper_text";		   break;
            case GAMEMODE.DISASSEMBLY:  text_name = "mb_disasm_text"; 	   break;
            case GAMEMODE.ASSEMBLY: 	text_name = "mb_asm_text";		   break;
            }

            if (text_name != null) {
                HUD.me.message_box("l_instr_title",  HUD.me.get_string(text_name), new string[] {"b_controls", "b_close"});
            }
            break;

        case BasicGame.GAME_STATE.WND_INGAME_ASK_RESTART: 
            HUD.me.message_box("mb_restart_title", "mb_restart_text", new string[]{"b_yes", "b_no"}, -1, 1);
            break;

        // The settings state builds no window here.
        case BasicGame.GAME_STATE.WND_INGAME_SETTINGS: 
            break;

        case BasicGame.GAME_STATE.WND_INGAME_ASK_CANCEL:
            // The tutorial wording is used only in tutorials outside operate mode. Operate
            // tutorials get the ordinary cancel box.
            if (is_tutorial() && g_mode != GAMEMODE.OPERATE) {
                HUD.me.message_box("mb_cancel_tut_title", "mb_cancel_tut_text", new string[]{"b_yes", "b_no"}, -1, 1);						
            } else {
                HUD.me.message_box("mb_cancel_title", "mb_cancel_text", new string[]{"b_yes", "b_no"}, -1, 1);
            }
            break;

        case BasicGame.GAME_STATE.WND_SUPER_GAME_FAILED: 
            HUD.me.message_box("mb_super_failed_title", "mb_super_failed_text", new string[]{"b_restart", "b_cancel"}, -1, 1);
            break;

        case BasicGame.GAME_STATE.WND_DISASM_COMPLETED: 
            switch (g_mode) {
            case GAMEMODE.GAME:
            case GAMEMODE.DEMO:
            case GAMEMODE.SUPER_GAME:
                string gamename;
                if (g_mode == GAMEMODE.DEMO) {
                    gamename = "l_demo";
                } else if (g_mode == GAMEMODE.GAME)  {
                    gamename = "l_game";
                } else {
                    gamename = "l_supergame";
                }
                // The message is the localized prefix followed by the disassembly time only,
                // because assembly has not started yet.
                string msg = HUD.me.get_string("mb_disasm_finish_text1")+M.print_time(disasm_time.get_val_f());
                HUD.me.message_box(gamename, msg, new string[] {"b_start_asm"}, 0, -1);
                break;

            case GAMEMODE.DISASSEMBLY:
                // Each completion screen checks its own tutorial stage: disassembly checks 1,
                // assembly checks 2 and field strip checks 0. Otherwise the loader gets a single
                // Back button and standalone play gets three choices.
                if (tutorial_stage() == 1) {
                    HUD.me.message_box(tutorial_title, "mb_tutorial_disassembly2", new string[]{"b_continue"}, 0, -1);
                } else if (is_loader()) {
                    HUD.me.message_box("l_disassembly", "mb_disasm_finish_text2", new string[]{"b_back"});
                } else {
                    HUD.me.message_box("l_disassembly", "mb_disasm_finish_text3", new string[]{ "b_assemblly", "b_restart", "b_main_menu"}, 0, 2);
                }
                break;

            case GAMEMODE.FIELD_STRIP:
                // The flag is cleared before either branch, so it is off whether or not a tutorial
                // is running.
                M.SET_FLAG(ref state_flags, C.DISASM_STATE_AUTOHINT, false);		//no auto hints once the field strip is done
                if (tutorial_stage() == 0) {
                    HUD.me.message_box(tutorial_title, "mb_tutorial_field_strip2", new string[]{"b_assemblly"}, 0, -1); 
                } else {
                    HUD.me.message_box("l_field_strip",  "mb_field_strip_disasm_finish",  new string[]{"b_assemblly"}, 0, -1);
                }
                break;

            default:
                // Modes without a case here, such as OPERATE, only log an error and show no
                // completion window.
                Debug.LogError("Unsupported game model: "+g_mode);
                break;
            }
            break;

        case BasicGame.GAME_STATE.WND_SCREENSHOT_TAKEN:	
            SocialNetwork.sn.screenshot_msg_box();
            break;

        case BasicGame.GAME_STATE.WND_SNIPER:
            // Zero misses picks the success text with the argument pair 0, -1. Any miss picks the
            // fail text with -1, 0.
            HUD.me.message_box("l_sniper", (num_misses.get_val() == 0) ? "mb_sniper_ok" : "mb_sniper_fail", 
                new string[]{"b_ok"}, (num_misses.get_val() == 0) ? 0 : -1, (num_misses.get_val() == 0) ? -1 : 0);
            break;

        case BasicGame.GAME_STATE.WND_ASM_COMPLETED: 
            switch (g_mode) {
            case GAMEMODE.DEMO:
                // The two times are summed before formatting. The three formatted strings fill the
                // localized format's placeholders in the order disassembly, assembly, total.
                string s1 = M.print_time(disasm_time.get_val_f() + asm_time.get_val_f());
                string text = string.Format(HUD.me.get_string("mb_demo_finish_text"),
                                   M.print_time(disasm_time.get_val_f()), M.print_time(asm_time.get_val_f()), s1);
                HUD.me.message_box("l_demo",  text, new string[]{"b_close"}, 0, -1);
                break;
         
            case GAMEMODE.GAME:
            case GAMEMODE.SUPER_GAME:
                // The sum is stored in total_time, and the text and the score below both read it
                // from there.
                total_time.set_val(disasm_time.get_val_f() + asm_time.get_val_f());
						
                string game_name =  (g_mode == GAMEMODE.GAME) ? "l_game" : "l_supergame";
                string strkey =     (g_mode == GAMEMODE.GAME) ? "mb_game_finish_text" : "mb_super_finish_text";
                string text2 = string.Format(HUD.me.get_string(strkey), 
                                   M.print_time(disasm_time.get_val_f()), M.print_time(asm_time.get_val_f()), M.print_time(total_time.get_val_f()));
						
                // A score is computed only outside the loader. Loader runs show the times without
                // a score line.
                if (!is_loader()) {
                    // The coefficient is 1 minus the total time divided by 60 times C.MAX_TIME of
                    // the part count. For example, with a limit product of 600 and a total of 150,
                    // coef is 0.75. It is then raised to at least 0.1 by M.CLAMP_LO, so a run
                    // slower than the limit still scores 0.1 of C.MAX_SCORE. The int cast
                    // truncates the product.
                    float coef = 1 - total_time.get_val_f()/(60*C.MAX_TIME(total_parts.get_val()));
                    M.CLAMP_LO(ref coef, 0.1f); 
                    game_score = (int)(coef*C.MAX_SCORE);
                    text2 += "\n "+String.Format(HUD.me.get_string("mb_your_score"), M.print_number(game_score));
                }

                HUD.me.message_box(game_name, text2, new string[]{"b_close"});
                break;

            case GAMEMODE.ASSEMBLY: 
                if (tutorial_stage() == 2) {
                    HUD.me.message_box(tutorial_title, "mb_tutorial_assembly2", new string[]{"b_continue"}, 0, -1);
                } else if (is_loader()) {
                    HUD.me.message_box("l_assembly", "mb_asm_finish_text1", new string[]{"b_back"});
                } else {
                    HUD.me.message_box("l_assembly", "mb_asm_finish_text2", 
                        new string[]{"b_disassemblly", "b_restart", "b_main_menu"}, 0, 2);
                }
                break;

            case GAMEMODE.FIELD_STRIP:
                if (tutorial_stage() == 0) {
                    HUD.me.message_box(tutorial_title, "mb_tutorial_field_strip3", new string[]{"b_continue"}, 0, -1); 
                } else {
                    // The single button reads Back inside the loader and Main Menu otherwise.
                    HUD.me.message_box("l_field_strip",  "mb_field_strip_finish", new string[]{is_loader() ? "b_back" : "b_main_menu"}, 0, -1);
                }
                break;

            default:
                Debug.LogError("Unsupported game model: "+g_mode);
                break;
            }
            break;
        
        case BasicGame.GAME_STATE.WND_NEW_VERSION:
            HUD.me.message_box("Gun Disassembly", "New version available. If you got this app from 3rd hands -- please go to http://gamestudio.example and get latest version.",
                               new string[]{"Go to gamestudio.example"});
            break;

        case BasicGame.GAME_STATE.WND_ERROR_CONNECT_CRITICAL:
            HUD.me.message_box("Gun Disassembly",
                               "This application requires network connection. If you got this app from 3rd hands -- please go to http://gamestudio.example and get latest version.",
                               new string[]{"Go to gamestudio.example"});
            break;

        case BasicGame.GAME_STATE.WND_ERROR_CONNECT:
            HUD.me.message_box("Gun Disassembly", "Connection error.", new string[]{"Close"});
            break;

        case BasicGame.GAME_STATE.RUNNING:
        case GAME_STATE.RUNNING_ASM: 
            // The play HUD is built once. If any element owned by C.OWNER_DISASM_HUD already
            // exists, for example when switching from RUNNING to RUNNING_ASM, the method returns
            // and the existing buttons are kept.
            if (HUD.me.find_first_by_owner(C.OWNER_DISASM_HUD) != null) {
                    return;
            }	 
			
            // y1 is the row height, and dy1 (22) is the step between rows. ystep is the top margin
            // and grows as rows are stacked.
            int		y1 = 20; 
            int		ystep = 3; 
            int 	dy1 = y1+2;
            hud_elem_t b_count = HUD.me.add_label(C.H.STR_MODE, 3, ystep, 50, 20, "l_mode", Color.white, GUI_FONT_ID.GF_BEBAS, C.OWNER_DISASM_HUD); 

            // The full name is filled once from model_name when null or empty, and keeps that
            // value for later calls.
            if (model_name_full == null || model_name_full == string.Empty) {
                model_name_full = M.uppercase_sentension(model_name);
            }
            HUD.me.add_label(C.H.STR_NAME, Screen.width/2, ystep, 0, 20,  " "+model_name_full+"  ", Color.white, GUI_FONT_ID.GF_BEBAS, C.OWNER_DISASM_HUD);

            hud_elem_t curr_parts_counter = null;
            switch (g_mode) {
            case GAMEMODE.GAME:
            case GAMEMODE.DEMO: 
            case GAMEMODE.FIELD_STRIP: 
            case GAMEMODE.DISASSEMBLY: 
            case GAMEMODE.ASSEMBLY:	
            case GAMEMODE.SUPER_GAME: 
                // The parts counter sits at the right edge (sw-173, width 180). ystep grows by dy1
                // (from 3 to 25), so the button column starts below the counter.
                curr_parts_counter = HUD.me.add_label(C.H.STR_PARTS, sw-170-3, ystep, 180, y1, "l_parts", Color.white, GUI_FONT_ID.GF_BEBAS, C.OWNER_DISASM_HUD);
                ystep += dy1;

                if (g_mode != GAMEMODE.DEMO) {
                    bool use_multi   = true;
                    bool use_back    = true;
                    // Every optional button starts enabled, except hints in super game. The
                    // loader's first-time checks below can switch some of them off.
                    bool use_hints	 = (g_mode != GAMEMODE.SUPER_GAME);
                    bool use_labels	 = true;
                    bool use_focus   = true;						

                    if (is_loader()) {
                        // On a first field strip in the loader, all five optional buttons are
                        // removed and automatic hints are switched on instead.
                        if (g_mode == GAMEMODE.FIELD_STRIP && !Loader.me.curr_info().have_ach(C.ACH_13_FIELD_STRIP)) {		//disable disassembly for first field strip
                            use_hints =		use_back =	use_multi =	use_labels = use_focus = false;
                            M.SET_FLAG(ref state_flags, C.DISASM_STATE_AUTOHINT, true);		//auto hints
                        }

                        if (g_mode == GAMEMODE.DISASSEMBLY && !Loader.me.curr_info().have_ach(C.ACH_0_DISASM)) {	//disable some buttons for first disassembly
                            use_multi = use_back = false; 
                            M.SET_FLAG(ref state_flags, C.GAME_STATE_ONEPART, true);		//draw wireframe
                        }
                    }
						
                    // The column hangs from the right edge (sw-3) and grows down by dy1. Buttons
                    // appear in the order of the add calls that follow, until end_btn_column.
                    HUD.me.begin_btn_column(sw-3, ystep, y1, dy1, 1, C.OWNER_DISASM_HUD);
                    HUD.me.add_btn_to_column(C.H.BTN_PAUSE, 	"b_pause", 			   HUD.HUDF_FONT_DECO);
                    if (use_hints) {				HUD.me.add_btn_to_column(C.H.BTN_HINT, 		 "b_hint",       HUD.HUDF_FONT_DECO); }
                    // The Casual button appears only in disassembly when has_chains() is true.
                    // Multihint appears only outside scored games and only when use_multi survived
                    // the loader checks.
                    if (g_mode != GAMEMODE.GAME && g_mode != GAMEMODE.SUPER_GAME) { 	//can't xray in game mode
                        if (g_mode == GAMEMODE.DISASSEMBLY) {
                            if (has_chains()) {		HUD.me.add_btn_to_column(C.H.BTN_CASUAL, 	 "b_casual",         HUD.HUDF_FONT_DECO); }
                        }
                        if (use_multi) { 			HUD.me.add_btn_to_column(C.H.BTN_MULTIHINT,  "b_multihint",      HUD.HUDF_FONT_DECO); }
                    }
                    if (use_focus) {				HUD.me.add_btn_to_column(C.H.BTN_FOCUS,	 	 "b_focus",    		   HUD.HUDF_FONT_DECO); }
                    if (g_mode != GAMEMODE.GAME && g_mode != GAMEMODE.SUPER_GAME) { 	//can't xray in game mode
                        HUD.me.add_btn_to_column(C.H.BTN_XRAY,	 	  "b_xray",       HUD.HUDF_FONT_DECO); 	
                        HUD.me.add_btn_to_column(C.H.BTN_BACK,	 	  "b_revert",     HUD.HUDF_FONT_DECO);
                        if (use_back) {			HUD.me.add_btn_to_column(C.H.BTN_DEPENDSON, 	 "b_levelup",         HUD.HUDF_FONT_DECO); }
                    }
                    if (use_labels) {			 	 HUD.me.add_btn_to_column(C.H.BTN_LABELS,	 "b_labels",     HUD.HUDF_FONT_DECO); 	}
                    HUD.me.end_btn_column();

                    // This column starts near the bottom edge and takes a negative step, so Clear
                    // is placed lowest and Activate directly above it.
                    HUD.me.begin_btn_column(sw-3, sh-dy1-3, y1, -dy1, 1, C.OWNER_DISASM_HUD);
                    HUD.me.add_btn_to_column(C.H.BTN_CLEAR, 	"b_clear", 		   HUD.HUDF_FONT_DECO);  
                    HUD.me.add_btn_to_column(C.H.BTN_ACTIVATE, 	"b_activate",      HUD.HUDF_FONT_DECO);  
                    HUD.me.end_btn_column();
                } else {
                    // Demo gets a fixed four-button column with no loader checks and no bottom
                    // column.
                    HUD.me.begin_btn_column(sw-3, ystep, y1, dy1, 1, C.OWNER_DISASM_HUD);
                    HUD.me.add_btn_to_column(C.H.BTN_PAUSE, 	"b_pause", 			   HUD.HUDF_FONT_DECO);
                    HUD.me.add_btn_to_column(C.H.BTN_MULTIHINT, "b_multihint",         HUD.HUDF_FONT_DECO);
                    HUD.me.add_btn_to_column(C.H.BTN_XRAY,	 	"b_xray",              HUD.HUDF_FONT_DECO); 	
                    HUD.me.add_btn_to_column(C.H.BTN_LABELS,	 "b_labels",          HUD.HUDF_FONT_DECO);
                    HUD.me.end_btn_column();
                }
					
                // The alias label spans the full width at the bottom. It is owned by MARK_RELOAD
                // rather than C.OWNER_DISASM_HUD, so the existence check above does not see it.
                HUD.me.add_label(C.H.STR_ALIAS, 0, sh-dy1, sw, y1, "l_alias", Color.white, GUI_FONT_ID.GF_BEBAS, MARK_RELOAD);
                configure_hud_elems(true);
                break;

            case GAMEMODE.OPERATE: 
                if (is_gun()) { 
                    // In operate mode only guns get a counter, here for bullets. For other models
                    // curr_parts_counter stays null, which also skips the screenshot button below.
                    curr_parts_counter = HUD.me.add_label(C.H.STR_BULLETS, sw-170-3, ystep, 180, y1, "l_bullets", Color.white, GUI_FONT_ID.GF_BEBAS, C.OWNER_DISASM_HUD);
                    ystep += dy1;
                }

                HUD.me.begin_btn_column(sw-3, ystep, y1, dy1, 1, C.OWNER_DISASM_HUD);
                HUD.me.add_btn_to_column(C.H.BTN_PAUSE, 	"b_pause", 			   	HUD.HUDF_FONT_DECO);				
                HUD.me.add_btn_to_column(C.H.BTN_FOCUS,	 "b_focus",    		   	HUD.HUDF_FONT_DECO); 	
                HUD.me.add_btn_to_column(C.H.BTN_ROTATE, "b_rotate", 			   	HUD.HUDF_FONT_DECO);
			
			    HUD.me.add_btn_to_column(C.H.BTN_SLOW, 	"b_slow", 			   	HUD.HUDF_FONT_DECO);				
                HUD.me.add_btn_to_column(C.H.BTN_XRAY4,	 "b_xray",           		HUD.HUDF_FONT_DECO); 	
                HUD.me.add_btn_to_column(C.H.BTN_HOTPARTS,  "b_hotparts",      		HUD.HUDF_FONT_DECO);

                // The cutaway button is added only when the model has cutaway parts.
                if (num_cut_away > 0) {
                    HUD.me.add_btn_to_column(C.H.BTN_CUTAWAY, 	"b_cutaway",    		HUD.HUDF_FONT_DECO); 
                } 
                HUD.me.end_btn_column();			

                if (is_gun()) { 
                    HUD.me.begin_btn_column(sw-3, sh-dy1-3, y1, -dy1, 1, C.OWNER_DISASM_HUD);
                    HUD.me.add_btn_to_column(C.H.BTN_FIRE, "b_fire", HUD.HUDF_FONT_DECO | (1u << 28)); 
						
                    // Reload is omitted when the minigun flag is set. Non-revolvers get Unload
                    // only with a valid slide animation; revolvers instead get Shuffle and Cocking
                    // unless their GF2 flags exclude them.
                    if ((seq.info_flags & C.GF_MINIGUN) == 0) {
                        HUD.me.add_btn_to_column(C.H.BTN_RELOAD, "b_reload", HUD.HUDF_FONT_DECO); 
                    }
						
                    if (!seq.is_revolver()) {
                        if (seq.slide_anim != null && seq.slide_anim.is_valid()) {
                            HUD.me.add_btn_to_column(C.H.BTN_UNLOAD, "b_unload", HUD.HUDF_FONT_DECO); 	
                        }
                    } else { 
                        if ((seq.info_flags2 & C.GF2_REV_NO_SHUFFLE) == 0) {
                            HUD.me.add_btn_to_column(C.H.BTN_SHUFFLE, "b_shuffle", HUD.HUDF_FONT_DECO); 
                        }
						
                        if ((seq.info_flags2 & C.GF2_REV_NO_COCKING) == 0) {
                            HUD.me.add_btn_to_column(C.H.BTN_COCKING, "b_cocking", HUD.HUDF_FONT_DECO); 
                        }
                    }
                    HUD.me.end_btn_column();
                } 
				
                // This column starts near the bottom-left corner, grows upward, and takes -1 as
                // its direction argument instead of 1.
                HUD.me.begin_btn_column(3, sh-dy1-3, y1, -dy1, -1, C.OWNER_DISASM_HUD);
                if ((seq.info_flags & C.GF_OP_MAGS) != 0) {
                    HUD.me.add_btn_to_column(C.H.BTN_MAGAZINE, curr_magazine_name(), HUD.HUDF_FONT_DECO); 
                }
                // Index i is used in both g_custom_flaggs and seq.custom_anims, so the two arrays
                // must line up by position. An entry is skipped when it has no button, when it is
                // the auto-fire switch on an auto-only gun, or when the model has no animation for
                // it.
                for (int i=0; i<C.me.g_custom_flaggs.Length; i++) {
                    custom_flag_t f = C.me.g_custom_flaggs[i]; 
                    if (f.btn_id == C.H.NONE) {		//may happen if custom_flag was cleared later
                        continue; 
                    }
                    if (f.btn_id == C.H.BTN_OP_AUTO && (seq.info_flags & C.INFO_FLAG_AUTO_ONLY) != 0) {
                        continue;
                    }
                    anim_t a = seq.custom_anims[i];
                    if (a == null) {
                        continue;
                    }
                    // The resolved title is written back into the animation, so later HUD builds
                    // reuse it. The auto-fire button is relabelled "Fire:Single" only for display,
                    // and the cached title keeps its original value.
                    string btn_title = (a.btn_title != null) ? a.btn_title :  C.me.g_custom_anim_names[i];
                    a.btn_title = btn_title;
                    if (f.btn_id == C.H.BTN_OP_AUTO) {
                        btn_title = "Fire:Single";
                    }
                    string btn_title2 = HUD.me.get_string(btn_title);
                    HUD.me.add_btn_to_column(f.btn_id, M.uppercase_sentension(btn_title2), HUD.HUDF_FONT_DECO); 
                }
                // The result of end_btn_column for the custom column is kept in custom_buttons.
                custom_buttons = HUD.me.end_btn_column();
                configure_hud_elems(true);
                break;
            }

            // The screenshot mini-button is offset (+2, +1) from the counter's corner. It needs a
            // counter, a loader and a non-empty client id, and it is owned by C.OWNER_COMMON
            // rather than the HUD owner.
            if (curr_parts_counter != null
            && Loader.me != null
            && Loader.me.get_client() != string.Empty) {
                hud_elem_t screenshot_img = HUD.me.add_image2(C.H.SCREENSHOT, (int)curr_parts_counter.r.x+2, (int)curr_parts_counter.r.y+1, Loader.me.mini_btns_arr, 8, HUD.HUDF_ACT_AS_BUTTON, C.OWNER_COMMON);
                screenshot_img.cv_color = Loader.me.cv_mini_color;
                screenshot_img.cv_color_hover = Loader.me.cv_hover_color;
            }

            // mark_sniper_green runs after the sniper image is added.
            if (g_mode == GAMEMODE.GAME && Loader.me != null) {	// the sniper mark's picture is the loader's
                HUD.me.add_image2(C.H.SNIPER, 0,  0, Loader.me.misc_img_arr, 1, HUD.HUDF_ACT_AS_BUTTON, C.OWNER_COMMON);
                mark_sniper_green(); 
            }
            break; 	//end "running"


            // hi-scores screen
        case BasicGame.GAME_STATE.WND_LOADING_HISCORES:
            HUD.me.show_splash("Downloading high-scores table.\n Please wait..", string.Empty);
            break;

        case BasicGame.GAME_STATE.WND_POSTING_HISCORE:
            HUD.me.show_splash("      Sending score.      \n Please wait..", string.Empty);
            break;

        case BasicGame.GAME_STATE.WND_HI_SCORES: 
            int hs_w = 480;
            int hs_h = 20;
            // The 480-wide list is centred horizontally. For example, on a 1280-wide screen hs_x
            // is 400 and the buttons sit at x2 = 885.
            int hs_x = (sw-hs_w)/2;		//Screen center
            int x2 = hs_x+hs_w+5;
            int y = 3;
            int fullbtn_h = 90;
            int dy = hs_h+2;

            HUD.me.delete_by_owner(C.OWNER_DISASM_SCORES);	// a refreshed or filtered list replaces the shown one
            HUD.me.add_custom_list(C.H.LIST_HISCORES, hs_x, 0, hs_w, sh, new hiscores_list_handler_t(), 0, C.OWNER_DISASM_SCORES);
            HUD.me.add_button(C.H.BTN_CLOSE_HISCORES,   x2, y, fullbtn_h, hs_h, "Close", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y += dy; HUD.me.add_button(C.H.BTN_REFRESH_HISCORES,   x2, y, fullbtn_h, hs_h, "Refresh", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
				
            // The lower buttons stack upward from the bottom in steps of 22: Day at sh-22, Week
            // sh-44, Month sh-66 and All Time sh-88. A double step leaves a gap, so Android is at
            // sh-132 and All Platforms ends at sh-264.
            y = sh; y-= dy; HUD.me.add_button(C.H.BTN_HISCORE_DAY,   x2, y, fullbtn_h, hs_h, "Day", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_WEEK,   x2, y, fullbtn_h, hs_h, "Week", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_MONTH,   x2, y, fullbtn_h, hs_h, "Month", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_ALL_TIME, x2, y, fullbtn_h, hs_h, "All Time", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);

             // checkbox filters need to be drawn above the buttons so that buttons can add messages in the right order
            y-= dy; y-= dy; HUD.me.add_button(C.H.BTN_HISCORE_ANDROID,   x2, y, fullbtn_h, hs_h, "Android", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_IPAD,   x2, y, fullbtn_h, hs_h, "iPad", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_IPHONE,   x2, y, fullbtn_h, hs_h, "iPhone", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_MAC,   x2, y, fullbtn_h, hs_h, "Mac", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_PC, x2, y, fullbtn_h, hs_h, "PC", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_UNITY, x2, y, fullbtn_h, hs_h, "Unity", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            y-= dy;         HUD.me.add_button(C.H.BTN_HISCORE_ALL_PLATF, x2, y, fullbtn_h, hs_h, "All Platforms", HUD.HUDF_FONT_DECO, C.OWNER_DISASM_SCORES);
            // Unlike the running HUD, this passes false to configure_hud_elems.
            configure_hud_elems(false);
            break;

        case BasicGame.GAME_STATE.WND_CONFIRM_HINT:
            HUD.me.message_box("mb_hint_title", "mb_hint_text", 
                new string[]{"b_yes", "b_no"}, -1, 1);
            break;

        case BasicGame.GAME_STATE.WND_TUTORIAL2:
            // The tutorial is not shown directly. A SHOW_TUTORIAL event is queued with 0.75 as its
            // first argument, and HUD input is switched off here; nothing in this method turns it
            // back on.
            add_game_event(0.75f, C.CODE.SHOW_TUTORIAL, null, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
            HUD.me.input_enabled = false;
            break;
        }
    }


    /// <summary>
    /// GS is assigned before show_wnd, so the window code and its handlers see the new state. The
    /// method always returns true.
    /// </summary>
    public bool	set_gamestate(GAME_STATE state) {
        GS = state;
        show_wnd(state);
        return true;
    }

    /// <summary>
    /// Returns false when the animation is missing or invalid, and also for every array animation,
    /// whose branch only lays out choice icons beside the animation's button. Returns true only
    /// after a simple animation has been played.
    /// </summary>
    private bool toggle_custom(uint custom_flag, int anim_index, int current_arr) {
        anim_t a = seq.custom_anims[anim_index];
        if (a == null || !a.is_valid()) {
            return false;

        }
        HUD.me.play_btn_sound();

        if ((a.flags & C.ANIM_F_ARRAY) != 0) {			//shuffling lever -- display states "in a column"
            custom_flag_t f = C.me.custom_flag_by_save_flag(custom_flag);
            M.assert(f != null);
            // Choosing the array that is already current returns at once, without adding its icons
            // again.
            if (anim_index == current_arr) {
                return false;
            }
            hud_elem_t btn = HUD.me.find_elem(f.btn_id);
            M.assert(btn != null);
            g_current_arr = anim_index;
            // Multi-select arrays start at icon 1 and use BTN_OP_ARR_2 for it, so the button id
            // matches the icon index. Single-choice arrays start at icon 0 with BTN_OP_ARR_1.
            int  starting_pos = (((a.flags & C.ANIM_F_MULTI_ARRAY) != 0) ? 1 : 0);		//for cocking revolvers icon #0 is 6:00
            C.H icon_btn_id = C.H.BTN_OP_ARR_1;
            if ((a.flags & C.ANIM_F_MULTI_ARRAY) != 0) {
                icon_btn_id++;	//cock only have 2 buttons C.H.BTN_OP_ARR_1 and C.H.BTN_OP_ARR_2
            }
            
            // For a single-choice array with num_icons 4, the count becomes 3: j runs from 0 to 2,
            // and y starts two rows above the button so the last icon lines up with it. For a
            // multi-select array with 3 icons, j runs 1 to 2 and y starts one row up.
            g_num_arr_icons = a.num_icons();
            if ((a.flags & C.ANIM_F_MULTI_ARRAY) == 0) {
                g_num_arr_icons--;	//shuffling lever -- display states "in a column", make #1 on top, and #0 at the bottom
            }

            int iw = (int)btn.r.width;
            int ih = (int)btn.r.height;
            int dy = ih+2;
            int x = (int)(btn.r.x+btn.r.width+2);
            int y = (int)btn.r.y-((g_num_arr_icons-starting_pos-1)*dy);
            for (int j=starting_pos; j<g_num_arr_icons; j++) {
                Color c = Color.white;
                if ((a.flags & C.ANIM_F_MULTI_ARRAY) == 0) {
                    // In a single-choice array, an icon is green when the mask equals 1<<j, or
                    // when the mask is 0 and j is 0. In a multi-select array, any set bit j makes
                    // icon j green.
                    if ((custom_array_flags[g_current_arr] == 0 && j == 0) || custom_array_flags[g_current_arr] == (1<<j)) {
                        c = Color.green;
                    }
                } else {
                    if ((custom_array_flags[g_current_arr] & (1 << j)) != 0) {
                        c = Color.green;
                    }
                }
                string label = a.get_arr_label(j, icon_btn_id);
                HUD.me.add_button(icon_btn_id, x, y, iw, ih, label, HUD.HUDF_FONT_DECO, C.OWNER_DISASM_HUD);
                HUD.me.set_elem_color(icon_btn_id, c);
                icon_btn_id++;
                y += dy;
            }
            return false;
        }

        //simple anim
        bool toggle = ((flags & custom_flag) != 0);
        if (custom_flag == C.DISASM_CUSTOM_BARREL || custom_flag == C.GAME_FLAG_CUSTOM_22 || (a.flags & C.ANIM_F_ALWAYS_FORWARD) != 0) {
            toggle = false;	
        }
        play_operate_anim(a, C.CODE.UNDEFINED, toggle); 
        // The flag is flipped only for animations that keep a state, so stateless ones can be
        // played again in the same direction.
        if ((a.flags & C.ANIM_F_NO_STATE) == 0) {
            M.TOGGLE_FLAG(ref flags, custom_flag);
        }
	
        // Animations with marks record the first mark and then rerun check_marks.
        if (a.arr_marks != null) {
            a.arr_marks[0] = 1; 
            check_marks(); 
        }
        return true;
    }

    /// <summary>
    /// Posts a score as a form. The MD5 hash covers a concatenation of the fields in a fixed order
    /// plus privateKey, and the same values are sent as separate fields, so changing either the
    /// order or a field changes the hash.
    /// </summary>
    public void post_hiscore(int score, float total_time, int num_hints, int num_misses = 1) {

        string gameName = "GunDisasm";		///<  must match inventory.name on server
        string privateKey = "YOUR_HISCORE_PRIVATE_KEY";
        string deviceId = M.get_device_id();

        // usr_date is the number of seconds from the reference day below to DateTime.Today.
        // Because both are midnights, it is a whole multiple of 86400 and changes once per day.
        DateTime today = DateTime.Today;
        DateTime jan2001 = new DateTime(2001, 1, 1); 
        TimeSpan since2001 = today - jan2001;
        string usr_date = since2001.TotalSeconds.ToString();
        string usr_time = total_time.ToString();

        // Numbers are appended using their default string form, the same form the fields below
        // receive.
        string queryString = model_name + g_player_name + score + usr_date + deviceId + num_hints + num_misses + usr_time + privateKey;
        string toBeHashed = M.GetMd5Hash(queryString);

        WWWForm form = new WWWForm();

        form.AddField("cc_gamename",     gameName);
        form.AddField("cc_altcategory",  model_name);
        form.AddField("cc_playername",   g_player_name);
        form.AddField("cc_score", 		 score);
        form.AddField("cc_hash", 		 toBeHashed); 

        form.AddField("usr_date",	 	 usr_date); 
        form.AddField("usr_device_id",	 deviceId); 
        form.AddField("usr_glyphs",		 num_hints);
        form.AddField("usr_level",		 num_misses);
        form.AddField("usr_time",	 	 usr_time);
        form.AddField("testt",			 "1");		//T - test, when "1" - request is really substantiated  
                
        // The reply is asynchronous and reaches notifier under C.CODE.ASYNC_POST_SCORE.
        async_downloader_t.me.add_query(notifier, "http://www.gamestudio.example/ultimate/adm/hiscore-post.php", C.CODE.ASYNC_POST_SCORE, form, null);
    }
    
    /// <summary>
    /// Shows the loading splash first, then requests up to 100 rows for this model, filtered by
    /// g_hiscore_range and g_hiscore_platf. The reply arrives under C.CODE.ASYNC_GET_SCORES.
    /// </summary>
    public void start_downloading_hiscores() {
        set_gamestate(GAME_STATE.WND_LOADING_HISCORES); 

        string url = "http://gamestudio.example/ultimate/adm/hiscore-request-u.php?"+"gamename="+"GunDisasm"+"&"+   ///  must match inventory.name on server
                  "category="+model_name+
                    "&limit="+100+
                    "&range="+g_hiscore_range+
                    "&"+"platform="+g_hiscore_platf;
        async_downloader_t.me.add_query(notifier, url, C.CODE.ASYNC_GET_SCORES, null, null);
    }

    /// <summary>
    /// Scans all magazines for their smallest and largest capacity and for the first one whose name
    /// contains "_trans" after position 0. Mixed capacities give a key built from
    /// seq.get_max_bullets(), such as "Magazine 30". Otherwise a transparent magazine gives the
    /// Trans key only while it is the current one. With no magazines at all, min stays 999 above
    /// max 0, so plain "Magazine" is returned.
    /// </summary>
    public string curr_magazine_name() {
        int min_bullets = 999;
        int max_bullets = 0;
        bool trans_mag = false;
        bool curr_mag_is_trans = false; 
        for (int i=0; i<seq.num_magazines(); i++) { 
            if (!trans_mag && seq.info_mags[i].mag_name.IndexOf("_trans") > 0) {
                trans_mag = true; 
                curr_mag_is_trans = (custom_mag_index == i);
            }
            M.set_max(ref max_bullets,  seq.info_mags[i].capacity);
            M.set_min(ref min_bullets, seq.info_mags[i].capacity);
        }

        if (min_bullets < max_bullets) {
            return HUD.me.get_string("Magazine "+seq.get_max_bullets());
        } else if (trans_mag) {
            return HUD.me.get_string(curr_mag_is_trans ? "Magazine Trans" : "Magazine");
        } else {
            return HUD.me.get_string("Magazine");
        }
    }

    /// <summary>
    /// Returns the bit position when exactly one of the low 22 bits is set. For example, 8 gives 3,
    /// while 0 or a multi-bit value such as 12 gives -1.
    /// </summary>
    private int anim_index_by_flag(uint n) {
        if (n == 0) {
            return -1; 
        }
        for (int i=0; i<22; i++) {
            if (n == (1 << i)) {
                return i; 
            }
        }
        return -1;
    }

    /// <summary>
    /// Plays the selected state of the array saved in saved_arr by opening it only partway. Index 0
    /// needs no animation and just clears saved_arr. The invalid-range and no-single-bit paths log
    /// and return with saved_arr unchanged.
    /// </summary>
    private void start_array_install_anim() {
        if (M.OUTSIDE(saved_arr, 0, 22)) {
            Debug.Log("  invalud saved_arr: "+saved_arr);
            return;
        }
        int n = anim_index_by_flag(custom_array_flags[saved_arr]);
        if (n < 0 ) {
            Debug.Log("  arr_index<0");
            return;
        }

        if (n == 0) {		//we don't need to animate index #0
            saved_arr = -1;
            return;
        }
					
        //just partially open lever to point to n-th state
        anim_t source = seq.custom_anims[saved_arr];
        // The source's play count is raised even though only the temporary copy is played.
        source.times_played++; 						
        g_tmp_anim.copy_from(source);

        g_tmp_anim.first = source.arr_first[n];		//set new start frame 
        g_tmp_anim.last = source.arr_last[n];

        // The end frame is moved to the midpoint of the state's span with integer division. For
        // example, first 10 and last 30 give last 20.
        g_tmp_anim.last = g_tmp_anim.first + (g_tmp_anim.last - g_tmp_anim.first)/2;		//set new end frame

        // The code passed to play_operate_anim is the state index plus one, so state 3 is sent as
        // 4.
        int code = (n+1); 
			
        play_operate_anim(g_tmp_anim, C.CODE.UNDEFINED, false, null, code);
        saved_arr = -1; 
    }

}

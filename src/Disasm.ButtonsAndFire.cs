/*
 * Turns HUD button presses into game actions and runs the weapon operations they trigger: firing,
 * reloading, cocking, unloading, shuffling, fire-mode changes and accessory arrays. handle_hud_btn
 * filters each event, then dispatches on the button id; most operations that start an animation
 * are refused while frame_anims is non-empty. Firing passes through do_fire, which flushes pending
 * frame anims, spends a round or turns the cylinder, and plays the clip chosen by get_fire_anim.
 * Completed operations call set_mark, which redraws the task list through configure_marks and lets
 * check_marks set all_marks_done to 1 once every task is met.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Disasm : BasicGame
{
	//---------------------------------------------------
	public bool handle_arr_btn(C.H id, int current_arr)
	{
		// Returns false only when an exclusive array's chosen element is already installed; every
		// other path plays or notifies and returns true.
		HUD.me.play_btn_sound();
		anim_t anim = seq.custom_anims[current_arr];
		anim.times_played++;
		// elem_index is the button's offset from BTN_OP_ARR_1, so BTN_OP_ARR_3 gives 2; it indexes
		// arr_marks, arr_first and arr_last and selects bit elem_index in custom_array_flags.
		int elem_index = (int)id - (int)C.H.BTN_OP_ARR_1;
		if (null != anim.arr_marks)
		{
			anim.arr_marks[elem_index] = 1;
			check_marks();
		}
		// g_tmp_anim is a shared scratch anim: it takes a copy of the array anim and then has its
		// frame range narrowed to the chosen element's span.
		g_tmp_anim.copy_from(anim);
		g_tmp_anim.first = anim.arr_first[elem_index];
		g_tmp_anim.last  = anim.arr_last[elem_index];
		C.CODE code = C.CODE.UNDEFINED;
		// The element number passed on to play_operate_anim is 1-based.
		int seq_index = elem_index + 1;
		uint base_save_flag = C.me.g_custom_flaggs[current_arr].save_flag;
	
		// Flag bookkeeping runs only for arrays M.INSIDE accepts in 0..22; any other array just
		// plays the element's full frame span.
		if (M.INSIDE(current_arr, 0, 22))
		{
			// One bit per element, e.g. element 2 gives 4.
			uint new_flag = 1u<<elem_index;
			// Without ANIM_F_MULTI_ARRAY the array is exclusive, so exactly one element is installed at a
			// time; with it each element toggles on its own.
			if (0 == (anim.flags &  C.ANIM_F_MULTI_ARRAY))
			{
				if (custom_array_flags[current_arr] == new_flag)
				{
					Debug.Log("item installed - do nothing");
					return false;
				}
				// If another element is installed, the second half of that element's range is
				// played as its removal, and saved_arr records the array for the
				// ARRAY_UNINSTALL_FINISHED handling.
				int prev_index = anim_index_by_flag(custom_array_flags[current_arr]);
				if (prev_index >= 0)
				{
					g_tmp_anim.first = anim.arr_first[prev_index];
					g_tmp_anim.last  = anim.arr_last[prev_index];
					// Keeps the second half: first 100 and last 140 become first 120, so frames
					// 120..140 play.
					g_tmp_anim.first = g_tmp_anim.first + (g_tmp_anim.last - g_tmp_anim.first)/2;
					code = C.CODE.ARRAY_UNINSTALL_FINISHED;
					saved_arr = current_arr;
				}
				else
				{
					// Nothing was installed, so the first half of the new element plays: first
					// 100, last 140 gives last 120.
					g_tmp_anim.last  = g_tmp_anim.first + (g_tmp_anim.last - g_tmp_anim.first)/2;
				}
				custom_array_flags[current_arr] = new_flag;
				// Label indices skip 1: element 0 uses label 0, element 1 uses 2, element 2 uses
				// 3.
				int lab_index = elem_index;
				if (lab_index > 0)
					++lab_index;
				string label = anim.get_arr_label(lab_index, id);
				HUD.me.set_elem_label(id, label);

				// The array's save flag is set only when an element other than element 0 (flag
				// value 1) is installed.
				M.SET_FLAG(ref flags, base_save_flag, (custom_array_flags[current_arr] > 1));
			}
			else
			{
				// Forward anims play the first half when the element's bit turns on and the second
				// half when it turns off; backward anims keep the full span.
				M.TOGGLE_FLAG(ref custom_array_flags[current_arr], new_flag);
				if ((anim.flags&C.ANIM_FLAG_BACKWARD) == 0)
				{
					if ((custom_array_flags[current_arr] & new_flag) != 0)
					{
						g_tmp_anim.last  = g_tmp_anim.first + (g_tmp_anim.last - g_tmp_anim.first)/2;
					}
					else
					{
						g_tmp_anim.first = g_tmp_anim.first + (g_tmp_anim.last - g_tmp_anim.first)/2;
					}
				}
				// Here the save flag stays set while any element is on.
				M.SET_FLAG(ref flags, base_save_flag, (custom_array_flags[current_arr] != 0));
			}
		}
		g_current_arr = -1;
		hide_arr_btns();
		// An empty frame range has nothing to play; if an uninstall code was set,
		// FRAMEANIM_FINISHED is sent at once so its completion handling still runs.
		if (g_tmp_anim.first != g_tmp_anim.last)
		{
			play_operate_anim(g_tmp_anim, code, false, null, seq_index);
		}
		else if (C.CODE.UNDEFINED != code)
		{
			notify(NOTIFY_MESSAGE.FRAMEANIM_FINISHED	, code, null, 0, null);
		}
	
		return true;
	}
	//---------------------------------------------------
	void compute_bound_sphere(GameObject obj, ref BoundSphere bs)
	{
		// Grows bs with the world-space bounds corners of each visible, enabled SuperMesh renderer
		// in the subtree; objects without a SuperMesh still pass the walk on to their children.
		SuperMesh sm = obj.GetComponent<SuperMesh>();
		if (null != sm)
		{
			if (obj.name == "_root_assembly")
				Debug.Log(obj.name);
			// Returning here also skips the children, so a detached or hidden subtree adds
			// nothing.
			if (sm.test_sm_flag(C.SF_SUBTREE_DETACHED))
				return;
			if (!sm.is_visible(true))
				return;
			if (sm.renderer.enabled)
			{
				bs.AddPoint(sm.renderer.bounds.min);
				bs.AddPoint(sm.renderer.bounds.max);
			}
		}
		foreach(Transform t in obj.transform)
		{
			compute_bound_sphere(t.gameObject, ref bs);
		}
	}
	//---------------------------------------------------
	public void focus_model(float t, float[] af = null)
	{
		// The sphere is enlarged by 25% and raised to at least seq.focus_range_limits[0]: a radius
		// of 2 becomes 2.5, or the limit if that is larger; t and af go to animate_focus
		// unchanged.
		BoundSphere bs = new BoundSphere();

		compute_bound_sphere(gameObject, ref bs);
		bs.CalculateCenter();
		bs.radius *= 1.25f;
		M.CLAMP_LO(ref bs.radius, seq.focus_range_limits[0]);

		CameraController.me.ivy_scene.animate_focus(bs.center, bs.radius, t, af);
	}
	//---------------------------------------------------
	public void handle_hud_btn(C.H id, BTN_EVENT ev, bool is_pick=false)
	{
		// Only UP events are handled, except for BTN_FIRE, which also receives its other events.
		if (BTN_EVENT.UP != ev && C.H.BTN_FIRE != id)
		{
			return;
		}
		if (!HUD.me.is_enabled(id))
			return;
		
		// While a mesh animation runs, only the two x-ray buttons and pause get through.
		if (null != curr_animated_mesh && id != C.H.BTN_XRAY && id != C.H.BTN_XRAY4 && id != C.H.BTN_PAUSE)
		{
			return;
		}
		// A blocked HUD or a pending UNLOAD event leaves only the x-ray buttons working.
		if ((flags & C.GAME_FLAG_BLOCK_HUD) != 0 || has_game_event(C.CODE.UNLOAD))
		{
			if (id != C.H.BTN_XRAY && id != C.H.BTN_XRAY4)
				return;
		}

		// reload array pseudomenu if any button selected
		bool reload_arr = true;
		// The array index is read first and passed to handle_arr_btn and toggle_custom; any open
		// pseudomenu is hidden whatever button was pressed.
		int current_arr = g_current_arr;
		if (g_current_arr >= 0)
		{
			hide_arr_btns();
		}

		switch (id)
		{
		case C.H.BTN_OP_ARR_1:
		case C.H.BTN_OP_ARR_2:
		case C.H.BTN_OP_ARR_3:
		case C.H.BTN_OP_ARR_4:
		case C.H.BTN_OP_ARR_5:
		case C.H.BTN_OP_ARR_6:
		case C.H.BTN_OP_ARR_7:
		case C.H.BTN_OP_ARR_8:
			{
				handle_arr_btn(id, current_arr);
			}
			break;
		
		case C.H.BTN_CLOSE_HISCORES:
			HUD.me.clear();
			set_gamestate(GAME_STATE.WND_STARTING_MENU);
			break;

		case C.H.BTN_REFRESH_HISCORES:
			start_downloading_hiscores();
			break;
		
		// Each range or platform button changes only its own filter and restarts the download; the
		// other filter keeps its value.
		case C.H.BTN_HISCORE_ALL_TIME:
			g_hiscore_range = C.HISCORE_RANGE.ALL_TIME;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_MONTH:
			g_hiscore_range = C.HISCORE_RANGE.MONTH;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_WEEK:
			g_hiscore_range = C.HISCORE_RANGE.WEEK;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_DAY:
			g_hiscore_range = C.HISCORE_RANGE.DAY;
			start_downloading_hiscores();
			break;

		case C.H.BTN_HISCORE_ALL_PLATF:
			g_hiscore_platf = C.HISCORE_PLATFORM.ALL;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_UNITY:
			g_hiscore_platf = C.HISCORE_PLATFORM.UNITY;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_PC:
			g_hiscore_platf = C.HISCORE_PLATFORM.PC;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_MAC:
			g_hiscore_platf = C.HISCORE_PLATFORM.MAC;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_IPHONE:
			g_hiscore_platf = C.HISCORE_PLATFORM.IPHONE;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_IPAD:
			g_hiscore_platf = C.HISCORE_PLATFORM.IPAD;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_HISCORE_ANDROID:
			g_hiscore_platf = C.HISCORE_PLATFORM.ANDROID;
			start_downloading_hiscores();
			break;
		
		case C.H.BTN_PAUSE:
			// push_gamestate runs before switching windows so the in-game menu has a state to
			// return to.
			if(is_game_paused())
				break;
			HUD.me.play_btn_sound();
			push_gamestate();
			set_gamestate(GAME_STATE.WND_INGAME_MENU);
			break;

		case C.H.BTN_HINT:
			 activate_hint(true);
			break;

		case C.H.BTN_MULTIHINT:
			HUD.me.play_btn_sound();
			// The wireframe list is rebuilt right after the toggle so it follows the new one-part
			// setting.
			M.TOGGLE_FLAG(ref state_flags, C.GAME_STATE_ONEPART);
			build_wireframed_meshes_list();
			break;

		case C.H.BTN_CASUAL:
			HUD.me.play_btn_sound();
			casual_mode = !casual_mode;
			print_game_mode();
			break;

		case C.H.BTN_FOCUS:
			HUD.me.play_btn_sound();
			if (null == curr_mesh)
			{
				focus_model(0.5f);
			}
			else
			{
				focus_curr_mesh(false);
			}
			break;

		case C.H.BTN_XRAY:
			HUD.me.play_btn_sound();
			enable_xray((state_flags&C.GAME_STATE_XRAY)==0);
			break;

		case C.H.BTN_BACK:
			HUD.me.play_btn_sound();
			revert_action();
			break;

		case C.H.BTN_DEPENDSON:
			HUD.me.play_btn_sound();
			show_depends_on();
			break;

		case C.H.BTN_LABELS:
			HUD.me.play_btn_sound();
			M.TOGGLE_FLAG(ref flags2, C.GAMEMODE_ASSEMBLY_RENDER_AXES);
			break;

		case C.H.BTN_CLEAR:
			HUD.me.play_btn_sound();
			clear_mesh_selection(false);
			break;

		case C.H.BTN_ACTIVATE:
			HUD.me.play_btn_sound();
			if (null == curr_mesh)
				return;
			// In super game a failed activation check opens the failure window; other modes do
			// nothing unless can_activate_current is set.
			if (g_mode == GAMEMODE.SUPER_GAME)
			{
				if (MeshInfo.can_activate_mesh(curr_mesh, 0))
				{
					activate_detail();
				}
				else
				{
					push_gamestate();
					set_gamestate(GAME_STATE.WND_SUPER_GAME_FAILED);
				}
			}
			else
			{
				if (can_activate_current)
				{
					activate_detail();
				}
			}
			break;

		case C.H.BTN_FIRE:
			{
				// REPEAT is ignored; UP clears fire_pressed unless burst-extra mode is on, where
				// it stays set, so only other events go on to fire.
				if (BTN_EVENT.REPEAT == ev)
				break;
				if (ev == BTN_EVENT.UP)
				{
					if ((flags&C.GAME_FLAG_BURST_EXTRA) != 0)
						break;
					fire_pressed = false;
					break;
				}
				if (!is_automatic_fire() && (ev == BTN_EVENT.UP || ev == BTN_EVENT.REPEAT))
					break;
				// Firing is refused while any frame animation runs or can_fire says no.
				if (0 < frame_anims.Count)
				{
					break;
				}
				if (!can_fire())
				{
					break;
				}
				do_fire();
				// Automatic mode starts the held-fire state with one shot counted; burst-extra
				// mode also starts the extra anim under OWNER_BURST_EXTRA, which do_fire leaves
				// running.
				if (is_automatic_fire())
				{
					if ((flags&C.GAME_FLAG_BURST_EXTRA) != 0)
					{
						anim_t extra = seq.custom_anims[C.CUSTOM_ANIM_INDEX_BURST_EXTRA];
						if (null != extra && extra.is_valid())
						{
							play_operate_anim(extra, C.CODE.BURST_EXTRA_FINISHED, false, C.me.OWNER_BURST_EXTRA);
						}
					}
					fire_pressed = true;
					fire_delay = 0;
					burst_fires = 1;
				}
				// REV_452_45 weapons keep fire_pressed set even outside automatic mode.
				if ((seq.info_flags & C.INFO_FLAG_REV_452_45) != 0)
				{
					fire_pressed = true;
				}
			}
			break;
		
		case C.H.BTN_SHUFFLE:
			if (0 < frame_anims.Count)
			{
				break;
			}
			if (!can_shuffle())
			{
				break;
			}
			if ((flags2 & C.GAMEMODE_SHUFFLE) != 0)
			{
				break;
			}
			// The shuffle flag is set before the crane anim starts, so later presses while it is
			// set are ignored.
			flags2 |= C.GAMEMODE_SHUFFLE;
			play_operate_anim(seq.rev_crane_open, C.CODE.CRANE_OPEN_FINISHED);
			set_mark(ref mark_shuffle);
			break;
		
		case 	C.H.BTN_COCKING:
			if (0 < frame_anims.Count)
			{
				break;
			}
			if (!can_cock())
			{
				break;
			}
			if ((flags2 & C.GAMEMODE_COCKING2) != 0)
			{
				break;
			}
			start_cylinder_rotation();
			anim_t cock = seq.rev_sa_cocking;
			// With a full cylinder and a valid rev_sa_cocking0, that variant replaces the normal
			// cocking clip.
			if (num_bullets == seq.get_max_bullets() && seq.rev_sa_cocking0 != null && seq.rev_sa_cocking0.is_valid())
				cock = seq.rev_sa_cocking0;
			fire_fa = play_operate_anim(cock, C.CODE.COCKING_FINISHED);
			set_mark(ref mark_cock);
			break;

		case C.H.BTN_RELOAD:
			if (0 < frame_anims.Count)
			{
				break;
			}
			if (!can_reload())
			{
				break;
			}
			run_reload_anim();
			// Element 0 of the reload anim's marks stands for a plain reload; magazine swaps mark
			// 1 + custom_mag_index.
			if( null != seq.reload_anim )
				seq.reload_anim.arr_marks[0] = 1;
			set_mark(ref mark_reload);
			break;
		
		case C.H.BTN_UNLOAD:
			if (0 < frame_anims.Count)
			{
				break;
			}
			if (!can_slide())
			{
				break;
			}
			set_mark(ref mark_unload);
			// The round is removed before choosing the clip, and parity picks it: 5 rounds become
			// 4, which is even, so slide_2_anim (or anim2) plays; 0 selects the last-round clip.
			--num_bullets;
			print_bullets();
			anim_t anim;
			if (!is_automatic_fire())
			{
				if (num_bullets > 0)
				{
					anim = (num_bullets&1)!=0? seq.slide_anim : seq.slide_2_anim;
				}else{
					anim = seq.slide_last_anim;
				}
			}else{
				if (num_bullets > 0)
				{
					anim = (num_bullets&1)!=0? seq.slide_auto.anim1 : seq.slide_auto.anim2;
				}else{
					anim = seq.slide_auto.last_anim;
				}
			}
			fire_fa = play_operate_anim(anim, C.CODE.UNDEFINED);
			// FIRE16 lets run_reload_anim choose reload_empty_anim2; do_fire clears it.
			flags2 |= C.GAMEMODE_FIRE16;
			break;
		case C.H.BTN_ROTATE:
			HUD.me.play_btn_sound();
			M.TOGGLE_FLAG(ref state_flags, C.GAME_STATE_ROTATE);
			break;
		case C.H.BTN_SLOW:
			HUD.me.play_btn_sound();
			// Each press steps the speed: off, SLOW, SLOW2, SLOW3, then off again.
			if ((state_flags & C.GAME_STATE_SLOW) != 0)
			{
				state_flags &= ~C.GAME_STATE_SLOW;
				state_flags |=  C.GAME_STATE_SLOW2;
			}
			else if ((state_flags & C.GAME_STATE_SLOW2) != 0)
			{
				state_flags &= ~C.GAME_STATE_SLOW2;
				state_flags |=  C.GAME_STATE_SLOW3;
			}
			else if ((state_flags & C.GAME_STATE_SLOW3) != 0)
			{
				state_flags &= ~C.GAME_STATE_SLOW3;
			}
			else
				state_flags |= C.GAME_STATE_SLOW;
			print_slowdown_btn();
			enable_recoil();
			break;
		case C.H.BTN_XRAY4:
			HUD.me.play_btn_sound();
			if ((state_flags & C.GAME_STATE_XRAY) != 0)
			{
				// With x-ray on, each press raises the level; passing xray_max_level turns x-ray
				// off and resets to 0, so with max 3 the levels run 1, 2, 3, off.
				++xray_level;
				if (xray_level > xray_max_level)
				{
					enable_xray(false);
					xray_level = 0;
				}
				else
				{
					enable_xray(true);
				}
			}
			else
			{
				xray_level = 1;
				enable_xray(		true);
			}
			print_xray4_btn();
			break;
		case C.H.BTN_HOTPARTS:
			HUD.me.play_btn_sound();
			M.TOGGLE_FLAG(ref state_flags, C.GAME_STATE_COLOR);
			configure_hud_elems(false);
			bool ison1 = (state_flags & C.GAME_STATE_COLOR) != 0;
			// Only meshes with an action get the hot-parts flag.
			foreach(SuperMesh sm in gcic_SuperMeshes)
			{
				if (null == sm.action)
					continue;
				sm.set_sm_flag(C.SF_HOTPARTS, ison1);
			}
			break;
		case C.H.BTN_CUTAWAY:
			HUD.me.play_btn_sound();
			M.TOGGLE_FLAG(ref state_flags, C.GAME_STATE_CUTAWAY);
			configure_hud_elems(false);
			bool cutaway = (state_flags & C.GAME_STATE_CUTAWAY) != 0;
			foreach(SuperMesh sm in gcic_SuperMeshes)
			{
				if (sm.test_sm_flag(C.MESH_CUT_AWAY))
				{
					// A cut-away mesh's original has its name minus the last four characters; the
					// original shows the cut-away mesh as replacement while cutaway is on and
					// nothing when off.
					string orig_name = sm.name.Substring(0, sm.name.Length-4);
					MeshRenderer orig = find_mesh_by_short_name(orig_name, 0, true);
					if (null == orig)
						break;
					SuperMesh orig_sm = orig.gameObject.GetComponent<SuperMesh>();
					if (null == orig_sm)
						continue;
					orig_sm.set_replacement(cutaway? sm : null);
				}
			}
			// The current x-ray state is applied again after the replacements change.
			enable_xray((state_flags&C.GAME_STATE_XRAY)!=0);
			break;
		case C.H.BTN_MAGAZINE:
			if (0 < frame_anims.Count)
			{
				break;
			}
			HUD.me.play_btn_sound();
			flags |= C.GAME_FLAG_MAGAZINE;
			run_reload_anim();
			// Clearing reload_arr skips configure_hud_elems at the end of this method.
			reload_arr = false;

			// Cycles through the magazines: with 3, the index runs 0, 1, 2, 0.
			custom_mag_index = ((custom_mag_index+1)%seq.num_magazines());

			seq.reload_anim.arr_marks[1+custom_mag_index] = 1;
			check_marks();
			HUD.me.set_elem_label(C.H.BTN_MAGAZINE, curr_magazine_name());
			break;
		case C.H.BTN_OP_STOCK:
			if (0 < frame_anims.Count)
			{
				break;
			}
			// Each accessory button passes its game flag and an index one below the flag's number,
			// e.g. CUSTOM_1 with 0 and CUSTOM_17 with 16.
			toggle_custom(C.GAME_FLAG_CUSTOM_1, 0, current_arr);
			break;
		case C.H.BTN_OP_BAYONET:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_2, 1, current_arr);
			break;
			
		case C.H.BTN_OP_SUPPRESSOR:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_3, 2, current_arr);
			break;
			
		case C.H.BTN_OP_SCOPE:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_5, 4, current_arr);
			break;
			
		case C.H.BTN_OP_STOCK2:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_6, 5, current_arr);
			break;
			
		case C.H.BTN_OP_LIGHTER:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_7, 6, current_arr);
			break;
			
		case C.H.BTN_OP_LASER:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_8, 7, current_arr);
			break;

		case C.H.BTN_OP_BARREL_EXT:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_9, 8, current_arr);
			break;
		case C.H.BTN_OP_BIPOD:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_10, 9, current_arr);
			break;
		case C.H.BTN_OP_GRIPS:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_11, 10, current_arr);
			break;
		case C.H.BTN_OP_SCOPE2:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_13, 12, current_arr);
			break;
		case C.H.BTN_OP_SAFETY:
			if (0 < frame_anims.Count)
			{
				break;
			}
			toggle_custom(C.GAME_FLAG_CUSTOM_17, 16, current_arr);
			break;
		case C.H.BTN_OP_EXTRA1:
		if (0 < frame_anims.Count)
		{
			break;
		}
			toggle_custom(C.GAME_FLAG_CUSTOM_20, 19, current_arr);
			break;

		case C.H.BTN_OP_EXTRA2:
		if (0 < frame_anims.Count)
		{
			break;
		}
			toggle_custom(C.GAME_FLAG_CUSTOM_21, 20, current_arr);
			break;

		case C.H.BTN_OP_BARREL:
			if (0 < frame_anims.Count)
			{
				break;
			}
			HUD.me.play_btn_sound();
			// With more than two barrel icons the whole barrel anim plays instead of a two-state
			// toggle; plates below work the same way.
			if (max_custom_barrels() > 2)
			{
				anim_t barrels = seq.custom_anims[C.CUSTOM_ANIM_INDEX_BARREL];
				if (null == barrels || !barrels.is_valid())
				{
					break;
				}
				play_operate_anim(barrels, C.CODE.UNDEFINED);
			}
			else
			{
				toggle_custom(C.GAME_FLAG_CUSTOM_12, 11, current_arr);
			}
			break;
		
		case C.H.BTN_OP_PLATE:
			if (0 < frame_anims.Count)
			{
				break;
			}
			if (max_custom_plates() > 2)
			{
				anim_t op = seq.custom_anims[C.CUSTOM_ANIM_INDEX_PLATE];
				if (null == op || !op.is_valid())
				{
					break;
				}
				play_operate_anim(op, C.CODE.UNDEFINED);
			}
			else
			{
				toggle_custom(C.GAME_FLAG_CUSTOM_22, 21, current_arr);
			}
			break;


		case C.H.SCREENSHOT:
			SocialNetwork.sn.take_screenshot();
			break;
		
		case C.H.SNIPER:
			push_gamestate();
			set_gamestate(GAME_STATE.WND_SNIPER);
			break;
		
		case C.H.BTN_OP_AUTO:
			if (0 < frame_anims.Count)
			{
				break;
			}
			HUD.me.play_btn_sound();
			// Without AUTO_CTXROT the button just toggles CUSTOM_4; otherwise both fire-mode flags
			// are cleared and the burst cycle advances.
			if ((seq.info_flags & C.INFO_FLAG_AUTO_CTXROT) == 0)
			{
				toggle_custom(C.GAME_FLAG_CUSTOM_4, 3, current_arr);
			}
			else
			{
				int custom_index = 0;
				uint new_flag = 0;
				flags &= ~(C.GAME_FLAG_BURST_EXTRA|C.GAME_FLAG_CUSTOM_4);
				switch(seq.info_burst_seq)
				{
				case 0:
					// Three-phase cycle: phase 0 plays BURST_0 with no flag, phase 1 plays BURST_1
					// with burst-extra, phase 2 plays BURST_2 with auto.
					burst_phase = ((burst_phase+1)%3);
					switch(burst_phase)
					{
					case 0:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_0;
						new_flag = 0;
						break;
					case 1:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_1;
						new_flag = C.GAME_FLAG_BURST_EXTRA;
						break;
					case 2:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_2;
						new_flag = C.GAME_FLAG_CUSTOM_4;
						break;
					}
					break;
				case 1:
					// Four phases: 0 plays BURST_0 with no flag, 1 BURST_1 with CUSTOM_4, 2
					// BURST_2 with burst-extra, 3 BURST_3 with CUSTOM_4.
					burst_phase = ((burst_phase+1)%4);
					switch(burst_phase)
					{
					case 0:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_0; // magazine
						new_flag = 0;
						break;
					case 1:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_1;   // burst 30
						new_flag = C.GAME_FLAG_CUSTOM_4;
						break;
					case 2:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_2; // burst 20
						new_flag = C.GAME_FLAG_BURST_EXTRA;
						break;
					case 3:
						custom_index = C.CUSTOM_ANIM_INDEX_BURST_3;   // fullburst
						new_flag = C.GAME_FLAG_CUSTOM_4;
						break;
					}
					break;
				}
				// If the phase's anim is null or invalid, the cycle has still advanced, both mode
				// flags stay cleared and the filter update below is skipped.
				anim_t burst_anim = seq.custom_anims[custom_index];
				if (null == burst_anim)
				{
					Console.echo("*** null animation " + custom_index);
					break;
				}
				if (!burst_anim.is_valid())
				{
					Console.echo("*** invalid animation " + custom_index);
					break;
				}
				flags |= new_flag;
				play_operate_anim(burst_anim, C.CODE.UNDEFINED);
			}
			update_burst_anim_filter();
			break;
		}
		if (reload_arr)
		{
			configure_hud_elems(false);
		}
	}

	void show_depends_on ()
	{
		// Acts only when a selected mesh cannot be activated yet; it then selects and focuses the
		// dependency that blocks it.
		if (null == curr_mesh || can_activate_current)
		{
			return;
		}
		MeshInfo info = get_curr_info();
		if (null == info.depend_meshes || info.depend_meshes.Count == 0)
		{
			return;
		}
		MeshInfo choice = null;
		if (is_disassembly())
		{
			if (info.is_detached())
				return;
			// Disassembly picks the first dependency that is still attached and has a non-empty
			// frame range.
			foreach(MeshInfo mi in info.depend_meshes)
			{
				if (mi.is_detached())
					continue;
				if (mi.first_frame >= mi.last_frame)
					continue;
				choice = mi;
				break;
			}
			if (null == choice)
			{
				// If none qualifies, the first dependency is chosen anyway.
				choice = info.depend_meshes[0];
			}
		}
		else
		{
			if (!info.is_detached())
				return;
			// Assembly mirrors this over depend_meshes_inv, looking for detached meshes instead.
			foreach(MeshInfo mi in info.depend_meshes_inv)
			{
				if (!mi.is_detached())
					continue;
				if (mi.first_frame >= mi.last_frame)
					continue;
				choice = mi;
				break;
			}
			if (null == choice && info.depend_meshes_inv.Count > 0)
			{
				choice = info.depend_meshes_inv[0];
			}
		}
		if (null != choice)
		{
			select_mesh(choice.gameObject, false);
			focus_curr_mesh(true);
		}
	}

	int max_custom_barrels()
	{
		anim_t anim = seq.custom_anims[C.CUSTOM_ANIM_INDEX_BARREL];
		// The icon count of the barrel anim is the number of barrel options; max_custom_plates
		// does the same for plates.
		return anim.num_icons();
	}

	int max_custom_plates()
	{
		anim_t anim = seq.custom_anims[C.CUSTOM_ANIM_INDEX_PLATE];
		return anim.num_icons();
	}

	int bullets_fired()
	{
		// Rounds spent from a full load, e.g. max 30 with 27 left gives 3.
		return seq.get_max_bullets() - num_bullets;
	}

	void do_fire()
	{
		// Non-revolvers with no rounds do nothing; revolvers always fire.
		if (0 == num_bullets && !seq.is_revolver())
			return;
		int ai = 0;
		g_inside_do_fire_executing_frame_ops = true;
		// Every running frame anim except burst-extra ones is fast-forwarded: its frame ops from
		// the next frame through last run at once, then it is removed; ai advances only past kept
		// entries because RemoveAt shifts the list.
		while(ai < frame_anims.Count)
		{
			ivy_frame_anim_t fa = frame_anims[ai];
			if ((object)fa.owner == (object)C.me.OWNER_BURST_EXTRA)
			{
				++ai;
			}
			else
			{
				for(int ci = (int)fa.get_cur_frame() + 1; ci <= fa.last; ++ci)
					execute_frame_ops(ci, fa.anim_name, true, fa.speed);
				frame_anims.RemoveAt(ai);
			}
		}
		if (!seq.is_revolver())
		{
			// Counts of 1000 or more are not decremented; reaching zero completes the fire-all
			// task.
			if (num_bullets < 1000)
			{
				num_bullets--;
				if (0 == num_bullets)
				{
					set_mark(ref mark_fire_all);
				}
			}
			print_bullets();
		}
		else
		{
			if ((flags2 & C.GAMEMODE_COCKING2) == 0)
			{
				// Unless single-action cocked, the cylinder turns one chamber: position 5 of 6
				// wraps to 0.
				cyl.pos = (cyl.pos + 1) % seq.get_max_bullets();
				start_cylinder_rotation();
			}
			enable_recoil();
		}
		// Runs after the round is spent, so the first shot from 30 passes 0.
		reset_mag_bullets_anim(bullets_fired()-1);
		fire_fa = play_operate_anim(get_fire_anim(), C.CODE.FIRE_FINISHED);
		// Magazine bullets animate only without a cylinder holder and while rounds remain.
		if ((seq.info_flags & C.INFO_FLAG_CYLINDER_HOLDER) == 0)
		{
			if (num_bullets > 0)
				play_mag_bullets_anim(BAM.NORMAL, "anim_fire");
		}
		g_inside_do_fire_executing_frame_ops = false;
		// Clearing FIRE16 means a later empty reload no longer counts as following an unload.
		flags2 &= ~C.GAMEMODE_FIRE16;
	}
	
	void configure_marks()
	{
		// The list is rebuilt from scratch each call; once all_marks_done is 2 it is only removed.
		HUD.me.delete_by_id(C.H.DISASM_OPER_MARKS);
		if (2 == all_marks_done)
			return;
		string s = HUD.me.get_string("op_tasks_to_do");
		string OK = "Ok";
		string FAIL = "-";
		// Bits 1, 2, 4, 8 and the named constants in show_mark_flags select which task rows
		// appear, each ending in "<rt>Ok" or "<rt>-".
		if ((show_mark_flags&1) != 0)
		{
			// The first row reads as auto fire on auto-only or REV_452_45 weapons.
			string fn = ((seq.info_flags&(C.INFO_FLAG_AUTO_ONLY|C.INFO_FLAG_REV_452_45))!=0)? "op_auto_fire"      : "op_single_fire";
			s += "\n" + HUD.me.get_string(fn)    + " <rt>" + (mark_fire_single? OK : FAIL);
		}
		if ((show_mark_flags&2) != 0)
			s += "\n" + HUD.me.get_string("op_auto_fire")   + " <rt>" + (mark_fire_auto?   OK : FAIL);
		if ((show_mark_flags&4) != 0)
			s += "\n" + HUD.me.get_string("op_burst_fire")  + " <rt>" + (mark_fire_burst?  OK : FAIL);
		if ((show_mark_flags&8) != 0)
			s += "\n" + HUD.me.get_string("op_unload")      + " <rt>" + (mark_unload?      OK : FAIL);
		if ((show_mark_flags&MARK_FIRE_ALL) != 0)
			s += "\n" + HUD.me.get_string("op_fire_all")    + " <rt>" + (mark_fire_all?    OK : FAIL);
		if ((show_mark_flags&MARK_RELOAD) != 0)
			s += "\n" + HUD.me.get_string("op_reload")      + " <rt>" + (mark_reload?      OK : FAIL);
		if ((show_mark_flags&MARK_SHUFFLE) != 0)
			s += "\n" + HUD.me.get_string("op_shuffle")     + " <rt>" + (mark_shuffle?     OK : FAIL);
		if ((show_mark_flags&MARK_COCK) != 0)
			s += "\n" + HUD.me.get_string("op_cock")        + " <rt>" + (mark_cock?        OK : FAIL);
		s += seq.configure_anim_marks();
		// The list must end above the last custom button, or the screen bottom when there are
		// none.
		int y_limit = (null != custom_buttons && custom_buttons.Length > 0)? (int)custom_buttons[custom_buttons.Length-1].r.y : Screen.height;
		int tries = 0;
		// Adds the text and stops when it fits; otherwise drops the last completed row, or the
		// last line if none is done, then retries.
		while(true)
		{
			hud_elem_t elem = HUD.me.add_text_rect(C.H.DISASM_OPER_MARKS, s, 3, 26, 200, Color.yellow, 0, C.OWNER_DISASM_HUD);
			if (elem.r.y + elem.r.height < y_limit)
			{
				break;
			}
			string[] a = s.Split(new []{'\n'});
			List<string> l = new List<string>(a);
			bool removed_done_line = false;
			for(int i = l.Count-1; i>=0; --i)
			{
				if (l[i].IndexOf("<rt>" + OK) > 0)
				{
					l.RemoveAt(i);
					removed_done_line = true;
					break;
				}
			}
			if (!removed_done_line)
			{
				l.RemoveAt(l.Count-1);
			}
			for(int i = 0; i<l.Count; )
			{
				if (l[i].IndexOf("<rt>") > 0)
				{
					++i;
					continue;
				}
				// A line without "<rt>" is kept only when the next line starts with a tab, so a
				// heading stays only while an indented row follows it.
				if (i == l.Count-1 || l[i+1][0] != '\t')
				{
					l.RemoveAt(i);
				}
				else
					++i;
			}
			s = string.Empty;
			foreach(string str in l)
			{
				if (s != string.Empty)
				s += '\n';
				s += str;
			}
			HUD.me.delete_by_id(C.H.DISASM_OPER_MARKS);
			++tries;
		}
	}
	//---------------------------------------------------
	void check_marks()
	{
		// The display refreshes on every call; all_marks_done moves from 0 to 1 only when all
		// eight marks and seq's anim marks are met, and this method never sets 2.
		configure_marks();
		if (all_marks_done != 0)
			return;
		if (!mark_fire_single)
			return;
		if (!mark_fire_auto)
			return;
		if (!mark_fire_burst)
			return;
		if (!mark_unload)
			return;
		if (!mark_reload)
			return;
		if (!mark_shuffle)
			return;
		if (!mark_cock)
			return;
		if (!mark_fire_all)
			return;
		if (!seq.check_anim_marks())
			return;
		Console.echo("all operate marks completed");
		all_marks_done = 1;
	}
	
	void set_mark(ref bool m)
	{
		// Only the first completion of a task triggers check_marks.
		if (m)
			return;
		m = true;
		check_marks();
	}

	anim_t get_fire_anim(bool do_mark = true)
	{
		if (seq.is_revolver())
		{
			if (do_mark)
				set_mark(ref mark_fire_single);
			// Revolvers always count as single fire; a single-action cocked revolver uses
			// rev_sa_fire.
			return (flags2 & C.GAMEMODE_COCKING2) != 0? seq.rev_sa_fire : seq.fire_single.anim1;
		}
		if ((seq.info_flags & C.INFO_FLAG_REV_452_45) != 0)
		{
			if (do_mark)
				set_mark(ref mark_fire_single);
			return seq.fire_single.anim1;
		}

		if (do_mark)
		{
			// The mode flags choose the task: none is single, CUSTOM_4 alone is auto, burst-extra
			// with or without CUSTOM_4 is burst.
			switch(flags&(C.GAME_FLAG_BURST_EXTRA|C.GAME_FLAG_CUSTOM_4))
			{
			case 0:
				set_mark(ref mark_fire_single);
				break;
			case C.GAME_FLAG_CUSTOM_4:
				set_mark(ref mark_fire_auto);
				break;
			case C.GAME_FLAG_BURST_EXTRA:
			case C.GAME_FLAG_BURST_EXTRA|C.GAME_FLAG_CUSTOM_4:
				set_mark(ref mark_fire_burst);
				break;
			}
		}

		fire_anims_t fa = is_automatic_fire()? seq.fire_auto : seq.fire_single;
		// An empty weapon plays last_anim; with only anim1 valid it always plays; with two, parity
		// alternates (1 fired gives anim1, 2 gives anim2).
		if (num_bullets == 0)
			return fa.last_anim;
		if (fa.anim2 == null || !fa.anim2.is_valid())
			return fa.anim1;
		if (fa.anim3 == null || !fa.anim3.is_valid())
		{
			int ani = bullets_fired()&1;
			return ani!=0? fa.anim1 : fa.anim2;
		}
		// With three clips the count cycles: 1 fired gives anim1, 2 anim2, 3 anim3, 4 anim1 again.
		int ani2 = bullets_fired()%3;
		switch(ani2)
		{
		case 1:
			return fa.anim1;
		case 2:
			return fa.anim2;
		case 0:
			return fa.anim3;
		default:
			return fa.anim1;
		}
	}
	
	bool is_automatic_fire()
	{
		// Auto-only weapons are always automatic; others need either fire-mode flag.
		if ((seq.info_flags & C.INFO_FLAG_AUTO_ONLY) != 0)
			return true;
		return 0 != (flags & (C.GAME_FLAG_BURST_EXTRA|C.GAME_FLAG_CUSTOM_4));
	}

	void run_reload_anim()
	{
		anim_t anim;
		// Revolvers and loaded weapons use the plain reload; the empty-reload variants follow in
		// order, so a later match overrides an earlier one.
		if (num_bullets>0 || seq.is_revolver())
		{
			anim = seq.reload_anim;
		}
		else
		{
			anim_t anim1 = seq.reload_empty_anim;
			anim_t anim2 = seq.reload_empty_anim2;
			anim_t anim3 = seq.reload_empty_anim3;
			anim = anim1;
			if ((flags2 & C.GAMEMODE_FIRE16) != 0 && anim2 != null && anim2.is_valid())
			{
				anim = anim2;
			}
			if (is_automatic_fire() && anim3 != null && anim3.is_valid())
			{
				anim = anim3;
			}
			// RELOAD_EMPTY_BURST with CUSTOM_5 or CUSTOM_13 selects anim3 last, so it wins over
			// both earlier choices.
			if ((seq.info_flags2 & C.INFO_FLAG2_RELOAD_EMPTY_BURST) != 0 && (flags & (C.GAME_FLAG_CUSTOM_5|C.GAME_FLAG_CUSTOM_13)) != 0)
			{
				anim = anim3;
			}
		}
		update_burst_anim_filter(true);
		play_operate_anim(anim, C.CODE.RELOAD_FINISHED);
		// The top bullets stay hidden while the reload plays.
		set_supermesh_flag(C.TOP_BULLETS_NAME, C.SF_INVISIBLE, true);
	}

	public void filter_operate_meshes()
	{
	}

	public void render_labels()
	{
		foreach(MeshInfo mi in gcic_MeshInfos)
		{
			// Operate mode labels only meshes with an action; other modes need DISPLAY_LABEL, no
			// NO3DTEXT, and skip hot parts while a mesh animates.
			if (g_mode == GAMEMODE.OPERATE)
			{
				if (null == mi.action)
					continue;
			}
			else
			{
				if (0 == (C.H_FLAG_DISPLAY_LABEL & mi.h_flags))
					continue;
				if ((mi.h_flags2 & C.DA_MESH2_NO3DTEXT) != 0)
					continue;
				if (null != curr_animated_mesh)
				{
					if ((mi.get_sm_flags() & C.SF_HOTPARTS) != 0)
						continue;
				}
				
			}
			if (mi.test_sm_flag(C.SF_EXPLODED))
				continue;
			if (mi.alias_localized == string.Empty)
				continue;
			MeshRenderer ren = mi.GetComponent<MeshRenderer>();
			if (!mi.is_visible(true))
				continue;
			// The label is placed at the centre of the renderer's world bounds.
			HUD.me.draw_3d_label(ren.bounds.center, mi.alias_localized);
		}
	}

	void unload_gun()
	{
		anim_t anim = seq.unload_anim;
		// A valid unload anim blocks the HUD, leaving only x-ray buttons; otherwise the finish is
		// sent at once so the same completion path runs.
		if (null != anim && anim.is_valid())
		{
			play_operate_anim(anim, C.CODE.UNLOAD_FINISHED);
			flags |= C.GAME_FLAG_BLOCK_HUD;
		}
		else
		{
			notify(NOTIFY_MESSAGE.FRAMEANIM_FINISHED, C.CODE.UNLOAD_FINISHED);
		}
		show_bullets(true);
	}
}

using System;

using UnityEngine;
#if UNITY_5_5_OR_NEWER
using UnityEngine.Profiling;
#endif




public partial class Disasm: BasicGame
{
	public override int execute_frame_ops(int frame, string anim_name, bool skip_sounds, float dir) {
		int global_frame = M.get_frame();
		int ret = 0;

		bool sound_op = false;
		int sound_frame = 0;
		int plain_frame = 0;
		MeshInfo mi = get_curr_info();

		foreach (frame_op_t srec in seq.frame_ops) {
			if (C.is_sound_op(srec.op) && sound_op) {
				int diff_frame = srec.frame - sound_frame;
				int diff_plain = frame - plain_frame;
				bool delay_fulfilled = (diff_plain >= 0) && (diff_plain == diff_frame);
				if (!delay_fulfilled && srec.frame != frame) {
					continue;
				}
			}
			else {
				if (srec.frame != frame) {
					continue;
				}
			}
			
			if ((seq.info_flags2 & C.GF2_HARDANIMEVENTS) == 0) {
				if (srec.anim != string.Empty) {
					if (srec.anim != anim_name) {
						continue;
					}
				}
			}
			else {
				if (srec.anim != anim_name) {
					continue;
				}
			}

			if (srec.global_frame == global_frame) {
				continue;
			}

			srec.global_frame = global_frame;

			uint mod = srec.modifiers & C.FOM_MAG_MASK;
			if (mod != 0) {
				int idx = custom_mag_index;
				M.CLAMP(ref idx, 0, 4);
				int mod_t = 1 << idx;
				if ((mod & mod_t) != 0) {
					continue;
				}
			}

			switch (srec.op) {
			case C.FRAME_OP.BULLET_ANIM:
				BAM bam = BAM.NORMAL;
				if (srec.param == "empty") bam = BAM.EMPTY;
				else if (srec.param == "not_empty") bam = BAM.NOT_EMPTY;
				play_mag_bullets_anim(bam, anim_name);
				break;
			case C.FRAME_OP.FLASH: {
				if ((flags & C.DISASM_CUSTOM_SUPPRESSOR) != 0) {
					break;
				}
				if ((state_flags & C.DISASM_STATE_XRAY) != 0) {
					break;
				}
				if (seq.is_revolver() && cyl.is_empty_chamber()) {
					break;
				}

				string short_name = make_flash_name(srec.param);
				MeshRenderer flash_popup_mr = find_mesh_by_short_name(short_name, 0, true);
				if (flash_popup_mr == null) {
					Debug.LogError("Flash '" + short_name + "'not found");
				}
				else {
					flash_popup_mr.GetComponent<SuperMesh>().set_visible(true);
					SuperMesh flash_popup_mesh = flash_popup_mr.GetComponent<SuperMesh>();
					flash_popup_mesh.set_angle_x(M.me.randf(0f, 360.0f));
					add_game_event(C.FLASH_INTERVAL, C.CODE.HIDE_FLASH, srec, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
				}
				}
				break;
			case C.FRAME_OP.HIDE_MESH_IF_CUSTOM_MAG:
				ret = show_mesh(srec.param, custom_mag_index == 0);
				break;
			case C.FRAME_OP.HIDE_MESH:
				show_mesh(srec.param, false);
				break;
			case C.FRAME_OP.HIDE_MESH_POS:
				if (dir > 0) {
					show_mesh(srec.param, false);
				}
				break;
			case C.FRAME_OP.HIDE_MESH_NEG:
				if (dir < 0) {
					show_mesh(srec.param, false);
				}
				break;
			case C.FRAME_OP.TOGGLE_MESH:
				toggle_mesh(srec.param);
				break;
			case C.FRAME_OP.TOGGLE_MESH_ADV:
				// idea: this frame op is same as toggle_mesh, except it also considers anim direction
				if (dir > 0) {
					show_mesh(srec.param, false);
				}
				else {
					show_mesh_and_childs(srec.param);
				}
				break;
			case C.FRAME_OP.SHOW_MESH:
				show_mesh_and_childs(srec.param);
				break;
			case C.FRAME_OP.SHOW_MESH_POS:
				if (dir > 0) {
					show_mesh_and_childs(srec.param);
				}
				break;
			case C.FRAME_OP.SHOW_MESH_NEG:
				if (dir < 0) {
					show_mesh_and_childs(srec.param);
				}
				break;
			case C.FRAME_OP.SHOW_MESH_NEG_ACT:
				if (dir > 0) {
					break;
				}
				MeshRenderer neg_mesh_act = find_mesh_by_short_name(srec.param, 0, true);
				if (neg_mesh_act == null) {
					break;
				}
				if (!MeshInfo.can_activate_mesh(neg_mesh_act.gameObject, 0)) {
					break;
				}
				ret = show_mesh(srec.param, true);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT:
				string[] shmig_args = srec.param.Split('/');
				if (shmig_args.Length < 2) {
					break;
				}
				int shmig_count = Int32.Parse(shmig_args[1]);
				ret = show_mesh(shmig_args[0], num_bullets >= shmig_count);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_1:
				ret = show_mesh(srec.param, num_bullets >= 1);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_2:
				ret = show_mesh(srec.param, num_bullets >= 2);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_3:
				ret = show_mesh(srec.param, num_bullets >= 3);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_4:
				ret = show_mesh(srec.param, num_bullets >= 4);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_5:
				ret = show_mesh(srec.param, num_bullets >= 5);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_6:
				ret = show_mesh(srec.param, num_bullets >= 6);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_7:
				ret = show_mesh(srec.param, num_bullets >= 7);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_8:
				ret = show_mesh(srec.param, num_bullets >= 8);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_9:
				ret = show_mesh(srec.param, num_bullets >= 9);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_10:
				ret = show_mesh(srec.param, num_bullets >= 10);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_11:
				ret = show_mesh(srec.param, num_bullets >= 11);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_12:
				ret = show_mesh(srec.param, num_bullets >= 12);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_13:
				ret = show_mesh(srec.param, num_bullets >= 13);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_14:
				ret = show_mesh(srec.param, num_bullets >= 14);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_15:
				ret = show_mesh(srec.param, num_bullets >= 15);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_16:
				ret = show_mesh(srec.param, num_bullets >= 16);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_17:
				ret = show_mesh(srec.param, num_bullets >= 17);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_18:
				ret = show_mesh(srec.param, num_bullets >= 18);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_19:
				ret = show_mesh(srec.param, num_bullets >= 19);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_20:
				ret = show_mesh(srec.param, num_bullets >= 20);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_21:
				ret = show_mesh(srec.param, num_bullets >= 21);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_22:
				ret = show_mesh(srec.param, num_bullets >= 22);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_23:
				ret = show_mesh(srec.param, num_bullets >= 23);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_24:
				ret = show_mesh(srec.param, num_bullets >= 24);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_25:
				ret = show_mesh(srec.param, num_bullets >= 25);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_26:
				ret = show_mesh(srec.param, num_bullets >= 26);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_27:
				ret = show_mesh(srec.param, num_bullets >= 27);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_28:
				ret = show_mesh(srec.param, num_bullets >= 28);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_29:
				ret = show_mesh(srec.param, num_bullets >= 29);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_30:
				ret = show_mesh(srec.param, num_bullets >= 30);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_31:
				ret = show_mesh(srec.param, num_bullets >= 31);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_GREAT_32:
				ret = show_mesh(srec.param, num_bullets >= 32);
				break;
			case C.FRAME_OP.SHOW_MESH_IF_NOT_MAX:
				int num_bul = num_bullets;
				if (g_inside_do_fire_executing_frame_ops) {
					num_bul++;
				}
				bool not_max = (num_bul != seq.get_max_bullets());
				ret = show_mesh(srec.param, not_max);
				break;
			case C.FRAME_OP.SHOW_BULLETS:
				show_bullets(true);
				break;
			case C.FRAME_OP.HIDE_BULLETS:
				show_bullets(false);
				break;
			case C.FRAME_OP.BONE_SOUND:
				if (skip_sounds) {
					break;
				}
				HUD.me.play_bone_sound();
				break;
			case C.FRAME_OP.SOUND:
				if (skip_sounds) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_POS:
				if (skip_sounds || dir < 0) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_NEG:
				if (skip_sounds || dir > 0) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_FIRE:
				if (skip_sounds) {
					break;
				}
				if ((flags & C.DISASM_CUSTOM_SUPPRESSOR) != 0) {
					break;
				}
				if (seq.is_revolver()) {
					if (cyl.is_empty_chamber()) { // play extra sound for chambering empty space
						HUD.me.play_sound("rev_empty");
						break;
					}
					cyl.chambers &= ~(1u << cyl.pos);

					int cyl_bullet_index = cyl.pos + 1;
					show_mesh("bullet_" + cyl_bullet_index, false);
					show_mesh("case_" + cyl_bullet_index, true);
					num_bullets--;
					M.CLAMP_LO(ref num_bullets, 0);
					if (num_bullets == 0) {
						set_mark(ref mark_fire_all);
					}
					print_bullets();
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_SUPPRESSOR:
				if (skip_sounds) {
					break;
				}
				if ((flags & C.DISASM_CUSTOM_SUPPRESSOR) == 0) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_DISASM:
				if (skip_sounds) {
					break;
				}
				if (dir < 0) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.SOUND_ASM:
				if (skip_sounds) {
					break;
				}
				if (dir > 0) {
					break;
				}
				HUD.me.play_sound(srec.param);
				break;
			case C.FRAME_OP.CUSTOM:
				process_custom_frame_op(srec, dir);
				break;
			case C.FRAME_OP.TOGGLE_BARREL:
				toggle_custom_barrel(srec);
				break;
			case C.FRAME_OP.TOGGLE_PLATE:
				toggle_custom_plate(srec);
				break;
			case C.FRAME_OP.SPAWN_1:
				spawn_shell(srec.param, 0, false);
				break;
			case C.FRAME_OP.SPAWN_2:
				spawn_shell(srec.param, 1, false);
				break;
			case C.FRAME_OP.SPAWN_1_SLOW:
				spawn_shell(srec.param, 0, true);
				break;
			case C.FRAME_OP.SPAWN_2_SLOW:
				spawn_shell(srec.param, 1, true);
				break;
			case C.FRAME_OP.LOAD_MAG:
				process_load_mag_op(srec.param == "empty");
				break;
			case C.FRAME_OP.TOGGLE_TEXTURE:
				toggle_textures(srec, false);
				break;
			case C.FRAME_OP.MESH_ANIM_ENABLE:
				set_supermesh_flag(srec.param, C.MESH_DISABLE_ALL_ANIMS, false, false);
				break;
			case C.FRAME_OP.MESH_ANIM_DISABLE:
				set_supermesh_flag(srec.param, C.MESH_DISABLE_ALL_ANIMS, true, false);
				break;
			case C.FRAME_OP.MESH_MATERIAL:
				Debug.LogError("Frame OP not implemented: " + srec.op + " at frame: " + srec.frame + " with param: " + srec.param);
				break;
			case C.FRAME_OP.REPLACE_MATERIAL:
				Debug.LogError("Frame OP not implemented: " + srec.op + " at frame: " + srec.frame + " with param: " + srec.param);
				break;
			case C.FRAME_OP.TOGGLE_MATERIAL:
				break;
			case C.FRAME_OP.RESET_REV_CYLINDER:
				Debug.Log(anim_name + " " + frame + " " + srec.op + " " + srec.param);
				if (cylinder_mesh != null) {
					float angle = float.Parse(srec.param);
					cyl.angle1 = cyl.angle2 = cyl.frame1 = cyl.frame2 = 0;
					cylinder_mesh.set_angle_x(angle);
					cylinder_mesh.apply_post_transform(true);
					cyl.pos = (sbyte)(seq.get_max_bullets() - 1);
				}
				break;
			case C.FRAME_OP.ROTATE_CYLINDER:
				// we still need fire_frame to measure frames/angle intervals
				if (fire_fa == null) {
					Debug.LogError("fire_fa==null");
					break;
				}

				int dash_pos = srec.param.IndexOf('-');
				if (dash_pos < 0) {
					Debug.LogError("invalid param:" + srec.param);
					break;
				}
					
				string param1 = srec.param.Substring(0, dash_pos);
				string param2 = srec.param.Substring(dash_pos + 1);
				int int_param1 = Int32.Parse(param1);
				float float_param2 = float.Parse(param2);
				float frame1 = fire_fa.get_cur_frame();
				float frame2 = frame1 + int_param1;

				set_cylinder_rotation(frame1, frame2, float_param2);
				break;
			case C.FRAME_OP.SET_UV:
				Debug.LogError("Frame OP not implemented: " + srec.op + " at frame: " + srec.frame + " with param: " + srec.param);
				break;
			case C.FRAME_OP.SET_UV_SPEED:
				Debug.LogError("Frame OP not implemented: " + srec.op + " at frame: " + srec.frame + " with param: " + srec.param);
				break;
			case C.FRAME_OP.REPLACE_MESH:
			case C.FRAME_OP.REPLACE_MESH_TOGGLE:
			case C.FRAME_OP.REPLACE_MESH_POS:
			case C.FRAME_OP.REPLACE_MESH_NEG:
				if (srec.op == C.FRAME_OP.REPLACE_MESH_POS && dir < 0) {
					break;
				}
				if (srec.op == C.FRAME_OP.REPLACE_MESH_NEG && dir > 0) {
					break;
				}
				string[] sa = srec.param.Split('|');
				if (sa.Length < 2) {
					Debug.LogError("*** replace_mesh: insufficient args in frame" + srec.frame + " param=" + srec.param);
					break;
				}
				int instance = 0;
				for (;  ;) {
					MeshRenderer mr_base = find_mesh_by_short_name(sa[0], instance, true);
					if (mr_base == null) {
						break;
					}
					instance = find_result_index + 1;
					MeshRenderer mr_repl = null;
					if (sa[1] != "-") {
						int instance_repl = 0;
						for (;  ;) {
							MeshRenderer mr = find_mesh_by_short_name(sa[1], instance_repl, true);
							if (mr == null) {
								break;
							}
							instance_repl = find_result_index + 1;
							if (mr.transform.parent == mr_base.transform.parent) {
								mr_repl = mr;
								break;
							}
							if (mr_repl == null) {
								mr_repl = mr; // in case we don't find a mesh sharing a parent, we use the first occurrence
							}
						}
						if (mr_repl == null) {
							Debug.LogError("*** replace_mesh: mesh not found '" + sa[1] + "' in frame " + srec.frame);
							break;
						}
					}
					SuperMesh sm_base = mr_base.GetComponent<SuperMesh>();
					SuperMesh sm_repl = (mr_repl != null) ? mr_repl.GetComponent<SuperMesh>() : null;
					switch (srec.op) {
					case C.FRAME_OP.REPLACE_MESH:
					default:
						sm_base.set_replacement(sm_repl);
						break;
					case C.FRAME_OP.REPLACE_MESH_TOGGLE:
						sm_base.toggle_replacement(sm_repl);
						break;
					}
				}
				if (instance == 0) {
					Debug.LogError("*** replace_mesh: mesh not found '" + sa[0] + "' in frame " + srec.frame);
				}
				break;
			}
		} // foreach
		return ret;
	}

	public void print_bullets() {
		int max_bul = seq.get_max_bullets();
		string bul_label = (max_bul < 1000) ? num_bullets + "/" + max_bul : HUD.me.get_string("l_infinite");
		HUD.me.set_elem_label(C.H.STR_BULLETS, HUD.me.get_string("l_bullets") + ": " + bul_label);
	}
	public void print_parts() {
		HUD.me.set_elem_label(C.H.STR_PARTS, HUD.me.get_string("l_parts") + ": " + parts_left.get_val() + "/" + total_parts.get_val());
	}

	public void print_slowdown_btn() {
		string label = HUD.me.get_string("b_slow");
		bool slow = false;
		if ((state_flags & C.DISASM_STATE_SLOW) != 0) {
			label += " x2";
			slow = true;
		}
		else if ((state_flags & C.DISASM_STATE_SLOW2) != 0) {
			label += " x10";
			slow = true;
		}
		else if ((state_flags & C.DISASM_STATE_SLOW3) != 0) {
			label += " x50";
			slow = true;
		}
		HUD.me.set_elem_label(C.H.BTN_SLOW, label);
		HUD.me.set_elem_color(C.H.BTN_SLOW, slow ? Color.yellow : Color.white);
	}

	public void print_xray4_btn() {
		string label = HUD.me.get_string("b_xray");
		Color c = HUD.me.default_color;
		if ((state_flags & C.DISASM_STATE_XRAY) != 0) {
			label += (" " + xray_level);
			c = Color.green;
		}
		HUD.me.set_elem_label(C.H.BTN_XRAY4, label);
		HUD.me.set_elem_color(C.H.BTN_XRAY4, c);
	}

	public void configure_hud_elems(bool do_configure_marks) {
		GAME_STATE i = GS;
		int depth = GS_depth - 1;
		for (;;) {
			switch (i) {
			case GAME_STATE.WND_HI_SCORES:
				HUD.me.set_elem_color(C.H.BTN_HISCORE_DAY, g_hiscore_range == C.HISCORE_RANGE.DAY ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_WEEK, g_hiscore_range == C.HISCORE_RANGE.WEEK ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_MONTH, g_hiscore_range == C.HISCORE_RANGE.MONTH ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_ALL_TIME, g_hiscore_range == C.HISCORE_RANGE.ALL_TIME ? Color.green : HUD.me.default_color);

				HUD.me.set_elem_color(C.H.BTN_HISCORE_ALL_PLATF, g_hiscore_platf == C.HISCORE_PLATFORM.ALL ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_UNITY, g_hiscore_platf == C.HISCORE_PLATFORM.UNITY ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_PC, g_hiscore_platf == C.HISCORE_PLATFORM.PC ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_MAC, g_hiscore_platf == C.HISCORE_PLATFORM.MAC ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_IPHONE, g_hiscore_platf == C.HISCORE_PLATFORM.IPHONE ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_IPAD, g_hiscore_platf == C.HISCORE_PLATFORM.IPAD ? Color.green : HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_HISCORE_ANDROID, g_hiscore_platf == C.HISCORE_PLATFORM.ANDROID ? Color.green : HUD.me.default_color);
				break;
			case GAME_STATE.RUNNING:
			case GAME_STATE.RUNNING_ASM:
				HUD.me.set_elem_color(C.H.BTN_MULTIHINT, (state_flags & C.GAME_STATE_ONEPART) != 0 ? Color.yellow : HUD.me.default_color);

				HUD.me.set_elem_color(C.H.BTN_CASUAL, casual_mode ? Color.green :HUD.me.default_color);
				HUD.me.set_elem_color(C.H.BTN_XRAY, (state_flags & C.DISASM_STATE_XRAY) != 0 ? Color.green : HUD.me.default_color);

				HUD.me.set_elem_color(C.H.BTN_BACK, can_revert_action() ? HUD.me.default_color : new Color(1, 1, 1, 0.5f));
				HUD.me.set_elem_color(C.H.BTN_LABELS, (flags2 & C.DISASM2_LABELS) != 0 ? Color.cyan : HUD.me.default_color);

				HUD.me.show_elem(C.H.BTN_ACTIVATE, can_activate_current || (curr_mesh != null && g_mode == GAMEMODE.SUPER_GAME));
				HUD.me.show_elem(C.H.BTN_CLEAR, curr_mesh != null);
				print_parts();
				print_bullets();
				print_slowdown_btn();
				print_xray4_btn();

				// mode
				switch (g_mode) {
				case GAMEMODE.FIELD_STRIP:
					g_mode_str = "l_field_strip"; break;
				case GAMEMODE.DEMO:
					g_mode_str = "l_demo"; break;
				case GAMEMODE.OPERATE:
					g_mode_str = is_gun() ? "l_operate" : "l_customize"; break;
				case GAMEMODE.DISASSEMBLY:
					g_mode_str = "l_disassembly"; break;
				case GAMEMODE.ASSEMBLY:
					g_mode_str = "l_assembly"; break;
				case GAMEMODE.GAME:
					g_mode_str = "l_game"; break;
				case GAMEMODE.SUPER_GAME:
					g_mode_str = "l_supergame"; break;
				}
				print_game_mode();

				if (curr_mesh != null) {
					MeshInfo info = get_curr_info();
					if (info.alias_localized != string.Empty) {
						HUD.me.show_elem(C.H.STR_ALIAS, true);
						HUD.me.set_elem_label(C.H.STR_ALIAS, info.alias_localized);
						int w = HUD.me.get_label_width(C.H.STR_ALIAS);
						Rect r = HUD.me.get_elem_rect(C.H.STR_ALIAS);
						HUD.me.set_elem_rect(C.H.STR_ALIAS, (HUD.me.WW - w) / 2, r.y, w + 40, r.height);
					}
					else {
						HUD.me.show_elem(C.H.STR_ALIAS, false);
					}
				}
				else {
					HUD.me.show_elem(C.H.STR_ALIAS, false);
				}
				switch (g_mode) {
				case GAMEMODE.OPERATE:
					for (int j = 0; j < C.me.g_custom_flaggs.Length; ++j) {
						custom_flag_t btn_rec = C.me.g_custom_flaggs[j];
						anim_t anim_def = seq.custom_anims[j];

						if (anim_def == null || !anim_def.is_valid()) {
							continue;
						}
						uint conflicts = anim_def.conflicts;
						uint requires = anim_def.requires;

						if ((anim_def.flags & C.ANIM_F_DISABLE_IF_NO_BULLETS) != 0 && num_bullets == 0) {
							conflicts = UInt32.MaxValue;
						}
						if ((anim_def.flags & C.ANIM_F_DISABLE_IF_BULLETS) != 0 && num_bullets > 0) {
							conflicts = UInt32.MaxValue;
						}

						// determine btn state
						bool inact = ((flags & conflicts) != 0 || conflicts == UInt32.MaxValue);
						if (requires != 0 && ((flags & requires) == 0)) {
							inact = true;
						}

						if (check_dependant_activated(btn_rec.save_flag)) {
							inact = true;
						}

						// set color
						Color c = HUD.me.default_color;
						uint act_flag = btn_rec.save_flag;
						if (j == 3) {
							act_flag |= C.DISASM_CUSTOM_BURSTFIRE;
						}

						if (anim_def.anim_icons[1] != anim_def.anim_icons[0] && (flags & act_flag) != 0) { // this anim has several states
							c = inact ? Color.yellow : Color.green;
						}
						else if (inact) {
							c = Color.red;
						}
						HUD.me.set_elem_color(btn_rec.btn_id, c);

						HUD.me.enable_item(btn_rec.btn_id, !inact);
					}

					// color and enable
					HUD.me.enable_and_set_item_color(C.H.BTN_FIRE, can_fire(), HUD.me.default_color, Color.red);
					HUD.me.enable_and_set_item_color(C.H.BTN_UNLOAD, can_slide(), HUD.me.default_color, Color.red);
					HUD.me.enable_and_set_item_color(C.H.BTN_RELOAD, can_reload(), HUD.me.default_color, Color.red);
					HUD.me.enable_and_set_item_color(C.H.BTN_COCKING, can_cock(), HUD.me.default_color, Color.red);
					HUD.me.enable_and_set_item_color(C.H.BTN_SHUFFLE, can_shuffle(), HUD.me.default_color, Color.red);

					HUD.me.set_elem_color(C.H.BTN_ROTATE, (state_flags & C.GAME_STATE_ROTATE) != 0 ? Color.yellow : HUD.me.default_color);
					HUD.me.set_elem_color(C.H.BTN_HOTPARTS, (state_flags & C.GAME_STATE_COLOR) != 0 ? Color.green : HUD.me.default_color);

					// fire mode label
					string fire_mode_str = (flags & C.DISASM_CUSTOM_BURSTFIRE) != 0 ? "Fire:Burst" : (flags & C.DISASM_CUSTOM_AUTOMATIC) != 0 ? "Fire:Auto" : "Fire:Single";
					HUD.me.set_elem_label(C.H.BTN_OP_AUTO, HUD.me.get_string(fire_mode_str));
					HUD.me.set_elem_color(C.H.BTN_CUTAWAY, ((state_flags & C.DISASM_STATE_CUTAWAY) != 0) ? Color.red : HUD.me.default_color);

					if (do_configure_marks) {
						configure_marks();
					}
					break;
				}
				break;
			}
			i = GS_stack[depth--];
			if (depth < 0) {
				break;
			}
		}
	}

	private bool check_dependant_activated(uint flag) {
		for (int j = 0; j < C.MAX_CUSTOM_ANIMS; ++j) {
			custom_flag_t btn_rec = C.me.g_custom_flaggs[j];
			if (btn_rec.save_flag == flag) {
				continue;
			}
			if ((flags & btn_rec.save_flag) == 0) {
				continue;
			}
			anim_t anim_def = seq.custom_anims[j];
			if ((anim_def.flags & C.ANIM_F_NO_BLOCK_REQ) != 0) {
				continue;
			}
			if ((flag & anim_def.requires) != 0) {
				return true;
			}
		}
		return false;
	}

	public bool is_operate_available() {
		if (model_name == "cap_america") {
			return false;
		}
		if (is_gun()) {
			return true;
		}
		for (int j = 0; j < C.me.g_custom_flaggs.Length; ++j) {
			custom_flag_t btn_rec = C.me.g_custom_flaggs[j];
			if (btn_rec.btn_id == 0) {
				continue;
			}
			anim_t anim_def = seq.custom_anims[j];
			if (anim_def == null) {
				continue;
			}
			return true;
		}
		return false;
	}
}

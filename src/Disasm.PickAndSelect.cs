using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using UnityEngine;

#pragma warning disable 0219   // assigned but never used

using Debug = UnityEngine.Debug;

////////////////////////////////////////////////////////////////////////////////

public partial class Disasm: BasicGame
{
	private void op_show_magazine()
	{
		// Consider 'custom_mag_index'.
		// Set mesh visibilities.
		//
		if (seq.is_revolver())
			return;

		string curr_assembly_name = String.Empty;
		int count = seq.num_magazines();
		for (int i = 0; i < count; ++i)
		{
			bool show = custom_mag_index == i;
			string mag_name = seq.op_mag_name(i);
			curr_assembly_name = seq.op_bullets_name(i);
			show_mesh(mag_name, show);
			show_mesh(curr_assembly_name, show);
		}

		// Only the selected magazine gets these flags, and only when bit 1 of its op_mag_flags is
		// set.
		if ((seq.op_mag_flags(custom_mag_index) & 1) != 0)
		{
			string mag_name = seq.op_mag_name(custom_mag_index);
			set_supermesh_flag(mag_name, C.MESH_INTERNAL | C.MESH_INTERNAL_ALWAYS | C.MESH_INTERNAL_HIDDEN, false, true);
		}

		// Store mesh references.
		//
		curr_assembly_name = seq.op_bullets_name(custom_mag_index);
		string mag_assembly_name = seq.op_mag_assembly_name(custom_mag_index);
		bullets_mesh = find_mesh_by_short_name(curr_assembly_name);
		mag_assembly_mesh = find_mesh_by_short_name(mag_assembly_name);
		// Bullets and magazine meshes are cached here because reset_mag_bullets_anim animates
		// exactly these two objects; set_frame_ex skips mag_assembly_mesh when it is not found.
		if (mag_assembly_mesh != null)
			mag_assembly_mesh.GetComponent<SuperMesh>().set_sm_flag(C.MESH_DISABLE_ALL_ANIMS, true);
	}

	private void setup_xray_i_flags()
	{
		// As magazine transparentizer must work only for one of them, set this flag.
		//
		if (seq.is_revolver())
		{
			// Revolver.
			//
			for (int i = 0; i < 6; ++i)
			{
				set_supermesh_flag("case_" + (i+1), C.MESH_XRAY_1, true, true);
				set_supermesh_flag("bullet_" + (i+1), C.MESH_XRAY_1, true, true);
			}
			return;
		}

		// Hides magazine on firing for xray anim.
		for (int i = 0; i < seq.num_magazines(); ++i)
		{
			string mag_name = seq.op_mag_name(i); 

			// At least 'case_1' always must have the same behaviour,
			// because it's used in frame gap setup.
			//
			set_supermesh_flag("case_1", C.MESH_XRAY_1, true, true);
			set_supermesh_flag(mag_name, C.MESH_XRAY_1, true, true);

			// Clear flag for anims.
			set_supermesh_flag(mag_name, C.MESH_XRAY_1, false, false);
	
			if (is_model("m60"))
				set_supermeshes_flag("polySurface", C.MESH_XRAY_1, false, false);
	
			set_supermeshes_flag("case_", C.MESH_XRAY_1, true);
			set_supermeshes_flag("bullet_", C.MESH_XRAY_1, true);

			// After the flags are set above, meshes carrying DA_MESH2_DISABLEXRAYI in h_flags2 have the
			// flag cleared again, so they stay visible during the xray firing animation.
			foreach (MeshInfo info in gcic_MeshInfos)
			{
				if ((info.get_sm_flags() & C.MESH_XRAY_1) == 0)
					continue;

				// Detach meshes, that fires up.
				if ((info.h_flags2 & C.DA_MESH2_DISABLEXRAYI) != 0)
					info.set_sm_flag(C.MESH_XRAY_1, false);
			};
		}
	}

	public void reset_game(TextAsset script = null, bool run_unload = true)
	{
		// total_parts must be set before parts_left is copied from it further down.
		total_parts.set_val(num_detachable_parts());
		if (g_current_arr >= 0)
		{
			g_current_arr = -1;
			hide_arr_btns();
		}

		for (int i = 0; i < custom_array_flags.Length; i++)
			custom_array_flags[i] = 0;

		saved_arr = -1;
		restore_toggled_textures();
		clear_frame_anims();

		// Restore some invisible meshes (it was some of this game stuff).
		debris_manager_t.me.clear();
		foreach (SuperMesh sm in gcic_SuperMeshes)
			sm.set_visible(!sm.test_sm_flag(C.MESH_ARROW) && !sm.test_sm_flag(C.MESH_CUT_AWAY));

		casual_mode = false;
		chain_mesh = null;
		MeshInfo_force_h_flags(1u, false);
		cyl.reset();

		state_flags = 0;
		flags2 &= ~(C.DISASM2_CYL_SHUFFLE | C.DISASM2_LABELS);
		detach_frame = 0;
		num_hints.set_val(0);
		num_misses.set_val(0);
		flags = 0;
		disasm_time.set_val(0);
		asm_time.set_val(0);
		parts_left.set_val(total_parts.get_val());
		curr_animated_mesh = null;
		curr_anim_direction = 0; // which way the animation is played
		set_curr_mesh(null);
		
		orbit_speed = 0;

		custom_mag_index = 0;
		custom_barrel_index = 0;
		burst_phase = 0;
		fire_pressed = false;
		fire_delay = 0;
		burst_fires = 0;

		highligted_meshes.Clear();
		wireframed_meshes.Clear();
		curr_mesh = null;
		set_supermesh_flags(C.MESH_HIGHLIGHTED, false, 0xFFFFFFFF);

		event_queue_t.me.clean();
		reset_model_frame(0, null, 1);

		// Enable highlight anim at all.
		g_hl_anim_enabled = true;

		// Turn off custom meshes.
		foreach (SuperMesh sm in gcic_SuperMeshes)
			sm.set_sm_flag(C.MESH_DISABLE_ALL_ANIMS, sm.name.IndexOf("custom_") == 0);

		// Perform some game type stuff.
		switch (g_mode)
		{
			case GAMEMODE.MENU:
			break;

			case GAMEMODE.GAME:
			case GAMEMODE.SUPER_GAME:
				print_parts();
				mark_sniper_green();

				add_game_event(C.UNLOAD_DELAY, C.CODE.UNLOAD);
				// Returning to RUNNING makes is_disassembly report disassembly again after an
				// assembly run.
				if (GS == GAME_STATE.RUNNING_ASM)
					GS = GAME_STATE.RUNNING;
			break;

			case GAMEMODE.DEMO:

				print_parts();
				add_game_event(C.UNLOAD_DELAY, C.CODE.UNLOAD);
				demo_timer = get_demo_timer();
			break;

			case GAMEMODE.DISASSEMBLY:
			case GAMEMODE.FIELD_STRIP:
				print_parts();
				// run_unload lets a caller reset these modes without queuing the unload event.
				if (run_unload)
					add_game_event(C.UNLOAD_DELAY, C.CODE.UNLOAD);
			break;

			case GAMEMODE.ASSEMBLY:

				rewind_anims_to_disasm();
				print_parts();
			break;

			case GAMEMODE.OPERATE:

				foreach (MeshInfo info in gcic_MeshInfos)
				{
					if ((info.h_flags & C.DA_MESH_DISABLE_ANIMS) != 0)
						info.set_sm_flag(C.MESH_DISABLE_ALL_ANIMS, true);
				}

				set_bullets_to_max();
				// The cylinder position is the last chamber index, e.g. 5 for six bullets.
				cyl.pos = seq.get_max_bullets()-1;

				// Setup initial animation frame.
				anim_t anim = seq.fire_single.anim1;
				if (anim != null)
					set_frame_ex(anim.first, null, null, "reset_game");

				// Restore recoil plowers.
				enable_recoil();

				update_burst_anim_filter();
				seq.reset_anim_marks();
				break;

			default:
			break;
		}

		// Turn off muzzle explictly.
		show_meshes_by_mask("fire_muzzle", false);
		show_meshes_by_mask("fire_muzzle_ext", false);
		show_meshes_by_mask("custom_", false);

		if (g_mode != GAMEMODE.OPERATE)
			show_bullets(false);
		
		// Configure OPERATE stuff.
		if (g_mode == GAMEMODE.OPERATE)
		{
			// Restore magazine phase flags.
			if (!seq.is_revolver())
			{
				int n = seq.num_magazines();
				for (int i = 0; i < n; ++i)
				{
					// The flag is cleared on all magazines before op_show_magazine sets it on the
					// chosen one only.
					set_supermesh_flag(seq.op_mag_name(i), C.MESH_DISABLE_ALL_ANIMS, false);
				}
			}

			setup_xray_i_flags();

			// op_show_magazine must run before reset_mag_bullets_anim, which uses the bullets and
			// magazine meshes it stores.
			op_show_magazine();
			reset_mag_bullets_anim(0);
			show_all_mag_bullets();


			// Hide marked meshes.
			//
			anim_t anim = seq.fire_single.anim1;
			if (anim != null)
				execute_frame_ops(anim.first, anim.anim_name, false, anim.fps);
			
			// rewind 'press in'
			rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_STOCK]);
			rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_SAFETY]);
			// Burst weapons rewind the burst-fire animation; others rewind the auto-fire one.
			if ((seq.info_flags & C.GF_OP_BURST) != 0)
				rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_BURST_FIRE]);
			else
				rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_AUTO_FIRE]);

			rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_SCOPE]);
			rewind_frame_anim(seq.custom_anims[C.CUSTOM_ANIM_INDEX_BIPOD]);

			filter_operate_meshes();

			if (seq.is_revolver())
			{
				MeshRenderer mr = find_mesh_by_short_name("_revo");
				if (mr == null)
					Debug.LogError("revolver cylinder '_revo' not found");
				else
					cylinder_mesh = mr.GetComponent<SuperMesh>();

				for (int i = 0; i < 6; ++i)
				{
					show_mesh("case_" + (i+1), false);
					show_mesh("bullet_" + (i+1), true);
				}
			}

			xray_level = 0;

			////////////////////////////////////////////////////////
			/// Calc 'show_mark_flags'
			///
			mark_fire_single = mark_fire_auto = mark_fire_burst = mark_unload = 
				mark_reload = mark_shuffle = mark_cock = mark_fire_all = false;
			// Every mark starts set; each unsupported feature clears its bit: 1 single, 2 auto, 4
			// burst, 8 unload, 16 fire all, 32 reload, 64 shuffle, 128 cock. Non-revolvers always
			// clear 64 and 128 (192).
			show_mark_flags = 0xFFFFFFFF;
			if (!seq.fire_single.is_valid())
			{
				mark_fire_single = true;
				show_mark_flags &= ~1u;
			}
			if ((seq.info_flags & C.GF_OP_AUTO) == 0)
			{
				mark_fire_auto = true;
				show_mark_flags &= ~2u;
			}
			if ((seq.info_flags & C.GF_OP_BURST) == 0)
			{
				mark_fire_burst = true;
				show_mark_flags &= ~4u;
			}
			if (seq.slide_anim == null)
			{
				mark_unload = true;
				show_mark_flags &= ~8u;
			}
			if ((seq.info_flags & C.GF_MINIGUN) != 0)
			{
				mark_fire_all = true;
				mark_reload = true;
				// 48 clears both the fire-all (16) and reload (32) bits.
				show_mark_flags &= ~48u;
			}
			if (seq.get_max_bullets() < 2)
			{
				mark_fire_all = true;
				show_mark_flags &= ~16u;
			}
			if ((seq.info_flags & C.INFO_FLAG_AUTO_ONLY) != 0)
			{
				mark_fire_auto = true;
				show_mark_flags &= ~2u;
			}

			if (seq.is_revolver())
			{
				if ((seq.info_flags2 & C.GF2_REV_NO_SHUFFLE) != 0)
				{
					mark_shuffle = true;
					show_mark_flags &= ~64u;
				}
				if ((seq.info_flags2 & C.GF2_REV_NO_COCKING) != 0)
				{
					mark_cock = true;
					show_mark_flags &= ~128u;
				}
			}
			else
			{
				mark_cock = mark_shuffle = true;
				show_mark_flags &= ~192u;
			}
		}

		enable_xray(false);

		history.Clear();

		// After all stuff - execute script.
		execute_script(a_script);
		execute_script(script);

		// Setup default focus.
		focus_model(0, seq.start_angles);

		configure_hud_elems(true);
	}

	void resume_reset_game()
	{
	}

	void focus_curr_mesh(bool force_angles = false)
	{
		// Focus angles are used only when the current mesh can be activated, unless forced.
		float[] af = can_activate_current || force_angles ? get_mesh_af(curr_mesh) : null;
		animate_focus(highlighted_sphere(), 0.5f, af);
	}

	private void reset_mag_bullets_anim(int n)
	{
		if (seq.mag_anim_frames == 0)
			return;
		if (bullets_mesh == null)
			return;
		
		float frame;
		if (n < 0)
			frame = seq.mag_anim_first_empty;
		else
			frame = seq.mag_anim_first + seq.mag_anim_frames * n;
		GameObject mag = mag_assembly_mesh != null ? mag_assembly_mesh.gameObject : null;
		set_frame_ex(frame, new GameObject[] { bullets_mesh.gameObject, mag }, null, "reset_mag_bullets_anim");
	}

	void rewind_frame_anim(anim_t a, bool reversed = false)
	{
		if (a == null)
			return;

		if (a.anim_meshes == null)
			return;

		set_frame_ex(reversed ? a.last : a.first, a.anim_meshes, null, a.anim_name);
	}

	public MeshInfo get_curr_info()
	{
		if (curr_mesh == null)
			return null;

		return curr_mesh.GetComponent<MeshInfo>();
	}

	public void animate_focus(sphere_t s, float time, float[] af)
	{
		float coeff = seq.focus_range_coeffs[0];
		float coeff2 = seq.focus_range_coeffs[1];
		// Example: radius 0.2, coefficient 1 gives range 0.5 before clamping to the model's
		// limits.
		float range = s.radius * coeff * 2.5f;
		M.CLAMP(ref range, seq.focus_range_limits[0], seq.focus_range_limits[1]);

		if (can_activate_current)
		{
			MeshInfo info = get_curr_info();
			if (info)
				range *= info.get_radius_modifier();
		}

		// In OPERATE a positive second coefficient replaces the computed range outright, ignoring
		// the clamp and the mesh modifier.
		if (g_mode == GAMEMODE.OPERATE && coeff2 > 0)
			range = coeff2;

		CameraController.me.ivy_scene.animate_focus(s.center, range, time, af);

		enable_autofocus(false);
	}
	void enable_autofocus(bool enable)
	{
		// With the autofocus setting at 0 the flag is always cleared, whatever the caller asks.
		if (cv_autofocus.get_int() == 0)
			enable = true;

		M.SET_FLAG(ref flags, 2u, !enable);
	}

	override public bool is_game_paused()
	{
		// && binds tighter than ||, so any state other than RUNNING or RUNNING_ASM counts as
		// paused.
		return base.is_game_paused()
			|| GS != GAME_STATE.RUNNING && GS != GAME_STATE.RUNNING_ASM
			|| has_game_event(C.CODE.DISASM_COMPLETED)
			|| has_game_event(C.CODE.ASM_COMPLETED);
	}

	void handle_lbutton_down()
	{
		if ((flags & C.GAME_FLAG_BLOCK_HUD) != 0)
			return;

		Vector3 pos = M.mouse_pos();
		if (HUD.me.is_belong_to_hud(pos.x, pos.y))
			return;

		lbutton_down = true;

		// Perform action on left button if operation mode.
		//
		if (g_mode == GAMEMODE.OPERATE)
		{
			GameObject obj = pick_mesh();
			if (obj != null)
			{
				SuperMesh sm = obj.GetComponent<SuperMesh>();
				string action = sm.get_action();
				// Replaced meshes take actions only on button up, not on button down.
				if (action != null && !sm.is_replaced())
					handle_pick_action(sm, action, BTN_EVENT.DOWN);
			}
		}
	}

	GameObject pick_mesh()
	{
		GameObject new_mesh = null;

		bool single_pick = false;
		if (single_pick)
		{
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;

			// If raycast fails, exit.
			//
			const float MAX_DISTANCE = Mathf.Infinity;
			if (!Physics.Raycast(ray, out hit, MAX_DISTANCE, 1))
			{
				Debug.Log("no raycast");
				return null;
			}

			// Check gameobject is not defined. It's never happened in out game, but theoretically possible.
			//
			if (!hit.collider.gameObject)
			{
				Debug.Log("no gameobject");
				return null;
			}

			if (SuperMesh.is_ignored_for_collisions(hit.collider.gameObject))
			{
				Debug.Log("ignored by supermesh");
				return null;
			}

			new_mesh = MeshInfo.mesh_override(hit.collider.gameObject); // to highest parent
			Debug.Log("Single picked mesh: " + hit.collider.gameObject.name);
		}
		else
		{
			// Get needed mesh by pressed cursor position.
			//
			float dist;
			Vector2 point;
			new_mesh = CameraController.me.ivy_scene.pick_mesh_multicast(Input.mousePosition.x, Input.mousePosition.y, out dist, out point, 6, 10.5f, new DisasmCast());
		}
		return new_mesh;
	}

	void handle_lbutton_up()
	{
		if (!lbutton_down)
			return;

		lbutton_down = false;

		// Demo mode - forbid left button operations.
		//
		if (g_mode == GAMEMODE.DEMO || (g_mode == GAMEMODE.OPERATE && frame_anims.Count > 0 && !fire_pressed))
			return;

		// Check disabled press on left button.
		//
		if ((flags & C.GAME_FLAG_BLOCK_HUD) != 0 || has_game_event(C.CODE.UNLOAD))
			return;

		// Check too much camera movenet.
		//
		if (CameraController.me.movement_range > 3)
			return;

		// Block left button while animating.
		//
		if (curr_animated_mesh != null)
			return;

		// Prevent picking while on game pause.
		if (is_game_paused())
			return;

		Vector3 pos = M.mouse_pos();
		if (HUD.me.is_belong_to_hud(pos.x, pos.y))
			return;


		// Perform action on left button if operation mode.
		//
		if (g_mode == GAMEMODE.OPERATE)
		{
			if (fire_pressed)
			{
				handle_pick_action(null, "fire", BTN_EVENT.UP);
				return;
			}

			GameObject obj = pick_mesh();
			if (obj != null)
			{
				SuperMesh sm = obj.GetComponent<SuperMesh>();
				string action = sm.get_action();
				if (action != null)
					handle_pick_action(sm, action, BTN_EVENT.UP);
			}
			return;
		}

		// Pick mesh, that contains in render queue.
		//
		GameObject new_mesh = pick_mesh();
		if (new_mesh == null)
			return;

		MeshInfo info = new_mesh.GetComponent<MeshInfo>();
		if (info == null)
			return;

		// Records the frame of this pick on the mesh.
		info.pick_frame = M.get_frame();

		// If double click on current mesh, do action on the mesh. Otherwise make it as current.
		//
		if (new_mesh == curr_mesh)
		{
			if (can_activate_current)
				activate_detail();
			else
			{
				if (g_mode == GAMEMODE.SUPER_GAME)
					handle_hud_btn(C.H.BTN_ACTIVATE, BTN_EVENT.UP, false);
			}
		}
		else
		{
			select_mesh(new_mesh, false);
			HUD.me.play_pick_sound();
		}
	}

	/// <summary>
	/// Create colliders after loading all configs.
	/// </summary>
	void create_collider_for_mesh(GameObject obj)
	{
		if (obj.collider != null)
			return;

		SuperMesh sm = obj.GetComponent<SuperMesh>();
		if (sm != null)
		{
			// Meshes with the top sm flag get no collider, and neither do their children.
			if (sm.test_sm_flag(C.MESH_IGNORE_BOX))
				return;

			// Meshes named "custom_..." get a collider only if they carry an action.
			if (sm.name.IndexOf("custom_") != 0 || sm.get_action() != null)
			{
				bool arrow = sm.test_sm_flag(C.MESH_ARROW);
				bool is_virtual = sm.test_sm_flag(C.MESH_VIRTUAL);
				// Arrow-flagged meshes need an Arrow component to be pickable.
				if (arrow && sm.GetComponent<Arrow>() == null)
					return;

				SuperMesh sm2 = sm.GetComponent<SuperMesh>();
				if (is_virtual == false)
				{
					bool is_simple = true;
					// Any non-unit scale or a listed box collider makes the mesh use a bounds box
					// instead of a mesh collider.
					if (sm.transform.localScale.x != 1.0f || sm.transform.localScale.y != 1.0f || sm.transform.localScale.z != 1.0f
							|| is_box_collider(sm.gameObject)
						) is_simple = false;

					sm.gameObject.layer = 0;

					if (is_simple)
					{
						MeshCollider mc = sm.gameObject.AddComponent<MeshCollider>();
						if (mc == null)
						{
							Debug.LogError("zero collider: " + sm.name);
							return;
						}

						MeshFilter f = sm.gameObject.GetComponent<MeshFilter>();
						if (f == null)
						{
							Debug.LogError("zero mesh filter: " + sm.name);
							return;
						}

						mc.sharedMesh = f.mesh;
					}
					else
					{
						Mesh mesh = sm.gameObject.GetComponent<MeshFilter>().mesh;
						BoxCollider bc = sm.gameObject.AddComponent<BoxCollider>();
						if (bc == null)
						{
							Debug.LogError("zero collider: " + sm.name);
							return;
						}

						bc.center = mesh.bounds.center;
						bc.size = mesh.bounds.size;
					}
				}
				else	// for 'fire all' meshes
				{
					// Fire-all meshes get no collider; they are marked and their renderer is
					// hidden.
					sm2.set_sm_flag(C.MESH_VIRTUAL, true);

					// Hide renderers for fire all.
					sm2.renderer.enabled = false;
				}
			}
		}

		// Recursion reaches every descendant, including children of meshes skipped above; only the
		// early returns stop it.
		foreach (Transform child in obj.transform)
			create_collider_for_mesh(child.gameObject);
	}

	bool is_box_collider(GameObject obj)
	{
		// Without a list, names containing "Spring" or "spring" are used as the box collider rule.
		if (box_colliders == null)
			return (obj.name.Contains("Spring") || obj.name.Contains("spring"));

		// Box collider list is created in function below.
		return box_colliders.IndexOf(obj) >= 0;
	}

	void create_colliders()
	{
		box_colliders = new List<GameObject>();

		if (a_scaled != null)
		{
			string[] lines = a_scaled.text.Split(new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

			foreach (string s in lines)
			{
				MeshRenderer mr = find_mesh_by_full_name(s);
				if (mr != null)
					box_colliders.Add(mr.gameObject);
				else
					Debug.LogError("*** box collider not found: " + s);
			}
		}
		else
			Console.echo("*** a_scaled not defined !");

		create_collider_for_mesh(this.gameObject);
		// The list is dropped after use, so later calls of is_box_collider fall back to the name
		// rule.
		box_colliders.Clear();
		box_colliders = null;
	}

	/// <summary>
	/// Apply meshes flags.
	/// </summary>
	void load_config()
	{
		g_last_frame = 0;
		TextAsset config = a_config;
		M.assert(config != null);

		string[] parts = config.text.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string s in parts)
		{
			string str = s.Trim();
			if (str.StartsWith("//", StringComparison.Ordinal))
				continue;

			// rearrange - remove quotes and find meshes
			string[] cells = str.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < cells.Length; i++)
				cells[i] = cells[i].Trim(new char[]{'\"'});
			int num_cells = cells.Length;
			if (num_cells < 4)
				continue;

			// int.Parse throws on a non-numeric first cell, which aborts the whole config load
			// rather than skipping the line.
			int num_frame = int.Parse(cells[0]);
			if (num_frame < 1)
				continue;

			string name = cells[1];
			MeshRenderer mr = find_mesh_by_full_name(name);
			if (!mr)
				continue;

			MeshInfo info = mr.gameObject.AddComponent("MeshInfo") as MeshInfo;
			info.init_from_blocks(cells);
		}

		///////////////////////////////////////////////
		/// LOAD EDGES

		// Wireframes for meshes, loaded from external file.
		//
		if (a_edges != null)
		{
			Stream s = new MemoryStream(a_edges.bytes);
			BinaryReader br = new BinaryReader(s);
			
			// The edges data is a sequence of records: a file signature, a record count, then per
			// mesh a record signature, a length-prefixed name followed by one terminating char,
			// and the wire data read by load_wire_from_bin.
			uint signature = br.ReadUInt32();
			M.assert(signature == 0xABCD0001);

			uint num = br.ReadUInt32();
			for (uint j = 0; j < num; j++)
			{
				signature = br.ReadUInt32();
				M.assert(signature == 0xABCD0002);

				int len = br.ReadInt32();
				char[] chars = br.ReadChars(len);
				br.ReadChar(); // zero char
				string str_name = new string(chars);

				MeshRenderer mr = find_mesh_by_full_name(str_name);
				if (mr == null)
				{
					Debug.LogError("Loading edges. Mesh not found: " + str_name);
					// Records are read sequentially from one stream, so after a lookup failure the
					// reader position is unknown and the remaining records are abandoned with
					// break rather than continue.
					break;
				}

				SuperMesh sm = mr.GetComponent<SuperMesh>();
				if (sm == null)
					sm = mr.gameObject.AddComponent<SuperMesh>();

				bool ret = sm.load_wire_from_bin(br, mr.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds);
				if (!ret)
				{
					Debug.LogError("Loading edges. Failed to load mesh edges: " + str_name);
					break;
				}
			}
		}

		///////////////////////////////////////////////
		/// linked lists binding
		///
		foreach (MeshRenderer mr in gcic_MeshRenderer)
		{
			MeshInfo info = mr.GetComponent<MeshInfo>();
			if (info == null)
				continue;

			// Meshes with both frames zero take no part in the sequence, so their dependency and
			// companion ids are never bound.
			if (info.first_frame == 0 && info.last_frame == 0)
				continue;

			// Binding of 'depends' list.
			//
			for (int i = 0; i < info.depends_ids.Length; i++)
			{
				int next_id = info.depends_ids[i];
				// Ids of zero or below are treated as empty slots in the list.
				if (next_id <= 0)
					continue;
				MeshRenderer child_mr = find_mesh_by_id(next_id);
				if (child_mr == null)
					continue;
				
				MeshInfo child_info = child_mr.GetComponent<MeshInfo>();
				if (child_info)
				{
					info.depend_meshes.Add(child_info);
					// The inverse list is filled here, so each dependency is recorded on both
					// sides.
					child_info.depend_meshes_inv.Add(info);
				}
			}

			// Binding of 'companions' list.
			if (info.companions_ids != null)
			{
				for (int i = 0; i < info.companions_ids.Length; i++)
				{
					int comp_id = info.companions_ids[i];
					if (comp_id <= 0)
						continue;
					MeshRenderer comp_mr = find_mesh_by_id(comp_id);
					if (comp_mr == null)
						continue;
				
					MeshInfo comp_info = comp_mr.GetComponent<MeshInfo>();
					if (comp_info)
					{
						info.companions.Add(comp_info);
					}
				}
			}
		}
	}

	void load_sequences()
	{
		TextAsset text = a_sequences;
		M.assert(text != null);

		seq = new ModelSeq();

		seq.parse(text);
	}

	/// <summary>
	/// Return true if now we are disassembling, otherwise we are assembling, false.
	/// </summary>
	/// <returns></returns>
	public bool is_disassembly()
	{
		int d = -1;
		if (g_force_disassembly)
			d = 1;
		else if (g_mode == GAMEMODE.ASSEMBLY)
			d = 0;
		else
		{
			GAME_STATE t = GS;

			// else determine it from game state
			int k = GS_depth - 1;
			while (d < 0)
			{
				switch (t)
				{
					case GAME_STATE.RUNNING:
					case GAME_STATE.STARTING:
						d = 1;
						break;

					case GAME_STATE.RUNNING_ASM:
						d = 0;
						break;
				}
				if (k < 0)
					break;

				t = GS_stack[k];
				--k;
			}

			// d stays -1 when no deciding state is on the stack; the stack is logged and the
			// result falls back to assembly (false), unless g_force_revert flips it.
			if (d < 0)
			{
				Debug.LogError("Can't determine is disassembly or not. Game modes stack:");
				Debug.Log("  " + GS);
				for (int i = GS_depth-1; i >= 0; i--)
					Debug.Log("  " + GS_stack[i]);
			}
		}

		bool is_disasm = d > 0;
		if (g_force_revert)
			is_disasm = !is_disasm;

		return is_disasm;
	}

	/// <summary>
	/// Detach detail with hierarchical detach of childs (original mesh can be used as replacer mesh, for example).
	/// </summary>
	public int detach_detail(bool simulate)
	{
		int num_parts = 0;
		if (curr_animated_mesh != null)
			return num_parts;

		GameObject c = curr_mesh;
		MeshInfo i = c.GetComponent<MeshInfo>();

		// Hide out 'C'-sprite.
		//
		if (!simulate)
			i.show_out_arrow(false);

		hide_mesh(c, false, i.auto_show_childs());
		
		// Counts detaches since reset_game zeroed it.
		detach_frame++;

		// flag 'is off' to parent
		i.set_detached(false);

		if (!simulate)
		{
			play_animation(curr_mesh, 1);
		}
		else	// simulate detach
		{
			// In simulation nothing is animated; the mesh's last_frame is returned and the part is
			// recorded in detach_order instead.
			num_parts = i.last_frame;
			detach_order.Add(i);
		}

		history.Add(get_curr_info());

		return num_parts;
	}

	/// <summary>
	/// Hierarchical attach detail and it's childs.
	/// </summary>
	public void attach_detail()
	{
		if (curr_animated_mesh != null)
			return;

		if (curr_mesh == null)
			return;

		GameObject c = curr_mesh;
		MeshInfo i = c.GetComponent<MeshInfo>();

		// Hide in 'C'-sprite.
		//
		i.show_in_arrow(false);

		hide_mesh(c, false, i.auto_show_childs());

		i.h_flags &= ~C.DA_MESH_DETACHED;

		// Do animate.
		play_animation(curr_mesh, -1);

		history.Add(get_curr_info());
	}

	public void hide_mesh(GameObject m, bool hide, bool and_childs = false)
	{
		m.GetComponent<SuperMesh>().set_visible(!hide);
		if (!and_childs)
			return;

		foreach (Transform tr in m.transform)
		{
			if (tr.gameObject.renderer == null)
				continue;

			hide_mesh(tr.gameObject, hide, true);
		}
	}

	/// <summary>
	/// If simulate is true, skip not necessary things.
	/// </summary>
	private void select_mesh(GameObject mesh, bool simulate)
	{
		g_hl_anim_enabled = true;

		if (mesh == curr_mesh)
			return;

		MeshInfo info = mesh ? mesh.GetComponent<MeshInfo>() : null;
		if (mesh)
			hide_mesh(mesh, false, info.auto_show_childs());
		clear_mesh_selection(simulate);

		if (!mesh)
			return;

		// Set current mesh.
		set_curr_mesh(mesh);

		// Highlight current mesh.
		info.set_sm_flag(C.MESH_HIGHLIGHTED, true);

		// Special cases.
		//
		if (simulate)
			return;

		info.highlight_non_detachable();

		// Detach mode: highlight childs in case of raw mesh (parent not detached), or partial disassembly in progress.
		// Assemble mode: highlight childs in case of detached meshes, but don't highlight underscored meshes 
		//                        (because of themselves it's childs from another gorup).
		bool underscored_group = false;
		if (is_disassembly())
			underscored_group = !MeshInfo.is_detached(mesh);
		else
			underscored_group = MeshInfo.is_detached(mesh) && !MeshInfo.has_attachable_childs(mesh) || mesh.name[0] == '_';

		if ((info.h_flags & C.DA_MESH_SOLID) != 0 && underscored_group)
			info.highlight_childs();

		// Companions highlight.
		//
		if ((info.h_flags & C.DA_MESH_COMPANIONS) != 0)
		{
			bool dis = is_disassembly();
			// When disassembling, companions are highlighted only while h_flags bit 1 is clear.
			if (dis == false || (info.h_flags & C.DA_MESH_DETACHED) == 0)
				info.highlight_companions();
		}

		// Focus.
		if (cv_autofocus.get_int() == 1 && can_activate_current)
			focus_curr_mesh();

		// Show left/right arrow icon.
		//
		select_mesh_interface();
	}

	/// <summary>
	/// Extract mesh animation focus. Return camera focus angles or null if not defined.
	/// </summary>
	float[] get_mesh_af(GameObject m)
	{
		if (!m)
			return null;

		MeshInfo h = m.GetComponent<MeshInfo>();
		if (!h)
			return null;

		if (is_disassembly())
			return (h.h_flags & C.DA_MESH_AF_SPEC) != 0 ? h.af : null;
		else
			return (h.h_flags & C.DA_MESH_AF2_SPEC) != 0 ? h.af2 : null;
	}

	/// <summary>
	/// Clears current mesh and it's highlighted childs.
	/// </summary>
	public void clear_mesh_selection(bool simulate = false)
	{
		highligted_meshes.Clear();
		set_supermesh_flags(C.MESH_HIGHLIGHTED, false);

		if (curr_mesh && !simulate)
		{
			MeshInfo info = get_curr_info();
			info.show_in_arrow(false);
			info.show_out_arrow(false);
		}

		set_curr_mesh(null);

		if (!simulate)
		{
			build_wireframed_meshes_list();
			configure_hud_elems(false);
		}
	}

	void mark_sniper_green()
	{
		HUD.me.set_elem_colors_h(C.H.SNIPER, C.me.green_50, C.me.green_75);
	}

	public void mark_sniper_red()
	{
		HUD.me.set_elem_colors_h(C.H.SNIPER, C.me.red_60, C.me.red_80);
		
		HUD.me.animate_scale((uint)C.H.SNIPER, 4.0f, 0.25f, ivy_anim_t.ANIMF_INVERT);
	}

	public void set_curr_mesh(GameObject mesh)
	{
		curr_mesh = mesh;
		can_activate_current = false;
		if (mesh != null)
		{
			// need_red is captured before the miss is counted, so the sniper turns red only on the
			// first miss of a clean run with no hints.
			bool need_red = (num_misses.get_val() == 0 && num_hints.get_val() == 0);
			// Normal handle in game, hardcore or sniper.
			if (g_mode != GAMEMODE.SUPER_GAME)
			{
				can_activate_current = MeshInfo.can_activate_mesh(mesh);
				if (!can_activate_current)
					num_misses.inc(1);
			}
			// In super game mode only wrong clicking is tolereted.
			else if (!MeshInfo.can_activate_mesh(mesh))
				num_misses.inc(1);

			if (need_red && num_misses.get_val() > 0)
				mark_sniper_red();
		}
	}

	/// <summary>
	/// Show left/right arrow icon.
	/// </summary>
	public void select_mesh_interface()
	{
		if (can_activate_current)
		{
			MeshInfo info = get_curr_info();
			if (is_disassembly())
				info.show_out_arrow(true);
			else
				info.show_in_arrow(true);
		}

		// The wireframe list is rebuilt only while state_flags has no C.GAME_STATE_ONEPART bit.
		if ((state_flags & C.GAME_STATE_ONEPART) == 0)
			build_wireframed_meshes_list();
		configure_hud_elems(false);
	}
}

/*
 * Animates the detaching and re-attaching of model parts and handles the game rules around each
 * animation. activate_detail starts a move. play_animation seeds the frame cursor DA_frame.
 * update_animation then advances the cursor every tick, samples the model, fires frame ops and
 * steers the camera. When the cursor reaches its end frame, update_animation updates the
 * parts_left counter and raises completion events. curr_animated_mesh acts as a busy marker:
 * activate_detail, activate_hint and revert_action do nothing while it is set, and
 * update_animation clears it at the end frame. The rest of the file covers hint selection, undo
 * through history, wireframe lists, instant rewinding to the disassembled state, x-ray filtering,
 * magazine bullet animation, custom barrel and plate cycling, and named custom frame ops.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public partial class Disasm : BasicGame
{
    #region acivate_detail

	/// <summary>
	/// Starts one move of the current detail: a detach while in disassembly mode, an attach
	/// otherwise. Nothing happens while another mesh is still playing.
	/// </summary>
	public void activate_detail()
	{
		if (curr_animated_mesh != null)
			return; // already animating do nothing

		if (is_disassembly())
			detach_detail(false);
		else
			attach_detail();
	}

    /// <summary>
    /// dir &gt; 0 plays the mesh forward from first_frame, anything else plays backward from
    /// last_frame. Highlight animation stays off until update_animation reaches the end frame and
    /// sets g_hl_anim_enabled back to true.
    /// </summary>
    public void play_animation(GameObject mesh, int dir)
	{
        g_hl_anim_enabled = false;
		curr_animated_mesh = mesh;
		curr_anim_direction = dir;
		MeshInfo info = mesh.GetComponent<MeshInfo>();

		// Example: first_frame 10, last_frame 40, dir -1 gives DA_frame 40, and update_animation
		// then counts down toward 10.
		DA_frame = dir > 0 ? info.first_frame : info.last_frame;
        reset_model_frame(DA_frame, info, dir);
	}

    public void reset_model_frame(float frame, MeshInfo info, int dir)
    {
        // last_frame keeps the truncated integer frame. update_animation later fires frame ops
        // starting from this value.
        last_frame = (int)frame;
        execute_frame_ops(last_frame, string.Empty, false, dir);
        set_model_frame(frame);
    }

    /// <summary>
    /// Takes the mesh from get_curr_info, not from curr_animated_mesh. The current mesh and every
    /// companion are registered on the "disasm" channel before sampling, so companions follow the
    /// same frame.
    /// </summary>
    public void set_model_frame(float frame)
    {
		MeshInfo info = get_curr_info();

		if (info != null)
		{
			add_mixing_transform(info.transform, 0, true, "disasm");

			// mark companions
			if (info.companions.Count > 0)
				foreach(MeshInfo m in info.companions)
					add_mixing_transform(m.transform, 0, true, "disasm");
		}

        // Samples at the fractional frame, so eased frames between integers still move the model
        // smoothly.
        CMT.sample(frame, "disasm");
    }

	/// <summary>
	/// Called every tick. It returns early while a HUD modal is open, while nothing is animating,
	/// or while the in-game menu is shown.
	/// </summary>
	public void update_animation()
	{
		// does not work from HUD state change due weird restore states algorithm
		if (HUD.me.get_curr_modal() > 0)
			return;

		if (curr_animated_mesh == null)
			return;

		if (GS == GAME_STATE.WND_INGAME_MENU)
			return;


        MeshInfo info = get_curr_info();
		bool forward = curr_anim_direction > 0;

		float dt = delta_time_w_slowdown();

		bool reached_goal = false;

        if (forward)
        {
            // Advances 25 frames per second, scaled by anim_speed and the slowed delta. Example:
            // anim_speed 2 and dt 0.02 give 1 frame per tick. The clamp makes the equality test
            // below exact at the end frame.
            DA_frame += 25f*info.anim_speed*dt;
            M.CLAMP_HI(ref DA_frame, info.last_frame);
			reached_goal = DA_frame == info.last_frame;
        }
        else
        {
            // Reverse playback uses the same rate toward first_frame. The low clamp lets
            // reached_goal become true exactly at first_frame.
            DA_frame -= 25f*info.anim_speed*dt;
            M.CLAMP_LO(ref DA_frame, info.first_frame);
			reached_goal = DA_frame == info.first_frame;
        }

		// calc smooth dest frame
		float dest_frame = DA_frame;
		
		// DA_frame itself stays linear and only the sampled frame is eased. Once the goal is
		// reached the exact end frame is used, so the smoothing never leaves the model short of
		// it. Meshes flagged DA_MESH2_NO_SMOOTH skip the easing.
		if (!reached_goal && (info.h_flags2 & C.DA_MESH2_NO_SMOOTH) == 0)
			dest_frame = M.smooth_step_r(DA_frame, info.first_frame, info.last_frame);

		// Frame ops fire for the span from the previous truncated frame to the new one. last_frame
		// moves only afterwards, so the next tick starts where this one ended.
		update_frame_ops(last_frame, dest_frame, string.Empty);
		
		last_frame = (int)dest_frame;
		
		// calc current frame
        set_model_frame(dest_frame);

		// refocus camera? 
		// not in supergame - highlights differ

        if (g_mode != GAMEMODE.SUPER_GAME)
        {
            // switch compares whole values, so a mask matching no case, for example with several
            // bits set, leaves the camera untouched.
            uint opmask;

            if (forward)
                opmask = info.h_flags & C.DA_MESH_FOLLOW;
            else
            {
                // Reverse playback reads the ASM_FOLLOW bits of h_flags instead of the FOLLOW bits.
                // When none of those bits is set, DA_MESH_FOLLOW_ROT is used.
                opmask = info.h_flags & C.DA_MESH_ASM_FOLLOW;
                if (opmask == 0)
                    opmask = C.DA_MESH_FOLLOW_ROT;
            }

            // do not touch camera in microdetails
            if (cv_autofocus.get_int() == 1)
                switch (opmask)
                {
                    case C.DA_MESH_FOLLOW_NON: break;
                    case C.DA_MESH_ASM_FOLLOW_NON: break;
                    // Pan modes move the camera pan point onto the centre of the sphere around the
                    // highlighted meshes.
                    case C.DA_MESH_FOLLOW_PAN: case C.DA_MESH_ASM_FOLLOW_PAN:
                        CameraController.me.ivy_scene.set_panv(highlighted_sphere().center);
                        break;
                    // Rotate modes make that centre the orbit target instead.
                    case C.DA_MESH_FOLLOW_ROT: case C.DA_MESH_ASM_FOLLOW_ROT:
                        CameraController.me.ivy_scene.set_abs_target(highlighted_sphere().center);
                        break;
                    default: break;
                }
        }

		// Everything below runs once, on the tick the end frame is reached.
		if (!reached_goal)
			return;

		g_hl_anim_enabled = true;

		// time to invalidate
		curr_animated_mesh = null;

		if (forward)
		{
			// num_detached_parts also marks the detached meshes, so it must run before selection
			// is cleared further down.
			int num_detached = num_detached_parts();
			parts_left.dec(num_detached);

			print_parts();

			// Completion needs the forward playback to match disassembly mode. The event is queued
			// with a 2.5 s delay after a 0.5 s refocus on the start angles.
			if (parts_left.equal(0) && forward == is_disassembly())
			{
				focus_model(0.5f, seq.start_angles);
				add_game_event(2.5f, C.CODE.DISASM_COMPLETED, null, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
			}
			else
			{
				// The next mesh is the first chains_ids entry if it can be activated, otherwise
				// the best activatable chained mesh. Selecting one resets reached_goal, so the
				// selection is not cleared below.
				if (casual_mode) // catch chains in casual mode - animation looks good
				{
					chain_mesh = null;
					MeshRenderer mr = info.chains_ids != null ? find_mesh_by_id(info.chains_ids[0]) : null;
					if (mr != null && MeshInfo.can_activate_mesh(mr.gameObject, 0))
						chain_mesh = mr.gameObject;
					if (chain_mesh == null) // choose one of activable
						chain_mesh = choose_activable_mesh(true);

					if (chain_mesh != null)
					{
						select_mesh(chain_mesh, false);
						reached_goal = false;
					}
				}
			}
		}
		else // reorganize ending
		{
			// After reverse playback, the DETACHED flag is cleared on highlighted detached meshes.
			// Meshes that have a real frame range and belong to curr_mesh keep the flag.
			foreach(MeshRenderer mr in gcic_MeshRenderer)
			{
				MeshInfo m = mr.gameObject.GetComponent<MeshInfo>();
				if (m == null)
					continue;

				if ((m.get_sm_flags() & C.MESH_HIGHLIGHTED) == 0)
					continue;

				if ((m.h_flags & C.DA_MESH_DETACHED) == 0)
					continue;

				if (m.last_frame > m.first_frame && m.have_parent(curr_mesh))
					continue;

				m.h_flags &= ~C.DA_MESH_DETACHED;
			}

			info = get_curr_info();
			info.h_flags &= ~C.DA_MESH_DETACHED;
            
            // num_detached_parts counts a DETACHED mesh only when its h_detach_frame equals
            // detach_frame. Bumping it here stops older marks from counting in the next detach.
            detach_frame++;			// to support > 32 meshes in editor scenes

			// Adds back the count that num_detached_parts stored on this mesh when it was
			// detached.
			parts_left.inc(info.h_num_detached_on_disasm);

			print_parts();

			// Assembly is complete when parts_left is back at total_parts.
			if (parts_left.get_val() == total_parts.get_val() && forward == is_disassembly())
			{	
				focus_model(0.5f, seq.start_angles);
				add_game_event(2.5f, C.CODE.ASM_COMPLETED, null, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
			}
		}
		
		// Skipped when casual mode has just chained a new selection.
		if (reached_goal) // little optimize
			clear_mesh_selection(false);

        if ((state_flags & C.DISASM_STATE_AUTOHINT) != 0)
            activate_hint(false);
	}

    /// <summary>
    /// Returns a bounding sphere for camera focus. It grows around curr_mesh alone for SOLO_BOX
    /// meshes, or else around every visible, highlighted, non-virtual mesh, and around the mode's
    /// arrow when allowed. highligted_meshes is cleared on each call and refilled with the meshes
    /// used.
    /// </summary>
    sphere_t highlighted_sphere()
    {
        highligted_meshes.Clear();

        box_t box = new box_t();
        sphere_t bs = new sphere_t();


        bool update_sphere = true;

        if (update_sphere)
            bs.set_invalid();
        else
            box.set_invalid();

        // активный меш
        MeshInfo info = curr_mesh ? get_curr_info() : null;
        bool focus_arrows_only = (info.h_flags2 & C.DA_MESH2_FOCUSARROWSONLY) != 0 && can_activate_current;
        if (info != null && !focus_arrows_only)
        {
            // если зацеплен - подсветить сам меш
            if (info && (info.h_flags2 & C.DA_MESH2_SOLO_BOX) != 0)
            {
                if (update_sphere)
                    bs.resize_mesh(curr_mesh);
                else
                    box.resize_mesh(curr_mesh);
            }
            else // добавить цепляемые меши
                foreach (MeshRenderer mr in gcic_MeshRenderer)
                {
                    MeshInfo m = mr.gameObject.GetComponent<MeshInfo>();
                    if (m == null)
                        continue;

                    // Meshes that are not highlighted, and virtual meshes, never widen the sphere.
                    if ((m.get_sm_flags() & C.MESH_HIGHLIGHTED) == 0 || (m.get_sm_flags() & C.MESH_VIRTUAL) != 0)
                        continue;

                    if (!m.is_visible(true))
                        continue;

                    highligted_meshes.Add(m);

                    if (update_sphere)
                        bs.resize_mesh(mr.gameObject);
                    else
                        box.resize_mesh(mr.gameObject);
                }
        }


        if (info != null && can_activate_current)
        {
            // если на шторке - подсветка стрелок
            if ((info.h_flags & C.DA_MESH_FOCUSARROWS) != 0 || focus_arrows_only)
            {
                // Disassembly focuses on the mesh's out_arrow and assembly on its in_arrow. A null
                // arrow adds nothing.
                Arrow arr = is_disassembly() ? info.out_arrow : info.in_arrow;
                if (arr != null)
                {
                    if (update_sphere)
                        bs.resize_mesh(arr.gameObject);
                    else
                        box.resize_mesh(arr.gameObject);
                }
            }
        }
        
		if (update_sphere)
            return bs;

		Vector3 center = box.get_center();
		float radius = Vector3.Distance(center, box.vmin);

		bs.setv(center, radius);

		return bs;
    }

    /// <summary>
    /// If the current mesh can be activated, this only animates the camera onto it. Otherwise it
    /// picks and selects the best activatable mesh and charges a hint. It returns false while a
    /// mesh is animating, when no mesh can be activated, or when the confirmation window was opened
    /// instead.
    /// </summary>
    public bool activate_hint(bool ask_confirm)
    {
		if (curr_animated_mesh != null)
			return false;
		
		if (curr_mesh != null && can_activate_current)
            animate_focus(highlighted_sphere(), 0.5f, get_mesh_af(curr_mesh));
        else
        {
			GameObject gobj = choose_activable_mesh();			
			if (gobj == null)
				return false;

			// The first hint in GAME mode, when confirmation is asked, opens WND_CONFIRM_HINT and
			// charges nothing. The previous game state is pushed first so it can be restored.
			if (g_mode == GAMEMODE.GAME && num_hints.equal(0) && ask_confirm)
			{
				HUD.me.play_btn_sound();
				push_gamestate();
				set_gamestate(GAME_STATE.WND_CONFIRM_HINT);
				return false;
			}

			// Evaluated before the increment, so need_red is true only for the first hint of a run
			// with no misses.
			bool need_red = num_misses.get_val() == 0 && num_hints.get_val() == 0;

			num_hints.inc(1);

			if (need_red)
				mark_sniper_red();

			if (g_mode == GAMEMODE.GAME)
			{
				// Each hint in GAME mode adds 30 to the timer of the current phase.
				if (is_disassembly())
					disasm_time.inc(30);
				else
					asm_time.inc(30);
			}

			select_mesh(gobj, false);		// select suggested mesh
        }

        return true;
    }

    /// <summary>
    /// Collects every mesh that can_activate_mesh accepts, only DA_MESH2_CHAINED ones when
    /// chained_only is set, and returns the one the comparer sorts first. Returns null when none
    /// qualify.
    /// </summary>
    GameObject choose_activable_mesh(bool chained_only = false)
    {
        // get all arrows that can any mesh be disassembled
        List<MeshInfo> infos = new List<MeshInfo>();
        foreach (MeshInfo info in gcic_MeshInfos)
        {
            if (chained_only && (info.h_flags2 & C.DA_MESH2_CHAINED) == 0)
                continue;

            if (!MeshInfo.can_activate_mesh(info.gameObject, 0))
                continue;

            infos.Add(info);
        }

        if (infos.Count == 0)
            return null;

        // use comparer to choose the best one
        infos.Sort(new activable_mesh_comparer_t());

        return infos[0].gameObject;
    }

	// counts detachable parts only - with SuperMesh component or without; but in scenes
	// if SuperMesh removed loaded asset's sm_flags is select in blender
	int num_detachable_parts()
	{
		// In the editor, the text asset is read line by line. Blank lines are dropped and each
		// remaining line must hold at least two whitespace-separated words, the second being a
		// mesh true_name.
		List<string> orig_detachs = null;

		if (g_mode != GAMEMODE.FIELD_STRIP)
		{
			if (Application.isEditor && a_detachables != null)
			{
				orig_detachs = new List<string>();
				string[] sstart = a_detachables.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string s in sstart)
				{
					string[] split = s.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					orig_detachs.Add(split[1]); // treat second word as function text
				}
			}
			else
				Debug.LogWarning("Original detachables list empty");
		}

		int dpart = 0;
		foreach (MeshInfo info in gcic_MeshInfos)
		{
			bool detachable = info.is_mesh_detachable();
			
			if (!detachable)
				continue;

			dpart++;

			if (orig_detachs != null)
			{
				// Each match removes one entry, so a name listed twice must match two meshes.
				// Unmatched meshes and leftover names are logged, but the returned count ignores
				// the list.
				int index = orig_detachs.IndexOf(info.true_name);
				if (index < 0)
					Debug.LogError("Detachable not found in the original list: '" + info.true_name + "' (" + info.name + ")");
				else
					orig_detachs.RemoveAt(index);
			}
		}

		if (orig_detachs != null && orig_detachs.Count > 0)
		{
			Debug.LogError("Some of original detachables not recognized:");
			foreach (string s2 in orig_detachs)
				Debug.Log("    " + s2);
		}

		return dpart;
	}

    /// <summary>
    /// Walks upward from info, starting with info itself. It returns false as soon as a mesh with
    /// first_frame &lt; last_frame is met, true on reaching parent, and false at the root. Example:
    /// a child with frames 0..0 directly under parent returns true.
    /// </summary>
    public bool is_empty_chain(MeshInfo info, GameObject parent)
    {
        while (info.has_parent())
        {
            if (info.first_frame < info.last_frame)
                return false;
            if (info.transform.parent.gameObject == parent)
                return true;
            info = info.transform.parent.GetComponent<MeshInfo>();
            M.assert(info);
        }

        return false;
    }

	// only for disassembled object; if failed to find - don't revert
	public int num_detached_parts()
	{
        // Requires a current mesh. It asserts and returns 0 otherwise.
        if (curr_mesh == null)
        {
            M.assert(false);
            return 0;
        }

        int dparts = 0;
		foreach (MeshInfo info in gcic_MeshInfos)
		{
            if ((info.h_flags & C.DA_MESH_NON_DETACH) != 0)
                continue;
            
            if (info.test_sm_flag(C.MESH_VIRTUAL))
                continue;

            // Descendants linked to curr_mesh only through frameless meshes detach together with
            // it and are counted even if not highlighted.
            if (is_empty_chain(info, curr_mesh))
            {
                info.set_detached(true);
                dparts++;
                continue;
            }

            if ((info.get_sm_flags() & C.MESH_HIGHLIGHTED) == 0)
                continue;

            // revert state set in highlight calc section
			if ((info.h_flags & C.DA_MESH_DETACHED) != 0)
			{
                // Already-detached meshes count only when they were marked in the current
                // detach_frame.
                if (info.h_detach_frame == detach_frame)
						dparts++;
			}
            else
                if (info.depends_ids.Length == 0 && info.transform.parent.gameObject == curr_mesh)
                {
                    info.set_detached(true);  // stupid approach - mark future parts as yellow
                    dparts++;
                }
        }

        // A zero count leaves the stored h_num_detached_on_disasm unchanged.
        if (dparts == 0)
            return 0;
		
        get_curr_info().h_num_detached_on_disasm = dparts;

        return dparts;
	}

    #endregion // detachs

    #region revert actions

    /// <summary>
    /// In disassembly an undo needs at least one removed part; in assembly it needs at least one
    /// part still left.
    /// </summary>
    public bool can_revert_action()
    {
        if (is_disassembly())
            return parts_left.get_val() < total_parts.get_val();

        return parts_left.get_val() > 0;
    }

    /// <summary>
    /// Pops the newest history entry and selects it again with g_force_revert set only for that
    /// call. While a REVERT event is queued, further calls return without action.
    /// </summary>
    public void revert_action()
    {
		if (curr_animated_mesh != null)
			return;
		
		if (has_game_event(C.CODE.REVERT))
			return;
		
		if (history.Count == 0)
            return;

        MeshInfo info = history[history.Count - 1];
        history.RemoveAt(history.Count - 1);

		g_force_revert = true;
		select_mesh(info.gameObject, false);
		g_force_revert = false;

		add_game_event(0.5f, C.CODE.REVERT, null, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
    }

    #endregion // revert actions

    #region highlight meshes

    /*
    * highlight item:
    *      purple - visible
    *      magenta - arrow
    *      green - hidden, can open
    * curr_mesh - white
    * 
    * Useable states: 
    *      1. Chain at remove: useable meshes - curr_mesh only => meshes fetched by MF_HIGHLIGHT_CHAIN which are (MI_VISIBLE and on top of model) and notices as chains (chain_action one)
    *      2. Chain at put: useable meshes - arrow and meshes fetched by MF_HIGHLIGHT_CHAIN which only are MI_VISIBLE notices as chains (chain_action one)
    *      2b. Last chain at put: highlight arrow
    *      3. Take chain or lock at remove: useable meshes: arrow and meshes fetched by MF_HIGHLIGHT_CHAIN which only are MI_VISIBLE notices as action (BE or LD)
    *      4. Put at put: arrow only
    */
    public void build_wireframed_meshes_list()
    {
        // do_add is true when GAME_STATE_ONEPART is set. In that state a mesh that is not
        // highlighted is still added if it or any ancestor can be activated. Only meshes carrying
        // a SuperMesh are considered.
        wireframed_meshes.Clear();

        bool do_add = !((state_flags & C.GAME_STATE_ONEPART) == 0);
        bool can_highlight = can_activate_current || g_mode == GAMEMODE.SUPER_GAME;

        if (can_highlight || do_add)
        {
            foreach (MeshInfo info in gcic_MeshInfos)
            {
                SuperMesh sm = info.GetComponent<SuperMesh>();
                if (!sm)
                    continue;

                bool hasf = can_highlight && (info.get_sm_flags() & C.MESH_HIGHLIGHTED) != 0;

                if (!hasf && do_add) // special maneuvers for m16
                {
                    hasf = MeshInfo.can_activate_mesh(info.gameObject, 0);

                    GameObject go = info.gameObject;

                    while (!hasf)
                    {
                        if (go.transform.parent == null)
                            break;
                        go = go.transform.parent.gameObject;
                        hasf = MeshInfo.can_activate_mesh(go, 0);
                    }
                }

				if (hasf)
					wireframed_meshes.Add(sm);
            }
        }


		// add all arrows
        Arrow[] arrs = GetComponentsInChildren<Arrow>();
        foreach(Arrow a in arrs)
        {
			if (!a.gameObject.GetComponent<SuperMesh>().is_visible(true))
				continue;

			SuperMesh sm = a.gameObject.GetComponent<SuperMesh>();
            if (!sm)
                continue;

            wireframed_meshes.Add(sm);
        }
    }

    private void hide_arr_btns()
    {
        // Deletes one HUD element per arrow icon, at consecutive ids from BTN_OP_ARR_1. Example:
        // g_num_arr_icons 3 removes BTN_OP_ARR_1 and the two ids after it. g_current_arr is then
        // reset to -1.
        C.H btoff = C.H.BTN_OP_ARR_1;

        for (int i = 0; i < g_num_arr_icons; i++)
        {
            HUD.me.delete_by_id(btoff);
            btoff++;
        }

        g_current_arr = -1;
    }

    void MeshInfo_force_h_flags(uint flag, bool b)
    {
        // The given flag of h_flags is set or cleared on every mesh.
        foreach (MeshInfo m in gcic_MeshInfos)
            M.SET_FLAG(ref m.h_flags, flag, b);
    }

	/// <summary>
	/// Detaches every part instantly. Each pass selects the best activatable mesh, detaches it with
	/// the instant flag, lowers parts_left, and clears the selection. The loop ends only when no
	/// activatable mesh remains. max_frame keeps the highest frame returned by detach_detail.
	/// </summary>
	public void rewind_anims_to_disasm()
	{
		int max_frame = 0;

		g_force_disassembly = true;

		detach_order.Clear();

		while (true)
		{
			GameObject go = choose_activable_mesh();
			if (!go)
				break;

			select_mesh(go, true);
			int lframe = detach_detail(true);
			M.set_max(ref max_frame, lframe);

			parts_left.dec(num_detached_parts());

			clear_mesh_selection(true);
		}

		// return cyl to initial state
		set_model_frame(g_last_frame);

		// revert frame operations
		for (int i = 0; i < detach_order.Count; i++)
		{
			MeshInfo mi = detach_order[i];
			for (int f = mi.first_frame; f <= mi.last_frame; f++)
				execute_frame_ops(f, string.Empty, true, 1);
		}

		g_force_disassembly = false;

        // A final backward op pass runs at the highest frame reached.
        execute_frame_ops(max_frame, string.Empty, false, -1); // last_param argument doesn't matter

		print_parts();
	}


	#endregion // highlight meshes

	#region cylinder and bullets

	public void show_bullets(bool show)
	{
        // Shows or hides meshes matching each of these name masks, plus one model-specific mesh
        // for the ak47 and mp5 models.
        string[] bullets = new string[] { "Case_", "Bullet_1", "case_", "bullet_" };
        foreach(string s in bullets)
            show_meshes_by_mask(s, show);

        if (is_model("ak47"))
            show_meshes_by_mask("magazine_plate", show);
        if (is_model("mp5"))
            show_meshes_by_mask("as31", show);
    }

	public bool is_model(string identifier)
	{
		// An exact, case-sensitive match on model_name.
		return model_name == identifier;
	}

    #endregion // cylinder and bullets

    #region xray

    /// <summary>
    /// Each xray_level above 1 adds one more flag to the exception set. Example: level 3 hides
    /// XRAY_1 to XRAY_3. Parent flags are merged only from parents with DA_MESH2_XRAY_CHILDS. The
    /// walk stops at the first parent carrying any x-ray flag, or once an exception bit is found.
    /// Returns true when no exception bit is present.
    /// </summary>
    public bool is_mesh_suitable_for_xray(SuperMesh sm, int i)
    {
		uint f = sm.get_sm_flags();
		uint exceptions = C.MESH_XRAY_1; // always hidden
		if (xray_level > 1)
			exceptions |= C.MESH_XRAY_2;
		if (xray_level > 2)
			exceptions |= C.MESH_XRAY_3;
		if (xray_level > 3)
			exceptions |= C.MESH_XRAY_4;
		            
        for (SuperMesh p = sm.get_parent(); p != null && (f & exceptions) == 0; p = p.get_parent())
        {
            MeshInfo pinfo = p.GetComponent<MeshInfo>();
            if (pinfo != null && (pinfo.h_flags2 & C.DA_MESH2_XRAY_CHILDS) != 0)	// HACK with Vals rear sight
				f |= p.get_sm_flags();

            if ((p.get_sm_flags() & (C.MESH_XRAY_1 | C.MESH_XRAY_2 | C.MESH_XRAY_3 | C.MESH_XRAY_4)) != 0)
                break;
        }

        bool do_update = (f & exceptions) == 0;
               
        return do_update;
    }

    private void enable_xray(bool enable)
    {
        M.SET_FLAG(ref state_flags, C.DISASM_STATE_XRAY, enable);

        filter_operate_meshes();

        for (int i = 0; i < gcic_SuperMeshes.Length; i++)
        {
            SuperMesh sm = gcic_SuperMeshes[i];

            // Only OPERATE mode filters each mesh through the level rules. Elsewhere every mesh
            // simply follows enable.
            sm.enable_xray(enable && g_mode == GAMEMODE.OPERATE ? is_mesh_suitable_for_xray(sm, i) : enable);
        }

        // X-ray uses a solid very dark blue background; otherwise the skybox comes back.
        Camera.main.clearFlags = enable ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
        Camera.main.backgroundColor = new Color(0.0f, 0f, 0.075f, 0.0f);
    }

    #endregion // xray

    #region animate magazine bullets


    /// <summary>
    /// Does nothing for revolvers, when no magazine frames are defined, or when there is no bullets
    /// mesh.
    /// </summary>
    private void play_mag_bullets_anim(BAM mod, string anim_name)
    {
        if (seq.is_revolver())
            return;

        int num_frames = seq.mag_anim_frames;
        
        if (num_frames == 0)
            return;

		if (bullets_mesh == null)
			return;

        float fps;

        if (mag_anim_fps > 0)
            fps = mag_anim_fps;
        else
        {
			float pfps;
			float pdflen;

			if (fire_fa != null)
			{
				pfps = fire_fa.speed;
				pdflen = fire_fa.last - fire_fa.first;
			}
			else
			{
				anim_t t = get_fire_anim(false);
				pfps = t.fps;
				pdflen = t.last - t.first;
			}

			// The magazine animation lasts as long as the fire animation. Example: fire at 30 fps
			// over 10 frames with 5 magazine frames gives 15 fps.
			fps = pfps * num_frames / pdflen;

            // With this seq flag set, fps is scaled by the full fire length over what remains of
            // it, so playback finishes together with the rest of the shot. Example: 10 frames in
            // total with 5 left doubles the rate. A near-zero remainder uses 1000 fps.
            if ((seq.info_flags & 2048u) != 0)
            {
                if (fire_fa != null)
                {
					float fulllen = fire_fa.last - fire_fa.first;
					float partlen = fire_fa.last - fire_fa.get_cur_frame();
					if (M.zero(partlen, 0.000001f))
						fps = 1000f;
					else
						fps *= fulllen / partlen;
                }
                else
                    fps = num_bullets != 0 ? 1000 : g_curr_frame_anim.speed;
            }
        }

        bool empty = false;
        switch (mod)
        {
            // The "empty" branch is taken for NORMAL when bullets remain, always for NOT_EMPTY,
            // and never for EMPTY.
            case BAM.NORMAL: empty = num_bullets != 0; break;
            case BAM.EMPTY: empty = false; break;
            case BAM.NOT_EMPTY: empty = true; break;
        }

        int A;
        if (empty)
        {
            int num_bx = bullets_fired();
            // Each fired bullet shifts the start by one segment. Example: mag_anim_first 100, 5
            // frames and 3 bullets fired give A = 110 and B = 115.
            A = seq.mag_anim_first + num_frames * (num_bx - 1);
        }
        else
            A = seq.mag_anim_first_empty;

        // reload_empty changes only the length. The start A has already been chosen.
        if (anim_name == "reload_empty")
            num_frames = seq.mag_anim_num_empty;

        int B = A + num_frames;

		string fan_name = "magazine_bullets";

        add_frame_anim(fan_name,
			   new GameObject[] { mag_assembly_mesh.gameObject, bullets_mesh.gameObject },
			   A, B, 1, fps, C.CODE.UNDEFINED, C.me.OWNER_999, NOTIFY_MESSAGE.FRAMEANIM_FINISHED);
    }

    #endregion // animate magazine bullets

    #region custom things

    string make_flash_name(string name)
    {
        // The _ext suffix takes priority over the index. Example: index 2 turns "flash" into
        // "flash2".
        if ((flags & C.DISASM_CUSTOM_BARREL_EXT) != 0) return name + "_ext";
        else if (custom_barrel_index > 0) return name + custom_barrel_index.ToString();
        else return name;
    }

    void process_load_mag_op(bool is_empty_reload)
    {
        // Re-enables animation of the top bullets before the magazine is shown again. A pending
        // change-mag request is consumed once.
        set_supermesh_flag(C.TOP_BULLETS_NAME, C.MESH_DISABLE_ALL_ANIMS, false, false);

        if ((flags & C.DISASM_CUSTOM_CHANGE_MAG) != 0)
        {
            flags &= ~C.DISASM_CUSTOM_CHANGE_MAG;
            op_show_magazine();
        }

        reset_mag_bullets_anim(is_empty_reload ? -1 : 0);
        show_all_mag_bullets();
    }

    public void set_bullets_to_max()
    {
        num_bullets = seq.get_max_bullets();

        // Sets every chamber bit at once.
        cyl.chambers = 0xFFFFFFFF;

        print_bullets();
    }

    public void spawn_shell(string mesh_name, int ind, bool is_slow = false)
    {
        MeshRenderer mr = find_mesh_by_short_name(mesh_name, 0, true);
        if (mr == null)
        {
            Debug.LogError("*** failed to find debris "  + mesh_name);
            return;
        }
        GameObject gobj = mr.gameObject;

        Vector3 sp = seq.shell_spawns[ind];

        // The stored spawn point is mirrored on x before use.
        sp.x = -sp.x;

        debris_manager_t m = debris_manager_t.me;

        // The slow variant drops the sequence's shell_speed_coeff and keeps only the base speed
        // and variation.
        debris_t dd = new debris_t(
                gobj,
                sp,
                seq.shell_dir[ind] * M.me.variation(10f) * C.SHELL_SPEED * (is_slow ? 1f : seq.shell_speed_coeff),
                seq.shell_axis[ind],
                seq.shell_life_coeff * C.SHELL_LIFETIME,
                M.me.variation(10f) * seq.shell_ang_speed,
                80f);

        m.add_debris(dd);
    }

    #region custom barrels

    public void toggle_custom_barrel(frame_op_t op)
    {

        // turn off existing
        string curr_barrel_name, next_barrel_name;

        // Cycles through the barrels, with index 0 meaning the stock "barrel" mesh. Example: with
        // 3 barrels, 0 → 1 → 2 → 0.
        int next_barrel_index = (custom_barrel_index + 1) % max_custom_barrels();

        if (next_barrel_index != 0)
            next_barrel_name = "custom_barrel_" + next_barrel_index;
        else
            next_barrel_name = "barrel";

        if (custom_barrel_index != 0)
            curr_barrel_name = "custom_barrel_" + custom_barrel_index;
        else
            curr_barrel_name = "barrel";

        show_mesh(curr_barrel_name, false);
        show_mesh(next_barrel_name, true);

        custom_barrel_index = next_barrel_index;

        // The visited barrel is marked before check_marks re-evaluates the marks. The custom flag
        // is set for any non-stock barrel.
        if (seq.custom_anims[(int)C.EQC.BARREL_ANIM].arr_marks != null)
        {
            seq.custom_anims[(int)C.EQC.BARREL_ANIM].arr_marks[custom_barrel_index] = 1;
            check_marks();
        }

        M.SET_FLAG(ref flags, C.DISASM_CUSTOM_BARREL, custom_barrel_index != 0);
        configure_hud_elems(false);
    }

    public void toggle_custom_plate(frame_op_t op)
    {

        // turn off existing
        string curr_plate_name, next_plate_name;

        // Cycles the receiver cover plate the same way, with index 0 meaning "slide_cover_plate".
        int next_plate_index = (custom_plate_index + 1) % max_custom_plates();

        if (next_plate_index != 0)
            next_plate_name = "custom_slide_cover_plate_" + next_plate_index;
        else
            next_plate_name = "slide_cover_plate";

        if (custom_plate_index != 0)
            curr_plate_name = "custom_slide_cover_plate_" + custom_plate_index;
        else
            curr_plate_name = "slide_cover_plate";

        show_mesh(curr_plate_name, false);
        show_mesh(next_plate_name, true);

        custom_plate_index = next_plate_index;

        if (seq.custom_anims[(int)C.EQC.RECEIVER_COVER_PLATE_ANIM].arr_marks != null)
        {
            seq.custom_anims[(int)C.EQC.RECEIVER_COVER_PLATE_ANIM].arr_marks[custom_plate_index] = 1;
            check_marks();
        }

        M.SET_FLAG(ref flags, C.GAME_FLAG_CUSTOM_22, custom_plate_index != 0);
        configure_hud_elems(false);
    }

    #endregion // custom_barrels

    #endregion // custom things

    /// <summary>
    /// Dispatches on the op's param string. Unknown names are ignored. The _2 variants use the
    /// second shell spawn slot.
    /// </summary>
    void process_custom_frame_op(frame_op_t op, float dir)
    {
        if (op.param == "load_mag")
            process_load_mag_op(num_bullets == 0);
        else if (op.param == "set_bullets_to_max")
            set_bullets_to_max();
        else if (op.param == "spawn_case_1")
            spawn_shell("case_1", 0);
        else if (op.param == "spawn_case_2")
            spawn_shell("case_2", 0);
        else if (op.param == "spawn_case_1_2")
            spawn_shell("case_1", 1);
        else if (op.param == "spawn_case_2_2")
            spawn_shell("case_2", 1);


        else if (op.param == "spawn_case_1_slow")
            spawn_shell("case_1", 0, true);
        else if (op.param == "spawn_case_2_slow")
            spawn_shell("case_2", 0, true);
        else if (op.param == "spawn_case_1_2_slow")
            spawn_shell("case_1", 1, true);
        else if (op.param == "spawn_case_2_2_slow")
            spawn_shell("case_2", 1, true);
    }

    /// <summary>
    /// Finds every mesh with this short name, resuming each search just past the previous match
    /// index. Each match is passed to hide_mesh with false, and children are included only when its
    /// MeshInfo allows auto_show_childs. Returns true when at least one mesh was found.
    /// </summary>
    bool show_mesh_and_childs(string mesh_name)
    {
		int find_from = 0, count = 0;

		while(true)
		{
			MeshRenderer mesh = find_mesh_by_short_name(mesh_name, find_from, true);
            if (mesh == null)
				break;
            
            find_from = find_result_index + 1;

			bool children_allowed = false;

			MeshInfo info = mesh.gameObject.GetComponent<MeshInfo>();
			if (info != null)
				children_allowed = info.auto_show_childs();

			count++;

			hide_mesh(mesh.gameObject, false, children_allowed);
		}

		return (count > 0);
    }



}

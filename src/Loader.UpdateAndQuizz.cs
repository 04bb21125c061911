/*
 * Per-frame driver and gun quiz for the loader. On its first frame Update runs one-time setup
 * (do_Start, grid text styles, console command registration, the WAITING_LOGIN state). On every
 * frame it then advances the login countdown, grid scrolling and scaling, the async downloader and
 * the loader's event group, and watches PlayerPrefs for the shooting range asking to be unloaded.
 * The quiz runs in this order: configure_quizz builds the question pool once, randomize_quizz
 * picks a question and places the answer on a random button, and handle_quizz_btn scores clicks. A
 * wrong click pauses the quiz and reports to the server through finish_quizz, and
 * configure_finish_quizz later routes on quizz_result.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public partial class Loader : MonoBehaviour
{
    /// <summary>
    /// Returns the cached texture for cc. On a cache miss with do_load false it returns null
    /// without touching Resources. With do_load true it loads "spidermenu/flags/" + cc and caches
    /// it only if found, so a missing flag is logged again on every later loading call. Example:
    /// get_flag("xx") on an empty cache gives null, and get_flag("xx", true) then loads and caches
    /// it.
    /// </summary>
    public Texture get_flag(string cc, bool do_load = false)
    {
        Texture ret;
        if (!flags.TryGetValue(cc, out ret))
        {
            if (do_load)
            {
                ret = Resources.Load("spidermenu/flags/" + cc, typeof(Texture)) as Texture;
                if (ret != null)
                {
                    flags.Add(cc, ret);
                }
                else
                {
                    Console.echo("*** flag not found: " + cc);
                }
            }
            else
            {
                return null;
            }
        }
        return ret;
    }
    public void Update()
    {

        if (!is_started)
        {
            // The flag is set before do_Start runs, so this block runs at most once even if a
            // later step throws.
            is_started = true;

            do_Start();

            HUD.me.notifier = loader_notifier;

            spidergrid_style_white = new GUIStyle[5];
            spidergrid_style_black = new GUIStyle[5];

            // Five font sizes from largest (index 0, size 40) to smallest (index 4, size 5). The
            // white and black arrays use the same index, so spidergrid_style_white[i] and
            // spidergrid_style_black[i] always have the same size.
            int[] spidergrid_styles = { 40, 20, 14, 10, 5 };

            // The bound 4 matches the five sizes and the array length of 5, so adding a size means
            // changing all three together.
            for (int i = 0; i <= 4; ++i)
            {
                spidergrid_style_white[i] = HUD.me.query_style(
                    "Arial Narrow Bold",
                    FontStyle.Normal,
                    spidergrid_styles[i],
                    Color.white,
                    TextAnchor.MiddleCenter);
                spidergrid_style_black[i] = HUD.me.query_style(
                    "Arial Narrow Bold",
                    FontStyle.Normal,
                    spidergrid_styles[i],
                    Color.black,
                    TextAnchor.MiddleCenter);
            }


            // Each console command name maps to a C.CC code delivered to loader_notifier, which
            // handles every command registered here.
            Console.register_cmd("sn_signup", loader_notifier, C.CC.SN_SIGNUP);
            Console.register_cmd("info", loader_notifier, C.CC.INFO);
            Console.register_cmd("models", loader_notifier, C.CC.MODELS);
            Console.register_cmd("clearprefs", loader_notifier, C.CC.CLEARPREFS);
            Console.register_cmd("model_info", loader_notifier, C.CC.MODEL_INFO);

            // Names prefixed debug:, edit:, server: and priv: belong to modules whose availability
            // re_enable_console_commands sets right after registration.
            Console.register_cmd("debug:reset_quizz", loader_notifier, C.CC.DBG_RESET_QUIZZ);
            Console.register_cmd("debug:booster", loader_notifier, C.CC.DBG_BOOSTER);
            Console.register_cmd("debug:enable_all",loader_notifier, C.CC.DBG_ENABLE_ALL);
            Console.register_cmd("debug:show_all",loader_notifier, C.CC.DBG_SHOW_ALL);
            Console.register_cmd("debug:unlock",loader_notifier, C.CC.DBG_UNLOCK);
            Console.register_cmd("debug:points",loader_notifier, C.CC.DBG_POINTS);
            Console.register_cmd("debug:credits",loader_notifier, C.CC.DBG_CREDITS);
            Console.register_cmd("debug:purchases", loader_notifier, C.CC.DBG_PURCHASES);
            Console.register_cmd("debug:prefs_acc",loader_notifier, C.CC.DBG_PREFS_ACC);
            Console.register_cmd("debug:clear_pref",loader_notifier, C.CC.DBG_CLEAR_PREF);
            Console.register_cmd("debug:set_pref_i",loader_notifier, C.CC.DBG_SET_PREF_I);
            Console.register_cmd("debug:set_pref_f",loader_notifier,C.CC.DBG_SET_PREF_F);
            Console.register_cmd("debug:set_pref_s",loader_notifier, C.CC.DBG_SET_PREF_S);
            Console.register_cmd("debug:finish", loader_notifier, C.CC.DBG_FINISH);
            Console.register_cmd("debug:demo", loader_notifier, C.CC.DBG_DEMO);
            Console.register_cmd("debug:model_prefix", loader_notifier, C.CC.DBG_MODEL_PREFIX);
            Console.register_cmd("debug:enum_objects", loader_notifier, C.CC.DBG_ENUM_OBJECTS);
            Console.register_cmd("debug:all_achs", loader_notifier, C.CC.DBG_ALL_ACHS);
            Console.register_cmd("debug:vk_post", loader_notifier, C.CC.DBG_VK_POST);
            Console.register_cmd("debug:external_call", loader_notifier, C.CC.DBG_EXTERNAL_CALL);
            Console.register_cmd("debug:query_test", loader_notifier, C.CC.DBG_QUERY_TEST);

            Console.register_cmd("edit:edit_mode", loader_notifier, C.CC.EDIT_EDIT_MODE);

            Console.register_cmd("server:cmd", loader_notifier, C.CC.SERVER_CMD);
            Console.register_cmd("server:set_ver", loader_notifier, C.CC.SERVER_SET_VER);
            Console.register_cmd("server:inc_info", loader_notifier, C.CC.SERVER_INC_INFO);
            Console.register_cmd("server:inc_model",loader_notifier, C.CC.SERVER_INC_MODEL);
            Console.register_cmd("bundle", loader_notifier, C.CC.BUNDLE);
            Console.register_cmd("promo", loader_notifier, C.CC.PROMO);
            Console.register_cmd("unload_additive", loader_notifier, C.CC.UNLOAD_ADDITIVE);
            Console.register_cmd("reload", loader_notifier, C.CC.RELOAD);
            Console.register_cmd("logout", loader_notifier, C.CC.LOGOUT);
            Console.register_cmd("unreg:finish", loader_notifier, C.CC.UNREG_FINISH);
            Console.register_cmd("refresh_friends", loader_notifier, C.CC.REFRESH_FRIENDS);

            Console.register_cmd("rebuild_grid", loader_notifier, C.CC.REBUILD_GRID);

            Console.register_cmd("screenshot", loader_notifier, C.CC.SCREENSHOT);

            Console.register_cmd("acc:edit", loader_notifier, C.CC.ACC_EDIT);
            Console.register_cmd("acc:reset", loader_notifier, C.CC.ACC_RESET);
            Console.register_cmd("acc:delete", loader_notifier, C.CC.ACC_DELETE);
            Console.register_cmd("acc:password", loader_notifier, C.CC.ACC_PASSWORD);
            Console.register_cmd("acc:name", loader_notifier, C.CC.ACC_NAME);
            Console.register_cmd("acc:email", loader_notifier, C.CC.ACC_EMAIL);
            Console.register_cmd("acc:import", loader_notifier, C.CC.ACC_IMPORT);

            Console.register_cmd("priv:inc_shooting",loader_notifier, C.CC.PRIV_INC_SHOOTING);

            Console.register_cmd("url:task_wall",loader_notifier, C.CC.URL_TASK_WALL);
            Console.register_cmd("url:task_link",loader_notifier, C.CC.URL_TASK_LINK);
            Console.register_cmd("url:task_group",loader_notifier, C.CC.URL_TASK_GROUP);
            Console.register_cmd("url:task_friends",loader_notifier, C.CC.URL_TASK_FRIENDS);

            re_enable_console_commands();

            set_state(LS.WAITING_LOGIN);
        }



        // Only NOT_LOGGED does work here. LOGGED and WAITING_SOCIAL_NETWORK just wait while other
        // code moves the login on.
        switch (login_state)
        {
            case LOGIN_STATE.NOT_LOGGED:
                // Counts down by frame time until the login attempt. Example: with time_to_login
                // 0.5 and a 0.02 s frame, the attempt comes on the 25th frame.
                time_to_login -= M.delta_time();
                if (time_to_login > 0) break;
                HUD.me.hide_splash();
                // A true return means social-network login has started or is waiting, and that
                // path owns the state. Only a false return (no SN) falls through to the standard
                // login.
                if (!initiate_login_by_client())
                {
                    login_state = LOGIN_STATE.LOGGED;
                    Console.echo("$standart login");


                    //load last remembered
                    string last_email = PlayerPrefs.GetString("email");
                    string last_pass = PlayerPrefs.GetString("pass");
                    // GetString gives an empty string for a missing key. An unregistered launch
                    // happens only when both email and password are empty; if either is saved, the
                    // login box opens.
                    if (last_pass == string.Empty && last_email == string.Empty)
                    {
                        Console.echo("$no name&pass saved. unregistered launch");
                        unregistered = true;

                        // Resets grid scroll position and inertia before the unregistered login
                        // starts.
                        scroll_offset = Vector3.zero;
                        scroll_inertia = Vector3.zero;

                        do_login(string.Empty, string.Empty);
                    }
                    else
                    {
                        Console.echo("launch via login box");
                        set_state(LS.LOGIN_BOX);
                    }
                }
                break;
            case LOGIN_STATE.LOGGED:
                break;
            case LOGIN_STATE.WAITING_SOCIAL_NETWORK:
                break;
        }

        // These steps run every frame whatever the login or loader state.
        update_spidergrid_scroll();
        update_spidergrid_scale();

        async_downloader_t.me.update();

        // Events in the loader's group and the booster timer are advanced only outside the disassembly
        // and shooting range states, so they stay frozen there.
        if (loader_state != LS.DISASM && loader_state != LS.SHOOTING_RANGE)
        {
            event_queue_t.me.update_group(M.delta_time(), C.EVENTS_GROUP_LOADER);
            update_booster_btn_time();
        }
        // While in the shooting range, the loader polls PlayerPrefs each frame. A value of 1 under
        // "unload_shooting_range" signals that the range is finished and should be torn down.
        if (loader_state == LS.SHOOTING_RANGE)
        {
            int v = PlayerPrefs.GetInt("unload_shooting_range");
            if (v == 1)
            {
                destroy_loaded_objects();

                CameraController.me.gameObject.SetActive(true);
                
                CameraController.me.cameraLight.enabled = true;
                // Pops the shooting range state straight off LS_stack.
                LS_stack.Pop();
        
                common_cancel_procedure();
                ignore_select_model_frame = Time.frameCount;
                int score = PlayerPrefs.GetInt("score");
                var shooting_achs = PlayerPrefs.GetString("shooting_range_achievements");
                // Duration is world time since shooting_start_time. It is sent with two decimals,
                // so 12.345 becomes "12.35".
                var shooting_duration = M.me.world_time() - shooting_start_time;
                if (Application.isEditor)
                {
                    Console.echo("score = " + score);
                    Console.echo("duration = " + shooting_duration.ToString("0.00"));
                }
                // Results go to the server only when the achievements string differs from
                // "0,0,0,0" or the score is positive. An empty achievements string also counts as
                // differing.
                if (shooting_achs != "0,0,0,0" || score > 0)
                {
                    push_state(LS.FINISHING_SHOOTING);
                    // Parameter names and values are matched by position, so both arrays must stay
                    // in the same order and length.
                    server_query(C.SERVER_QUERY.FINISH_SHOOTING, new string[] { "model", "achs", "finish_key", "score", "duration" }, new string[] { curr_info().reg_order.ToString(), shooting_achs, finish_key.get_val(), score.ToString(), shooting_duration.ToString("0.00") });
                }
                // Clearing these keys, and above all setting the unload flag to 0, keeps the next
                // frame from tearing down and reporting again.
                PlayerPrefs.SetInt("score", 0);
                PlayerPrefs.SetInt("unload_shooting_range", 0);
                PlayerPrefs.SetString("shooting_range_achievements", string.Empty);
                g_additive_level = string.Empty;
            }
        }
    }

    /// <summary>
    /// If the waiting-for-social-login modal is up, it is closed and its state popped silently. The
    /// client login query then goes out with the SN id, user id, auth and username.
    /// </summary>
    public void social_network_ready()
    {
        if (loader_state == LS.WAITING_SOCIAL_LOGIN)
        {
            HUD.me.pop_curr_modal();
            pop_state_silent();
        }
        login_state = LOGIN_STATE.LOGGED;
        Console.echo("trying to client login: " + SN.id);
        set_state(LS.LOGGING_SPLASH);
        server_query(C.SERVER_QUERY.LOGIN_BY_CLIENT, new string[] { "client", "user", "auth", "username" }, new string[] { SN.id, SN.userId, SN.auth, SN.username });
    }

    /// <summary>
    /// Returns false only when there is no SN. It returns true both when the login query goes out
    /// at once and when it must wait; in the waiting case login_state becomes
    /// WAITING_SOCIAL_NETWORK, which Update leaves alone.
    /// </summary>
    private bool initiate_login_by_client()
    {
        if (SN == null) return false;
        if (SN.is_ready_to_login())
        {
            social_network_ready();
        }
        else
        {
            login_state = LOGIN_STATE.WAITING_SOCIAL_NETWORK;
            // Avoids pushing a second WAITING_SOCIAL_LOGIN state on top of an existing one.
            if (loader_state != LS.WAITING_SOCIAL_LOGIN)
                push_state(LS.WAITING_SOCIAL_LOGIN);
        }
        return true;
    }
    private void re_enable_console_commands()
    {
        Console.me.enable_module("debug", is_debug.get_bool());
        Console.me.enable_module("edit", is_debug.get_bool());
        Console.me.enable_module("server", is_master.get_bool());
        // priv is enabled for master, or when the social-network user id equals the fixed value
        // written here.
        Console.me.enable_module("priv", is_master.get_bool() || (SN != null && SN.userId == "123456789"));
    }

    /// <summary>
    /// Looks up the selected grid entry by its order number.
    /// </summary>
    public info_t curr_info()
    {
        return find_info_by_order(spidergrid_selected);
    }

    /// <summary>
    /// Builds the high score or charts screen as one 480-pixel column centred horizontally.
    /// Example: with a 1024×768 screen, hx = (1024 − 480) / 2 = 272. The list spans y = 62 to 706
    /// (height 644), the header bar covers 30–62 and the footer bar 706–738. One-pixel lines sit at
    /// 61 and 706.
    /// </summary>
    private void configure_score_list(uint owner)
    {
        {
            HUD.me.clear();
            clear_tutorial_text_rect();

            {
                int w = Screen.width;
                int h = Screen.height;

                int hx = (w - 480) / 2;


                Color back_color = new Color(0.05f, 0.05f, 0.05f, 1);
                HUD.me.push_curr_modal(owner);

                // The owner alone chooses between high scores and charts. Both share this layout
                // and differ only in list handler, ids, caption and bottom menu.
                bool is_hiscores =  owner == C.OWNER_HISCRORES;

                hud_custom_list_handler_t list_handler;
                if (is_hiscores)
                    list_handler = new hiscores_list_handler2_t();
                else
                    list_handler = new charts_list_handler_t();

                HUD.me.add_custom_list(
                  is_hiscores ? C.H.BASE_HUD_MAIN_BOX : C.H.BASE_CHARTS_MAIN_BOX,
                  hx, 62, 480, h - 124, list_handler, 0, owner);

                HUD.me.add_rect(C.H.AUTO_ID, hx, 30, 480, 32, back_color, 0, owner);
                HUD.me.add_rect(C.H.AUTO_ID, hx, h - 30 - 32, 480, 32, back_color, 0, owner);
                HUD.me.add_rect(C.H.AUTO_ID, hx, 61, 480, 1, C.me.white_70, 0, owner);
                HUD.me.add_rect(C.H.AUTO_ID, hx, h - 30 - 32, 480, 1, C.me.white_70, 0, owner);

                string capt = is_hiscores ?
                   HUD.me.get_string("l_score_table") +
                   " '" + curr_info().full_name + "'" :
                   HUD.me.get_string("l_charts")
                   ;

                HUD.me.add_label(C.H.AUTO_ID, hx + 4, 38, 480, 32, capt, label_menu_color, 0, owner);
                HUD.me.label_menu(hx, 38, 478, 1,
                    new string[] { "b_refresh", "b_close" },
                    is_hiscores ?
                    new C.H[] { C.H.BTN_REFRESH_HISCORES, C.H.BTN_CLOSE_HISCORES } :
                    new C.H[] { C.H.BTN_REFRESH_CHARTS, C.H.BTN_CLOSE_CHARTS },
                    label_menu_color, label_menu_color_h, 0, owner);
                // High scores get day/week/month/all-time filters. Charts get
                // world/country/friends only for registered players, so unregistered charts have
                // no bottom menu.
                if (owner == C.OWNER_HISCRORES)
                {
                    HUD.me.label_menu(
                        hx, h - 30 - 32 + 8, 480, 0,
                        new string[] { "b_day", "b_week", "b_month", "b_all_time" },
                        new C.H[] { 
                        C.H.BTN_HISCORE_DAY, 
                        C.H.BTN_HISCORE_WEEK, 
                        C.H.BTN_HISCORE_MONTH, 
                        C.H.BTN_HISCORE_ALL_TIME,
                    }, label_menu_color, label_menu_color_h, 0, owner);
                }
                else if (!unregistered)
                {
                    HUD.me.label_menu(
                        hx, h - 30 - 32 + 8, 480, 0,
                        new string[] { "b_world", "b_country", "b_friends" },
                        new C.H[] { C.H.BTN_CHARTS_WORLD, C.H.BTN_CHARTS_COUNTRY, C.H.BTN_CHARTS_FRIENDS }
                        , label_menu_color, label_menu_color_h, 0, owner);
                }
            }
        }
    }

    /// <summary>
    /// Removes the chosen question from quizz_tmp, so no model is asked twice. Wrong answers are
    /// drawn without replacement from the same category, leaving out the answer itself. The
    /// category therefore needs at least QUIZZ_VARIANTS members for the draws to fill qq.
    /// </summary>
    void randomize_quizz()
    {
        int i = M.me.rand_to(quizz_tmp.Count);
        var info = quizz_tmp[i];
        quizz_tmp.RemoveAt(i);

        List<info_t> q = new List<info_t>();
        foreach (var a in info.cat.members) if (a != info) q.Add(a);
        info_t[] qq = new info_t[QUIZZ_VARIANTS];
        qq[0] = info;
        for (int j = 1; j < QUIZZ_VARIANTS; ++j)
        {
            int k = M.me.rand_to(q.Count);
            qq[j] = q[k];
            q.RemoveAt(k);
        }
        // quizz_offset is the button that holds the correct answer. Entry j goes to button (j +
        // offset) % QUIZZ_VARIANTS, so with 4 variants and offset 2, qq[0] (correct) lands on
        // button 2, qq[1] on 3, qq[2] on 0 and qq[3] on 1.
        quizz_offset = M.me.rand() % QUIZZ_VARIANTS;

        for (int j = 0; j < QUIZZ_VARIANTS; ++j)
        {
            int k = (j + quizz_offset) % QUIZZ_VARIANTS;
            quizz_buttons[k] = qq[j].short_name;
        }


        // The handler gets the correct model, not the shuffled labels.
        quizz_handler.info = info;
    }

    /// <summary>
    /// Labels go to element ids counted up from the current modal's first element. The answer
    /// buttons must therefore be the modal's first elements, in index order.
    /// </summary>
    private void assign_quizz_buttons()
    {
        for (int i = 0; i < QUIZZ_VARIANTS; ++i)
        {
            HUD.me.set_elem_label(HUD.me.get_curr_modal_first() + i, quizz_buttons[i]);
        }
    }
    /// <summary>
    /// The pool and handler are built only while quizz_handler is null, so rebuilding the box later
    /// keeps the running quiz, score and pause state. The pool holds only models whose category
    /// name contains "Gun" and has at least 6 members.
    /// </summary>
    private void configure_quizz()
    {
        if (quizz_handler == null)
        {
            quizz_tmp = new List<info_t>();
            foreach (var a in infos)
            {
                if (a.Value.cat.name.Contains("Gun") && a.Value.cat.count() >= 6)
                    quizz_tmp.Add(a.Value);
            }

            quizz_handler = new quizz_handler_t(null);
            // The time limit comes from quizz_limit.
            quizz_handler.time_limit = new cfloat_t(quizz_limit.get_val());

            randomize_quizz();
        }

        // Button arguments are just "0" to QUIZZ_VARIANTS − 1.
        string[] btn_args = new string[QUIZZ_VARIANTS];
        for (int i = 0; i < QUIZZ_VARIANTS; ++i)
            btn_args[i] = i.ToString();
        HUD.me.begin_box("l_quizz", btn_args, 0, C.OWNER_QUIZZ, 400);
        HUD.me.add_custom(C.H.AUTO_ID, 72, 0, 256, 256, quizz_handler, 0, C.OWNER_QUIZZ);
        HUD.me.end_box();

        assign_quizz_buttons();

	// A finished quiz shows one finish button in place of the answer buttons.
	if (quizz_handler.is_finished.get_bool())
        {
            remove_quizz_buttons();
            add_finish_quizz_button();
        }

        // When rebuilt while paused after a mistake, the clicked wrong button is coloured red
        // again and the correct one (quizz_offset) green.
        if (quizz_handler.paused.get_bool())
        {
            HUD.me.get_modal_btn(quizz_btn).hud_renderer = HUD.me.mb_red_buttons_renderer;
            HUD.me.get_modal_btn(quizz_offset).hud_renderer = HUD.me.mb_green_buttons_renderer;

        }
    }

    /// <summary>
    /// Does nothing once quizz_finished is set. Otherwise it enters QUIZZ_FINISH and sends
    /// finish_key with the number of correct replies.
    /// </summary>
    public void finish_quizz(int num)
    {
        if (quizz_finished) return;
        push_state(LS.QUIZZ_FINISH);
        server_query(C.SERVER_QUERY.QUIZZ_FINISH, new string[] { "finish_key", "num_replies" }, new string[] { finish_key.get_val(), num.ToString() });
    }
    /// <summary>
    /// Closes the quiz modal and its state before routing on quizz_result: 0 shows results, 1 the
    /// cheat screen, and any other value the internal error state.
    /// </summary>
    private void configure_finish_quizz()
    {
        HUD.me.pop_curr_modal();
        pop_state();
        switch (quizz_result)
        {
            case 0:
                // *** show results
                configure_common();
                push_state(LS.QUIZZ_RESULTS);
                break;
            case 1:
                // *** show error
                push_state(LS.QUIZZ_CHEAT);
                break;
            default:
                push_state(LS.INTERNAL_ERROR);
                break;
        }
    }

    /// <summary>
    /// Once the quiz is finished, any button leads to configure_finish_quizz. Indices at or above
    /// QUIZZ_VARIANTS are otherwise ignored.
    /// </summary>
    private void handle_quizz_btn(int index)
    {
        Console.echo("handle_quizz_btn ( " + index + " )");
        HUD.me.play_btn_sound();
        if (quizz_handler.is_finished.get_bool())
        {
            Console.echo("finished");
            configure_finish_quizz();
            return;
        }
        if (index >= QUIZZ_VARIANTS)
        {
            Console.echo("** invalid index. ignoring");
            return;
        }

        // Remembered so configure_quizz can repaint the wrong choice red after a rebuild.
        quizz_btn = index;

        Console.echo("offset = " + quizz_offset);
        // A click is correct when its index equals quizz_offset, the button randomize_quizz put
        // the answer on.
        if (index == quizz_offset) 
        {
            Console.echo("correct");
            // After a mistake the quiz stays paused with the answer shown. Clicking the correct
            // button then ends it with no added score.
            if (quizz_handler.paused.get_bool())
            {
                Console.echo("finishing after mistake");
                configure_finish_quizz();
                return;
            }

            Console.echo("next");
            // Each correct reply adds quizz_score to the score, refreshes the formatted score text
            // and counts one more reply before a new question is drawn.
            quizz_handler.score.inc(quizz_score.get_val());
            quizz_handler.score_str = M.number_format(quizz_handler.score.get_val());

            quizz_handler.num.inc(1);

            randomize_quizz();
            assign_quizz_buttons();
        }
        else
        {
            Console.echo("mistake");
            quizz_handler.paused.set_val(1);
            // A mistake reports the finish to the server right away with the count of correct
            // replies so far; finish_quizz returns early once quizz_finished is set.
            finish_quizz(quizz_handler.num.get_val());

            hud_elem_t el = HUD.me.get_modal_btn(index);
            if (el != null)
            {
                // Marks the wrong button red. A null element is only logged.
                el.hud_renderer = HUD.me.mb_red_buttons_renderer;
            }
            else
            {
                Console.echo("** zero button el");
            }

            // The solution event is queued only if none is pending in the loader's group, so repeated
            // wrong clicks do not stack several reveals.
            if (event_queue_t.me.find_first_by_code(C.CODE.QUIZZ_SOLUTION, C.EVENTS_GROUP_LOADER) == 0)
                event_queue_t.me.add_event(loader_notifier, 1, C.CODE.QUIZZ_SOLUTION, 0,0, C.EVENTS_GROUP_LOADER, null, 1, 0, NOTIFY_MESSAGE.EVENT_QUEUE);
        }
    }

    /// <summary>
    /// Deletes every button owned by the quiz box, including the answer buttons.
    /// </summary>
    public void remove_quizz_buttons()
    {
        HUD.me.delete_by_owner_and_type(C.OWNER_QUIZZ, HUD_ELEM.BUTTON);
    }
    /// <summary>
    /// Places the finish button 2 pixels below the quiz box, 30 pixels high and as wide as the box.
    /// </summary>
    public void add_finish_quizz_button()
    {
        var q = HUD.me.owner_rect(C.OWNER_QUIZZ);
        q.y += q.height + 2;
        q.height = 30;
        hud_elem_t btn = HUD.me.add_button(C.H.AUTO_ID, q, "b_quizz_finish", 4098u, C.OWNER_QUIZZ);
        btn.hud_renderer = HUD.me.mb_green_buttons_renderer;
    }


    /// <summary>
    /// Returns "??" and logs when special_prize is null or shorter than 2. Otherwise the template
    /// depends on the values: [0] == 0 picks task_prize_c, else [1] == 0 picks task_prize_e, else
    /// task_prize_ec. Example: {0, 5} uses task_prize_c, formatted with "0" (number_format of [0])
    /// and 5.
    /// </summary>
    public string special_prize_str()
    {
        string ret = "??";
        if (special_prize == null || special_prize.Length < 2)
        {
            if (special_prize == null)
                Console.echo("*** special_prize is null !!");
            else if (special_prize.Length < 2)
                Console.echo("*** special_prize.Length=" + special_prize.Length);
        }
        else
        {

            string t = special_prize[0] == 0 ? "task_prize_c" : (special_prize[1] == 0 ? "task_prize_e" : "task_prize_ec");
            ret = string.Format(HUD.me.get_string(t), M.number_format(special_prize[0]), special_prize[1]);
        }
        return ret;
    }
};

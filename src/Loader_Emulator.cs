/*
 * Answers game-server queries locally, keeping account totals, achievements, per-model access
 * counters and name=value prefs in PlayerPrefs. server_query is the single entry point: it logs
 * the query, switches on its kind, reads parameters from the parallel name/value arrays through
 * SGET and its typed variants, updates state and hands a server_param_t of reply keys to
 * Loader.me.notify. Hiscore and chart queries are passed to M.me.server_query instead. Totals are
 * loaded and verified by load_ACC on LOGIN and written with a hash by save_ACC. FINISH and
 * OPER_ACH set the fields model, mp, achs, score_inc and points_inc before unlock_ach reads and
 * updates them.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Loader_Emulator
{
	/// <summary>
	/// Upper bound on the model orders scanned for acc_acc_N access keys, and the model count in
	/// the progress denominator.
	/// </summary>
	const int MAX_MODEL_ORDERS = 80;

	/// <summary>
	/// Achievement bitmask of the model being finished; loaded by FINISH/OPER_ACH, then updated bit
	/// by bit in unlock_ach.
	/// </summary>
	int achs = 0;
	/// <summary>
	/// Score and points gained during one FINISH/OPER_ACH query; zeroed before any unlock and added
	/// to the account totals afterwards.
	/// </summary>
	int score_inc = 0;
	int points_inc = 0;
	/// <summary>
	/// Params of the model named by the current DETAILS, FINISH, OPER_ACH or UNLOCK query;
	/// unlock_ach reads its achs reward table.
	/// </summary>
	model_params_t mp;

	/// <summary>
	/// Account totals held in memory; only load_ACC reads them from PlayerPrefs, and save_ACC
	/// persists them together with a hash.
	/// </summary>
	cint_t ACC_score = new cint_t(0);
	cint_t ACC_points = new cint_t(0);
	cint_t ACC_game_time = new cint_t(0);
	cint_t ACC_tutorial_stage = new cint_t(0);
	cstring_t ACC_purchases = new cstring_t();

	/// <summary>
	/// Models served without registration. reg_order keys acc_ach_ lookups and the LOGIN price
	/// list; a model is found by order only when the info for that order has a matching identifier
	/// here.
	/// </summary>
	model_params_t [] model_params = new model_params_t [] 
		{
			new model_params_t(  6, 0, 250, 250, 400, 600, 300,500, 250, 350, 450, 600, 300, 1000, 1500, 50, "3:09", "2:16", "1:54", "02:06", "01:16", true),
			new model_params_t(  1, 800, 300, 300, 50, 700, 400, 500, 300, 400, 500, 800, 400, 1000, 1500, 50, "4:12", "3:06", "2:39", "02:48", "01:46", false),
			new model_params_t( 15, 3000, 300, 300, 150, 700, 400, 500, 300, 400, 500, 800, 400, 1000, 1500, 50, "4:01", "3:11", "2:49", "02:41", "01:53", false),
			new model_params_t(  3, 4000, 350, 350, 50, 800, 500, 500, 350, 450, 550, 1000, 500, 1000, 1500, 50, "4:46", "3:43", "3:16", "03:11", "02:11", false),
			new model_params_t(  9, 4000, 200, 200, 100, 500, 200, 500, 200, 300, 400, 400, 200, 1000, 1500, 50, "2:39", "2:01", "1:45", "01:46", "01:10", false)
		};

	/// <summary>
	/// Order string from the last DETAILS, GET_INFO, FINISH, OPER_ACH or UNLOCK query; unlock_ach
	/// stores the bitmask under acc_ach_ plus this string.
	/// </summary>
	string model = string.Empty;
	/// <summary>
	/// Comma-terminated indices newly unlocked in the current finish, e.g. "3,6,", returned as the
	/// achieved key.
	/// </summary>
	string achs_unlocked = string.Empty;

	public Loader_Emulator()
	{
	}

	/// <summary>
	/// Loads all five totals, then checks them against the stored acc_hash; on mismatch the totals
	/// are reset, while the acc_ach_ and acc_acc_ keys stay as stored.
	/// </summary>
	void load_ACC()
	{
		ACC_score.set_val(PlayerPrefs.GetInt("acc_score"));
		ACC_points.set_val(PlayerPrefs.GetInt("acc_points"));
		ACC_game_time.set_val(PlayerPrefs.GetInt("acc_game_time"));
		ACC_tutorial_stage.set_val(PlayerPrefs.GetInt("acc_tutorial_stage"));
		Console.echo("tutorial stage = " + ACC_tutorial_stage.get_val());
		ACC_purchases.set_val(PlayerPrefs.GetString("acc_purchases"));

		string acc_hash = PlayerPrefs.GetString("acc_hash");

		// make_hash reads the fields just loaded, so the loads have to come first.
		if (acc_hash != make_hash())
		{
			Console.echo("*** unregistered account corrupted");
			ACC_score.set_val(0);
			ACC_points.set_val(0);
			ACC_game_time.set_val(0);
			ACC_tutorial_stage.set_val(0);
			ACC_purchases.set_val("0x4000000000000000");
		}
	}

	public int get_first_model()
	{
		return 6;
	}

	/// <summary>
	/// Writes every total, then an acc_hash computed from them, then flushes. Any change to
	/// acc_ach_ or acc_acc_ keys must be followed by this call, or the next load_ACC sees a
	/// mismatched hash and resets the totals.
	/// </summary>
	void save_ACC()
	{
		PlayerPrefs.SetInt("acc_score", ACC_score.get_val());
		PlayerPrefs.SetInt("acc_points", ACC_points.get_val());
		PlayerPrefs.SetInt("acc_game_time", ACC_game_time.get_val());
		PlayerPrefs.SetString("acc_purchases", ACC_purchases.get_val());
		PlayerPrefs.SetInt("acc_tutorial_stage", ACC_tutorial_stage.get_val());
		PlayerPrefs.SetString("acc_hash", make_hash());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Appends the totals, each non-zero ach bitmask and each non-empty access string to the two
	/// lists in step, so names[k] pairs with values[k].
	/// </summary>
	public void make_register_query(List<string> names, List<string> values)
	{
		names.Add("score");
		values.Add(ACC_score.get_val().ToString());

		names.Add("points");
		values.Add(ACC_points.get_val().ToString());

		names.Add("game_time");
		values.Add(ACC_game_time.get_val().ToString());

		names.Add("tutorial_stage");
		values.Add(ACC_tutorial_stage.get_val().ToString());

		names.Add("purchases");
		values.Add(ACC_purchases.get_val());

		foreach (model_params_t p in model_params)
		{
			// GetInt gives 0 for a missing key, so models never finished are skipped.
			int achs = PlayerPrefs.GetInt("acc_ach_" + p.reg_order);
			if (achs == 0) continue;
			names.Add("ach_" + p.reg_order);
			values.Add(achs.ToString());
		}
		for (int i = 0; i < MAX_MODEL_ORDERS; i++)
		{
			string acc = PlayerPrefs.GetString("acc_acc_" + i);
			if (acc == string.Empty) continue;
			names.Add("acc_" + i);
			values.Add(acc);
		}
	}

	/// <summary>
	/// Linear search of the parallel arrays; returns the first matching value, or the empty string
	/// when the name is absent.
	/// </summary>
	string SGET(string [] names, string [] values, string name)
	{
		for (int i = 0; i < names.Length; i++)
			if (names[i].Equals(name))
				return values[i];
		return string.Empty;
	}
	/// <summary>
	/// A missing parameter yields 0; a present but non-numeric value makes int.Parse throw.
	/// </summary>
	int SGETi(string [] names, string [] values, string name)
	{
		string val = SGET(names, values, name);
		if (val == string.Empty) return 0;
		return int.Parse(val);
	}
	/// <summary>
	/// Same as SGETi for floats; float.Parse follows the current culture's number format.
	/// </summary>
	float SGETf(string [] names, string [] values, string name)
	{
		string val = SGET(names, values, name);
		if (val == string.Empty) return 0f;
		return float.Parse(val);
	}

	/// <summary>
	/// Prefs live in consecutive "pp_N" slots as "name=value". The scan stops at the first empty
	/// slot, so an existing name is overwritten in place and a new one goes into that empty slot.
	/// An empty val removes a match by moving the last occupied slot into its place.
	/// </summary>
	public void put_pref(string name, string val)
	{
		int i;

		for (i = 0; ; i++)
		{
			string prn = PlayerPrefs.GetString("pp_" + i);
			if (prn == string.Empty) break;

			int spi = prn.IndexOf('=');
			// A slot without '=' is skipped but still counts as occupied, so the scan goes on past
			// it.
			if (spi < 0) continue;

			string pn = prn.Substring(0, spi);
			if (pn.Equals(name))
			{
				if (val == string.Empty)
				{
					// Finds the last occupied slot and moves it into the hole, keeping slots
					// contiguous: with slots 0..3 and a match at 1, slot 3 moves to 1 and slot 3
					// is deleted. If the match is last, it is copied onto itself and deleted.
					int last = i;
					while (PlayerPrefs.GetString("pp_" + (last + 1)) != string.Empty) last++;
					PlayerPrefs.SetString("pp_" + i, PlayerPrefs.GetString("pp_" + last));
					PlayerPrefs.DeleteKey("pp_" + last);
					PlayerPrefs.Save();
				}
				// After the loop, i is the matching slot, or the first empty slot when nothing
				// matched.
				break;
			}
		}

		// An empty value never writes; any removal has already happened above.
		if (val == string.Empty)
			return;

		PlayerPrefs.SetString("pp_" + i, name + "=" + val);
		PlayerPrefs.Save();

	}

	/// <summary>
	/// Same contiguous scan as put_pref; the value is everything after the first '=', so values may
	/// themselves contain '='.
	/// </summary>
	public string get_pref(string name)
	{
		for (int i = 0; ; i++)
		{
			string prn = PlayerPrefs.GetString("pp_" + i);
			if (prn == string.Empty) break;

			int spi = prn.IndexOf('=');
			if (spi < 0) continue;

			string pn = prn.Substring(0, spi);
			if (pn.Equals(name))
				return prn.Substring(spi + 1);
		}
		return string.Empty;
	}

	/// <summary>
	/// Copies every pref into dict as pref_&lt;name&gt;; Dictionary.Add throws if the same name
	/// sits in two slots.
	/// </summary>
	void prefs_to_dict(Dictionary<string, string> dict)
	{
		for (int i = 0; ; i++)
		{
			string prn = PlayerPrefs.GetString("pp_" + i);
			if (prn == string.Empty) break;

			int spi = prn.IndexOf('=');
			if (spi < 0) continue;

			string pn = prn.Substring(0, spi);
			string pv = prn.Substring(spi + 1);
			dict.Add("pref_" + pn, pv);
		}
	}

	/// <summary>
	/// Concatenates the totals with fixed text between them, then 'x' plus each non-zero ach
	/// bitmask and 'y' plus each access string in order, and returns M.GetMd5Hash of the result.
	/// Changing this layout changes every hash, so saved accounts would be reset on their next
	/// load.
	/// </summary>
	public string make_hash()
	{
		string s = "Unregistered, "
			+ ACC_score.get_val().ToString()
				+ "Welcome "
				+ ACC_game_time.get_val().ToString()
				+ "to "
				+ ACC_points.get_val().ToString()
				+ "Gun "
				+ ACC_purchases.get_val()
				+ "Disassembly !"
				+ ACC_tutorial_stage.get_val();
			foreach (model_params_t p in model_params)
			{
				int achs = PlayerPrefs.GetInt("acc_ach_" + p.reg_order);
				if (achs == 0) continue;
				s += 'x' + achs.ToString();
			}
		for (int i = 0; i < MAX_MODEL_ORDERS; i++)
		{
			string acc = PlayerPrefs.GetString("acc_acc_" + i);
			if (acc != string.Empty)
				s += 'y' + acc;
		}

		return M.GetMd5Hash(s);
	}


	/// <summary>
	/// Reports each non-zero bitmask as ach_&lt;reg_order&gt; and a progress percentage over bits
	/// 0..12 of all MAX_MODEL_ORDERS models. Example: a single mask with 3 bits set gives
	/// 3*100/(80*13) = 0.29%.
	/// </summary>
	void print_achievements_and_progress(Dictionary<string, string> reply)
	{
		int achs_count = 0;
		foreach (model_params_t p in model_params)
		{
			int a = PlayerPrefs.GetInt("acc_ach_" + p.reg_order);
			if (a == 0) continue;
			reply.Add("ach_" + p.reg_order, a.ToString());
			for (int i = 0; i < 13; i++)
				if ((a & (1 << i)) != 0) achs_count++;
		}
		float progress = achs_count * 100f / (MAX_MODEL_ORDERS * 13);
		reply.Add("progress", progress.ToString("0.00") + "%");
	}

	/// <summary>
	/// Returns null when no entry matches; callers treat null as an unsupported model.
	/// </summary>
	public model_params_t find_model_params_by_identifier(string identifier)
	{
		foreach (model_params_t mp in model_params)
			if (mp.get_identifier().Equals(identifier))
				return mp;
		return null;
	}
	/// <summary>
	/// Resolves the order through Loader.me's info table, then matches that info's identifier
	/// against model_params.
	/// </summary>
	public model_params_t find_model_params_by_order(int order)
	{
		info_t info = Loader.me.find_info_by_order(order);
		if (info == null) return null;

		return find_model_params_by_identifier(info.identifier);
	}

	/// <summary>
	/// The second '_' field of ach_name is the index, e.g. "ach_6_time1" gives 6, which selects the
	/// reward in mp.achs. A first unlock sets the bit, saves acc_ach_ plus model, records the
	/// index, reports newach_ and adds the reward to both score_inc and points_inc. A repeat
	/// reports oldach_ with a tenth of the reward (integer division, 250 becomes 25), added to
	/// points_inc only. Needs mp, model and achs set by the caller.
	/// </summary>
	void unlock_ach(Dictionary<string, string> reply, string ach_name)
	{
		string [] ach_parts = ach_name.Split('_');
		int achi = int.Parse(ach_parts[1]);
		int score_increment = mp.achs[achi];

		if ((achs & (1 << achi)) == 0)
		{
			achs |= (1 << (achi & 31));
			PlayerPrefs.SetInt("acc_ach_" + model, achs);
			achs_unlocked += achi + ",";
			reply.Add("newach_" + achi, score_increment.ToString());
			score_inc += score_increment;
		}
		else
		{   // repeat
			score_increment /= 10;
			reply.Add("oldach_" + achi, score_increment.ToString());
		}

		points_inc += score_increment;

		// Flushes the bitmask now; the account totals are saved later by the caller.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Converts "m:ss" or "m.ss" to seconds: "2:16" gives 2*60+16 = 136 and a bare "90" gives 90. A
	/// third field is ignored, and empty input gives 0.
	/// </summary>
	public int parse_time(string ts)
	{
		if (ts == string.Empty) return 0;

		string [] mss = (ts.Contains(".") ? ts.Split('.') : ts.Split(':'));
		int t;
		if (mss.Length == 1)
		{
			t = int.Parse(mss[0]);
		}
		else
		{
			t = int.Parse(mss[0]) * 60 + int.Parse(mss[1]);
		}
		return t;
	}

	/// <summary>
	/// Adds one to the mode's counter in the seven-field list under acc_acc_&lt;reg_order&gt;.
	/// Unknown models and modes leave storage untouched. A missing or short list starts again from
	/// seven zeros, and save_ACC then rehashes so the new string is covered.
	/// </summary>
	void save_access(string model, string mode)
	{
		info_t info;
		if (!Loader.me.infos.TryGetValue(model, out info)) return;

		string acc_s = PlayerPrefs.GetString("acc_acc_" + info.reg_order);
		string [] acc = null;
		if (acc_s != string.Empty)
		{
			acc = acc_s.Split(',');
			if (acc.Length < 7) acc = null;
		}
		if (acc == null)
			acc = new string[] { "0", "0", "0", "0", "0", "0", "0" };

		int mi = -1;
		if (mode == "FIELD_STRIP")
			mi = (int)C.MODE.FIELD_STRIP;
		else if (mode == "DISASSEMBLY")
			mi = (int)C.MODE.DISASSEMBLY;
		else if (mode == "ASSEMBLY")
			mi = (int)C.MODE.ASSEMBLY;
		else if (mode == "OPERATE")
			mi = (int)C.MODE.OPERATE;
		else if (mode == "GAME")
			mi = (int)C.MODE.GAME;
		else if (mode == "SUPER_GAME")
			mi = (int)C.MODE.SUPER_GAME;
		else if (mode == "INFO")
			mi = (int)C.MODE.INFO;
		else
		{
			Debug.LogError("save_access() undefined mode: " + mode);
			return;
		}

		// The cast C.MODE value is the field index, so it must lie in 0..6.
		acc[mi] = (int.Parse(acc[mi]) + 1).ToString();
		// Only the first seven fields are written back.
		PlayerPrefs.SetString("acc_acc_" + info.reg_order, acc[0] + "," + acc[1] + "," + acc[2] + "," + acc[3] + "," + acc[4] + "," + acc[5] + "," + acc[6]);

		save_ACC();
	}

	/// <summary>
	/// Every branch except GET_HISCORES, GET_CHARTS and PREF ends in Loader.me.notify with
	/// SERVER_REPLY_OK, errors included; the result key tells success (0) from failure (-1, or 2
	/// for too few points).
	/// </summary>
	public void server_query(C.SERVER_QUERY query, string [] param_names, string [] values)
	{
		Console.echo(query.ToString());
		if (param_names != null)
		{
			for (int i = 0; i < param_names.Length; i++)
				Console.echo("    " + param_names[i] + " = " + values[i]);
		}

		server_param_t sp = new server_param_t();
		sp.query = query;
		sp.keys = new Dictionary<string,string>();

		switch (query)
		{
		case C.SERVER_QUERY.GET_HISCORES:
		case C.SERVER_QUERY.GET_CHARTS:
			M.me.server_query(Loader.me.loader_notifier, query, param_names, values, C.CODE.UNDEFINED);
			break;

		case C.SERVER_QUERY.LOGIN:
			{
				// Only LOGIN reads and verifies the stored totals; the other queries work on the
				// fields already in memory.
				load_ACC();
				sp.keys.Add("acc_name", "Unregistered");
				sp.keys.Add("acc_email", "unregistered@nomail.com");
				sp.keys.Add("score", ACC_score.get_val().ToString());
				sp.keys.Add("points", ACC_points.get_val().ToString());
				sp.keys.Add("purchases", ACC_purchases.get_val());
				sp.keys.Add("tutorial_stage", ACC_tutorial_stage.get_val().ToString());
				sp.keys.Add("unlock_modes_price", "1000");
				sp.keys.Add("hidden_price_coeff", "1");
				sp.keys.Add("ver", "emulator");

				print_achievements_and_progress(sp.keys);

				string prices = string.Empty; // model_order-price_in_points|...|mn-pr
				foreach (model_params_t p in model_params)
					prices += p.reg_order.ToString() + "-" + p.unlock_price.ToString() + '|';

				string new_buttons = string.Empty; // model_orders:new_button|...|mn:nb
				for (int i = 0; i < MAX_MODEL_ORDERS; i++)
				{
					string acc = PlayerPrefs.GetString("acc_acc_" + i);
					if (acc == string.Empty) continue;
					string [] val = acc.Split(',');
					int j;
					// j ends as the count of leading non-zero counters among the first six, and is
					// negated when the seventh is zero. Example: "2,1,0,0,0,0,0" stored for order
					// 3 adds "3:-2|".
					for (j = 0; j < 6; j++)
						if (val[j] == "0") break;
					if (val.Length > 6 && val[6] == "0")
						j = -j;
					new_buttons += i.ToString() + ':' + j.ToString() + '|';
				}

				sp.keys.Add("prices", prices);
				sp.keys.Add("new_buttons", new_buttons);

				// Prefs enter with a pref_ prefix, keeping them apart from the fixed reply keys.
				prefs_to_dict(sp.keys);

				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		// Stores, or with an empty value removes, a pref; no reply is sent.
		case C.SERVER_QUERY.PREF:
			{
				string key = SGET(param_names, values, "key");
				string key_value = SGET(param_names, values, "value");
				put_pref(key, key_value);
			}
			break;

		// Replies with a bundle URL built from M.emu_server_url() and counts one access for the
		// requested mode; the local model here leaves the field unchanged.
		case C.SERVER_QUERY.GET:
			{
				string model = SGET(param_names, values, "model");
				string mode = SGET(param_names, values, "mode");

				sp.keys.Add("result", "0");
				sp.keys.Add("ver", "1");
				sp.keys.Add("url", M.emu_server_url() + "/uni/" + model + ".unity3d");

				save_access(model, mode);


				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		// Sets the model and mp fields as a side effect. On success, the first 14 ids of
		// C.me.achs, lowercased, are paired with this model's rewards.
		case C.SERVER_QUERY.DETAILS:
			{
				model = SGET(param_names, values, "model");
				sp.keys.Add("model", model);
				mp = find_model_params_by_order(int.Parse(model));
				if (mp != null)
				{
					sp.keys.Add("result", "0");
					for (int i = 0; i < 14; i++)
						sp.keys.Add(C.me.achs[i].id.ToLower(), mp.achs[i].ToString());
					sp.keys.Add("time1", mp.time1);
					sp.keys.Add("time2", mp.time2);
					sp.keys.Add("time3", mp.time3);
					sp.keys.Add("shooting_ver", mp.have_shooting ? "1" : "0");
				}
				else
				{
					sp.keys.Add("result", "-1");
					sp.keys.Add("errmsg", "model not supported in unregistered mode");

				}

				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		case C.SERVER_QUERY.GET_INFO:
			{
				model = SGET(param_names, values, "model");

				sp.keys.Add("result", "0");
				sp.keys.Add("ver", "1");
				sp.keys.Add("url", M.emu_server_url() + "/uni/infos2/info_" + model + ".unity3d");

				save_access(model, "INFO");

				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		case C.SERVER_QUERY.FINISH:
		case C.SERVER_QUERY.OPER_ACH:
			{
				model = SGET(param_names, values, "model");
				// int.Parse throws when the model parameter is missing or not a number.
				mp = find_model_params_by_order(int.Parse(model));
				if (mp == null)
				{
					sp.keys.Add("result", "-1");
					sp.keys.Add("errmsg", "model not supported");
					Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
				}
				else
				{

				string mode = SGET(param_names, values, "g_mode");

				int duration = (int)SGETf(param_names, values, "duration");
				int hints = SGETi(param_names, values, "hints");
				int misses = SGETi(param_names, values, "misses");

				int result = 0;
				// The bitmask is keyed by the order string from the query.
				achs = PlayerPrefs.GetInt("acc_ach_" + model);
				score_inc = 0;
				points_inc = 0;
				achs_unlocked = string.Empty;

				if (mode == "FIELD_STRIP")
				{
					unlock_ach(sp.keys, "ach_13_field_strip");
				}
				else if (mode == "GAME")
				{
					unlock_ach(sp.keys, "ach_3_game");
					int t1 = parse_time(mp.time1);
					int t2 = parse_time(mp.time2);
					int t3 = parse_time(mp.time3);
					// The time tiers nest, so beating time3 also unlocks the first two. With time1
					// "3:09" (189 s) and time2 "2:16" (136 s), a 150 s run unlocks only ach_6.
					if (duration < t1)
					{
						unlock_ach(sp.keys, "ach_6_time1");
						if (duration < t2)
						{
							unlock_ach(sp.keys, "ach_7_time2");
							if (duration < t3)
							{
								unlock_ach(sp.keys, "ach_8_time3");
							}
						}
					}
					if (hints == 0)
					{
						unlock_ach(sp.keys, "ach_4_nohint");
					}
					if (hints == 0 && misses == 0)
					{
						unlock_ach(sp.keys, "ach_10_sniper");
					}
				}
				else if (mode == "OPERATE")
				{
					unlock_ach(sp.keys, "ach_2_oper");
				}
				else if (mode == "DISASSEMBLY")
				{
					unlock_ach(sp.keys, "ach_0_disasm");
				}
				else if (mode == "ASSEMBLY")
				{
					unlock_ach(sp.keys, "ach_1_asm");
				}
				else if (mode == "SUPER_GAME")
				{
					if (hints == 0 && misses == 0)
					{
						unlock_ach(sp.keys, "ach_10_sniper");
					}
					unlock_ach(sp.keys, "ach_9_super");
				}
				else
				{
					result = (int)C.FINISH_RESULT.ACK_IGNORED;
				}

				// Equality with 4095 means bits 0 through 11 are all set and no other bit is.
				if (achs == (1 << 12) - 1)
				{
					unlock_ach(sp.keys, "ach_12_full");
				}

				// Totals grow only after all unlocks; save_ACC then rehashes them together with
				// the acc_ach_ key unlock_ach wrote.
				ACC_score.inc(score_inc);
				ACC_points.inc(points_inc);
				save_ACC();

				sp.keys.Add("result", result.ToString());
				sp.keys.Add("points_inc", points_inc.ToString());
				sp.keys.Add("score", ACC_score.get_val().ToString());
				sp.keys.Add("points", ACC_points.get_val().ToString());
				sp.keys.Add("achieved", achs_unlocked);

				print_achievements_and_progress(sp.keys);


				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
				}
			}
			break;

		case C.SERVER_QUERY.UNLOCK:
			{
				model = SGET(param_names, values, "model");
				int order = int.Parse(model);
				mp = find_model_params_by_order(order);
				if (mp == null)
				{
					sp.keys.Add("result", "-1");
					sp.keys.Add("errmsg", "model not supported");
					Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
				}
				else if (mp.unlock_price > ACC_points.get_val())
				{
					sp.keys.Add("result", "2");
					sp.keys.Add("errmsg", "no enoght points");
					Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
				}
				else
				{
					int points = ACC_points.get_val() - mp.unlock_price;

					// Purchases are a hex string, optionally prefixed with "0x", holding one bit
					// per model order.
					string purchase_s = ACC_purchases.get_val();
					int nd = 0;
					if (purchase_s.IndexOf("0x") == 0) nd = 2;

					// Byte order/8, bit order%8: order 9 sets bit 1 (0x02) of byte 1.
					int bi = order / 8;
					int buy_len = (purchase_s.Length - nd) / 2;
					M.set_max(ref buy_len, bi + 1);
					byte [] buy = new byte [buy_len];

					System.Array.Clear(buy, 0, buy.Length);
					int bj = 0;
					// Copies the stored bytes two hex digits at a time, starting after any prefix.
					while (nd < purchase_s.Length)
					{
						string h = purchase_s.Substring(nd, 2);
						buy[bj] = byte.Parse(h, System.Globalization.NumberStyles.HexNumber);
						nd += 2;
						bj++;
					}

					buy[bi] |= (byte)(1 << (order % 8));

					// Written back with a 0x prefix and two lowercase hex digits per byte, then
					// saved with the reduced points.
					string new_buy = "0x";
					foreach (byte b in buy)
						new_buy += b.ToString("x2");

					ACC_purchases.set_val(new_buy);
					ACC_points.set_val(points);
					save_ACC();

					sp.keys.Add("result", "0");
					sp.keys.Add("purchases", ACC_purchases.get_val());
					sp.keys.Add("points", points.ToString());
					sp.keys.Add("model", model);

					Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
				}
			}
			break;

		case C.SERVER_QUERY.GAME_TIME:
			{
				string game_time_s = SGET(param_names, values, "game_time");
				if (game_time_s != string.Empty)
				{
					// The float seconds are truncated toward zero before being added; a missing
					// value still replies with result 0.
					float game_time = float.Parse(game_time_s);
					ACC_game_time.inc((int)game_time);
					save_ACC();
				}
				sp.keys.Add("result", "0");
				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		case C.SERVER_QUERY.TUTORIAL_STAGE:
			{
				string stage = SGET(param_names, values, "stage");
				// Overwrites the stage instead of advancing it.
				ACC_tutorial_stage.set_val(int.Parse(stage));
				save_ACC();
				sp.keys.Add("result", "0");
				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;
			
		case C.SERVER_QUERY.CANCEL_TUTORIAL:
			{
				ACC_tutorial_stage.set_val(999);
				save_ACC();
				sp.keys.Add("result", "0");
				Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			}
			break;

		default:
			// Unhandled kinds still get a reply, with result -1.
			sp.keys.Add("result", "-1");
			sp.keys.Add("errmsg", "not supported for unregistered");
			Loader.me.notify(NOTIFY_MESSAGE.SERVER_REPLY_OK, C.CODE.UNDEFINED, null, 0, sp);
			break;
		}

	}


}

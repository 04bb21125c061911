/*
 * Plays each game mode end to end by feeding command strings to a Start session, then checks what
 * was drawn (through shows and GUI.last_frame) and what was saved in PlayerPrefs. A mode test
 * opens its mode with start_mode, activates parts in a fixed order with activate, and finishes
 * with frame waits and button clicks. Achievements are read back as one bitmask from acc_ach_6,
 * and equality checks demand that no other bit is set. The [Collection("game")] attribute makes
 * xUnit run these tests one after another, since they share PlayerPrefs, Disasm.me, Loader.me and
 * the GUI frame.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Every game mode played on the placeholder model from the stand-in server, to its end and its FINISH.</summary>
[Collection("game")]
public class PlayTests
{
	/// <summary>
	/// Clicks the mode button, blocks in until until the continue button appears, then clicks it
	/// and runs 60 frames so the mode has started before any parts are activated.
	/// </summary>
	static void start_mode(Start s, string button)
	{
		s.run("click \"" + button + "\"");
		s.until("btn_progress_continue");
		s.run("click \"btn_progress_continue\"", "frames 60");
	}

	/// <summary>
	/// Disassembly order; ASM is the same five parts reversed, because a part goes back on in the
	/// opposite order to the one it came off in.
	/// </summary>
	static readonly string[] DISASM = { "magazine", "slide", "spring", "barrel", "grip" };
	static readonly string[] ASM = { "grip", "barrel", "spring", "slide", "magazine" };

	/// <summary>
	/// Shared by the super game test and the unlock test: a full disassembly, then b_start_asm,
	/// then a full assembly, then b_close, with frame waits between these steps.
	/// </summary>
	static void super_game_to_its_end(Start s)
	{
		s.activate(DISASM);
		s.run("frames 100", "click \"b_start_asm\"", "frames 60");
		s.activate(ASM);
		s.run("frames 100", "click \"b_close\"", "frames 30");
	}

	/// <summary>
	/// Holds one bit per achievement, so tests compare it with ORed 1 &lt;&lt; index values.
	/// </summary>
	static int achs() { return PlayerPrefs.GetInt("acc_ach_6"); }

	static int seconds(string label)
	{
		// Takes the first drawn text that starts with the label.
		string t = GUI.last_frame.Find(d => d.text != null && d.text.StartsWith(label)).text;
		// Splits the part after the last space on colons; for example "... 01:35" gives ["01",
		// "35"].
		string[] ms = t.Substring(t.LastIndexOf(' ') + 1).Split(':');
		// That example yields 1 * 60 + 35 = 95 seconds.
		return int.Parse(ms[0]) * 60 + int.Parse(ms[1]);
	}

	[Fact]
	public void field_strip_tutorial_plays_to_its_end()
	{
		Start s = Start.tutorial();
		// The tutorial starts with four parts, one fewer than the other modes.
		Assert.True(s.shows("l_parts: 4/4"));
		s.activate("magazine", "slide", "spring", "barrel");
		Assert.True(s.shows("mb_tutorial_field_strip2"));
		s.run("click \"b_assemblly\"", "frames 60");
		s.activate("barrel", "spring", "slide", "magazine");
		Assert.True(s.shows("mb_tutorial_field_strip3"));
		s.run("click \"b_continue\"", "frames 30");
		// Equality means the field strip bit is the only achievement earned.
		Assert.Equal(1 << C.ACH_13_FIELD_STRIP, achs());
		Assert.Equal(50, PlayerPrefs.GetInt("acc_score"));
		Assert.Equal(1, PlayerPrefs.GetInt("acc_tutorial_stage"));
	}

	[Fact]
	public void disassembly_counts_a_miss_and_plays_to_its_end()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_DISASM");
		s.activate("grip");	// cannot come off before the barrel
		// Still 5/5 shows that the out-of-order grip stayed on.
		Assert.True(s.shows("l_parts: 5/5"));
		s.activate(DISASM);
		Assert.True(s.shows("mb_disasm_finish_text2"));
		s.run("click \"b_back\"", "frames 30");
		Assert.True(s.shows("'ach_0_title'"));
		Assert.Equal(1 << C.ACH_0_DISASM, achs());
		s.run("click \"b_ok\"", "frames 10", "key BackQuote", "frames 3");
		// The one miss counted here is the grip click above.
		Assert.True(s.shows("misses = 1"));
		Assert.True(s.shows("score 250  points 250"));
	}

	[Fact]
	public void assembly_plays_to_its_end_with_depends_on_and_multihint()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_ASM");
		s.run("clickobj magazine", "frames 5", "key D", "frames 60");
		Assert.True(s.shows("Slide"));	// what the magazine waits for
		s.run("key M", "frames 5");
		// Key M switches the game into its one-part state.
		Assert.True(Disasm.me.is_state_flag(C.GAME_STATE_ONEPART));
		s.activate(ASM);
		Assert.True(s.shows("mb_asm_finish_text1"));
		s.run("click \"b_back\"", "frames 30");
		Assert.Equal(1 << C.ACH_1_ASM, achs());
	}

	[Fact]
	public void game_is_timed_and_a_hint_costs_30_s()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_GAME");
		// The timer is read before the hint so the 30 s penalty can be measured.
		int before = seconds("l_game(l_disassembly)");
		s.run("key H", "frames 10", "click \"b_yes\"", "frames 10");
		// >= rather than == allows for time that passes during the frame waits.
		Assert.True(seconds("l_game(l_disassembly)") >= before + 30);
		Assert.True(s.shows("Magazine"));	// the hint picked it
		s.run("key A", "frames 200");
		// The magazine is left out because the hint already took it.
		s.activate("slide", "spring", "barrel", "grip");
		s.run("frames 100", "click \"b_start_asm\"", "frames 60");
		s.activate(ASM);
		s.run("frames 100");
		Assert.True(s.shows("Disassembly "));
		s.run("click \"b_close\"", "frames 30");
		// the game and its three times; no no-hint achievement
		Assert.Equal(1 << C.ACH_3_GAME | 1 << C.ACH_6_TIME1 | 1 << C.ACH_7_TIME2 | 1 << C.ACH_8_TIME3, achs());
		Assert.True(s.shows("score 1,650"));
	}

	[Fact]
	public void super_game_fails_on_a_wrong_part_then_plays_to_its_end()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_SUPER");
		s.activate("grip");
		// Taking the grip first breaks the required order, which fails the super game at once.
		Assert.True(s.shows("mb_super_failed_title"));
		s.run("click \"b_restart\"", "frames 60");
		super_game_to_its_end(s);
		Assert.Equal(1 << C.ACH_9_SUPER | 1 << C.ACH_10_SNIPER, achs());
	}

	[Fact]
	public void operate_tasks_give_the_operate_achievement()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_OPER");
		s.run("clickobj slide", "frames 30");	// the slide's action: fire
		// Firing used one of two bullets.
		Assert.True(s.shows("l_bullets: 1/2"));
		s.run("key Space", "frames 30", "key R", "frames 100", "key U", "frames 30");
		// After Space, R and U the bullet count is 1/2 again.
		Assert.True(s.shows("l_bullets: 1/2"));
		s.run("click \"Safety\"", "frames 30", "click \"Extra1\"", "frames 5", "click \"Semi\"", "frames 60");
		Assert.True(s.shows("mb_oper_learned"));
		Assert.Equal(1 << C.ACH_2_OPER, achs());
		s.run("click \"b_oper_continue\"", "frames 10", "key O", "key S", "key X", "frames 5");
		Assert.True(Disasm.me.is_state_flag(C.GAME_STATE_ROTATE));
		Assert.True(s.shows("b_slow x2") && s.shows("b_xray 1"));
	}

	[Fact]
	public void sequence_text_keeps_its_last_line_and_a_block_whose_brace_is_on_the_next_line()
	{
		// The block opens with a brace on its own line, and its keys come back prefixed as
		// slide_first.
		stringparams_t p = new stringparams_t(new TextAsset("seq", System.Text.Encoding.UTF8.GetBytes("slide\n{\nfirst = 3\n}\n#12 = toggle_barrel\n")));
		string name, value = string.Empty;
		Assert.True(p.GetString("slide_first", ref value));
		Assert.Equal("3", value);
		Assert.True(p.GetLine(3, out name, out value));	// the last line, a frame event
		Assert.Equal("#12", name);
	}

	[Fact]
	public void a_magazine_with_no_info_line_gets_default_names()
	{
		ModelSeq seq = new ModelSeq();
		seq.parse(new TextAsset("seq", System.Text.Encoding.UTF8.GetBytes("info_flags = 110\nmagazine_anim = 0 0\ninfo_magazine_1 = magazine custom_bullets magazine_assembly 2 0 0\n")));
		// Index 1 is expected to give names with the suffix _2, and the assembly name gains a
		// leading underscore.
		Assert.Equal("magazine_2 custom_bullets_2 _magazine_assembly_2", seq.op_mag_name(1) + " " + seq.op_bullets_name(1) + " " + seq.op_mag_assembly_name(1));
	}

	[Fact]
	public void in_game_keys_and_pause_menu()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_DISASM");
		s.activate("magazine");
		s.run("key L", "frames 3");
		// A width of 200 tells the 3D label apart from other draws that show the same text.
		Assert.Contains(GUI.last_frame, d => d.text == "Magazine" && d.rect.width == 200);	// its 3D label
		// Backspace, followed by 200 frames, puts the magazine back.
		s.run("key Backspace", "frames 200");
		Assert.True(s.shows("l_parts: 5/5"));
		s.run("key H", "frames 30", "key F", "frames 30");
		Assert.True(s.shows("b_activate"));
		// Escape closes the panel that F opened, and X turns on x-ray.
		s.run("key Escape", "key X", "frames 3");
		Assert.False(s.shows("b_activate"));
		Assert.True(Disasm.me.is_state_flag(C.GAME_STATE_XRAY));
		s.activate("magazine");
		s.run("key P", "frames 10", "click \"ig_restart\"", "frames 10", "click \"b_yes\"", "frames 60");
		// Restarting from the pause menu resets all five parts.
		Assert.True(s.shows("l_parts: 5/5"));
		s.run("click \"b_pause\"", "frames 10", "click \"ig_cancel\"", "frames 10", "click \"b_yes\"", "frames 30");
		// Cancelling the game returns the loader to the model grid.
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
	}

	[Fact]
	public void model_info_shows_text_specs_photos_or_the_download_error()
	{
		Start s = Start.guest_with_server();
		s.run("click \"B_INFO\"");
		s.until("mi_close");
		Assert.True(s.shows("A placeholder model") && s.shows("photo_1s"));
		s.run("click \"mi_specs\"", "frames 10");
		Assert.True(s.shows("Field strip") && s.shows("4 parts"));
		s.run("click \"mi_close\"", "frames 30");
		// Appending /none to the server address makes the next info download fail.
		Environment.SetEnvironmentVariable("GAME_SERVER", Environment.GetEnvironmentVariable("GAME_SERVER") + "/none");
		s.run("click \"B_INFO\"");
		s.until("mb_info_download_error");
	}

	[Fact]
	public void unlocking_a_model_needs_enough_points()
	{
		Start s = Start.guest_with_server();
		start_mode(s, "B_SUPER");
		super_game_to_its_end(s);
		s.run("click \"b_ok\"", "frames 10", "click \"Model 1\"", "frames 30", "click \"UNLOCK: 800 POINTS\"", "frames 60");
		// After spending 800 the balance is 100, so the super game had left 900 points.
		Assert.True(s.shows("points 100") && s.shows("B_FIELD_STRIP"));
		Assert.Equal("0x4200000000000000", PlayerPrefs.GetString("acc_purchases"));
		s.run("click \"Model 15\"", "frames 30", "click \"3,000 points\"", "frames 30");	// featured, its unlock button
		// 100 points are short of the 3,000 needed, so the no-funds box is shown.
		Assert.True(s.shows("mb_no_funds"));
	}
}

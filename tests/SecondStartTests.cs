using System.Diagnostics;
using System.Net;
using UnityEngine;
using Xunit;

/// <summary>The single-model game without the menu (player --model): Disasm with no Loader.</summary>
[Collection("game")]
public class SecondStartTests
{
	static Start model() { Start s = new Start("", true, "model_06"); s.run("frames 30"); return s; }

	[Fact]
	public void each_starting_menu_entry_starts_its_mode()
	{
		var entries = new[] {
			new { label = "Demo", mode = Disasm.GAMEMODE.DEMO }, new { label = "Field Strip", mode = Disasm.GAMEMODE.FIELD_STRIP },
			new { label = "Assembly", mode = Disasm.GAMEMODE.ASSEMBLY }, new { label = "Disassembly", mode = Disasm.GAMEMODE.DISASSEMBLY },
			new { label = "Operate", mode = Disasm.GAMEMODE.OPERATE }, new { label = "Game", mode = Disasm.GAMEMODE.GAME },
			new { label = "Super Game", mode = Disasm.GAMEMODE.SUPER_GAME } };
		foreach (var e in entries)
		{
			// Each entry gets a fresh start, so no earlier mode's state carries into the next
			// check.
			Start s = model();
			s.run("click \"" + e.label + "\"", "frames 10");
			Assert.Equal(e.mode, Disasm.me.g_mode);
		}
	}

	[Fact]
	public void demo_plays_to_its_end_and_the_next_mode_gets_its_own_controls()
	{
		Start s = model();
		// The demo runs with no parts placed yet (0/5). b_start_asm then assembles all five parts
		// and shows the totals.
		s.run("click \"Demo\"", "frames 600");
		Assert.True(s.shows("l_parts: 0/5"));
		s.run("click \"b_start_asm\"", "frames 900");
		Assert.True(s.shows("l_parts: 5/5"));
		Assert.True(s.shows("total"));
		s.run("click \"b_close\"", "frames 30", "click \"Operate\"", "frames 30");	// the next mode gets its own HUD
		Assert.True(s.shows("l_bullets: 2/2") && s.shows("b_fire"));
		Assert.False(s.shows("l_demo") || s.shows("l_parts"));
		Assert.DoesNotContain("Exception", s.printed("click \"b_pause\"", "frames 10", "click \"ig_instructions\"", "frames 10", "click \"b_close\"", "frames 10"));
		Assert.True(s.shows("ig_resume"));
	}

	[Fact]
	public void game_score_entered_under_a_name_is_posted_and_listed_with_the_filters()
	{
		Start s = model();
		s.run("click \"Game\"", "frames 60");
		// The parts are taken off in one order and put back in the reverse order. The score window
		// follows the last part.
		s.activate("magazine", "slide", "spring", "barrel", "grip");
		s.run("click \"b_start_asm\"", "frames 30");
		s.activate("grip", "barrel", "spring", "slide", "magazine");
		Assert.True(s.shows("Your score: "));
		s.run("click \"b_close\"", "frames 30", "click \"OK\"", "frames 30");
		Assert.True(s.shows("Submit score. Enter your name:"));	// an empty name is not taken
		s.run("click 512 386", "type Ann", "click \"OK\"", "frames 60");
		Assert.True(s.shows("1: Ann"));
		// The server keeps only scores whose device id ends in 84 or 17 for iPhone, and this
		// player's score does not. All Platforms checks no ending, so Ann is listed again.
		s.run("click \"iPhone\"", "frames 60");
		Assert.False(s.shows("1: Ann"));
		s.run("click \"All Platforms\"", "frames 60");
		Assert.True(s.shows("1: Ann"));
	}

	[Fact]
	public void version_ping_tells_of_a_newer_version_and_a_lost_network_gives_the_connection_error()
	{
		Start s = model();
		Assert.False(s.shows("New version available."));
		System.Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1");	// the network is gone
		s.run("click \"Hiscores\"", "frames 30");
		Assert.True(s.shows("Connection error."));

		Process p;
		string url = Start.start_server(out p);
		try
		{
			// The server keeps the highest ver it has been pinged with and answers that number to
			// later pings. The next start therefore gets 999 back and reports a newer version.
			new WebClient().DownloadString(url + "/ultimate/adm/iaps-api-stats-u.php?ver=999");	// a newer client pinged
			s = new Start("", url, "model_06");
			s.run("frames 30");
			Assert.True(s.shows("New version available."));
		}
		finally { p.Kill(); }
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Every test class runs in this collection, whose end stops the stand-in server if a test started it.</summary>
[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameCollection.ServerStop>
{
	public class ServerStop : IDisposable { public void Dispose() { Start.stop_server(); } }
}

/// <summary>Starts the scene the player builds, with PlayerPrefs in a fresh temporary file.</summary>
public class Start
{
	public readonly string prefs = Path.GetTempFileName();

	/// <summary>A start with the stand-in game server (shared by the run) when server is true, else with none.</summary>
	public Start(string url = "", bool server = false, string model = null) : this(url, server ? server_url.Value : null, model) { }

	/// <summary>A start with the game server at this address (null: none).</summary>
	public Start(string url, string server, string model)
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", server);
		Resources.folder = Player.find_resources();	// static initialisers run below may load resources
		fresh_statics();
		File.Delete(prefs);
		Player.build_scene(url, prefs, model);
	}

	static Process server;
	public static void stop_server() { if (server != null) server.Kill(); }

	static readonly Lazy<string> server_url = new Lazy<string>(() => start_server(out server));

	/// <summary>Starts a stand-in server process on a free port of this machine; its address.</summary>
	public static string start_server(out Process p)
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
		p = Process.Start(new ProcessStartInfo("mono", "stubs/server/bin/Debug/net48/Server.exe --port " + port)
			{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
		p.StandardOutput.ReadLine();	// "listening on ..."
		return "http://127.0.0.1:" + port;
	}

	/// <summary>The game's static state as a new process has it: fields cleared, static initialisers run again.</summary>
	static void fresh_statics()
	{
		const BindingFlags S = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		Type[] types = typeof(Loader).Assembly.GetTypes();
		foreach (Type t in types)
			if (!t.ContainsGenericParameters)
				foreach (FieldInfo f in t.GetFields(S))
					if (!f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		foreach (Type t in types)
			if (!t.ContainsGenericParameters && t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
	}

	public string run(params string[] commands)
	{
		StringWriter w = new StringWriter();
		foreach (string c in commands) Player.exec(c, w);
		return w.ToString();
	}

	public bool shows(string text) { return GUI.last_frame.Exists(d => d.text != null && d.text.Contains(text)); }

	/// <summary>What was printed (the page's [page] lines, logged exceptions) while the commands ran.</summary>
	public string printed(params string[] commands)
	{
		TextWriter old = System.Console.Out;
		StringWriter w = new StringWriter();
		System.Console.SetOut(w);
		try { run(commands); }
		finally { System.Console.SetOut(old); }
		return w.ToString();
	}

	/// <summary>Runs frames until the text is drawn (a download's progress box, a server's answer).</summary>
	public void until(string text)
	{
		for (int i = 0; i < 750 && !shows(text); i++) run("frames 1");
		Assert.True(shows(text), text);
	}

	/// <summary>Picks each part and activates it (key A), waiting for its animation.</summary>
	public void activate(params string[] parts)
	{
		foreach (string p in parts) run("clickobj " + p, "frames 5", "key A", "frames 200");
	}

	/// <summary>A guest at the grid with no server: the first-run download error box closed with Return.</summary>
	public static Start guest()
	{
		Start s = new Start();
		s.run("frames 120", "key Return", "frames 20");
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
		return s;
	}

	/// <summary>The first run with the server: the tutorial's download of model 6, then its field strip.</summary>
	public static Start tutorial()
	{
		Start s = new Start("", true);
		s.until("btn_progress_continue");
		s.run("click \"btn_progress_continue\"", "frames 60", "click \"b_tutorial_field_strip\"", "frames 60");
		return s;
	}

	/// <summary>A guest at the grid with the server: the tutorial's field strip cancelled from its pause menu
	/// (CANCEL_TUTORIAL, which the emulator stores as stage 999).</summary>
	public static Start guest_with_server()
	{
		Start s = tutorial();
		s.run("click \"b_pause\"", "frames 30", "click \"ig_cancel\"", "frames 30", "click \"b_yes\"", "frames 60");
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
		return s;
	}
}

[Collection("game")]
public class StartTests
{
	[Fact]
	public void guest_login_is_answered_by_the_emulator_with_the_stored_account()
	{
		Start s = new Start();
		s.run("frames 120");
		Assert.Equal("Unregistered", Loader.me.self_acc_info.name);
		Assert.NotEqual(Loader.LS.LOGIN_BOX, Loader.me.get_state());
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("acc_hash"));
	}
}

[Collection("game")]
public class MenuTests
{
	static Rect rect_of(string text) { return GUI.last_frame.FindLast(d => d.text == text).rect; }

	[Fact]
	public void first_run_download_error_closes_with_return_or_escape()
	{
		Start s = new Start();
		s.run("frames 120");
		Assert.True(s.shows("mb_download"));
		s.run("key Escape", "frames 20");
		Assert.False(s.shows("mb_download"));
		Assert.True(s.shows("B_FIELD_STRIP"));
	}

	[Fact]
	public void grid_selects_scrolls_and_zooms()
	{
		Start s = Start.guest();
		s.run("click \"Model 1\"", "frames 30");
		Assert.True(s.shows("UNLOCK: 800 POINTS"));
		s.run("click \"Model 6\"", "frames 30");	// a second pick: the release also ends the grid's drag
		Assert.Equal(6, Loader.me.spidergrid_selected);
		Assert.False(s.shows("UNLOCK: 800 POINTS"));
		Rect before = rect_of("Model 1");
		s.run("drag 500 400 300 300", "frames 10");
		Assert.True(rect_of("Model 1").x < before.x);
		s.run("click 30 10", "frames 20");
		Assert.NotEqual(before.width, rect_of("Model 1").width);
	}

	[Fact]
	public void bottom_menu_opens_the_catalogue_and_escape_closes_it()
	{
		Start s = Start.guest();
		s.run("click \"b_armory\"", "frames 20");
		Assert.True(s.shows("CAT_ALPHABET"));
		s.run("key Escape", "frames 10");
		Assert.False(s.shows("CAT_ALPHABET"));
	}

	[Fact]
	public void console_runs_commands_and_answers_mistakes()
	{
		Start s = Start.guest();
		s.run("key BackQuote", "type model_info", "key Return", "type frobnicate", "key Return", "type echo", "key Return", "frames 3");
		Assert.True(s.shows("reg_order, identifier: 6, model_06"));
		Assert.True(s.shows("*** command 'frobnicate' not found"));
		s.run("type set autofocus 0", "key Return", "type show_fps 1", "key Return", "frames 3");
		Assert.Equal(0, Console.get_cvar("autofocus", CVAR_TYPE.INT, "1").get_int());
		Assert.Equal(1, PlayerPrefs.GetInt("show_fps"));
	}

	[Fact]
	public void settings_saved_by_a_guest_go_to_the_emulator_prefs()
	{
		Start s = Start.guest();
		s.run("click \"b_settings\"", "frames 10", "click \"b_save\"", "frames 10");
		Assert.False(s.shows("sett_title"));
		// the emulator keeps prefs in consecutive "pp_N" slots as "name=value"
		Assert.Contains(new[] { 0, 1, 2 }, i => PlayerPrefs.GetString("pp_" + i).StartsWith("cvars=reg "));
		// clearing a pref keeps the ones stored after it, so a later write finds its own slot
		Loader.me.save_player_pref("first", "1");
		Loader.me.save_player_pref("second", "2");
		Loader.me.save_player_pref("first", string.Empty);
		Loader.me.save_player_pref("second", "3");
		List<string> slots = new List<string>();
		for (int i = 0; PlayerPrefs.GetString("pp_" + i) != string.Empty; i++)
			slots.Add(PlayerPrefs.GetString("pp_" + i));
		Assert.Equal(new[] { "second=3" }, slots.FindAll(p => p.StartsWith("first=") || p.StartsWith("second=")));
	}
}

using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the scene the player builds, with PlayerPrefs in a fresh temporary file.</summary>
public class Start
{
	public readonly string prefs = Path.GetTempFileName();

	public Start(string url = "")
	{
		File.Delete(prefs);
		Player.build_scene(url, prefs);
	}

	public string run(params string[] commands)
	{
		StringWriter w = new StringWriter();
		foreach (string c in commands) Player.exec(c, w);
		return w.ToString();
	}

	public bool shows(string text) { return GUI.last_frame.Exists(d => d.text != null && d.text.Contains(text)); }
}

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

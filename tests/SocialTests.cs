using System;
using System.IO;
using Xunit;

/// <summary>The social-network starts: the page URL picks the network, the page calls back with `send`.</summary>
[Collection("game")]
public class SocialTests
{
	[Fact]
	public void kongregate_page_signs_in_and_sends_login_by_client()
	{
		Start s = new Start("http://www.kongregate.com/games/x", true);
		Assert.Contains("kongregateUnitySupport.initAPI('Loader','OnKongregateAPILoaded')", s.printed("frames 30"));
		string page = s.printed("send Loader OnKongregateAPILoaded \"1|user|tok\"");
		Assert.Contains("[page] ExternalEval kongregate.stats.submit('initialized', 1)", page);
		Assert.Contains("var kongregateObject = 'SN';", page);
		Assert.IsType<SN_Kong>(SocialNetwork.sn);
		Assert.Equal("user", SocialNetwork.sn.username);
		s.until("Server error: LOGIN_BY_CLIENT");
		Assert.Equal("kong", Loader.me.get_client());
	}

	[Fact]
	public void kongregate_callback_with_too_few_fields_throws_and_the_game_waits()
	{
		Start s = new Start("http://www.kongregate.com/games/x", true);
		// The callback splits its argument on the bar and needs three fields. With only two the
		// lookup throws, so no stats call is made and the game stays on the waiting spinner.
		string page = s.printed("frames 30", "send Loader OnKongregateAPILoaded \"1|user\"", "frames 30");
		Assert.Contains("IndexOutOfRangeException", page);
		Assert.DoesNotContain("kongregate.stats.submit", page);
		Assert.True(s.shows("sp_waiting_login"));
	}

	[Fact]
	public void vk_page_logs_the_client_in_and_takes_its_events()
	{
		Start s = new Start("http://host/app_vk.html", true);
		string page = s.printed("frames 30", "send Loader client_login \"user=42&auth=abc\"");
		Assert.Contains("[page] ExternalCall browser_init(", page);
		Assert.Contains("[page] ExternalCall browser_get_permissions()", page);
		Assert.IsType<SN_VK>(SocialNetwork.sn);
		Assert.Equal("42", SocialNetwork.sn.userId);
		s.until("Server error: LOGIN_BY_CLIENT");
		Assert.False(SN_VK.me.need_permissions_btn());
		// Right after login no permissions button is needed. The settings event with params 3
		// makes the button needed again.
		s.run("send SN client_event \"event=onSettingsChanged&params=3\"");
		Assert.True(SN_VK.me.need_permissions_btn());
	}

	[Fact]
	public void facebook_user_signed_in_by_the_sdk_is_logged_in_by_client()
	{
		Start s = new Start("http://host/app_facebook.html", true);
		s.run("frames 30");
		// With no SDK user, no network is picked and the page keeps waiting. After set_user the
		// user name is user_5, built from the id 5.
		Assert.Null(SocialNetwork.sn);
		Assert.True(s.shows("sp_waiting_login"));

		s = new Start("http://host/app_facebook.html", true);
		FB.set_user("5", "tok");
		s.run("frames 30");
		Assert.IsType<SN_Facebook>(SocialNetwork.sn);
		Assert.Equal("user_5", SocialNetwork.sn.username);
		s.until("Server error: LOGIN_BY_CLIENT");
	}
}

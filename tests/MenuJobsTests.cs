using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The menu jobs beyond the grid and play, and the jobs that go to the stand-in server (which answers every
/// query with "***", so each ends on the code's "Server error: QUERY" window).</summary>
[Collection("game")]
public class MenuJobsTests
{
	/// <summary>The server's "***" answer shows the error window; b_logout goes back to the login box.</summary>
	static void ends_on_server_error(Start s, string query)
	{
		// The query name is passed as the assertion message, so a failure names the job. Logging
		// out must bring the state back to LOGIN_BOX, and the callers' later steps depend on that.
		Assert.True(s.shows("Server error: " + query), query);
		s.run("click \"b_logout\"", "frames 20");
		Assert.Equal(Loader.LS.LOGIN_BOX, Loader.me.get_state());
	}

	[Fact]
	public void catalogue_rubric_lists_models_whose_line_offers_info_unlock_and_play()
	{
		Start s = Start.guest();
		s.run("click \"b_armory\"", "frames 20", "click \"CAT_POPULAR\"", "frames 10", "click \"Model 1\"", "frames 30");
		// The guest lacks the 800 points the unlock asks, so clicking the price gives the no-funds
		// box instead of unlocking.
		Assert.True(s.shows("cat_info") && s.shows("800 points"));
		s.run("click \"800 points\"", "frames 10");
		Assert.True(s.shows("mb_no_funds"));
		s.run("click \"b_cancel\"", "frames 10", "click \"Model 6\"", "frames 30", "click \"cat_play\"", "frames 30");
		Assert.False(s.shows("cat_title"));
		// cat_play closes the catalogue and selects the chosen model on the grid, so choosing
		// Model 6 leaves spidergrid_selected at 6.
		Assert.Equal(6, Loader.me.spidergrid_selected);
	}

	[Fact]
	public void catalogue_search_without_a_match_lists_nothing_and_a_match_opens_the_model()
	{
		Start s = Start.guest();
		s.run("click \"b_armory\"", "frames 20", "click \"CAT_SEARCH\"", "frames 20", "type zzz", "frames 5");
		Assert.True(s.shows("cat_search_title"));
		Assert.False(GUI.last_frame.Exists(d => d.rect.width == 400 && d.text != null && d.text.StartsWith("Model")));	// no hit under the field
		// Typing 15 and searching opens that model's new-model dialog at its 3,000-point price.
		// The word "range" matches a shooting model and opens the shooting dialog instead.
		s.run("click \"b_cancel\"", "frames 10", "click \"CAT_SEARCH\"", "frames 20", "type 15", "click \"cat_b_search\"", "frames 20");
		Assert.True(s.shows("cat_mb_new_model") && s.shows("Unlock: 3,000 points"));
		s.run("click \"b_close\"", "frames 10", "click \"CAT_SEARCH\"", "frames 20", "type range", "click \"cat_b_search\"", "frames 20");
		Assert.True(s.shows("cat_mb_new_shooting"));
	}

	[Fact]
	public void featured_slot_opens_the_new_model_dialog_with_one_unlock_button()
	{
		Start s = Start.guest();
		s.run("click 790 690", "frames 20");	// Model 3, hidden: the full price
		Assert.True(s.shows("mb_new_model") && s.shows("Unlock: 4,000 points"));
		// no second unlock button for a model without a second price
		Assert.False(s.shows("b_new_model_unlock_reg"));
		s.run("click \"Unlock: 4,000 points\"", "frames 20");
		Assert.True(s.shows("mb_no_funds"));
	}

	[Fact]
	public void achievement_icon_opens_its_info_box()
	{
		Start s = Start.guest();
		s.run("click 890 185", "frames 10");
		// The icon at that spot belongs to achievement 0. Closing its box must return the menu to
		// GRID_MODEL.
		Assert.True(s.shows("ach_0_title") && s.shows("Bonus: 250 points"));
		s.run("click \"b_close\"", "frames 10");
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
	}

	[Fact]
	public void menu_tutorial_stages_advance_and_the_emulator_stores_them()
	{
		Start s = Start.guest();
		// the end of the operate tutorial sends this, then the next login shows the menu tutorial
		Loader.me.server_query(C.SERVER_QUERY.TUTORIAL_STAGE, new[] { "stage" }, new[] { "4" });
		// Logging out and back in as a guest makes the menu read the stored stage 4 and open
		// tutorial window 4. Each b_continue steps on, and choosing Model 1 at window 6w reaches
		// stage 7, which the emulator writes to PlayerPrefs.
		s.run("key BackQuote", "type logout", "key Return", "frames 10", "click \"b_without\"", "frames 60");
		Assert.True(s.shows("mb_tutorial_4"));
		s.run("click \"b_continue\"", "frames 60", "click \"b_continue\"", "frames 60");
		Assert.True(s.shows("mb_tutorial_6"));
		s.run("click \"b_continue\"", "frames 30");
		Assert.True(s.shows("mb_tutorial_6w"));
		s.run("click \"Model 1\"", "frames 60");
		Assert.True(s.shows("mb_tutorial_7"));
		Assert.Equal(7, PlayerPrefs.GetInt("acc_tutorial_stage"));
	}

	[Fact]
	public void guest_gets_the_register_prompt_for_store_account_and_shooting_range_and_the_page_for_a_booster()
	{
		Start s = Start.guest();
		foreach (string b in new[] { "b_store", "b_account" })
		{
			// A guest is refused the store and the account with the register prompt. b_p_no
			// dismisses it so the next button can be tried.
			s.run("click \"" + b + "\"", "frames 10");
			Assert.True(s.shows("mb_prompt_reg"), b);
			s.run("click \"b_p_no\"", "frames 10");
		}
		s.run("click \"b_armory\"", "frames 20", "click \"CAT_SHOOTING\"", "frames 10", "click \"Range 1\"", "frames 30",
			"click \"cat_play\"", "frames 30", "click \"B_SHOOTING_RANGE\"", "frames 10");
		Assert.True(s.shows("mb_prompt_reg"));
		s.run("click \"b_p_register\"", "frames 10");
		Assert.True(s.shows("register_title"));
		// After the shooting-range prompt leads to registration and is cancelled, the booster buy
		// button shows the booster info. Then "Buy for" opens the purchase page for the guest's
		// placeholder email, which printed captures from the page log.
		s.run("click \"reg_b_cancel\"", "frames 10", "click \"l_booster l_booster_buy\"", "frames 10");
		Assert.True(s.shows("l_booster_info"));
		Assert.Contains("[page] OpenURL http://game-server.example/v/2co_purchase.php?email=unregistered@nomail.com&product_name=BUY_BOOSTER",
			s.printed("click \"Buy for \"", "frames 10"));
	}

	[Fact]
	public void logout_opens_the_login_box_and_clearprefs_makes_the_guest_start_over()
	{
		Start s = Start.guest_with_server();
		s.run("key BackQuote", "type logout", "key Return", "frames 10");
		Assert.True(s.shows("login_title"));
		s.run("click \"b_without\"", "frames 30");
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
		s.run("key BackQuote", "type clearprefs", "key Return", "frames 3");
		// clearprefs must remove the account hash from the prefs file, so the next guest login is
		// treated as a new player. After its longer wait, that login shows the progress-continue
		// button.
		Assert.DoesNotContain("acc_hash", File.ReadAllText(s.prefs));
		s.run("type logout", "key Return", "frames 10", "click \"b_without\"", "frames 150");
		Assert.True(s.shows("btn_progress_continue"));
	}

	[Fact]
	public void login_box_keeps_empty_fields_back_and_without_registration_plays_as_guest()
	{
		Start s = Start.guest();
		// Pressing b_login with both fields empty keeps the login box open instead of sending a
		// query.
		s.run("key BackQuote", "type logout", "key Return", "frames 10", "click \"b_login\"", "frames 20");
		Assert.Equal(Loader.LS.LOGIN_BOX, Loader.me.get_state());
		Assert.True(s.shows("login_title"));
		s.run("click \"b_without\"", "frames 30");
		// Playing without registration marks the player unregistered and offers the download box.
		Assert.True(Loader.me.is_unregistered());
		Assert.True(s.shows("mb_download"));
	}

	[Fact]
	public void registration_checks_name_email_and_passwords_then_goes_to_the_server()
	{
		Start s = Start.guest_with_server();
		// The first form is refused with the invalid-parameters box. Making the name abcd and the
		// second password 1234567 gets past that check to the mismatch box. The backspace makes
		// the passwords equal again, so the form reaches the server.
		s.run("click \"b_register\"", "frames 10", "click 555 320", "type abc", "click 555 347", "type a@b.com",
			"click 555 374", "type 123456", "click 555 401", "type 123456", "click \"reg_b_register\"", "frames 20");
		Assert.True(s.shows("mb_inv_reg_params"));
		s.run("click \"b_close\"", "frames 10", "click 555 320", "type d", "click 555 401", "type 7", "click \"reg_b_register\"", "frames 20");
		Assert.True(s.shows("mb_reg_pass_mismatch"));
		s.run("click \"b_close\"", "frames 10", "click 555 401", "key Backspace", "click \"reg_b_register\"", "frames 30");
		ends_on_server_error(s, "REGISTER");
	}

	[Fact]
	public void guest_server_jobs_end_on_the_server_error_window()
	{
		Start s = Start.guest_with_server();
		s.run("click \"B_SCORES\"", "frames 30");
		ends_on_server_error(s, "GET_HISCORES");
		s.run("click \"b_without\"", "frames 30", "click \"b_charts\"", "frames 30");
		ends_on_server_error(s, "GET_CHARTS");
		// Logging in with an email marks the player registered before the LOGIN query fails. The
		// email is still shown after the logout.
		s.run("click 560 345", "type user@example.com", "click 560 374", "type secret1", "click \"b_login\"", "frames 40");
		Assert.False(Loader.me.is_unregistered());
		ends_on_server_error(s, "LOGIN");
		Assert.True(s.shows("user@example.com"));
	}

	[Fact]
	public void guest_promo_code_and_friend_request_are_refused_by_the_emulator()
	{
		Start s = Start.guest();
		string log = s.printed("key BackQuote", "type promo ABC", "key Return", "type url:task_friends", "key Return", "frames 3",
			"key BackQuote", "frames 10", "type bob", "click \"b_ok\"", "frames 10");
		// A guest's promo code and friend request are turned down without an exception, leaving
		// the grid state in place and LS_stack empty.
		Assert.DoesNotContain("Exception", log);
		Assert.Equal(Loader.LS.GRID_MODEL, Loader.me.get_state());
		Assert.Empty(Loader.me.LS_stack);
	}
}

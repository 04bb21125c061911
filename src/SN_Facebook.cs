/*
 * Connects the game to Facebook. init reads the login from a pipe-separated string, and the FB SDK
 * sends app requests and feed posts. A purchase takes two steps: purchase asks the game server to
 * prepare it, and handle_server_query stores the returned request_id in g_request_id and opens the
 * canvas payment dialog. on_purchase then reports a failure or cancellation to the server, or
 * forwards the completed payment for processing. Each call that opens an SDK dialog turns HUD
 * input off, and its callback turns it back on. The special mission here has a single friends
 * task.
 */
using UnityEngine;
using System;
 
public class SN_Facebook : SocialNetwork {
/// <summary>
/// The constructor registers the instance as the static me, so the most recently constructed
/// SN_Facebook is the one reachable through me.
/// </summary>
public SN_Facebook() { id = "facebook"; me = this; supported_features = 127u; }
public static SN_Facebook me = null;

//------------------------------------------------------------------------------
public override void init( string param ){
	// "userID|auth_code"
	string[] ss = param.Split('|');
	// param needs at least one '|': with none, ss has one element and ss[1] throws
	// IndexOutOfRangeException. For "42|abc" the user id is "42", the username "user_42" and auth
	// "abc"; segments after the second are ignored.
	this.userId = ss[0];
	this.username = "user_"+ss[0];
	this.auth = ss[1];
	Loader.me.time_to_login = 0f;
}
//------------------------------------------------------------------------------
private void on_app_request( FBResult res ){
	Console.echo("on_app_request: "+res.Text);
	// Re-enables the input that add_friend or request_friend turned off. It runs whatever the
	// dialog outcome, since res is only logged.
	HUD.me.input_enabled = true;
}
//------------------------------------------------------------------------------
public override void add_friend( ){
	string message = HUD.me.get_string("facebook_request");
	HUD.me.input_enabled = false;
	// No recipient list is passed here, unlike request_friend; on_app_request restores input when
	// the dialog returns.
	FB.AppRequest( message, null, string.Empty, null, null, string.Empty, string.Empty, on_app_request );
}
//------------------------------------------------------------------------------
public override void request_friend( string id ){
	Console.echo("sending request to facebook user "+id);
	string message = HUD.me.get_string("facebook_request");
	HUD.me.input_enabled = false;
	// Same request as add_friend but addressed to a single user id, wrapped in a one-element
	// array.
	FB.AppRequest( message, new string[]{id}, string.Empty, null, null, string.Empty, string.Empty, on_app_request );
}
//------------------------------------------------------------------------------
public override void open_friend_page( acc_info_t info ){
	this.open_url("http://facebook.com/"+info.facebook_id);
}
//------------------------------------------------------------------------------
private void on_feed( FBResult res ){
	Console.echo("on_feed: "+res.Text);
	HUD.me.input_enabled = true;
	// res.Text is parsed as JSON, and only a true "cancelled" flag stops the unlocked-prize query.
	SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(res.Text);
	bool cancelled = jsonNode["cancelled"].AsBool;
	Console.echo("cancelled = "+cancelled);
	if( !cancelled ){
		Loader.me.query_unlocked_prize();
	}
}
//------------------------------------------------------------------------------
public override void model_unlocked( info_t info, string s ){
	// Input stays off until on_feed runs.
	HUD.me.input_enabled = false;
	string title = info.full_name;
	string desc  = "I'm playing 'World of Guns: Gun Disassembly' and just unlocked another model: "+info.full_name+". ";
	if( info.features != string.Empty ){
		desc += "Features: "+info.features+" . ";
	}
	Console.echo("title: "+title);
	Console.echo("desc: "+desc);
	// The post's picture is named after info.identifier, and on_feed handles the result.
	FB.Feed( string.Empty, "https://apps.facebook.com/gun-disassembly", info.full_name, "World of Guns: Gun Disassembly", desc, "http://gamesite.example/pics/"+info.identifier+".png", string.Empty, string.Empty, string.Empty, string.Empty, null, on_feed );
}
//------------------------------------------------------------------------------
private void on_purchase( FBResult res ){
	Console.echo("on_purchase: "+res.Text);
	HUD.me.input_enabled = true;
	SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(res.Text);
	// Both a null and an empty error_code count as no error.
	string error_code = (string) jsonNode["error_code"];
	if( error_code != string.Empty && error_code != null ){
		Console.echo("*** purcgase failed with error: "+error_code);
		// Code "1383010" takes the cancel path and asks the server to cancel the pending request;
		// every other code is reported together with the raw response text. Either way
		// g_request_id is cleared before returning.
		if( error_code == "1383010" ){
			Console.echo("cancelling purchase request_id="+g_request_id);
			Loader.me.server_query( C.SERVER_QUERY.CANCEL_FACEBOOK_PURCHASE, new string[]{"request_id"}, new string[]{g_request_id} );
		}else{
			Loader.me.server_query( C.SERVER_QUERY.FACEBOOK_PURCHASE_ERROR, new string[]{"request_id", "error", "errtext"}, new string[]{g_request_id, error_code, res.Text} );
		}
		g_request_id = string.Empty;
		return;
	}
	Console.echo("sending request to the server");
	string status        = (string) jsonNode["status"];
	// Without an error but with a status other than "completed", the method returns without any
	// server query.
	if( status != "completed" ){
		Console.echo("*** status non-completed: "+status);
		return;
	}
	string payment_id    = (string) jsonNode["payment_id"];
	string request_id    = (string) jsonNode["request_id"];
	string signed_request= (string) jsonNode["signed_request"];
	Console.echo("payment_id = "+payment_id);
	Console.echo("reqeust_id = "+request_id);
	Console.echo("signed_request = "+signed_request);

	// WAIT_TRANSACTION is pushed before the processing query, which carries the stored auth
	// together with the SDK's payment_id, request_id and signed_request.
	Loader.me.push_state( Loader.LS.WAIT_TRANSACTION );
	Loader.me.server_query( C.SERVER_QUERY.PROCESS_FACEBOOK_PURCHASE
	,	new string[]{ "auth", "payment_id", "request_id", "signed_request" }
	,	new string[]{ this.auth, payment_id, request_id, signed_request }
	);
	g_request_id = string.Empty;
}
/// <summary>
/// Carries the server-issued request id from handle_server_query to on_purchase; empty when none is
/// pending.
/// </summary>
private string g_request_id = string.Empty;
//------------------------------------------------------------------------------
public override void purchase( string item ){
	// WAIT_TRANSACTION is pushed here; PREPARE success pops it silently, and failure pops it
	// too.
	Loader.me.push_state( Loader.LS.WAIT_TRANSACTION );
	// The server's reply arrives in handle_server_query under PREPARE_FACEBOOK_PURCHASE.
	Loader.me.server_query( C.SERVER_QUERY.PREPARE_FACEBOOK_PURCHASE, new string[]{"item"}, new string[]{item} );
}
//------------------------------------------------------------------------------
public override void handle_server_query( server_param_t p ){
	// result defaults to 0, which counts as success, so a reply with no result field is treated as
	// prepared.
	int res = p.get_int("result", 0);
	switch( p.query ){
		// Only PREPARE_FACEBOOK_PURCHASE is handled; other queries pass through the switch
		// untouched.
		case C.SERVER_QUERY.PREPARE_FACEBOOK_PURCHASE:{
			if( res != 0 ){
				Console.echo("Faield to prepare facebook purchase");
				Console.echo("Result: "+res);
				Console.echo("Errmsg: "+p.get_string("errmsg"));
				// Both branches silently pop the WAIT_TRANSACTION state that purchase pushed.
				Loader.me.pop_state_silent();
				return;
			}
			Loader.me.pop_state_silent();
			string request_id = p.get_string("request_id");
			string item_id    = p.get_string("item");
			Console.echo("Facebook purchase prepared ok");
			Console.echo("Item: "+item_id);
			Console.echo("Request id: "+request_id);
			g_request_id = request_id;
			HUD.me.input_enabled = false;
			// Substring(4) drops the first four characters, so item_id shorter than four
			// characters throws ArgumentOutOfRangeException. For example, "ABCDGun01" gives the
			// page name "gun01.html".
			string url = "http://gamesite.example/facebook/products/"+item_id.Substring(4).ToLower()+".html";
			Console.echo("facebook purchase");
			Console.echo("item: "+item_id);
			Console.echo("url: "+url);
		    // Opens the pay dialog for quantity 1 and passes request_id along; on_purchase
		    // receives the result.
		    FB.Canvas.Pay( url, "purchaseitem", 1, null, null, request_id, null, null, this.on_purchase );
		}
		break;
	}
}
//------------------------------------------------------------------------------
public bool check_task_friends( bool do_update ){
	int cnt = 0;
	foreach( friend_t ft in Loader.me.self_acc_info.friends ){
		// Friends with a negative score_int are not counted; the task is met at five or more
		// counted friends.
		if( ft.score_int >= 0) cnt ++;
	}
	Console.echo("check_task_friends()");
	Console.echo("friends in list: "+Loader.me.self_acc_info.friends.Count);
	Console.echo("real friends: "+cnt);
	return (cnt >= 5);
}
//------------------------------------------------------------------------------
public override void configure_special_mission(){
Console.echo("configure_special_mission #1");
	string s_completed = HUD.me.get_string("task_completed");
Console.echo("configure_special_mission #2");
	bool task_friends= check_task_friends(true);
Console.echo("configure_special_mission #3");
	// special_mission_done is set from the friends check and then chooses the message box buttons.
	Loader.me.special_mission_done = task_friends;
Console.echo("configure_special_mission #4");
	// An unfinished task is wrapped in url markup carrying the task_friends command; a finished
	// one shows the completed string.
	string s_friends = ( task_friends ? s_completed : "<url cmd:task_friends>"+ HUD.me.get_string("task_friends") +"</url>" );
Console.echo("configure_special_mission #5");
	string s_prize   = Loader.me.special_prize_str();
Console.echo("configure_special_mission #6");
	string mb_str    = string.Format( HUD.me.get_string("mb_special_mission_kong"), s_friends, s_prize );
Console.echo("configure_special_mission #7");
	if( Loader.me.special_mission_done ){
Console.echo("configure_special_mission #8");
		// When done, the box gets a "b_take" button with 0 as the fourth argument; otherwise it
		// gets only "b_close" with -1.
		HUD.me.message_box("l_special_mission", mb_str, new string[]{"b_take"}, 0, -1 );
Console.echo("configure_special_mission #9");
	}
	else{
Console.echo("configure_special_mission #10");
		HUD.me.message_box("l_special_mission", mb_str, new string[]{"b_close"}, -1, -1 );
Console.echo("configure_special_mission #11");
	}
Console.echo("configure_special_mission #12");
}
//------------------------------------------------------------------------------
public override string special_mission_progress( bool do_update ){
	int cnt = 0;
	if( check_task_friends(do_update) ) cnt ++;
	// There is one task, so the result is either "0/1" or "1/1".
	return cnt.ToString()+"/1";
}
} // SN_Facebook

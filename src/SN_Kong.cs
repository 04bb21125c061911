/*
 * Connects the game to Kongregate from a web player page. It injects JavaScript helpers with
 * Application.ExternalEval, and the page answers through SendMessage calls to this object's public
 * methods. init parses the login, submits an "initialized" stat for signed-in users and defines
 * the helpers once. For a guest, sign-in runs ShowSignIn, then the page login event, then
 * UserSignedIn, which calls init again and then Loader.social_network_ready. A purchase pushes
 * WAIT_TRANSACTION and calls the page's purchaseItem. On success the page returns the item list to
 * SetUserItems, which asks the game server to process the purchase.
 */
using UnityEngine;

public class SN_Kong : SocialNetwork {
/// <summary>
/// Guards the ExternalEval in init, so the helper script is defined once even though init runs
/// again after sign-in.
/// </summary>
private bool js_helpers_defined = false;
//------------------------------------------------------------------------------
public SN_Kong() { id = "kong"; me = this; }
public static SN_Kong me = null;
//------------------------------------------------------------------------------
public override bool is_ready_to_login(){
	// userId "0" or username "Guest" marks a guest; guests are not ready to log in and get no
	// "initialized" stat.
	if( userId == "0" || username == "Guest" ){
		return false;
	}
	return true;
}
//------------------------------------------------------------------------------
public bool check_task_friends( bool do_update ){
	int cnt = 0;
	foreach( friend_t ft in Loader.me.self_acc_info.friends ){
		// Friends with a negative score_int are not counted; five or more counted friends complete
		// the task.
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
	// The friends check alone decides whether the mission is done and which button the box offers.
	Loader.me.special_mission_done = task_friends;
Console.echo("configure_special_mission #4");
	string s_friends = ( task_friends ? s_completed : "<url cmd:task_friends>"+ HUD.me.get_string("task_friends") +"</url>" );
Console.echo("configure_special_mission #5");
	string s_prize   = Loader.me.special_prize_str();
Console.echo("configure_special_mission #6");
	string mb_str    = string.Format( HUD.me.get_string("mb_special_mission_kong"), s_friends, s_prize );
Console.echo("configure_special_mission #7");
	if( Loader.me.special_mission_done ){
Console.echo("configure_special_mission #8");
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
	// There is a single task, so the result is "0/1" or "1/1".
	return cnt.ToString()+"/1";
}
public override void configure_sign_up() {
	// The one button has index 0; handle_sign_up_btn ignores which button was pressed and always
	// opens the sign-in box.
	HUD.me.message_box( "Please Sing In", "In order to play 'Gun Disassembly' you have to sign in to Kongregate", new string[]{">> Sign In <<"}, 0, -1 );
}
public override void handle_sign_up_btn( int btn ){
	Console.echo("handle_sign_up_btn("+btn+")");
	ShowSignIn();
}
public override void add_friend( ){
	// Fullscreen is turned off first because the invitation box is opened by the page script.
	Console.me.set_fullscreen( false );
	CallAPIFunction("inviteAll()");
}
public override void request_friend( string id ){
	Console.me.set_fullscreen( false );
	// inviteUser is defined in init's script; it filters the invitation box to the given user, and
	// the id is passed as an argument rather than spliced into script text.
	Application.ExternalCall("inviteUser", id );
}
public override void init( string params_str ){
	// Expects "userId|username|token"; with fewer than three parts, ps[2] throws
	// IndexOutOfRangeException. The page's login handler sends exactly this format.
	string[] ps = params_str.Split('|');
	this.userId = ps[0];
	this.username = ps[1];
	this.auth = ps[2];
	Console.echo("  userId = "+this.userId);
	Console.echo("  username = "+this.username);
	// Only whether auth is set gets logged, masked as "***".
	Console.echo("  auth = "+( string.IsNullOrEmpty(this.auth) ? string.Empty : "***" ));

	Loader.me.time_to_login = 0f;

	if( is_ready_to_login() ){
		SubmitStat("initialized",1);
	}
	
	if( !js_helpers_defined ){
		js_helpers_defined = true;
		// kongregateObject holds this GameObject's name, which SendUnityMessage and Log use as the
		// SendMessage target, so replies reach this component's methods by name. The script relies
		// on the page providing kongregate and kongregateUnitySupport. onUserItems joins item
		// identifiers with commas for SetUserItems. onPurchaseResult refetches items only on
		// success, so a failed purchase sends nothing back.
		Application.ExternalEval(@"var kongregateObject = '"+gameObject.name+@"';
									function inviteAll		( ){
										kongregate.services.showInvitationBox({
										  content: 'Come try out this awesome game!'
										});
									}
									function inviteUser		( user ){
										kongregate.services.showInvitationBox({
										  content: 'Come try out this awesome game!',
										  filter: user,
										});
									}
                        				function getUserItems	( ){
                                				kongregate.mtx.requestUserItemList(null, onUserItems);
                        				}
                        				function onUserItems	(result){
                                				if( result.success ){
                                        				var items 		= '';
                                        				for( var i=0; i<result.data.length; i++ ){
                                                				items 		+= result.data[i].identifier;
                                                				if( i<result.data.length-1 ) items += ',';
                                        				}
                                        				SendUnityMessage( 'SetUserItems', items );
                                				}
                        				}
                        				function purchaseItem	( item ){
                                				kongregate.mtx.purchaseItems	( [item], onPurchaseResult );
                                				Log					( 'Purchase sent...' );
                        				}
                        				function onPurchaseResult( result ){
                                				if( result.success ){
                                        				Log				( 'Purchase complete...' );
                                        				getUserItems	( );
                                				}
                        				}
                        					// Utility function to send data back to Unity
                        				function SendUnityMessage( functionName, message ){
                                				Log					( 'Calling to: ' + functionName );
                                				var unity 			= kongregateUnitySupport.getUnityObject();
                                				unity.SendMessage	( kongregateObject, functionName, message );
                        				}
                        				function Log			( message ){
                                				var unity 			= kongregateUnitySupport.getUnityObject();
                                				unity.SendMessage	( kongregateObject, 'LogMessage', '[Kongregate] ' + message );
                        				}
										function TestFunc		( ){
											Log					( 'Test Func Here' );
										}
										function onKongregateInPageLogin ( event ){
											Log					( 'onKongregateInPageLogin' );
  											var user_id 		= kongregate.services.getUserId();
  											var username 		= kongregate.services.getUsername();
  											var token 			= kongregate.services.getGameAuthToken();
											Log					( user_id+'|'+username );
											SendUnityMessage	( 'UserSignedIn', user_id+'|'+username+'|'+token );
										}
		
										function ShowSignIn		( ){
											Log					( 'ShowSignIn' );
											if( kongregate.services.isGuest() ){
												kongregate.services.addEventListener( 'login', onKongregateInPageLogin );
												Log				( 'Showing Sign In Box..' );
												kongregate.services.showSignInBox	( );
											}else{
												Log				( 'User is not guest..' );
											}
										}
										");
	}
}
public void ShowSignIn()
{
	// Runs the page's ShowSignIn. For a guest it registers the login listener and opens the
	// sign-in box; for a signed-in user it only logs.
	CallAPIFunction( "ShowSignIn()" );
}
public void SubmitStat( string statistic, int value )
{
	// For example, SubmitStat("initialized", 1) evaluates kongregate.stats.submit('initialized',
	// 1).
	string functionCall = string.Format("kongregate.stats.submit('{0}', {1})", statistic, value);
	CallAPIFunction(functionCall);
}

public void LogMessage( string msg )
{
	// Target of the page's Log helper, which prefixes every message with "[Kongregate] ".
	Console.echo( msg );
}

public void UserSignedIn( string str )
{
	// Running init again replaces the user fields with the signed-in user's; the helper script is
	// not redefined because js_helpers_defined is already set.
	init( str );
	Loader.me.social_network_ready();
}

private void CallAPIFunction( string functionCall )
{
	CallAPIFunction(functionCall, null);
}

private void CallAPIFunction( string functionCall, string callback )
{
	// Without a callback the text is evaluated as is. With one, the value is converted with String
	// and sent to the named method: callback "X" gives var value = f(); SendUnityMessage('X',
	// String(value));.
	if(string.IsNullOrEmpty(callback))
	{
		Application.ExternalEval( functionCall );
		
	}
	else
	{
		functionCall = string.Format("var value = {0}; SendUnityMessage('{1}', String(value));",functionCall, callback);
		Application.ExternalEval( functionCall );
	}
}
//------------------------------------------------------------------------------
public override void purchase( string item ){
	Console.me.set_fullscreen( false );
	// If the store is open, its loader state and modal are closed before WAIT_TRANSACTION is
	// pushed.
	if( Loader.me.get_state() == Loader.LS.STORE ){
		Loader.me.pop_state();
		HUD.me.pop_curr_modal();
	}
	Console.echo("[Kongregate] Attempting purchase of "+item);
	Loader.me.push_state(Loader.LS.WAIT_TRANSACTION);
	// Backslashes are escaped first so the escapes added afterwards are not doubled; quotes and
	// line breaks are escaped so the id fits in a single-quoted JS string, e.g. it's becomes
	// it\'s.
	string safe_item = ( item ?? string.Empty ).Replace("\\","\\\\").Replace("'","\\'").Replace("\r","\\r").Replace("\n","\\n");
	CallAPIFunction("purchaseItem('"+safe_item+"')");
}

// When the inventory is fetched
void SetUserItems( System.Object returnValue ) {
	// returnValue is the comma-joined identifier list from onUserItems. It is only logged; the
	// server is asked to process the purchase using the auth token.
	Console.echo("items returned: "+returnValue.ToString());
	Loader.me.server_query( C.SERVER_QUERY.PROCESS_KONG_PURCHASE, new string[]{"auth"}, new string[]{auth} );
}

} // SN_Kong

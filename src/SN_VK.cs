/*
 * Connects the game to VK through the host page: browser_* page functions are called with
 * Application.ExternalCall, and the page reports back through the client_* methods and
 * client_event. It tracks the granted permissions and which required ones are missing, plus the
 * wall, menu-link, group and friends tasks of a four-part special mission. It also runs a
 * screenshot uploader: captures are queued at the end of a requested frame, and
 * update_screenshot_uploader, which must be called repeatedly, advances screenshot_upload_state.
 * State 0 asks the page for an upload URL, 2 posts the PNG, 4 hands the response to the page to
 * save, and completion removes the screenshot and resets the state to 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

public class SN_VK : SN_iFrame {
public SN_VK() { id = "vk"; me = this; supported_features = 191u; }
public static SN_VK me = null;
//------------------------------------------------------------------------------
public override void init( string param ){
	Console.echo("$client_login() >>>>>>>>>>>>>>>>>");
		// split param string
	Dictionary<string,string> param_map = M.dictionary_from_param(param);
	M.dump_dictionary(param_map);
		// get params
	param_map.TryGetValue("user",out this.userId);
	param_map.TryGetValue("auth",out this.auth);
	Console.echo("client login params saved");

	// set EN / RU default according to social network
	if( HUD.me.cv_lang.get_string() == "default" ){
		Console.echo("default language set to russian");
		HUD.me.set_lang("ru", false, false);
		Loader.me.load_hints();
	}
	Loader.me.time_to_login = 0;
	// With a special prize on offer, the three page checks are requested now; their answers come
	// back through the client_* callbacks.
	if( Loader.me.special_prize != null ){
		Console.echo("client_login - checking special prizes");
		check_task_link(true);
		check_task_wall(true);
		check_task_group(true);
	}
	Application.ExternalCall("browser_get_permissions");
}
//------------------------------------------------------------------------------
public override void open_friend_page( acc_info_t info ){
	this.open_url("http://vk.com/id"+info.vk_id);
}
//------------------------------------------------------------------------------
public void client_event( string param ){
	Console.echo("client_event");
	Dictionary<string,string> param_map = M.dictionary_from_param(param);
	M.dump_dictionary(param_map);
	string e;
	// "event" is required; "params" is optional and stays null when absent.
	if( !param_map.TryGetValue("event",out e) ){
		Console.echo("*** no event specified");
		return;
	}
	string s;
	param_map.TryGetValue("params",out s);

	// Focus removes the blur overlay and enables input. Blur adds the black_50 overlay only when
	// none exists, so repeated blur events do not stack overlays.
	if( e.Equals("onWindowFocus") ){
		Console.echo("enabling app..");
		HUD.me.delete_by_id( C.H.WINDOW_BLUR );
		HUD.me.input_enabled = true;
	}
	else if( e.Equals("onWindowBlur") ){
		Console.echo("disabling app..");
		if( HUD.me.find_elem( C.H.WINDOW_BLUR ) == null ){
			HUD.me.add_rect( C.H.WINDOW_BLUR, 0, 0, Screen.width, Screen.height, C.me.black_50 );
			HUD.me.input_enabled = false;
		}
	}
	else if( e.Equals("onOrderSuccess") ) {
		Loader.me.server_query(C.SERVER_QUERY.GET_VK_ORDER, new string[]{"order_id"}, new string[]{s});
	}
	else if( e.Equals("photo_upload_url") ){
		// Same effect as client_photo_upload_url: it stores the URL and moves the uploader to
		// state 2.
		this.screenshot_upload_url = s;
		screenshot_upload_state = 2;
	}
	else if( e.Equals("onSettingsChanged") ){
		// int.Parse throws on a missing or non-numeric params value.
		this.client_permissions( int.Parse(s) );
	}
	else{
		Console.echo("*** unknown client event: "+e);
	}
}
private int missed_permissions;
private bool permissions_retrieved;
/// <summary>
/// Compared bitwise with the granted mask in client_permissions.
/// </summary>
private int required_permissions = 270343;

public void client_permissions( int permissions ){
	Console.echo("--- client_permissions ( "+permissions.ToString("X")+" ) ---");
	permissions_retrieved = true;

	string perm = string.Empty;
	// VK_permission and VK_permission_names are parallel tables. The trailing ", " is cut only
	// when at least one name was added.
	for(int i=0;i<C.me.VK_permission.Length;i++){
		if( (permissions & C.me.VK_permission[i]) != 0 ){
			perm += C.me.VK_permission_names[i]+", ";
		}
	}
	if( perm != string.Empty ){
		perm = perm.Substring(0,perm.Length-2);
	}
	Console.echo("permissions granted: "+perm);
	
	missed_permissions = 0;
	// Collects each required bit that is not granted; for example, required 0b0111 and granted
	// 0b0101 give missed 0b0010.
	if( (permissions & required_permissions) != required_permissions ){
		Console.echo("NOT ALL PERMISSIONS GRANTED !!");
		for(int i=0; i<32; i++){
			int bit = 1 << i;
			if( (required_permissions & bit) != 0 && (permissions & bit) == 0 ){
				missed_permissions |= bit;
			}
		}
		Console.echo("missed permissions = "+missed_permissions.ToString("X"));
	}

	if( Loader.me.get_state() == Loader.LS.GRID || Loader.me.get_state() == Loader.LS.GRID_MODEL ){
		Loader.me.configure_top_buttons(false);
	}

	this.check_permissions_asked();
}
public override void check_permissions_asked(){
 	// Needs a session, a received permission mask, at least one missing bit and flag 'g' unset.
 	// Setting 'g' before prompting makes later calls skip, and the server is told the permissions
 	// were asked.
 	if( Loader.me.get_session() > 0 && permissions_retrieved && missed_permissions != 0 && !Loader.me.self_acc_info.test_flag('g') ){
		Console.echo(">>>> Asking for Permissions..");
		Loader.me.self_acc_info.set_flag('g');
		Application.ExternalCall("browser_require_permissions", missed_permissions);
		Loader.me.server_query( C.SERVER_QUERY.PERMISSIONS_ASKED, null, null );
	}
}
public override void require_permissions(){
	// Unlike check_permissions_asked, this asks without any condition and sets no flag.
	Application.ExternalCall("browser_require_permissions", missed_permissions);
}
public override bool need_permissions_btn( ){
	return missed_permissions != 0;
}
public void client_friends_refreshed( int silent ){
	Console.echo("client_friends_refreshed("+silent+").. querying server for friends..");
	Loader.me.query_GET_FRIENDS( silent );
}
private void client_wall_post_found( ){
	// Repeated reports are ignored, so is_in_wall only changes from false to true and the top
	// buttons refresh once.
	if( is_in_wall ) return;
	Console.echo("---client_wall_post_found()---");
	is_in_wall = true;
	Loader.me.configure_top_buttons(false);
}
private void client_wall_post( int n ){
	if( is_in_wall ) return;
	Console.echo("---client_wall_post("+n+")---");
	is_in_wall = true;
	Loader.me.configure_top_buttons(false);
}
private void client_in_menu( int n ){
	// n == 1 means true; the top buttons refresh only when the value changes.
	bool inm = (n==1);
	if( is_in_menu == inm ) return;
	Console.echo("---client_in_menu("+n+")---");
	this.is_in_menu = inm;
	Loader.me.configure_top_buttons(false);
}
private void client_group_member( int n ){
	bool ism = (n==1);
	if( is_group_member == ism ) return;
	Console.echo("---client_group_member("+n+")---");
	is_group_member = ism;
	Loader.me.configure_top_buttons(false);
}
private bool is_in_menu, is_in_wall;
private bool is_group_member;
//------------------------------------------------------------------------------
public bool check_task_wall( bool do_update ){
	// The page is asked again only with do_update, and the return is the value cached so far; the
	// answer updates it through a client_* callback.
	if( do_update ){
		Application.ExternalCall("browser_is_in_wall");
	}
	return is_in_wall;
}
//------------------------------------------------------------------------------
public bool check_task_link( bool do_update ){
	if( do_update ){
		Application.ExternalCall("browser_is_in_menu");
	}
	return this.is_in_menu;
}
//------------------------------------------------------------------------------
public bool check_task_group( bool do_update ){
	if( do_update ){
		Application.ExternalCall("browser_is_group_member");
	}
	return this.is_group_member;
}
//------------------------------------------------------------------------------
public bool check_task_friends( bool do_update ){
	int cnt = 0;
	foreach( friend_t ft in Loader.me.self_acc_info.friends ){
		if( ft.score_int >= 0 ) cnt++;
	}
	return (cnt >= 5);
}
//------------------------------------------------------------------------------
public override void configure_special_mission(){
	string s_completed = HUD.me.get_string("task_completed");
	bool task_wall   = check_task_wall(true);
	bool task_link   = check_task_link(true);
	bool task_group  = check_task_group(true);
	bool task_friends= check_task_friends(true);
	// The mission is done only when all four tasks hold.
	Loader.me.special_mission_done = ( task_wall && task_link && task_group && task_friends );
	string s_wall    = ( task_wall    ? s_completed : "<url cmd:task_wall>"   + HUD.me.get_string("task_wall")    +"</url>" );
	string s_link    = ( task_link    ? s_completed : "<url cmd:task_link>"   + HUD.me.get_string("task_link")    +"</url>" );
	string s_group   = ( task_group   ? s_completed : "<url cmd:task_group>"  + HUD.me.get_string("task_group")   +"</url>" );
	string s_friends = ( task_friends ? s_completed : "<url cmd:task_friends>"+ HUD.me.get_string("task_friends") +"</url>" );
	string s_prize   = Loader.me.special_prize_str();
	// The VK template receives the four task strings and then the prize string, as arguments 0 to
	// 4.
	string mb_str    = string.Format( HUD.me.get_string("mb_special_mission_vk"), s_wall, s_link, s_group, s_friends, s_prize );
	if( Loader.me.special_mission_done ){
		HUD.me.message_box("l_special_mission", mb_str, new string[]{"b_take"}, 0, -1 );
	}
	else{
		HUD.me.message_box("l_special_mission", mb_str, new string[]{"b_close"}, -1, -1 );
	}
}
//------------------------------------------------------------------------------
public override string special_mission_progress( bool do_update ){
	int cnt = 0;
	if( check_task_wall(do_update)    ) cnt ++;
	if( check_task_link(do_update)    ) cnt ++;
	if( check_task_group(do_update)   ) cnt ++;
	if( check_task_friends(do_update) ) cnt ++;
	// Counts met tasks out of four; for example, wall and friends met gives "2/4".
	return cnt.ToString()+"/4";
}
//------------------------------------------------------------------------------
public byte screenshot_upload_state;
private List<upload_task_t> upload_queue = new List<upload_task_t>();
public string screenshot_upload_url = string.Empty;
private string screenshot_post_res = string.Empty;
/// <summary>
/// -1 means no capture requested; otherwise it is the frame after which capture starts.
/// </summary>
private int screenshot_frame = -1;
//------------------------------------------------------------------------------
public override void take_screenshot( int frame=0 ){
	// Only records the frame; capture begins in update_screenshot_uploader once Time.frameCount
	// passes it.
	screenshot_frame = frame;
	Console.echo("--- screenshot delayed to frame: "+frame+" ---");
}
private IEnumerator take_screenshot_ie( ){
	// ReadPixels reads the rendered screen, so it waits until the frame is finished.
	yield return new WaitForEndOfFrame();
	int width  = Screen.width;
	int height = Screen.height;
	Texture2D tex = new Texture2D( width, height, TextureFormat.RGB24, false );
	Console.echo("--- reading pixels ---");
	try{
		tex.ReadPixels( new Rect(0,0,width,height), 0, 0 );
	}
	catch{
		Console.echo("*** tex.ReadPixels() failed");
		// On failure nothing is queued.
		yield break;
	}
	tex.Apply();
	upload_queue.Add( new upload_task_t(tex) );
	Console.echo("--- screenshot texture taken ---");
}
//------------------------------------------------------------------------------
public override void update_screenshot_uploader(){
	if( screenshot_frame >= 0 && screenshot_frame < Time.frameCount ){
		Console.echo("--- starting taking screenshot ---");
		StartCoroutine( take_screenshot_ie() );
		// Resetting to -1 makes each request start exactly one capture.
		screenshot_frame = -1;
	}

	// With an empty queue the state machine does not advance.
	if( upload_queue.Count == 0 ) return;
	switch( screenshot_upload_state ){
		case 0:
			Console.echo("--- processing screenshot_upload_state 0 ---");
			Application.ExternalCall("browser_get_photo_upload_url");
			screenshot_upload_state = 1;
		break;
		case 2:
			Console.echo("--- processing screenshot_upload_state 2 ---");
			screenshot_upload_state = 3;
			StartCoroutine( upload_screenshot_ie( upload_queue[0] ) );
		break;
		case 4:
			Console.echo("--- processing screenshot_upload_state 4 ---");
			screenshot_upload_state = 5;
			// Escaped quotes become "$$$$" before bare quotes become "^^^^". Doing bare quotes
			// first would also catch the quote inside \".
			screenshot_post_res = screenshot_post_res.Replace("\\\"","$$$$");
			screenshot_post_res = screenshot_post_res.Replace("\"","^^^^");
			Application.ExternalCall("browser_save_uploaded_photo", screenshot_post_res);
		break;
	}	
}
//------------------------------------------------------------------------------
private void client_photo_upload_url( string param ){
	Console.echo("--- client_photo_upload_url() ---");
	Console.echo(param);
	this.screenshot_upload_url = param;
	this.screenshot_upload_state = 2;
}
//------------------------------------------------------------------------------
private void client_photo_upload_complete( string param ){
	Console.echo("--- client_photo_upload_complete() ---");
	// Drops the uploaded screenshot and resets to state 0, so the next queued capture starts on a
	// later update.
	remove_first_screenshot();

	// Without an active Disasm the taken state goes through Loader; otherwise it goes on Disasm's
	// game state stack.
	if( Disasm.me == null ){
		Loader.me.push_state( Loader.LS.SCREENSHOT_TAKEN );
	}else{
		Disasm.me.push_gamestate();
		Disasm.me.set_gamestate( BasicGame.GAME_STATE.WND_SCREENSHOT_TAKEN );
	}
}
//------------------------------------------------------------------------------
private IEnumerator upload_screenshot_ie( upload_task_t task ){
	// Always uploads upload_queue[0], the same entry that remove_first_screenshot later drops.
	byte[] bytes = task.tex.EncodeToPNG();
	WWWForm form = new WWWForm();
	form.AddBinaryData("file1", bytes);

	Console.echo("$--- uploading screenshot to: "+screenshot_upload_url+" ---");
	Console.echo("--- buffer size: "+bytes.Length+" ---");
	WWW www = new WWW(screenshot_upload_url, form);
	yield return www;

	// On error the screenshot is dropped and the state returns to 0, so the queue keeps moving.
	if( www.error != null ){
		Console.echo("$--- screenshot upload error: "+www.error+" ---");
		remove_first_screenshot();
		yield break;
	}

	this.screenshot_post_res = www.text;
	Console.echo("$--- screenshot upload result: "+screenshot_post_res+" ---");
	// State 4 lets the next update pass the response to the page.
	screenshot_upload_state = 4;
}
//------------------------------------------------------------------------------
private void remove_first_screenshot(){
	// Expects a non-empty queue; the texture is destroyed as the entry leaves the queue.
	upload_task_t task = upload_queue[0];
	upload_queue.RemoveAt(0);
	UnityEngine.Object.Destroy(task.tex);
	screenshot_upload_state = 0;
}
//------------------------------------------------------------------------------
public override void screenshot_msg_box( ){
	string key = "mb_screenshot";
	// The key gains the active network's id, e.g. "mb_screenshot_vk", and stays "mb_screenshot"
	// when no network is set.
	if( SocialNetwork.sn != null ){
		key += "_"+SocialNetwork.sn.id;
	}
	HUD.me.message_box("l_screenshot", key, new string[]{"b_ok"}, 0, -1 );
}
//------------------------------------------------------------------------------
private class upload_task_t{
public Texture2D tex;
public upload_task_t( Texture2D _tex ){
	this.tex = _tex;
}
} // upload_task_t
} // SN_VK

/*
 * Sends each social-network action to the browser page as a call to a JavaScript function of the
 * same name through Application.ExternalCall, passing the method's argument where there is one.
 * The page does the actual work. Only refresh_friends and purchase also write a line to Console
 * before the call.
 */
using UnityEngine;

public class SN_iFrame : SocialNetwork
{
	public SN_iFrame(){}

	public override void refresh_friends(int silent) 
	{
		Console.echo("executing browser_refresh_friends(" + silent + ")..");
		Application.ExternalCall("browser_refresh_friends", silent);
	}
	
	public override void post_about_game(){
		Application.ExternalCall("browser_post_about_game");
	}
	
	public override void add_to_menu(){
		Application.ExternalCall("browser_add_to_menu");
	}
	
	public override void purchase(string id) {
		Console.echo("executing external call for purchase " + id.ToString());
		Application.ExternalCall("browser_purchase", id.ToString());
	}

	/// <summary>
	/// The info_t argument is not passed on; only the string reaches browser_model_unlocked.
	/// </summary>
	public override void model_unlocked(info_t info, string s) {
		Application.ExternalCall("browser_model_unlocked", s);
	}

	public override void open_url(string url) {
		Application.ExternalCall("browser_open_url", url);
	}

	public override void post(string msg) {
		Application.ExternalCall("browser_post", msg);
	}

	public override void add_friend() {
		Application.ExternalCall("browser_add_friend");
	}

	public override void request_friend(string id) {
		Application.ExternalCall("browser_request_friend", id);
	}
}

/*
 * Base class for a platform's social features. Every hook is virtual, with a default that does
 * nothing or returns a fixed value, except open_url, which opens the link through
 * Application.OpenURL. Subclasses override only what their platform offers. The constructor stores
 * the newest instance in the static sn, and Unity's per-frame Update drives
 * update_screenshot_uploader.
 */
using UnityEngine;

public class SocialNetwork : MonoBehaviour {

    public static SocialNetwork sn = null;
    
	public uint supported_features = 0;
	public string id = "";
	public string userId = "0";
	public string username = "Guest";
	public string auth = "";
		
	public SocialNetwork() 
	{
		// Each construction overwrites sn, so when several instances exist the last one built is
		// the one reached through sn.
		sn = this;
	}

	void Update()
	{
		update_screenshot_uploader();
	}
	
	public bool feature_supported(uint f)
	{
		// All bits of f must be set. With supported_features 0b0110, f 0b0010 gives true and f
		// 0b0011 gives false; f 0 always gives true.
		return (supported_features & f) == f;
	}

	public virtual void init(string params_str) {}
    public virtual bool is_ready_to_login() { return true; }
	public virtual void configure_sign_up() {}
	public virtual void handle_sign_up_btn(int btn) {}
	public virtual void add_friend() {}
	public virtual void require_permissions(){}
	public virtual void check_permissions_asked(){}
	public virtual bool need_permissions_btn() { return false; }
	public virtual void configure_special_mission(){}
	public virtual string special_mission_progress(bool do_update) { return ""; }
	public virtual void take_screenshot(int frame=0){}
	public virtual void update_screenshot_uploader(){}
	public virtual void screenshot_msg_box() {}
	public virtual void refresh_friends(int silent){}
	public virtual void post_about_game(){ }
	public virtual void add_to_menu(){}
	public virtual void purchase(string item) {}
	public virtual void model_unlocked(info_t info, string s) {}
	public virtual void open_url(string url) { Application.OpenURL(url); }
	public virtual void post(string msg) {}
	public virtual void open_friend_page(acc_info_t info) {}
	public virtual void request_friend(string id) {}
	public virtual void handle_server_query(server_param_t p) {}
}

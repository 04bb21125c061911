/*
 * Base class of no-op hooks for windows, HUD buttons, console commands and notifications; each
 * default does nothing or returns 0, null or false, so a subclass overrides only what it handles.
 */
using UnityEngine;


public class Notifier
{
	public virtual void show_wnd( bool is_resizing ) {}
	public virtual void handle_hud_btn( C.H id, BTN_EVENT ev, bool is_pick = false ) {}
	public virtual void handle_con_cmd( C.CC id, string[] ll ) {}
	public virtual int notify( NOTIFY_MESSAGE notify_message, C.CODE notify_code = C.CODE.UNDEFINED,
		owner_t owner = null, int param = 0, notify_param_t nparam = null ) { return 0; }
	
	public virtual void begin_hud() {}
	public virtual void end_hud() {}
	public virtual hud_renderer_t get_hud_renderer( C.H id ) { return null; }

	public virtual bool is_slowed_down() { return false; }
	public virtual bool can_toggle_fullscreen() { return false; }
};

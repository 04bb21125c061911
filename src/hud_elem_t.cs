/*
 * Holds one HUD element: its type, id, rectangle, label, colors, visibility and the renderer and
 * handler used to draw it and react to input. The constructor resolves the id, prepares the label
 * and a size measured from it, loads an optional texture, chooses a renderer and adds the input
 * flags that buttons and check boxes need. Each color getter prefers its cvar over the fixed
 * color, so cvars change colors at run time. An element is visible only while its own flag is set
 * and hidden_level is zero.
 */
using UnityEngine;

public class hud_elem_t {

// flags bits, the HUDF_* flags
public static class FLAGS {
	public const uint TOOLTIPPED = HUD.HUDF_ACT_AS_BUTTON;	// clickable: handle_press/handle_hud_btn
	public const uint DISABLED = C.BTN_STYLE_LOADER;		// loader button style (not HUDF_DISABLED)
	public const uint TEXT_BORDERS = HUD.HUDF_SHADOW;
	public const uint CENTER_VERT = HUD.HUDF_MIDDLE;
	public const uint TEXT_RIGHT_ALIGNED = HUD.HUDF_RIGHT;
	public const uint BLINK = (1U<<31);						// no HUDF_* flag uses it; read by no code
}

// user_flags bits
public static class U_FLAGS {
	public const uint BOILER = E_USER_FLAGS.BLINK;
	public const uint BLINK_THROB = E_USER_FLAGS.BOUNCING;
	public const uint BLUR_RED = 0x8;						// own bit: must differ from BOILER and DISABLED
}

public HUD_ELEM type;
public C.H id;
public C.H parent_id = C.H.INVALID_ID;
public uint flags;

public uint owner;
public uint elem_group;
public float scale = 1;
public int line_width = 1;

public uint user_flags;
public object user_cargo;

public Rect r;
public Rect texcoords;

public string label;
public string url;

public Color f_color;
// colors for HUD_ELEM.BUTTON:
public Color f_color_hover;
public Color f_color_press;

public cvar_t cv_color = null;			// optional cvar for color
// colors for HUD_ELEM.BUTTON:
public cvar_t cv_color_hover= null;
public cvar_t cv_color_press = null;

public int hidden_level = 0;

bool visible = true;			// set by user code

public ivy_anim_t anim_color;
public ivy_anim_t anim_pos;
public ivy_anim_t anim_scale;

public gradient_t gradient;
public bool check = false;				// flag used by HUD_ELEM.CHECK_BOX
public Texture texture;

public hud_handler_t handler;

public int repeat_btn_state = -1;  // used to track down and up states of repeative buttons 

public hud_img_array_t img_arr;
public int img_ind = -1;
public int max_chars = -1;

public Notifier notifier;
public hud_renderer_t hud_renderer;

public hud_elem_t(HUD_ELEM _type, C.H _id, int x, int y, int w, int h, string _label, uint _flags, uint _owner) {

	type = _type;
	// AUTO_ID takes the next value of HUD.me.auto_id, incremented before use: a counter at 5 gives
	// this element id 6.
	id = (_id != C.H.AUTO_ID) ? _id : (C.H)(HUD.me.auto_id += 1);
	owner = _owner;
	f_color = Color.white;
	flags = _flags;

	// Image types keep the raw label, which may name a resource. Every other type gets its label
	// from HUD.me.get_string.
	if(this.type != HUD_ELEM.IMAGE && this.type != HUD_ELEM.IMAGE2) {
		label = HUD.me.get_string(_label);
		// A negative width or height means measure the label with query_style(), which reads the
		// caller's flags only, because the BUTTON and CHECK_BOX flags are added further down. A
		// check box also adds the width of "W" for its box: a label 60 wide and "W" 12 wide give w
		// = 72.
		if(w < 0 || h < 0) {
			GUIStyle style = query_style();
			Vector2 size = style.CalcSize(new GUIContent(label));
			if(w < 0) {
				w = (int)size.x;
				if(type == HUD_ELEM.CHECK_BOX) {
					w += (int)style.CalcSize(new GUIContent("W")).x;
				}
			}
			if(h < 0)
				h = (int)size.y;
		}
	} else {
		label = _label;
	}

	r = new Rect(x, y, w, h);

	// Load cached textures
	if((flags & HUD.HUDF_TEXTURE) != 0) {
		// The path is built from the label, so for non-image types it is the label returned by
		// get_string. The "as" cast leaves texture null if the load does not yield a Texture.
		texture = Resources.Load("objects/common/" + label, typeof(Texture)) as Texture;	
	}

	notifier = HUD.me.notifier;

	// Renderers are looked up only for explicit ids. Auto ids, or ids the notifier has no renderer
	// for, use HUD.me.default_hud_renderer.
	hud_renderer = _id != C.H.AUTO_ID ? notifier.get_hud_renderer(_id) : null;
	if(hud_renderer == null)
		hud_renderer = HUD.me.default_hud_renderer;	
	if(notifier == null)
		Debug.LogError("*** zero notifier in hud elem");

	if(type == HUD_ELEM.CHECK_BOX) {
		flags |= HUD.HUDF_ACT_AS_BUTTON | HUD.HUDF_TOUCH_CAPTURE;
	}

	if(this.type == HUD_ELEM.BUTTON) {
		// Buttons also get centered text and their own hud_btn_handler_t, which is linked back to
		// this element.
		flags |= HUD.HUDF_ACT_AS_BUTTON | HUD.HUDF_TOUCH_CAPTURE | HUD.HUDF_CENTER | HUD.HUDF_MIDDLE;
		handler = new hud_btn_handler_t();
		handler.el = this;
	}
}

public Color get_color() { return cv_color != null ? cv_color.get_color() : f_color; }
public Color get_color_hover() { return cv_color_hover != null ? cv_color_hover.get_color() : f_color_hover; }	// button
public Color get_color_press() { return cv_color_press != null ? cv_color_press.get_color() : f_color_press; }	// button

/// <summary>
/// Either a false visible flag or any non-zero hidden_level hides the element.
/// is_visible_ignore_hidden_level checks only the flag.
/// </summary>
public bool is_visible() { return visible && 0 == hidden_level; }
public bool is_visible_ignore_hidden_level() { return visible; }
public void set_visible(bool v) { visible = v; }

public string ctrl_id() { return "el_" + id.ToString(); }
public GUIStyle query_style() {
	return HUD.me.query_style(flags, get_color());
}

/// <summary>
/// Custom elements and lists count as interactive even without HUDF_TOUCH_CAPTURE. Buttons and
/// check boxes also have that flag from the constructor.
/// </summary>
public virtual bool is_interactive() {
	return 
		type == HUD_ELEM.BUTTON ||
		type == HUD_ELEM.CHECK_BOX ||
		type == HUD_ELEM.CUSTOM_ELEM ||
		type == HUD_ELEM.CUSTOM_LIST || 
		0 != (flags & HUD.HUDF_TOUCH_CAPTURE);
}
}

/*
** HUD button renderers
*/

using UnityEngine;

/// <summary>
/// Base renderer whose render_button draws nothing. An element's renderer is chosen in the
/// hud_elem_t constructor, and subclasses override render_button to draw it for a given state.
/// </summary>
public class hud_renderer_t {

public hud_renderer_t() {  }

public virtual void render_button(HUD.BTN_STATE state, hud_elem_t el) { }

}

// default
public class default_hud_renderer_t : hud_renderer_t {

public default_hud_renderer_t() : base() {
}

public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
	GUI.color = Color.white;
	// Only BUTTON and CHECK_BOX are drawn here; the other element types draw nothing.
	switch(el.type) {
	case HUD_ELEM.BUTTON:
		// A pressed button inverts to a black background with white text. Both colors are
		// multiplied by the element color, so that color tints and fades the whole button.
		Color bgc = state == HUD.BTN_STATE.PRESSED ? Color.black : Color.white;
		Color ftc = state == HUD.BTN_STATE.PRESSED ? Color.white : Color.black;
		HUD.me.draw_rect(el.r, bgc * el.get_color());
		GUI.Label(el.r, el.label, HUD.me.query_style(el.flags, ftc * el.get_color()));
		break;
	case HUD_ELEM.CHECK_BOX:
		// The box is a fixed 13-pixel square at the top-left of el.r. The label is drawn 3 pixels
		// to its right, at x + 16.
		int cbs = 13; // check box size
		Rect cbr = new Rect(el.r.x, el.r.y, cbs, cbs); // check box rect
		Color col = el.get_color();
		// In the NORMAL state the frame and fill are dimmed: alpha 1.0 becomes 0.75.
		if(state == HUD.BTN_STATE.NORMAL)
			col.a *= 0.75f;
		HUD.me.draw_frame(cbr, 1, col);
		bool checked_pressed = el.check;
		// While this element is held and the pointer is still inside r, the box previews the
		// toggled state.
		if(HUD.me.pressed_el == el && el.r.Contains(M.mouse_pos()))
			checked_pressed = !checked_pressed;
		M.rect_extend(ref cbr, -6);
		if(checked_pressed) {
			HUD.me.draw_rect(cbr, col);
		} else if(HUD.me.pressed_el == el) {			
			col = el.get_color();
			col.a *= 0.5f;
			HUD.me.draw_rect(cbr, col);			
		}
		HUD.me.draw_string(el.r.x+cbs+3, el.r.y, el.label, el.get_color(), el.flags);
		break;
	}
}

}

// button with arbitrary sprites for its states;
// if the highlighted, pressed or disabled image is negative, the normal one is used
public class arrbtn_hud_renderer_t : hud_renderer_t {
public hud_img_array_t arr;
public int img1, img2, img3, img4;
public float scale;

public arrbtn_hud_renderer_t(hud_img_array_t _arr, int _i1, int _i2, int _i3, int _i4, float s) {
	arr = _arr;
	img1 = _i1; img2 = _i2; img3 = _i3; img4 = _i4;
	scale = s;
}

/// <summary>
/// States other than the three listed use img1. Any negative index also falls back to img1, so img3
/// = -1 draws img1 while pressed.
/// </summary>
public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
	int img = img1;
	switch(state) {
	case HUD.BTN_STATE.HIGHLIGHTED: img = img2; break;
	case HUD.BTN_STATE.PRESSED: img = img3; break;
	case HUD.BTN_STATE.DISABLED: img = img4; break;
	}
	if(img < 0) img = img1;
	arr.draw(el.r.x, el.r.y, img, scale);
}

}

public class mb_base_hud_renderer_t : hud_renderer_t {

public gradient_t[] gr;

public mb_base_hud_renderer_t() : base() {
}

public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
	// The state's integer value indexes gr. Subclasses fill three gradients (normal, highlighted,
	// pressed), so only states with values 0 to 2 have an entry.
	int istate = (int)state;
	// cs keeps only the element's alpha, so the shadow, text and frame fade with the element
	// without being tinted.
	Color cs = new Color(1, 1, 1, el.get_color().a);  // color that shows state
	HUD.me.draw_rect(el.r.x + 3, el.r.y + 3, el.r.width, el.r.height, C.me.black_40 * cs);
	gr[istate].draw_vertical(el.r, el.get_color());
	Color tc = HUD.me.cv_mb_text_color.get_color() * cs;
	
	// A '|' splits the label into two centered lines, each half the height: a bold upper line
	// aligned to the bottom and a plain lower line. For height 40 these are y..y+20 and
	// y+22..y+42. Only the first two parts are drawn.
	if(-1 == el.label.IndexOf('|')) {
		HUD.me.draw_string(el.r, el.label, tc, el.flags | HUD.HUDF_SHADOW, false);
	} else {
		string[] ss = el.label.Split('|');
		Rect rr = el.r;
		rr.height /= 2;
		HUD.me.draw_string(rr, ss[0], tc, HUD.HUDF_SHADOW | HUD.HUDF_BOLD | HUD.HUDF_BOTTOM | HUD.HUDF_CENTER, false);
		rr.y += rr.height + 2;
		HUD.me.draw_string(rr, ss[1], tc, HUD.HUDF_SHADOW | HUD.HUDF_CENTER, false);
	}

	HUD.me.draw_frame(el.r, 1, HUD.me.cv_frame_color.get_color() * cs);
}
}

public class mb_gray_hud_renderer_t : mb_base_hud_renderer_t {
public mb_gray_hud_renderer_t() : base() {
	// Normal state uses HUD.me.blue_colors; the other two states use cvars given by name with a
	// four-number default.
	gr = new gradient_t[3];
	// normal
	gr[0] = new gradient_t(
		HUD.me.blue_colors[2],
		HUD.me.blue_colors[3]);
	// highlighted
	gr[1] = new gradient_t(
		Console.cv_color("blue_btn_h1", "255 255 255 255"),
		Console.cv_color("blue_btn_h2", "0 0 0 255"));
	// pressed
	gr[2] = new gradient_t(
		Console.cv_color("blue_btn_p1", "0 0 0 255"),
		Console.cv_color("blue_btn_p2", "0 0 0 255"));
}
}

public class mb_green_hud_renderer_t : mb_base_hud_renderer_t {
public mb_green_hud_renderer_t() : base() {
	gr = new gradient_t[3];
	// normal
	gr[0] = new gradient_t(
		Console.cv_color("green_btn_n1", "128 255 128 128"),
		Console.cv_color("green_btn_n2", "0 0 0 128"));
	// highlighted
	gr[1] = new gradient_t(
		Console.cv_color("green_btn_h1", "128 255 128 255"),
		Console.cv_color("green_btn_h2", "0 0 0 255"));
	// pressed
	gr[2] = new gradient_t(
		Console.cv_color("green_btn_p1", "0 0 0 255"),
		Console.cv_color("green_btn_p2", "0 0 0 255"));
}
}

public class mb_red_hud_renderer_t : mb_base_hud_renderer_t {
public mb_red_hud_renderer_t() : base() {
	gr = new gradient_t[3];
	// normal
	gr[0] = new gradient_t(
		Console.cv_color("red_btn_n1", "255 128 128 128"),
		Console.cv_color("red_btn_n2", "0 0 0 128"));
	// highlighted
	gr[1] = new gradient_t(
		Console.cv_color("red_btn_h1", "255 128 128 255"),
		Console.cv_color("red_btn_h2", "0 0 0 255"));
	// pressed
	gr[2] = new gradient_t(
		Console.cv_color("red_btn_p1", "0 0 0 255"),
		Console.cv_color("red_btn_p2", "0 0 0 255"));
}
}

public class mb_gold_hud_renderer_t : mb_base_hud_renderer_t {
public mb_gold_hud_renderer_t() : base() {
	gr = new gradient_t[3];
	// normal
	gr[0] = new gradient_t(
		Console.cv_color("gold_btn_n1", "255 200 50 128"),
		Console.cv_color("gold_btn_n2", "128 100 25 128"));
	// highlighted
	gr[1] = new gradient_t(
		Console.cv_color("gold_btn_h1", "255 200 50 255"),
		Console.cv_color("gold_btn_h2", "128 100 25 255"));
	// pressed
	gr[2] = new gradient_t(
		Console.cv_color("gold_btn_p1", "0 0 0 255"),
		Console.cv_color("gold_btn_p2", "0 0 0 255"));
}
}

/// <summary>
/// Derives straight from hud_renderer_t, so unlike the mb_* renderers it applies no alpha fading
/// and does not split the label at '|'.
/// </summary>
public class mb_igm_hud_renderer_t : hud_renderer_t {
gradient_t[] gr;
public mb_igm_hud_renderer_t() : base() {
	gr = new gradient_t[3];
	// normal
	gr[0] = new gradient_t(
		Console.cv_color("igm_btn_n1", "255 255 255 64"),
		Console.cv_color("igm_btn_n2", "128 128 128 64"));
	// highlighted
	gr[1] = new gradient_t(
		Console.cv_color("igm_btn_h1", "255 255 255 100"),
		Console.cv_color("igm_btn_h2", "128 128 128 100"));
	// pressed
	gr[2] = new gradient_t(
		Console.cv_color("igm_btn_p1", "255 255 255 140"),
		Console.cv_color("igm_btn_p2", "128 128 128 140"));

}
public override void render_button(HUD.BTN_STATE state, hud_elem_t el) {
	int istate = (int)state;
	// The shadow, text and frame keep fixed colors; only the gradient uses the element color.
	HUD.me.draw_rect(el.r.x + 3, el.r.y + 3, el.r.width, el.r.height, C.me.black_40);
	gr[istate].draw_vertical(el.r, el.get_color());
	HUD.me.draw_string(el.r, el.label, HUD.me.cv_mb_text_color.get_color(), el.flags | HUD.HUDF_SHADOW, false);
	HUD.me.draw_frame(el.r, 1, HUD.me.cv_frame_color.get_color());

}
}

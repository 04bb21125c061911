/*
 * Scatters particles at random across a rect, then update makes them fall under constant
 * acceleration and wrap back to the top. render draws each one as a small clipped bar whose colour
 * depends on its depth. A negative gravity only flips the drawing, so the particles rise instead.
 */
using UnityEngine;

public class boiler_t
{
	Rect rect;
	int num_parts;
	int size;
	float gravity;
	Vector2[] arr;
	bool invert;

	public boiler_t(Rect _rect, int _num_parts, int _size, float _gravity) {
		rect = _rect;
		num_parts = _num_parts;
		size = _size;
		gravity = _gravity;
		invert = gravity < 0;
		if (invert) gravity = -gravity;
		
		arr = new Vector2[num_parts];
		
		init();
	}
	
	void init() {
		for (int i = 0; i < num_parts; i++) {
			arr[i].x = M.me.randf(0,rect.width);
			arr[i].y = M.me.randf(0,rect.height);
		}
	}
	
	public void  update(float dt) {
		for (int i = 0; i < num_parts; i++) {
			// Elapsed fall time comes from y = g*t*t/2, so speed depends only on depth. For
			// example, y=50 and g=100 give t=1 and v=100, and the next line adds 100*dt.
			float t = Mathf.Sqrt( 2*arr[i].y / gravity );
			float v = gravity*t;
			v += dt*gravity;
			arr[i].y += v*dt;
			if (arr[i].y > rect.height) {
				arr[i].x = M.me.randf(0,rect.width);
				arr[i].y -= rect.height;
			}
		}
	}
	
	public void  render(gradient_t gradient) {
		foreach(Vector2 v in arr) {
			float real_y = v.y;
			if (invert) real_y = rect.height - real_y;
			float x1 = v.x;
			float y1 = real_y;
			float x2 = x1 + size;
			float y2 = y1 + 2*size;
			
			M.CLAMP(ref x1, 0,rect.width);
			M.CLAMP(ref x2, 0,rect.width);
			
			M.CLAMP(ref y1, 0,rect.height);
			M.CLAMP(ref y2, 0,rect.height);
			
			HUD.me.draw_rect(rect.x + x1, rect.y + y1, x2-x1, y2-y1, gradient.get_color(100*v.y/rect.height));
		}
	}
}

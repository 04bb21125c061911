/*
 * Implements an orbit camera and the touch navigation built on it. ivy_camera_t holds a target
 * point (pan), orbit and tilt angles in degrees, and a range. Every setter recomputes the eye and
 * its right and up axes, and setup_view_matrix advances focus animations and applies the result to
 * a Transform. ivy_viewport_t adds a ground grid and inertia: set_speed_* record smoothed speeds
 * that update_navigation decays each frame. ivy_scene_t turns one-finger drags into rotation and
 * two-finger gestures into pan or zoom, and picks objects by casting a fan of rays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------------------
public class ivy_camera_t
{
	public float	orbit;	// horizontal rotation
	public float	tilt;	// forward/backward rotation -- vertical
	public float	range;	// distance from [pan]
	/// <summary>
	/// Unit vector from the eye toward pan, derived from orbit and tilt in update_absolute.
	/// </summary>
	public Vector3	cam_dir;
	public Vector3	pan;
	/// <summary>
	/// After each update_absolute this equals pan minus range times cam_dir.
	/// </summary>
	public Vector3	eye;
	public Vector3	ax_up;
	public Vector3	ax_right;

	/// <summary>
	/// anim_otr packs orbit, tilt and range into the x, y and z of one Vector3, so one animation
	/// drives all three.
	/// </summary>
	public ivy_anim_t	anim_pan;
	public ivy_anim_t	anim_otr; // orbit, tilt, range

	//-------------------------------------------------------------------------
	public ivy_camera_t()
	{
		orbit = 70f;
		tilt = 30f;
		range = 40f;
		cam_dir = new Vector3(0, 0, 0);
		pan = new Vector3(0, 0, 0);
		eye = new Vector3(0, 0, 0);
		ax_up = new Vector3(0, 0, 0);
		ax_right = new Vector3(0, 0, 0);

		anim_pan = new ivy_anim_t(ivy_anim_t.ANIMF_SMOOTH);
		anim_otr = new ivy_anim_t(ivy_anim_t.ANIMF_SMOOTH);

		// Computes eye and axes at once, so the default view of orbit 70, tilt 30 and range 40 is
		// valid before any setter is called.
		update_absolute();		
	}

	//-------------------------------------------------------------------------
	public void set_spherical(float o, float t, float r) { orbit = o; tilt = t; range = r; update_absolute(); }
	public void set_panv(Vector3 v) { pan = v; update_absolute(); }
	public void set_pan(float x, float y, float z) { pan.Set(x, y, z); update_absolute(); }
	public void set_range(float r) { range = r; update_absolute(); }
	public void do_orbit(float angle) { orbit += angle; update_absolute(); }
	public void set_orbit(float o) { orbit = o; update_absolute(); }
	public void set_tilt(float t) { tilt = t; update_absolute(); }
	
	//-------------------------------------------------------------------------
	public void do_tilt(float angle)
	{
		tilt += angle;
		// Tilt stays within plus or minus 89 degrees. At 90 the eye offset would be parallel to
		// world up, and the cross product in update_absolute would collapse to zero.
		M.CLAMP(ref tilt, -89, 89);
		update_absolute();
	}

	//-------------------------------------------------------------------------
	public void do_orbit_and_tilt(Vector2 angles)
	{
		orbit += angles.x;
		// The clamp bounds the wrap loops that follow, which bring orbit into 0..360; for example,
		// -30 becomes 330.
		M.CLAMP(ref orbit, -3600, 3600);
		while (orbit < 0) orbit += 360;
		while (orbit > 360) orbit -= 360;
		tilt += angles.y;
		M.CLAMP(ref tilt, -89, 89);
		update_absolute();
	}

	//-------------------------------------------------------------------------
	public void do_zoom(float factor)
	{
		float r = range * factor;
		// Range never goes below 5. The shortfall instead pushes pan forward along the view
		// direction, so zooming past the limit moves the camera. Example: range 6 and factor 0.5
		// give r = 3, so range becomes 5 and pan advances 2 units away from the eye.
		if (r < 5)
		{
			float d = 5 - r;
			r = 5;
			Vector3 pan_eye = Vector3.Normalize(pan - eye);
			pan += d * pan_eye;
		}

		range = r;
		update_absolute();
	}

	//-------------------------------------------------------------------------
	public void do_pan(float dx, float dy)
	{
		// Moves pan in the camera's screen plane, using the axes from the last update_absolute.
		pan += dx * ax_right;
		pan += dy * ax_up;
		update_absolute();
	}

	//-------------------------------------------------------------------------
	void update_absolute()
	{
        // Spherical to Cartesian. Orbit 0 and tilt 0 give cam_dir (1,0,0), placing the eye at
        // -range on x and looking toward +x. A positive tilt makes cam_dir.y negative, which puts
        // the eye above the target.
        float orbit_rad = M.DEGTORAD * orbit;
        float tilt_rad = M.DEGTORAD * tilt;
        
		cam_dir.x = Mathf.Cos(orbit_rad) * Mathf.Cos(tilt_rad);
		cam_dir.y = Mathf.Sin(-tilt_rad);
		cam_dir.z = Mathf.Sin(-orbit_rad) * Mathf.Cos(tilt_rad);

		eye = -range * cam_dir;

		Vector3 up = new Vector3(0,1,0);
		// The axes are built from the eye offset before pan is added, so they depend only on
		// direction. ax_right stays horizontal and ax_up completes the frame.
		ax_right = Vector3.Normalize( Vector3.Cross(up, eye) );
		ax_up = Vector3.Normalize( Vector3.Cross(eye, ax_right) );

		eye += pan;
	}

	//-------------------------------------------------------------------------
	public bool is_animating()
	{
		return !anim_pan.Ct.finished || !anim_otr.Ct.finished;
	}

	//-------------------------------------------------------------------------
	public void animate_focus(Vector3 center, float _range, float time, float[] af)
	{
		if (time > 0)
		{
			// With a positive time, only values that change are animated: pan when it moves by
			// more than 1e-6, and orbit, tilt and range when an angle pair is given or the range
			// differs.
			if (!M.zero(Vector3.Distance(center, pan), 1e-6f))
				anim_pan.animate_v3(pan, center, time, 0, C.CODE.UNDEFINED);
			if (af != null || !M.zero(range - _range, 1e-6f))
			{
				Vector3 r1 = new Vector3(orbit, tilt, range);
				Vector3 r2 = new Vector3(orbit, tilt, _range);

				if(af != null)
				{
					// r1.x is passed by reference, so the starting orbit may be rewritten too, and
					// af[1] is used directly as the target tilt.
					r2.x = M.closest_degree(af[0], ref r1.x);
					r2.y = af[1];
				}

				anim_otr.animate_v3(r1, r2, time, 0, C.CODE.UNDEFINED);
			}
		}
		else
		{
			// A zero or negative time jumps at once. af, when given, holds orbit and then tilt.
			pan = center; range = _range;

			if (af != null)
			{
				orbit = af[0];
				tilt = af[1];
			}
			
			update_absolute();
		}
	}

	//-------------------------------------------------------------------------
	public void set_absolute(Vector3 _eye, Vector3 _at)
	{
		float _x, _y, _z;

		Vector3 diff = _eye - _at;
		
		pan = _at;
		
		// This is the inverse of update_absolute. Range is the eye-to-target distance, tilt is
		// asin of the normalized vertical offset, and orbit is atan2(z, -x), both converted from
		// radians to degrees. _eye and _at must differ, because diff is divided by its length.
		_z = diff.magnitude;
		diff /= _z;
		_y = 57.2957795f * Mathf.Asin(diff.y);
		_x = 57.2957795f * Mathf.Atan2(diff.z, -diff.x);

		orbit = _x;
		tilt = _y;
		range = _z;
		
		update_absolute();
	}

	//-------------------------------------------------------------------------
	public void set_abs_target(Vector3 _at)
	{
		// Keeps the current eye position and aims at the new target, recomputing orbit, tilt and
		// range from them.
		set_absolute(eye, _at);
	}

	//-------------------------------------------------------------------------
	public void setup_view_matrix(Transform transform)
	{
		bool change = false;

		// Animations advance only here, so they progress only while this is called every frame.
		if(!anim_pan.Ct.finished)
		{
			anim_pan.update(M.delta_time(), false);
			pan = anim_pan.get_v3();
			change = true;
		}

		if(!anim_otr.Ct.finished)
		{
			anim_otr.update(M.delta_time(), false);
			Vector3 v = anim_otr.get_v3();
			orbit = v.x;
			tilt = v.y;
			range = v.z;
			change = true;
		}

		if (change)
		{
			update_absolute();

			// The notification is sent only in the frame where the last running animation
			// completes, because in later frames change stays false.
			if (anim_pan.Ct.finished && anim_otr.Ct.finished)
				Disasm.me.notify(NOTIFY_MESSAGE.CAMERA_ANIM_FINISHED, C.CODE.UNDEFINED, null, 0, null);
		}

		transform.position = eye;
		// Aims the transform along cam_dir by looking at a point 100 units ahead, which lies on
		// the line through pan.
		transform.LookAt(eye + 100.0f * cam_dir);
	}
};


//-----------------------------------------------------------------------------
public class ivy_viewport_t : ivy_camera_t
{
	/// <summary>
	/// Bits of vp_flags. The three VP_INERT bits mark which inertial motions update_navigation is
	/// still applying.
	/// </summary>
	public const uint	VP_INERT_ROTATE			= 1;
	public const uint	VP_INERT_ZOOM			= 2;
	public const uint	VP_INERT_PAN			= 4;
	public const uint	VP_SHOW_GRID			= 8;
	public const uint	VP_TOUCHED				= 16;

	Vector2			speed_rotate, speed_pan;
	protected ivy_filter2	rotate_filter, pan_filter;
	float			speed_zoom;	// frame_dt multiplier
	uint			vp_flags;

	public int		grid_num_points, grid_cells;
	public float	grid_size, grid_scale;
	public Color	grid_color;
	public Color	quad_color;
	public Vector3[] grid_points;
	public Vector3[] strip_points;
	
	//-------------------------------------------------------------------------
	public ivy_viewport_t() : base()
	{
		speed_rotate = new Vector2(0,0);
		speed_pan = new Vector2(0,0);
		speed_zoom = 0;
		
		// something like a speed capacitor to eliminate cpu-rounding effects (last average N frames)
		rotate_filter = new ivy_filter2(3);
		pan_filter = new ivy_filter2(3);
	}

	//-------------------------------------------------------------------------
	public void create_grid(int cells, float size, Color color)
	{
		grid_cells = cells;
		grid_size = size;
		grid_color = color;
		quad_color = color;
		// The quad fill uses 35 percent of the line color's alpha; for example, alpha 0.8 becomes
		// 0.28.
		quad_color.a *= 0.35f;
		
		// Each of the cells+1 lines in each of two directions needs two endpoints. Example: 4
		// cells give 20 points, the first 10 for lines along x and the rest, from index vj, for
		// lines along z.
		grid_num_points = (grid_cells+1) * 4;
		grid_points = new Vector3[grid_num_points];
		strip_points = new Vector3[4];

		int vi = 0;
		int vj = (grid_cells+1) * 2;
		float gs = grid_size / grid_cells;
		// gs is the cell width. With an even cell count, t equals t2: 4 cells over size 8 put
		// lines at -4, -2, 0, 2 and 4.
		float t = grid_cells / 2 * gs;
		float t2 = grid_size * 0.5f;
		for (int i=0; i<=grid_cells; i++)
		{
			float q = i * gs - t;
			grid_points[vi++].Set(-t2, 0, q);
			grid_points[vi++].Set(t2, 0, q);
			grid_points[vj++].Set(q, 0, -t2);
			grid_points[vj++].Set(q, 0, t2);
		}

		// The four corners of the grid in order around the square, drawn as one translucent quad
		// under the lines.
		strip_points[0].Set(-t2, 0, -t2);
		strip_points[1].Set(-t2, 0, t2);
		strip_points[2].Set(t2, 0, t2);
		strip_points[3].Set(t2, 0, -t2);
	}

	//-------------------------------------------------------------------------
	public void destroy_grid()
	{
		grid_points = null;
		strip_points = null;
		grid_num_points = 0;
	}

	//-------------------------------------------------------------------------
	public void render_grid()
	{						
		if (grid_num_points == 0) return; 
		// Nothing is drawn while the camera is at or below the ground plane y = 0.
		if (eye.y <= 0) return;

		// The scale matrix is pushed and popped under the same test, which keeps the GL matrix
		// stack balanced.
		if (grid_scale != 1)
		{
			GL.PushMatrix();																	 
			GL.MultMatrix( Matrix4x4.Scale(new Vector3(grid_scale,grid_scale,grid_scale)) );
		}

		GL.Begin(GL.LINES);
		// In the X-ray state the whole Color is halved, so alpha is halved along with the RGB
		// values.
		float df = (Disasm.me.is_state_flag(C.DISASM_STATE_XRAY)) ? 0.5f : 1.0f;
		GL.Color(df * grid_color);
		
		for (int i=0; i<grid_num_points; i++)
		{
			GL.Vertex(grid_points[i]);
		}

		GL.End();


		GL.Begin(GL.QUADS);
		GL.Color(df * quad_color);
		for (int i=0; i<4; i++)
		{
			GL.Vertex(strip_points[i]);
		}
		GL.End();


		if (grid_scale != 1)
		{
			GL.PopMatrix();
		}
	}

	//-------------------------------------------------------------------------
	public void set_speed_rotate(Vector2 s)
	{
		// Each call feeds the smoothing filter and re-arms inertia. During a drag the speed
		// follows the filtered input, and after release it only decays in update_navigation.
		s = rotate_filter.push(s);
		speed_rotate = -s; 
		vp_flags |= VP_INERT_ROTATE;
	}

	//-------------------------------------------------------------------------
	public void set_speed_pan(Vector2 s)
	{
		s = pan_filter.push(s);
		speed_pan = -s; 
		vp_flags |= VP_INERT_PAN;
	}

	//-------------------------------------------------------------------------
	public void set_speed_zoom(float s) { speed_zoom = s; vp_flags |= VP_INERT_ZOOM; }

	//-------------------------------------------------------------------------
	public void update_navigation()
	{
		if ((vp_flags & VP_INERT_ROTATE) != 0)
		{
			do_orbit_and_tilt(speed_rotate);
			// Rotation decays by 7*dt per call; at dt 1/30, about 23 percent is removed each
			// frame. Below 0.001 it stops and the filter is cleared.
			float K = 7 * M.delta_time();
			speed_rotate.x -= speed_rotate.x * K;
			speed_rotate.y -= speed_rotate.y * K;
			if (speed_rotate.magnitude < 0.001)
			{
				vp_flags &= ~VP_INERT_ROTATE;
				rotate_filter.reset();
			}
		}

		if ((vp_flags & VP_INERT_PAN) != 0)
		{
			float f;
			// Pan scales with distance as range/50, clamped to 0.2..1.25 below range 62.5 and to
			// 0.2..5 above it. For example, range 100 gives 2 and range 5 gives 0.2.
			if (range < 62.5)
			{
				f = range/50; M.CLAMP(ref f, 0.2f, 1.25f);
			}
			else
			{
				f = range/50; M.CLAMP(ref f, 0.2f, 5f);
			}
			do_pan(f*speed_pan.x, f*speed_pan.y);
			// Pan decays by a fixed 20 percent per call, whatever the frame time, until its
			// magnitude falls below 0.01.
			speed_pan.x *= 0.8f;
			speed_pan.y *= 0.8f;
			if (speed_pan.magnitude < 0.01)
			{
				vp_flags &= ~VP_INERT_PAN;
				pan_filter.reset();
			}
		}
		
		if ((vp_flags & VP_INERT_ZOOM) != 0)
		{
			// Only three quarters of the excess is applied, so a speed of 1.2 scales range by
			// 1.15. Speed then moves 20 percent of the way back to 1 each call, and inertia ends
			// within 1e-5 of 1.
			do_zoom(1 + (speed_zoom-1)*0.75f);
			speed_zoom = M.LERP(speed_zoom, 1, 0.2f);
			if (M.equal(speed_zoom, 1, 1e-5f)) vp_flags &= ~VP_INERT_ZOOM;
		}
	}
};


//-----------------------------------------------------------------------------
public class ivy_scene_t : ivy_viewport_t
{
	/// <summary>
	/// Bits of scene_flags. ROTATE is orbit plus tilt, GESTURES is pan plus zoom, and FULL enables
	/// all four.
	/// </summary>
	public const uint	SCENE_CTRL_ORBIT		= 1;
	public const uint	SCENE_CTRL_TILT			= 2;
	public const uint	SCENE_CTRL_PAN			= 4;
	public const uint	SCENE_CTRL_ZOOM			= 8;

	public const uint	SCENE_CTRL_ROTATE		= 3;
	public const uint	SCENE_CTRL_GESTURES		= 12;
	public const uint	SCENE_CTRL_FULL			= 15;

	/// <summary>
	/// Starting at -999 leaves the 0.5 windows that are compared against these times already open.
	/// </summary>
	private float untouch_time, gesture_time;
	private int num_touches;

	/// <summary>
	/// gesture2 is the last accepted two-finger gesture type. gestures_mask collects the bits
	/// returned by touches_moved during one touch sequence.
	/// </summary>
	private uint gesture2;
	private Vector2[] touches, start_touches;
	private uint scene_flags;
	private uint gestures_mask;

	private List<pick_result_t> pick_results = new List<pick_result_t>();

	/// <summary>
	/// Per-axis gains applied to drag rotation and to two-finger scroll.
	/// </summary>
	private Vector2 touch_rotate_coeffs = new Vector2(0.75f, 0.75f);
	private Vector2 touch_scroll_coeffs = new Vector2(1.0f, 1.0f);

	//-------------------------------------------------------------------------
	public ivy_scene_t() : base()
	{
		untouch_time = gesture_time = -999;
		num_touches = 0;
		gesture2 = M.GESTURE2_UNKNOWN;
		touches = new Vector2[8];
		start_touches = new Vector2[8];
		scene_flags = SCENE_CTRL_FULL;
		gestures_mask = 0;
	}

	//-------------------------------------------------------------------------
	public uint get_flags() { return scene_flags; }
	/// <summary>
	/// Replaces only the four control bits and keeps any other bits of scene_flags.
	/// </summary>
	public void enable_controls(uint f)	{ scene_flags &= ~SCENE_CTRL_FULL; scene_flags |= f; }
	public void set_scene_flag(uint f, bool b) { M.SET_FLAG(ref scene_flags, f, b); }
	public int get_num_touches() { return num_touches; }

	//-------------------------------------------------------------------------
	public void touches_began(int num, Vector2[] v, int flags)
	{
		// Both arrays hold 8 entries, so more than 8 touches would make Array.Copy throw.
		Array.Copy(v, touches, num);
		Array.Copy(v, start_touches, num);
		
		num_touches = num;
		untouch_time = gesture_time = -999;
		// A fresh single-finger touch clears the mask, including any M.GESTURE_HUD bit that locks
		// touches_moved.
		if (num == 1)
			gestures_mask = 0;
	}

	float _start_time = -999;
	float _last_time = -999;
	//-------------------------------------------------------------------------
	public uint touches_moved(int num, Vector2[] v, int flags)
	{
		uint touched = 0;

		// gestures locked
		if ((gestures_mask & M.GESTURE_HUD) != 0)
			return touched;

		// some frames speedup/slowdown smoothing
		float cur_touch_time = M.get_time();
		float last_delta = cur_touch_time - _last_time;
		if (last_delta > 0.5f)
		{
			_start_time = cur_touch_time;
		}
		_last_time = cur_touch_time;

		float time_factor = (cur_touch_time - _start_time) / 0.5f;
		M.CLAMP_HI(ref time_factor, 1.0f);
		float lock_factor = 1.0f;

		switch (num)
		{
		case 1:	// rotate

			if ((scene_flags & SCENE_CTRL_ROTATE) == 0)
				break;

			//-----------------
			if (M.get_time() - untouch_time > 0.5f)
			{
				// Rotation is ignored until 0.5 has passed since touches last ended. spd is the
				// finger's movement since the previous call.
				Vector2 spd = v[0] - touches[0];

				if ((scene_flags & SCENE_CTRL_ORBIT) == 0)	spd.x = 0;
				if ((scene_flags & SCENE_CTRL_TILT) == 0)	spd.y = 0;

				if (spd.x == 0 && spd.y == 0)
					break;

				// Frame time is compared with 1/30 under a square root: K is 1 at 30 fps and about
				// 0.71 at 60 fps.
				float K = Mathf.Sqrt(M.delta_time() / 0.033333335f);
				spd *= 0.5f * lock_factor * K;

				// The negative gains here and the negation in set_speed_rotate cancel out. The
				// applied speed is 0.375 times the screen delta at 30 fps, before filtering.
				spd.x *= -touch_rotate_coeffs.x;
				spd.y *= -touch_rotate_coeffs.y;
				set_speed_rotate(spd);
				// The return codes 2, 4 and 8 mark slide, pan and zoom. They are also ORed into
				// gestures_mask below.
				touched = 2;	// slide
			}
			break;

		case 2:

			if ((scene_flags & SCENE_CTRL_GESTURES) == 0)
				break;

			//--------------------------
			//	PINCH OR PAN OR WHATEVER GESTURE USING FINGERS PROXY
			//--------------------------
			{
				Vector2 spd = new Vector2(0, 0);
				// Classifies the motion from the previous positions in touches to v, and fills
				// spd.
				uint type = M.gesture2_type(touches, v, ref spd);
				
				// A too-small gesture drops the whole move, and the touches are not stored as the
				// previous positions.
				if (type == M.GESTURE2_TOOSMALL)
					return touched;

				switch (type)
				{
				case M.GESTURE2_ROTATE:
					// ignore pan on finger up direction
					break;
				case M.GESTURE2_SCROLL:		// pan
					if ((scene_flags & SCENE_CTRL_PAN) == 0)
						break;

					// A scroll that follows a different gesture is refused within 0.5 of the last
					// accepted gesture.
					if (type != gesture2)
						if (M.get_time() - gesture_time < 0.5f)
							break;

					gesture_time = M.get_time();
					gesture2 = type;

					{
						// Pan scales linearly with frame time: at 60 fps K is 0.5, so spd becomes
						// 0.05 times the gesture vector.
						float K = M.delta_time() / 0.033333335f;
						spd *= 0.1f * lock_factor * K;
						spd.x *= touch_scroll_coeffs.x;
						spd.y *= touch_scroll_coeffs.y;
						set_speed_pan(spd);
						touched = 4;
					}
					break;
				case M.GESTURE2_ZOOM:		// pinch
				case M.GESTURE2_SPRING0:
				case M.GESTURE2_SPRING1:
					if ((scene_flags & SCENE_CTRL_ZOOM) == 0)
						break;

					// SPRING0 and SPRING1 are handled as a zoom, and gesture2 records ZOOM for
					// them.
					type = M.GESTURE2_ZOOM;
					gesture2 = type;
					gesture_time = M.get_time();

					if (type != gesture2)
						if (M.get_time() - gesture_time < 0.5)
							break;

					// Example: spd.x of 1.1 gives a zoom speed of 0.9. update_navigation then
					// scales range by 0.925, moving the camera closer.
					set_speed_zoom(1 - (spd.x-1) * lock_factor);
					touched = 8;
					break;
				}
			}

			break;
		}
		
		gestures_mask |= touched;

		// The current positions become the reference for the next move's deltas.
		num_touches = num;
		Array.Copy(v, touches, num);

		return touched;
	}

	//-------------------------------------------------------------------------
	public void touches_ended(int num, Vector2[] v, int flags)
	{
		// finished panning or rotating
		rotate_filter.reset();
		pan_filter.reset();

		// A single-finger touch that ends within 10 units of where it began clears the gesture
		// mask.
		if (num_touches == 1 && gestures_mask != 0)
		{
			float moved = Vector2.Distance(touches[0],start_touches[0]);
			if (moved < 10)
				gestures_mask = 0;
		}

		num_touches = 0;
		Array.Copy(v, touches, num);
		// Starts the 0.5 window during which single-finger rotation is ignored.
		untouch_time = M.get_time();
	}

	//-------------------------------------------------------------------------
	public void touches_cancelled(int num, Vector2[] v, int flags)
	{
		// drag exited the screen
		num_touches = 0;
		// Unlike touches_ended, this leaves the smoothing filters and the gesture mask as they
		// are.
		Array.Copy(v, touches, num);
		untouch_time = M.get_time();
	}

	//-------------------------------------------------------------------------
	private pick_result_t find_mesh_in_multicast_results(GameObject obj)
	{
		foreach(pick_result_t r in pick_results)
		{
			// possibly invisible object not included but still can be seen:
			if (r.obj == obj || r.overrided_obj == obj)	
				return r;
		}
		return null;
	}

	//-------------------------------------------------------------------------
	// Casts a ray through the screen point (x, y) and num_rays more on a circle of radius pixels
	// around it; each object hit is listed once, with the ray nearest to the point, and the list is
	// sorted by proc. Returns the best object (as overridden by proc), its hit distance and the
	// screen point of its ray, or null when no ray hits.
	public GameObject pick_mesh_multicast(float x, float y, out float dist, out Vector2 point, int num_rays, float radius, IMultiCast proc)
	{
		pick_results.Clear();
		dist = 0;
		point = new Vector2(x, y);

		// Index -1 casts the center ray with no offset. Indices 0..num_rays-1 are spread evenly on
		// the circle; for example, 4 rays at radius 10 use offsets (10,0), (0,10), (-10,0) and
		// (0,-10).
		for (int i = -1; i < num_rays; i++)
		{
			float dx = 0, dy = 0;
			if (i >= 0)
			{
				float a = 2 * Mathf.PI * i / num_rays;
				dx = radius * Mathf.Cos(a);
				dy = radius * Mathf.Sin(a);
			}

			Ray ray = Camera.main.ScreenPointToRay(new Vector3(x + dx, y + dy, 0));
			RaycastHit hit;
			// Layer mask 1 limits hits to Unity's Default layer.
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity, 1))
				continue;

			GameObject obj = hit.collider.gameObject;
			if (SuperMesh.is_ignored_for_collisions(obj))
				continue;

			GameObject ov = proc.override_obj(obj);
			// Duplicates are judged by the overridden object. When two hits map to the same
			// object, only the first ray is kept: the center ray, or else the earliest on the
			// circle.
			if (find_mesh_in_multicast_results(ov) != null)
				continue;

			// delta is the ray's offset from the pick point, 0 for the center ray and radius for
			// the others.
			pick_results.Add(new pick_result_t(hit, obj, ov, hit.distance, dx, dy, Mathf.Sqrt(dx*dx + dy*dy), proc.accept_obj(ov)));
		}

		if (pick_results.Count == 0)
			return null;

		// proc decides first, and ties go to the ray nearer the pick point.
		pick_results.Sort(new picked_mesh_comparer_t(proc));
		pick_result_t best = pick_results[0];
		// dist is the hit distance along the chosen ray.
		dist = best.p_range;
		point = new Vector2(x + best.dx, y + best.dy);
		return best.overrided_obj;
	}
};

//-----------------------------------------------------------------------------
public class pick_result_t
{
	public RaycastHit hit;
	public GameObject obj;
	public GameObject overrided_obj;
	
	public float p_range;
	
	public float dx, dy;
	public float delta;
	/// <summary>
	/// Holds the value proc.accept_obj returned for the overridden object when the ray was cast.
	/// </summary>
	public bool is_accepted;

	//-------------------------------------------------------------------------
	public pick_result_t(RaycastHit _hit, GameObject _obj, GameObject _overrided_obj, float _p_range, float _dx, float _dy, float _delta, bool _is_accepted)
	{ 
		hit = _hit;
		obj = _obj;
		overrided_obj = _overrided_obj;
		p_range = _p_range;
		dx = _dx; dy = _dy; delta = _delta; 
		is_accepted = _is_accepted;
	}
};

//-----------------------------------------------------------------------------
public class picked_mesh_comparer_t : IComparer<pick_result_t>
{
	public IMultiCast proc;

	public picked_mesh_comparer_t(IMultiCast _proc) { proc = _proc; }
	//-------------------------------------------------------------------------
	public int Compare(pick_result_t a, pick_result_t b)
	{
		int cre = proc.compare_obj(a, b);
		if (cre != 0)
			return cre;

		if (a.delta < b.delta)
			return -1;
		if (a.delta > b.delta)
			return 1;
		// Equal deltas compare as 0, so List.Sort, which is not stable, may order such ties either
		// way.
		return 0;
	}
};

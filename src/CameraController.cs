/*
 * Turns mouse input into the touch-style calls that drive the ivy scene camera, then copies the
 * camera pose to an attached light each frame. Update reads the mouse, maps buttons and modifier
 * keys into mouse_btn and the two-point loc array through make_virt_pos2, and feeds
 * began/moved/ended events and wheel zoom to ivy_scene, but only while Disasm.me exists. Rendering
 * callbacks draw wireframes and the grid with two lazily created static materials. SetScissorRect
 * crops the main camera to a viewport sub-rectangle without changing what the full view shows.
 */
using UnityEngine;


public class CameraController : MonoBehaviour
{
	public Light cameraLight;
	
	Vector3 mouse_pos = new Vector3(0, 0, 0);
	Vector3 mouse_delta = new Vector3(0, 0, 0);
    public ivy_scene_t ivy_scene;
    public float movement_range;
    Vector2[] loc = new Vector2[2];
    public int mouse_btn = -1;
    public Rect scissorRect = new Rect(0, 0, 1, 1);
    static Material mat_line;
    static Material mat_wire;

    /// <summary>
    /// Static handle set in Start; OnPostRender reaches the scene through it.
    /// </summary>
    public static CameraController me = null;

    void Start()
    {
        me = this;
        ivy_scene = new ivy_scene_t();
		create_materials();
        gameObject.AddComponent<AudioSource>();
        audio.volume = 0.25f;
    }

    /// <summary>
    /// Builds the virtual touch points: loc[0] is the mouse, loc[1] is mirrored in y for mouse_btn
    /// 1 or offset by (100, 100) for mouse_btn 2. For mouse_btn 0 or -1, loc[1] keeps its old
    /// value. Holding Alt or Ctrl forces mouse_btn 1.
    /// </summary>
    void make_virt_pos2()
    {
        bool alt_or_ctrl = Input.GetKey(KeyCode.LeftAlt) ||
            Input.GetKey(KeyCode.RightAlt) ||
            Input.GetKey(KeyCode.LeftControl) ||
            Input.GetKey(KeyCode.RightControl);
        if (alt_or_ctrl) mouse_btn = 1;
        loc[0].Set(mouse_pos.x, mouse_pos.y);
        if (mouse_btn == 1) 
			loc[1].Set(mouse_pos.x, -mouse_pos.y);
        if (mouse_btn == 2)
			loc[1].Set(mouse_pos.x + 100, mouse_pos.y + 100);
    }

    void Update()
    {
        ivy_scene.update_navigation();
        if (Disasm.me != null) {
            Disasm.me.do_Update();
            // A zero mouse_pos marks the first frame, so no delta is taken from the origin.
            if (mouse_pos != Vector3.zero)
                mouse_delta = M.mouse_pos() - mouse_pos;
            bool mouse_moved = mouse_delta != Vector3.zero;
            float dist_m = Vector2.Distance(mouse_pos, M.mouse_pos());
            mouse_pos = M.mouse_pos();
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) {
                if (!HUD.me.is_belong_to_hud(mouse_pos.x, mouse_pos.y)) {
                    if (Disasm.me == null || Disasm.me.is_navigation_enabled()) {
                        // Left maps to 0, right to 2 and middle to 1. Left sends one touch and the
                        // others send two.
                        if (Input.GetMouseButton(0)) mouse_btn = 0; else
                            if (Input.GetMouseButton(1)) mouse_btn = 2;
                        else
                            if (Input.GetMouseButton(2)) mouse_btn = 1;
                        // Reset so that movement_range adds up the distance of this drag only.
                        movement_range = 0;
                        make_virt_pos2();
                        ivy_scene.touches_began(mouse_btn == 0 ? 1 : 2, loc, 255);
                    }
                }
            } else {
                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2)) {
                    // Guards against a release whose press began over the HUD or while navigation
                    // was off.
                    if (mouse_btn >= 0) {
                        make_virt_pos2();
                        ivy_scene.touches_ended(0, loc, 255);
                        mouse_btn = -1;
                    }
                }
            }
            if (mouse_moved && mouse_btn >= 0) {
                movement_range += dist_m;
                make_virt_pos2();
                ivy_scene.touches_moved(mouse_btn == 0 ? 1 : 2, loc, 255);
            }
            
            if (Disasm.me != null && Disasm.me.is_navigation_enabled() && M.INSIDE(mouse_pos.x, 0, Screen.width-1) &&
                M.INSIDE(mouse_pos.y, 0, Screen.height-1))
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll != 0)
                    ivy_scene.set_speed_zoom(scroll < 0 ? 1.05f : 0.95f);
            }
            debris_manager_t.me.update();
            debris_manager_t.me.render();
        }
        ivy_scene.setup_view_matrix(transform);
		cameraLight.transform.rotation = transform.rotation;
		cameraLight.transform.position = transform.position;
    }

	static void create_materials()
	{
		// Null checks create each material only once, because the fields are static and shared by
		// all instances. HideAndDontSave keeps them out of the scene and out of saving.
		if (mat_line == null) {
			mat_line = new Material("Shader \"Lines/Colored Blended\" {" +
						"SubShader { Pass { " +
						"    Blend SrcAlpha OneMinusSrcAlpha " +
						"    ZTest Less " +
						"    ZWrite Off Cull Off Fog { Mode Off } " +
						"    BindChannels {" +
						"      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			mat_line.hideFlags = HideFlags.HideAndDontSave;
			mat_line.shader.hideFlags = HideFlags.HideAndDontSave;
		}
		
        if (mat_wire == null)
        {
            // Same shader as mat_line, but ZTest Always draws wireframes over the existing
            // geometry, where mat_line uses ZTest Less and is hidden behind closer surfaces.
            mat_wire = new Material("Shader \"Lines/Colored Blended\" {" +
                "SubShader { Pass { " +
                "    Blend SrcAlpha OneMinusSrcAlpha " +
                "    ZWrite Off Cull Off Fog { Mode Off } "+
				"\t ZTest Always " +
                "    BindChannels {" +
                "      Bind \"vertex\", vertex Bind \"color\", color }} } }");
            mat_wire.hideFlags = HideFlags.HideAndDontSave;
            mat_wire.shader.hideFlags = HideFlags.HideAndDontSave;
        }
	}
	
    void OnPostRender()
    {
		// Apply wireframe
		if (Disasm.me != null) { 
			if (Disasm.me.wireframed_meshes.Count > 0) {
				// Wireframes are skipped while the unload animation plays.
				if (!Disasm.me.is_unload_anim_playing()) {
					mat_wire.SetPass(0);
					foreach (SuperMesh sm in Disasm.me.wireframed_meshes) {
						if (sm.renderer.enabled && sm.is_visible(true))
							sm.render_wireframe();
					}
				}
			}
		}
		
		mat_line.SetPass(0);
		me.ivy_scene.render_grid();
    }
	
	void OnPreRender()
	{
	    // The main camera renders its objects with a field of view of 80, and OnRenderObject sets
	    // it back to 40 after that.
	    Camera.main.fieldOfView = 80;
	}
	
	void OnRenderObject()
	{
	    Camera.main.fieldOfView = 40;
	}
	
    public void OnWillRenderObject()
    {
		Debug.Log("BBB");
    }
	
	/// <summary>
	/// Takes r in normalized viewport units and clamps it to 0..1. A negative x shrinks the width
	/// by the overhang. For example, x -0.2 with width 0.6 becomes x 0 with width 0.4.
	/// </summary>
	public static void SetScissorRect(Rect r)
	{
		var cam = Camera.main;
		
		if (r.x < 0)
		{
			r.width += r.x;
			r.x = 0;
		}
		
		if (r.y < 0)
		{
			r.height += r.y;
			r.y = 0;
		}
		
		r.width = Mathf.Min(1 - r.x, r.width);
		r.height = Mathf.Min(1 - r.y, r.height);
		MonoBehaviour.print(r);
		
		cam.rect = new Rect(0, 0, 1, 1);
		cam.ResetProjectionMatrix();
		// m1 is the projection of the full-screen view, taken after the rect has been reset.
		Matrix4x4 m1 = cam.projectionMatrix;
		
		cam.rect = r;
		Matrix4x4 m2 = Matrix4x4.TRS(
			new Vector3(1 / r.width - 1, 1 / r.height - 1, 0),
			Quaternion.identity,
			new Vector3(1 / r.width, 1 / r.height, 1));
		Matrix4x4 m3 = Matrix4x4.TRS(
			new Vector3(-r.x * 2 / r.width, -r.y * 2 / r.height, 0),
			Quaternion.identity, Vector3.one);
		// Rescales the full projection so that the cropped rect shows its own part of the full
		// view. For example, r = (0.5, 0, 0.5, 1) gives an x scale of 2 with a shift of 1 - 2 =
		// -1, so full-view clip x 0..1 maps to -1..1.
		cam.projectionMatrix = m3 * m2 * m1;
	}
}

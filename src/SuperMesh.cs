/*
 * Adds selection, x-ray, blink, mesh-replacement and wireframe behaviour to a scene mesh. Bits in
 * sm_flags hold logical states. Setting or clearing them in set_sm_flag swaps renderer.materials
 * between arrays that get_materials builds lazily and caches, recording each cached array as a bit
 * in x_flags. The original materials must be cached before the blinked or x-ray arrays, because
 * those are derived from them. Hierarchy helpers walk parent and child transforms through their
 * SuperMesh components to find names, ancestors and inherited actions.
 */
using UnityEngine;
using System.IO;

public class SuperMesh : MonoBehaviour {
    public string		action;
    public string		true_name;

    /// <summary>
    /// These edge arrays are filled only by load_wire_from_bin and are drawn by render_wireframe.
    /// </summary>
    private uint		num_edge_verts;
    private uint		num_edge_inds;
    private Vector3[]	edge_verts;
    private ushort[]	edge_inds;

    private Mesh		original_mesh;
    private SuperMesh	replacement_mesh;
    private float		angle_x;
    /// <summary>
    /// This sentinel differs from any real euler angle, so the first apply_post_transform always
    /// rotates.
    /// </summary>
    private Vector3 saved_eurler = new Vector3(999, 999, 999);

    private uint		sm_flags;

    /// <summary>
    /// Each SMF_MATS_ value is one bit of x_flags marking a cached material array, and also the
    /// selector passed to get_materials.
    /// </summary>
    public const uint	SMF_MATS_ORIGINAL	= 1u << 1;
    public const uint	SMF_MATS_SELECTED	= 1u << 2;
    public const uint	SMF_MATS_XRAY		= 1u << 3;
    public const uint	SMF_MATS_XRAY_SEL	= 1u << 4;
    public const uint	SMF_MATS_BLINKED	= 1u << 5;

    public uint			x_flags;
    private Material[]	mats_original;
    private Material[]	mats_selected;
    private Material[]	mats_xray;
    private Material[]	mats_xray_selected;
    private Material[]	mats_blinked;

    private	float		blink_time;
    private	int			blink_count;

    public	float	get_angle_x() { return angle_x; }
    public	void	set_angle_x(float a) { angle_x = a; }

    public	void	SuperMesh_init() {
        true_name = M.extract_mesh_name(name);
        if (has_texture("laser") || has_texture("light_effect")) {
            // Meshes textured as laser or light effects are flagged for collision checks here.
            sm_flags |= SM_FLAGS.CAN_CHECK_ON_COLLISION;
        }
    }

    public	bool	has_texture(string tex_name) {
        Material[] mats = renderer.materials;
        foreach (Material m in mats) {
            // The _MainTex check comes first, so materials whose shader lacks that property are
            // skipped before mainTexture is read.
            if (    m.HasProperty("_MainTex") &&
                    m.mainTexture != null && m.mainTexture.name == tex_name) {
                return true;
            }
        }
        return false;
    }

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    private void Update() {
        if ((sm_flags & SM_FLAGS.BLINK) != 0) {
            // The blink shows _TimeV at 0.5 while the count is even and at 0 while it is odd. Each
            // phase lasts just over 0.1 s.
            float blink_value = ((blink_count % 2) == 0) ? 0.5f : 0.0f;
            Material[] mats = renderer.materials;
            foreach (Material m in mats) {
                m.SetFloat("_TimeV", blink_value);
            }
            blink_time += M.delta_time();
            if (blink_time > 0.1f) {
                blink_time = 0.0f;
                blink_count++;
            }
            // When blink_count reaches 2, after one lit phase and one dark phase, blinking stops.
            // The selected or original materials are then restored, depending on the hot-parts
            // state.
            if (blink_count > 1) {
                sm_flags &= ~SM_FLAGS.BLINK;
                renderer.materials = get_materials((Disasm.me.is_state_flag(C.DISASM_STATE_HOTPARTS)) ? SMF_MATS_SELECTED : SMF_MATS_ORIGINAL);
            }
        }
    }

    public bool is_replaced() {
        return replacement_mesh != null;
    }

    public void set_replacement(SuperMesh sm) {
        MeshFilter m = GetComponent<MeshFilter>();
        if (original_mesh == null) {
            // The original mesh and materials are captured only once, before any swap, so later
            // restores return to the true original.
            original_mesh = m.mesh;
            get_materials(SMF_MATS_ORIGINAL);
        }
        m.mesh = (sm != null) ? sm.GetComponent<MeshFilter>().mesh : original_mesh;
        // replacement_mesh is cleared before get_materials runs on the next line. Otherwise
        // get_materials would still forward to the old replacement and return its materials.
        replacement_mesh = sm;
        renderer.materials = (sm != null) ? sm.renderer.materials : get_materials(SMF_MATS_ORIGINAL);
    }

    public void toggle_replacement(SuperMesh sm) {
        MeshFilter m = GetComponent<MeshFilter>();
        if (original_mesh == null) {
            original_mesh = m.mesh;
            get_materials(SMF_MATS_ORIGINAL);
        }
        // If the current mesh is not the original, the replacement is removed. If it is the
        // original, sm is installed.
        set_replacement((m.mesh != original_mesh) ? null : sm);
    }

    public bool	is_visible(bool check_parents) {
        return (check_parents) ? gameObject.activeInHierarchy : gameObject.activeSelf;
    }

    // for 'LOAD' command
    public bool have_child(string n) {
        // The search is depth first and includes this object's own name. Children without a
        // SuperMesh are not descended into, so their subtrees are never searched.
        if (name == n) {
            return true;
        }
        for (int i=0; i < transform.childCount; i++) {
            Transform tr = transform.GetChild(i);
            SuperMesh pc = tr.gameObject.GetComponent<SuperMesh>();
            if (pc && pc.have_child(n)) {
                return true;
            }
        }
        return false;
    }

    public void	set_visible(bool	visible) {
        if (gameObject.activeSelf == visible) {
            return;
        }
        gameObject.SetActive(visible);
        // Hidden objects move to layer 2, Unity's built-in Ignore Raycast layer, and visible ones
        // return to the Default layer 0.
        gameObject.layer = visible ? 0 : 2;
    }

    public static bool	is_ignored_for_collisions(GameObject obj) {
        // A warning is logged on every call that ignores an object.
        if (!obj.activeSelf || (obj.renderer != null && !obj.renderer.enabled)) {
            Debug.LogWarning("ignored '" + obj.name + "' activeSelf=" + obj.activeSelf + " renderer.enabled=" + ((obj.renderer != null) ? obj.renderer.enabled.ToString() : "null"));
            return true;
        }
        return false;
    }

    public void	render_wireframe() {
        GL.PushMatrix();
        GL.MultMatrix(gameObject.transform.localToWorldMatrix);
        GL.Begin(GL.LINES);

        // The alpha is (0.1 + highlight factor) × 0.5. For example, a highlight of 0.3 gives 0.2.
        float a = 0.1f + Disasm.me._get_hl_factor();
        GL.Color(new Color(1f, 1f, 0.75f, a * 0.5f));
        // Indices are consumed as GL line pairs, two per edge, in local space under the object's
        // world matrix.
        for (uint i=0; i < num_edge_inds; i++) {
            GL.Vertex(edge_verts[edge_inds[i]]);
        }
        GL.End();
        GL.PopMatrix();
    }

    public bool	load_wire_from_bin(BinaryReader br, Bounds bounds) {
        // The data is a marker word, a vertex count and the vertices, then a second marker, an
        // index count and 16-bit indices. A wrong marker returns false, leaving any arrays already
        // read in place.
        uint w = br.ReadUInt32();
        if (w != 0xABCD0003u) {
            Debug.LogError("invalid verts magic");
            return false;
        }
        num_edge_verts = br.ReadUInt32();
        edge_verts = new Vector3[num_edge_verts];
        Vector3 vmin = new Vector3(1e38f, 1e38f, 1e38f);
        for (uint i=0; i < num_edge_verts; i++) {
            // x is negated on read, which mirrors the data along the x axis.
            edge_verts[i].x = -br.ReadSingle();
            edge_verts[i].y = br.ReadSingle();
            edge_verts[i].z = br.ReadSingle();
            M.vec3_set_min(ref vmin, edge_verts[i]);
        }

        w = br.ReadUInt32();
        if (w != 0xABCD0004u) {
            Debug.LogError("invalid inds magic");
            return false;
        }
        num_edge_inds = br.ReadUInt32();
        edge_inds = new ushort[num_edge_inds];
        for (uint i=0; i < num_edge_inds; i++) {
            edge_inds[i] = br.ReadUInt16();
        }

        Vector3 mmin = bounds.min;
        // The wire is shifted so its minimum corner lands on bounds.min. For example, vmin
        // (-1,0,0) and bounds.min (2,0,0) give adiff (3,0,0), which is added to every vertex.
        Vector3 adiff = mmin - vmin;
        for (uint i=0; i < num_edge_verts; i++) {
            edge_verts[i] += adiff;
        }

        return true;
    }

    public	Material[]	get_materials(uint	f) {
        // While a replacement is active, every material request is answered by the replacement
        // mesh.
        if (replacement_mesh != null) {
            return replacement_mesh.get_materials(f);
        }
        int len = renderer.materials.Length;
        switch (f) {
            case SMF_MATS_ORIGINAL:
                if ((x_flags & f) == 0) {		// cache materials
                    mats_original = new Material[len];
                    for (int i=0; i < len; i++) {
                        mats_original[i] = renderer.materials[i];
                    }
                    x_flags |= f;
                }
                return mats_original;
            case SMF_MATS_BLINKED:
                if ((x_flags & f) == 0) {		// cache materials
                mats_blinked = new Material[len];
                    for (int i=0; i < len; i++) {
                        // Laser and light-effect materials keep their original material when
                        // blinking. Every other slot gets a "Diffuse Selected" copy lit with the
                        // hot-parts color.
                        if (mats_original[i].mainTexture != null && (mats_original[i].mainTexture.name == "laser" || mats_original[i].mainTexture.name == "light_effect")) {
                            mats_blinked[i] = mats_original[i];
                            continue;
                        }
                        mats_blinked[i] = new Material(Shader.Find("Diffuse Selected"));
                        mats_blinked[i].CopyPropertiesFromMaterial(renderer.materials[i]);
                        mats_blinked[i].SetColor("_ColorIllum", C.me.hotparts_color);
                    }
                    x_flags |= f;
                }
                return mats_blinked;
            case SMF_MATS_SELECTED:
                if ((x_flags & f) == 0) {		// cache materials
                mats_selected = new Material[len];
                    for (int i=0; i < len; i++) {
                        mats_selected[i] = new Material(Shader.Find("Diffuse Selected"));
                        mats_selected[i].CopyPropertiesFromMaterial(renderer.materials[i]);
                    }
                    x_flags |= f;
                }
                // The illumination color is reapplied on every call, so a change of game mode
                // takes effect even when the array is cached. OPERATE mode uses the hot-parts
                // color.
                Color c = (Disasm.me.g_mode == Disasm.GAMEMODE.OPERATE) ? C.me.hotparts_color : C.me.highligted_color;
                for (int i=0; i < len; i++) {
                    mats_selected[i].SetColor("_ColorIllum", c);
                }
                return mats_selected;
            case SMF_MATS_XRAY:
                if ((x_flags & f) == 0) {		// cache materials
                mats_xray = new Material[len];
                    for (int i=0; i < len; i++) {
                        // Slots using the "Flash" shader get the empty material under x-ray. All
                        // other slots share the common x-ray material.
                        if (mats_original[i].shader.name == "Flash") {
                            mats_xray[i] = Disasm.me.mat_empty;
                            continue;
                        }
                        mats_xray[i] = Disasm.me.mat_xray;
                    }
                    x_flags |= f;
                }
                return mats_xray;
            case SMF_MATS_XRAY_SEL:
                if ((x_flags & f) == 0) {		// cache materials
                mats_xray_selected = new Material[len];
                    for (int i=0; i < len; i++) {
                        mats_xray_selected[i] = Disasm.me.mat_xray_selected;
                    }
                    x_flags |= f;
                }
                return mats_xray_selected;
            default:
                // An unknown selector is logged and gives null.
                Debug.LogError("Invalid flag: " + f.ToString("X"));
                break;
        }
        return null;
    }

    public	void	apply_post_transform(bool	force) {
        // A zero angle means no extra rotation is needed.
        if (angle_x == 0.0f) {
            return;
        }
        // The rotation is skipped if the orientation has not changed since it was last applied.
        // This stops repeated calls from stacking rotations unless force is set.
        if (!force && transform.eulerAngles == saved_eurler) {		// already applied
            return;
        }
        transform.Rotate(angle_x, 0, 0, Space.Self);
        saved_eurler = transform.eulerAngles;
    }

    /// <summary>
    /// f is matched in the switches as a single flag value. The return value counts this component
    /// plus every SuperMesh reached below it. For example, a parent with two plain children returns
    /// 3, even when no flag actually changed.
    /// </summary>
    public	int	set_sm_flag(uint f, bool s = true, bool and_childs = false, int level = 0) {
        bool had = ((sm_flags & f) != 0);
        int cnt = 1;

        if (s) {
            if (!had) {
                sm_flags |= f;
                switch (f) {
                    case SM_FLAGS.XRAY:		// switch to x-ray material
                        get_materials(SMF_MATS_ORIGINAL);
                        // Selecting under global x-ray uses the x-ray-selected set, and otherwise
                        // the normal selected set.
                        renderer.materials = Disasm.me.is_state_flag(C.DISASM_STATE_XRAY) ? get_materials(SMF_MATS_XRAY_SEL) : get_materials(SMF_MATS_SELECTED);
                        break;
                    case SM_FLAGS.XRAY_PICK:
                        break;
                    case SM_FLAGS.BLINK:
                        blink_time = 0.0f;
                        blink_count = 0;
                        get_materials(SMF_MATS_ORIGINAL);
                        renderer.materials = get_materials(SMF_MATS_BLINKED);
                        break;
                }
            }
        } else {
            if (had) {
                sm_flags &= ~f;
                switch (f) {
                    case SM_FLAGS.XRAY:		// switch to original material
                        renderer.materials = Disasm.me.is_state_flag(C.DISASM_STATE_XRAY) ? get_materials(SMF_MATS_XRAY) : get_materials(SMF_MATS_ORIGINAL);
                        break;
                    case SM_FLAGS.XRAY_PICK:
                        break;
                }
            }
        }
        if (and_childs) {
            for (int i=0; i < transform.childCount; i++) {
                Transform tr = transform.GetChild(i);
                SuperMesh sm = tr.gameObject.GetComponent<SuperMesh>();
                if (sm == null) {
                    Debug.Log("zero sm for " + tr.gameObject.name);
                    // When setting a flag, a child without a SuperMesh gets one added so the flag
                    // can propagate. When clearing, such children are skipped.
                    if (!s) {
                        continue;
                    }
                    sm = tr.gameObject.AddComponent<SuperMesh>();
                }
                cnt += sm.set_sm_flag(f, s, and_childs, level + 1);
            }
        }
        return cnt;
    }

    public	bool	test_sm_flag(uint f) {
        return ((sm_flags & f) != 0);
    }

    public	static	uint	get_sm_flags(GameObject obj) {
        SuperMesh sm = obj.GetComponent<SuperMesh>();
        return (sm == null) ? 0 : sm.sm_flags;
    }

    public	uint	get_sm_flags() {
        return sm_flags;
    }

    public	void	enable_xray(bool	b) {
        if (b) {
            get_materials(SMF_MATS_ORIGINAL);
            // The x-ray choice depends on whether this mesh is currently selected with the XRAY
            // flag.
            renderer.materials = ((sm_flags & SM_FLAGS.XRAY) != 0) ? get_materials(SMF_MATS_XRAY_SEL) : get_materials(SMF_MATS_XRAY);
        } else {
            renderer.materials = ((sm_flags & SM_FLAGS.XRAY) != 0) ? get_materials(SMF_MATS_SELECTED) : get_materials(SMF_MATS_ORIGINAL);
        }
    }

    public	bool	has_parent() {
        if (transform.parent == null) {				// resides in LOADER or has been attached to 'dummy' top node
            return false;
        }
        if (transform.parent.renderer == null) {	// parent is TOP node or one of node-containers
            return false;							// full disasm TOP or SUB node
        }
        return true;
    }

    public	bool	have_parent(GameObject parent) {
        if (transform.parent == null) {				// resides in LOADER or has been attached to 'dummy' top node
            return false;
        }
        if (transform.parent.gameObject == parent) {
            return true;
        }
        // The upward walk continues only through ancestors that carry a SuperMesh.
        SuperMesh sm = transform.parent.gameObject.GetComponent<SuperMesh>();
        if (sm == null) {
            return false;
        }
        return sm.have_parent(parent);
    }

    public	string	get_action() {
        if (action != null) {
            return action;
        }
        // A null action is inherited from the nearest SuperMesh parent that has one. If the chain
        // ends, the result is null.
        SuperMesh sm = get_parent();
        if (sm == null) {
            return null;
        }
        return sm.get_action();
    }

    public	SuperMesh	get_parent() {
        if (!has_parent()) {
            return null;
        }
        return transform.parent.GetComponent<SuperMesh>();
    }

} // SuperMesh

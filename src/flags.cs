/*
** Flag holders: other names for bits the game already defines (C.*, HUD.HUDF_*).
** Each holder is read against one flag word, named in its summary.
*/

/// <summary>
/// MeshInfo.h_flags bits, the DA_MESH_* part flags.
/// </summary>
public static class OBJ_FLG
{
	public const uint PAU_DETACHED				= C.DA_MESH_DETACHED;
}

/// <summary>
/// SuperMesh flags (sm_flags) set from MeshInfo, the MESH_* bits.
/// </summary>
public static class SM_FLG
{
	public const uint XRAY_1			= C.MESH_XRAY_1;
	public const uint XRAY_2			= C.MESH_XRAY_2;
	public const uint XRAY_3			= C.MESH_XRAY_3;
	public const uint XRAY_4			= C.MESH_XRAY_4;
	// No code reads the bits below; each has a bit no other sm flag uses.
	public const uint DET_HVIS			= (1<<5);
	public const uint ARROW_HVIS		= (1<<6);
	public const uint P_CONFIG			= (1<<7);
}

/// <summary>
/// SuperMesh.sm_flags bits that SuperMesh itself reacts to. XRAY, XRAY_PICK and BLINK are switch
/// cases, so they must differ.
/// </summary>
public static class SM_FLAGS
{
	public const uint XRAY						= C.MESH_HIGHLIGHTED;	// selected materials
	public const uint XRAY_PICK					= SM_FLG.XRAY_1;
	public const uint BLINK						= C.MESH_BLINKED;
	public const uint CAN_CHECK_ON_COLLISION	= (1<<8);				// read by no code
}

/// <summary>
/// Flags of one part: DETACHED is an h_flags bit, the others are sm_flags bits.
/// </summary>
public static class MESH_INFO_FLAGS
{
	public const uint DETACHED		= OBJ_FLG.PAU_DETACHED;
	public const uint DISABLED		= C.MESH_ARROW;				// arrows, hidden on reset
	public const uint GAME_CUTAWAY	= C.MESH_CUT_AWAY;
	public const uint NO_ANIM		= C.MESH_DISABLE_ALL_ANIMS;
	public const uint NO_RECOIL		= C.MESH_DISABLE_SELF_ANIM;	// root skipped, children still animate
}

/// <summary>
/// MeshInfo.h_flags2 bits, the DA_MESH2_* part flags.
/// </summary>
public static class AA_MESH_FLAGS
{
	public const uint ANIM_BURST_FIRST_TWO	= C.DA_MESH2_DISABLE_ANIMS_BURST;
	public const uint ANIM_BURST_3RD		= C.DA_MESH2_DISABLE_ANIMS_SINGLE;
}

/// <summary>
/// ModelSeq.info_flags bits, the GF_* model flags.
/// </summary>
public static class AA_MODEL_FLAGS
{
	public const uint USE_RECOIL_ANIM	= C.GF_HIDE_GRID;	// no GF_* flag is named for it; this one is read by no code
}

/// <summary>
/// ModelSeq.info_flags2 bits, the GF2_* model flags.
/// </summary>
public static class SEQ_FLG2
{
	public const uint NO_MESH_POSTFIXES	= C.GF2_ALIASES_ONLY;
}

/// <summary>
/// Disasm.flags bits, the DISASM_* game flags.
/// </summary>
public static class ASM_FLAGS
{
	public const uint FIRE_TYPE_BURST	= C.DISASM_CUSTOM_BURSTFIRE;
	public const uint ANIM_BURST_3RD	= C.DISASM_CUSTOM_AUTOMATIC;	// third fire mode: auto
	public const uint MAG_FILLED		= C.DISASM_CUSTOM_CHANGE_MAG;
}

/// <summary>
/// Disasm.state_flags bits, the DISASM_STATE_* flags.
/// </summary>
public static class STATE_FLAGS
{
	public const uint SSHOT	= 0x00000200;	// set by no code; the bit after DISASM_STATE_CUTAWAY
}

public static class SLOWDOWN_LEVEL
{
	public const uint LEVEL_1	= C.DISASM_STATE_SLOW;
	public const uint LEVEL_2	= C.DISASM_STATE_SLOW2;
	public const uint LEVEL_3	= C.DISASM_STATE_SLOW3;
}

public static class XRAY_LEVEL
{
	public const uint LEVEL_1	= C.DISASM_STATE_XRAY;
}

/// <summary>
/// hud_elem_t.user_flags bits, as the loader button renderer reads them.
/// </summary>
public static class E_USER_FLAGS
{
	public const uint BLINK		= 0x1;	// boiler drawn from user_cargo
	public const uint BOUNCING	= 0x2;	// tutorial arrow; Loader.start_disasm clears 2u
	public const uint DISABLED	= 0x4;	// locked mode; Loader.start_disasm tests 4u
}

/// <summary>
/// hud_elem_t.flags bits of a hud_text_rect and of buttons (hud_btn_handler_t).
/// </summary>
public static class LEDIT_FLAGS
{
	public const uint LSTYLE_TOOL_TIP			= HUD.HUDF_SHADOW;
	public const uint LBTN_DOWN_UP_NOTIFY		= HUD.HUDF_REPEAT_BUTTON;
	public const uint LBTN_IS_IN_GAME_MENU		= HUD.HUDF_INGAME_MENU;
	public const uint LBTN_CLOSES_MSG_BOX		= HUD.HUDF_MSG_BOX;
	public const uint LBTN_CLOSES_INPUT_BOX		= HUD.HUDF_INPUT_BOX;
	public const uint LBTN_CLOSES_IFBOX			= HUD.HUDF_LOGIN_BOX;
}

public static class GUI_FONT_ID
{
	public const uint GF_BEBAS	= C.LABEL_STYLE_DISASM;
}


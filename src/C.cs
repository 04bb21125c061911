/*
 * Shared constants, bit masks, enums, name tables and colors for the program. Compile-time
 * constants and enums are used as C.NAME. The lookup tables, colors and achievement list are
 * instance fields, reached through the static C.me, which is built once when the type initializes.
 * Many flag groups reuse the bit values of another group, such as GAME_FLAG_* over
 * DISASM_CUSTOM_*, so one stored word can be read under either set of names. parse_frame_op turns
 * a frame-op name into a FRAME_OP and frame_op_str turns it back. custom_flag_by_save_flag
 * searches g_custom_flaggs, whose rows share their index with CUSTOM_ANIM_INDEX_* and
 * g_custom_anim_names.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds const and static members, which need no instance, and instance members such as the
/// dictionaries, arrays and Color fields. Those instance members exist once per C object, and the
/// class creates one in its static field me.
/// </summary>
public class C
{
	/// <summary>
	/// Same order as BTN_CHARTS_WORLD, BTN_CHARTS_COUNTRY and BTN_CHARTS_FRIENDS in H. Reordering
	/// one list without the other breaks that match.
	/// </summary>
	public enum RATING_GROUP
	{
		WORLD,
		COUNTRY,
		FRIENDS,
	};
	
	/// <summary>
	/// The first four values follow the order of BTN_HISCORE_ALL_TIME to BTN_HISCORE_DAY in H.
	/// PER_DISASM_MODE has no matching button id.
	/// </summary>
	public enum HISCORE_RANGE
	{
		ALL_TIME,
		MONTH,
		WEEK,
		DAY,
		PER_DISASM_MODE,
	};
	
	/// <summary>
	/// ALL to ANDROID follow the order of BTN_HISCORE_ALL_PLATF to BTN_HISCORE_ANDROID in H. LOCAL
	/// has no matching button id.
	/// </summary>
	public enum HISCORE_PLATFORM
	{
		ALL,
		UNITY,
		PC,
		MAC,
		IPHONE,
		IPAD,
		ANDROID,
		LOCAL,
	};

	/// <summary>
	/// Per-model usage counters ("acc_acc_N") are indexed by these values, in the order of the
	/// model menu buttons, with INFO last.
	/// </summary>
	public enum MODE
	{
		/// <summary>
		/// Values run 0 to 6 with no gaps. BTN_FIELD_STRIP to BTN_MODEL_INFO in H list the modes in
		/// the same order.
		/// </summary>
		FIELD_STRIP,
		DISASSEMBLY,
		ASSEMBLY,
		OPERATE,
		GAME,
		SUPER_GAME,
		INFO,
	};

	public enum FINISH_RESULT
	{
		OK,
		ACK_IGNORED,
	};

	//	------------------------------------------------

	public const string	TOP_BULLETS_NAME			= "top_bullets";
	public const float FOCUS_RANGE_COEFF_DEFAULT	= 2.5f;
	public const float UNLOAD_DELAY					= 0.75f;

	public const float AUTO_ORBIT_SPEED				= -12.0f;
	public const float DEMO_TIMER					= 0.5f;
	public const float FLASH_INTERVAL				= 0.05f;

	/// <summary>
	/// Each DISASM_* value is a single bit of one uint. Bits 0x20, 0x100, 0x200 and 0x800 to 0x8000
	/// are not used by this group, so a new flag can take one of them without clashing.
	/// </summary>
	public const uint DISASM_CAN_DETACH		= 0x00000001;
	public const uint DISASM_FOCUSED		= 0x00000002;
	public const uint DISASM_CAN_ATTACH		= 0x00000004;
	public const uint DISASM_UNLOAD			= 0x00000008;	// if model supports Unload
	public const uint DISASM_START_BTNS		= 0x00000010;
	public const uint DISASM_CUSTOM_PLATE	= 0x00000040;
	public const uint DISASM_CUSTOM_EXTRA2	= 0x00000080;
	public const uint DISASM_CUSTOM_STOCK2	= 0x00000400;	
	public const uint DISASM_CUSTOM_BARREL_EXT	= 0x00010000;
	public const uint DISASM_CUSTOM_SUPPRESSOR	= 0x00020000;	// Silencer
	public const uint DISASM_CUSTOM_CHANGE_MAG	= 0x00040000;	
	public const uint DISASM_CUSTOM_AUTOMATIC	= 0x00080000;
	public const uint DISASM_CUSTOM_STOCK		= 0x00100000;
	public const uint DISASM_CUSTOM_BAYONET	= 0x00200000;
	public const uint DISASM_CUSTOM_SCOPE	= 0x00400000;
	public const uint DISASM_CUSTOM_LASER	= 0x00800000;
	public const uint DISASM_CUSTOM_LIGHTER	= 0x01000000;
	public const uint DISASM_CUSTOM_BIPOD	= 0x02000000;
	public const uint DISASM_CUSTOM_GRIPS	= 0x04000000;
	public const uint DISASM_CUSTOM_BARREL	= 0x08000000;
	public const uint DISASM_CUSTOM_SCOPE2	= 0x10000000;
	public const uint DISASM_CUSTOM_BURSTFIRE= 0x20000000;
	public const uint DISASM_CUSTOM_SAFETY	= 0x40000000;
	public const uint DISASM_CUSTOM_EXTRA1	= 0x80000000;

	/// <summary>
	/// Each GAME_FLAG_* is the same bit as the DISASM_* flag it names. Changing a DISASM_* value
	/// therefore moves the GAME_FLAG_* bit as well. The CUSTOM numbers have gaps, with no 14 to 16,
	/// 18 or 19.
	/// </summary>
	public const uint GAME_FLAG_BLOCK_HUD		= DISASM_UNLOAD;
	public const uint GAME_FLAG_MAGAZINE		= DISASM_CUSTOM_CHANGE_MAG;
	public const uint GAME_FLAG_BURST_EXTRA		= DISASM_CUSTOM_BURSTFIRE;
	public const uint GAME_FLAG_CUSTOM_1		= DISASM_CUSTOM_STOCK;
	public const uint GAME_FLAG_CUSTOM_2		= DISASM_CUSTOM_BAYONET;
	public const uint GAME_FLAG_CUSTOM_3		= DISASM_CUSTOM_SUPPRESSOR;
	public const uint GAME_FLAG_CUSTOM_4		= DISASM_CUSTOM_AUTOMATIC;
	public const uint GAME_FLAG_CUSTOM_5		= DISASM_CUSTOM_SCOPE;
	public const uint GAME_FLAG_CUSTOM_6		= DISASM_CUSTOM_STOCK2;
	public const uint GAME_FLAG_CUSTOM_7		= DISASM_CUSTOM_LIGHTER;
	public const uint GAME_FLAG_CUSTOM_8		= DISASM_CUSTOM_LASER;
	public const uint GAME_FLAG_CUSTOM_9		= DISASM_CUSTOM_BARREL_EXT;
	public const uint GAME_FLAG_CUSTOM_10		= DISASM_CUSTOM_BIPOD;
	public const uint GAME_FLAG_CUSTOM_11		= DISASM_CUSTOM_GRIPS;
	public const uint GAME_FLAG_CUSTOM_12		= DISASM_CUSTOM_BARREL;
	public const uint GAME_FLAG_CUSTOM_13		= DISASM_CUSTOM_SCOPE2;
	public const uint GAME_FLAG_CUSTOM_17		= DISASM_CUSTOM_SAFETY;
	public const uint GAME_FLAG_CUSTOM_20		= DISASM_CUSTOM_EXTRA1;
	public const uint GAME_FLAG_CUSTOM_21		= DISASM_CUSTOM_EXTRA2;
	public const uint GAME_FLAG_CUSTOM_22		= DISASM_CUSTOM_PLATE;

//-------- disasm_flags2:

	public const uint DISASM2_CYL_SHUFFLE	= 0x00000002;
	/// <summary>
	/// There is no 0x01 bit in this group. Each value stands alone and is tested by masking a
	/// disasm_flags2 word.
	/// </summary>
	public const uint DISASM2_REV_COCKED	= 0x00000004;	// revolver was cocked in model state
	public const uint DISASM2_LABELS		= 0x00000008;
	public const uint DISASM2_WAS_UNLOAD	= 0x00000010;	// magazine was ripped off, model was unloaded
	public const uint DISASM2_INSIDE_BODY	= 0x00000020;

	/// <summary>
	/// These are aliases of the DISASM2_* bits above, so a GAMEMODE_* test and a DISASM2_* test on
	/// the same word check the same bit.
	/// </summary>
	public const uint GAMEMODE_SHUFFLE				= DISASM2_CYL_SHUFFLE;
	public const uint GAMEMODE_COCKING2				= DISASM2_REV_COCKED;
	public const uint GAMEMODE_ASSEMBLY_RENDER_AXES	= DISASM2_LABELS;
	public const uint GAMEMODE_FIRE16				= DISASM2_WAS_UNLOAD;

//------------------------------------------------

	public const uint DISASM_STATE_SLOW		= 0x00000001;
	/// <summary>
	/// Bits 0x01 to 0x100 are each used once here.
	/// </summary>
	public const uint DISASM_STATE_XRAY		= 0x00000002;
	public const uint DISASM_STATE_SLOW2	= 0x00000004;
	public const uint DISASM_STATE_SLOW3	= 0x00000008;
	public const uint DISASM_STATE_ROTATE	= 0x00000010;
	public const uint DISASM_STATE_ACTI		= 0x00000020;
	public const uint DISASM_STATE_HOTPARTS	= 0x00000040;
	public const uint DISASM_STATE_AUTOHINT	= 0x00000080;
	public const uint DISASM_STATE_CUTAWAY	= 0x00000100;

	/// <summary>
	/// GAME_STATE_* aliases the DISASM_STATE_* bits one to one, with two renamed: ONEPART is the
	/// ACTI bit and COLOR is the HOTPARTS bit. DISASM_STATE_AUTOHINT has no GAME_STATE_* alias.
	/// </summary>
	public const uint GAME_STATE_SLOW		= DISASM_STATE_SLOW;
	public const uint GAME_STATE_XRAY		= DISASM_STATE_XRAY;
	public const uint GAME_STATE_SLOW2		= DISASM_STATE_SLOW2;
	public const uint GAME_STATE_SLOW3		= DISASM_STATE_SLOW3;
	public const uint GAME_STATE_ROTATE		= DISASM_STATE_ROTATE;
	public const uint GAME_STATE_ONEPART	= DISASM_STATE_ACTI;
	public const uint GAME_STATE_COLOR		= DISASM_STATE_HOTPARTS;
	public const uint GAME_STATE_CUTAWAY	= DISASM_STATE_CUTAWAY;

//---- operation flags:

	public const uint GF_NORMALIZE		= 0x00000001;
	/// <summary>
	/// Every GF_* value is one bit, except GF_OP_MAGS_MASK. Bit 0x00800000 is not used by any GF_*
	/// flag, and INFO_FLAG_REV_452_45 takes it.
	/// </summary>
	public const uint GF_MACHINEGUN		= 0x00000002;
	public const uint GF_OP_ANY_RELOAD	= 0x00000004;
	public const uint GF_OP_STOCK		= 0x00000008;
	public const uint GF_OP_MAGS		= 0x00000010;	// if model has magazines operation
	public const uint GF_OP_BAY			= 0x00000020;
	public const uint GF_OP_SUPP		= 0x00000040;
	public const uint GF_OP_AUTO		= 0x00000080;
	public const uint GF_OP_2_MAGS		= 0x00000100;
	public const uint GF_OP_3_MAGS		= 0x00000200;
	public const uint GF_OP_4_MAGS		= 0x00000400;
	/// <summary>
	/// 0x00200700 is the OR of GF_OP_2_MAGS (0x100), GF_OP_3_MAGS (0x200), GF_OP_4_MAGS (0x400) and
	/// GF_OP_5_MAGS (0x200000). GF_OP_MAGS (0x10) is not part of it. Example: flags 0x00000214
	/// &amp; mask gives 0x200, which is the 3-mags bit alone.
	/// </summary>
	public const uint GF_OP_MAGS_MASK	= 0x00200700;
	public const uint GF_OP_MAN_BULLETS	= 0x00000800;
	public const uint GF_MINIGUN		= 0x00001000;
	public const uint GF_CAN_OPEN_URL	= 0x00002000;
	public const uint GF_OP_SCOPE		= 0x00004000;
	public const uint GF_OP_LASER		= 0x00008000;
	public const uint GF_OP_LIGHTER		= 0x00010000;
	public const uint GF_OP_STOCK2		= 0x00020000;
	public const uint GF_OP_PLATE		= 0x00040000;
	public const uint GF_HIDE_GRID		= 0x00080000;
	public const uint GF_REVOLVER		= 0x00100000;
	/// <summary>
	/// The 5-mags bit sits far from the 2, 3 and 4 bits. Code that derives a magazine count by
	/// shifting would miss it, which is why the mask lists it separately.
	/// </summary>
	public const uint GF_OP_5_MAGS		= 0x00200000;
	public const uint GF_OP_BAR_EXT		= 0x00400000;
	public const uint GF_OP_BIPOD		= 0x01000000;
	public const uint GF_OP_EXTRA2		= 0x02000000;
	public const uint GF_OP_GRIPS		= 0x04000000;
	public const uint GF_OP_BARREL		= 0x08000000;
	public const uint GF_OP_SCOPE2		= 0x10000000;
	public const uint GF_OP_BURST		= 0x20000000;
	public const uint GF_OP_SAFETY		= 0x40000000;
	public const uint GF_OP_EXTRA1		= 0x80000000;

//---- operation flags 2:

	public const uint GF2_REVOLVER_INV	= 0x00000001;
	/// <summary>
	/// GF2_* flags live in a second word, so their bit values overlap GF_* values without conflict.
	/// Each is tested only against a GF2 word.
	/// </summary>
	public const uint GF2_HARDANIMEVENTS= 0x00000002;
	public const uint GF2_TEXTURE1 		= 0x00000004;
	public const uint GF2_TEXTURE2 		= 0x00000008;
	public const uint GF2_TEXTURE3 		= 0x00000010;
	public const uint GF2_TEXTURE4 		= 0x00000020;
	public const uint GF2_REV_NO_SHUFFLE	= 0x00000040;
	public const uint GF2_REV_SINGLE_ACT	= 0x00000080;
	public const uint GF2_BIKE			= 0x00000100;
	public const uint GF2_REV_NO_COCKING	= 0x00000200;
	public const uint GF2_RELOAD3OPTIC	= 0x00000400;
	public const uint GF2_ALIASES_ONLY	= 0x00000800;

//---- info_flags / info_flags2 of a sequence hold the GF_* / GF2_* bits:

	public const uint INFO_FLAG_AUTO_ONLY		= GF_MACHINEGUN;
	/// <summary>
	/// These aliases reuse the GF_* and GF2_* bit positions, so an info_flags word can be tested
	/// with either name.
	/// </summary>
	public const uint INFO_FLAG_AUTO_CTXROT		= GF_OP_BURST;
	public const uint INFO_FLAG_CYLINDER_HOLDER	= GF_REVOLVER;
	public const uint INFO_FLAG_REV_452_45		= 0x00800000;	// the one bit no GF_* flag uses
	public const uint INFO_FLAG2_RELOAD_EMPTY_BURST	= GF2_RELOAD3OPTIC;
	
//	------------------------------------------------

	public const int MAX_CUSTOM_ICONS = 8;

	/// <summary>
	/// 22 names, one per CUSTOM_ANIM_INDEX_* value 0 to 21, with the same length as
	/// MAX_CUSTOM_ANIMS. Example: CUSTOM_ANIM_INDEX_PLATE (21) selects "plate". Inserting a name
	/// shifts every later index.
	/// </summary>
	public readonly string[] g_custom_anim_names = {
		"stock",
		"bayonet",
		"suppressor",
		"fire_mode",
		"scope",
		"stock2",
		"lighter",
		"laser",
		"barrel_ext",
		"bipod",
		"grips",
		"barrel",
		"scope2",
		"burst_fire",
		"single_fire",		// left
		"burst_extra",		// right
		"safety",
		"burst3",			// dummy
		"burst4",
		"extra1",
		"extra2",
		"plate"
	};

	/// <summary>
	/// Eleven single-bit flags from 0x001 to 0x400. A combined value such as 0x041 means
	/// STOCK_TRANSPORT plus ARRAY.
	/// </summary>
	public const uint ANIM_F_STOCK_TRANSPORT		= 0x001;
	public const uint ANIM_F_DISABLE_RECOIL 		= 0x002;
	public const uint ANIM_F_DISABLE_IF_NO_BULLETS= 0x004;
	public const uint ANIM_F_DISABLE_BULLETSANIM	= 0x008;
	public const uint ANIM_F_ALWAYS_FORWARD		= 0x010;
	public const uint ANIM_F_DISABLE_IF_BULLETS	= 0x020;
	public const uint ANIM_F_ARRAY				= 0x040;
	public const uint ANIM_F_MULTI_ARRAY			= 0x080;
	public const uint ANIM_F_ONE_WAY_ANIM			= 0x100;
	public const uint ANIM_F_NO_STATE				= 0x200;
	public const uint ANIM_F_NO_BLOCK_REQ			= 0x400;

	/// <summary>
	/// Same bit as ANIM_F_ONE_WAY_ANIM (0x100), so setting either name sets both.
	/// </summary>
	public const uint ANIM_FLAG_BACKWARD			= ANIM_F_ONE_WAY_ANIM;

	/// <summary>
	/// Equals the length of g_custom_anim_names and of g_custom_flaggs. Valid custom-anim indices
	/// are 0 to 21.
	/// </summary>
	public const int MAX_CUSTOM_ANIMS = 22;

	public const int MAX_MAGS	= 5;

	public const float SHELL_GRAVITY	= 2.0f;
	public const float SHELL_LIFETIME	= 1.25f;
	public const float SHELL_SPEED		= 40.0f;

	/// <summary>
	/// Indices into g_custom_anim_names and g_custom_flaggs. Every table row must stay at the
	/// position its index names.
	/// </summary>
	public const int CUSTOM_ANIM_INDEX_STOCK			= 0;
	public const int CUSTOM_ANIM_INDEX_BAYONET 		= 1;
	public const int CUSTOM_ANIM_INDEX_SUPPRESSOR 	= 2;
	public const int CUSTOM_ANIM_INDEX_AUTO_FIRE 		= 3;
	public const int CUSTOM_ANIM_INDEX_SCOPE 			= 4;
	public const int CUSTOM_ANIM_INDEX_STOCK2 		= 5;
	public const int CUSTOM_ANIM_INDEX_LIGHTER 		= 6;
	public const int CUSTOM_ANIM_INDEX_LASER 			= 7;
	public const int CUSTOM_ANIM_INDEX_BARREL_EXT 	= 8;
	public const int CUSTOM_ANIM_INDEX_BIPOD 			= 9;
	public const int CUSTOM_ANIM_INDEX_GRIPS 			= 10;
	public const int CUSTOM_ANIM_INDEX_BARREL 		= 11;
	public const int CUSTOM_ANIM_INDEX_SCOPE2 		= 12;
	public const int CUSTOM_ANIM_INDEX_BURST_FIRE 	= 13;
	public const int CUSTOM_ANIM_INDEX_SINGLE_FIRE	= 14;
	public const int CUSTOM_ANIM_INDEX_BURST_EXTRA	= 15;	// left/right shooting range buttons
	public const int CUSTOM_ANIM_INDEX_SAFETY 		= 16;
	/// <summary>
	/// The burst levels map onto existing slots: level 0 is SINGLE_FIRE (14), level 1 is BURST_FIRE
	/// (13) and level 2 is AUTO_FIRE (3). Only levels 3 and 4 get their own slots, 17 and 18.
	/// </summary>
	public const int CUSTOM_ANIM_INDEX_BURST_0		= CUSTOM_ANIM_INDEX_SINGLE_FIRE;
	public const int CUSTOM_ANIM_INDEX_BURST_1		= CUSTOM_ANIM_INDEX_BURST_FIRE;
	public const int CUSTOM_ANIM_INDEX_BURST_2		= CUSTOM_ANIM_INDEX_AUTO_FIRE;
	public const int CUSTOM_ANIM_INDEX_BURST_3		= 17;
	public const int CUSTOM_ANIM_INDEX_BURST_4		= 18;
	public const int CUSTOM_ANIM_INDEX_EXTRA1		= 19;
	public const int CUSTOM_ANIM_INDEX_EXTRA2 		= 20;
	public const int CUSTOM_ANIM_INDEX_PLATE 		= 21;
	/// <summary>
	/// These are aliases only. HELPER shares slot 17 with BURST_3, and EXTRA shares slot 14 with
	/// SINGLE_FIRE, so they index the same row as those.
	/// </summary>
	public const int CUSTOM_ANIM_INDEX_FIRE_AUTO	= CUSTOM_ANIM_INDEX_AUTO_FIRE;
	public const int CUSTOM_ANIM_INDEX_EXTRA		= CUSTOM_ANIM_INDEX_SINGLE_FIRE;
	public const int CUSTOM_ANIM_INDEX_HELPER		= CUSTOM_ANIM_INDEX_BURST_3;

	/// <summary>
	/// The members take their values from the anim indices: BARREL_ANIM is 11 and
	/// RECEIVER_COVER_PLATE_ANIM is 21. Casting one to int indexes the same custom-anim tables.
	/// </summary>
	public enum EQC
	{
		BARREL_ANIM					= CUSTOM_ANIM_INDEX_BARREL,
		RECEIVER_COVER_PLATE_ANIM	= CUSTOM_ANIM_INDEX_PLATE,
	};

//	------------------------------------------------

	public Dictionary<string, FRAME_OP> g_frame_op_names = new Dictionary<string, FRAME_OP>
	{
		{ "show_mesh",				C.FRAME_OP.SHOW_MESH },
		{ "show_mesh+",				C.FRAME_OP.SHOW_MESH_POS },
		{ "show_mesh-",				C.FRAME_OP.SHOW_MESH_NEG },
		{ "show_mesh-act",			C.FRAME_OP.SHOW_MESH_NEG_ACT },
		{ "show_mesh_if_great",		C.FRAME_OP.SHOW_MESH_IF_GREAT },
		{ "show_mesh_if_great_1",	C.FRAME_OP.SHOW_MESH_IF_GREAT_1 },
		{ "show_mesh_if_great_2",	C.FRAME_OP.SHOW_MESH_IF_GREAT_2 },
		{ "show_mesh_if_great_3",	C.FRAME_OP.SHOW_MESH_IF_GREAT_3 },
		{ "show_mesh_if_great_4",	C.FRAME_OP.SHOW_MESH_IF_GREAT_4 },
		{ "show_mesh_if_great_5",	C.FRAME_OP.SHOW_MESH_IF_GREAT_5 },
		{ "show_mesh_if_great_6",	C.FRAME_OP.SHOW_MESH_IF_GREAT_6 },
		{ "show_mesh_if_great_7",	C.FRAME_OP.SHOW_MESH_IF_GREAT_7 },
		{ "show_mesh_if_great_8",	C.FRAME_OP.SHOW_MESH_IF_GREAT_8 },
		{ "show_mesh_if_great_9",	C.FRAME_OP.SHOW_MESH_IF_GREAT_9 },
		{ "show_mesh_if_great_10",	C.FRAME_OP.SHOW_MESH_IF_GREAT_10 },
		{ "show_mesh_if_great_11",	C.FRAME_OP.SHOW_MESH_IF_GREAT_11 },
		{ "show_mesh_if_great_12",	C.FRAME_OP.SHOW_MESH_IF_GREAT_12 },
		{ "show_mesh_if_great_13",	C.FRAME_OP.SHOW_MESH_IF_GREAT_13 },
		{ "show_mesh_if_great_14",	C.FRAME_OP.SHOW_MESH_IF_GREAT_14 },
		{ "show_mesh_if_great_15",	C.FRAME_OP.SHOW_MESH_IF_GREAT_15 },
		{ "show_mesh_if_great_16",	C.FRAME_OP.SHOW_MESH_IF_GREAT_16 },
		{ "show_mesh_if_great_17",	C.FRAME_OP.SHOW_MESH_IF_GREAT_17 },
		{ "show_mesh_if_great_18",	C.FRAME_OP.SHOW_MESH_IF_GREAT_18 },
		{ "show_mesh_if_great_19",	C.FRAME_OP.SHOW_MESH_IF_GREAT_19 },
		{ "show_mesh_if_great_20",	C.FRAME_OP.SHOW_MESH_IF_GREAT_20 },
		{ "show_mesh_if_great_21",	C.FRAME_OP.SHOW_MESH_IF_GREAT_21 },
		{ "show_mesh_if_great_22",	C.FRAME_OP.SHOW_MESH_IF_GREAT_22 },
		{ "show_mesh_if_great_23",	C.FRAME_OP.SHOW_MESH_IF_GREAT_23 },
		{ "show_mesh_if_great_24",	C.FRAME_OP.SHOW_MESH_IF_GREAT_24 },
		{ "show_mesh_if_great_25",	C.FRAME_OP.SHOW_MESH_IF_GREAT_25 },
		{ "show_mesh_if_great_26",	C.FRAME_OP.SHOW_MESH_IF_GREAT_26 },
		{ "show_mesh_if_great_27",	C.FRAME_OP.SHOW_MESH_IF_GREAT_27 },
		{ "show_mesh_if_great_28",	C.FRAME_OP.SHOW_MESH_IF_GREAT_28 },
		{ "show_mesh_if_great_29",	C.FRAME_OP.SHOW_MESH_IF_GREAT_29 },
		{ "show_mesh_if_great_30",	C.FRAME_OP.SHOW_MESH_IF_GREAT_30 },
		{ "show_mesh_if_great_31",	C.FRAME_OP.SHOW_MESH_IF_GREAT_31 },
		{ "show_mesh_if_great_32",	C.FRAME_OP.SHOW_MESH_IF_GREAT_32 },
		{ "show_mesh_if_not_max",	C.FRAME_OP.SHOW_MESH_IF_NOT_MAX },
		{ "hide_mesh",				C.FRAME_OP.HIDE_MESH },
		{ "hide_mesh+",				C.FRAME_OP.HIDE_MESH_POS },
		{ "hide_mesh-",				C.FRAME_OP.HIDE_MESH_NEG },
		{ "toggle_mesh",			C.FRAME_OP.TOGGLE_MESH },
		{ "toggle_mesh_adv",		C.FRAME_OP.TOGGLE_MESH_ADV },
		{ "show_bullets",			C.FRAME_OP.SHOW_BULLETS },
		{ "hide_bullets",			C.FRAME_OP.HIDE_BULLETS },
		{ "sound",					C.FRAME_OP.SOUND },
		{ "sound+",					C.FRAME_OP.SOUND_POS },
		{ "sound-",					C.FRAME_OP.SOUND_NEG },
		
		{ "sound_disasm",			C.FRAME_OP.SOUND_DISASM },
		{ "sound_asm",				C.FRAME_OP.SOUND_ASM },
		{ "sound_fire",				C.FRAME_OP.SOUND_FIRE },
		{ "sound_suppressor",		C.FRAME_OP.SOUND_SUPPRESSOR },
		{ "flash",					C.FRAME_OP.FLASH },
		{ "custom",					C.FRAME_OP.CUSTOM },
		{ "bullet_anim",			C.FRAME_OP.BULLET_ANIM },
		{ "rotate_cylinder",		C.FRAME_OP.ROTATE_CYLINDER },
		{ "toggle_barrel",			C.FRAME_OP.TOGGLE_BARREL },
		{ "toggle_plate",			C.FRAME_OP.TOGGLE_PLATE },
		{ "spawn_1",				C.FRAME_OP.SPAWN_1 },
		{ "spawn_2",				C.FRAME_OP.SPAWN_2 },
		{ "spawn_1_slow",			C.FRAME_OP.SPAWN_1_SLOW },
		{ "spawn_2_slow",			C.FRAME_OP.SPAWN_2_SLOW },
		{ "hide_mesh_if_custom_mag",C.FRAME_OP.HIDE_MESH_IF_CUSTOM_MAG },
		{ "load_mag",				C.FRAME_OP.LOAD_MAG },
		{ "toggle_texture",			C.FRAME_OP.TOGGLE_TEXTURE },
		{ "toggle_material",		C.FRAME_OP.TOGGLE_MATERIAL },
		{ "replace_material",		C.FRAME_OP.REPLACE_MATERIAL },
		{ "mesh_material",			C.FRAME_OP.MESH_MATERIAL },
		{ "reset_rev_cylinder",		C.FRAME_OP.RESET_REV_CYLINDER },
		{ "set_uv",					C.FRAME_OP.SET_UV },
		{ "set_uv_speed",			C.FRAME_OP.SET_UV_SPEED },
		{ "replace_mesh",			C.FRAME_OP.REPLACE_MESH },
		{ "replace_mesh+",			C.FRAME_OP.REPLACE_MESH_POS },
		{ "replace_mesh-",			C.FRAME_OP.REPLACE_MESH_NEG },
		{ "replace_mesh_toggle",	C.FRAME_OP.REPLACE_MESH_TOGGLE },
		{ "bone_sound",				C.FRAME_OP.BONE_SOUND },
		{ "mesh_anim_enable",		C.FRAME_OP.MESH_ANIM_ENABLE },
		{ "mesh_anim_disable",		C.FRAME_OP.MESH_ANIM_DISABLE },

	};

	/// <summary>
	/// True for the eight sound operations, BONE_SOUND included, and false for every other
	/// FRAME_OP, INVALID among them. A new sound op has to be added to this switch as well as to
	/// FRAME_OP.
	/// </summary>
	public static bool is_sound_op( FRAME_OP op )
	{
		switch( op )
		{
			case FRAME_OP.SOUND:
			case FRAME_OP.SOUND_DISASM:
			case FRAME_OP.SOUND_ASM:
			case FRAME_OP.SOUND_FIRE:
			case FRAME_OP.SOUND_SUPPRESSOR:
			case FRAME_OP.SOUND_POS:
			case FRAME_OP.SOUND_NEG:
			case FRAME_OP.BONE_SOUND:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Exact, case-sensitive lookup with the dictionary's default comparer. A name not in the
	/// table, such as "Sound" or "sound ", gives INVALID (0). A null string makes TryGetValue throw
	/// ArgumentNullException.
	/// </summary>
	public FRAME_OP parse_frame_op( string str )
	{
		FRAME_OP op;
		if( g_frame_op_names.TryGetValue( str, out op ) )
		{
			return op;
		}
		return FRAME_OP.INVALID;
	}

	/// <summary>
	/// Scans the table linearly for the first key whose value matches. Every FRAME_OP except
	/// INVALID has exactly one name, so parse_frame_op(frame_op_str(op)) returns op. INVALID gives
	/// null.
	/// </summary>
	public string frame_op_str( FRAME_OP op )
	{
		foreach( KeyValuePair<string, FRAME_OP> pair in g_frame_op_names )
		{
			if( pair.Value == op )
			{
				return pair.Key;
			}
		}
		return null;
	}

	/// <summary>
	/// Row i pairs with CUSTOM_ANIM_INDEX i, 22 rows in all. The all-zero rows sit at 14, 15, 17
	/// and 18, where they keep later rows aligned: SAFETY stays at 16 and PLATE at 21.
	/// </summary>
	public custom_flag_t[] g_custom_flaggs = {
		new custom_flag_t( GF_OP_STOCK,		DISASM_CUSTOM_STOCK,		H.BTN_OP_STOCK ),
		new custom_flag_t( GF_OP_BAY,		DISASM_CUSTOM_BAYONET,		H.BTN_OP_BAYONET ),
		new custom_flag_t( GF_OP_SUPP,		DISASM_CUSTOM_SUPPRESSOR,	H.BTN_OP_SUPPRESSOR ),
		new custom_flag_t( GF_OP_AUTO,		DISASM_CUSTOM_AUTOMATIC,	H.BTN_OP_AUTO ),
		new custom_flag_t( GF_OP_SCOPE,		DISASM_CUSTOM_SCOPE,		H.BTN_OP_SCOPE ),
		new custom_flag_t( GF_OP_STOCK2,	DISASM_CUSTOM_STOCK2,		H.BTN_OP_STOCK2 ),
		new custom_flag_t( GF_OP_LIGHTER,	DISASM_CUSTOM_LIGHTER,		H.BTN_OP_LIGHTER ),
		new custom_flag_t( GF_OP_LASER,		DISASM_CUSTOM_LASER,		H.BTN_OP_LASER ),
		new custom_flag_t( GF_OP_BAR_EXT,	DISASM_CUSTOM_BARREL_EXT,	H.BTN_OP_BARREL_EXT ),
		new custom_flag_t( GF_OP_BIPOD,		DISASM_CUSTOM_BIPOD,		H.BTN_OP_BIPOD ),
		new custom_flag_t( GF_OP_GRIPS,		DISASM_CUSTOM_GRIPS,		H.BTN_OP_GRIPS ),
		new custom_flag_t( GF_OP_BARREL,	DISASM_CUSTOM_BARREL,		H.BTN_OP_BARREL ),
		new custom_flag_t( GF_OP_SCOPE2,	DISASM_CUSTOM_SCOPE2,		H.BTN_OP_SCOPE2 ),
		new custom_flag_t( GF_OP_BURST,		DISASM_CUSTOM_BURSTFIRE,	0 ),			// no visible button
		new custom_flag_t( 0,0,0 ),														// unused
		new custom_flag_t( 0,0,0 ),														// unused
		new custom_flag_t( GF_OP_SAFETY,	DISASM_CUSTOM_SAFETY,		H.BTN_OP_SAFETY ),
		new custom_flag_t( 0,0,0 ),														// unused
		new custom_flag_t( 0,0,0 ),														// unused
		new custom_flag_t( GF_OP_EXTRA1,	DISASM_CUSTOM_EXTRA1,		H.BTN_OP_EXTRA1 ),
		new custom_flag_t( GF_OP_EXTRA2,	DISASM_CUSTOM_EXTRA2,		H.BTN_OP_EXTRA2 ),
		new custom_flag_t( GF_OP_PLATE,		DISASM_CUSTOM_PLATE,		H.BTN_OP_PLATE ),
	};
	
	/// <summary>
	/// Walks the rows in index order and returns the first whose save_flag equals the argument, or
	/// null when none does. The match is by whole value, so a combined mask of two bits matches no
	/// row that holds a single bit.
	/// </summary>
	public custom_flag_t custom_flag_by_save_flag( uint save_flag )
	{
		foreach( custom_flag_t flag in g_custom_flaggs )
		{
			if( flag.save_flag == save_flag )
			{
				return flag;
			}
		}
		return null;
	}

	//------------------------------------------------

	public const uint MESH_HIGHLIGHTED					= (1<<3);
	/// <summary>
	/// MESH_* flags are single bits of one uint. Bits 21 and 27 are left free here and are taken by
	/// the SF_* flags below.
	/// </summary>
	public const uint MESH_VIRTUAL						= (1<<4);
	public const uint MESH_DISABLE_ALL_ANIMS			= (1<<11);
	public const uint MESH_DISABLE_SELF_ANIM			= (1<<12);
	public const uint MESH_INTERNAL						= (1<<16);
	public const uint MESH_INTERNAL_ALWAYS				= (1<<17);
	public const uint MESH_INTERNAL_HIDDEN				= (1<<18);
	public const uint MESH_XRAY_1						= (1<<22);
	public const uint MESH_XRAY_2						= (1<<23);
	public const uint MESH_XRAY_3						= (1<<24);
	public const uint MESH_XRAY_4						= (1<<25);
	public const uint MESH_CUT_AWAY						= (1<<26);
	public const uint MESH_INVISIBLE					= (1<<28);
	public const uint MESH_ARROW						= (1<<29);
	public const uint MESH_BLINKED						= (1<<30);
	/// <summary>
	/// 1U is needed because 1&lt;&lt;31 is a negative int constant, which C# does not convert
	/// implicitly to uint.
	/// </summary>
	public const uint MESH_IGNORE_BOX					= (1U<<31);

	/// <summary>
	/// SF_HOTPARTS and SF_INVISIBLE reuse MESH_* bits. SF_SUBTREE_DETACHED (bit 21) and SF_EXPLODED
	/// (bit 27) take bits no MESH_* flag uses.
	/// </summary>
	public const uint SF_HOTPARTS						= MESH_HIGHLIGHTED;
	public const uint SF_INVISIBLE						= MESH_INVISIBLE;
	public const uint SF_SUBTREE_DETACHED				= (1<<21);
	public const uint SF_EXPLODED						= (1<<27);

	/// <summary>
	/// Maps upper-case names to MESH_* bits, with case-sensitive keys. MESH_CUT_AWAY and the SF_*
	/// flags have no entry, so they cannot be named here.
	/// </summary>
	public Dictionary<string,uint> mesh_flags_dict = new Dictionary<string,uint>
	{
		{ "VIRTUAL",			MESH_VIRTUAL },
		{ "HIGHLIGHTED",		MESH_HIGHLIGHTED },
		{ "DISABLE_ALL_ANIMS",	MESH_DISABLE_ALL_ANIMS },
		{ "DISABLE_SELF_ANIM",	MESH_DISABLE_SELF_ANIM },
		{ "INTERNAL",			MESH_INTERNAL },
		{ "INTERNAL_ALWAYS",	MESH_INTERNAL_ALWAYS },
		{ "INTERNAL_HIDDEN",	MESH_INTERNAL_HIDDEN },
		{ "XRAY_1",				MESH_XRAY_1 },
		{ "XRAY_2",				MESH_XRAY_2 },
		{ "XRAY_3",				MESH_XRAY_3 },
		{ "XRAY_4",				MESH_XRAY_4 },
		{ "INVISIBLE",			MESH_INVISIBLE },
		{ "ARROW",				MESH_ARROW },
		{ "BLINKED",			MESH_BLINKED },
		{ "IGNORE_BOX",			MESH_IGNORE_BOX },
		
		
	};

	//------------------------------------------------

	public const uint DA_MESH_DETACHED			= (1<<0);
	/// <summary>
	/// Labels are drawn for parts carrying this bit, the one set while a part is taken off.
	/// </summary>
	public const uint H_FLAG_DISPLAY_LABEL		= DA_MESH_DETACHED;
	public const uint DA_MESH_SOLID				= (1<<1);	// part of main solid body
	/// <summary>
	/// The three FOLLOW bits, 2 to 4, form DA_MESH_FOLLOW (0x1C).
	/// </summary>
	public const uint DA_MESH_FOLLOW_NON		= (1<<2);
	public const uint DA_MESH_FOLLOW_PAN		= (1<<3);
	public const uint DA_MESH_FOLLOW_ROT		= (1<<4);
	/// <summary>
	/// A nonzero (flags &amp; DA_MESH_FOLLOW) means at least one follow mode is set. It does not
	/// tell which one.
	/// </summary>
	public const uint DA_MESH_FOLLOW			= (DA_MESH_FOLLOW_NON | DA_MESH_FOLLOW_PAN | DA_MESH_FOLLOW_ROT);
	public const uint DA_MESH_AF_SPEC			= (1<<5);
	public const uint DA_MESH_AF2_SPEC			= (1<<6);
	public const uint DA_MESH_FULL_ANIM			= (1<<7);	// full detach/attach(True rotation)
	public const uint DA_MESH_ASM_FOLLOW_NON	= (1<<8);
	public const uint DA_MESH_ASM_FOLLOW_PAN	= (1<<9);
	public const uint DA_MESH_ASM_FOLLOW_ROT	= (1<<10);
	/// <summary>
	/// Bits 8 to 10 combine to 0x700, the assembly-time counterpart of DA_MESH_FOLLOW.
	/// </summary>
	public const uint DA_MESH_ASM_FOLLOW		= (DA_MESH_ASM_FOLLOW_NON | DA_MESH_ASM_FOLLOW_PAN | DA_MESH_ASM_FOLLOW_ROT);
	public const uint DA_MESH_FOLLOW_AUTO		= (1<<11);	// pick random
	public const uint DA_MESH_DISABLE_ANIMS	= (1<<12);
	public const uint DA_MESH_DOUBLE_RADIUS	= (1<<13);
	public const uint DA_MESH_TRIPLE_RADIUS	= (1<<14);
	public const uint DA_MESH_HALF_RADIUS		= (1<<15);
	public const uint DA_MESH_QUART_RADIUS		= (1<<16);
	public const uint DA_MESH_OCT_RADIUS		= (1<<17);
	/// <summary>
	/// Bits 13 to 17, 0x3E000, cover all five radius flags.
	/// </summary>
	public const uint DA_MESH_CAM_RADIUS		= (1<<13) | (1<<14) | (1<<15) | (1<<16) | (1<<17);
	public const uint DA_MESH_NON_DETACH		= (1<<18);
	public const uint DA_MESH_PRIORITY			= (1<<19);
	public const uint DA_MESH_COMPANIONS		= (1<<20);
	public const uint DA_MESH_SEPARATE			= (1<<21);
	public const uint DA_MESH_COMPHOST			= (1<<22);	// mesh has uv animated components
	public const uint DA_MESH_FOCUSARROWS		= (1<<23);	// forced focus arrows (only configured)

	public const uint DA_MESH_HIDEDETACHED2	= (1<<25);	// fake: focus_hint flags transfered to center of mass
	
	/// <summary>
	/// Each active flag is its radius flag moved up 13 bits, so DOUBLE lands on bit 26 (0x2000
	/// &lt;&lt; 13 = 0x4000000) and OCT on bit 30. Shifting an active value right by 13 gives back
	/// the plain flag. This only works while bits 26 to 30 stay free of other DA_MESH_* flags.
	/// </summary>
	public const uint DA_MESH_DOUBLE_RADIUS_A	= (DA_MESH_DOUBLE_RADIUS << 13);	// active flavours
	public const uint DA_MESH_TRIPLE_RADIUS_A	= (DA_MESH_TRIPLE_RADIUS << 13);
	public const uint DA_MESH_HALF_RADIUS_A	= (DA_MESH_HALF_RADIUS << 13);
	public const uint DA_MESH_QUART_RADIUS_A	= (DA_MESH_QUART_RADIUS << 13);
	public const uint DA_MESH_OCT_RADIUS_A		= (DA_MESH_OCT_RADIUS << 13);
	/// <summary>
	/// This is DA_MESH_CAM_RADIUS &lt;&lt; 13, bits 26 to 30 (0x7C000000).
	/// </summary>
	public const uint DA_MESH_CAM_RADIUS_A		= (DA_MESH_DOUBLE_RADIUS_A |
												   DA_MESH_TRIPLE_RADIUS_A |
												   DA_MESH_HALF_RADIUS_A |
												   DA_MESH_QUART_RADIUS_A |
												   DA_MESH_OCT_RADIUS_A);

//-------- Runtime flags

	public const uint DA_MESH2_NO_SMOOTH			= (1<<0);
	/// <summary>
	/// DA_MESH2_* flags form a separate word from DA_MESH_*, so their low bits do not clash with
	/// the DA_MESH_* flags of the same values.
	/// </summary>
	public const uint DA_MESH2_SOLO_BOX				= (1<<1);
	public const uint DA_MESH2_SOLO_BOX2			= (1<<2);
	public const uint DA_MESH2_SHOWALLCHILDS		= (1<<3);
	public const uint DA_MESH2_DISABLEXRAYI		= (1<<4);
	public const uint DA_MESH2_NO3DTEXT			= (1<<5);
	public const uint DA_MESH2_DISABLE_ANIMS_BURST	= (1<<6);
	public const uint DA_MESH2_HIGHLIGHTED_BOX		= (1<<7);
	public const uint DA_MESH2_DISABLE_ANIMS_SINGLE= (1<<8);
	public const uint DA_MESH2_CHAINED				= (1<<9);
	public const uint DA_MESH2_FOCUSARROWSONLY		= (1<<10);
	public const uint DA_MESH2_XRAY_CHILDS			= (1<<11);
	public const uint DA_MESH2_FIELD_STRIP			= (1<<12);

	public const uint MAGFLAG_TRANSPARENT			= (1<<0);

	
	//---------------------------------------------------

	//-- id's:
	public enum H
	{
		/// <summary>
		/// INVALID_ID and AUTO_ID are negative sentinels, and NONE is 0. From BTN_PAUSE = 1 every
		/// member without an initializer is one more than the one before, so BTN_HINT is 2.
		/// Inserting a member anywhere above the aliases renumbers every later id.
		/// </summary>
		INVALID_ID = -999,
		AUTO_ID = -1,
		NONE = 0,			// no button
		BTN_PAUSE = 1,
		BTN_HINT,
		BTN_MULTIHINT,
		BTN_FOCUS,
		BTN_XRAY,
		BTN_BACK,
		BTN_LABELS,
		BTN_CLEAR,
		BTN_ACTIVATE,
		BTN_CASUAL,
		STR_ALIAS,
		STR_PARTS,
		STR_MODE,
		STR_NAME,
		LNK_NOBLE,


		BTN_DEPENDSON,
		BTN_MAGAZINE,

		/// <summary>
		/// Their order differs from CUSTOM_ANIM_INDEX_*, since PLATE comes right after LIGHTER
		/// here. g_custom_flaggs pairs each button with its index explicitly rather than by offset.
		/// </summary>
		BTN_OP_STOCK,
		BTN_OP_BAYONET,
		BTN_OP_SUPPRESSOR,
		BTN_OP_AUTO,
		BTN_OP_SCOPE,
		BTN_OP_STOCK2,
		BTN_OP_LIGHTER,
		BTN_OP_PLATE,
		BTN_OP_LASER,
		BTN_OP_BARREL_EXT,
		BTN_OP_BIPOD,
		BTN_OP_GRIPS,
		BTN_OP_BARREL,
		BTN_OP_SCOPE2,
		BTN_OP_SAFETY,
		BTN_OP_EXTRA1,
		BTN_OP_EXTRA2,

		STR_BULLETS,

		BTN_ROTATE,
		BTN_XRAY4,
		BTN_FIRE,
		BTN_RELOAD,
		BTN_UNLOAD,
		BTN_SLOW,
		BTN_HOTPARTS,
		BTN_CUTAWAY,
		
		//-- hi scores screen:
		LIST_HISCORES,
		BTN_CLOSE_HISCORES,
		BTN_REFRESH_HISCORES,
		TEXT_FIELD,			// test edit field
		BTN_SHUFFLE,
		BTN_COCKING,
		
		//-- login screen:
		NAME_FIELD,
		L_EMAIL_FIELD,
		L_PASS_FIELD,
		PASS_FIELD2,
		AUTO_LOGIN,
		R_EMAIL_FIELD,
		R_PASS_FIELD,
		WINDOW_BLUR,

		//-- charts screen:
		LIST_CHARTS,
		BTN_CLOSE_CHARTS,
		BTN_REFRESH_CHARTS,

		SUBSCRIBE,


		//-- hi scores range
		BTN_HISCORE_ALL_TIME,
		BTN_HISCORE_MONTH,
		BTN_HISCORE_WEEK,
		BTN_HISCORE_DAY,

		//-- charts range
		BTN_CHARTS_WORLD,
		BTN_CHARTS_COUNTRY,
		BTN_CHARTS_FRIENDS,

		//-- hi scores platform
		BTN_HISCORE_ALL_PLATF,
		BTN_HISCORE_UNITY,
		BTN_HISCORE_PC,
		BTN_HISCORE_MAC,
		BTN_HISCORE_IPHONE,
		BTN_HISCORE_IPAD,
		BTN_HISCORE_ANDROID,

		/// <summary>
		/// Eight consecutive ids, the same count as MAX_CUSTOM_ICONS. BTN_OP_ARR_1 + n reaches the
		/// n-th after it while the block stays contiguous.
		/// </summary>
		BTN_OP_ARR_1,
		BTN_OP_ARR_2,
		BTN_OP_ARR_3,
		BTN_OP_ARR_4,
		BTN_OP_ARR_5,
		BTN_OP_ARR_6,
		BTN_OP_ARR_7,
		BTN_OP_ARR_8,

//-- top main menu strip:
		BTN_FIELD_STRIP,
		/// <summary>
		/// This strip, BTN_FIELD_STRIP through BTN_MODEL_INFO, lists the modes in MODE order.
		/// </summary>
		BTN_DISASSEMBLY,
		BTN_ASSEMBLY,
		BTN_OPERATE,
		BTN_GAME,
		BTN_SUPER_GAME,
		BTN_MODEL_INFO,
		BTN_HI_SCORES,
		BTN_SHOOTING_RANGE,

//-- settings menu:
		CM_REGISTER,
		CM_EMAIL,
		CM_MAP,
		CM_CATALOGUE,
		CM_ACCOUNT,
		CM_CHARTS,
		CM_STORE,
		CM_SETTINGS,
		CM_LOGOUT,
		CM_NOBLE,

//-- bottom main menu strip:
		ZOOM_OUT,			// aka left
		ZOOM_IN,			// aka right
		FOCUS,
		FULLSCREEN,
		REFRESH_FRIENDS,
		SCREENSHOT,
		SNIPER,
		
		BTN_PURCHASE,		// 1
		BTN_PURCHASE2,		// 2
		
		ADD_POINTS,
		ADD_CREDITS,
		
		STATS_LIST,
		
		FRIENDS_LIST,
		BTN_ADD_FRIEND,
		BTN_DEL_FRIEND,
		
		BTN_FRIENDS,
		BTN_FRIENDS_PREV,
		BTN_FRIENDS_NEXT,
		BTN_FRIENDS_REFRESH,
		
		BTN_FEATURED,
		
		/// <summary>
		/// Twenty consecutive ids. FRIENDS_ICO1 aliases BTN_FRIEND_1, so FRIENDS_ICO1 + k is
		/// BTN_FRIEND_(k+1) for k from 0 to 19.
		/// </summary>
		BTN_FRIEND_1,
		BTN_FRIEND_2,
		BTN_FRIEND_3,
		BTN_FRIEND_4,
		BTN_FRIEND_5,
		BTN_FRIEND_6,
		BTN_FRIEND_7,
		BTN_FRIEND_8,
		BTN_FRIEND_9,
		BTN_FRIEND_10,
		BTN_FRIEND_11,
		BTN_FRIEND_12,
		BTN_FRIEND_13,
		BTN_FRIEND_14,
		BTN_FRIEND_15,
		BTN_FRIEND_16,
		BTN_FRIEND_17,
		BTN_FRIEND_18,
		BTN_FRIEND_19,
		BTN_FRIEND_20,
		
		//-- model info screen embedded into console:
		MI_CLOSE,
		MI_HIDE,
		MI_SHOW,
		MI_DESCR,
		MI_TABLE,
		MI_INFO,
		MI_SPECS,
		MI_TEXT,
		MI_LABEL,

		MI_THUMBS,

		BUY_EXP_1,
		BUY_CR_1,
		BUY_EXP_2,
		BUY_CR_2,
		BUY_EXP_3,
		BUY_CR_3,
		BUY_EXP_4,
		BUY_MAP,
		BUY_LIFETIME,

		NEW_MODEL_UNLOCK,
		NEW_MODEL_UNLOCK2,
		NEW_MODEL_BUY_LIFETIME,
		NEW_MODEL_SELECT,
		NEW_MODEL_REGISTER,
		
//-- catalogue screen:
		CAT_CLOSE,
		CAT_LIST,
		CAT_SEARCH,
		CAT_SEARCH_LIST,
		CAT_SEARCH_FIELD,
		CAT_NEW,
		CAT_POPULAR,
		CAT_SHOOTING,
		CAT_TABLE,
		CAT_ALPHABET,
		CAT_TYPE,
		CAT_TIME,
		CAT_COUNTRY,
		CAT_MANUFACT,
		CAT_OPENED,
		CAT_BONUS,
		
//-- popup menu:
		LATEST_MODELS,
		
//--tutorial
		TUTORIAL_WAIT_TEXT,
		
		DISASM_OPER_MARKS,
		
		HIDE_PROGRESS,
		NEXT_HINT,
		
		BTN_SPECIAL_MISSION,
		BTN_FRIEND_PAGE,
		BTN_QUIZZ,
		BTN_PERMISSIONS,
		BUY_BOOSTER,
		
		FRIENDS_CHART,
		FRIENDS_CHART_CLOSE,
		FACEBOOK,
		TELL,
		FEATURED_1,
		FEATURED_2,			// notes text area

		//-- other names for ids above; kept last so no member after them is renumbered:
		BASE_HUD_MAIN_BOX = LIST_HISCORES,
		BASE_CHARTS_MAIN_BOX = LIST_CHARTS,
		CAT_GUNS = CAT_ALPHABET,
		CAT_MAPS = CAT_SHOOTING,
		FRIENDS_ICO1 = BTN_FRIEND_1,
		
	};



	//	------------------------------------------------

	public static C me = new C();

	//-- model_object.cs:
	
	public static uint FOM_EXCL_MAG_0		= 1;
	/// <summary>
	/// These are static fields, not constants, so they can be reassigned at run time. Each is one
	/// bit, from 1 to 8.
	/// </summary>
	public static uint FOM_EXCL_MAG_1		= 2;
	public static uint FOM_EXCL_MAG_2		= 4;
	public static uint FOM_EXCL_MAG_3		= 8;
	/// <summary>
	/// The OR of 1, 2, 4 and 8, which is 15. It is computed once during static initialization, so
	/// later writes to the FOM_EXCL_MAG_* fields do not change it.
	/// </summary>
	public static uint FOM_MAG_MASK		= FOM_EXCL_MAG_0 |
										 FOM_EXCL_MAG_1 |
										 FOM_EXCL_MAG_2 |
										 FOM_EXCL_MAG_3;


	//-- game_console fake owners:
	public static uint OWNER_MODEL_PANEL		= 1001;
	/// <summary>
	/// The ids run consecutively from 1001 to 1024, starting with OWNER_MODEL_PANEL. Like FOM_*,
	/// they are mutable statics rather than constants.
	/// </summary>
	public static uint OWNER_COMMON			= 1002;
	public static uint OWNER_GRID				= 1003;
	public static uint OWNER_HISCRORES			= 1004;
	
	public static uint OWNER_CHARTS			= 1005;
	public static uint OWNER_FRIENDS			= 1006;
	public static uint OWNER_MODEL_INFO		= 1007;
	public static uint OWNER_ACCOUNT			= 1008;
	
	public static uint OWNER_STORE				= 1009;
	public static uint OWNER_PURCHASES			= 1010;
	
	public static uint OWNER_NEW_MODEL			= 1011;
	public static uint OWNER_SUBMIT_NAME		= 1012;
	public static uint OWNER_LOGIN				= 1013;
	public static uint OWNER_FRIEND_NAME		= 1014;
	
	public static uint OWNER_CATALOGUE			= 1015;
	public static uint OWNER_CAT_SEARCH		= 1016;
	public static uint OWNER_REGISTER			= 1017;
	public static uint OWNER_SETTINGS			= 1018;
	public static uint OWNER_DISASM_STARTING		= 1019;
	public static uint OWNER_INGAME_PAUSE		= 1020;
	public static uint OWNER_DISASM_HUD			= 1021;
	public static uint OWNER_DISASM_SCORES		= 1022;
	public static uint OWNER_QUIZZ				= 1023;
	public static uint OWNER_PRIZE_FOR_POST		= 1024;

	/// <summary>
	/// These are objects, not numbers. Each C instance creates its own two, so they compare as
	/// distinct references.
	/// </summary>
	public owner_t OWNER_BURST_EXTRA	= new owner_t();
	public owner_t OWNER_999			= new owner_t();

	public bool dbg1;
	public bool dbg2;
	public bool dbg3;

	//-- colors:
	public Color link_color			= new Color( 0.4117647f, 0.6784314f, 1.0f, 1.0f );
	/// <summary>
	/// The Color fields are public and not readonly. Color is a struct, so a reader gets a copy,
	/// but assigning a new value through C.me changes what every later reader gets.
	/// </summary>
	public Color link_hover_color	= new Color( 0.6156863f, 1.0f, 1.0f, 1.0f );

	/// <summary>
	/// The suffix is the alpha in percent: white_85 has alpha 0.85 and white_2 has 0.02. The same
	/// rule holds for the yellow, green, red, black and golden sets.
	/// </summary>
	public Color white_100	= new Color( 1.0f, 1.0f, 1.0f, 1.0f );
	public Color white_90	= new Color( 1.0f, 1.0f, 1.0f, 0.9f );
	public Color white_85	= new Color( 1.0f, 1.0f, 1.0f, 0.85f );
	public Color white_80	= new Color( 1.0f, 1.0f, 1.0f, 0.8f );
	public Color white_75	= new Color( 1.0f, 1.0f, 1.0f, 0.75f );
	public Color white_70	= new Color( 1.0f, 1.0f, 1.0f, 0.7f );
	public Color white_65	= new Color( 1.0f, 1.0f, 1.0f, 0.65f );
	public Color white_60	= new Color( 1.0f, 1.0f, 1.0f, 0.6f );
	public Color white_50	= new Color( 1.0f, 1.0f, 1.0f, 0.5f );
	public Color white_40	= new Color( 1.0f, 1.0f, 1.0f, 0.4f );
	public Color white_25	= new Color( 1.0f, 1.0f, 1.0f, 0.25f );
	public Color white_20	= new Color( 1.0f, 1.0f, 1.0f, 0.2f );
	public Color white_15	= new Color( 1.0f, 1.0f, 1.0f, 0.15f );
	public Color white_10	= new Color( 1.0f, 1.0f, 1.0f, 0.1f );
	public Color white_5	= new Color( 1.0f, 1.0f, 1.0f, 0.05f );
	public Color white_2	= new Color( 1.0f, 1.0f, 1.0f, 0.02f );

	public Color yellow_50	= new Color( 1.0f, 1.0f, 0.0f, 0.5f );
	public Color yellow_70	= new Color( 1.0f, 1.0f, 0.0f, 0.7f );
	public Color yellow_80	= new Color( 1.0f, 1.0f, 0.0f, 0.8f );
	public Color yellow_90	= new Color( 1.0f, 1.0f, 0.0f, 0.9f );
	public Color yellow_100	= new Color( 1.0f, 1.0f, 0.0f, 1.0f );

	public Color green_90	= new Color( 0.0f, 1.0f, 0.0f, 0.9f );
	public Color green_80	= new Color( 0.0f, 1.0f, 0.0f, 0.8f );
	public Color green_75	= new Color( 0.0f, 1.0f, 0.0f, 0.75f );
	public Color green_65	= new Color( 0.0f, 1.0f, 0.0f, 0.65f );
	public Color green_50	= new Color( 0.0f, 1.0f, 0.0f, 0.5f );
	public Color green_40	= new Color( 0.0f, 1.0f, 0.0f, 0.4f );
	public Color green_30	= new Color( 0.0f, 1.0f, 0.0f, 0.3f );
	public Color green_25	= new Color( 0.0f, 1.0f, 0.0f, 0.25f );

	public Color dark_red		= new Color( 0.5f, 0.0f, 0.0f, 1.0f );
	public Color dark_red_75	= new Color( 0.5f, 0.0f, 0.0f, 0.75f );
	public Color dark_red_50	= new Color( 0.5f, 0.0f, 0.0f, 0.5f );
	public Color dark_red_25	= new Color( 0.5f, 0.0f, 0.0f, 0.25f );

	public Color red_100	= new Color( 1.0f, 0.0f, 0.0f, 1.0f );
	public Color red_80		= new Color( 1.0f, 0.0f, 0.0f, 0.8f );
	public Color red_75		= new Color( 1.0f, 0.0f, 0.0f, 0.75f );
	public Color red_60		= new Color( 1.0f, 0.0f, 0.0f, 0.6f );
	public Color red_50		= new Color( 1.0f, 0.0f, 0.0f, 0.5f );
	public Color red_25		= new Color( 1.0f, 0.0f, 0.0f, 0.25f );

	public Color black_80	= new Color( 0.0f, 0.0f, 0.0f, 0.8f );
	public Color black_75	= new Color( 0.0f, 0.0f, 0.0f, 0.75f );
	public Color black_60	= new Color( 0.0f, 0.0f, 0.0f, 0.6f );
	public Color black_50	= new Color( 0.0f, 0.0f, 0.0f, 0.5f );
	public Color black_40	= new Color( 0.0f, 0.0f, 0.0f, 0.4f );
	public Color black_30	= new Color( 0.0f, 0.0f, 0.0f, 0.3f );
	public Color black_25	= new Color( 0.0f, 0.0f, 0.0f, 0.25f );
	public Color black_15	= new Color( 0.0f, 0.0f, 0.0f, 0.15f );
	public Color black_10	= new Color( 0.0f, 0.0f, 0.0f, 0.1f );

	public Color golden_100	= new Color( 1.0f, 0.8f, 0.0f, 1.0f );
	public Color golden_75	= new Color( 1.0f, 0.8f, 0.0f, 0.75f );

	/// <summary>
	/// Both have alpha 0, unlike the named colors above, which all have nonzero alpha.
	/// </summary>
	public Color highligted_color	= new Color( 1.0f, 0.5f, 0.1f, 0.0f );
	public Color hotparts_color		= new Color( 0.0f, 0.5f, 0.0f, 0.0f );
	public Color sg_color			= new Color( 1.0f, 0.75f, 0.25f, 1.0f );
	public Color label_3d_color		= new Color( 1.0f, 1.0f, 1.0f, 1.0f );
	
	//-- shooting.cs:
	public const int MAX_SCORE		= 150000;
	
	//-- sg_const.h:
	public static float MAX_TIME( int total_parts )
	{
		// The thresholds are strict. 301 parts or more give 60, 201 to 300 give 30, and anything
		// lower, including 0 or a negative count, gives 15. Example: 300 parts fall to the middle
		// branch and return 30.0f.
		if( total_parts > 300 )
		{
			return 60.0f;
		}
		else if( total_parts > 200 )
		{
			return 30.0f;
		}
		else
		{
			return 15.0f;
		}

	}
	/// <summary>
	/// Achievement indices 0 to 18. Each one is both a slot in achs and a bit position in
	/// ach_info_t.flag.
	/// </summary>
	public const int ACH_0_DISASM			= 0;
	public const int ACH_1_ASM				= 1;
	public const int ACH_2_OPER			= 2;
	public const int ACH_3_GAME			= 3;
	public const int ACH_4_NOHINT			= 4;
	public const int ACH_5_TOP3			= 5;
	public const int ACH_6_TIME1			= 6;
	public const int ACH_7_TIME2			= 7;
	public const int ACH_8_TIME3			= 8;
	public const int ACH_9_SUPER			= 9;
	public const int ACH_10_SNIPER			= 10;
	public const int ACH_11_CHAMP			= 11;
	public const int ACH_12_FULL			= 12;
	public const int ACH_13_FIELD_STRIP	= 13;
	public const int ACH_14_MODES			= 14;
	public const int ACH_15_SR_1			= 15;
	public const int ACH_16_SR_2			= 16;
	public const int ACH_17_SR_3			= 17;
	public const int ACH_18_SR_4			= 18;
	
	/// <summary>
	/// The count of indices, 19, which sizes achs. A new achievement needs a new index, a higher
	/// ACH_MAX and a constructor entry.
	/// </summary>
	public const int ACH_MAX				= 19;
	
	/// <summary>
	/// One achievement. index and flag derive from the same number, and pic is stored as given.
	/// </summary>
	public class ach_info_t
	{
		public int index;
		public int flag;
		public string id;
		public int pic;
		
		public ach_info_t( int _index, string _id, int _pic )
		{
			index = _index;
			// One bit per achievement: index 18 gives 262144. C# masks an int shift count to five
			// bits, so index 31 would give int.MinValue and index 32 would wrap back to 1.
			flag = 1 << index;
			id = _id;
			pic = _pic;
		}
		public string title()
		{
			// Builds the key from the index alone, so index 6 yields "ach_6_title".
			return "ach_"+index+"_title";
		}
	};
	public ach_info_t[] achs = new ach_info_t[ ACH_MAX ];

	/// <summary>
	/// Fills all 19 slots, so no entry of achs is null after construction. In every row the index
	/// argument equals the slot. pic values skip 6 and 13, and entries 12 to 14 use -1.
	/// </summary>
	public C()
	{
		achs[ 0 ]	= new ach_info_t( 0,	"ACH_0_DISASM",			0 );
		achs[ 1 ]	= new ach_info_t( 1,	"ACH_1_ASM",			1 );
		achs[ 2 ]	= new ach_info_t( 2,	"ACH_2_OPER",			2 );
		achs[ 3 ]	= new ach_info_t( 3,	"ACH_3_GAME",			3 );
		achs[ 4 ]	= new ach_info_t( 4,	"ACH_4_NOHINT",			4 );
		achs[ 5 ]	= new ach_info_t( 5,	"ACH_5_TOP3",			5 );
		achs[ 6 ]	= new ach_info_t( 6,	"ACH_6_TIME1",			7 );
		achs[ 7 ]	= new ach_info_t( 7,	"ACH_7_TIME2",			8 );
		achs[ 8 ]	= new ach_info_t( 8,	"ACH_8_TIME3",			9 );
		achs[ 9 ]	= new ach_info_t( 9,	"ACH_9_SUPER",			10 );
		achs[ 10 ]	= new ach_info_t( 10,	"ACH_10_SNIPER",		11 );
		achs[ 11 ]	= new ach_info_t( 11,	"ACH_11_CHAMP",			12 );
		achs[ 12 ]	= new ach_info_t( 12,	"ACH_12_FULL",			-1 );
		achs[ 13 ]	= new ach_info_t( 13,	"ACH_13_FIELD_STRIP",	-1 );
		achs[ 14 ]	= new ach_info_t( 14,	"ACH_14_MODES",			-1 );
		achs[ 15 ]	= new ach_info_t( 15,	"ACH_15_SR_1",			14 );
		achs[ 16 ]	= new ach_info_t( 16,	"ACH_16_SR_2",			15 );
		achs[ 17 ]	= new ach_info_t( 17,	"ACH_17_SR_3",			16 );
		achs[ 18 ]	= new ach_info_t( 18,	"ACH_18_SR_4",			17 );
	}


//-- button.cs styles:
	public const uint BTN_STYLE_LOADER	= (1<<8);
	public const uint BTN_STYLE_DISASM		= (1<<5);



	/// <summary>
	/// Implicit values from 0 in declaration order, so inserting a member renumbers all later ones.
	/// </summary>
	public enum SERVER_QUERY
	{
		LOGIN,
		LOGIN_BY_CLIENT,
		GET,
		DEBUG_LOCK,
		DEBUG_UNLOCK,
		
		DEBUG_GIVE_POINTS,
		DEBUG_GIVE_CREDITS,
		DEBUG_ALL_ACHS,
		
		SERVER_CMD,
		SERVER_SET_VER,
		
		SERVER_INC_INFO,
		SERVER_INC_MODEL,

		PREF,
		PREFS_ACC,
		CLEAR_PREF,
		DETAILS,
		GET_ACCOUNT,

		FINISH,
		FINISH_SHOOTING,
		OPER_ACH,
		UNLOCK,
		
		GET_HISCORES,
		GET_CHARTS,

		GAME_TIME,
		DEMO_TIME,

		ADD_FRIEND,
		DELETE_FRIEND,

		SELECT_FRIEND,
		GET_INFO,
		
		NEWS_READED,
		GET_PURCHASES,
		REGISTER,
		PROMO,
		GET_SHOOTING,
		TUTORIAL_STAGE,
		CANCEL_TUTORIAL,
		GET_FRIENDS,
		
		ACC_EDIT,
		ACC_RESET,
		ACC_DELETE,
		ACC_NAME,
		ACC_EMAIL,
		ACC_PASSWORD,
		ACC_IMPORT,
		
		GET_VK_ORDER,
		
		UNLOCK_MODES,
		INC_SHOOTING,
		SPECIAL_MISSION,
		
		QUIZZ_START,
		QUIZZ_FINISH,
		DEBUG_RESET_QUIZZ,
		DEBUG_BOOSTER,
		
		PERMISSIONS_ASKED,
		PROCESS_KONG_PURCHASE,
		
		PREPARE_FACEBOOK_PURCHASE,
		PROCESS_FACEBOOK_PURCHASE,
		CANCEL_FACEBOOK_PURCHASE,
		FACEBOOK_PURCHASE_ERROR,
		UNLOCK_TELL_PRIZE,
		
	};




	//-- button.cs:
	public const uint LABEL_STYLE_DISASM	= 0x181026;

	/// <summary>
	/// Three separate bits, 16 to 18, so groups can be combined in one mask.
	/// </summary>
	public const uint EVENTS_GROUP_INGAME	= 0x00010000;
	public const uint EVENTS_GROUP_MENU		= 0x00020000;
	public const uint EVENTS_GROUP_LOADER	= 0x00040000;


	//--------------------------------
	//-- VK styles:
	
	public const int VK_notify			= 1;		
	/// <summary>
	/// Each VK_* value is a distinct power of two, so several can be ORed into one int. 512 and
	/// 16384 are not used, and the constants are not listed in numeric order.
	/// </summary>
	public const int VK_friends		= 2;
	public const int VK_photos			= 4;		
	public const int VK_audio			= 8;		
	public const int VK_video			= 16;		
	public const int VK_docs			= 131072;		
	public const int VK_notes			= 2048;		
	public const int VK_pages			= 128;		
	public const int VK_link			= 256;		
	public const int VK_status			= 1024;	
	public const int VK_offers			= 32;		
	public const int VK_questions		= 64;		
	public const int VK_wall			= 8192;	
	public const int VK_groups			= 262144;	
	public const int VK_messages		= 4096;	
	public const int VK_notifications	= 524288;	
	public const int VK_stats			= 1048576;	
	public const int VK_ads				= 32768;		
	public const int VK_offline			= 65536;	

	//--------------------------------
	//-- Steam styles:

	public const uint SOCIAL_FEATURE_FRIENDS 				= (1 << 0);
	/// <summary>
	/// One bit each, 0 to 7, for combining features into one uint mask.
	/// </summary>
	public const uint SOCIAL_FEATURE_FRIEND_PAGE			= (1 << 1);
	public const uint SOCIAL_FEATURE_SCREENSHOTS			= (1 << 2);
	public const uint SOCIAL_FEATURE_FRIENDS_NOT_APP_USERS	= (1 << 3);
	public const uint SOCIAL_FEATURE_ADD_FRIENDS 			= (1 << 4);
	public const uint SOCIAL_FEATURE_WALL_POSTS 			= (1 << 5);
	public const uint SOCIAL_FEATURE_PRIZE_FOR_POST 		= (1 << 6);
	public const uint SOCIAL_FEATURE_REFRESH_FRIENDS 		= (1 << 7);
	
	//-- client command
	public enum CC
	{
		/// <summary>
		/// Implicit values from 0, so the numeric value of each command depends on its position in
		/// this list.
		/// </summary>
		HELP,
		HELP2,
		CLEAR,
		MODULES,
		REG,
		SET,
		CVARS,
		INFO,
		BUNDLE,
		MODELS,
		MODEL_INFO,
		EXEC,
		ALIAS,
		ECHO,
		LANG,
		WINDOW,
		
		DBG_ENABLE_ALL,
		DBG_SHOW_ALL,
		CLEARPREFS,
		PROMO,
		UNLOAD_ADDITIVE,
		RELOAD,
		LOGOUT,
		DBG_RESET_QUIZZ,
		DBG_BOOSTER,
		DBG_UNLOCK,
		DBG_POINTS,
		DBG_CREDITS,
		ACC_DELETE,
		DBG_PURCHASES,
		DBG_FINISH,
		DBG_PREFS_ACC,
		DBG_ALL_ACHS,
		DBG_VK_POST,
		DBG_EXTERNAL_CALL,
		DBG_CLEAR_PREF,
		DBG_SET_PREF_I,
		DBG_SET_PREF_F,
		DBG_SET_PREF_S,
		DBG_DEMO,
		DBG_MODEL_PREFIX,
		DBG_ENUM_OBJECTS,
		DBG_QUERY_TEST,
		
		ACC_EDIT,
		ACC_RESET,
		ACC_NAME,
		ACC_EMAIL,
		ACC_PASSWORD,
		ACC_IMPORT,
		TEST_PLAY,
		INFO_MODELS,
		
		SERVER_GET,
		
		SHOW_FPS,
		INPUT,

		EDIT_EDIT_MODE,

		DISASM_ANIMS,
		DISASM_STATE,
		DISASM_SCALED,
		DISASM_HINT,

		DISASM_DUMP_ALL,
		DISASM_DUMP_ATTACHED,
		DISASM_DUMP_DETACHED,
		SERVER_CMD,
		SERVER_SET_VER,
		SERVER_INC_INFO,
		SERVER_INC_MODEL,

		PRIV_INC_SHOOTING,
		UNREG_FINISH,
		
		SAVE_LOG,
		FULLSCREEN,
		REFRESH_FRIENDS,
		REBUILD_GRID,
		SCREENSHOT,
		
		URL_TASK_WALL,
		URL_TASK_LINK,
		URL_TASK_GROUP,
		URL_TASK_FRIENDS,
		URL_TASK_NOTIFIES,
		
		SN_SIGNUP,
		
	};
	
	/// <summary>
	/// Parallel to VK_permission. Entry i names the value at VK_permission[i], 19 entries each.
	/// Both arrays must change together to stay aligned.
	/// </summary>
	public string[] VK_permission_names = {
		"VK_notify",		
		"VK_friends",		
		"VK_photos",		
		"VK_audio",		
		"VK_video",		
		"VK_docs",		
		"VK_notes",		
		"VK_pages",		
		"VK_link",		
		"VK_status",		
		"VK_offers",		
		"VK_questions",		
		"VK_wall",		
		"VK_groups",		
		"VK_messages",		
		"VK_notifications",		
		"VK_stats",		
		"VK_ads",		
		"VK_offline",		
	};
	
	/// <summary>
	/// Same order as VK_permission_names, e.g. index 12 is VK_wall (8192) in both.
	/// </summary>
	public int[] VK_permission = {
		VK_notify,		
		VK_friends,		
		VK_photos,		
		VK_audio,		
		VK_video,		
		VK_docs,		
		VK_notes,		
		VK_pages,		
		VK_link,		
		VK_status,		
		VK_offers,		
		VK_questions,		
		VK_wall,		
		VK_groups,		
		VK_messages,		
		VK_notifications,		
		VK_stats,		
		VK_ads,		
		VK_offline,		
	};	
	

//	------------------------------------------------

	
	
	
	public const float TUTORIAL_DELAY							= 0.75f;

	/// <summary>
	/// INVALID is 0, so a FRAME_OP field left at its default reads as INVALID. The other values
	/// follow declaration order, which differs from the name table's order. That does no harm,
	/// since the table maps each name explicitly.
	/// </summary>
	public enum FRAME_OP : int
	{
		INVALID,
		SHOW_MESH,
		SHOW_MESH_POS,
		SHOW_MESH_NEG,
		SHOW_MESH_NEG_ACT,
		SHOW_MESH_IF_GREAT,
		SHOW_MESH_IF_GREAT_1,
		SHOW_MESH_IF_GREAT_2,
		SHOW_MESH_IF_GREAT_3,
		SHOW_MESH_IF_GREAT_4,
		SHOW_MESH_IF_GREAT_5,
		SHOW_MESH_IF_GREAT_6,
		SHOW_MESH_IF_GREAT_7,
		SHOW_MESH_IF_GREAT_8,
		SHOW_MESH_IF_GREAT_9,
		SHOW_MESH_IF_GREAT_10,
		SHOW_MESH_IF_GREAT_11,
		SHOW_MESH_IF_GREAT_12,
		SHOW_MESH_IF_GREAT_13,
		SHOW_MESH_IF_GREAT_14,
		SHOW_MESH_IF_GREAT_15,
		SHOW_MESH_IF_GREAT_16,
		SHOW_MESH_IF_GREAT_17,
		SHOW_MESH_IF_GREAT_18,
		SHOW_MESH_IF_GREAT_19,
		SHOW_MESH_IF_GREAT_20,
		SHOW_MESH_IF_GREAT_21,
		SHOW_MESH_IF_GREAT_22,
		SHOW_MESH_IF_GREAT_23,
		SHOW_MESH_IF_GREAT_24,
		SHOW_MESH_IF_GREAT_25,
		SHOW_MESH_IF_GREAT_26,
		SHOW_MESH_IF_GREAT_27,
		SHOW_MESH_IF_GREAT_28,
		SHOW_MESH_IF_GREAT_29,
		SHOW_MESH_IF_GREAT_30,
		SHOW_MESH_IF_GREAT_31,
		SHOW_MESH_IF_GREAT_32,
		SHOW_MESH_IF_NOT_MAX,
		HIDE_MESH,
		HIDE_MESH_POS,
		HIDE_MESH_NEG,
		TOGGLE_MESH,
		TOGGLE_MESH_ADV,
		SHOW_BULLETS,
		HIDE_BULLETS,
		SOUND,
		SOUND_DISASM,
		SOUND_ASM,
		SOUND_FIRE,
		SOUND_SUPPRESSOR,
		FLASH,
		CUSTOM,
		BULLET_ANIM,
		SOUND_POS,
		SOUND_NEG,
		ROTATE_CYLINDER,
		TOGGLE_BARREL,
		SPAWN_1,
		SPAWN_2,
		SPAWN_1_SLOW,
		SPAWN_2_SLOW,
		HIDE_MESH_IF_CUSTOM_MAG,
		LOAD_MAG,
		TOGGLE_TEXTURE,
		RESET_REV_CYLINDER,
		SET_UV,			
		SET_UV_SPEED,		
		REPLACE_MESH,		
		REPLACE_MESH_TOGGLE,		
		REPLACE_MESH_POS,		
		REPLACE_MESH_NEG,		
		BONE_SOUND,		
		TOGGLE_MATERIAL,	
		MESH_ANIM_ENABLE,
		MESH_ANIM_DISABLE,
		TOGGLE_PLATE,
		REPLACE_MATERIAL,
		MESH_MATERIAL,
	}
	/// <summary>
	/// Every member has an explicit value, UNDEFINED at -1 and the rest 0 to 32, so inserting or
	/// reordering members does not change the existing numbers.
	/// </summary>
	public enum CODE
	{
		UNDEFINED					= -1,
		
		
		CHANGE_GAMESTATE			= 0,
		UNLOAD_FINISHED				= 1,
		RELOAD_FINISHED				= 2,
		GEN_FINISHED				= 3,
		HIDE_FLASH					= 4,
		UNLOAD						= 5,
		FIRE_FINISHED				= 6,
		REVERT						= 7,
		COCKING_FINISHED			= 8,
		CRANE_OPEN_FINISHED			= 9,
		CLOSE_CRANE					= 10,
		CRANE_CLOSE_FINISHED		= 11,
		BURST_EXTRA_FINISHED		= 12,
		BAN_EVENT					= 13,
		MAGAZINE_BULLETS_FINISHED_BULLETS	= 14,
		MAGAZINE_BULLETS_FINISHED_MAG_ASSEMBLY	= 15,
		MINIGUN_FIRE_LAST				= 16,
		HALT_RESTORING_IAPS				= 17,

		ENGINE_START_FINISHED			= 18,
		ENGINE_RUNNING_EVENT			= 19,
		ENGINE_RUNNING_FINISHED			= 20,
		ENGINE_KILLING_FINISHED			= 21,

		ARRAY_UNINSTALL_FINISHED		= 22,

		DISASM_COMPLETED				= 23,
		ASM_COMPLETED					= 24,

		SHOW_TUTORIAL				= 25,

		ASYNC_PUT_STATS				= 26,
		ASYNC_GET_SCORES			= 27,
		ASYNC_POST_SCORE			= 28,

		SERVER_RESPONCE				= 29,
		HUD_POP_MODAL				= 30,
		
		QUIZZ_SOLUTION				= 31,
		QUIZZ_FINISH				= 32,
	}

	public const uint MAX_REV_CHAMBERS		= 6;
}

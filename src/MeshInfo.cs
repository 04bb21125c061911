/*
 * Holds each model part's disassembly data and decides which part a pick acts on and whether it
 * can be detached or put back. init_from_blocks fills the fields from an array of positional text
 * fields, parse_mesh_flags turns its option letters into flag bits, and post_init then finishes
 * the alias and shifts the frame range. Parts are linked by their transform hierarchy, by
 * companions, and by dependency lists: can_activate_mesh follows depend_meshes recursively when
 * disassembling, and can_attach follows depend_meshes_inv when assembling. find_host and
 * mesh_override combine these links with the flags and the current game mode to choose the part a
 * click moves.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using System.Text;

using Debug = UnityEngine.Debug;

public class MeshInfo : SuperMesh
{
    /// <summary>
    /// Holds C.DA_MESH_* option bits together with the OBJ_FLG.PAU_DETACHED state bit; h_flags2
    /// holds the C.DA_MESH2_* bits.
    /// </summary>
    public uint h_flags;
    public uint h_flags2;
    /// <summary>
    /// Value of get_detach_frame stored when set_detached last marked this mesh.
    /// </summary>
    public uint h_detach_frame;

    public int id;
    /// <summary>
    /// first_frame &lt; last_frame means the mesh is animated; both zero makes can_activate_mesh
    /// reject it at level 0.
    /// </summary>
    public int first_frame;
    public int last_frame;
    /// <summary>
    /// Set only from field 7 of the record and used by activable_mesh_comparer_t for ordering.
    /// </summary>
    public int priority;
    /// <summary>
    /// Among unaccepted pick hits, a lower value ranks first in DisasmCast.compare_obj.
    /// </summary>
    public int pick_frame;
    public int h_num_detached_on_disasm;

    public int[] depends_ids;
    public int[] companions_ids;
    public int[] chains_ids;

    /// <summary>
    /// Both pairs are kept only when exactly two values parse, which also sets DA_MESH_AF_SPEC or
    /// DA_MESH_AF2_SPEC; otherwise they stay null.
    /// </summary>
    public float[] af;          // pos
    public float[] af2;         // rot

    public Arrow in_arrow;
    public Arrow out_arrow;
    public Animation anim;

    public float radius;            
    
    public string full_name = String.Empty;
    public string short_name = String.Empty;
    public string alias = String.Empty;
    public string options = String.Empty;
    public string alias_localized = String.Empty;
    public string title = String.Empty;

    public List<MeshInfo> depend_meshes = new List<MeshInfo>();
    /// <summary>
    /// can_attach requires every mesh listed here, followed transitively, to be attached.
    /// </summary>
    public List<MeshInfo> depend_meshes_inv = new List<MeshInfo>();
    public List<MeshInfo> companions = new List<MeshInfo>();

    public Vector3 sphericalCoordsCur = new Vector3( 0, 0, 0 );
    public Vector3 sphericalCoordsAsm = new Vector3( 0, 0, 0 );
    public Vector3 sphericalCoordsDisasm = new Vector3( 0, 0, 0 );
    public float asmRadiusKoef = 1;
    public float disasmRadiusKoef = 1;
    /// <summary>
    /// Set by a digit in the option letters; defaults to 1.
    /// </summary>
    public float anim_speed = 1;
    public float animSpeed = 1;
    public bool isArrowsInBound = false;

    

    /// <summary>
    /// Appends ' name(id)' per entry, so meshes a(1) and b(2) give ' a(1) b(2)' with a leading
    /// space; an empty list gives an empty string.
    /// </summary>
    public string list_to_string( List<MeshInfo> l )
    {
        StringBuilder sb = new StringBuilder();
        foreach ( MeshInfo mi in l )
        {
            sb.Append( " " + mi.name + "(" + mi.id + ")");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reads fields 0 id, 1 full name, 2 dependency ids, 3 frame pair, and only when present 4
    /// option letters, 5 position pair, 6 companion ids, 7 priority or '-', 8 rotation pair, 9
    /// alias, 10 chain ids; int.Parse throws on a malformed id or priority.
    /// </summary>
    public void init_from_blocks( string[] blocks )
    {
        id = int.Parse( blocks[0] );

        full_name = blocks[1];
        short_name = M.make_short_name( full_name );

        depends_ids = M.parse_int_arr( blocks[2] );
        int[] frames = M.parse_int_arr( blocks[3] );
        // The frame range stays 0..0 unless at least two values parse, and only then is Disasm
        // told of the last frame.
        if ( frames != null && frames.Length >= 2 )
        {
            first_frame = frames[0];
            last_frame = frames[1];
            Disasm.me.update_last_frame( last_frame, this );
        }

        int field_num = blocks.Length;
        if ( field_num > 4 )
        {
            options = blocks[4];
            // Options are parsed before the follow-mode default below, which depends on the bits
            // they set.
            parse_mesh_flags( blocks[4] );
        }

        if ( field_num > 5 )
        {
            af = M.parse_array<float>( blocks[5], false );
            if ( af != null && af.Length == 2 )
                h_flags |= C.DA_MESH_AF_SPEC;
            else
                af = null;
        }

        if ( field_num > 6 )
            companions_ids = M.parse_int_arr( blocks[6] );

        if ( field_num > 7 && blocks[7] != "-" )
        {
            priority = int.Parse( blocks[7] );
            h_flags |= C.DA_MESH_PRIORITY;
        }

        if ( field_num > 8 )
        {            
            af2 = M.parse_array<float>( blocks[8], false );
            if ( af2 != null && af2.Length == 2 )
                h_flags |= C.DA_MESH_AF2_SPEC;
            else
                af2 = null;
        }

        if ( field_num > 9 )
            alias = blocks[9].Replace( "_", " " );

        if ( field_num > 10 )
            chains_ids = M.parse_int_arr( blocks[10] );

        // Arrow meshes are found by name, short name plus '_in' or '_out', falling back to the
        // name with its leading underscore removed or added, so 'bolt' also tries '_bolt_in'.
        MeshRenderer mr_in = Disasm.me.find_mesh_by_short_name( short_name + "_in" );
        MeshRenderer mr_out = Disasm.me.find_mesh_by_short_name( short_name + "_out" );
        

        if( short_name[0] == '_')
        {
            string withoutUnderLine = short_name.Substring( 1 );
            if( mr_in == null )
                mr_in = Disasm.me.find_mesh_by_short_name( withoutUnderLine + "_in" );

            if ( mr_out == null )
                mr_out = Disasm.me.find_mesh_by_short_name( withoutUnderLine + "_out" );
        }
        else
        {
            string withUnderLine = "_" + short_name;
            if( mr_in == null )
                mr_in = Disasm.me.find_mesh_by_short_name( withUnderLine + "_in" );

            if ( mr_out == null )
                mr_out = Disasm.me.find_mesh_by_short_name( withUnderLine + "_out" );
        }

        if ( mr_in )
        {
            // The Arrow points back at this mesh so mesh_override can redirect arrow picks to it.
            in_arrow = mr_in.gameObject.AddComponent<Arrow>();
            in_arrow.owner = this;
        }

        if ( mr_out )
        {
            out_arrow = mr_out.gameObject.AddComponent<Arrow>();
            out_arrow.owner = this;
        }

        // --- set detachabled flag ---
        if ( ( h_flags & C.DA_MESH_FOLLOW ) == 0 )
        {
            // When the options set no DA_MESH_FOLLOW bit, follow mode is chosen automatically:
            // rotate when this transform has children, none otherwise.
            h_flags |= C.DA_MESH_FOLLOW_AUTO;
            if ( transform.childCount > 0 )
                h_flags |= C.DA_MESH_FOLLOW_ROT;
            else
                h_flags |= C.DA_MESH_FOLLOW_NON;
        }
    }

    /// <summary>
    /// Run once after init_from_blocks, since a second call subtracts the frame offset again. An
    /// empty or '-' alias falls back to the short name with underscores as spaces, unless the
    /// sequence sets NO_MESH_POSTFIXES, and only animated meshes are shifted by
    /// get_first_frame_offset.
    /// </summary>
    public void post_init()
    {
        if ( alias == String.Empty || alias == "-" )
        {
            if ( ( Disasm.me.seq.info_flags2 & (uint)SEQ_FLG2.NO_MESH_POSTFIXES ) == 0 )
                alias = short_name.Replace( "_", " " ).Trim();
            else
                alias = String.Empty;
        }

        alias = M.uppercase_sentension( alias );
        if ( first_frame < last_frame )
        {
            first_frame -= Disasm.me.get_first_frame_offset();
            last_frame -= Disasm.me.get_first_frame_offset();
        }
    }

    /// <summary>
    /// Each character ORs one bit into h_flags or h_flags2, sets a SuperMesh flag, or sets the
    /// animation speed; unlisted characters are ignored, and 'h' only logs a warning.
    /// </summary>
    private void parse_mesh_flags( string flags_str )
    {
        for ( int i = 0; i < flags_str.Length; i++ )
        {
            switch ( flags_str[i] )
            {
                case 'm':               h_flags2 |= C.DA_MESH2_NO_SMOOTH; break;
                case '<':               h_flags2 |= C.DA_MESH2_SOLO_BOX; break;
                case '>':               h_flags2 |= C.DA_MESH2_SOLO_BOX2; break;
                case ')':               h_flags2 |= C.DA_MESH2_SHOWALLCHILDS; break;
                case 'X':               h_flags2 |= C.DA_MESH2_DISABLEXRAYI; break;
                case 't':               h_flags2 |= C.DA_MESH2_NO3DTEXT; break;

                case 'S':               h_flags |= C.DA_MESH_SOLID; break;
                case 'C':               h_flags |= C.DA_MESH_COMPANIONS; break;
                case 'E':               h_flags |= C.DA_MESH_SEPARATE; break;
                case 'H':               h_flags |= C.DA_MESH_COMPHOST; break;
                case 'h':               Debug.LogWarning( "DA_MESH_HIDEDETACHED: " + name + " not supported on Unity" ); break;
                case 'c':               h_flags |= C.DA_MESH_HIDEDETACHED2; break;
                case 'A':               h_flags |= C.DA_MESH_FOCUSARROWS; break;
                case 'o':               h_flags2 |= C.DA_MESH2_HIGHLIGHTED_BOX; break;
                case '?':               h_flags2 |= C.DA_MESH2_DISABLE_ANIMS_BURST; break;
                case '*':               h_flags2 |= C.DA_MESH2_DISABLE_ANIMS_SINGLE; break;
                case 'k':               h_flags2 |= C.DA_MESH2_CHAINED; break;
                case 'l':               h_flags2 |= C.DA_MESH2_FOCUSARROWSONLY; break;
                case 'u':               h_flags2 |= C.DA_MESH2_XRAY_CHILDS; break;

                case 'f':               h_flags2 |= C.DA_MESH2_FIELD_STRIP; break;

                case '#':               h_flags |= C.DA_MESH_DISABLE_ANIMS; break;
                case 'F':               h_flags |= C.DA_MESH_FULL_ANIM; break;
                case 'N':               h_flags |= C.DA_MESH_FOLLOW_NON; break;
                case 'P':               h_flags |= C.DA_MESH_FOLLOW_PAN; break;
                case 'R':               h_flags |= C.DA_MESH_FOLLOW_ROT; break;
                case 'n':               h_flags |= C.DA_MESH_ASM_FOLLOW_NON; break;
                case 'p':               h_flags |= C.DA_MESH_ASM_FOLLOW_PAN; break;
                case 'r':               h_flags |= C.DA_MESH_ASM_FOLLOW_ROT; break;

                case '.':               h_flags |= C.DA_MESH_DOUBLE_RADIUS; break;
                case ':':               h_flags |= C.DA_MESH_TRIPLE_RADIUS; break;
                case ',':               h_flags |= C.DA_MESH_HALF_RADIUS; break;
                case ';':               h_flags |= C.DA_MESH_QUART_RADIUS; break;
                case '`':               h_flags |= C.DA_MESH_OCT_RADIUS; break;

                case '!':               h_flags |= C.DA_MESH_DOUBLE_RADIUS_A; break;
                case '@':               h_flags |= C.DA_MESH_TRIPLE_RADIUS_A; break;
                case '$':               h_flags |= C.DA_MESH_HALF_RADIUS_A; break;
                case '%':               h_flags |= C.DA_MESH_QUART_RADIUS_A; break;
                case '&':               h_flags |= C.DA_MESH_OCT_RADIUS_A; break;
                case '^':               h_flags |= C.DA_MESH_NON_DETACH; break;

                // --- multi-level xray level -----
                case 'g': set_sm_flag( (uint)SM_FLG.XRAY_1, true, false ); Disasm.me.set_max_xray_level( 1 ); break;
                // Each x-ray letter from 'g' to 'z' also passes its level, 1 to 4, to Disasm's
                // set_max_xray_level.
                case 'x': set_sm_flag( (uint)SM_FLG.XRAY_2, true, false ); Disasm.me.set_max_xray_level( 2 ); break;
                case 'y': set_sm_flag( (uint)SM_FLG.XRAY_3, true, false ); Disasm.me.set_max_xray_level( 3 ); break;
                case 'z': set_sm_flag( (uint)SM_FLG.XRAY_4, true, false ); Disasm.me.set_max_xray_level( 4 ); break;
                case 'i': set_sm_flag( C.MESH_INVISIBLE, true, false ); break;
                case 'I': set_sm_flag( (uint)SM_FLG.DET_HVIS, true, false ); break;
                case 'v': set_sm_flag( (uint)SM_FLG.ARROW_HVIS, true, false ); break;


                // --- animation speed definitions
                case '1': anim_speed = 0.2f; break;
                // Digit d sets speed 0.2 × d, with '0' meaning 2.0; when several digits appear,
                // the last one wins.
                case '2': anim_speed = 0.4f; break;
                case '3': anim_speed = 0.6f; break;
                case '4': anim_speed = 0.8f; break;
                case '5': anim_speed = 1.0f; break;
                case '6': anim_speed = 1.2f; break;
                case '7': anim_speed = 1.4f; break;
                case '8': anim_speed = 1.6f; break;
                case '9': anim_speed = 1.8f; break;
                case '0': anim_speed = 2.0f; break;
            }
        }
    }

    /// <summary>
    /// Disassembly reads the plain radius bits, other modes the _A bits; the first set bit in the
    /// order double, triple, half, quart, oct decides, so options '.' and ',' together give 1.5,
    /// and no bit gives 1.
    /// </summary>
    public float get_radius_modifier()
    {
        if ( Disasm.me.is_disassembly() )
        {
            if ( ( h_flags & C.DA_MESH_DOUBLE_RADIUS ) != 0 )
                return 1.5f;

            if ( ( h_flags & C.DA_MESH_TRIPLE_RADIUS ) != 0 )
                return 2.5f;

            if ( ( h_flags & C.DA_MESH_HALF_RADIUS ) != 0 )
                return 0.7f;

            if ( ( h_flags & C.DA_MESH_QUART_RADIUS ) != 0 )
                return 0.5f;

            if ( ( h_flags & C.DA_MESH_OCT_RADIUS ) != 0 )
                return 0.25f;
        }
        else
        {
            if ( ( h_flags & C.DA_MESH_DOUBLE_RADIUS_A ) != 0 )
                return 1.5f;

            if ( ( h_flags & C.DA_MESH_TRIPLE_RADIUS_A ) != 0 )
                return 2.5f;

            if ( ( h_flags & C.DA_MESH_HALF_RADIUS_A ) != 0 )
                return 0.7f;

            if ( ( h_flags & C.DA_MESH_QUART_RADIUS_A ) != 0 )
                return 0.5f;

            if ( ( h_flags & C.DA_MESH_OCT_RADIUS_A ) != 0 )
                return 0.25f;
        }

        return 1;        
    }

    public void show_out_arrow( bool show )
    {
        if ( out_arrow != null )
            out_arrow.show_arrow( show );
    }

    public void show_in_arrow( bool show )
    {
        if ( in_arrow != null )
            in_arrow.show_arrow( show );
    }

    public void set_detached( bool check )
    {
        // In FIELD_STRIP mode a mesh without the FIELD_STRIP option is left unmarked.
        if ( ( Disasm.me.g_mode == Disasm.GAMEMODE.FIELD_STRIP ) && ( ( h_flags2 & C.DA_MESH2_FIELD_STRIP ) == 0 ) )
            return;

        h_flags |= (uint)OBJ_FLG.PAU_DETACHED;
        h_detach_frame = Disasm.me.get_detach_frame();
    }

    /// <summary>
    /// Recursively highlights this mesh and each descendant reached through children with a
    /// MeshInfo; a child without one is skipped along with its subtree.
    /// </summary>
    public void highlight_childs()
    {
        set_sm_flag( C.MESH_HIGHLIGHTED, true, false ); 

        foreach ( Transform child_t in this.transform )
        {
            GameObject child_o = child_t.gameObject;
            MeshInfo child_info = child_o.GetComponent<MeshInfo>();
            if ( !child_info ) continue;
            child_info.highlight_childs();
        }        
    }

    /// <summary>
    /// Highlights this mesh and each companion together with that companion's subtree.
    /// </summary>
    public void highlight_companions()
    {
        set_sm_flag( C.MESH_HIGHLIGHTED, true, false ); 

        foreach ( MeshInfo cp in companions )
            cp.highlight_childs();
    }

    /// <summary>
    /// Descends only into children flagged NON_DETACH, highlighting the parts that stay fixed to
    /// this one.
    /// </summary>
    public void highlight_non_detachable()
    {
        set_sm_flag( C.MESH_HIGHLIGHTED, true, false ); 

        foreach ( Transform child_t in this.gameObject.transform )
        {
            GameObject child_o = child_t.gameObject;
            MeshInfo child_info = child_o.GetComponent<MeshInfo>();
            if ( !child_info ) continue;
            if ( ( child_info.h_flags & C.DA_MESH_NON_DETACH ) == 0 ) continue;
            child_info.highlight_non_detachable();
        }
    }

    public bool is_detached()
    {
        return ((h_flags & (uint)OBJ_FLG.PAU_DETACHED) != 0);
    }

    /// <summary>
    /// Null objects and objects without MeshInfo count as not detached.
    /// </summary>
    public static bool is_detached( GameObject mesh )
    {
        if ( mesh == null )
            return false;

        MeshInfo mi = mesh.GetComponent<MeshInfo>();
        if ( mi == null )
            return false;

        return mi.is_detached();
    }

    public bool has_animation()
    {
        return ( first_frame < last_frame );
    }

    /// <summary>
    /// A SEPARATE mesh cannot go back while its parent is detached, and its parent must carry a
    /// MeshInfo; otherwise it is attachable when detached and animated.
    /// </summary>
    public bool is_attachable()
    {
        if ( ( h_flags & C.DA_MESH_SEPARATE ) != 0 )
        {
            GameObject parent_mesh = transform.parent.gameObject;
            MeshInfo parent_info = parent_mesh.GetComponent<MeshInfo>();

            if ( parent_info.is_detached() )
                return false;
        }

        return ( is_detached() && has_animation() );
    }

    /// <summary>
    /// Requires a MeshRenderer on m; a disabled renderer counts as hidden.
    /// </summary>
    static public bool is_mesh_hidden( GameObject m )
    {
        MeshRenderer gr = m.GetComponent<MeshRenderer>();
        return ( !gr.enabled );
    }
    

    //if all childs are hidden
    public bool auto_show_childs()
    {
        // SHOWALLCHILDS forces true; otherwise only names starting with '_' qualify, returning
        // true when every direct child's renderer is disabled, including when there are none.
        if ( ( h_flags2 & C.DA_MESH2_SHOWALLCHILDS ) != 0 )    return true;		// ( show all childs )
        if ( this.name[0] != '_' )      return false;
        
        foreach ( Transform child_t in this.gameObject.transform )
        {
            GameObject child_o = child_t.gameObject;
            if ( is_mesh_hidden( child_o ) == false )
                return false;
        }

        return true;
    }

    public static bool auto_show_childs( GameObject obj )
    {
        MeshInfo mi = obj.GetComponent<MeshInfo>();
        if ( mi == null )
            return false;

        return mi.auto_show_childs();
    }

    /// <summary>
    /// Tries dependencies in list order, skips detached ones, recurses into chained ones, and
    /// returns the first non-chained dependency that can_activate_mesh accepts, or null.
    /// </summary>
    public GameObject find_chained_host()
    {
        if ( ( h_flags2 & C.DA_MESH2_CHAINED ) == 0 )
            return null;

        foreach ( MeshInfo e in this.depend_meshes )
        {
            GameObject e_mesh = e.gameObject;

            if ( e.is_detached() )
                continue;

            if ( ( e.h_flags2 & C.DA_MESH2_CHAINED ) != 0 )
            {
                GameObject host = e.find_chained_host();
                if ( host )
                    return host;
            }
            else
            if ( can_activate_mesh( e_mesh ) )
                return e_mesh;
        }

        return null;
    }

    /// <summary>
    /// In disassembly, level 0 is the mesh asked about: it needs a dependency, a frame range other
    /// than 0..0, and must not be detached. At deeper levels a dependency without dependencies
    /// passes at once, while one with dependencies must already be detached; all are checked with
    /// level + 1. So if A depends on B and B on C, A activates only after B is detached. Other
    /// modes need is_attachable and can_attach.
    /// </summary>
    static public bool can_activate_mesh( GameObject mesh, int level = 0 )
    {
        if ( mesh == null )
            return false;
        
        MeshInfo info = mesh.GetComponent<MeshInfo>();
        if ( info == null )
            return false;
        
        if ( Disasm.me.is_disassembly() )
        {
            if ( level > 0 )
            {
                // on level1: mesh is not on the highest level?
                if ( info.depend_meshes.Count == 0 )
                    return true;

                if ( ( info.h_flags & (uint)OBJ_FLG.PAU_DETACHED ) == 0 )
                    return false;
            }
            else
            {
                // on level0: mesh is on the highest level
                if ( info.depend_meshes.Count == 0 )
                    return false;

                // mesh is animated?
                if ( info.first_frame == 0 && info.last_frame == 0 )
                    return false;

                // mesh allready detached?
                if ( ( info.h_flags & (uint)OBJ_FLG.PAU_DETACHED ) != 0 )
                    return false;
            }


            // This check runs at every level reached, so the chain fails if any checked mesh lacks
            // the FIELD_STRIP option.
            if ( Disasm.me.g_mode == Disasm.GAMEMODE.FIELD_STRIP && ( info.h_flags2 & C.DA_MESH2_FIELD_STRIP ) == 0 )
                return false;


            foreach ( MeshInfo dinfo in info.depend_meshes )
            {
                bool ret = can_activate_mesh( dinfo.gameObject, level + 1 );
                if ( ret == false )
                    return false;
            }
        }
        else
        {
            if ( info.is_attachable() == false )
                return false;

            return info.can_attach();
        }

        return true;        
    }

    /// <summary>
    /// True when no mesh in depend_meshes_inv, followed transitively, is detached; an empty list
    /// gives true.
    /// </summary>
    bool can_attach()
    {
        foreach ( MeshInfo dinfo in depend_meshes_inv )
        {
            if ( ( dinfo.h_flags & (uint)OBJ_FLG.PAU_DETACHED ) != 0 )
                return false;

            if ( dinfo.can_attach() == false )
                return false;
        }
        return true;    
    }
    
    /// <summary>
    /// Depth-first search through depend_meshes; true when mesh is a direct or indirect dependency
    /// of m, which must carry a MeshInfo.
    /// </summary>
    public static bool is_dependant_of( GameObject m, GameObject mesh )
    {
        MeshInfo master = m.GetComponent<MeshInfo>();
        
        foreach ( MeshInfo dinfo in master.depend_meshes )
        {
            if ( dinfo.gameObject == mesh )
                return true;

            bool ret = is_dependant_of( dinfo.gameObject, mesh );
            if ( ret )
                return true;
        }
        
        return false;
    }

    /// <summary>
    /// Climbs from mesh, overwriting host with each SOLID mesh, or the parent of each NON_DETACH
    /// mesh, so the highest one reached is returned, or null. The climb stops at an object without
    /// MeshInfo, at the root, at a COMPHOST no solid mesh lists, in disassembly at a detached mesh
    /// that is neither COMPHOST nor SEPARATE, and elsewhere at a mesh with attachable children
    /// unless it is a detached SEPARATE mesh.
    /// </summary>
    static public GameObject find_host( GameObject mesh )
    {
        GameObject host = null;

        while ( true )
        {
            MeshInfo info = mesh.GetComponent<MeshInfo>();
            if ( !info )
                break;

            if ( ( info.h_flags & C.DA_MESH_NON_DETACH ) != 0 )
            {
                // special case 
                mesh = mesh.transform.parent.gameObject;
                host = mesh;
                continue;
            }


            if ( Disasm.me.is_disassembly() )
            {
                if ( is_detached( mesh ) &&
                     ( info.h_flags & C.DA_MESH_COMPHOST ) == 0 &&
                     ( info.h_flags & C.DA_MESH_SEPARATE ) == 0 )
                {
                    break;
                }
            }
            else
            {
                bool hide = false;
                if ( ( info.h_flags & C.DA_MESH_SEPARATE ) != 0 && is_detached( mesh ) )
                    hide = true;

                if ( !hide && has_attachable_childs( mesh ) )
                    break;
            }

            if ( ( info.h_flags & C.DA_MESH_SOLID ) != 0 )
            {
                host = mesh;
                // A solid SEPARATE mesh ends the climb as host, except in disassembly once
                // detached, where the climb continues above it.
                if ( ( info.h_flags & C.DA_MESH_SEPARATE ) != 0 &&
                     ( !Disasm.me.is_disassembly() || !is_detached( mesh ) ) )
                {
                    break;
                }
            }

            // A COMPHOST mesh continues from the SOLID mesh listing it as a companion rather than
            // from its transform parent.
            if ( ( info.h_flags & C.DA_MESH_COMPHOST ) != 0 )
            {
                mesh = find_mesh_contain_companion( mesh );
                if ( !mesh )
                    break;
            }
            else
            {
                if ( mesh.transform.parent == null )
                    break;

                mesh = mesh.transform.parent.gameObject;
            }
        }
        return host;
    }

    static public GameObject mesh_override( GameObject m )
    {
        if ( Disasm.me.g_mode == Disasm.GAMEMODE.OPERATE ) return m;

        // --- for DISASM or FIESD_STRIP or ASM ---
        Arrow arr = m.GetComponent<Arrow>();
        // A hit on an arrow mesh stands for the mesh that owns the arrow.
        if ( arr != null )
        {
            return arr.owner.gameObject;
        }

        MeshInfo mi = m.GetComponent<MeshInfo>();
        // An object without MeshInfo resolves to its parent's host, else the parent itself, or
        // null at the root.
        if ( !mi )
        {
            if ( m.transform.parent != null )
            {
                GameObject m_parent = m.transform.parent.gameObject;
                mi = m_parent.GetComponent<MeshInfo>();
                if ( mi != null )
                    return find_host( m_parent ) ?? m_parent;
                else
                    return m_parent;
            }
            else
                return null;
        }

        // Meshes that are not SEPARATE, or are already detached, are replaced by their host when
        // find_host returns one.
        if ( ( mi.h_flags & C.DA_MESH_SEPARATE ) == 0 || ( mi.h_flags & (uint)OBJ_FLG.PAU_DETACHED ) != 0 )
        {
            GameObject host = find_host( m );
            if ( host )
            {
                m = host;
            }
        }

        // In casual disassembly a chained mesh that cannot be activated is redirected to its
        // chained host when one exists.
        if ( Disasm.me.is_casual_mode() && Disasm.me.is_disassembly() )
        {
            mi = m.GetComponent<MeshInfo>();
            if ( ( mi.h_flags2 & C.DA_MESH2_CHAINED ) != 0 )
            {
                Debug.Log( "Chained flag present: " + mi.name );
                if ( !can_activate_mesh( m ) )
                {
                    GameObject host = mi.find_chained_host();
                    if ( host )
                    {
                        Debug.Log( "  chained host found: " + host.name );
                        return host;
                    }
                    else
                        Debug.Log( "  chained host not found" );
                }
            }
        }

        return m;
    }
    

    /// <summary>
    /// Checks direct children only, skipping those without MeshInfo.
    /// </summary>
    static public bool has_attachable_childs( GameObject mesh )
    {
        foreach ( Transform child_t in mesh.transform )
        {
            GameObject child_o = child_t.gameObject;
            MeshInfo info = child_o.GetComponent<MeshInfo>();
            if ( info == null ) continue;
            if ( info.is_attachable() )
                return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Scans every renderer in gcic_MeshRenderer and returns the first SOLID mesh whose companions
    /// contain this mesh's MeshInfo, or null.
    /// </summary>
    static public GameObject find_mesh_contain_companion( GameObject mesh )
    {
        MeshInfo m_info = mesh.GetComponent<MeshInfo>();
        
        foreach ( MeshRenderer r in Disasm.me.gcic_MeshRenderer )
        {
            GameObject m = r.gameObject;
            MeshInfo info = m.GetComponent<MeshInfo>();
            if ( info == null ) continue;
            if ( ( info.h_flags & C.DA_MESH_SOLID ) == 0 ) continue;
            int idx = info.companions.IndexOf( m_info );
            if ( idx >= 0 ) 
                return m;
        }

        return null;
    }

    /// <summary>
    /// Null when there is no parent or the parent has no MeshInfo.
    /// </summary>
    public MeshInfo get_parent_mi()
    {
        if ( !this.has_parent() )
            return null;
        
        return transform.parent.GetComponent<MeshInfo>();
    }

    /// <summary>
    /// Virtual and NON_DETACH meshes never detach. In FIELD_STRIP mode a mesh without the option
    /// must be unanimated, and the nearest ancestor having the option or an animation must have the
    /// option; reaching the root gives false. Elsewhere any mesh with a parent detaches.
    /// </summary>
    public bool is_mesh_detachable()
    {
        if ( ( get_sm_flags() & C.MESH_VIRTUAL ) != 0 )
            return false;

        if ( ( h_flags & C.DA_MESH_NON_DETACH ) != 0 )
            return false;

        if ( Disasm.me.g_mode == Disasm.GAMEMODE.FIELD_STRIP && ( h_flags2 & C.DA_MESH2_FIELD_STRIP ) == 0 )
        {
            if ( has_animation() )
                return false;

            for ( SuperMesh sm = get_parent(); sm != null; sm = sm.get_parent() )
            {
                // Each SuperMesh ancestor is cast to MeshInfo; the cast throws for any other type.
                MeshInfo mi = ( MeshInfo ) sm;

                if ( ( mi.h_flags2 & C.DA_MESH2_FIELD_STRIP ) != 0 )
                    return true;

                if ( mi.has_animation() )
                    return false;
            }

            return false;
        }

        return has_parent();
    }
}

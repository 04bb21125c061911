/*
 * Routes pick actions to HUD buttons, orders activatable meshes by priority, and parses and
 * renders the high-score list. handle_pick_action maps a fixed set of action names, or a custom
 * animation name, to a HUD button, then flags the picked mesh for configuration.
 * hiscores_list_handler_t asks Disasm for each score_t by row index and draws it as two text rows
 * with a flag, a platform icon and a separator. score_t.parse turns one '|'-separated record into
 * the display strings the renderer uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine 													;


using Debug = UnityEngine.Debug;

public partial class Disasm : BasicGame
{
    // Actions ---------------------------------------------------------------
    void handle_pick_action( SuperMesh sm, string action, BTN_EVENT ev )
    {
        // DOWN events are dropped for every action except "fire", which reacts to all events.
        if ( ev == BTN_EVENT.DOWN && action != "fire" ) 
            return;

        // Stays true for every non-fire action, since those only reach here on non-DOWN events;
        // for fire it is true only on DOWN, so the flagging below runs once per press.
        bool can_ss = true;

        if ( action == "fire" )
        {
            handle_hud_btn( C.H.BTN_FIRE, ev, false );
            can_ss = (ev == BTN_EVENT.DOWN);
        }
        else
        if ( action == "unload" )
            handle_hud_btn( C.H.BTN_UNLOAD, ev, false );
        else
        if ( action == "reload" )
            handle_hud_btn( C.H.BTN_RELOAD, ev, false );
        else
        if ( action == "barrel" )
            handle_hud_btn( C.H.BTN_OP_BARREL, ev, false );
        else
        if ( action == "plate" )
            handle_hud_btn( C.H.BTN_OP_PLATE, ev, false );
        else
        if ( action == "cock" )
            handle_hud_btn( C.H.BTN_COCKING, ev, false );
        else
        if ( action == "shuffle" )
            handle_hud_btn( C.H.BTN_SHUFFLE, ev, false );
        else
        if ( action == "fire_mode" )
            handle_hud_btn( C.H.BTN_OP_AUTO, ev, false );
        else
        {
            // The index found in g_custom_anim_names also selects the entry in g_custom_flaggs, so
            // the two arrays must stay parallel; an unknown name logs an error and skips the
            // flagging.
            int idx = Array.IndexOf( C.me.g_custom_anim_names, action );
            if ( idx < 0 )
            {
                Debug.LogError( "unknown action: '" + action + "'" );
                return;
            }

            custom_flag_t flg = C.me.g_custom_flaggs[idx];
            // A disabled custom button ends the call before the mesh is flagged or the HUD
            // reconfigured.
            if ( !HUD.me.is_enabled( flg.btn_id ) )
                return;
            handle_hud_btn( flg.btn_id, ev, true );
        }

        if ( can_ss && sm != null )
        {
            // During the SSHOT state the mesh is not flagged, but the HUD is still reconfigured.
            if ( !is_state_flag( (uint)STATE_FLAGS.SSHOT ) )
                sm.set_sm_flag( (uint)SM_FLG.P_CONFIG, true, true, 0 );
            configure_hud_elems( false );
        }
    }
    // -----------------------------------------------------------------------
    public enum BAM					//BASIC_ANIMATION
    { 
        NORMAL = 0,
        EMPTY = 1,
        NOT_EMPTY = 2,
    };
    private enum DUMP_MODE
    {
        ALL = 0,
        DETACHED = 1,
        ATTACHED = 2,
    };
	
    public enum GAMEMODE
    {
        MENU,
        GAME,
        DEMO,
        FIELD_STRIP,
        OPERATE,
        DISASSEMBLY,
        ASSEMBLY,
        SUPER_GAME,
    };
};



public class activable_mesh_comparer_t : IComparer<MeshInfo>
{
    /// <summary>
    /// Sorts ascending by priority in disassembly and descending otherwise: priorities 1 and 3 give
    /// -1 in disassembly, so priority 1 comes first, and +1 in other modes.
    /// </summary>
    public int Compare( MeshInfo a, MeshInfo b )
    {
        int c = 0;
        if ( a.priority < b.priority )
            c = -1;
        else
        if ( a.priority > b.priority )
            c = 1;

        if ( !Disasm.me.is_disassembly() )
            c = -c;

        return c;
    }
};

public class hiscores_list_handler_t : hud_custom_list_handler_t
{
    public const int SCORE_LINE_HEIGHT = 32;

    public hiscores_list_handler_t()
    {
        // The row count is read once, so later scores appear only in a new handler.
        num_lines = Disasm.me.get_num_hiscores();
    }


    // --- Override methods ---
    //

    public override int get_line_height( int n )
    {
        return SCORE_LINE_HEIGHT;
    }

    public override void render_line( int n, Rect r )
    {
        r.x += 2;
        r.y += 1;
        r.width -= 4;
        r.height -= 2;

        if ( M.OUTSIDE( n, 0, Disasm.me.get_num_hiscores() - 1 ) )
        {
            M.assert( false );
            return;
        }

        score_t score = Disasm.me.get_hiscore( n );
        Color main_color  = score.is_mine ? Color.green : Color.white;
        Color hints_color = score.is_mine ? C.me.green_75 : C.me.white_75;
        
        Disasm.me.IA_flags.draw( r.x, r.y, score.ccode );
        
        HUD.me.draw_string( r.x + 18, r.y, score.name, main_color, HUD.HUDF_SHADOW | HUD.HUDF_BOLD /*left,top*/ );


        // Reserves 30 px on the right so the right-aligned score ends before the platform icon,
        // which is drawn just past this shortened edge.
        r.width -= 30;
        HUD.me.draw_string( r, score.score_s, main_color, HUD.HUDF_SHADOW | HUD.HUDF_BOLD | HUD.HUDF_RIGHT /*right,top*/ );

        if ( score.platform_i >= 0 )
        {
            GUI.color = C.me.white_75;
            HUD.me.IA_platforms.draw( r.x + r.width + 1, r.y, score.platform_i, 1 );
            GUI.color = Color.white;
        }

        r.y += 15;
        HUD.me.draw_string( r, score.time, hints_color, HUD.HUDF_SHADOW /*left,bot*/ );
        HUD.me.draw_string( r, score.date, hints_color, HUD.HUDF_SHADOW | HUD.HUDF_RIGHT /*right,bot*/ );

        

        // Every row but the last gets a separator: a dark 1 px line one pixel below and right of a
        // light one, with the 30 px reserve restored so it spans the row.
        if ( n < num_lines - 1 )
        {
            float x = r.x;
            float y = r.y + 15;
            r.width += 30;
            HUD.me.draw_rect( x + 1, y + 1, r.width, 1, C.me.black_50 );
            HUD.me.draw_rect( x,     y,     r.width, 1, C.me.white_50 );
        }
    }
};

public class score_t
{
    public string name;
    public string date;
    public string time;
    public string ccode;
    public string score_s;
    public int score_i;
    public int hints;
    public int misses;
    public bool is_mine;
    public int platform_i = -1;

    public score_t() {}

    /// <summary>
    /// Returns 0 on success, 1 when fewer than eight fields exist, or 2 to 6 for the first numeric
    /// field that fails; fields set before a failure keep their values. n is the zero-based rank,
    /// so n = 0 and name 'ACE' give '1: ACE'.
    /// </summary>
    public int parse( int n, string s )
    {
        string[] st = s.Split( new char[] { '|' } );
        if ( st.Length < 8 )
            return 1;

        name = (n + 1) + ": " + st[0];
        if ( !int.TryParse( st[1], out score_i ) )
            return 2;

        // Invariant grouping: 1234567 gives "1,234,567", and 0 gives "0".
        score_s = score_i.ToString( "#,0", CultureInfo.InvariantCulture );
        double time_stamp;
        if ( !double.TryParse( st[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out time_stamp ) )
            return 3;

        DateTime dt = new DateTime( 2001, 1, 1 );
        dt = dt.AddSeconds( time_stamp );
        date = dt.ToString( "MMMM dd, yyyy" );

        string id     = st[3];
        int platform  = 0;
        // The last two characters of the id pick the platform icon; a suffix that fails to parse
        // becomes 0, which like code 36 or any unlisted code leaves platform_i at -1.
        int.TryParse( id.Substring( id.Length - 2 ), out platform );
        switch ( platform )
        {
            case 84: platform_i = 1; break;   // iphone
            case 5:  platform_i = 4; break;   // ipad
            case 17: platform_i = 3; break;   // ipod
            case 33: platform_i = 5; break;   // ipad
            case 51: platform_i = 2; break;   // android
            case 36: break;                   // facebook
            case 95: platform_i = 0; break;   // desktop
        }
        
        is_mine   = ( id == M.get_device_id() );

        if ( !int.TryParse( st[4], out hints ) )
            return 4;

        if ( !int.TryParse( st[5], out misses ) )
            return 5;

        float fctime;
        if ( !float.TryParse( st[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fctime ) )
            return 6;

        time   = "Time: " + M.print_time( fctime, true );
        // Three hints append '  3 hints'; zero hints append nothing.
        time  += hints > 0 ? "  " + hints + " hints" : "";
        ccode  = st[7].ToLower();

        return 0;
    }

    public void dump()
    {
        Debug.Log( name + "  " + score_s + "  " + date + "  " + hints + "  " + misses + "  " + time + "  " + ccode );
    }
}

/*
 * Plugs the game's mesh rules into multi-object picking: override_obj redirects a hit to the mesh
 * that should respond, accept_obj decides pickability in the current mode, and compare_obj orders
 * candidates.
 */
using UnityEngine;

public class DisasmCast : IMultiCast
{
    // --- Interface IMultiCast ---
    //
    public GameObject override_obj( GameObject obj )
    {
        return MeshInfo.mesh_override( obj );
    }

    public int compare_obj( pick_result_t a, pick_result_t b )
    {
        bool acc_a = a.is_accepted;
        bool acc_b = b.is_accepted;

        // Accepted hits rank first; between two accepted hits the nearer intersection wins.
        if ( acc_a && !acc_b )
            return -1;
        else
        if ( !acc_a && acc_b )
            return 1;

        if ( acc_a && acc_b ) 
        {
            // compare distance to point of intersection
            if ( a.p_range < b.p_range )
                return -1;
            if ( a.p_range > b.p_range )
                return 1;
        } 
        else 
        {
            // Two unaccepted hits tie in SUPER_GAME; otherwise the lower pick_frame ranks first, a
            // missing MeshInfo counting as 0.
            if ( Disasm.me.g_mode == Disasm.GAMEMODE.SUPER_GAME )
                return 0;

            // nearest to camera object
            MeshInfo info_a = a.obj.GetComponent<MeshInfo>();
            MeshInfo info_b = b.obj.GetComponent<MeshInfo>();
            
            int fa = info_a != null ? info_a.pick_frame : 0;
            int fb = info_b != null ? info_b.pick_frame : 0;

            if ( fa < fb )
                return -1;
            if ( fa > fb )
                return 1;
        }
        return 0;
    }

    public bool accept_obj( GameObject obj )
    {
        // In OPERATE mode only meshes carrying an action are accepted.
        if ( Disasm.me.g_mode == Disasm.GAMEMODE.OPERATE )
        {
            SuperMesh sm = obj.GetComponent<SuperMesh>();
            if ( sm == null )
                return false;
                
            return ( sm.get_action() != null );
        }

        return MeshInfo.can_activate_mesh( obj );
    }
};

/*
 * Stores frame, angle, chamber and shuffle values with a matrix; chambers is a bit mask indexed by
 * pos, so chambers 5 (binary 101) with pos 1 reports an empty chamber. The constructor calls
 * reset, restoring the identity matrix and zeroing everything else.
 */
using UnityEngine;


public class cyl_params_t
{
    public float frame1;
    public float frame2;
    public float angle1;
    public float angle2;
    public float saved_angle;
    public uint chambers;
    public int pos;

    public Matrix4x4 matrix;
    public float shuffle_angle;
    public float shuffle_time;
    public float shuffle_duration;
    public float shuffle_tick;

    public cyl_params_t()
    {
        matrix = new Matrix4x4();
        reset();
    }

    public void reset()
    {
        matrix = Matrix4x4.identity;

        frame1 = frame2 = angle1 = angle2 = saved_angle = 0;
        chambers = 0;
        pos = 0;

        shuffle_angle = shuffle_time = shuffle_duration = shuffle_tick = 0;
    }

    public bool is_empty_chamber()
    {
        return ( ( chambers & ( 1 << pos ) ) == 0 );
    }
};

/*
 * Plays a frame counter between the first and last frames, forward or backward at a speed per time
 * unit, for a set number of loops or endlessly. update(dt) advances cur_frame and wraps it at the
 * ends. When the last loop runs out, it parks cur_frame on the end frame, marks the animation
 * finished and sends the configured notification through Disasm. A custom frame list can replace
 * the first..last range, in which case cur_frame indexes that list.
 */
using System;
using UnityEngine;

//-----------------------------------------------------------------------------
public class ivy_frame_anim_t : notify_param_t
{
	/// <summary>
	/// update decrements loops only while it is non-negative, so a negative count never reaches
	/// zero and the animation repeats forever.
	/// </summary>
	public const int INFINITE_LOOPS = -1;

	public float		cur_frame; // current frame
	public float		prev_frame; // last frame

	public NOTIFY_MESSAGE	notify_message;
	public C.CODE		notify_code;
	public owner_t		owner;
	public int			first;		// first animation frame
	public int			last;		// last animation frame
	public int			loops;		// number of loops left
	public float		speed;		// forward / backward speed
	public bool			finished;
	public uint			flags;
	public int[]		custom_frames;
	public GameObject[]	anim_meshes;	// for MESH optimized
	public string		anim_name;

	//-------------------------------------------------------------------------
	public ivy_frame_anim_t()
	{
		set_to_zero();
	}

	//-------------------------------------------------------------------------
	public ivy_frame_anim_t(int _first, int _last, int _loops, float _speed, uint _flags = 0)
	{
		set_to_zero();
		setup_animation(_first, _last, _loops, _speed);
		flags = _flags;
	}

	//-------------------------------------------------------------------------
	public void set_anim_name(string n) { anim_name = n; }

	//-------------------------------------------------------------------------
	public void randomize_frame()
	{
		// Picks a start from first up to last-1 by taking rand modulo the span. For example, first
		// 10 and last 14 give 10 to 13 for a non-negative rand, and prev_frame is set one frame
		// behind.
		cur_frame = first + ((last != first) ? (M.me.rand() % (last - first)) : 0);
		prev_frame = cur_frame - 1;
	}

	//-------------------------------------------------------------------------
	public float get_cur_frame() { return (custom_frames!=null ? custom_frames[(int)(cur_frame)] : cur_frame); }
	public float get_prev_frame() { return prev_frame; }

	//-------------------------------------------------------------------------
	public void set_to_zero()
	{
		cur_frame = prev_frame = 0;

		notify_message = NOTIFY_MESSAGE.FRAMEANIM_FINISHED;
		notify_code = C.CODE.UNDEFINED;
		owner = null;
		first = last = 0;
		loops = 0;
		speed = 0;
		finished = true;
		flags = 0;
		custom_frames = null;
		anim_name = String.Empty;
		anim_meshes = null;
	}

	//-------------------------------------------------------------------------
	public void do_notify()
	{
		// Nothing is sent unless setup_notification has given a code.
		if (notify_code == C.CODE.UNDEFINED) return;
		Disasm.me.notify(notify_message, notify_code, owner, 0, null);
	}

	//-------------------------------------------------------------------------
	public void update(float dt)
	{
		if (finished) return;
		prev_frame = cur_frame;
		cur_frame += dt * speed;
		if (speed > 0)
		{
			// A wrap resets to first and drops the overshoot. Example: first 0, last 10, loops 2,
			// speed 5. Crossing 10 the first time wraps to 0 with one loop left; the second
			// crossing sets cur_frame to 10, finishes and notifies.
			if (cur_frame > last)
			{
				cur_frame = first;
				if (loops >= 0) 
				{
					loops--;
					if (loops == 0) 
					{
						cur_frame = last;
						finished = true;
                        do_notify();
					}
				}
			}
		} 
		else 
		{
			if (cur_frame < first)
			{
				cur_frame = last;
				if (loops >= 0) 
				{
					loops--;
					if (loops == 0)
					{
						cur_frame = first;
						finished = true;
                        do_notify();
					}
				}
			}
		}
	}
	
	//-------------------------------------------------------------------------
	public void setup_animation(int _first, int _last, int _loops, float _speed)
	{
		first = _first;
		last = _last;
		loops = _loops;
		speed = _speed;
		// A zero speed starts finished. A negative speed starts from last and counts down.
		finished = (speed==0);
		cur_frame = ((_speed>=0)?first:last);
		prev_frame = cur_frame;
		custom_frames = null;
	}

	//-------------------------------------------------------------------------
	public void setup_custom_animation(int[] frames, int _loops, float _speed)
	{
		// The frame list is cloned, so later changes to the caller's array do not affect playback.
		custom_frames = (int[])frames.Clone();
		first = 0;
		last = frames.Length-1;
		loops = _loops;
		speed = _speed;
		finished = (speed==0);
		cur_frame = ((_speed>=0)?first:last);
	}

	//-------------------------------------------------------------------------
	public void setup_notification(C.CODE _code, owner_t _owner, NOTIFY_MESSAGE _message = NOTIFY_MESSAGE.FRAMEANIM_FINISHED)
	{
		notify_code = _code; owner = _owner; notify_message = _message;
	}
}

/*
 * Provides time-driven value interpolation and a timer queue. ivy_anim_t tweens one value of a
 * chosen kind (vectors, a float, a packed color or a quaternion) between two endpoints, shapes
 * progress with flag-selected curves, and advances when update is called with elapsed time.
 * ivy_filter2 averages recent 2D samples and starts over after a gap. event_queue_t holds timed
 * events that call their notifier after a delay and then every interval, optionally a limited
 * number of times. Deletions are only flagged and are swept at the end of update_group, so
 * handlers can delete events while the queue is being iterated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has no members; delete_for_owner matches owners by reference, so an instance serves as an
/// identity.
/// </summary>
public class owner_t {
	public owner_t() {
	}
}

public class ivy_anim_t {
	public enum IVY_VALUE_TYPE {
		IVY_UNDEFINED = 0,
		IVY_VEC4,
		IVY_VEC3,
		IVY_VEC2,
		IVY_FLOAT,
		IVY_COLOR,
		IVY_QUAT
	};
	
	/// <summary>
	/// Bit values combined in Ct.flags; of these, update reads PULSE_CURVE, BORNFADE_CURVE, INVERT
	/// and SMOOTH.
	/// </summary>
	public const uint ANIMF_BY_GROUP		= 1;
	public const uint ANIMF_BY_OWNER		= 2;
	public const uint ANIMF_RELATIVE		= 4;
	public const uint ANIMF_SMOOTH			= 8;
	public const uint ANIMF_REMOVE			= 16;
	public const uint ANIMF_INVERT			= 32;
	public const uint ANIMF_NOTIFY			= 64;
	public const uint ANIMF_SKIPANIMATED	= 128;
	public const uint ANIMF_REMOVE_HUD		= 256;
	public const uint ANIMF_ALPHAONLY		= 512;
	public const uint ANIMF_RESET_CURRENT	= 1024;
	public const uint ANIMF_DELAYED			= 2048;
	public const uint ANIMF_HIDE			= 4096;
	public const uint ANIMF_HAS_OWNER		= 8192;
	public const uint ANIMF_PULSE_CURVE		= 16384;
	public const uint ANIMF_BORNFADE_CURVE	= 32768;
	public const uint ANIMF_ENABLE_HUD		= 65536;
	public const uint ANIMF_BLEND_FRAMES	= 131072;
	public const uint ANIMF_DESTROY_OLD		= 262144;

	/// <summary>
	/// Has one slot per value kind; only the slot matching the animation type is used, and
	/// quaternions reuse v4.
	/// </summary>
	public class ivy_value_t {
		public Vector4 v4;
		public Vector3 v3;
		public Vector2 v2;
		public float f;
		public uint c;

		public ivy_value_t() {
			v4 = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
			v3 = new Vector3(0.0f, 0.0f, 0.0f);
			v2 = new Vector2(0.0f, 0.0f);
			f = 0.0f;
			c = 0;
		}
	}
	/// <summary>
	/// Animation state: endpoints value1 and value2, the current output, elapsed time and duration.
	/// It starts finished, so update leaves it untouched until an animate_ call.
	/// </summary>
	public class ivy_anim_c_t {
		public ivy_value_t value1;
		public ivy_value_t value2;
		public ivy_value_t curr_value;
		public float time;
		public float duration;
		public bool finished;
		public uint flags;
		public IVY_VALUE_TYPE type;
		public C.CODE code;

		public ivy_anim_c_t(uint _flags) {
			value1 = new ivy_value_t();
			value2 = new ivy_value_t();
			curr_value = new ivy_value_t();
			type = IVY_VALUE_TYPE.IVY_UNDEFINED;
			finished = true;
			flags = _flags;
			code = C.CODE.UNDEFINED;
		}
	}
	public ivy_anim_c_t Ct;
	public float delay;
	long owner;

	public ivy_anim_t(uint _flags) {
		Ct = new ivy_anim_c_t(_flags);
		delay = 0.0f;
		owner = 0L;
	}
	/// <summary>
	/// Resets the clock and marks the animation running; the delay is kept outside Ct and counted
	/// down by update before time starts.
	/// </summary>
	void start(IVY_VALUE_TYPE t, float d, float _delay, C.CODE _code) {
		Ct.finished = false;
		Ct.type = t;
		Ct.time = 0.0f;
		Ct.duration = d;
		Ct.code = _code;
		delay = _delay;

		M.SET_FLAG(ref Ct.flags, ANIMF_DELAYED, delay > 0.0f);
	}
	/// <summary>
	/// Sets a fixed value: marking the animation finished makes later update calls return early and
	/// keep the value just stored.
	/// </summary>
	void set_type(IVY_VALUE_TYPE t) {
		Ct.finished = true;
		Ct.type = t;
		Ct.time = 0.0f;
		Ct.duration = 0.0f;
	}
	public void set_owner(long v) {
		owner = v;
		M.SET_FLAG(ref Ct.flags, ANIMF_HAS_OWNER, owner != 0);
	}
	/// <summary>
	/// Remaining animation time, not counting any pending delay; 0 once finished.
	/// </summary>
	public float get_rest_time() {
		if(Ct.finished)
			return 0;
		else
			return Ct.duration - Ct.time;
	}
	/// <summary>
	/// Moves time to the end and marks the animation finished but does not recompute curr_value,
	/// which keeps the last value update produced.
	/// </summary>
	public void force_stop() {
		if(Ct.finished)
			return;
		Ct.time = Ct.duration;
		Ct.finished = true;
	}
	public void set_v4(Vector4 v) {
		Ct.curr_value.v4 = v;
		set_type(IVY_VALUE_TYPE.IVY_VEC4);
	}
	public void set_v3(Vector3 v) {
		Ct.curr_value.v3 = v;
		set_type(IVY_VALUE_TYPE.IVY_VEC3);
	}
	public void set_v2(Vector2 v) {
		Ct.curr_value.v2 = v;
		set_type(IVY_VALUE_TYPE.IVY_VEC2);
	}
	public void set_f(float v) {
		Ct.curr_value.f = v;
		set_type(IVY_VALUE_TYPE.IVY_FLOAT);
	}
	/// <summary>
	/// Each animate_ call starts the clock, then runs update with zero time so curr_value holds the
	/// starting value at once, which is value1 without curve flags. With duration 0, k is 1, so
	/// value2 shows at once and the animation finishes on the next update with positive dt.
	/// </summary>
	public void animate_v4(Vector4 v1, Vector4 v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_VEC4, d, delay, code);
		Ct.value1.v4 = v1;
		Ct.value2.v4 = v2;
		update(0, false);
	}
	public void animate_v3(Vector3 v1, Vector3 v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_VEC3, d, delay, code);
		Ct.value1.v3 = v1;
		Ct.value2.v3 = v2;
		update(0, false);
	}
	public void animate_v2(Vector2 v1, Vector2 v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_VEC2, d, delay, code);
		Ct.value1.v2 = v1;
		Ct.value2.v2 = v2;
		update(0, false);
	}
	public void animate_f2(float v1, float v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_FLOAT, d, delay, code);
		Ct.value1.f = v1;
		Ct.value2.f = v2;
		update(0, false);
	}
	
	/// <summary>
	/// Starts from the current float, so a retargeted float animation continues from where the last
	/// update left it.
	/// </summary>
	public void animate_f1(float v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		animate_f2(Ct.curr_value.f, v2, d, delay, code);
	}
	
	public void animate_color(uint v1, uint v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_COLOR, d, delay, code);
		Ct.value1.c = v1;
		Ct.value2.c = v2;
		update(0, false);
	}
	/// <summary>
	/// Endpoints are quaternion components in x, y, z, w order, interpolated with Quaternion.Slerp.
	/// </summary>
	public void animate_quat(Vector4 v1, Vector4 v2, float d, float delay, C.CODE code = C.CODE.UNDEFINED) {
		start(IVY_VALUE_TYPE.IVY_QUAT, d, delay, code);
		Ct.value1.v4 = v1;
		Ct.value2.v4 = v2;
		update(0, false);
	}
	public Vector4 get_v4() {
		return Ct.curr_value.v4;
	}
	public Vector3 get_v3() {
		return Ct.curr_value.v3;
	}
	public Vector2 get_v2() {
		return Ct.curr_value.v2;
	}
	public float get_f() {
		return Ct.curr_value.f;
	}
	public uint get_color() {
		return Ct.curr_value.c;
	}
	public Vector4 get_quat() {
		return Ct.curr_value.v4;
	}
	/// <summary>
	/// Clears the code only if it still equals c, so a different code set by a later animate_ call
	/// is kept.
	/// </summary>
	public void clear_code(C.CODE c) {
		if(Ct.code == c)
			Ct.code = C.CODE.UNDEFINED;
	}
	/// <summary>
	/// Returns true once finished. While the delay is positive, dt only reduces it and k stays 0;
	/// time starts on the first call after the delay has run out, and the overshoot of the call
	/// that ended the delay is not carried over.
	/// </summary>
	public bool update(float dt, bool do_notify_code = false) {
		if(Ct.finished)
			return true;

		float k = 0.0f;
		if(delay > 0.0f) {
			delay = delay - dt;
		} else {
			Ct.time += dt;
			// Finishing needs time to pass duration strictly: with duration 1 and steps of 0.4,
			// time reaches 0.8 and then 1.2, and only the third step finishes.
			Ct.finished = Ct.time > Ct.duration;
			M.CLAMP_HI(ref Ct.time, Ct.duration);

			k = Ct.duration > 0.0f ? Ct.time / Ct.duration : 1.0f;
		}


		// The curve steps run in a fixed order, pulse, born-fade, invert and then smooth, and
		// reordering them changes the output.
		if((Ct.flags & ANIMF_PULSE_CURVE) != 0) {
			k = M.prim_pulse(k);
		}

		// Falls from 1 to 0 over the first fifth of progress and rises back to 1 over the rest: k
		// of 0.1 gives 0.5, 0.2 gives 0, 0.6 gives 0.5 and 1 gives 1.
		if((Ct.flags & ANIMF_BORNFADE_CURVE) != 0) {
			if(k < 0.2f) {
				k = 1.0f - k / 0.2f;
			} else {
				k = (k - 0.2f) / 0.8f;
			}
		}

		if((Ct.flags & ANIMF_INVERT) != 0) {
			k = 1.0f - k;
		}

		if((Ct.flags & ANIMF_SMOOTH) != 0) {
			k = M.smooth_step(k);
		}

		// Only the slot of the current type is written; the other slots keep whatever they held
		// before.
		switch(Ct.type) {
		case IVY_VALUE_TYPE.IVY_VEC4:
			Ct.curr_value.v4 = Vector4.Lerp(Ct.value1.v4, Ct.value2.v4, k);
			break;
		case IVY_VALUE_TYPE.IVY_VEC3:
			Ct.curr_value.v3 = Vector3.Lerp(Ct.value1.v3, Ct.value2.v3, k);
			break;
		case IVY_VALUE_TYPE.IVY_VEC2:
			Ct.curr_value.v2 = Vector2.Lerp(Ct.value1.v2, Ct.value2.v2, k);
			break;
		case IVY_VALUE_TYPE.IVY_FLOAT:
			Ct.curr_value.f = M.LERP(Ct.value1.f, Ct.value2.f, k);
			break;
		case IVY_VALUE_TYPE.IVY_COLOR:
			Ct.curr_value.c = M.color_lerp_dw(Ct.value1.c, Ct.value2.c, k);
			break;
		case IVY_VALUE_TYPE.IVY_QUAT:
			
			Quaternion q1 = new Quaternion(Ct.value1.v4.x, Ct.value1.v4.y, Ct.value1.v4.z, Ct.value1.v4.w);
			Quaternion q2 = new Quaternion(Ct.value2.v4.x, Ct.value2.v4.y, Ct.value2.v4.z, Ct.value2.v4.w);
			
			Quaternion qresult = Quaternion.Slerp(q1, q2, k);
			Ct.curr_value.v4.Set(qresult.x, qresult.y, qresult.z, qresult.w);
			
			break;
		default:
			break;
		}

		return Ct.finished;
	}
}  // IVY_ANIM

/// <summary>
/// Averages recent Vector2 samples stored in a fixed array of m slots; num never exceeds m-1, and
/// the sum runs over slots 0 to num-1.
/// </summary>
public class ivy_filter2 {
	Vector2[] vals;
	int pos = 0;
	int num = 0;
	int max = 0;
	float last_time = 0.0f;
	public ivy_filter2(int m) {
		max = m;
		num = 0;
		pos = 0;
		last_time = 0.0f;
		vals = new Vector2[max];
	}
	/// <summary>
	/// When M.get_time() has advanced by more than 0.5 since the previous push, the history is
	/// discarded first, so the first sample after a pause is averaged only with itself.
	/// </summary>
	public Vector2 push(Vector2 v) {
		if(M.get_time() - last_time > 0.5f)
			reset();
		last_time = M.get_time();

		vals[pos] = v;
		pos = (pos + 1) % max;
		num = num + 1;
		if(num >= max)
			num = max-1;

		Vector2 result = new Vector2(0, 0);
		for(int i=0;i<num;i++) {
			result = result + vals[i];
		}
		result = result / num;
		return result;
	}
	public void reset() {
		num = 0;
		pos = 0;
		last_time = M.get_time();
	}
}

/// <summary>
/// One timer entry; t counts down to the next firing, and a positive count holds how many firings
/// remain.
/// </summary>
public class event_t {
	public Notifier notifier;
	public uint event_ID;
	public uint group;
	public uint flags;
	public float interval;
	public float t;
	public C.CODE code;
	public owner_t owner;
	public int param1, param2;
	public int count;
	public NOTIFY_MESSAGE message;
	public event_t(Notifier _notifier, uint _event_ID, float _interval, C.CODE _code, int _param1, int _param2, uint _group, owner_t _owner, int _count, NOTIFY_MESSAGE _message) {
		notifier = _notifier;
		event_ID = _event_ID;
		message = _message;
		interval = _interval;
		code = _code;
		param1 = _param1;
		param2 = _param2;
		group = _group;
		owner = _owner;
		count = _count;
		flags = 0;
	}
}

/// <summary>
/// Shared through me. Group values are bits: paused_groups and delete_group match them with a
/// bitwise AND.
/// </summary>
public class event_queue_t {
	public const uint EVENTF_DELETED = 1;
	public const uint EVENTF_PAUSED = 2;
	public const uint GROUP_GAME = C.EVENTS_GROUP_INGAME;
	public const uint GROUP_MENU = C.EVENTS_GROUP_MENU;

	public List<event_t> events = new List<event_t>();
	public uint paused_groups;
	/// <summary>
	/// IDs start at 1 and only increase, so 0 serves as "none" for find_first_by_code and
	/// curr_event_ID.
	/// </summary>
	public uint next_ID = 1;
	public uint curr_event_ID;

	public event_queue_t() {
	}
	public static event_queue_t me = new event_queue_t();

	public event_t find_event(uint event_ID) {
		foreach(event_t ev in events)
			if(ev.event_ID == event_ID)
				return ev;
		return null;
	}
	/// <summary>
	/// Passes code, owner and param1 to the notifier; param2 is not passed, and nparam is null.
	/// </summary>
	public void fire_event(event_t ev) {
		ev.notifier.notify(ev.message, ev.code, ev.owner, ev.param1, null);
	}
	public void set_event_flag(uint event_ID, uint flag, bool set) {
		event_t ev = find_event(event_ID);
		if(ev == null)
			return;
		M.SET_FLAG(ref ev.flags, flag, set);
	}
	/// <summary>
	/// The first firing comes after interval plus delay and later ones every interval. A positive
	/// count limits the number of firings, while 0 or a negative count repeats until deleted.
	/// Example: with interval 2, delay 1 and updates of 1, the event fires on the 3rd update and
	/// then on every 2nd one.
	/// </summary>
	public uint add_event(Notifier notifier, float interval, C.CODE code, int param1, int param2, uint group, owner_t owner, int count, float delay, NOTIFY_MESSAGE message = NOTIFY_MESSAGE.EVENT_QUEUE) {
		event_t ev = new event_t(notifier, next_ID, interval, code, param1, param2, group, owner, count, message);
		ev.t = interval + delay;
		next_ID = next_ID + 1;
		events.Add(ev);
		return ev.event_ID;
	}
	/// <summary>
	/// Skips deleted events; group 0 means any group, otherwise the group must match exactly.
	/// </summary>
	public uint find_first_by_code(C.CODE code, uint group = 0) {
		foreach(event_t ev in events) {
			if((ev.flags & EVENTF_DELETED) != 0)
				continue;
			if(group != 0 && ev.group != group)
				continue;
			if(ev.code == code)
				return ev.event_ID;
		}
		return 0;
	}
	/// <summary>
	/// Only flags the event, which stays in the list until the next update_group sweep, so it can
	/// be called from a handler fired during iteration.
	/// </summary>
	public void delete_event(uint event_ID) {
		set_event_flag(event_ID, EVENTF_DELETED, true);
	}
	public void pause_event(uint event_ID) {
		set_event_flag(event_ID, EVENTF_PAUSED, true);
	}
	public void resume_event(uint event_ID) {
		set_event_flag(event_ID, EVENTF_PAUSED, false);
	}
	/// <summary>
	/// Events in a paused group keep their remaining time and continue counting from it once the
	/// group is resumed.
	/// </summary>
	public void pause_group(uint group, bool b) {
		M.SET_FLAG(ref paused_groups, group, b);
	}
	/// <summary>
	/// Unlike the filter in update_group, this matches with a bitwise AND, so group may combine
	/// several group bits.
	/// </summary>
	public void delete_group(uint group) {
		foreach(event_t ev in events) {
			if((ev.group & group) != 0)
				ev.flags |= EVENTF_DELETED;
		}
	}
	public void delete_for_owner(C.CODE code, owner_t owner) {
		foreach(event_t ev in events) {
			if(ev.code == code && ev.owner == owner)
				ev.flags |= EVENTF_DELETED;
		}
	}
	public void delete_by_code(C.CODE code) {
		foreach(event_t ev in events) {
			if(ev.code == code)
				ev.flags |= EVENTF_DELETED;
		}
	}
	/// <summary>
	/// curr_event_ID is nonzero only while update_group fires an event, so this belongs inside such
	/// a handler.
	/// </summary>
	public void delete_current() {
		M.assert(curr_event_ID != 0);
		delete_event(curr_event_ID);
	}
	/// <summary>
	/// Fires at once regardless of deleted or paused flags and without changing t or count.
	/// </summary>
	public void fire_event(uint event_ID) {
		event_t ev = find_event(event_ID);
		if(ev == null)
			return;
		fire_event(ev);
	}
	/// <summary>
	/// A nonzero group restricts the pass to events with exactly that group value. A fired event's
	/// t is reset to the full interval, so any overshoot below zero is dropped.
	/// </summary>
	public void update_group(float dt, uint group = 0) {
		foreach(event_t ev in events) {
			if(group != 0 && ev.group != group)
				continue;
			if((ev.flags & (EVENTF_DELETED | EVENTF_PAUSED)) != 0)
				continue;
			if((ev.group & paused_groups) != 0)
				continue;

			ev.t -= dt;
			if(ev.t > 0.0f)
				continue;

			ev.t = ev.interval;

			// A count that reaches 0 flags the event before it fires, so the last firing still
			// happens and the sweep below removes it.
			if(ev.count > 0) {
				ev.count = ev.count - 1;
				if(ev.count == 0)
					ev.flags |= EVENTF_DELETED;
			}

			curr_event_ID = ev.event_ID;
			fire_event(ev);
			curr_event_ID = 0;
		}
		// Removes flagged events after the loop, because removing from events inside the foreach
		// would break its enumeration.
		int i = 0;
		while(i < events.Count) {
			if((events[i].flags & EVENTF_DELETED) != 0) {
				events.RemoveAt(i);
			} else {
				++i;
			}
		}
	}
	/// <summary>
	/// Drops every event at once, flagged or not; next_ID keeps counting.
	/// </summary>
	public void clean() {
		events.Clear();
	}
}

/*
 * Animates one mesh piece as a falling, spinning fragment. The constructor places it at an origin
 * and stores its velocity, spin axis and duration. update() moves it under gravity and rebuilds
 * the world matrix each frame, and render() draws the mesh with every material of the object's
 * renderer using that matrix. update() returns true once lifetime reaches duration, telling the
 * caller the piece is spent.
 */
using System;
using UnityEngine;


//----------------------------------------------------------------------------
public class debris_t
{
	public GameObject	gameObject;
	public Mesh			mesh;

	public Matrix4x4	m_full;
	public Matrix4x4    m_trans;
	public Matrix4x4    m_rot;
	public Matrix4x4	m_centry;

	public Vector3		velocity;
	public Vector3		rot_axis;

	public float		lifetime;

	public float		duration;
	public float		ang_speed;
	public float		gravity;
	public debris_t(GameObject obj, Vector3 _origin, Vector3 _velocity, Vector3 _rot_axis, float _duration, float _ang_speed, float _gravity)
	{
		gameObject = obj;
		mesh = gameObject.GetComponent<MeshFilter>().mesh;

		velocity = _velocity;
		rot_axis = _rot_axis;
		rot_axis.Normalize();
		duration = _duration;
		ang_speed = _ang_speed;
		gravity = _gravity;
		
		lifetime = 0.0f;
		m_trans = M.matr_translate(_origin.x, _origin.y, _origin.z);
		m_rot = Matrix4x4.identity;
		m_full = m_trans;
		Vector3 c = mesh.bounds.center;
		// Shifts the mesh so its bounds center sits at the origin, so the rotation spins the piece
		// about its own center rather than its pivot.
		m_centry = M.matr_translate(-c.x, -c.y, -c.z);
	}

	//-------------------------------------------------------------------------
	public bool update()
	{
		float dt = Disasm.me.delta_time_w_slowdown();
		
		lifetime += dt;
		if (lifetime >= duration)
			return true;
		
		// Displacement uses the velocity from before gravity is applied this step, and velocity.y
		// then loses gravity*dt.
		Vector3 dp = velocity * dt;
		velocity.y -= gravity * dt;
		
		m_trans = m_trans * M.matr_translate(dp.x, dp.y, dp.z);
		// The angle is rebuilt from total lifetime rather than accumulated, so it grows linearly,
		// and each frame's matrix depends only on lifetime.
		m_rot = M.matr_rotate_axis(lifetime * ang_speed, rot_axis);
		
		// Applied right to left: center the mesh, rotate it, then translate it to its current
		// position.
		m_full = m_trans  * m_rot * m_centry;
		
		return false;
	}

	//-------------------------------------------------------------------------
	public void render()
	{
		Material[] mats = gameObject.GetComponent<Renderer>().materials;

		GL.Color(new Color(1,1,1,1));
		for (int i=0; i<mats.Length; i++)
		{
			Graphics.DrawMesh(mesh, m_full, mats[i], 0, null, i);
		}
	}
};

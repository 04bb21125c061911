/*
 * Rotates the object from mouse movement with inertia. Each frame, mouse deltas add to a velocity,
 * the velocity integrates into yaw and pitch angles, and the velocity then decays at
 * StopedMnojitel per second. Angles are clamped, and then composed with the local rotation
 * recorded in Start. axes selects yaw only, pitch only, or both.
 */
using UnityEngine;


[AddComponentMenu("Camera-Control/SmoothMouse Look")]
public class MouseLook : MonoBehaviour
{

	public enum RotationAxes
	{
		MouseXAndY = 0,
		MouseX = 1,
		MouseY = 2
	}
	public RotationAxes axes = RotationAxes.MouseXAndY;


	public float sensitivityX = 50F;
	public float sensitivityY = 50F;

	/// <summary>
	/// Decay rate per second: with 10 and a 0.02 s frame, the velocity keeps 80% each frame.
	/// </summary>
	public float StopedMnojitel = 10f;

	public float minimumX = -360F;
	public float maximumX = 360F;

	public float minimumY = -60F;
	public float maximumY = 60F;

	public Vector2 velocity = Vector2.zero;

	float rotationX=0;
	float rotationY=0;

	Quaternion originalRotation;

	void Update ()
	{
		if (axes == RotationAxes.MouseXAndY)
		{
			// Read the mouse input axis
			velocity.x +=  Input.GetAxis("Mouse X") * sensitivityX;
			velocity.y +=  Input.GetAxis("Mouse Y") * sensitivityY;

			rotationX+= velocity.x * Time.deltaTime;
			rotationY+= velocity.y * Time.deltaTime;

			// Decay comes after the angles advance, so this frame's input takes effect at full
			// strength.
			velocity = velocity - velocity * Time.deltaTime * StopedMnojitel;
				
			rotationX = ClampAngle (rotationX, minimumX, maximumX);
			rotationY = ClampAngle (rotationY, minimumY, maximumY);
			
			Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
			Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
				
			// Yaw about local up comes before pitch about local left, so pitch turns about the
			// axis already turned by yaw, relative to the starting rotation.
			transform.localRotation = originalRotation * xQuaternion * yQuaternion;
		}
		else if (axes == RotationAxes.MouseX)
		{

			velocity.x +=  Input.GetAxis("Mouse X") * sensitivityX;
			rotationX+= velocity.x * Time.deltaTime;
				
			velocity.x = velocity.x - velocity.x * Time.deltaTime * StopedMnojitel;
				
			rotationX = ClampAngle (rotationX, minimumX, maximumX);
			
			Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
			transform.localRotation = originalRotation * xQuaternion;
		}
		else
		{



			velocity.y +=  Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY+= velocity.y * Time.deltaTime;
			velocity.y = velocity.y - velocity.y * Time.deltaTime * StopedMnojitel;

			rotationY = ClampAngle (rotationY, minimumY, maximumY);
			
			Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);

			
			transform.localRotation = originalRotation * yQuaternion;
		}
	}
	
	void Start ()
	{
		// Make the rigid body not change rotation
		if (rigidbody)
			rigidbody.freezeRotation = true;
		// Update composes every rotation with this, so it holds the pose before any mouse input.
		originalRotation = transform.localRotation;
	}
	
	/// <summary>
	/// Wraps by at most one turn, then clamps: 370 becomes 10, and with limits -60..60 a pitch of
	/// 75 becomes 60.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max)
	{
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
}

/*
 * Turns the object from mouse input with momentum. Update adds scaled mouse deltas to a velocity,
 * advances yaw and pitch by velocity times frame time, and shrinks the velocity by StopedMnojitel
 * per second. It then clamps both angles and applies them on top of the local rotation saved in
 * Start. axes chooses which angles respond.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/SmoothMouseLook")]
public class SmoothMouseLook : MonoBehaviour
{
    public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
    public RotationAxes axes = RotationAxes.MouseXAndY;

    public float sensitivityX = 50F;
    public float sensitivityY = 50F;

	/// <summary>
	/// Decay rate per second; 10 with a 0.02 s frame leaves 80% of the velocity after each frame.
	/// </summary>
	public float StopedMnojitel=10f;
		
    public float minimumX = -360F;
    public float maximumX = 360F;

    public float minimumY = -60F;
    public float maximumY = 60F;

    float rotationX = 0F;
    float rotationY = 0F;

	public Vector2 velocity = Vector2.zero;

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
			
			// Input in one frame keeps turning the object over later frames until the decay wears
			// the velocity down.
			velocity = velocity - velocity * Time.deltaTime * StopedMnojitel;
			
			rotationX = ClampAngle (rotationX, minimumX, maximumX);
			rotationY = ClampAngle (rotationY, minimumY, maximumY);
			
			Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
			Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
			
			// Pitch is applied in the frame already turned by yaw, both relative to the saved
			// starting rotation.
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
        // The saved pose is the base that Update composes every rotation with.
        originalRotation = transform.localRotation;
    }
    
    /// <summary>
    /// Shifts the angle by one turn at most, then clamps: -370 becomes -10, and with limits -60..60
    /// an angle of -80 becomes -60.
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

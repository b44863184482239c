using UnityEngine;

/// <summary>
/// Orbits this transform around target at a fixed distance; mouse X turns yaw, mouse Y turns pitch,
/// and pitch stays within yMinLimit..yMaxLimit.
/// </summary>
public class MouseOrbit : MonoBehaviour 
{
    public Transform target;
    public float distance = 10.0f;
    
    public float xSpeed = 250.0f;
    public float ySpeed = 120.0f;

    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    private float x = 0.0f;
    private float y = 0.0f;

    void Start () 
    {
        // Euler y is yaw and x is pitch (read past 180 as the negative pitch it is), so the first
        // Update continues from the current rotation instead of snapping.
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x > 180f ? angles.x - 360f : angles.x;

        // Make the rigid body not change rotation
        if (rigidbody)
        {
            rigidbody.freezeRotation = true;
        }
    }
    
    void Update () 
    {
        if (target) 
        {
            x += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
            y -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;

            y = ClampAngle(y, yMinLimit, yMaxLimit);

            Quaternion rotation = Quaternion.Euler(y, x, 0);
            // The camera sits distance units behind target along its own forward axis; with no
            // rotation and distance 10 it lands at target.position + (0, 0, -10).
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
            
            transform.rotation = rotation;
            transform.position = position;
        }
    }
    
    static float ClampAngle (float angle, float min, float max) 
    {
        // Wraps into -360..360 before clamping, so an angle of 370 becomes 10 and then stays
        // within the limits.
        while (angle < -360F)
            angle += 360F;
        while (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp (angle, min, max);
    }
}

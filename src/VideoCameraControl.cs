using UnityEngine;

public class VideoCameraControl : MonoBehaviour 
{
    private Transform mTransform;
    private Transform camTransform;
    
    // Use this for initialization
    private void Start () 
    {
        // Cache the transform of the target for faster reference
        camTransform = Camera.main.transform;
        mTransform = this.transform;
    }
    
    // LateUpdate runs after all Update calls, so the main camera is already set up for this frame.
    private void LateUpdate()
    {
        // Set this camera's projection matrix to the same as the main camera's projection matrix
        // and follow its position and rotation.
		this.GetComponent<Camera>().projectionMatrix = camTransform.camera.projectionMatrix;
        
        mTransform.position = camTransform.position;
        mTransform.rotation = camTransform.rotation;
    }
}

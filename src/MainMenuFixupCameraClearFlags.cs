/*
 * When an active object named ARCamera exists, sets this object's camera to clear nothing, so it
 * draws over whatever was rendered before it.
 */
using UnityEngine;

public class MainMenuFixupCameraClearFlags : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        Camera alterCameraClearFlags = (Camera)gameObject.GetComponent(typeof(Camera));

        if (GameObject.Find("ARCamera"))
        {
            if (alterCameraClearFlags != null)
            {
                alterCameraClearFlags.clearFlags = CameraClearFlags.Nothing;
            }
        }

    }
}

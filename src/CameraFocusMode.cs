/*
 * Sets the camera's focus mode on start. Then, while touch focus is enabled, a one-finger tap that
 * begins outside an experience triggers autofocus and logs a camera_focus analytics event.
 */
using UnityEngine;

public class CameraFocusMode : MonoBehaviour {
    public CameraDevice.FocusMode FocusMode = CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO;
    public bool EnableTouchFocus = true;

    void Start () {
        CameraDevice.Instance.SetFocusMode(FocusMode);
    }

	void Update () {
        if (EnableTouchFocus)
        {
            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (!SparkMgr.m_InsideExperience)
                    {
                        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
                        GaldarixAnalytics.Instance.LogEvent("camera_focus", true);
                    }
                }
            }
        }
	}
}

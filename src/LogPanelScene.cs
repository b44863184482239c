using UnityEngine;

public class LogPanelScene : MonoBehaviour {
	
	UILabel m_LogLabel;
	GameObject m_Camera;
	
	void Start () {
		
		MyLog.Init();
		
		// The paths are looked up relative to this object's transform; if not found, the value
		// stays null and the panel is skipped.
		m_Camera = FindGameObjectInHierarchy("/LogPanelScene/Camera");
		m_LogLabel = FindUILabel("/LogPanelScene/Camera/Anchor/LogicalScreen/LogPanel/SubPanel (dragable)/LogLabel");
		if (m_Camera != null) {
			Camera dataCamera = m_Camera.GetComponent<Camera> ();
			// Only when an ARCamera exists: the log camera stops clearing so the camera image
			// stays visible beneath it.
			if (dataCamera != null && GameObject.Find("ARCamera") != null)
                		dataCamera.clearFlags = CameraClearFlags.Nothing; //otherwise AR Camera is overriden
		}
	}
	
	GameObject FindGameObjectInHierarchy(string name, Transform trans = null)
	{
		// Some scenes use the new 'Content' game object to store application content, so we 
		// pass in a starting transform.
		if (trans == null) 
        		trans = this.transform;

		Transform obj = trans.Find(name);
		if (obj == null) {
            		Debug.Log("Could not find game object:" + name);
            		return null;
    		}
    		return obj.gameObject;
	}
	
	UILabel FindUILabel(string name, GameObject startObj = null)
	{
		if (null == startObj) 
        		startObj = this.gameObject;
        	GameObject labelObj = FindGameObjectInHierarchy(name, startObj.transform);
        	if (labelObj) 
        	{
            		return (UILabel)labelObj.GetComponent(typeof(UILabel));
        	}
        	return null;
	}
	
	
	void Update () {
		
		if (m_Camera != null) {
			// Turns the camera on or off to match MyLog visibility, and only when they differ.
			if (m_Camera.active != MyLog.m_IsVisible) {
				NGUITools.SetActive(m_Camera, MyLog.m_IsVisible);
				}

			if (MyLog.m_Dirty)
			{
				// The dirty flag is cleared only when the label is written, so entries written
				// while hidden show as soon as the panel is shown again.
				if (null != m_LogLabel && m_Camera.active)
                		{
                    			MyLog.m_Dirty = false;
                    			m_LogLabel.text = MyLog.myLog;
				}
			}
		}
	}
	
}

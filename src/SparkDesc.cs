/*
 * Holds one spark's name, type, position, video corner and region values, its source URL, file
 * descriptors, parsed page_element and Unity visual.
 */
using UnityEngine;

public class SparkDesc
{
	public string m_Name = null;
	public SparkType m_Type;
	public float m_SparkPosX;
	public float m_SparkPosY;
	//VideoToSpark 3x2 transform to spark 1x1 texture
	public float videoCornerBottomLeft; 
	public float videoCornerUpperLeft;
	public float videoCornerBottomRight;
	public float videoCornerUpperRight ;
	//Video position info
	public float videoWidth; 
	public float videoHeight;
	public float videoX;
	public float videoY;
	public string m_URL = null;
	public IRFileDesc m_FileDesc = null;
	public IRFileDesc[] m_ExtraFiles = null;
	public GameObject m_Visual = null;
	public page_element SparkJsonInfo;

	/// <summary>
	/// Destroys the visual if one exists, then clears the URL and file references; name, type,
	/// positions and SparkJsonInfo stay set.
	/// </summary>
	public void Invalidate()
	{
		if (null != m_Visual) {
			GameObject.Destroy(m_Visual);
			m_Visual = null;
		}
		m_URL = null;
		m_FileDesc = null;
		m_ExtraFiles = null;
	}
}

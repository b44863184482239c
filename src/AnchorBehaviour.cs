using UnityEngine;

/// <summary>
/// Keeps this object m_padding pixels from the screen's top-left corner, placed as UIStick places
/// a TopLeft widget: x to the right, y downward (so the local y is -m_padding.y).
/// </summary>
public class AnchorBehaviour : MonoBehaviour
{
	public Vector2 m_padding;

	void Update()
	{
		transform.localPosition = new Vector3(m_padding.x, -m_padding.y, transform.localPosition.z);
	}
}

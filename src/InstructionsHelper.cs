using UnityEngine;

/// <summary>
/// Shows the fullscreen instructions and ends them. Unless a scene sets m_Instructions, the first
/// show builds them: a root of their own (FullscreenInstruction's tap deactivates the whole root)
/// with a camera and UICamera, and a FullscreenInstruction widget filling that camera's view.
/// </summary>
public class InstructionsHelper : MonoBehaviour
{
	private static InstructionsHelper m_Instance = null;

	public GameObject m_Instructions = null;

	public static InstructionsHelper Instance
	{
		get
		{
			if (null == m_Instance)
			{
				m_Instance = new GameObject("InstructionsHelper").AddComponent<InstructionsHelper>();
			}
			return m_Instance;
		}
	}

	void Awake()
	{
		m_Instance = this;
	}

	public void StartInstructionsSlideShow()
	{
		if (null == m_Instructions)
		{
			// Kept far from the scene, so no other camera's ray meets its collider.
			m_Instructions = new GameObject("Instructions");
			m_Instructions.transform.position = new Vector3(0f, -10000f, 0f);
			// Drawn over the menu, so its camera takes the taps first.
			m_Instructions.AddComponent<Camera>().depth = 2f;
			m_Instructions.AddComponent<UICamera>();

			GameObject go = new GameObject("FullscreenInstruction");
			go.transform.parent = m_Instructions.transform;
			go.transform.localPosition = new Vector3(0f, 0f, 1f);
			go.transform.localScale = new Vector3(10f, 10f, 1f);
			// FullscreenInstruction brings its UITexture and collider; its Update reads the
			// material's texture size from the first frame.
			FullscreenInstruction fi = go.AddComponent<FullscreenInstruction>();
			Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
			mat.mainTexture = new Texture2D(1, 1, TextureFormat.RGB565, false);
			fi.GetComponent<UITexture>().material = mat;
		}
		m_Instructions.SetActiveRecursively(true);
	}

	public void EndInstructionsSlideShow()
	{
		if (null != m_Instructions)
		{
			m_Instructions.SetActiveRecursively(false);
		}
	}
}

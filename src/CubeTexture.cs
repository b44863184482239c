using UnityEngine;

/// <summary>
/// On a "ColorCube": when Touch_Plane_Raycast sets Touched, shows the next of Textures on this
/// renderer (wrapping round) and clears the flag.
/// </summary>
public class CubeTexture : MonoBehaviour {

	public Texture[] Textures;

	[HideInInspector]
	public bool Touched = false;

	int CurrTexture = 0;

	void Update () {
		if (Touched) {
			Touched = false;
			if (Textures.Length > 0) {
				CurrTexture = (CurrTexture + 1) % Textures.Length;
				renderer.material.mainTexture = Textures[CurrTexture];
			}
		}
	}
}

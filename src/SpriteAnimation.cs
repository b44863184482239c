using UnityEngine;

public class SpriteAnimation : MonoBehaviour {

	public int uvAnimationTileX = 1;
	public int uvAnimationTileY = 1;
	public float framesPerSecond = 10.0f;


	// Use this for initialization		
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{	
		int index = (int)(Time.time * framesPerSecond);
		// With 4x2 tiles at 10 fps the whole index loops through 0 to 7, one tile per frame.
		index = index % (uvAnimationTileX * uvAnimationTileY);
		
		Vector2 size = new Vector2 (1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
		
		float uIndex = index % uvAnimationTileX;
		// Whole division, so the row offset steps from row to row.
		float vIndex = index / uvAnimationTileX;
		
		// V is flipped so the first frame is the top-left tile.
		Vector2 offset = new Vector2 (uIndex * size.x, (1.0f - size.y) - (vIndex * size.y));

		renderer.material.SetTextureOffset ("_MainTex", offset);
		renderer.material.SetTextureScale ("_MainTex", size );
	
	}
}

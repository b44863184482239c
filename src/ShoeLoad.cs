/*
 * At Start, finds five named children and assigns each inspector texture to its material.
 * Transform.Find returns null for a missing child, so .gameObject throws there and the later
 * assignments don't run. Using renderer.material gives each part its own material instance, so
 * other objects that share the material keep their texture.
 */
using UnityEngine;

public class ShoeLoad : MonoBehaviour {
	
	//textures for shoes
	public Texture HeelTexture;
	public Texture AnkleTexture;
	public Texture LacesTexture;
	public Texture LinerTexture;
	public Texture ToesTexture;

	private GameObject Heel;
	private GameObject Ankle;
	private GameObject Laces;
	private GameObject Liner;
	private GameObject Toes;

	// Use this for initialization
	void Start () {
		Heel = transform.Find("heel").gameObject;
		Ankle = transform.Find("ankle").gameObject;
		Laces = transform.Find("laces").gameObject;
		Liner = transform.Find("liner").gameObject;
		Toes = transform.Find("toes").gameObject;

		Heel.renderer.material.mainTexture = HeelTexture;
		Ankle.renderer.material.mainTexture = AnkleTexture;
		Laces.renderer.material.mainTexture = LacesTexture;
		Liner.renderer.material.mainTexture = LinerTexture;
		Toes.renderer.material.mainTexture = ToesTexture;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}

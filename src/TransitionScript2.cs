using UnityEngine;
using System.Collections;


public class TransitionScript2 : MonoBehaviour {
	
	Vector3 startScale;
	float startAlpha;
	Color rgbHolder;
	
	Vector3 animToScale;
	public float sizeChangeInAnim = -1;
	
	public ParticleSystem flashParticles;
	public AudioClip poofSound;
	
	void Awake () {
		//keep track of original scale and alpha
		startScale = transform.localScale;
		startAlpha = transform.renderer.material.color.a;
	}
	
	// Use this for initialization
	void Start () {
		// -1 means "not set in the inspector" and is replaced by a scale factor of 1.5.
		if (sizeChangeInAnim == -1)sizeChangeInAnim = 1.5f;
		//start turned off
		renderer.enabled = false;
		// Alpha is set to 1 here; the fade takes its starting alpha from startAlpha, captured in
		// Awake.
		rgbHolder = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, 1);
		animToScale = new Vector3(sizeChangeInAnim, sizeChangeInAnim, sizeChangeInAnim);
	}
	
	public void PlayTransition() {
		StartCoroutine(PlayTransitionFX(.5f));
	}

	IEnumerator PlayTransitionFX (float lerpSpeed) {
	
		if (flashParticles) {
			flashParticles.Play();
		}
		
		if (poofSound) {
			audio.PlayOneShot(poofSound);
		}
		
		//Display it then fade it
		renderer.enabled = true;
		
		
		float t = 0.0f;
	    	// animate the scale and alpha of the game object...
	    	while (t < 1.0f) {
	        	// t reaches 1 after lerpSpeed seconds, so the default transition runs for 0.5 s.
	        	t += Time.deltaTime * (1.0f / lerpSpeed);
	
	        	transform.localScale = Vector3.Lerp(startScale, animToScale, t);
			renderer.material.color = new Color(rgbHolder.r,rgbHolder.g,rgbHolder.b, Mathf.Lerp (startAlpha, 0 , t)); 
	
	        	yield return 0;
		}
		// Scale is put back and the renderer hidden, so the transition can be played again.
		transform.localScale = startScale;
		renderer.enabled = false;

	}
	
}

/*
 * Cycles Slides on this renderer: fade to black, swap texture, fade back in, then hold for
 * ImageShowDelay seconds. Every child is given this renderer's color each frame. When a one-finger
 * swipe is released, a fade starts at once. A leftward swipe first steps CurrSlide back two, so
 * the previous slide appears.
 */
using UnityEngine;

public class SlideShow : MonoBehaviour {

	private float LerpTime;

	public Texture[] Slides;
	bool ChangeImage;
	int CurrSlide;

	float ImageShowDelay = 6.0f;

	[HideInInspector]
	public float MoveVal;

	Color ShowColor = new Color(1,1,1,1);
	Color HideColor = new Color(0,0,0,1);

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// Serves as fade progress while changing and as the hold timer while showing.
		LerpTime = LerpTime + Time.deltaTime ;

		if (ChangeImage==true)	{

			renderer.material.color = Color.Lerp(ShowColor, HideColor, LerpTime);

			if (LerpTime > 1.0f)	{
				renderer.material.mainTexture = Slides[CurrSlide];
				ChangeImage = false;
				LerpTime = 0;
				// CurrSlide names the slide to show next, one past the one on screen.
				CurrSlide = CurrSlide + 1;
				if (CurrSlide>=Slides.Length) {CurrSlide = 0;}
			}
		}	else	{
			renderer.material.color = Color.Lerp(HideColor, ShowColor, LerpTime);

			if (LerpTime > ImageShowDelay)	{
				ChangeImage = true;
				LerpTime = 0;
			}
		}

		foreach (Transform child in transform)
		{
			child.renderer.material.color = transform.renderer.material.color;
		}



		//grab the finger swipe value
		if (Input.touchCount==1 && Input.touches[0].phase==TouchPhase.Moved) {
			MoveVal = MoveVal + Input.touches[0].deltaPosition.x;
		}
		
		//when the user releases the contact point, check which way to swap the slide
		if (MoveVal != 0 && Input.touchCount==0) {
			ChangeImage = true;
			LerpTime = 0;
			
			if (MoveVal>0) {
			}	else	{
				// Example with 5 slides, slide 0 on screen: CurrSlide 1 becomes -1 and wraps to 4,
				// so the last slide shows.
				CurrSlide = CurrSlide-2; if (CurrSlide == -1) {CurrSlide = Slides.Length-1;} if (CurrSlide <= -2) {CurrSlide = Slides.Length-2;}
			}
			
			MoveVal = 0;
			Debug.Log("changed to slide " + CurrSlide);
		}
	}
}

using UnityEngine;

public class SlideShow2 : MonoBehaviour {
	
	private float LerpTime;
	private float ChangeTime;
	
	public Texture[] Slides;
	bool ChangeImage;
	int CurrSlide;
	
	public float ImageShowDelay = 6.0f;
	public float TransitionTime = 1.0f;
	
	[HideInInspector]
	public float MoveVal;

	public int FingersForSwipe = 1; //if you want a two-finger swipe then set this to 2
	
	public Color HideColor = new Color(0,0,0,1);
	Color ShowColor = new Color(1,1,1,1);

	public float StartDelay; //starting delay so we don't start the image sequence immediately
	float StartTimer;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// No fading or swiping is handled until StartDelay has passed.
		if (StartTimer<=StartDelay)	{
			StartTimer = StartTimer + Time.deltaTime;
		}	else	{
		
		//dont begin the counter until we fully faded in
		if (ChangeImage==false && LerpTime >= 1.0f)	{
			ChangeTime = ChangeTime + Time.deltaTime;
			}
		
		// TransitionTime sets the fade length; a value of 0 divides by zero and makes the fade
		// instant.
		LerpTime = LerpTime + ( Time.deltaTime / TransitionTime);
		
		if (ChangeImage==true)	{
			
			renderer.material.color = Color.Lerp(ShowColor, HideColor, LerpTime);
			// Resetting the timer during fade-out means the hold time only counts once the slide
			// is fully visible.
			ChangeTime = 0;
			
			if (LerpTime > 1.0f)	{
				renderer.material.mainTexture = Slides[CurrSlide];
				ChangeImage = false;
				LerpTime = 0;
				CurrSlide = CurrSlide + 1;
				if (CurrSlide>=Slides.Length) {CurrSlide = 0;}
			}
		}	else	{
			
			
			renderer.material.color = Color.Lerp(HideColor, ShowColor, LerpTime);
			
			if (ChangeTime > ImageShowDelay)	{
				ChangeImage = true;
				ChangeTime = 0;
				LerpTime = 0;
			}
		}
		
		
		
		//grab the finger swipe value
		if (Input.touchCount==FingersForSwipe && Input.touches[0].phase==TouchPhase.Moved) {
			MoveVal = MoveVal + Input.touches[0].deltaPosition.x;
		}
		
		//when the user releases the contact point, check which way to swap the slide
		if (MoveVal != 0 && Input.touchCount==0) {
			ChangeImage = true;
			LerpTime = 0;
			
			if (MoveVal>0) {
			}	else	{
				// Subtracts two because the fade-out adds one, giving a net step back; -1 and -2
				// wrap to the last and second-to-last slides.
				CurrSlide = CurrSlide-2; if (CurrSlide == -1) {CurrSlide = Slides.Length-1;} if (CurrSlide <= -2) {CurrSlide = Slides.Length-2;}
			}
			
			MoveVal = 0;
			Debug.Log("changed to slide " + CurrSlide);
		}
	}
	}
}

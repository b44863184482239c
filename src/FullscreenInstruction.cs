/*
 * Shows a full-screen instruction image chosen to fit the device's aspect ratio, and hides it on
 * click. Start records both height/width and width/height ratios. It then picks a portrait and a
 * landscape texture from the "instructions/" resources folder by exact or nearest ratio, and
 * activates the object. Each Update assigns the texture for the current orientation; when no exact
 * ratio matched, it also rescales the UITexture from its starting scale by the texture's
 * proportions. A click deactivates the whole root hierarchy and ends the InstructionsHelper
 * slideshow.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UIStretch))]
[RequireComponent(typeof(UITexture))]
[RequireComponent(typeof(Collider))]
public class FullscreenInstruction : MonoBehaviour
{
	private Texture portraitImage;
	private Texture landscapeImage;

	private UITexture m_uiTexture;
		
	public String imageName640X1136     = "instructions_640X1136";
	public String imageName1136X640     = "instructions_1136X640";
	public String imageName640X960      = "instructions_640X960";
	public String imageName960X640      = "instructions_960X640";
	public String imageName1536x2048     = "instructions_1536x2048";
	public String imageName2048X1536     = "instructions_2048X1536";
	
	/// <summary>
	/// The two ratios are reciprocals: x is height/width and y is width/height. Whatever the
	/// orientation, one of them is at least 1, so each ratio test can match either way round.
	/// </summary>
	private Vector2 screenRatios;
	/// <summary>
	/// Set only by LoadImages when no ratio matches exactly; while true, Update rescales the
	/// texture every frame.
	/// </summary>
	private bool UnrecognizedScreenSize;
	/// <summary>
	/// Captured before any resize, so ResizeMainTexture always scales from the original and never
	/// compounds frame after frame.
	/// </summary>
	private Vector3 startScale;
	
    // Use this for initialization
    private void Start()
    {		
		UnrecognizedScreenSize = false;
		// The ratios must be set before LoadImages, which reads them through ScreenRatio.
		screenRatios.x = (float)Screen.height/(float)Screen.width;
		screenRatios.y = (float)Screen.width/(float)Screen.height;
        m_uiTexture = gameObject.GetComponent<UITexture>();
        startScale = m_uiTexture.transform.localScale;
        
        LoadImages();

        Show();
    }

	private void Update()
	{
		// Equal width and height count as landscape.
		if(Screen.width < Screen.height){ // Portrait
			if (UnrecognizedScreenSize)
				ResizeMainTexture(true);
			m_uiTexture.material.mainTexture = portraitImage;
		}else{ // Landscape
			if (UnrecognizedScreenSize)
				ResizeMainTexture(false);
			m_uiTexture.material.mainTexture = landscapeImage;
		}
	}

	private void OnClick()
    {       
        m_uiTexture.transform.root.gameObject.SetActiveRecursively(false);
		InstructionsHelper.Instance.EndInstructionsSlideShow();
    }

    public void Show()
    {
		if ( m_uiTexture.gameObject != null ) 
			m_uiTexture.gameObject.active = true;    
    }      
	   
    bool ScreenRatio (float ratio)
    {   	
      	// Exact float equality, so a 720x1280 screen (1.7778) does not match 1.775 and falls
      	// through to the nearest-ratio branches.
      	return (screenRatios.x == ratio || screenRatios.y == ratio); 
    }
	
	void LoadImages()
    {
    	string imageNamePortrait;
    	string imageNameLandscape;
		
		String pathName = "instructions/";
		
    	if (ScreenRatio(1.775f)){	//HD		
			imageNamePortrait = imageName640X1136;
			imageNameLandscape = imageName1136X640;
		}else if (ScreenRatio(1.5f)){
			imageNamePortrait = imageName640X960;
			imageNameLandscape = imageName960X640;
		}else if(ScreenRatio(0.75f)){
			// A 1536x2048 screen gives y = 0.75 in portrait and x = 0.75 in landscape, so both
			// orientations land here.
			imageNamePortrait = imageName1536x2048;
			imageNameLandscape = imageName2048X1536;
		}else{
			UnrecognizedScreenSize = true;
			
			// Example: 720x1280 gives x = 1.7778, which is above 1.775, so the 640x1136 pair is
			// used.
			if (screenRatios.x > 1.775f || screenRatios.y > 1.775f) {
				imageNamePortrait = imageName640X1136;
				imageNameLandscape = imageName1136X640;
			}
			else if (screenRatios.x > 1.5f){
				// Example: 800x1280 gives x = 1.6; 1.775 - 1.6 = 0.175 is not less than 1.6 - 1.5
				// = 0.1, so the 640x960 pair is chosen.
				if (((1.775f) - screenRatios.x) < (screenRatios.x - 1.5f)){
				    //Closer to 1.775
					imageNamePortrait = imageName640X1136;
					imageNameLandscape = imageName1136X640;
				}else{
					imageNamePortrait = imageName640X960;
					imageNameLandscape = imageName960X640;
				}
			}else if (screenRatios.y > 1.5f){
			     //Try swapping x and y because x may be actually larger letter side
				if (((1.775f) - screenRatios.y) < (screenRatios.y - 1.5f)){
				    //Closer to 1.775
					imageNamePortrait = imageName640X1136;
					imageNameLandscape = imageName1136X640;
				}else{
					imageNamePortrait = imageName640X960;
					imageNameLandscape = imageName960X640;
				}
			}else if (screenRatios.x > 1.33f){
				if (((1.5f) - screenRatios.x) < (screenRatios.x - 1.33f)){
				    //Closer to 1.5
					imageNamePortrait = imageName640X960;
					imageNameLandscape = imageName960X640;
				}else{
					imageNamePortrait = imageName1536x2048;
					imageNameLandscape = imageName2048X1536;
				}
			}else if (screenRatios.y > 1.33f){
			    // Try swapping x and y 
				if (((1.5f) - screenRatios.y) < (screenRatios.y - 1.33f)){
				    //Closer to 1.5
					imageNamePortrait = imageName640X960;
					imageNameLandscape = imageName960X640;
				}else{
					imageNamePortrait = imageName1536x2048;
					imageNameLandscape = imageName2048X1536;
				}
			}else{
				// In normal conditions this should not happen
				imageNamePortrait = imageName1536x2048;
				imageNameLandscape = imageName2048X1536;
			}
		}

		// A blank name leaves its texture unset, and the "as Texture" cast yields null when the
		// loaded asset isn't a Texture.
		if (!string.IsNullOrEmpty(imageNamePortrait)) {
			portraitImage = Resources.Load (pathName + imageNamePortrait) as Texture;
		}

		if (!string.IsNullOrEmpty(imageNameLandscape)) {
			landscapeImage = Resources.Load (pathName + imageNameLandscape) as Texture;
		}

	}
	
	/// <summary>
	/// Uses whichever texture is assigned at call time. A 640x1136 texture in portrait multiplies the
	/// start x scale by 1.775.
	/// </summary>
	private void ResizeMainTexture(bool Portrait)
	{
		int height = m_uiTexture.material.mainTexture.height;
		int width = m_uiTexture.material.mainTexture.width;
		
		// Scale and pixel counts multiply as floats before dividing, so nothing is truncated; in
		// landscape a 1136x640 texture multiplies the start y scale by 1136/640 = 1.775.
		if (Portrait)	
			m_uiTexture.transform.localScale = new Vector3(startScale.x*height/width , startScale.y, startScale.z) ;
		else
			m_uiTexture.transform.localScale = new Vector3(startScale.x ,startScale.y*width/height, startScale.z);
	}
	
}

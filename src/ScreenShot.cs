/*
 * Draws a scaled screenshot button, saves the full screen as a PNG under the persistent data path
 * and hands the file to the Android gallery. A button click or TakeScreenShot sets TakeShot.
 * LateUpdate consumes it, shows a busy indicator and starts the capture coroutine, which clears
 * Touched and the indicator when done. Touched hides the button only during a capture the button
 * started.
 */
using UnityEngine;
using System.Collections;
using System.IO;

[RequireComponent (typeof (AudioSource))]

public class ScreenShot : MonoBehaviour {
	public string SSPrefix = "screenshot";
	public bool PlaySound;
	public Texture2D ButtonImage;

	public string AndroidFileTitle = "screenshot";

	public bool UseGUIStyle;
	public GUIStyle ButtonStyle;

	bool Touched;

	public Rect ButtonPosition;
	Rect ButtonPosScaled;

	public bool PositionCenterBottom = true;

	private bool TakeShot;

	public void TakeScreenShot ()		{
		TakeShot = true;
	}

	void Update ()
	{
		float factorBorder = Mathf.Min(Screen.width, Screen.height);
		
		float factorPixel = 1536f/factorBorder;
		// Layout is authored for a 768-pixel short side: on 1080x1920 the factor is 1.40625, so a
		// button 100 wide becomes about 141.
		float factorScaled = factorBorder /768f;

		ButtonPosScaled.x = ButtonPosition.x * factorScaled;
		ButtonPosScaled.y = ButtonPosition.y * factorScaled;
		ButtonPosScaled.width = ButtonPosition.width * factorScaled;
		ButtonPosScaled.height = ButtonPosition.height * factorScaled;

		if (PositionCenterBottom==true)
		{
		 	// Overrides the authored x and y: centered, and 10 scaled pixels above the bottom
		 	// edge.
		 	ButtonPosScaled.x = (Screen.width - ButtonPosScaled.width) / 2;
		 	ButtonPosScaled.y = Screen.height - ButtonPosScaled.height - 10 * factorScaled;
		}
	}

	void LateUpdate ()
	{
		if (TakeShot==true)	{
			//turn on busy indicator
			GaldarixUtils.SetBusyIndicator(true, "Saving Screenshot");

			TakeShot=false;

			// The leading slash is needed because this is appended directly to persistentDataPath;
			// shots within the same second get the same name.
			string filename = "/" + SSPrefix + "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";

			StartCoroutine(CaptureScreenShot(filename));
		}
	}

	void OnGUI ()
	{
		if (Touched==false)
		{
			if (UseGUIStyle==true)					{
			 if (GUI.Button(ButtonPosScaled, ButtonImage, ButtonStyle) ) {
				Touched = true;

				TakeShot=true;
				}
			} else	{
			 if (GUI.Button(ButtonPosScaled, ButtonImage) )	{
				Touched = true;

				TakeShot=true;
				}
			}
		}
			
	}


    IEnumerator CaptureScreenShot( string filename)
    {
		string filePath = Application.persistentDataPath + filename;

		Debug.Log("Screen Shot path: " + filePath);

		// Waits until the frame has finished rendering so ReadPixels reads the completed image.
		yield return new WaitForEndOfFrame();

		int TexWidth = Screen.width;
		int TexHeight = Screen.height;
		
		Texture2D SSTex = new Texture2D(TexWidth, TexHeight, TextureFormat.RGB24, false);
		SSTex.ReadPixels(new Rect(0, 0, TexWidth, TexHeight), 0, 0);
		SSTex.Apply();

		byte[] Bytes = SSTex.EncodeToPNG();
		// Only the encoded bytes are needed after this, so the texture is released.
		Destroy(SSTex);

		File.WriteAllBytes(filePath, Bytes);

		int frame = 0;

		// Polls up to 300 frames for the file to appear before giving up.
		while(File.Exists (filePath) == false && frame < 300)
		{
			yield return null;
			frame++;
		}

		if (File.Exists (filePath) == true)		{
			Debug.Log("save to gallery: " + filename);

			EtceteraAndroid.saveImageToGallery(filePath, AndroidFileTitle);
		}
		else if (File.Exists (filePath) == false)
		{
			Debug.Log("Error: file not found to write to album: " + filePath);
		}

		// Reset on both outcomes so the button shows again.
		Touched = false;
		GaldarixUtils.SetBusyIndicator(false, string.Empty);
    }

}

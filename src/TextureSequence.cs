//*************************************************************
//  Texture Sequence to Animate Textures Based on FPS 
//  Plays one time and stops on last frame unless repeat is on
//*************************************************************

using UnityEngine;

/// <summary>
/// Swaps SequenceObject's main texture through SequenceImages at FPS images per second.
/// </summary>
public class TextureSequence : MonoBehaviour {

public float FPS = 24;  // 24 frames per second

public GameObject SequenceObject;

public bool Repeat; // Repeat Sequence

public bool ResetOnEnable; // Reset sequence when game object is enabled

public Texture[] SequenceImages;

// Private Vars
private float ChangeTime; // 1/fps
private float ElapsedTime;
private int TotalImages;
private int CurrentImage;

// Useable Functions
void Start()
    {
    // FPS 24 gives about 0.0417 s per image. An FPS of 0 gives an infinite interval, so the image
    // never changes.
    ChangeTime = 1.0f/FPS;
    // This is the last valid index, not the count: 10 images give 9.
    TotalImages = SequenceImages.Length-1;
    }
  
void OnEnable()
    {
    if (ResetOnEnable==true)
        {
        ElapsedTime = 0;
        CurrentImage = 0;
        }
    }

void OnDisable()
    {
    if (ResetOnEnable==true && SequenceObject != null)
        {
        // While disabled, the first image is left showing.
        SequenceObject.renderer.material.mainTexture = SequenceImages[0];
        }
    }

void Update()
    {
    ElapsedTime = ElapsedTime + Time.deltaTime; // add time since last frame
    if (ElapsedTime >= ChangeTime) // is time longer than FPS
        {
            // CurrentImage is TotalImages+1 after the last image is shown. Repeat wraps to 0;
            // otherwise the last image is shown again on every tick.
            if (CurrentImage>TotalImages) // Reset to image zero when sequence at last image and Repeat is true
            {
                if (Repeat ==true)
                {CurrentImage = 0;}
                else
                {CurrentImage = TotalImages;}
            }
            if (SequenceObject!=null)
                {SequenceObject.renderer.material.mainTexture = SequenceImages[CurrentImage];} // Swap to next image
            // Overshoot past ChangeTime is discarded, so the real rate can fall slightly below
            // FPS.
            ElapsedTime = 0; // Reset Time
            CurrentImage++;

    }
}

}

using UnityEngine;

public class AnimateTextureUV : MonoBehaviour
{
    //The script attac into particule system
    //framesPerSecond lower is slower
    //collumn and rows is texture atlas column and rows
    public float uvAnimationTileX = 24f; //24 //Here you can place the number of columns of your sheet. The above sheet has 24
    public float uvAnimationTileY = 1f; //10 //Here you can place the number of rows of your sheet. The above sheet has 1
    public float framesPerSecond = 10f; //Here you can adjust the speed of the animation
    private Vector2 scale; //Change pixels to coordinates 
    private float timer;    //store time since last update (animation)
    private float fpsInverse;

    void Start()
    {
        // One cell of the sheet in UV units: 24 columns and 1 row give (1/24, 1).
        scale = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        fpsInverse = 1.0f / framesPerSecond;
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;        //calculate time since last update in 
        if (timer >= 1 * fpsInverse)    //if Tick based on fps
        {
            timer = 0;  //reset timer
            // The frame comes from Time.time, not the accumulated timer, so skipped ticks don't
            // slow the animation. Example: at 3.0 s and 10 fps, frame 30 wraps to 6, giving an x
            // offset of 6/24 = 0.25.
            float currIndex = (int)(Time.time * framesPerSecond) % (uvAnimationTileX * uvAnimationTileY); //%   % is used to calculate remaindr (to loop it when its over).
            float column = currIndex % uvAnimationTileX;
            float row = (int)(currIndex / uvAnimationTileX);
            // V starts at the bottom, so 1 - scale.y is the top row.
            Vector2 offset = new Vector2(column * scale.x, 1.0f - scale.y - row * scale.y);
            renderer.material.SetTextureOffset("_MainTex", offset);
            renderer.material.SetTextureScale("_MainTex", scale);
        }
    }
}

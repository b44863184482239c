/*
 * Decides once, in Awake, whether videos can play on a texture by checking the OS string, device
 * model and screen size, then copies that flag into each MyVideoPlaybackBehavior2 found at that
 * moment and sets deviceInited. PauseOtherVideos and ClearVids work on that cached array, and
 * CheckWentToFullScreen reads and resets a flag that other code sets.
 */
using System;
using UnityEngine;

public class MyVideoPlaybackController2 : MonoBehaviour
{
    [HideInInspector]
    public bool playableOnTexture;
    [HideInInspector]
    public bool deviceInited;
    private Vector2 mTouchStartPos;
    
    private bool mTouchMoved;
    private float mTimeElapsed;
    
    private bool mTapped;
    private float mTimeElapsedSinceTap;
    
    [HideInInspector]
    public bool mWentToFullScreen;
    
    
    [HideInInspector]
    public bool iPHone3gs;
    [HideInInspector]
    public float screenRatio;
    
    
    private MyVideoPlaybackBehavior2[] vids;
    
    
    void Awake()
    {
        InitForDevice();
    }
    
    /// <summary>
    /// ///////////////// detect device type ///////////////////
    /// </summary>
    private void InitForDevice()
    {
        Vector2 screenSize = new Vector2(Screen.width,Screen.height);
        
        int max = (int) Mathf.Max(screenSize.x, screenSize.y);
        int min = (int) Mathf.Min(screenSize.x, screenSize.y);
        
        // Long side over short side, so orientation does not matter: 1920x1080 gives 1920/1080 ≈
        // 1.78.
        screenRatio = (float)max/min;
        
        vids = (MyVideoPlaybackBehavior2[]) FindObjectsOfType(typeof(MyVideoPlaybackBehavior2));
        
        string deviceModel = SystemInfo.deviceModel;
        string osType = SystemInfo.operatingSystem;
        
        if( osType.Contains("Android")){
            Debug.Log("  Android device model:  "+deviceModel);
            
            // Contains is case-sensitive, which is why both spellings of the model name are
            // tested.
            if(osType.Contains("Android OS 2")
               || deviceModel.Contains("nexus") || deviceModel.Contains("Nexus")
               || deviceModel.Contains("GT-P3113")){
                // android 2
                playableOnTexture = false;
            }else{
                // android 3 and greater
                playableOnTexture = true;
            }
        }
        
        if( osType.Contains("iPhone OS")){
            // Uses the longer screen side: a 480x320 screen gives max 480, so texture playback is
            // turned off.
            if( max < 640) // iPhone3 and iPod 3
            {
                iPHone3gs = true;
                playableOnTexture = false;
            }else
            {
                playableOnTexture = true;
            }
        }
        
        // On any other OS neither branch runs, and playableOnTexture keeps whatever value it
        // already had.
        for (int i = 0; i < vids.Length; i++)
        {
            vids[i].playLoresVideo = playableOnTexture;
        }
        
        deviceInited = true;
    }
    
    private void PauseOtherVideos(MyVideoPlaybackBehavior2 currentVideo)
    {
        for (int i = 0; i < vids.Length; i++) {
            // Logs once per cached video and needs currentVideo to have a parent transform.
            Debug.Log("PauseOtherVideos on VideoPlaybackController called! currentVid = "+currentVideo.transform.parent.name);
            if (vids[i] != currentVideo) {
                if (vids[i].CurrentState == VideoPlayerHelper.MediaState.PLAYING)
                {
                    vids[i].VideoPlayer.Stop();
                }
            }
        }
    }
    
    public bool CheckWentToFullScreen()
    {
        bool fullScreenFlag = mWentToFullScreen;
        // Resetting on read means each full-screen switch is reported to one caller only.
        mWentToFullScreen = false;
        return fullScreenFlag;
    }
    
    public void ClearVids()
    {
        vids = new MyVideoPlaybackBehavior2[0];
    }
    
}

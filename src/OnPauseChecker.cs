/*
 * On pause, it stops, unloads and deinitializes each registered video player and empties the list.
 * It then tells the playback controller to clear its videos and destroys the static prExp object.
 * On resume it only raises a static flag. Neither flag is cleared here.
 */
using UnityEngine;
using System.Collections.Generic;
public class OnPauseChecker : MonoBehaviour {
	/// <summary>
	/// Static, so other code can set the object to destroy on pause.
	/// </summary>
	public static GameObject prExp;

	MyVideoPlaybackController2 vidPlaybackController;
	public static bool appHasBeenPaused=false;
	public static bool appHasBeenUnPaused=false;

	public List<VideoPlayerHelper> mVideoPlayers = new List<VideoPlayerHelper>();

	void Awake()
	{
		vidPlaybackController = GetComponent<MyVideoPlaybackController2>();
	}
	public void ShowList()
	{
		Debug.Log("  List  added: " + mVideoPlayers[0]);
	}
	void OnApplicationPause(bool pause)
	{
			
		if (pause)
		{
			appHasBeenPaused=true;
			// Entered only if the first entry is non-null; RemoveAt(i) followed by i-- keeps the
			// index at 0, so the list drains from the front.
			if(mVideoPlayers.Count > 0 && mVideoPlayers[0]!=null){
				for(int i=0; i < mVideoPlayers.Count; i++)  {
				Debug.Log(" OnPauseChecker videoplayerbehaviors " + mVideoPlayers[i]);
				Debug.Log("OnPauseChecker:  mvideoplayers.length = "+ mVideoPlayers.Count); 
				mVideoPlayers[i].Stop();
				mVideoPlayers[i].Unload();
				mVideoPlayers[i].Deinit();
				mVideoPlayers.RemoveAt(i);
				i--;
					}
				}
				vidPlaybackController.ClearVids();
				if(prExp!=null){
							Debug.Log("  Destroy prExp NOW! ");
							Destroy(prExp.gameObject);
							Resources.UnloadUnusedAssets();
				}		
		}
		else 
		{
			appHasBeenUnPaused=true;
		}
	}
}

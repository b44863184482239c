/*
 * Starts the app: on a first run with m_DoFirstTimeInstructions set, it marks the instructions as
 * shown in PlayerPrefs and plays a full-screen instructions movie; otherwise it loads the scenes
 * at once. On return from the movie, OnApplicationPause reports a resume and loads the scenes
 * then. LoadScenes runs once, initialising ImageTrackerEx before adding each listed overlay scene
 * additively.
 */
using System.Collections;
using UnityEngine;

public class galdarixStart : MonoBehaviour 
{	
    	public string[] m_SceneOverlays;

    	private bool m_ScenesLoaded;
	public bool m_DoFirstTimeInstructions = true;

    	void Start() 
    	{
		if (m_DoFirstTimeInstructions && PlayerPrefs.GetInt("shown_about", 0) == 0) {
			Debug.Log("First time running, will play instructions");
			// The flag is saved before the movie plays, so the movie is not shown again even if
			// the app closes during it.
			PlayerPrefs.SetInt("shown_about", 1);
			PlayerPrefs.Save();
			StartCoroutine(DelayedVideoStart());
		} else {
			Debug.Log("Not the first time running, will go straight to normal app flow");
			LoadScenes();
		}
    	}

	IEnumerator DelayedVideoStart() {
		// The movie starts after a 0.1 second wait, on a later frame than Start.
		yield return new WaitForSeconds(.1f);
		string filename = "instructions.m4v";
		Handheld.PlayFullScreenMovie( filename, Color.black, FullScreenMovieControlMode.CancelOnInput);
	}

	void LoadScenes() {
		if (m_ScenesLoaded) {
			return;
		}
		// Set before loading so that Start and OnApplicationPause cannot add the overlays twice.
		m_ScenesLoaded = true;
		
		ImageTrackerEx.Init();
        
		foreach (string level in m_SceneOverlays)
		{
		    // Null or empty entries in the list are skipped.
		    if (null != level && level != string.Empty)
		        Application.LoadLevelAdditive(level);
		}
	}
		

    	void LoadMainMenu(string strMainMenu)
    	{
        	Object main = Resources.Load(strMainMenu);
        
       		if (null == main) 
       		{
            		Debug.Log("Error loading main menu");	
            		return;
        	}
        
        	GameObject goMainMenu = (GameObject) Instantiate(main);
        
        	if(null == goMainMenu)
        	{
            		Debug.Log("Error instantiating main menu");	
            		return;
        	}

		// For JPEG video - disable depth clearing in main menu (background quad)
		Camera cam = goMainMenu.GetComponentInChildren< Camera >();
		if (null != cam)
		{
			cam.clearFlags = CameraClearFlags.Nothing; //disable depth clear
		}
		

        	Debug.Log("Main menu added successfully");	
    	}

	void OnApplicationPause(bool bIsPaused) {
		if (!bIsPaused) {
			Debug.Log("App resuming");
			// Any resume before the scenes are loaded triggers LoadScenes; once loaded, later
			// resumes do nothing.
			if (!m_ScenesLoaded) {
				Debug.Log("App resume (hopefully from playing intructions video). Now going to normal app flow");
				LoadScenes();
			}
		}
	}
		
}

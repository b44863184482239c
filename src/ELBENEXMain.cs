/*
 * Start's download and Update's frame loop meet through runWWWonce: only after the list parses
 * does Update find the athletes and give each one the link at its index. Update's first pass only
 * sets AssetsLoaded, so all work begins on the second frame. From then on, previousHitTransform
 * holds the single highlighted target and url holds its link, which ScreenTapped reads. ret tells
 * OnGUI whether to draw the reticle at full or faded alpha.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Downloads a link list, attaches ELBENEX2nd to athlete objects, highlights the athlete under the
/// screen centre and opens its link on a tap.
/// </summary>
public class ELBENEXMain : MonoBehaviour {

	
    public string LINKS = "http://content.example/placeholder/links.txt";
	
	GameObject sound;
	bool runWWWonce = true;
    string url;
    public string[] urls;
    public GameObject[] Players;
	
	bool ensureReticleSwitch = true;
	bool ret = true;
	
	
	bool AssetsLoaded = false;
	public string HitTarget;
	bool Touched = false;
	bool InitializeExp = true;
	RaycastHit hit;
	Transform previousHitTransform;
	GameObject TheReticle;
	public Texture2D reticle;
	float timer = 0;
	GUITexture fadeRet;

    WWW www;
	public AudioClip clip;
	
	// Use this for initialization
	IEnumerator Start () {	
		sound = GameObject.Find ("CameraSound");
		// Links are parsed only when the download has no error; otherwise the error is logged,
		// runWWWonce stays true and nothing retries.
		if (runWWWonce)
        {

		    WWW www = new WWW(LINKS);
            yield return www;
            if (www.error == null)
            {
                Debug.Log("WWW succeeded");
                string myLINKS = www.text;
                ParseString(myLINKS);
                runWWWonce = false;
            }
            else
                Debug.Log("WWW failed: " + www.error);

        }
	}

    void ParseString(string str)
    {
        // Splits on the first character of the platform newline and trims the other one from each
        // entry. With "\r\n", "a\r\nb" splits on '\r' into "a" and "\nb", and the trim leaves "b".
        // Blank lines stay as empty entries, so each line keeps its index.
        urls = str.Split(System.Environment.NewLine[0]);
        for (int i = 0; i < urls.Length; i++)
        {
            string url = urls[i];
            url = url.Trim('\r', '\n');
            urls[i] = url;
        }
    }
	
	void OnGUI(){
		if(AssetsLoaded){
			if(ret){
				timer=0;
				DrawReticle();
			}
			else
				FadeReticle();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(AssetsLoaded){
			if(InitializeExp){
                if (runWWWonce == false)
                {
                    InitializeExperience();
                    InitializeExp = false;
                    UpdateUrl();
                }
			}else{
				if(Camera.main){
					AimToHighlight();
				}
				// Touched latches on the first frame a touch appears and clears only when no
				// fingers remain, so one tap starts one ScreenTapped.
				if(Input.touchCount > 0 && Touched == false){
					Touched = true;
					StartCoroutine(ScreenTapped());
				}
				if(Input.touchCount == 0){
					Touched = false;
				}
			}
		}else
			AssetsLoaded = true;
	}
	
	IEnumerator ScreenTapped()
	{
		
		if(sound != null){
			sound.audio.Play();
			// The 0.76 second wait lets the sound play before the URL opens; with no sound object
			// there is no wait.
			yield return new WaitForSeconds(0.76f);
		}
		// url is empty after a frame whose ray hit nothing, and null until a target carrying a
		// link has been aimed at.
		if(url == null){
			Debug.Log("WARNING: Could not open URL: url is null");
		}
		else if(url.Equals(string.Empty)){
			Debug.Log ("WARNING: Could not open URL: url is empty");
		}
		else{
			Debug.Log ("Opening url: "+url);
			Application.OpenURL(url);
		}
	}
	
	void AimToHighlight(){
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width/2,Screen.height/2,0));
		Debug.DrawRay(ray.origin, ray.direction);

    	if(Physics.Raycast(ray, out hit, 1000)){
			Debug.Log ("Hit detected!");
    	    if(hit.transform.tag == HitTarget)
			{
				ret = false;
				Debug.Log ("Hit Target Detected");
				// Work happens only when the target changes, so the sound and the on/off switch
				// run once per new target, not every frame.
				if(hit.transform != previousHitTransform)
				{
					Debug.Log ("Hit Transform Not Equal To Previous");
					if(previousHitTransform != null)
					{
						Debug.Log (" if Previous transform not equal to null");
						TurnTargetOff(previousHitTransform);
					}
					AudioSource.PlayClipAtPoint(clip, new Vector3(0,0,0));
					TurnTargetOn(hit.transform);
					Debug.Log ("Component transform enabled through script");
					url = hit.transform.parent.GetComponent<ELBENEX2nd>().GetUrl();
					Debug.Log ("url set through hit transform script");
					previousHitTransform = hit.transform;
					Debug.Log ("previous transform set to hit.transform");
				}
			}else
				ret = true;
    	}
		else
		{		
			ret = true;
			// Clearing url makes a tap while aiming at nothing log a warning instead of opening
			// the last link.
			url = string.Empty;
			if(previousHitTransform != null)
			{
				TurnTargetOff(previousHitTransform);
				previousHitTransform = null;
				Debug.Log ("No Hit Detected");
			}
		}
	}
	
	void TurnTargetOn(Transform g)
	{
		Debug.Log ("Turning target on: "+g.position);
        g.parent.GetComponent<ELBENEX2nd>().RenderOnOff(true);
	}
	
	void TurnTargetOff(Transform g)
	{
		Debug.Log ("Turning target off: "+g.position);
		g.parent.GetComponent<ELBENEX2nd>().RenderOnOff(false);
	}
	
	void DrawReticle(){
			// A centred square three quarters of the screen width wide; on 800x480 it is 600
			// across at x 100, y -60.
			float reticleSize = Screen.width*0.75f;
			float xPos = (Screen.width-reticleSize)/2;
			float yPos = (Screen.height-reticleSize)/2;
			GUI.DrawTexture(new Rect(xPos,yPos,reticleSize,reticleSize), reticle);
	}
	
	void FadeReticle(){
			if(timer < 1)
			{
				// timer gains deltaTime/0.4 per call, so alpha falls from 1 to 0.5 over about 0.4
				// seconds at one call per frame, then holds at 0.5.
				GUI.color = new Color(GUI.color.r,GUI.color.g,GUI.color.b,Mathf.Lerp(1, 0.5f, timer));
				timer += Time.deltaTime/0.4f;
			}else
				GUI.color = new Color(GUI.color.r,GUI.color.g,GUI.color.b, 0.5f);
        
            DrawReticle();
        GUI.color = new Color(GUI.color.r,GUI.color.g,GUI.color.b, 1);
	}
	
	void SetAlpha(Renderer r, bool on)
	{
		if(on)
			r.material.color = new Color(r.material.color.r,r.material.color.g,r.material.color.b,1);
		else
			r.material.color = new Color(r.material.color.r,r.material.color.g,r.material.color.b,1f/3f);
	}

    void UpdateUrl()
    {
        // Players and urls need at least five entries each; an athlete that was not found leaves a
        // null slot, which is skipped.
        for (int i = 0; i < 5; i++)
        {
            if (Players[i] != null)
            {
                Players[i].GetComponent<ELBENEX2nd>().SetURL(urls[i]);
            }
        }
    }

    void InitializeExperience()
    {
        Debug.Log("Initializing...");

        string[] names = { "Athlete1", "Athlete2", "Athlete3", "Athlete4", "Athlete5" };

        for (int i = 0; i < 5; i++)
        {
            Players[i] = GameObject.Find(names[i]);
            if (Players[i] != null)
            {
                Players[i].AddComponent("ELBENEX2nd");
            }
        }
    }

}

/*
 * Holds one target's link and shows or hides its ring. The visual state changes only inside
 * Update, and only when the requested flag differs from the last one applied. RenderOnOff records
 * the request, and Update applies it through RenderObjectAndChildren. That call either lifts and
 * shows the ring and hides the halo, or puts the ring back and shows the halo.
 */
using UnityEngine;

public class ELBENEX2nd : MonoBehaviour {

    bool on;
    bool previousOn;
    GameObject halo;
    GameObject ring;
    Vector3 startPosition;
    string url;

	// Use this for initialization
	void Start () {
        Debug.Log("Started ELBENEX2nd");
        halo = gameObject.transform.Find("Halo").gameObject;
        ring = gameObject.transform.Find("RingCollider").gameObject;
        // The ring is tagged "HitTarget" so the reticle raycast in ELBENEXMain can recognise it.
        ring.tag = "HitTarget";
        startPosition = ring.transform.position;
	}

    void OnEnable()
    {
        on = false;
        // Setting previousOn opposite to on makes the next Update apply the off state, so each
        // enable starts with the ring hidden.
        previousOn = true;
    }
	
	// Update is called once per frame
	void Update () {
        if (on != previousOn)
        {
            if (on == false)
            {
                RenderObjectAndChildren(false);
            }
            else
            {
                RenderObjectAndChildren(true);
            }
            previousOn = on;
        }
	
	}

    public void SetURL(string s)
    {
        url = s;
    }

    public void RenderOnOff(bool onoff)
    {
        Debug.Log("Render " + onoff);
        on = onoff;
    }

    public void RenderObjectAndChildren(bool onoff)
    {
        if (onoff == true)
        { ring.transform.position = new Vector3(startPosition.x,8f,startPosition.z); }
        else
        {
            ring.transform.position = startPosition;
        }
        ring.renderer.enabled = onoff;

        Renderer[] rArr = ring.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rArr)
        {
            r.enabled = onoff;
        }

        // The halo is active exactly while the ring is hidden.
        halo.SetActiveRecursively(!onoff);
    }
    public string GetUrl()
    {
        return url;
    }

}

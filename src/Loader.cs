/*
 * Drives a two-half circular progress indicator from the static PercentLoaded, which other code
 * writes. StartLoader shows the indicator and marks it busy, clearing IsReady and Progressed.
 * DoLoader rotates the halves each frame, and once the percentage reaches 100 it schedules a stop
 * half a second later that hides the indicator and sets IsReady again. Progressed records whether
 * the percentage was ever seen strictly between 10 and 100, so callers can tell whether the
 * indicator will end itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Loader : MonoBehaviour
{
    public static float PercentLoaded = 0f;
    private static bool isReady;
    public static bool IsReady
    {
        get { return isReady; }
    }

    private static bool progressed;
    public static bool Progressed
    {
        get { return progressed; }
    }

    public GameObject circleGray1;
    public GameObject circleGray2;
    public TextMesh percentText;
    public Vector3 scale;

    private static Loader m_Instance;
    private bool stopping;

    Transform m_Transform;
    Quaternion m_NewRotation;

    void Awake()
    {
        m_Instance = this;
        m_Transform = transform;
        m_NewRotation = Quaternion.identity;

        isReady = true;
        stopping = false;
        Loader.PercentLoaded = 0f;
    }

    void Update()
    {
        DoLoader();
    }

    void DoLoader()
    {
        if (PercentLoaded < 50)
        {
            circleGray1.active = true;
            circleGray2.active = true;

            // −3.6 degrees per percent turns 0–100 into a full circle, so 25 gives −90. The second
            // half adds 180 so it carries on from where the first stops at 50.
            m_NewRotation = Quaternion.Euler(circleGray1.transform.localRotation.x, circleGray1.transform.localRotation.y, (PercentLoaded * -3.6f));
            circleGray1.transform.localRotation = m_NewRotation;
        }
        else if (PercentLoaded >= 50 && PercentLoaded < 100)
        {
            circleGray1.active = false;
            circleGray2.active = true;

            m_NewRotation = Quaternion.Euler(circleGray2.transform.localRotation.x, circleGray2.transform.localRotation.y, (PercentLoaded * -3.6f) + 180);
            circleGray2.transform.localRotation = m_NewRotation;
        }
        else if (PercentLoaded >= 100)
        {
            circleGray1.active = false;
            circleGray2.active = false;
            if (this.stopping == false)
            {
                this.stopping = true;
                this.StartCoroutine(DelayedStop());
            }
		}
		
		if(progressed == false && PercentLoaded < 100 && PercentLoaded > 10)
		{
			progressed = true;
		}
		
		percentText.text = Mathf.Round(PercentLoaded).ToString() + "%";
    }
    void FakePercentLoaded()
    {
        if (PercentLoaded < 100)
        {
            PercentLoaded += 0.25f;
        }
    }
    /// <summary>
    /// Ignored while the loader is already running, so a second StartLoader does not reset the
    /// percentage.
    /// </summary>
    public static void StartLoader()
    {
        if (Loader.IsReady)
        {
            Loader.PercentLoaded = 0f;
            m_Instance.StartLoaderInt();
        }
    }

    public static void EndLoader()
    {
        m_Instance.EndLoaderInt();
    }

    void StartLoaderInt()
    {
        m_Transform.localScale = this.scale;
        circleGray1.transform.localRotation = Quaternion.identity;
        circleGray2.transform.localRotation = Quaternion.identity;

        isReady = false;
        progressed = false;
    }

    void EndLoaderInt()
    {
        // Zero scale hides the indicator, and clearing stopping lets the next run schedule its own
        // delayed stop.
        Loader.PercentLoaded = 0f;
        m_Transform.localScale = Vector3.zero;
        isReady = true;
        this.stopping = false;
    }

    IEnumerator DelayedStop()
    {
        yield return new WaitForSeconds(0.5f);
        this.EndLoaderInt();
    }
}

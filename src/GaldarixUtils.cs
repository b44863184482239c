/*
 * Gathers static helpers for an Android app: colour parsing, a busy indicator, a native alert, a
 * web view, fullscreen video and an asset check. A lazily created instance that survives scene
 * loads hosts the coroutines and per-call state. Opening a web page or video first deactivates the
 * GameObject named ARCamera and keeps it in m_QCAR; closing the web view or resuming the app
 * reactivates it after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;

public class GaldarixUtils : MonoBehaviour
{
    public static void Log(string log)
    {
        UnityEngine.Debug.Log(log);
    }

    /// <summary>
    /// Reads the first six characters as RR, GG and BB hex pairs with full alpha, so "FF8000" gives
    /// (255, 128, 0, 255); a leading '#' or a shorter string makes parsing throw.
    /// </summary>
    public static Color32 HexToColor(string hex)
    {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }

    private static ScreenOrientation previousOrientation;

    private static MainMenu m_MainMenu;
    /// <summary>
    /// Looks the menu up by GameObject name and caches it; a failed lookup leaves the cache null,
    /// so the next call searches again.
    /// </summary>
    private static MainMenu GetMainMenu()
    {
        if (null == m_MainMenu)
        {
            GameObject obj = GameObject.Find("Button0 (button_open_menu)");
            if (null != obj)
            {
                m_MainMenu = obj.GetComponent<MainMenu>();
            }
        }

        return m_MainMenu;
    }

    public delegate void DrawBusyIndicatorDelegate(bool bEnable);
    private static DrawBusyIndicatorDelegate m_DrawBusyIndicatorDelegate = null;
    public static void SetDrawBusyIndicatorDelegate(DrawBusyIndicatorDelegate func)
    {
        m_DrawBusyIndicatorDelegate = func;
    }

    /// <summary>
    /// With a delegate, only the flag is passed and the message goes unused. Without one, showing
    /// logs busy_indicator and opens a native "Please wait" dialog, and hiding closes it.
    /// </summary>
    public static void SetBusyIndicator(bool bBusy, string message)
    {
        if (m_DrawBusyIndicatorDelegate != null)
        {
            m_DrawBusyIndicatorDelegate(bBusy);
        }
        else
        {
            if (bBusy)
            {
                GaldarixAnalytics.Instance.LogEvent("busy_indicator", new Dictionary<string, string>() { { "message", message } }, true);
                EtceteraAndroid.showProgressDialog("Please wait", message);
            }
            else
            {
                EtceteraAndroid.hideProgressDialog();
            }
        }
    }

    private static GaldarixUtils m_Instance = null;
    /// <summary>
    /// Creates the host on first use and keeps it across scene loads; AddComponent runs Awake,
    /// which also sets m_Instance.
    /// </summary>
    private static GaldarixUtils GetInstance()
    {
        if (null == m_Instance)
        {
            GameObject go = new GameObject("GaldarixUtils");
            m_Instance = go.AddComponent<GaldarixUtils>();
            DontDestroyOnLoad(go);
        }

        return m_Instance;
    }

    /// <summary>
    /// Autorotation is switched off in all four orientations here; OnWebViewFinished turns it back
    /// on when the web view is cancelled.
    /// </summary>
    public static void OpenURL(string url, Action callback = null)
    {
        ARExperienceMgr.Reset();
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        GaldarixUtils instance = GetInstance();
        instance.StartCoroutine(instance._OpenURL(url, callback));
    }

    private Action m_OnWebViewClose;
    private IEnumerator _OpenURL(string url, Action callback = null)
    {
        // Waits for two frame ends around deactivating the camera object, then clears the colour
        // buffer, not depth, to black.
        yield return new WaitForEndOfFrame();

        m_QCAR = GameObject.Find("ARCamera");
        if (null != m_QCAR)
        {
            m_QCAR.active = false;
        }

        yield return new WaitForEndOfFrame();

        GL.Clear(false, true, Color.black);

        m_OnWebViewClose = callback;

        // Web view analytics
        string link_name = "unknown";
        if (null != SparkMgr.ActiveSparkDescs && null != SparkMgr.ActiveSparkDescs.m_Name)
        {
            link_name = SparkMgr.ActiveSparkDescs.m_Name;
        }

        GaldarixAnalytics.Instance.LogEvent("browser_launch", new Dictionary<string, string>() 
        { 
            {"link_name", link_name}, 
            {"link_url", url} 
        }, true);

        Log("Etcetera showWebPage start");
        EtceteraAndroid.showWebView(String.Empty, url);
        // Both handlers are added on every call, and OnWebViewClose removes both.
        EtceteraAndroidManager.webViewCancelledEvent += OnWebViewClose;
        EtceteraAndroidManager.webViewCancelledEvent += OnWebViewFinished;
        Log("Etcetera showWebPage stop");
        // OnWebViewClose() will be invoked by Etcetera via OnWebViewCancelledEvent
    }

    /// <summary>
    /// Runs once the web view is cancelled: unsubscribes, starts reactivating the camera object,
    /// then runs the stored callback once and forgets it.
    /// </summary>
    void OnWebViewClose()
    {
        Log("OnWebViewClose()");
        EtceteraAndroidManager.webViewCancelledEvent -= OnWebViewClose;
        EtceteraAndroidManager.webViewCancelledEvent -= OnWebViewFinished;
        StartCoroutine(_DelayedReEnableQCAR());

        if (null != m_OnWebViewClose)
        {
            m_OnWebViewClose();
            m_OnWebViewClose = null;
        }
    }

    /// <summary>
    /// Static, so it needs no instance; it logs browser_close with the active name, or "unknown"
    /// when there is none, and restores autorotation.
    /// </summary>
    static void OnWebViewFinished()
    {
        // Log analytics event to differentiate when user cancelled the web view VS when
        // user clicked on the known link (or some other link, YouTube, etc)
        string link_name = "unknown";
        if (null != SparkMgr.ActiveSparkDescs && null != SparkMgr.ActiveSparkDescs.m_Name)
        {
            link_name = SparkMgr.ActiveSparkDescs.m_Name;
        }

        GaldarixAnalytics.Instance.LogEvent("browser_close", new Dictionary<string, string>()
        {
            {"link_name", link_name }
        }, true);

        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
    }

    private GameObject m_QCAR;
    /// <summary>
    /// Clears depth and colour, waits a frame end and 0.6 s, reactivates the stored object if still
    /// inactive and drops the reference, so later runs do nothing until an opener finds it again.
    /// </summary>
    private IEnumerator _DelayedReEnableQCAR()
    {
        GL.Clear(true, true, Color.black);
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(0.6f);
        if (null != m_QCAR)
        {
            if (m_QCAR.active == false)
            {
                m_QCAR.active = true;
            }
            m_QCAR = null;
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// After 1 s restarts target recognition, skipping it when the wrapper instance is missing.
    /// </summary>
    private IEnumerator _DelayedReEnableScanBar()
    {
        yield return new WaitForSeconds(1f);
        if (null != QCARWrapper.Instance)
        {
            QCARWrapper.Instance.TargetFinderStartRecognition();
        }
    }
    
    #region Play Video
    /// <summary>
    /// Unlike OpenURL, this does not create the host, so nothing plays until an instance exists.
    /// </summary>
    public static void PlayLocalVideo(string filename, bool bHideControls)
    {
        if (null != m_Instance)
        {
            m_Instance.StartCoroutine(m_Instance._PlayFullscreenVideo(filename, bHideControls));
        }
    }

    private IEnumerator _PlayFullscreenVideo(string filename, bool bHideControls)
    {
        // Deactivate AR before playing video
        yield return new WaitForEndOfFrame();

        m_QCAR = GameObject.Find("ARCamera");
        if (null != m_QCAR)
        {
            m_QCAR.active = false;
            yield return 0;
        }

        yield return new WaitForEndOfFrame();

        GL.Clear(false, true, Color.black);

        // Playing analytics event
        string video_name = "unknown";
        if (null != SparkMgr.ActiveSparkDescs && null != SparkMgr.ActiveSparkDescs.m_Name)
        {
            video_name = SparkMgr.ActiveSparkDescs.m_Name;
        }

        GaldarixAnalytics.Instance.LogEvent("fs_video_start_daqriutils", new Dictionary<string, string>()
        {
            {"video_name", video_name},
            {"video_url", filename}
        }, true);

        Log("EtceteraAndroid.playMovie: " + filename);
        // With bHideControls no controls show and a touch cancels playback; otherwise the full
        // control set appears. This coroutine does not reactivate the camera object.
        Handheld.PlayFullScreenMovie(filename, Color.black, bHideControls ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Full);
    }
    #endregion // Play Video

    private Action m_AlertCloseCallback;

    /// <summary>
    /// Clears the flag and the callback before running it, so the callback can open another alert
    /// with its own callback.
    /// </summary>
    private void OnAlertOkay(string button)
    {
        // Each Alert subscribes anew, so the handler removes itself on the first click to keep one
        // subscription per open alert.
        EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertOkay;
        m_InsideAlert = false;

        if (null != m_AlertCloseCallback)
        {
            Action callback = m_AlertCloseCallback;
            m_AlertCloseCallback = null;
            callback();
        }
    }

    private bool m_InsideAlert = false;
    /// <summary>
    /// Creates the host if needed; the flag is true from Alert until its button is clicked.
    /// </summary>
    public static bool InsideAlert()
    {
        GaldarixUtils instance = GetInstance();
        return instance.m_InsideAlert;
    }

    /// <summary>
    /// A call made while another alert is open is dropped, so its message is never shown and its
    /// onClose never runs. A null or empty title becomes "Alert".
    /// </summary>
    public static void Alert(string message, string title = null, Action onClose = null)
    {
        GaldarixUtils instance = GetInstance();
        if (instance.m_InsideAlert == true)
        {
            return;
        }

        instance.m_InsideAlert = true;

        if (String.IsNullOrEmpty(title))
        {
            title = "Alert";
        }


        instance.m_AlertCloseCallback = onClose;
        GaldarixAnalytics.Instance.LogEvent("alert_box", new Dictionary<string, string>()
        {
            {"title", title},
            {"message", message}
        }, true);

        EtceteraAndroidManager.alertButtonClickedEvent += instance.OnAlertOkay;
        EtceteraAndroid.showAlert(title, message, "Okay");
    }

    /// <summary>
    /// Builds a jar:file URL into the APK's assets folder and polls the request on this thread for
    /// up to 2 seconds; it returns true only with no error and non-null bytes, and logs any error.
    /// </summary>
    public static bool StreamingFileExists(string relativePath)
    {
        string path = "jar:file://" + UnityEngine.Application.dataPath + "!/assets/" + relativePath;
        WWW wwwReader = new WWW(path);

        Stopwatch watch = new Stopwatch();
        watch.Start();
        while (wwwReader.isDone == false && watch.Elapsed.TotalSeconds < 2.0)
        {
            // Just wait a bit
        }
        watch.Stop();

        if (String.IsNullOrEmpty(wwwReader.error))
        {
            return wwwReader.bytes != null;
        }
        else
        {
            MyLog.Log(wwwReader.error);
            return false;
        }
    }

    /// <summary>
    /// Any instance that wakes, including one placed in a scene, becomes the shared instance.
    /// </summary>
    void Awake()
    {
        m_Instance = this;
    }

    /// <summary>
    /// Pausing stops target finding. Resuming clears both buffers, then reactivates the camera
    /// object after 0.6 s and restarts recognition after 1 s.
    /// </summary>
    void OnApplicationPause(bool bPausing)
    {
        if (bPausing)
        {
            QCARWrapper.Instance.TargetFinderStop();
        }
        else
        {
            GL.Clear(true, true, Color.black);
            StartCoroutine(_DelayedReEnableQCAR());
            StartCoroutine(_DelayedReEnableScanBar());
        }
    }

    /// <summary>
    /// Escape, which Unity also reports for the Android back button, ends the process at once
    /// rather than through Application.Quit.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Process.GetCurrentProcess().Kill();
        }
    }
}

/*
 * Loads image-tracking data sets from a local package cache or from the server, keeps one of them
 * active in the tracker, and keeps a stack of the packages that were loaded as new. A load runs as
 * a coroutine that fills the one shared m_TargetPackageStatus. Update polls that status, and once
 * it is done Update activates the new package or swaps a reloaded package in, then sets the status
 * back to null. Because the status is non-null from the start of a load until Update takes its
 * result, most public entry points treat it as a busy flag. Update also compares the tracker's
 * active trackable id with the previous frame to raise acquired, lost and resume events. Further
 * coroutines fetch per-target info and run image-recognition scans, and keep their results in
 * pending state for later polling.
 */
using Galdarix.ImageUtilities;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QCARInt;

using JsonFx.Json;


/// <summary>
/// Derives from TargetMgr. Its static Handle methods are called here to publish the target
/// acquired, lost and invalidated events and the package deactivated event.
/// </summary>
public class TargetPackageMgr : TargetMgr
{
    #region members

    // MemberInit
    private string m_LastActiveTargetTID            = null;
    /// <summary>
    /// Real time of the last frame in which a target was seen. Together with m_LastActiveTargetID
    /// it decides whether a reacquired target counts as a resume.
    /// </summary>
    private float m_LastActiveTargetTime            = 0f;
    /// <summary>
    /// A value of -1 means no target is tracked. Each frame this is compared with the tracker's
    /// active id to detect a change.
    /// </summary>
    private int m_ActiveTargetID                    = -1;
    private string m_ActiveTargetTID                = null;
    private string m_ActiveTargetName               = null;
    /// <summary>
    /// The same trackable is held here and, depending on its type, in at most one of the image or
    /// multi fields below. All three are cleared together.
    /// </summary>
    private ITrackable m_ActiveGenericTarget        = null;
    private ITrackable m_ActiveImageTarget          = null;
    private ITrackable m_ActiveMultiTarget          = null;

    /// <summary>
    /// The package whose data set is currently activated in the tracker. This can be null between a
    /// deactivation and the next successful activation.
    /// </summary>
    private TargetPackage m_ActiveTargetPackage     = null;
    /// <summary>
    /// Non-null from the start of a load coroutine until Update takes its finished result. It acts
    /// as the lock that blocks concurrent loads.
    /// </summary>
    private TargetPackageStatus m_TargetPackageStatus = null;
    /// <summary>
    /// Every brand-new load is appended here. Pop and refresh expect the last entry to be the
    /// active package.
    /// </summary>
    private List<TargetPackage> m_TargetPackageStack = new List<TargetPackage>();
    /// <summary>
    /// Update drains this list from the front, so queued packages are destroyed in the order they
    /// were added.
    /// </summary>
    private List<TargetPackage> m_TargetPackageDestroyQueue = new List<TargetPackage>();
    /// <summary>
    /// Resolved once in Start. Each package lives in a subfolder named "pkg_" plus its tid.
    /// </summary>
    public static string m_PkgsFolder               = null;
    /// <summary>
    /// The id of the last acquired target. It is kept after the target is lost so that the resume
    /// check and the lost and invalidated events can use it. It is reset to -1 whenever a package
    /// is activated.
    /// </summary>
    private int m_LastActiveTargetID                = -1;

    /// <summary>
    /// The window for treating a reacquired target as a resume, measured from the last frame in
    /// which that target was seen.
    /// </summary>
    public float m_MinSecondsBeforeRestart          = 4.0f;

    /// <summary>
    /// Non-null while a scan is running, or after it finishes until ProcessPendingIR or the next
    /// PerformIRScan clears it.
    /// </summary>
    private IRScanStatus m_IRScan                   = null;
    /// <summary>
    /// A one-shot latch, so the startup package is requested only once after the server config has
    /// arrived.
    /// </summary>
    private bool m_StartPackageLoaded               = false;
    #endregion

    // Use this for initialization
    void Start()
    {
        m_StartPackageLoaded = false;
        // Every Path.Combine for package folders in this class is built from this value.
        m_PkgsFolder         = GetPackagesFolder();
		ImageTrackerEx.Init();

        // Subscribes so that each session-count increment triggers a refresh without forcing a
        // download.
        Preferences.OnSessionCountIncremented += this.OnSessionCntIncremented;
        // Grayscale frames are requested so that _SendToIRServer can pull camera images in that
        // format.
        CameraDevice.Instance.SetFrameFormat( Image.PIXEL_FORMAT.GRAYSCALE, true);
    }

    // Update is called once per frame
    void Update()
    {
        // check for start package being loaded from galdarixData.xml
        if (!m_StartPackageLoaded && Preferences.Instance.AcquiredServerConfig)
        {
            // The latch is set before the load call, so a load that fails or is refused is not
            // retried every frame.
            m_StartPackageLoaded = true;
            // _ActivatePackage writes every successfully activated tid into this preference, so
            // this restores the last active package.
            string startPkgTID = Preferences.Instance.tid;
            if (!String.IsNullOrEmpty (startPkgTID))
            {
                LoadPackageFromCacheOrDownload( startPkgTID);
            }
        }

        // Queued packages are destroyed before the tracking update below.
        while (m_TargetPackageDestroyQueue.Count > 0)
        {
            TargetPackage tp = m_TargetPackageDestroyQueue[0];
            m_TargetPackageDestroyQueue.RemoveAt( 0);
            _DestroyTargetPackage( tp);
        }

        // Tracking is updated every frame. The return below only postpones taking a finished load
        // while an alert is shown. During that time the status stays non-null, so new loads remain
        // blocked until the alert closes.
        UpdateActiveTarget();

        if (GaldarixUtils.InsideAlert())
        {
            return;
        }

        // Every exit of _LoadPackageFromCacheOrDownload after it creates the status sets m_IsDone,
        // so this branch is always reached eventually for a started load.
        if (m_TargetPackageStatus != null &&
            m_TargetPackageStatus.m_IsDone)      // the target package finished loading
        {
            TargetPackage tp = m_TargetPackageStatus.m_Package;
            // The package is detached from the status before branching, so ownership passes to the
            // code below.
            m_TargetPackageStatus.m_Package = null;

            // A null package means either a failed load, whose package was invalidated and nulled,
            // or an up-to-date reload whose empty data set was discarded. Only the first case
            // carries an error to alert.
            if (tp == null)
            {
                if (!String.IsNullOrEmpty (m_TargetPackageStatus.m_Error))
                {
                    GaldarixUtils.Alert( m_TargetPackageStatus.m_Error, null, null);
                }
            }
            else
            {
                // A package that is still attached alongside an error is torn down rather than
                // activated.
                if (!String.IsNullOrEmpty (m_TargetPackageStatus.m_Error))
                {
                    _DestroyTargetPackage( tp);
                }
                else
                {
                    if (m_TargetPackageStatus.m_IsReload)
                    {
                        // The reloaded data is applied only if the same tid is still active. If
                        // the user switched packages during the download, it falls through to the
                        // else branch.
                        if (m_ActiveTargetPackage != null && m_ActiveTargetPackage.m_tid == tp.m_tid)
                        {
                            // The old instance is destroyed first. This clears
                            // m_ActiveTargetPackage, so _ActivatePackage then compares the
                            // tracker's data set against the new one and activates it.
                            _DestroyTargetPackage( m_ActiveTargetPackage);
                            _ActivatePackage( tp);

                            // The stack entry with the same tid is replaced, so the stack points
                            // at the live instance rather than the destroyed one. Only the first
                            // match is replaced.
                            int cnt = m_TargetPackageStack.Count;
                            for (int i = 0; i < cnt; i++)
                            {
                                TargetPackage tp2 = m_TargetPackageStack[i];
                                if (tp2.m_tid == tp.m_tid)
                                {
                                    m_TargetPackageStack[i] = tp;
                                    break;
                                }
                            }
                        }
                        else    // already changed
                        {
                            // The active package changed while this reload ran, so the freshly
                            // loaded copy is thrown away.
                            tp.Invalidate();
                        }
                    }
                    else    // brand new
                    {
                        // A new load becomes active and goes on top of the stack. This keeps the
                        // invariant that the top of the stack is the active package.
                        _ActivatePackage( tp);
                        m_TargetPackageStack.Add( tp);
                    }
                }
            }

            // Clearing the status releases the lock that LoadPackageFromCacheOrDownload and the
            // Can methods check.
            m_TargetPackageStatus = null;
        }
    }

    private void _MessageForcedDetach(GameObject gobj)
    {
        // Sends the message to the object and all its children. DontRequireReceiver means objects
        // without a handler are skipped silently.
        gobj.BroadcastMessage("OnForcedDetach", null, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Fires events only when the tracker's active trackable id differs from the previous frame.
    /// Otherwise it just refreshes the last-seen time.
    /// </summary>
    private void UpdateActiveTarget()
    {
        dImageTracker imageTracker = dImageTracker.GetImageTracker();

        if (imageTracker == null)
        {
            return;
        }

        // -1 means the tracker is following nothing.
        int lastID = imageTracker.GetActiveTrackableID();

        // For example, if id 7 is seen in two consecutive frames, only m_LastActiveTargetTime
        // moves forward.
        if (lastID == m_ActiveTargetID)    // no change
        {
            if (lastID != -1)               // update time to reflect being seen
            {
                m_LastActiveTargetTime = Time.realtimeSinceStartup;
            }
            return;
        }

        // there was a change between the last frame and this one:
        //  it could be the target is gone, it could also just be a switch to another

        m_ActiveTargetID = -1;
        // All active fields are cleared first, so if the lookup below fails the state reads as "no
        // target".
        m_ActiveTargetTID = String.Empty;
        m_ActiveTargetName = String.Empty;
        m_ActiveGenericTarget = null;
        m_ActiveImageTarget = null;
        m_ActiveMultiTarget = null;

        if (lastID != -1)                   // recognized a new target
        {
            // Relies on an active package existing whenever the tracker reports a trackable id.
            m_ActiveTargetTID = m_ActiveTargetPackage.m_tid;

            // QCAR appears to detect you're looking at something and sends a target-lost
            //  and almost immediately, a new-target without users noticing
            // to mitigate impact on our client, we calculate whether we've recently
            //  seen (within last 4 secs, which is default) this target and assert
            //  a target "Resume" and not a "New Target"

		    bool isResume = false;
            // Worked example: id 7 is last seen at t=20.0 and reacquired at t=22.5. 2.5 < 4.0, so
            // this is a resume. If it is reacquired at t=25.0 instead, it counts as a new target.
            // A different id is never a resume.
            if (m_LastActiveTargetID != -1 && lastID == m_LastActiveTargetID &&
                Time.realtimeSinceStartup - m_LastActiveTargetTime < m_MinSecondsBeforeRestart)
            {
                isResume = true;
            }

            // for resume determination
            m_LastActiveTargetID = lastID;
            m_LastActiveTargetTime = Time.realtimeSinceStartup;
            // This tid lets _DeactivatePackage tell whether the last acquired target belonged to
            // the package being deactivated.
            m_LastActiveTargetTID = m_ActiveTargetPackage.m_tid;

            IDataSet ds = imageTracker.GetActiveDataSet();
            if (ds != null)
            {
                // If the data set has no trackable with this id, m_ActiveTargetID stays -1, and
                // that is the value passed to the acquired event below.
                if (ds.TryGetTrackableByID(lastID, out m_ActiveGenericTarget))
                {
                    m_ActiveTargetID = lastID;
                    m_ActiveTargetName = m_ActiveGenericTarget.GetTrackableName();

                    // Image and multi targets are also exposed through their own typed field.
                    // Other types stay only in the generic field.
                    if (m_ActiveGenericTarget.GetTrackableType() == QCARInt.TrackableType.kImageTarget)
                    {
                        m_ActiveImageTarget = m_ActiveGenericTarget;
                    }
                    else if (m_ActiveGenericTarget.GetTrackableType() == QCARInt.TrackableType.kMultiTarget)
                    {
                        m_ActiveMultiTarget = m_ActiveGenericTarget;
                    }
                }
            }
            // Passing true fetches the info from the server even when it is cached, so each
            // acquisition can refresh it. The returned value is not used here.
            GetActiveTargetInfo( true);     // request update if it needs

            TargetMgr.HandleOnTargetAcquired( 
                isResume, m_ActiveTargetID, m_ActiveTargetPackage.m_tid);
        }
        else        // lost a target we were previously tracking
        {
            // Reports the id that was last acquired. That id is kept so a quick reacquire can
            // still be treated as a resume.
            TargetMgr.HandleOnTargetLost( m_LastActiveTargetID);
        }
    }

    public override TargetInfo GetActiveTargetInfo()
    {
        // The base API returns only what is cached and never forces a server fetch.
        return GetActiveTargetInfo( false);
    }

    /// <summary>
    /// Returns the cached info for the active target, or null. When bRequestFromServer is true or
    /// nothing is cached, it starts a background fetch, unless a fetch for the same target name is
    /// already pending.
    /// </summary>
    public TargetInfo GetActiveTargetInfo( bool bRequestFromServer)
    {
        if (String.IsNullOrEmpty (m_ActiveTargetName) || m_ActiveTargetPackage == null)
        {
            return null;
        }

        TargetInfo tinfo = null;
        // TryGetValue fills tinfo even when a fetch is forced, so the cached timestamp still
        // reaches lastTime below.
        if (m_ActiveTargetPackage.m_TargetInfos.TryGetValue( m_ActiveTargetName, out tinfo) && !bRequestFromServer)
        {
            return tinfo;
        }

        bool bLegitRequest = true;
        // there's a pending/active request already don't supercede it
        if (m_ActiveTargetPackage.m_PendingTargetInfo != null)
        {
            // A fetch for this same target is already running, so no duplicate is started.
            if (m_ActiveTargetPackage.m_PendingTargetInfo.m_TargetInfo.m_TargetName == m_ActiveTargetName)
            {
                bLegitRequest = false;
            }
            else
            {
                // A fetch for a different target is superseded. Nulling its m_Pkg makes that
                // coroutine drop its result when it checks whether it is still in play.
                m_ActiveTargetPackage.m_PendingTargetInfo.m_Pkg = null;
                m_ActiveTargetPackage.m_PendingTargetInfo = null;
            }
        }

        if (bLegitRequest)
        {
            MyLog.Log( "Requesting TargetInfo for: " + m_ActiveTargetName);
            TargetInfoStatus tis = new TargetInfoStatus();
            m_ActiveTargetPackage.m_PendingTargetInfo = tis;
            tis.m_Pkg = m_ActiveTargetPackage;
            tis.m_TargetInfo = new TargetInfo();
            tis.m_TargetInfo.m_TargetName = m_ActiveTargetName;    
            // A value of 0 means nothing was cached. _RetrieveTargetInfoEx only destroys the
            // experience cache when this value is non-zero and differs from the new timestamp.
            long lastTime = ((tinfo == null) ? 0 : tinfo.m_utime);

            StartCoroutine( _RetrieveTargetInfoEx( tis, lastTime));
        }

        // this might be previous version, but it's better than nothing
        return tinfo;
    }

    public override bool PackageDownloadInProgress()
    {
        // True from the start of a load coroutine until Update takes its result, including the
        // window while an alert postpones that.
        return (m_TargetPackageStatus != null);
    }

    public bool LoadPackageFromCacheOrDownload(string packageName)
    {
        return LoadPackageFromCacheOrDownload( packageName, false);
    }

    public bool LoadPackageFromCacheOrDownload(string packageName, bool allowReload)
    {
        return LoadPackageFromCacheOrDownload (packageName, allowReload, false);
    }

    /// <summary>
    /// Returns true when a load coroutine is started. If a load is already running, it returns only
    /// whether that load is for the same tid. If the running load has already failed and nulled its
    /// package, that answer is false.
    /// </summary>
    public bool LoadPackageFromCacheOrDownload(string packageName, bool allowReload, bool forceDownload)
    {
        if (String.IsNullOrEmpty( packageName))
        {
            return false;
        }

        MyLog.Log( "LoadPackageFromCacheOrDownload: " + packageName);

        if (m_TargetPackageStatus != null)      // arleady in progress
        {
            return (m_TargetPackageStatus.m_Package != null && m_TargetPackageStatus.m_Package.m_tid == packageName);
        }

        if (!Preferences.Instance.AssertInternetConnectivity())
        {
            return false;
        }

        // A tid that is active or already on the stack is loaded as a reload. Update then replaces
        // it in place instead of pushing it.
        bool bReload = false;
        if (m_ActiveTargetPackage != null && m_ActiveTargetPackage.m_tid == packageName)
        {
            bReload = true;
        }
        else
        {
            foreach (TargetPackage tp in m_TargetPackageStack)
            {
                if (tp.m_tid == packageName)
                {
                    bReload = true;
                    break;
                }
            }
        }

        // An already loaded package is not reloaded unless the caller allows it, and nothing is
        // started in that case.
        if (bReload && !allowReload)
        {
            return false;
        }

        StartCoroutine ( _LoadPackageFromCacheOrDownload( packageName, bReload, forceDownload));

        return true;
    }

    /// <summary>
    /// Makes tp's data set the tracker's active one, deactivating the previous package first. If
    /// activation fails, it tries to reactivate the previous data set and returns false.
    /// </summary>
    private bool _ActivatePackage(TargetPackage tp)
    {
        if (m_ActiveTargetPackage == tp)
        {
            return true;
        }

        dImageTracker imageTracker = dImageTracker.GetImageTracker();

        IDataSet ds = imageTracker.GetActiveDataSet();
        // The swap happens only when the tracker is not already on this data set.
        // m_ActiveTargetPackage and the stored tid are assigned only inside this branch.
        if (ds != tp.m_DataSet)
        {
            TargetPackage lastTP = m_ActiveTargetPackage;
            // Cleared before deactivation so a failed activation does not leave the old package
            // recorded as active, unless it is successfully restored below.
            m_ActiveTargetPackage = null;

            if (lastTP != null)
            {
                _DeactivatePackage( lastTP);
            }

            if (!imageTracker.ActivateDataSet( tp.m_DataSet))
            {
                MyLog.Log( "TargetPackageMgr._ActivatePackage(): failed for " + tp.m_tid);
                if (lastTP != null)
                {
                    // try to activate previous dataset
                    if (!imageTracker.ActivateDataSet( lastTP.m_DataSet))   // serious mess, I suppose?
                    {
                        MyLog.Log( "..and could not restore original target package: " + lastTP.m_tid); 
                    }
                    else
                    {
                        m_ActiveTargetPackage = lastTP;
                        _ActivateTrackables( lastTP);
                    }
                }
                return false;
            }

            // Persisting the tid means startup and HardReset reload this package later. It is
            // written only after activation succeeds.
            Preferences.Instance.tid = tp.m_tid;
            m_ActiveTargetPackage = tp;
            _ActivateTrackables( tp);
        }

        // Clearing the resume history makes the first acquisition after any activation count as
        // new, even if the id matches an earlier one.
        m_LastActiveTargetID   = -1;
        m_LastActiveTargetTID  = null;

        return true;
    }

    /// <summary>
    /// Enables the game objects of image and multi targets only. Trackables of other types are left
    /// as they are.
    /// </summary>
    private void _ActivateTrackables(TargetPackage tp)
    {
        int numTrackables = tp.m_DataSet.GetNumTrackables();
        for (int i = 0; i < numTrackables; i++)
        {
            ITrackable it = tp.m_DataSet.GetTrackable( i);
            if (it.GetTrackableType() == QCARInt.TrackableType.kImageTarget ||
                it.GetTrackableType() == QCARInt.TrackableType.kMultiTarget)
            {
                // activate
                it.GetGameObject().SetActiveRecursively( true);
            }
        }
    }

    /// <summary>
    /// Deactivation runs before Invalidate, so the events and the force-detach message go out while
    /// the package still holds its data set.
    /// </summary>
    private void _DestroyTargetPackage(TargetPackage tp)
    {
        _DeactivatePackage( tp);
        tp.Invalidate();
    }

    /// <summary>
    /// Raises the invalidated and deactivated events. It touches the tracker only if this package's
    /// data set is the one currently active there.
    /// </summary>
    private void _DeactivatePackage(TargetPackage pkg)
    {
        // The invalidated event fires only when the last acquired target belongs to this package.
        // The history is then cleared, so the event is not raised twice.
        if (m_LastActiveTargetTID == pkg.m_tid)
        {
            TargetMgr.HandleOnTargetInvalidated( m_LastActiveTargetID);
            m_LastActiveTargetID    = -1;
            m_LastActiveTargetTID   = null;
        }

        // This event fires for every deactivated package, whether or not it was active in the
        // tracker.
        TargetMgr.HandleOnPackageDeactivated( pkg.m_tid);

        dImageTracker imageTracker = dImageTracker.GetImageTracker();
        IDataSet ds = imageTracker.GetActiveDataSet();
        if (ds == pkg.m_DataSet)
        {
            // Attached content is told to detach before its game objects are disabled below.
            if (m_ActiveGenericTarget != null)
            {
                _MessageForcedDetach(m_ActiveGenericTarget.GetGameObject());

                m_ActiveTargetID = -1;
                m_ActiveTargetTID = String.Empty;
                m_ActiveTargetName = String.Empty;
                m_ActiveGenericTarget = null;
                m_ActiveImageTarget = null;
                m_ActiveMultiTarget = null;
            }

            if (pkg.m_DataSet != null)
            {
                int numTrackables = pkg.m_DataSet.GetNumTrackables();
                for (int i = 0; i < numTrackables; i++)
                {
                    ITrackable it = pkg.m_DataSet.GetTrackable( i);
                    // Every trackable is disabled regardless of type, while _ActivateTrackables
                    // enables only image and multi targets.
                    it.GetGameObject().SetActiveRecursively( false);
                }

                imageTracker.DeactivateDataSet( pkg.m_DataSet);
            }
        }

        if (m_ActiveTargetPackage == pkg)
        {
            m_ActiveTargetPackage = null;
        }
    }

    private IEnumerator _LoadPackageFromCacheOrDownload(string packageName, bool isReload)
    {
        // Uses the default of no forced download.
        return _LoadPackageFromCacheOrDownload( packageName, isReload, false);
    }

    /// <summary>
    /// Fills m_TargetPackageStatus through the server check, an optional download, cache
    /// verification and the data set load. It never activates anything; Update does that once
    /// m_IsDone is set. On failure the package is invalidated and removed from the status.
    /// </summary>
    private IEnumerator _LoadPackageFromCacheOrDownload(string packageName, bool isReload, bool forceDownload)
    {
        float timeForDownload = 0f;

        float startTime = Time.realtimeSinceStartup;
        float lastTime = startTime;

        MyLog.Log( "_LoadPackageFromCacheOrDownload: " + packageName);

        // Repeats the caller's busy check, because the coroutine starts running after that check
        // has returned.
        if (m_TargetPackageStatus != null)      // sanity
        {
            yield break;
        }

        dImageTracker imageTracker = dImageTracker.GetImageTracker();
        if (imageTracker == null)
        {
            yield break;
        }

        m_TargetPackageStatus               = new TargetPackageStatus();

        m_TargetPackageStatus.m_Package     = new TargetPackage();
        m_TargetPackageStatus.m_Package.m_tid = packageName;
        // Each load gets its own empty data set, owned by the status until Update takes the
        // package.
        m_TargetPackageStatus.m_Package.m_DataSet = imageTracker.CreateDataSet();
        m_TargetPackageStatus.m_IsReload    = isReload;
        m_TargetPackageStatus.m_Error       = null;
        // When this returns true it also fills m_QCARName and m_EpochTime from the cached files.
        m_TargetPackageStatus.m_WasInCache  = PackageExistsInCache( packageName, m_TargetPackageStatus.m_Package);
        MyLog.Log( String.Format ("_LoadPackageFromCacheOrDownload: {0} was {1}in cache.",
            packageName,
            (m_TargetPackageStatus.m_WasInCache ? string.Empty : "not ")
        ));

        // check with server
        if (Preferences.Instance.AssertInternetConnectivity())
        {
            // The check can mark the cache stale, or finish early for an up-to-date reload.
            // Without connectivity it is skipped and a cached copy is used as it is.
            yield return StartCoroutine( _CheckForNewerPackage( isReload, forceDownload));
            if (!String.IsNullOrEmpty (m_TargetPackageStatus.m_Error))
            {
                InvalidateTargetPackageDueToError();
                yield break;
            }
            // Done without an error means an up-to-date reload. The package has already been
            // dropped, so Update sees a null package and shows no alert.
            if (m_TargetPackageStatus.m_IsDone)
            {
                yield break;
            }
        }

        float tempTime = Time.realtimeSinceStartup;
        float timeCheckingForDownload = tempTime - lastTime;
        lastTime = tempTime;

        if (m_TargetPackageStatus.m_WasInCache && forceDownload)
        {
            MyLog.Log( "Was in cache, but we're forcing the download of this package");
            m_TargetPackageStatus.m_WasInCache = false;
        }

        string pkgFolder = Path.Combine( m_PkgsFolder, "pkg_" + packageName);
        if (!m_TargetPackageStatus.m_WasInCache)
        {
            if (Preferences.Instance.AssertInternetConnectivity())
            {
                yield return StartCoroutine (_DownloadPackage( pkgFolder));
                if (!String.IsNullOrEmpty (m_TargetPackageStatus.m_Error))
                {
                    InvalidateTargetPackageDueToError();
                    yield break;
                }
            }
            else
            {
                // Offline with nothing cached: this is reported as a connection error.
                m_TargetPackageStatus.m_IsDone = true;
                m_TargetPackageStatus.m_Error = Preferences.Instance.connectionError;
                InvalidateTargetPackageDueToError();
                yield break;
            }
        }

        tempTime = Time.realtimeSinceStartup;
        timeForDownload = tempTime - lastTime;
        lastTime = tempTime;

        // Verified again after a download. This also reads m_QCARName and m_EpochTime from the
        // stamps that _DownloadPackage just wrote.
        if (!PackageExistsInCache( packageName, m_TargetPackageStatus.m_Package))
        {
            m_TargetPackageStatus.m_IsDone  = true;
            m_TargetPackageStatus.m_Error   = Preferences.Instance.packageNotFoundError + packageName;
            InvalidateTargetPackageDueToError();
            yield break;
        }

        // now load it into QCAR object
        bool bLoadResult = m_TargetPackageStatus.m_Package.m_DataSet.Load( Path.Combine (pkgFolder, m_TargetPackageStatus.m_Package.m_QCARName));
        if (!bLoadResult)
        {
            m_TargetPackageStatus.m_IsDone  = true;
            m_TargetPackageStatus.m_Error   = Preferences.Instance.packageCannotLoad + packageName;
            InvalidateTargetPackageDueToError();
            yield break;
        }

        tempTime = Time.realtimeSinceStartup;
        // The phase labelled "activate" in the log is the data set load above. Activation happens
        // later, in Update.
        float timeForActivate = tempTime - lastTime;
        lastTime = tempTime;

        float totalTime = lastTime - startTime;

        MyLog.Log (String.Format ("Total time for package download/activate: {0}", totalTime));
        MyLog.Log (String.Format ("Time spent to check if download needed:   {0}", timeCheckingForDownload));
        MyLog.Log (String.Format ("Time spent to downloading package:        {0}", timeForDownload));
        MyLog.Log (String.Format ("Time spent to activate package:           {0}", timeForActivate));
        // Example: check 0.5 s, download 1.5 s, load 0.5 s give a total of 2.5 s and 20, 60 and 20
        // percent. A zero total makes these values NaN, but they are only logged.
        MyLog.Log (String.Format ("  pct for download check: {0}", (timeCheckingForDownload /totalTime * 100)));
        MyLog.Log (String.Format ("  pct for download:       {0}", (timeForDownload /totalTime * 100)));
        MyLog.Log (String.Format ("  pct for activate:       {0}", (timeForActivate /totalTime * 100)));

        // Setting this hands the loaded package to Update on its next frame.
        m_TargetPackageStatus.m_IsDone = true;

        GaldarixUtils.SetBusyIndicator( false, String.Empty);
    }

    /// <summary>
    /// Removing the package from the status makes Update take the null-package path, which alerts
    /// with m_Error.
    /// </summary>
    private void InvalidateTargetPackageDueToError()
    {
        if (!String.IsNullOrEmpty (m_TargetPackageStatus.m_Error))
        {
            MyLog.Log (m_TargetPackageStatus.m_Error);
        }

        m_TargetPackageStatus.m_Package.Invalidate();
        m_TargetPackageStatus.m_Package = null;
    }

    /// <summary>
    /// Compares the server's update timestamp with the cached package epoch. An error is recorded
    /// only when nothing is cached to fall back on; otherwise the cached copy is used.
    /// </summary>
    private IEnumerator _CheckForNewerPackage( bool isReload, bool forceDownload)
    {
        MyLog.Log( "Checking with server for the timestamp this package was last updated");

        TargetPackage pkg = m_TargetPackageStatus.m_Package;
        string packageName = pkg.m_tid;

        GaldarixUtils.SetBusyIndicator( true, String.Empty);

        string urlStr = Preferences.Instance.GetRequestURL( "target_json", packageName);
        WWW www = new WWW( urlStr);
        yield return www;

        GaldarixUtils.SetBusyIndicator( false, String.Empty);

        // here we are just checking for updated timestamp
        if (String.IsNullOrEmpty (www.error))
        {
            json_target_json obj = JsonReader.Deserialize<json_target_json>( www.text);
            // A missing body or a non-zero error code counts as a failed check.
            if (obj == null || obj.error != 0)
            {
                MyLog.Log( "target_json request failed: " + ((obj == null) ? String.Empty : obj.errormsg));
                if (!m_TargetPackageStatus.m_WasInCache)    // nothing to fall back on
                {
                    if (obj == null)
                    {
                        m_TargetPackageStatus.m_Error = Preferences.Instance.serverInvalidResponse;
                    }
                    else
                    {
                        m_TargetPackageStatus.m_Error = Preferences.Instance.serverReportedError + obj.errormsg;
                    }

                    m_TargetPackageStatus.m_IsDone = true;
                    yield break;
                }
            }
            else
            {
                // For example, 5000 ms becomes 5 s. Integer division drops the milliseconds.
                ulong updatedTime = (ulong)(obj.updated / 1000); // json has ms from epoch
                // The unsigned subtraction wraps when the server is older, and the cast back to
                // long turns it negative. For example, server 998 and cached 1000 give -2, whose
                // absolute value of 2 is within the allowance. Server 1003 gives 3, which is
                // newer.
                long timeDiff = (long)(updatedTime - pkg.m_EpochTime);

                if (!m_TargetPackageStatus.m_WasInCache || 
                    Math.Abs (timeDiff) > 2)              // 2 secs slop allowance
                {
                    MyLog.Log( "Newer version was found on server");

                    // The stored epoch is what _DownloadPackage stamps onto the extracted files.
                    pkg.m_EpochTime = updatedTime;
                    m_TargetPackageStatus.m_WasInCache = false; // force cache refresh one way or other
                }
                else        // in memory
                {
                    MyLog.Log( "Version in our cache is already up to date, timeDiff: " + timeDiff);
                    // An up-to-date reload has nothing new to load. The empty data set is
                    // destroyed, the package is dropped and the load finishes without an error.
                    if (isReload && !forceDownload)
                    {
                        m_TargetPackageStatus.m_IsDone = true;

                        dImageTracker imageTracker = dImageTracker.GetImageTracker();
                        imageTracker.DestroyDataSet(pkg.m_DataSet);

                        m_TargetPackageStatus.m_Package = null; // don't call invalidate
                        pkg.m_DataSet = null;
                        yield break;
                    }
                }
            }
        }
        else
        {
            MyLog.Log( "Error requesting target_json for: " + packageName);
            MyLog.Log( "  the error was: " + www.error);

            if (!Preferences.Instance.AssertInternetConnectivity())
            {
                MyLog.Log( " and we don't have internet connectivity.");
            }

            // With a cached copy, the failed check is ignored and loading continues from the
            // cache.
            if (!m_TargetPackageStatus.m_WasInCache)    // nothing to fall back on
            {
                m_TargetPackageStatus.m_Error = Preferences.Instance.connectionError;
                m_TargetPackageStatus.m_IsDone = true;
                yield break;
            }
        }

        // it was in cache and we got good response from server
    }

    /// <summary>
    /// Downloads the package zip into pkgFolder and decompresses it. It then stamps the XML and DAT
    /// files with the package epoch through FileCacheMgr, so PackageExistsInCache accepts them, and
    /// records the XML name.
    /// </summary>
    private IEnumerator _DownloadPackage( string pkgFolder)
    {
        TargetPackage pkg = m_TargetPackageStatus.m_Package;
        string packageName = pkg.m_tid;

        MyLog.Log( "Package will be downloaded: " + packageName);
        GaldarixUtils.SetBusyIndicator( true, "Identifying target");

        if (!Directory.Exists( pkgFolder))
        {
            Directory.CreateDirectory( pkgFolder);
        }

        MyLog.Log( "Package folder is: " + pkgFolder);

        string reqUrl = Preferences.Instance.GetRequestURL( "target_zip", packageName);
        WWW www = new WWW( reqUrl);
        yield return www;

        if (String.IsNullOrEmpty (www.error))
        {
            ZipFactory zip = new ZipFactory();
            // Decompression finishes asynchronously, so the loop below polls it once per frame.
            zip.Decompress( www.bytes, pkgFolder);
            while (!zip.IsFinished)
            {
                yield return null;
            }

            // ZipResult 0 is treated as success. The result is read before Clear releases the
            // decompressor.
            bool bSuccess = (zip.ZipResult == 0);
            zip.Clear();
            if (bSuccess)
            {
                GaldarixUtils.SetBusyIndicator( false, String.Empty);
                MyLog.Log( "Package downloaded/unzipped");

                DirectoryInfo dirInfo = new DirectoryInfo( pkgFolder);
                FileInfo[] fileInfo = dirInfo.GetFiles();
                // Both files get the same stamp because PackageExistsInCache rejects a pair whose
                // stamps differ.
                ulong updatedTime = pkg.m_EpochTime; 
                foreach (FileInfo fi in fileInfo)
                {
                    if (fi.Extension.ToLower() == ".xml")
                    {
                        FileCacheMgr.SetUtcDateTime( fi.FullName, updatedTime, fi.LastWriteTimeUtc, false);
                        // If several XML files are present, the last one enumerated becomes the
                        // name to load.
                        pkg.m_QCARName = fi.Name;
                    }
                    else if (fi.Extension.ToLower() == ".dat")
                    {
                        FileCacheMgr.SetUtcDateTime( fi.FullName, updatedTime, fi.LastWriteTimeUtc, false);
                    }
                }

                // Flushing makes the new stamps visible to later cache checks.
                FileCacheMgr.Flush();
            }
            else
            {
                MyLog.Log( "Package download/unzip error: " + m_TargetPackageStatus.m_Package.m_tid);

                m_TargetPackageStatus.m_Error    = Preferences.Instance.packageDecompressError + m_TargetPackageStatus.m_Package.m_tid;
                m_TargetPackageStatus.m_IsDone = true;
                GaldarixUtils.SetBusyIndicator( false, String.Empty);
                yield break;
            }
        }
        else
        {
            MyLog.Log( "Package download error: " + www.error);

            m_TargetPackageStatus.m_Error    = Preferences.Instance.serverReportedPackageError + www.error;
            m_TargetPackageStatus.m_IsDone = true;
            GaldarixUtils.SetBusyIndicator( false, String.Empty);
            yield break;
        }
    }

    /// <summary>
    /// Fetches page_json for one target and stores the response text and its update time under the
    /// target name in the package's TargetInfos. It then clears the pending fetch and, if the
    /// timestamp changed, discards the experience cache.
    /// </summary>
    private IEnumerator _RetrieveTargetInfoEx( TargetInfoStatus tis, long lastTime)
    {
        string packageName  = tis.m_Pkg.m_tid;
        TargetInfo tinfo    = tis.m_TargetInfo;
        string targetName   = tinfo.m_TargetName;

        string urlStr = Preferences.Instance.GetRequestURL( "page_json", packageName) +
                "&imagename=" + targetName;
        WWW www = new WWW( urlStr);

        yield return www;

        if (!String.IsNullOrEmpty (www.error))
        {
            MyLog.Log( String.Format( "Error retrieving page_json for: ({0},{1})", packageName, targetName));
            MyLog.Log( "  error was: " + www.error);
            // m_Pkg may already have been nulled by a superseding request, hence the check.
            if (tis.m_Pkg != null)
            {
                tis.m_Pkg.m_PendingTargetInfo = null;
            }
            yield break;
        }

        // is it still in-play?
        if (tis.m_Pkg == null)
        {
            yield break;
        }

       Debug.Log("*****************************************************");
        MyLog.Log (www.text);
       Debug.Log("*****************************************************");

        // Only the first exact occurrence of this text, including its trailing comma, is removed.
        // A version with different spacing is left in place.
        string strToRemove = "\"json_data\":{},";
        string workaround = www.text;
        int removeNdx = workaround.IndexOf (strToRemove);
        if (removeNdx >= 0)
        {
            Debug.Log ("Removing: empty json_data field so JsonReader doesn't exception");
            workaround = workaround.Remove (removeNdx, strToRemove.Length);
        }

        json_simple_page_json obj = JsonReader.Deserialize<json_simple_page_json> (workaround);
        // The stored JSON is the edited text, not the raw response.
        tinfo.m_JSON = workaround;
        tinfo.m_utime = (obj.updated / 1000);   // js has ms

        // Overwrites any earlier entry for the same target name.
        tis.m_Pkg.m_TargetInfos[targetName] = tinfo;
        tis.m_TargetInfo = null;
        tis.m_Pkg.m_PendingTargetInfo = null;

        // if the tinfo changed from the old one, invalidate the experience
        if (lastTime != 0 && lastTime != tinfo.m_utime)
        {
            ARExperienceMgr.DestroyActiveExperienceAndExperienceCache();
        }
    }

    /// <summary>
    /// A package counts as cached only if its folder holds an XML and a DAT file whose FileCacheMgr
    /// stamps are both non-zero and equal. On success it copies the XML name and stamp into tp when
    /// tp is given.
    /// </summary>
    private bool PackageExistsInCache(string packageName, TargetPackage tp)
    {
        string pkgFolder = Path.Combine(m_PkgsFolder, "pkg_" + packageName);
        if (!Directory.Exists(pkgFolder))
        {
            return false;
        }

        DirectoryInfo dirInfo = new DirectoryInfo(pkgFolder);
        FileInfo[] fileInfo = dirInfo.GetFiles();

        FileInfo fiXML = null;
        FileInfo fiDAT = null;
        foreach (FileInfo fi in fileInfo)
        {
            // If there are several files of a type, the last one enumerated is the one checked.
            if (fi.Extension.ToLower() == ".xml")
            {
                fiXML = fi;
            }
            else if (fi.Extension.ToLower() == ".dat")
            {
                fiDAT = fi;
            }
        }

        if (fiXML == null)
        {
            MyLog.Log( "Package is missing XML file: " + packageName);
            return false;
        }

        if (fiDAT == null)
        {
            MyLog.Log( "Package is missing DAT file: " + packageName);
            return false;
        }

        // make sure the files have legit timestamps within desired max
        ulong xmlUTime = FileCacheMgr.GetVirtDateTime(fiXML);
        // A stamp of 0 means FileCacheMgr has no record of the file.
        if (xmlUTime == 0)
        {
            MyLog.Log("FileCacheMgr has no record for package XML file");
            return false;
        }

        ulong datUTime = FileCacheMgr.GetVirtDateTime(fiDAT);
        if (datUTime == 0)
        {
            MyLog.Log("FileCacheMgr has no record for package DAT file");
            return false;
        }

        // _DownloadPackage writes the same stamp to both files, so the pair must match.
        if (xmlUTime != datUTime)
        {
            MyLog.Log("XML and DAT files have mismatching filetimes: " + packageName);
            return false;
        }

        if (tp != null)
        {
            // set the name in caller TargetPackage or loader below will 
            //  get confused, if XML name isn't '{tid}.xml
            tp.m_QCARName = fiXML.Name;
            tp.m_EpochTime = xmlUTime;
        }

        return true;
    }

    public override ITrackable GetActiveTarget()
    {
        return m_ActiveGenericTarget;
    }
    #region ir-services

    /// <summary>
    /// Only one scan can run at a time. A finished but unconsumed scan is discarded here and
    /// replaced. Returns true when a new scan is started.
    /// </summary>
    public override bool PerformIRScan()
    {
        if (m_IRScan != null)
        {
            if (m_IRScan.m_IsDone)
            {
                m_IRScan = null; // ok, finished
            }
            else
            {
                return false;   // in progress
            }
        }

        MyLog.Log( "PerformIRScan");
        if (!Preferences.Instance.AssertInternetConnectivity())
        {
            return false;
        }
        
        if (!Preferences.Instance.AcquiredServerConfig)
        {
            return false;
        }

        StartCoroutine( _SendToIRServer());

        return true;
    }

    /// <summary>
    /// Grabs a grayscale camera frame, shrinks it to at most 320 on its longer side, posts it to
    /// the recognition server and stores the parsed tid and pid, or an error, in m_IRScan.
    /// </summary>
    private IEnumerator _SendToIRServer()
    {
        m_IRScan = new IRScanStatus();

        Image image = null;
        // Waits at most ten frames for an image, retrying once per frame.
        for (int i = 0; i < 10; i++)
        {
            CameraDevice.Instance.SetFrameFormat( Image.PIXEL_FORMAT.GRAYSCALE, true);
            image = CameraDevice.Instance.GetCameraImage( Image.PIXEL_FORMAT.GRAYSCALE);
            if (image == null)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        if (image == null)
        {
            m_IRScan.m_Error = "Unable to acquire camera image";
            m_IRScan.m_IsDone = true;
            yield break;
        }

        // Example: 640x480 has aspect 1.333 and becomes 320x240. 480x640 becomes 240x320. 300x200
        // is narrower than 320 and keeps its size.
        int kMaxDimension = 320;
        float aspect = (float)image.Width/ (float)image.Height;
        Debug.Log ("Camera image width and height: " + image.Width + "/" + image.Height);

        ImageProcessor imageProcessor;
        if (image.Width >= kMaxDimension && aspect >= 1.0f)
        {
            imageProcessor = new ImageProcessor( image, kMaxDimension, (int)(kMaxDimension / aspect + 0.5f));
        }
        else if (image.Height >= kMaxDimension && aspect <= 1.0f)
        {
            imageProcessor = new ImageProcessor( image, (int)(kMaxDimension * aspect + 0.5f), kMaxDimension);
        }
        else
        {
            imageProcessor = new ImageProcessor( image, image.Width, image.Height);
        }

        // Processing finishes asynchronously and is polled each frame. CleanThread runs before
        // PixelData is read.
        while (!imageProcessor.IsFinished)
        {
            yield return null;
        }
        imageProcessor.CleanThread();

        WWWForm form = new WWWForm();
        // The processed pixels are posted as the binary form field "image".
        form.AddBinaryData ("image", imageProcessor.PixelData, "nofilename", "application/octet-stream");

        string url = Preferences.Instance.GetIRRequestURL( null);
        WWW www = new WWW (url, form);
        yield return (www);

        if (!String.IsNullOrEmpty (www.error))
        {
            m_IRScan.m_Error    = www.error;
            m_IRScan.m_IsDone   = true;
            MyLog.Log( m_IRScan.m_Error);
            yield break;
        }

        if (www.text.Length <= 0)
        {
            m_IRScan.m_Error    = "No response from server";
            m_IRScan.m_IsDone   = true;
            MyLog.Log( m_IRScan.m_Error);
            yield break;
        }

        MyLog.Log( "IR Response from server:");
        MyLog.Log( www.text);

        // The raw text is kept even if the parsed result carries an error.
        m_IRScan.m_JSON     = www.text;
        m_IRScan.m_IsDone   = true;

        json_image obj = JsonReader.Deserialize<json_image>( www.text);
        if (obj.error != 0)
        {
            m_IRScan.m_Error = obj.errormsg;
        }
        else
        {
            m_IRScan.m_pid  = obj.pid;
            m_IRScan.m_tid  = obj.tid;
        }
    }

    /// <summary>
    /// Returns true if a scan exists, whether running or done. A done scan is consumed. If it found
    /// a tid, the flag allows it and no load is running, the manager switches to that package
    /// through a full reset.
    /// </summary>
    public override bool ProcessPendingIR(bool bCreateTargetFromResult = true)
    {
        IRScanStatus irs = m_IRScan;
        if (irs != null)
        {
            if (irs.m_IsDone)
            {
                m_IRScan = null;

                if (!String.IsNullOrEmpty (irs.m_Error))
                {
                    Debug.Log ("IRScan error: " + irs.m_Error);
                }
                else if (!String.IsNullOrEmpty (irs.m_tid) && bCreateTargetFromResult &&
                    CanLoadOrReloadTargetPackage())
                {
                    Debug.Log( "IRScan match, switching to package: " + irs.m_tid);
                    SetTargetPackage( irs.m_tid);
                }
            }

            return true;
        }

        return false;
    }

    #endregion ir-services

    #region target-package-stack

    /// <summary>
    /// False if the tid is active, already on the stack, or if any load is in flight.
    /// </summary>
    public bool CanPushTargetPackage (string packageName)
    {
        // dupe?
        if (m_ActiveTargetPackage != null && m_ActiveTargetPackage.m_tid == packageName)
        {
            return false;
        }

        foreach (TargetPackage tp in m_TargetPackageStack)
        {
            if (tp.m_tid == packageName)
            {
                return false;
            }
        }

        if (m_TargetPackageStatus != null)  // another package loading
        {
            return false;
        }

        return true;
    }

    public bool PushTargetPackage( string packageName)
    {
        if (!CanPushTargetPackage (packageName))
        {
            return false;
        }

        // Runs as a non-reload load, so Update pushes the package once it finishes.
        return LoadPackageFromCacheOrDownload( packageName);
    }

    /// <summary>
    /// The stack needs at least two entries, the active one and one below it to return to.
    /// </summary>
    public bool CanPopTargetPackage()
    {
        // no active, don't care
        if (m_ActiveTargetPackage == null)
        {
            return false;
        }

        // nothing to pop back to!
        if (m_TargetPackageStack.Count <= 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Example: stack [A,B] with B active. The pop leaves [A], destroys B and reactivates A's data
    /// set, which was deactivated but not invalidated when B was pushed.
    /// </summary>
    public void PopTargetPackage()
    {
        if (m_ActiveTargetPackage == null)
        {
            return;
        }

        int lastIndex = m_TargetPackageStack.Count - 1;
        if (lastIndex <= 0)
        {
            MyLog.Log( "PopTargetPackage(): Bad index: " + lastIndex);
            return;
        }

        // remove top of stack
        TargetPackage tpLast = m_TargetPackageStack[lastIndex];
        m_TargetPackageStack.RemoveAt( lastIndex);

        // consistency check
        if (tpLast != m_ActiveTargetPackage)
        {
            MyLog.Log( "PopTargetPackage(): Consistency error between stack and current active package");
            _DestroyTargetPackage( tpLast);
        }
        _DestroyTargetPackage( m_ActiveTargetPackage);

        // make it active
        _ActivatePackage( m_TargetPackageStack[m_TargetPackageStack.Count - 1]);
    }

    #endregion target-package-stack

    #region dev-user-controlled-reset
    /// <summary>
    /// Only an in-flight load blocks this. Tracking state is not considered.
    /// </summary>
    public bool CanLoadOrReloadTargetPackage()
    {
        // in flight
        if (m_TargetPackageStatus != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires an active package and no load in flight. The server check and any reload happen
    /// asynchronously.
    /// </summary>
    public bool RefreshTargetPackage( bool forceDownload)
    {
        if (m_ActiveTargetPackage == null)
        {
            return false;
        }

        if (CanLoadOrReloadTargetPackage())
        {
            StartCoroutine( _RefreshTargetPackage( forceDownload));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the active package's timestamp on the server. If it differs by more than 2 s, or a
    /// download is forced, it destroys the package, pops it, clears experiences and loads it again
    /// as new with a forced download.
    /// </summary>
    private IEnumerator _RefreshTargetPackage( bool forceDownload)
    {
        // fetch updated target_json & xml
        string urlStr = Preferences.Instance.GetRequestURL( "target_json", m_ActiveTargetPackage.m_tid);
        WWW www = new WWW( urlStr);
        MyLog.Log( urlStr);
        yield return www;

        if (!String.IsNullOrEmpty (www.error))
        {
            MyLog.Log( "_RefreshTargetPackage(): Error obtaining target_json " + www.error);
            yield break;
        }

        json_target_json obj = JsonReader.Deserialize<json_target_json>( www.text);
        if (obj.error != 0)
        {
            MyLog.Log( "target_json request failed: " + obj.errormsg);
            yield break;
        }

        ulong updatedTime = (ulong)(obj.updated / 1000); // json has ms from epoch
        // Uses the same wraparound arithmetic as _CheckForNewerPackage. Unlike that method, a
        // cached copy is not required here.
        long timeDiff = (long)(updatedTime - m_ActiveTargetPackage.m_EpochTime);

        if (Math.Abs (timeDiff) > 2)      // 2 secs slop allowance
        {
            MyLog.Log( "_RefreshTargetPackage(): Newer version was found on server");
        }
        else        // in memory present
        {
            MyLog.Log( "_RefreshTargetPackage(): Current in-memory version is already up to date, timeDiff: " + timeDiff);
            if (!forceDownload)
            {
                yield break;
            }
            MyLog.Log( "  but caller has requested we download anyways");
        }

        MyLog.Log("##### Time to download");

        string packageName = m_ActiveTargetPackage.m_tid;
        _DestroyTargetPackage( m_ActiveTargetPackage);
        int lastIndex = m_TargetPackageStack.Count - 1;
        // Removes the top entry, relying on the active package being the top of the stack as Push
        // maintains.
        m_TargetPackageStack.RemoveAt( lastIndex);

        // invalidate generated experience cache
        ARExperienceMgr.DestroyActiveExperienceAndExperienceCache();

        // package cache flushed by this call:
        LoadPackageFromCacheOrDownload( packageName, false, true);
    }
    #endregion dev-user-controlled-reset

    /// <summary>
    /// Refuses to run while a load is in flight. It destroys all packages, deletes every file in
    /// the packages folder along with its cache records, then reloads the preferred tid from the
    /// server.
    /// </summary>
    public override bool HardReset()
    {
        // in flight
        if (m_TargetPackageStatus != null)
        {
            return false;
        }

        _Reset();

        _DeleteFolderContents( m_PkgsFolder);
        FileCacheMgr.Flush();
        LoadPackageFromCacheOrDownload( Preferences.Instance.tid);

        return true;
    }
    /// <summary>
    /// Clears cached experiences, destroys every stacked package from the bottom up and clears all
    /// tracking state.
    /// </summary>
    private void _Reset()
    {
        // kill cached experiences
        ARExperienceMgr.Reset();

        // Each destruction can raise invalidated and deactivated events for its package.
        while (m_TargetPackageStack.Count > 0)
        {
            TargetPackage tp = m_TargetPackageStack[0];
            m_TargetPackageStack.RemoveAt( 0);
            _DestroyTargetPackage( tp);
        }

        m_ActiveTargetID = -1;
        m_ActiveTargetTID = String.Empty;
        m_ActiveTargetName = String.Empty;
        m_ActiveGenericTarget = null;
        m_ActiveImageTarget = null;
        m_ActiveMultiTarget = null;
        m_LastActiveTargetID = -1;
        m_LastActiveTargetTID = String.Empty;
    }

    /// <summary>
    /// Each file's cache record is removed before the file itself is deleted. Subfolders are
    /// emptied recursively and then removed, while the root folder is kept.
    /// </summary>
    private void _DeleteFolderContents( string folderName)
    {
        if (!Directory.Exists( folderName))
        {
            return;
        }

        DirectoryInfo dirInfo = new DirectoryInfo( folderName);

        FileInfo[] fileInfo = dirInfo.GetFiles();
        foreach (FileInfo fi in fileInfo)
        {
            FileCacheMgr.DeleteFile( fi.FullName, false);
            fi.Delete();
        }

        DirectoryInfo[] dnfo = dirInfo.GetDirectories();
        foreach (DirectoryInfo di in dnfo)
        {
            _DeleteFolderContents( di.FullName);
            di.Delete();
        }
    }

    #region todeprecate
    /// <summary>
    /// Does nothing if the tid is already active. Otherwise it resets everything and loads the tid
    /// as the only package.
    /// </summary>
    public void SetTargetPackage( string packageName)
    {
        if (m_ActiveTargetPackage != null && m_ActiveTargetPackage.m_tid == packageName)
        {
            // don't mess with current if pinging with intent again
            return;
        }

        _Reset();
        Preferences.Instance.tid = packageName;
        LoadPackageFromCacheOrDownload( packageName);
    }

    #endregion

    /// <summary>
    /// A cached tid is switched to at once. Otherwise the server must confirm the tid first, so an
    /// unknown tid leaves the current package untouched.
    /// </summary>
    public override void SwitchToNewTID( string new_tid)
    {
        MyLog.Log( "SwitchToNewTID(): " + new_tid);

        if (PackageExistsInCache( new_tid, null))
        {
            _Reset();
            Preferences.Instance.tid = new_tid;
            LoadPackageFromCacheOrDownload( new_tid);
        }
        else
        {
            StartCoroutine ( _SwitchToNewTID( new_tid));
        }
    }

    private IEnumerator _SwitchToNewTID( string packageName)
    {
        string urlStr = Preferences.Instance.GetRequestURL( "target_json", packageName);

        WWW www = new WWW( urlStr);
        yield return www;

        if (www.error != null)
        {
            MyLog.Log( "SwitchToNewTID(): error retrieving json");
            yield break;
        }

        json_target_json obj = JsonReader.Deserialize<json_target_json>( www.text);
        if (obj == null || obj.error != 0)
        {
            MyLog.Log( "SwitchToNewTID(): error with json");
            yield break;
        }

        // The reset happens only after the server returned a valid target_json for the tid.
        _Reset();
        Preferences.Instance.tid = packageName;
        LoadPackageFromCacheOrDownload( packageName);
    }

    private void OnSessionCntIncremented()
    {
        MyLog.Log( "TargetPackageMgr.OnSessionCntIncremented()");
        // Ignored when there is no active package or a load is in flight. A download happens only
        // if the server copy differs.
        RefreshTargetPackage( false);
    }
}

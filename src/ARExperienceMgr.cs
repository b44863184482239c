/*
 * Loads asset-bundle content for a file description, shows it under a parent transform and keeps
 * previously shown content hidden in a small cache for reuse. CreateExperience first looks for a
 * cached match to reattach. Otherwise it records one pending experience and starts a coroutine
 * that opens the local package file or downloads the bundle, saves it, instantiates its main asset
 * and sets m_IsDone on an AssetBundleStatus. Update polls that flag each frame and hands the
 * result to HandleExperienceIsReady, which attaches, caches or discards it depending on
 * m_ParentXfrm and the abort flag. The static entry points forward to the instance stored in Awake
 * and do nothing while none exists, and a single static callback is told when a pending load fails
 * or is aborted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ARExperienceMgr : MonoBehaviour
{
    /// <summary>
    /// Single static callback, replaced by each _CreateExperience call that gets past its early
    /// returns. It is invoked from HandleExperienceIsReady when a pending load fails or was
    /// aborted, not when content is shown or deactivated.
    /// </summary>
    private static event OnARExperienceClosed m_OnARExperienceClosed;
    public delegate void OnARExperienceClosed();

    /// <summary>
    /// The content currently parented and visible; there is at most one, and
    /// DeactivateCurrentExperience moves it into m_ExperienceCache rather than destroying it.
    /// </summary>
    [HideInInspector]
    public ExperienceStatus         m_ActiveExperience;
    /// <summary>
    /// Non-null from the start of a load until HandleExperienceIsReady finishes with it; while it
    /// is set, _CreateExperience refuses to start another load.
    /// </summary>
    [HideInInspector]
    public ExperienceStatus         m_PendingExperience;
    /// <summary>
    /// Parent for the pending load. HandleExperienceIsReady reads and clears it, and a null value
    /// there sends the finished content to the cache instead of attaching it.
    /// </summary>
    [HideInInspector]
    public Transform                m_ParentXfrm;
    /// <summary>
    /// Hidden experiences, oldest first: new entries are appended, and trimming removes from index
    /// 0.
    /// </summary>
    [HideInInspector]
    public List<ExperienceStatus>   m_ExperienceCache = new List<ExperienceStatus>();

    /// <summary>
    /// Set by Awake, so the last instance to wake is the one every static method uses.
    /// </summary>
    private static ARExperienceMgr m_Instance;
    /// <summary>
    /// The request in flight, if any. Update turns its progress into Loader.PercentLoaded, and the
    /// coroutine sets it back to null when it finishes.
    /// </summary>
    private WWW m_WWW;
    private page_element currentExperienceJsonInfo;

    #region Unity Lifetime
    void Awake()
    {
        m_Instance = this;
    }

    void Start()
    {
        this.m_WWW = null;
    }

    void Update()
    {
        if (null != this.m_WWW)
        {
            Loader.PercentLoaded = this.m_WWW.progress * 100f;
        }
        // The coroutine signals completion only through m_IsDone, so the result is handled on the
        // first frame after it is set, even when the load finished synchronously inside
        // StartCoroutine.
        if (null != this.m_PendingExperience && this.m_PendingExperience.m_AssetBundleStatus.m_IsDone)
        {
            this.HandleExperienceIsReady();
        }
    }
    #endregion

    #region Base Functions

    public static bool HavePendingExperience()
    {
        if (null != m_Instance)
        {
            return (null != m_Instance.m_PendingExperience);
        }
        return false;
    }

    public static void Reset()
    {
        if (null != m_Instance)
        {
            m_Instance._Reset();
        }
    }
    /// <summary>
    /// Aborting does not stop the coroutine; the pending load still completes and
    /// HandleExperienceIsReady discards its result. Active and cached content is destroyed now.
    /// </summary>
    void _Reset()
    {
        if (null != this.m_PendingExperience)
        {
            this.m_PendingExperience.SetAbortFlag();
        }
        this._DestroyActiveExperienceAndExperienceCache();
    }
    #endregion

    /// <summary>
    /// Precondition: m_PendingExperience is non-null and its status is done, as checked in Update.
    /// The parent is copied to a local and cleared first so it cannot carry over to a later load.
    /// Both branches end with m_PendingExperience set to null, which lets the next CreateExperience
    /// start a load.
    /// </summary>
    private void HandleExperienceIsReady()
    {
        Transform parentXfrm = this.m_ParentXfrm;
        this.m_ParentXfrm = null;

        AssetBundleStatus asb = this.m_PendingExperience.m_AssetBundleStatus;
        if (null == asb.m_Error)
        {
            // Abort is checked before the parent, so content for a deactivated package is
            // discarded even if a parent is still set.
            if (this.m_PendingExperience.WasAborted())
            {
                MyLog.Log("Experience was aborted due to target or target-package being deactivated/deleted.");
                this.m_PendingExperience.m_AssetBundleStatus.Invalidate();
                this.m_PendingExperience.Invalidate();
                this.m_PendingExperience.m_AssetBundleStatus = null;
                if (null != ARExperienceMgr.m_OnARExperienceClosed)
                {
                    ARExperienceMgr.m_OnARExperienceClosed();
                }
            }
            else if (null == parentXfrm)
            {
                // No place to display this new experience, so put it in the cache
                this.m_PendingExperience.m_GameObject = asb.m_GameObject;

                // The pose is captured after SetUpGameobjectBasedOnJson ran in the coroutine, so
                // the JSON offsets become part of the saved local pose that a later reattach
                // restores.
                Transform gXfrm = asb.m_GameObject.transform;
                this.m_PendingExperience.m_LocalPosition = gXfrm.localPosition;
                this.m_PendingExperience.m_LocalScale = gXfrm.localScale;
                this.m_PendingExperience.m_LocalRotation = gXfrm.localRotation;

                this.m_PendingExperience.m_GameObject.SetActiveRecursively(false);

                this.m_ExperienceCache.Add(this.m_PendingExperience);
            }
            else
            {
                // Attach this experience right away
                this.m_PendingExperience.m_GameObject = asb.m_GameObject;

                Transform gXfrm = asb.m_GameObject.transform;
                this.m_PendingExperience.m_LocalPosition = gXfrm.localPosition;
                this.m_PendingExperience.m_LocalScale = gXfrm.localScale;
                this.m_PendingExperience.m_LocalRotation = gXfrm.localRotation;

                // Setting Transform.parent keeps the world pose and rewrites the local values, so
                // the saved local position, rotation and scale are written back afterwards.
                gXfrm.parent = parentXfrm;
                gXfrm.localPosition = this.m_PendingExperience.m_LocalPosition;
                gXfrm.localRotation = this.m_PendingExperience.m_LocalRotation;
                gXfrm.localScale = this.m_PendingExperience.m_LocalScale;

                asb.m_GameObject.SetActiveRecursively(true);

                // This becomes the single active experience. Any previous one was already moved to
                // the cache by _CreateExperience before this load began.
                this.m_ActiveExperience = this.m_PendingExperience;
            }
            this.m_PendingExperience = null;
        }
        else
        {
            // A failed load is dropped without caching anything, and the listener is told the
            // experience closed so it does not wait for content.
            string err = asb.m_Error;
            MyLog.Log("Problem creating experience: " + err);

            this.m_PendingExperience.m_AssetBundleStatus.Invalidate();
            this.m_PendingExperience.m_AssetBundleStatus = null;
            this.m_PendingExperience = null;

            // Notify the listener that the experience has closed
            if (null != ARExperienceMgr.m_OnARExperienceClosed)
            {
                ARExperienceMgr.m_OnARExperienceClosed();
            }
        }
    }

    /// <summary>
    /// Hides the active content and appends it to the end of the cache, which makes it the newest
    /// entry and the one that survives the next trim. Nothing changes when there is no active
    /// experience or its GameObject is null; in that case the entry stays active.
    /// </summary>
    public void DeactivateCurrentExperience()
    {
        if (null != this.m_ActiveExperience && null != this.m_ActiveExperience.m_GameObject)
        {
            this.m_ActiveExperience.m_GameObject.SetActiveRecursively(false);
            this.m_ExperienceCache.Add(this.m_ActiveExperience);
            this.m_ActiveExperience = null;
        }
    }

    /// <summary>
    /// Makes exp active and removes it from the cache before checking its GameObject. An entry
    /// whose object is gone (Unity compares destroyed objects equal to null) is therefore dropped
    /// from the cache, active is cleared, and false tells the caller to load fresh.
    /// </summary>
    private bool ReattachAndReactivateExperience(ExperienceStatus exp, Transform parentXfrm)
    {
        this.m_ActiveExperience = exp;
        this.m_ExperienceCache.Remove(this.m_ActiveExperience);

        if (null != this.m_ActiveExperience.m_GameObject)
        {
            Transform mXfrm = this.m_ActiveExperience.m_GameObject.transform;
            mXfrm.parent = parentXfrm;
            mXfrm.localPosition = this.m_ActiveExperience.m_LocalPosition;
            mXfrm.localRotation = this.m_ActiveExperience.m_LocalRotation;
            mXfrm.localScale = this.m_ActiveExperience.m_LocalScale;
            this.m_ActiveExperience.m_GameObject.SetActiveRecursively(true);
            return true;
        }

        this.m_ActiveExperience = null;
        return false;
    }

    public static bool HaveActiveExperience()
    {
        if (null != m_Instance)
        {
            return (null != m_Instance.m_ActiveExperience);
        }
        return false;
    }

    public static void CreateExperience(Transform parentXfrm, IRFileDesc fileDesc, page_element jsonInfo, OnARExperienceClosed callback)
    {
        if (null != m_Instance)
        {
            m_Instance._CreateExperience(parentXfrm, fileDesc, jsonInfo, callback);
        }
    }

    private void _CreateExperience(Transform parentXfrm, IRFileDesc fileDesc, page_element jsonInfo, OnARExperienceClosed callback)
    {
        // Missing inputs return before anything changes, including the stored callback.
        if (null == parentXfrm || null == fileDesc)
        {
            return;
        }

        // If we have an experience active, deactivate it
        if (null != this.m_ActiveExperience)
        {
            // Runs before the pending check, so a new request hides the current content even when
            // it then returns because another load is still running.
            this.DeactivateCurrentExperience();
        }

        // Lock down some explicit controls
        if (null != this.m_PendingExperience)
        {
            // We still have some work to do...
            return;
        }

        // Reached when the active experience has a null GameObject, since
        // DeactivateCurrentExperience leaves such an entry in place.
        if (null != m_ActiveExperience)
        {
            // This shouldn't happen, but just in case
            return;
        }

        // Cache some of the most recently used experiences
        bool destroyedCache = false;
        // Oldest entries are destroyed until one remains; for example, a cache of [A, B, C] keeps
        // only C. An experience deactivated just above was appended last, so it is the one kept.
        while (this.m_ExperienceCache.Count > 1)
        {
            ExperienceStatus exp = this.m_ExperienceCache[0];
            this.m_ExperienceCache.RemoveAt(0);
            exp.Invalidate();
            destroyedCache = true;
        }

        if (destroyedCache)
        {
            // Destroying GameObjects leaves their assets loaded until this call frees whatever is
            // no longer referenced; it is skipped when nothing was destroyed.
            Resources.UnloadUnusedAssets();
        }

        // Set before the cache lookup, so the callback is replaced even when cached content is
        // reattached and no load starts.
        m_OnARExperienceClosed = callback;

        // Do we have one or more matching experiences in the cache?
        foreach (ExperienceStatus exp in this.m_ExperienceCache)
        {
            if (exp.m_FileDesc.Equals(fileDesc))
            {
                // ReattachAndReactivateExperience removes exp from the list being enumerated. The
                // loop must therefore end right after the call, by return on success or by the
                // break below on failure, so the enumerator does not throw.
                if (true == this.ReattachAndReactivateExperience(exp, parentXfrm))
                {
                    return;
                }
                break; // in case there's other cache items that match...
            }
        }

        // Ok - it's not in our cache. Gotta load it up, or download it...
        Loader.StartLoader();

        // Shared with the coroutine, which fills in m_GameObject or m_Error and sets m_IsDone when
        // it is finished.
        AssetBundleStatus asb = new AssetBundleStatus();
        asb.m_FileDesc = fileDesc;
        asb.m_IsDone = false;
        asb.m_Error = null;

        this.m_PendingExperience = new ExperienceStatus();
        this.m_PendingExperience.m_FileDesc = fileDesc;
        this.m_PendingExperience.m_AssetBundleStatus = asb;
        // Stored only for a load that starts here; SetUpGameobjectBasedOnJson reads it when that
        // load finishes.
        this.currentExperienceJsonInfo = jsonInfo;
        this.m_ParentXfrm = parentXfrm;

        // The coroutine runs synchronously up to its first yield. When the cached file opens
        // directly there is no yield at all, so it can instantiate the content, read
        // currentExperienceJsonInfo and set m_IsDone before StartCoroutine returns. That is why
        // the fields above are assigned first.
        this.StartCoroutine(this._LoadFromCacheOrDownloadAssetBundle(asb));
    }

    private IEnumerator _LoadFromCacheOrDownloadAssetBundle(AssetBundleStatus asb)
    {
        // The local path is <packages folder>/pkg_<tid>/<file_id>, the same file a finished
        // download is written to.
        string pkgFolder = System.IO.Path.Combine(TargetMgr.GetPackagesFolder(), "pkg_" + asb.m_FileDesc.tid);
        string fileName = System.IO.Path.Combine(pkgFolder, asb.m_FileDesc.file_id);

        // Does it exist in the cache?
        bool assetBundleIsInCache = this._AssetBundleInCache(asb, fileName);

        // Load from the cache
        AssetBundle assetBundle = null;
        if (assetBundleIsInCache)
        {
            try
            {
                // An exception here is treated as a bad file and ends the load. A null result
                // instead falls through to the WWW attempt and then to a download.
                assetBundle = AssetBundle.CreateFromFile(fileName);
            }
            catch (System.Exception ex)
            {
                // loading the asset bundle has failed, so send an event and give up
                Dictionary<string, string> properties;
                properties = new Dictionary<string, string>();
                properties.Add("file_id", asb.m_FileDesc.file_id.ToString());
                properties.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                GaldarixAnalytics.Instance.LogEvent("assetbundle_failed_load_cache", properties, true);

                asb.m_Error = fileName + " is not an assetBundle: " + ex.Message;
                asb.m_IsDone = true;
                MyLog.Log(asb.m_Error);
                Loader.EndLoader();
                yield break;
            }

            if (null == assetBundle)
            {
                string filePath = "file://" + fileName;
                // Stored in m_WWW so Update reports its progress while the file is read.
                m_WWW = new WWW(filePath);
                yield return m_WWW;

                if (null == m_WWW.error)
                {
                    Dictionary<string, string> properties;
                    properties = new Dictionary<string, string>();
                    properties.Add("file_id", asb.m_FileDesc.file_id.ToString());
                    properties.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                    GaldarixAnalytics.Instance.LogEvent("assetbundle_load_cache", properties, true);
                    assetBundle = m_WWW.assetBundle;
                }

                if (assetBundle == null)
                {
                    Dictionary<string, string> properties;
                    properties = new Dictionary<string, string>();
                    properties.Add("file_id", asb.m_FileDesc.file_id.ToString());
                    properties.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                    GaldarixAnalytics.Instance.LogEvent("assetbundle_load_cache_failed", properties, true);
                    MyLog.Log("Could not create asset bundle from cached file. We will download.");
                }
            }
            else
            {
                Dictionary<string, string> properties;
                properties = new Dictionary<string, string>();
                properties.Add("file_id", asb.m_FileDesc.file_id.ToString());
                properties.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                GaldarixAnalytics.Instance.LogEvent("assetbundle_load_cache", properties, true);
            }
        }

        // Reached when no local file matched, or when opening it gave no bundle either way.
        if (null == assetBundle)
        {
            // Create the request URL
            string requestURL = Preferences.Instance.GetFileRequestURL(asb.m_FileDesc);
            MyLog.Log("Downloading content for: " + asb.m_FileDesc.tid + ":" + asb.m_FileDesc.file_id);

            Dictionary<string, string> properties;
            properties = new Dictionary<string, string>();
            properties.Add("file_id", asb.m_FileDesc.file_id.ToString());
            properties.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
            GaldarixAnalytics.Instance.LogEvent("assetbundle_download", properties, true);

            m_WWW = new WWW(requestURL);
            yield return m_WWW;

            // A network error ends the load here. m_IsDone and the loader reset must be done
            // before yield break, which skips the shared end of the method.
            if (null != m_WWW.error)
            {
                Dictionary<string, string> properties2;
                properties2 = new Dictionary<string, string>();
                properties2.Add("file_id", asb.m_FileDesc.file_id.ToString());
                properties2.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                GaldarixAnalytics.Instance.LogEvent("assetbundle_download_failed", properties2, true);

                MyLog.Log("Error downloading content: " + m_WWW.error);
                asb.m_Error = m_WWW.error;
                asb.m_IsDone = true;
                Loader.EndLoader();
                this.m_WWW = null;
                yield break;
            }

            // Waits for the loader to finish. IsReady returns to true once EndLoaderInt runs, for
            // example half a second after the percentage, fed from m_WWW.progress by Update,
            // reaches 100.
            while (Loader.IsReady == false)
            {
                yield return null;
            }

            // A downloaded file that is not a bundle gives null here. The error is recorded,
            // instantiation is skipped, and the shared end of the method still runs.
            assetBundle = m_WWW.assetBundle;

            if (null == assetBundle)
            {
                Dictionary<string, string> properties3;
                properties3 = new Dictionary<string, string>();
                properties3.Add("file_id", asb.m_FileDesc.file_id.ToString());
                properties3.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                GaldarixAnalytics.Instance.LogEvent("assetbundle_download_invalid", properties3, true);

                asb.m_Error = "file is not an AssetBundle";
                MyLog.Log("Error downloading content: " + asb.m_Error);
            }
            else
            {
                Dictionary<string, string> properties4;
                properties4 = new Dictionary<string, string>();
                properties4.Add("file_id", asb.m_FileDesc.file_id.ToString());
                properties4.Add("file_size", asb.m_FileDesc.m_FileSize.ToString());
                GaldarixAnalytics.Instance.LogEvent("assetbundle_download_complete", properties4, true);

                try
                {
                    if (false == System.IO.Directory.Exists(pkgFolder))
                    {
                        System.IO.Directory.CreateDirectory(pkgFolder);
                    }

                    // The bytes are saved and m_FileUTime is passed to FileCacheMgr, so that
                    // _AssetBundleInCache, which compares GetVirtDateTime against that value, can
                    // match on the next request.
                    System.IO.File.WriteAllBytes(fileName, m_WWW.bytes);
                    FileCacheMgr.SetUtcDateTime(fileName, asb.m_FileDesc.m_FileUTime, true);
                }
                catch (System.Exception e)
                {
                    // A failed write is not fatal: the bundle already in memory is still used, the
                    // possibly partial file is removed, and a failure to remove it is ignored.
                    MyLog.Log("Error caching AssetBundle to file: " + fileName + ", error: " + e.Message);
                    try
                    {
                        System.IO.File.Delete(fileName);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        // Did we get a string error from above - or have an assetBundle obj?
        if (null != assetBundle)
        {
            try
            {
                // The as cast gives null when the main asset is not a GameObject, which becomes
                // the error below.
                asb.m_GameObject = Instantiate(assetBundle.mainAsset) as GameObject;

                if (null != asb.m_GameObject)
                {
                    // Set the Local Position, Rotation and Scale based on the json info
                    // Note: This needs to be done BEFORE we deactivate the content
                    SetUpGameobjectBasedOnJson(asb.m_GameObject);
                    asb.m_GameObject.SetActiveRecursively(false);
                }
                else
                {
                    asb.m_Error = "Could not create GameObject from AssetBundle.";
                }
            }
            catch (System.Exception e)
            {
                asb.m_Error = "Could not create GameObject from AssetBundle, error: " + e.Message;
            }
            finally
            {
                // Runs on success and failure; Unload(false) frees the bundle while keeping
                // objects already instantiated from it.
                assetBundle.Unload(false);
            }
        }


        // Set last, so Update does not see the status before m_GameObject or m_Error is filled in.
        asb.m_IsDone = true;

        // When the percentage was never seen strictly between 10 and 100, the loader is ended
        // here; otherwise it is left to stop itself after reaching 100. A directly opened local
        // file, for instance, leaves the percentage at 0.
        if (Loader.Progressed == false)
        {
            Loader.EndLoader();
        }
        // Clearing it stops Update from overwriting Loader.PercentLoaded.
        this.m_WWW = null;
    }

    /// <summary>
    /// True when the file exists and its time from FileCacheMgr.GetVirtDateTime is within 3 of the
    /// description's m_FileUTime.
    /// </summary>
    private bool _AssetBundleInCache(AssetBundleStatus asb, string fileName)
    {
        if (System.IO.File.Exists(fileName))
        {
            ulong fileDateTime = FileCacheMgr.GetVirtDateTime(fileName);
            
            //
            // NOTE: Some platforms report a slightly different value for the file time
            // than the file description's m_FileUTime, so allow a small tolerance
            //
            ulong delta = (ulong)System.Math.Abs((long)(fileDateTime - (asb.m_FileDesc.m_FileUTime)));
            // The unsigned difference wraps when the file time is smaller, and the cast to long
            // recovers the sign. For example, 100 − 102 wraps to 2^64 − 2, becomes −2, and Abs
            // gives 2, which passes; a difference of 4 or more fails.
            if (4 > delta)
            {
                return true;
            }
        }
        return false;
    }

    public static void DestroyActiveExperienceAndExperienceCache()
    {
        if (null != m_Instance)
        {
            m_Instance._DestroyActiveExperienceAndExperienceCache();
        }
    }

    /// <summary>
    /// Destroys the active experience and every cached one but leaves any pending load alone;
    /// assets are unloaded only if something was destroyed.
    /// </summary>
    private void _DestroyActiveExperienceAndExperienceCache()
    {
        bool destroyedCache = false;
        if (null != this.m_ActiveExperience)
        {
            this.m_ActiveExperience.Invalidate();
            this.m_ActiveExperience = null;
            destroyedCache = true;
        }

        while (this.m_ExperienceCache.Count > 0)
        {
            ExperienceStatus exp = this.m_ExperienceCache[0];
            this.m_ExperienceCache.RemoveAt(0);
            exp.Invalidate();
            destroyedCache = true;
        }
        if (destroyedCache)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    public static void OnPackageDeactivated(string tid)
    {
        if (null != m_Instance)
        {
            m_Instance._OnPackageDeactivated(tid);
        }
    }
    /// <summary>
    /// Active content of that package is destroyed at once without calling the closed callback. A
    /// pending load for it is flagged and loses its parent, so HandleExperienceIsReady discards it
    /// and calls the callback when it finishes. Cached entries are not touched here.
    /// </summary>
    private void _OnPackageDeactivated(string tid)
    {
        if (null != this.m_ActiveExperience)
        {
            if (this.m_ActiveExperience.m_FileDesc.tid == tid)
            {
                this.m_ActiveExperience.Invalidate();
                this.m_ActiveExperience = null;
            }
        }

        if (null != this.m_PendingExperience)
        {
            if (this.m_PendingExperience.m_FileDesc.tid == tid)
            {
                MyLog.Log("Have pending experience but parent package has just been deactivated! " + tid);
                this.m_ParentXfrm = null;
                this.m_PendingExperience.SetAbortFlag();
            }
        }
    }

    /// <summary>
    /// This just turns off what is current... A new extension screen will follow...
    /// </summary>
    public static void DeactivateCurrentStorePendingExperiences()
    {
        if (null != m_Instance)
        {
            m_Instance._DeactivateCurrentStorePendingExperiences();
        }
    }

    /// <summary>
    /// The active experience moves to the cache. A pending load loses its parent, so when it
    /// finishes it is cached hidden instead of attached.
    /// </summary>
    private void _DeactivateCurrentStorePendingExperiences()
    {
        if (null != this.m_ActiveExperience)
        {
            this.DeactivateCurrentExperience();
        }

        if (null != this.m_PendingExperience)
        {
            this.m_ParentXfrm = null;
        }
    }

    /// <summary>
    /// Applies the stored JSON as offsets on top of the prefab's own transform: angles and position
    /// are added, and scale is multiplied. For example, a local scale of (1, 1, 1) with x_scale 2
    /// becomes (2, 1, 1), and a scale value of 0 collapses that axis. Does nothing when there is no
    /// JSON info or content.
    /// </summary>
    void SetUpGameobjectBasedOnJson(GameObject targetObject)
    {
        if (null != currentExperienceJsonInfo && null != currentExperienceJsonInfo.content)
        {
            // Rotation offsets are in degrees and are added to each Euler angle separately.
            targetObject.transform.localEulerAngles = new Vector3(
                targetObject.transform.localEulerAngles.x + currentExperienceJsonInfo.content.a_rotation,
                targetObject.transform.localEulerAngles.y + currentExperienceJsonInfo.content.b_rotation,
                targetObject.transform.localEulerAngles.z + currentExperienceJsonInfo.content.c_rotation);
            targetObject.transform.localPosition = new Vector3(
                targetObject.transform.localPosition.x + currentExperienceJsonInfo.content.x_position,
                targetObject.transform.localPosition.y + currentExperienceJsonInfo.content.y_position,
                targetObject.transform.localPosition.z + currentExperienceJsonInfo.content.z_position);
            targetObject.transform.localScale = new Vector3(
                targetObject.transform.localScale.x * currentExperienceJsonInfo.content.x_scale,
                targetObject.transform.localScale.y * currentExperienceJsonInfo.content.y_scale,
                targetObject.transform.localScale.z * currentExperienceJsonInfo.content.z_scale);
        }
    }
}

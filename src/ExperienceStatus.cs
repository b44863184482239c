/*
 * Holds the state of one piece of content. AssetBundleStatus is filled in by the loading coroutine
 * and polled through m_IsDone, while ExperienceStatus keeps the instantiated object, its saved
 * local pose and an abort flag. Only ExperienceStatus.Invalidate destroys a GameObject;
 * AssetBundleStatus.Invalidate clears its fields and just logs when one is still referenced.
 */
using UnityEngine;

public class AssetBundleStatus
{
    public IRFileDesc m_FileDesc;
    public bool m_IsDone;
    public string m_Error;
    public GameObject m_GameObject;

    public void Invalidate()
    {
        this.m_FileDesc = null;
        this.m_Error = null;
        if (null != this.m_GameObject)
        {
            MyLog.Log("AssetBundleStatus.Invalidate(): Still have m_GameObject");
        }
    }
}

public class ExperienceStatus
{
    public IRFileDesc m_FileDesc;
    public GameObject m_GameObject;

    public bool m_AbortFlag;

    public AssetBundleStatus m_AssetBundleStatus;

    public Vector3      m_LocalPosition;
    public Vector3      m_LocalScale;
    public Quaternion   m_LocalRotation;

    public void Invalidate()
    {
        if (null != this.m_GameObject)
        {
            GameObject.Destroy(this.m_GameObject);
            this.m_GameObject = null;
        }
    }

    public void SetAbortFlag()
    {
        this.m_AbortFlag = true;
    }

    public bool WasAborted()
    {
        return this.m_AbortFlag;
    }
}

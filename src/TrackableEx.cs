/*
 * Wraps one data-set trackable behaviour for use through QCARInt.ITrackable. It maps the
 * trackable's type to the QCARInt enum and exposes its game object, transform, name and
 * image-target size data. Destroy drops the behaviour reference, after which every accessor would
 * fail.
 */
using UnityEngine;
using System;

public class TrackableEx : QCARInt.ITrackable
{
    private DataSetTrackableBehaviour m_DSTB;

    public TrackableEx(DataSetTrackableBehaviour dstb)
    {
        m_DSTB = dstb;
    }

    // ITrackable implementation
    public QCARInt.TrackableType GetTrackableType()
    {
        // Any type other than image or multi target maps to kInvalid.
        switch (m_DSTB.Trackable.Type)
        {
            case TrackableType.IMAGE_TARGET:
                return QCARInt.TrackableType.kImageTarget;
            case TrackableType.MULTI_TARGET:
                return QCARInt.TrackableType.kMultiTarget;
            default:
                return QCARInt.TrackableType.kInvalid;
        }
    }

    public GameObject GetGameObject()
    {
        return m_DSTB.gameObject;
    }

    public Transform GetTransform()
    {
        return m_DSTB.transform;
    }

    public string GetTrackableName()
    {
        return m_DSTB.TrackableName;
    }
    public float GetAspectRatio() {
        var trackable = m_DSTB.Trackable;
        // Non-image trackables report 0 here and Vector2.zero from GetSize; both casts expect an
        // image-target behaviour to implement the cast types.
        if (trackable.Type == TrackableType.IMAGE_TARGET) {
            IEditorImageTargetBehaviour it = (IEditorImageTargetBehaviour)m_DSTB;
            return it.AspectRatio;
        }
        return 0;
    }
    public Vector2 GetSize() {
        var trackable = m_DSTB.Trackable;
        if (trackable.Type == TrackableType.IMAGE_TARGET) {
            ImageTargetBehaviour it = (ImageTargetBehaviour)m_DSTB;
            return it.GetSize();
        }
        return Vector2.zero;
    }
    public void Destroy()
    {
        m_DSTB = null;
    }
}

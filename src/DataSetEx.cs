/*
 * Wraps a tracker data set so it can be used through QCARInt.IDataSet. Load fills the data set
 * from an absolute path, then wraps each trackable's scene behaviour in a TrackableEx, kept both
 * in load order for index access and in a dictionary for lookup by trackable ID. Destroy releases
 * every wrapper and drops the data set reference.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DataSetEx : QCARInt.IDataSet
{
    public DataSet m_DataSet;
    
    private List<TrackableEx> m_Trackables = new List<TrackableEx>();
    private Dictionary<int, TrackableEx> m_TrackablesDict = new Dictionary<int, TrackableEx>();

    public DataSetEx(DataSet dataSet)
    {
        m_DataSet = dataSet;
    }

    // IDataSet interface implementation
    public bool TryGetTrackableByID(int id, out QCARInt.ITrackable result)
    {
        TrackableEx res;
        
        if (m_TrackablesDict.TryGetValue(id, out res))
        {
            result = res;
            return true;
        }

        result = null;
        return false;
    }

    public int GetNumTrackables()
    {
        return m_Trackables.Count;
    }

    public QCARInt.ITrackable GetTrackable(int index)
    {
        // The uint cast folds the negative check into the upper-bound check: -1 becomes a huge
        // value and fails the comparison, so any out-of-range index returns null.
        if (((uint)index) < m_Trackables.Count)
        {
            return m_Trackables[index];
        }

        return null;
    }

    public bool Load(string absPath)
    {
        if (m_DataSet.Load(absPath, DataSet.StorageType.STORAGE_ABSOLUTE))
        {
            StateManager sm = TrackerManager.Instance.GetStateManager();
            Dictionary<int, TrackableBehaviour> dict = sm.GetTrackableBehavioursDict();
            
            foreach (Trackable trackable in m_DataSet.GetTrackables())
            {
                // The indexer and cast expect the state manager to already hold a data-set
                // behaviour under every loaded trackable ID; a missing ID throws
                // KeyNotFoundException and stops the loop partway.
                DataSetTrackableBehaviour dstb = (DataSetTrackableBehaviour)dict[trackable.ID];
                TrackableEx te = new TrackableEx(dstb);
                m_Trackables.Add(te);
                // Trackables in dataset may not be contiguous, therefore support lookup by ID
                int id = trackable.ID; 
                m_TrackablesDict[id] = te;
            }

            return true;
        }

        return false;
    }

    public void Destroy()
    {
        if (m_Trackables != null)
        {
            foreach (TrackableEx t in m_Trackables)
            {
                t.Destroy();
            }
            m_Trackables.Clear();
            m_Trackables = null;
        }
        m_DataSet = null;
    }
}

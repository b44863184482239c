/*
 * Adapts the image tracker to the QCARInt.dImageTracker base, making sure the tracker exists and
 * registering itself as the shared m_Instance. Data sets are created, activated, deactivated and
 * destroyed as DataSetEx wrappers. Every wrapper it creates is kept in m_DataSets, and at most one
 * active wrapper is remembered in m_ActiveDataSet. GetActiveDataSet compares that record with the
 * tracker's own active data sets and relinks it when they differ.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
 
public class ImageTrackerEx : QCARInt.dImageTracker
{
		
    	private DataSetEx m_ActiveDataSet;
    	private ImageTracker m_ImageTracker;
    	private List<DataSetEx> m_DataSets = new List<DataSetEx>();

    	public ImageTrackerEx()
    	{
        	// The tracker is initialised only when it does not exist yet.
        	if (TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER) == null)
        	{
            		TrackerManager.Instance.InitTracker(Tracker.Type.IMAGE_TRACKER);
        	}
	
        	m_ImageTracker = (ImageTracker)TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER);
        	// Construction itself sets the shared instance, so building a second ImageTrackerEx
        	// replaces the one Init stored; Init only builds one while none is set.
        	QCARInt.dImageTracker.m_Instance = this;
    	}
   		
    	public static void Init()
    	{
        	MyLog.Log("ImageTrackerEx.Init()");
        	if (QCARInt.dImageTracker.m_Instance == null){
			QCARInt.dImageTracker.m_Instance = new ImageTrackerEx();
		}
	}

    	public override int GetActiveTrackableID()
    	{
        	StateManager manager = TrackerManager.Instance.GetStateManager();
        	IEnumerable<TrackableBehaviour> activeTrackables  = manager.GetActiveTrackableBehaviours();
        	// Returns the ID of the first active trackable the state manager yields, or -1 when
        	// none is active.
        	int trackableID = -1;
        	foreach (TrackableBehaviour trackableBeh in  activeTrackables ) 
        	{
            		trackableID = trackableBeh.Trackable.ID;
            		break;
        	}

        	return trackableID;
    	}

    	public override QCARInt.IDataSet CreateDataSet()
    	{
        	DataSet dataSet = m_ImageTracker.CreateDataSet();
        	DataSetEx res = new DataSetEx(dataSet);
        	m_DataSets.Add(res);
        	return res;
    	}

    	public override void DestroyDataSet(QCARInt.IDataSet dataSet)
    	{
        	// An argument of another IDataSet type throws InvalidCastException here; only a null
        	// argument reaches the null check.
        	DataSetEx dataSetEx = (DataSetEx)dataSet;
        	if (dataSetEx != null)
        	{
            		if (dataSetEx.m_DataSet != null)
            		{
                		m_ImageTracker.DestroyDataSet(dataSetEx.m_DataSet, true /* destroy image targets as well*/);
                		dataSetEx.m_DataSet = null;
            		}
            		m_DataSets.Remove(dataSetEx);
            		if (m_ActiveDataSet == dataSetEx)
            		{
                		m_ActiveDataSet = null;
            		}
            		dataSetEx.Destroy();
        	}
    	}

    	public override QCARInt.IDataSet GetActiveDataSet()
    	{
        	IEnumerable<DataSet> dsIt = m_ImageTracker.GetActiveDataSets();
        	DataSet activeDataSet = null;
        
        	// Only the first active data set is considered, matching the single m_ActiveDataSet
        	// record.
        	foreach (DataSet ds in dsIt)
        	{
            		activeDataSet = ds;
            		break;
	        }

        	if (activeDataSet == null)
        	{
	            // no active data set
            		if (m_ActiveDataSet != null)
            		{
                		MyLog.Log("ImageTrackerEx.GetActiveDataSet(): Mismatch detected, m_ActiveDataSet should be null");
                		m_ActiveDataSet = null;
            		}
            
            		return null;
        	}

        	if (m_ActiveDataSet != null && m_ActiveDataSet.m_DataSet == activeDataSet)
        	{
            		// most probable case: no mismatch
            		return m_ActiveDataSet;
        	}
        	else
        	{
            		// unexpected case: mismatch
            		MyLog.Log("ImageTrackerEx.GetActiveDataSet(): Mismatch detected, must search");
            		// The search relinks the record to the created wrapper that holds the active
            		// data set; if none matches, null is returned and m_ActiveDataSet keeps its
            		// old value.
            		for (int i = 0; i < m_DataSets.Count; ++i)
            		{
                		if (m_DataSets[i].m_DataSet == activeDataSet)
                		{
                    			m_ActiveDataSet = m_DataSets[i];
                    			return m_ActiveDataSet;
                		}
            		}
        	}

        	return null;
    	}

    	public override bool ActivateDataSet(QCARInt.IDataSet dataSet)
    	{
        	// One data set is active at a time: the current one is deactivated and forgotten
        	// first, so a failed activation below leaves none active.
        	if (m_ActiveDataSet != null)
        	{
            		MyLog.Log("ImageTrackerEx.ActivateDataSet(): Already have active data set, will deactivate it.");
            		m_ImageTracker.DeactivateDataSet(m_ActiveDataSet.m_DataSet);
            		m_ActiveDataSet = null;
        	}
        	DataSetEx dataSetEx = (DataSetEx)dataSet;

        	if (dataSetEx != null && m_ImageTracker.ActivateDataSet(dataSetEx.m_DataSet))
        	{
            		m_ActiveDataSet = dataSetEx;
            		return true;
        	}

        	return false;
    	}

    	public override bool DeactivateDataSet(QCARInt.IDataSet dataSet)
    	{
        	DataSetEx dataSetEx = (DataSetEx)dataSet;

        	if (dataSetEx == null)
        	{
            		return false;
        	}

        	if (m_ActiveDataSet != null)
        	{
            		bool retVal = m_ImageTracker.DeactivateDataSet(dataSetEx.m_DataSet);

            		// Reference comparison; the tracker deactivates the argument's data set either
            		// way, and the record is cleared only when it matches.
            		if (m_ActiveDataSet != dataSet)
            		{
                		MyLog.Log("ImageTrackerEx.DeactivateDataSet(): Mismatch detected");
            		}
            		else
            		{
                		m_ActiveDataSet = null;
            		}
            
            		return retVal;
        	}
        	else
        	{
            		MyLog.Log("ImageTrackerEx.DeactivateDataSet(): Mismatch detected, m_ActiveDataSet==null");
            		// Even with no record, the call still reaches the tracker, so a data set
            		// activated elsewhere can be deactivated here.
            		return m_ImageTracker.DeactivateDataSet(dataSetEx.m_DataSet);
        	}
    	}
}

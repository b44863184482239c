/*
 * Turns two base64 strings set in the inspector into a tracking dataset at runtime and attaches a
 * prefab to its multi-target. Awake writes the decoded XML and DAT into the temporary cache. It
 * then loads and activates that dataset and finds its first MULTI_TARGET trackable behaviour.
 * Finally it adds an event handler and parents a new prefab instance under it. If either string is
 * empty nothing is created. After setup the active spark descriptions are copied into
 * SparkMgr.MultiTargetSpark.
 */
using UnityEngine;
using System;
using System.IO;

public class MultiTargetEnabler : MonoBehaviour
{
	public string xmlFile;
	public string datFile;
	public GameObject prefab;
	
	private GameObject multiTarget;
	private GameObject trackable;
	
	private string xmlPath;
	private string datPath;
	private ImageTracker imageTracker;
	private DataSet dataSet;
	
	/// <summary>
	/// Fixed names, so every run overwrites the same two cache files.
	/// </summary>
	private readonly string xmlName = "MultiTarget.xml";
	private readonly string datName = "MultiTarget.dat";

	CloudRecoBehaviour cloudReco;
	void Awake ()
	{
		Debug.Log("MULTI TARGET: Awake()");
		cloudReco = FindObjectOfType(typeof(CloudRecoBehaviour)) as CloudRecoBehaviour;

		if (!string.IsNullOrEmpty(xmlFile) && !string.IsNullOrEmpty(datFile))
		{
			// Fetched before CreateTrackables, which uses it to create and activate the dataset.
			imageTracker = (ImageTracker)TrackerManager.Instance.GetTracker(Tracker.Type.IMAGE_TRACKER);
			MoveDataAssets();
			
			CreateTrackables();
			SparkMgr.MultiTargetSpark = SparkMgr.ActiveSparkDescs; //read in the active sparks
		}
		else
		{
			Debug.Log("Multi Target Enabler: XML or DAT files are blank.");
		}
	}

	private TrackableBehaviour GetMultiTarget ()
	{
		Debug.Log("MULTI TARGET: GetMultiTarget()");
		StateManager stateManager = TrackerManager.Instance.GetStateManager();
		foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours())
		{
			// dataSet must already be assigned; this is only called after it loads and activates.
			if (tb != null && dataSet.Contains(tb.Trackable) && tb.Trackable.Type == TrackableType.MULTI_TARGET)
			{
				return tb;
			}
		}
		
		return null;
	}
	
	private void MoveDataAssets ()
	{
		Debug.Log("MULTI TARGET: MoveDataAssets()");

		// Both files go into the same folder. Convert.FromBase64String below throws if a string is
		// not valid base64.
		xmlPath = Path.Combine(Application.temporaryCachePath, xmlName);
		datPath = Path.Combine(Application.temporaryCachePath, datName);

		//clear if exists
		if (File.Exists(xmlPath))
			File.Delete(xmlPath);
		
		if (File.Exists(datPath))
			File.Delete(datPath);
		
		Debug.Log (xmlPath);
		File.WriteAllBytes(xmlPath, Convert.FromBase64String(xmlFile));
		File.WriteAllBytes(datPath, Convert.FromBase64String(datFile));
	}
	
	private void CreateTrackables()
	{
		Debug.Log("MULTI TARGET: CreateTrackables()");

		// Steps run in order (check, create, load, activate, find), and each failure logs and
		// stops there.
		if (DataSet.Exists(xmlPath, DataSet.StorageType.STORAGE_ABSOLUTE))
		{
			dataSet = imageTracker.CreateDataSet();
			if (dataSet.Load(xmlPath,DataSet.StorageType.STORAGE_ABSOLUTE))
			{
				if (imageTracker.ActivateDataSet(dataSet))
				{
					TrackableBehaviour multiTargetBehaviour = GetMultiTarget();
					trackable = multiTargetBehaviour != null ? multiTargetBehaviour.gameObject : null;
					if (trackable != null)
					{
						trackable.AddComponent<DefaultTrackableEventHandler>();
						TrackableBehaviour TB = trackable.GetComponent<TrackableBehaviour>();
						
						// As a child of the trackable, the instance follows the tracked target.
						multiTarget = Instantiate(prefab) as GameObject;
						multiTarget.transform.parent = trackable.transform;
					}
					else
					{
						Debug.Log("Failed to acquire trackable.");
					}
				} else {
					Debug.Log("Failed to activate Multi Target.");
				}
			}
			else
			{
				Debug.Log("Failed to load Multi Target.");
			}
		}
		else
		{
			Debug.Log("Data Set does not exist.");
		}
		
		// Runs whether or not the steps above succeeded.
		imageTracker.TargetFinder.ClearTrackables(true);
	}
}

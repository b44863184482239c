/*
 * Abstract Unity component base for target managers, with one static instance that CreateInstance
 * fills by adding either a TargetVWSMgr or a TargetPackageMgr component to a given GameObject;
 * GetInstance then returns it. Subclasses report tracking changes through the protected static
 * Handle helpers, which raise the static events that listeners subscribe to. GetPackagesFolder
 * builds one cache folder path for the whole run and creates the folder on first use.
 */
using System.IO;
using UnityEngine;

public abstract class TargetMgr
	: MonoBehaviour
{
	static private string m_PkgsFolder = null;
	protected static TargetMgr m_Instance;
	
	public delegate void OnTargetAcquired(bool bWasReacquired, int targetID, string tid);
	public static event OnTargetAcquired m_OnTargetAcquired;

	public delegate void OnTargetLost(int targetID);
	public static event OnTargetLost m_OnTargetLost;
	
	public delegate void OnTargetInvalidated( int targetID );
	public static event OnTargetInvalidated m_OnTargetInvalidated;
	
	public delegate void OnPackageDeactivated( string tid );
	public static event OnPackageDeactivated m_OnPackageDeactivated;
	
	public abstract TargetInfo GetActiveTargetInfo ();
	public virtual void SwitchToNewTID(string new_tid)
	{
	}
	
	public virtual void EnableTestConfig(bool bUseTestConfig)
	{
	}

	/// <summary>
	/// The base version has nothing to reset and reports success.
	/// </summary>
	public virtual bool HardReset()
	{
		return true;
	}

	public abstract bool PackageDownloadInProgress ();
	public abstract bool ProcessPendingIR(bool bCreateTargetFromResult = true);
	public abstract bool PerformIRScan ();
	
	public virtual void SetSecretAndAccessKeys( string secretKey, string accessKey )
	{
	}

	public static TargetMgr GetInstance()
	{
		return m_Instance;
	}
	
	/// <summary>
	/// Later calls return the first instance and ignore their arguments. Unity's bool test treats a
	/// destroyed component as false, so a new one is created in that case. A null parentObj yields
	/// null, and the keys are passed on only to the VWS manager.
	/// </summary>
	public static TargetMgr CreateInstance(GameObject parentObj, bool bUseVWS, string secretKey, string accessKey)
	{
		// This class is a singleton, but subclasses of it are not
		// Test the static member variable for _our_ type.  It's okay for a subclass to then create an instance.
		if (m_Instance) {
			return m_Instance;
		}

		if (null == parentObj) {
			return null;
		}
		
		if (bUseVWS)
		{
			m_Instance = parentObj.AddComponent(typeof(TargetVWSMgr)) as TargetVWSMgr;
			m_Instance.SetSecretAndAccessKeys(secretKey, accessKey );
		}
		else
		{
			m_Instance = parentObj.AddComponent(typeof(TargetPackageMgr)) as TargetPackageMgr;
		}
	
		return m_Instance;
	}

	protected TargetMgr()
	{
	}

	public static string GetPackagesFolder()
	{
		if (null == m_PkgsFolder) {
			// The path is built once under Application.temporaryCachePath and kept in the static
			// field, so the directory check runs only on the first call.
			m_PkgsFolder = Path.Combine(Application.temporaryCachePath, "pkgs" );
			if (!Directory.Exists( m_PkgsFolder )) {
				Directory.CreateDirectory( m_PkgsFolder );
			}
		}
		return m_PkgsFolder;
	}

	protected static void HandleOnTargetAcquired(bool bWasReacquired, int targetID, string tid)
	{
		// Each helper checks for subscribers, because raising an event that has none would throw a
		// NullReferenceException.
		if (null != m_OnTargetAcquired) {
			m_OnTargetAcquired( bWasReacquired, targetID, tid );
		}
	}

	protected static void HandleOnTargetLost(int targetID)
	{
		if (null != m_OnTargetLost) {
			m_OnTargetLost( targetID );
		}
	}
	
	protected static void HandleOnTargetInvalidated(int targetID)
	{
		if (null != m_OnTargetInvalidated) {
			m_OnTargetInvalidated( targetID );
		}
	}
	
	protected static void HandleOnPackageDeactivated(string tid)
	{
		if (null != m_OnPackageDeactivated) {
			m_OnPackageDeactivated( tid );
		}
	}

	public abstract QCARInt.ITrackable		GetActiveTarget();
}

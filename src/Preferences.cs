using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using UnityEngine;

/// <summary>
/// The settings shipped as Resources/galdarixData.xml (one element per AppConfig field, plus tid and
/// performIrScanning), read on first use. The active package tid is kept in PlayerPrefs and read from
/// there first, so the last active package is the next start package.
/// </summary>
public class Preferences : AppConfig
{
	public delegate void SessionCountIncremented();
	public static event SessionCountIncremented OnSessionCountIncremented;

	private const string kTidKey = "tid";
	private static Preferences m_Instance;
	private static SessionListener m_Listener;

	public bool performIrScanning = false;
	public bool AcquiredServerConfig = false;

	private string m_tid = string.Empty;
	public string tid
	{
		get { return m_tid; }
		set
		{
			m_tid = value;
			PlayerPrefs.SetString(kTidKey, value);
			PlayerPrefs.Save();
		}
	}

	public static Preferences Instance
	{
		get
		{
			if (null == m_Instance)
				m_Instance = Load();
			// A new session starts when the app resumes; the listener is made again if the scene lost it.
			if (null == m_Listener)
				m_Listener = new GameObject("Preferences").AddComponent<SessionListener>();
			return m_Instance;
		}
	}

	private static Preferences Load()
	{
		Preferences prefs = new Preferences();
		TextAsset settings = Resources.Load("galdarixData") as TextAsset;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(settings.text);
		foreach (XmlNode node in doc.DocumentElement.ChildNodes)
		{
			FieldInfo field = typeof(Preferences).GetField(node.Name);
			if (null != field)
				field.SetValue(prefs, Convert.ChangeType(node.InnerText, field.FieldType, CultureInfo.InvariantCulture));
		}
		XmlElement startTid = doc.DocumentElement["tid"];
		prefs.m_tid = PlayerPrefs.GetString(kTidKey, null == startTid ? string.Empty : startTid.InnerText);
		prefs.AcquiredServerConfig = true;
		MyLog.Log("Preferences loaded, start package: " + prefs.m_tid);
		return prefs;
	}

	public bool AssertInternetConnectivity()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
			return true;
		GaldarixUtils.Alert(connectionError, null, null);
		return false;
	}

	private string Credentials()
	{
		return "?user=" + apiUser + "&key=" + apiKey;
	}

	// kind: target_json, target_zip or page_json; callers may append more query parameters.
	public string GetRequestURL(string kind, string packageName)
	{
		return fileServerUrl + kind + Credentials() + "&tid=" + packageName;
	}

	public string GetFileRequestURL(IRFileDesc desc)
	{
		return fileServerUrl + "file" + Credentials() + "&tid=" + desc.tid + "&file_id=" + desc.file_id;
	}

	public string GetIRRequestURL(string pid)
	{
		return fileServerUrl + "ir" + Credentials() + (null == pid ? string.Empty : "&pid=" + pid);
	}

	private class SessionListener : MonoBehaviour
	{
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		void OnApplicationPause(bool bPausing)
		{
			if (!bPausing && null != OnSessionCountIncremented)
				OnSessionCountIncremented();
		}
	}
}

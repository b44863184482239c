using System.Collections.Generic;
using System.Text;

/// <summary>
/// Records the app's analytics events, with their properties, in the app log. No service is contacted.
/// </summary>
public class GaldarixAnalytics
{
	private static GaldarixAnalytics m_Instance;
	public static GaldarixAnalytics Instance
	{
		get
		{
			if (null == m_Instance)
				m_Instance = new GaldarixAnalytics();
			return m_Instance;
		}
	}

	public void LogEvent(string eventName, bool bSendNow)
	{
		LogEvent(eventName, null, bSendNow);
	}

	public void LogEvent(string eventName, Dictionary<string, string> properties, bool bSendNow)
	{
		StringBuilder sb = new StringBuilder("Analytics: " + eventName);
		if (null != properties)
		{
			foreach (KeyValuePair<string, string> kv in properties)
				sb.Append(" " + kv.Key + "=" + kv.Value);
		}
		MyLog.Log(sb.ToString());
	}
}

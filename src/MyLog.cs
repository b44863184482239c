using UnityEngine;

/// <summary>
/// The app log: every line goes to myLog, which the log panel shows while m_IsVisible, and to the console.
/// </summary>
public static class MyLog
{
	public static string myLog = string.Empty;
	public static bool m_Dirty = false;
	public static bool m_IsVisible = false;

	public static void Init()
	{
		m_IsVisible = Preferences.Instance.outputMyLog;
	}

	public static void Log(string line)
	{
		myLog += line + "\n";
		m_Dirty = true;
		Debug.Log(line);
	}
}

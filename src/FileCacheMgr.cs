using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Result of FileCacheMgr.GetCachedFilePath: either the local path or an error.
/// </summary>
public class CachedFileRequest
{
	public string m_Error;
	public string m_CachePath;

	public void Reset()
	{
		m_Error = null;
		m_CachePath = null;
	}
}

/// <summary>
/// The file cache. Each cached file gets a virtual UTC time (epoch seconds, the server's time of the
/// content) together with the file's write time when it was stamped; the virtual time moves with any
/// later change of the file's write time. The table lives in the packages folder and is read back on
/// first use.
/// </summary>
public static class FileCacheMgr
{
	private const string kTableName = "filecache.txt";
	// full path -> { virtual time, write time in seconds when stamped }
	private static Dictionary<string, long[]> m_Table = null;
	private static WWW m_WWW = null;

	private static Dictionary<string, long[]> GetTable()
	{
		if (null == m_Table)
		{
			m_Table = new Dictionary<string, long[]>();
			string tablePath = Path.Combine(TargetMgr.GetPackagesFolder(), kTableName);
			if (File.Exists(tablePath))
			{
				foreach (string line in File.ReadAllLines(tablePath))
				{
					string[] parts = line.Split(new char[] { '\t' }, 3);
					if (parts.Length == 3)
						m_Table[parts[2]] = new long[] { long.Parse(parts[0]), long.Parse(parts[1]) };
				}
			}
		}
		return m_Table;
	}

	private static long Seconds(DateTime utc)
	{
		return utc.Ticks / TimeSpan.TicksPerSecond;
	}

	public static void SetUtcDateTime(string path, ulong utime, bool flush)
	{
		SetUtcDateTime(path, utime, File.GetLastWriteTimeUtc(path), flush);
	}

	public static void SetUtcDateTime(string path, ulong utime, DateTime lastWriteUtc, bool flush)
	{
		GetTable()[Path.GetFullPath(path)] = new long[] { (long)utime, Seconds(lastWriteUtc) };
		if (flush)
			Flush();
	}

	public static ulong GetVirtDateTime(string path)
	{
		return GetVirtDateTime(new FileInfo(path));
	}

	// 0 when there is no record or no file.
	public static ulong GetVirtDateTime(FileInfo fi)
	{
		long[] rec;
		if (!fi.Exists || !GetTable().TryGetValue(fi.FullName, out rec))
			return 0;
		return (ulong)(rec[0] + Seconds(fi.LastWriteTimeUtc) - rec[1]);
	}

	public static void DeleteFile(string path, bool flush)
	{
		GetTable().Remove(Path.GetFullPath(path));
		if (flush)
			Flush();
	}

	public static void Flush()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, long[]> kv in GetTable())
			lines.Add(kv.Value[0] + "\t" + kv.Value[1] + "\t" + kv.Key);
		File.WriteAllLines(Path.Combine(TargetMgr.GetPackagesFolder(), kTableName), lines.ToArray());
	}

	public static bool DownloadInProgress()
	{
		return null != m_WWW && !m_WWW.isDone;
	}

	/// <summary>
	/// Uses the cached file when its virtual time is within 3 s of desc.m_FileUTime (the slack
	/// ARExperienceMgr allows), else downloads it to desc.GetCachePath() and stamps it.
	/// </summary>
	public static IEnumerator GetCachedFilePath(CachedFileRequest request, IRFileDesc desc, string busyMessage)
	{
		string cachePath = desc.GetCachePath();
		if (File.Exists(cachePath) && Math.Abs((long)(GetVirtDateTime(cachePath) - desc.m_FileUTime)) < 4)
		{
			request.m_CachePath = cachePath;
			yield break;
		}

		bool bBusy = !string.IsNullOrEmpty(busyMessage);
		if (bBusy)
			GaldarixUtils.SetBusyIndicator(true, busyMessage);
		MyLog.Log("FileCacheMgr: downloading " + desc.tid + ":" + desc.file_id);
		WWW www = new WWW(Preferences.Instance.GetFileRequestURL(desc));
		m_WWW = www;
		yield return www;
		m_WWW = null;
		if (bBusy)
			GaldarixUtils.SetBusyIndicator(false, string.Empty);

		if (!string.IsNullOrEmpty(www.error))
		{
			request.m_Error = Preferences.Instance.downloadError + www.error;
			yield break;
		}
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
			File.WriteAllBytes(cachePath, www.bytes);
			SetUtcDateTime(cachePath, desc.m_FileUTime, true);
			request.m_CachePath = cachePath;
		}
		catch (Exception e)
		{
			request.m_Error = Preferences.Instance.downloadError + e.Message;
		}
	}
}

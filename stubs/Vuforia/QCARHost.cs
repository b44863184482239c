// Stands in for the phone's side of the tracker: what the camera sees, its frame, the cloud database and the device settings.
using System.Collections.Generic;

public static class QCARHost
{
	public static string SeenTarget;
	public static Image CameraImage;
	public static float VideoLength = 10f;
	public static bool TorchOn;
	public static CameraDevice.FocusMode FocusMode;
	internal static readonly Dictionary<string, TargetFinder.TargetSearchResult> Cloud = new Dictionary<string, TargetFinder.TargetSearchResult>();

	public static void See(string targetName)
	{
		SeenTarget = targetName;
		TrackerManager.Instance.GetStateManager().GetActiveTrackableBehaviours();
	}

	public static void Lose()
	{
		SeenTarget = null;
	}

	public static void AddCloudTarget(string name, string metadata, float size)
	{
		string id = System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(name))).ToLowerInvariant();
		Cloud[name] = new TargetFinder.TargetSearchResult { TargetName = name, UniqueTargetId = id, MetaData = metadata, TargetSize = size };
	}

	public static void Reset()
	{
		SeenTarget = null;
		CameraImage = null;
		VideoLength = 10f;
		TorchOn = false;
		FocusMode = CameraDevice.FocusMode.FOCUS_MODE_NORMAL;
		Cloud.Clear();
		TrackerManager.Instance.Clear();
	}
}

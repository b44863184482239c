// Stands in for the tracker's camera device and its camera image; the host supplies the frame (QCARHost.CameraImage).
public class CameraDevice
{
	public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO }

	public static CameraDevice Instance { get; } = new CameraDevice();

	public bool SetFocusMode(FocusMode mode)
	{
		QCARHost.FocusMode = mode;
		return true;
	}

	public bool SetFlashTorchMode(bool on)
	{
		UnityEngine.Debug.Log("[torch] " + (on ? "on" : "off"));
		QCARHost.TorchOn = on;
		return true;
	}

	/// <summary>
	/// Ignores both arguments, unlike Vuforia, which switches that frame format.
	/// </summary>
	public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
	{
		return true;
	}

	public Image GetCameraImage(Image.PIXEL_FORMAT format)
	{
		return QCARHost.CameraImage;
	}
}

public class Image
{
	public enum PIXEL_FORMAT { GRAYSCALE }

	public int Width { get; private set; }
	public int Height { get; private set; }
	public byte[] Pixels { get; private set; }

	public Image(int width, int height, byte[] pixels)
	{
		Width = width;
		Height = height;
		Pixels = pixels;
	}
}

// Stands in for the Android display metrics plugin: the screen density, a setting of the device.
public static class DisplayMetricsAndroid
{
	public static int DensityDPI { get; set; } = 240;
}

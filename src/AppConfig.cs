using UnityEngine;

/// <summary>
/// Chroma key defaults; each min/max pair spans 0 to 1 by default.
/// </summary>
public class DefaultVideoSettings {
    // chroma key
    public string chromaKey = string.Empty;
    public float chromaThreshold = .2f;
    public float chromaShadeDarknessMin = 0f, chromaShadeDarknessMax = 1;
    public float chromaSaturationMin = 0f, chromaSaturationMax = 1;
    public float chromaLightnessMin = 0f, chromaLightnessMax = 1;
}

/// <summary>
/// Neutral defaults: no rotation and a scale of 1 on every axis.
/// </summary>
public class DefaultSparkSettings {
    public float sparkRotation = 0f;
    public float sparkScaleX = 1f;
    public float sparkScaleY = 1f;
    public float sparkScaleZ = 1f;
}

public class Alert {
	public string title = string.Empty;
	public string message = string.Empty;
}

/// <summary>
/// Fields without initializers, such as the alerts, download messages and the settings objects,
/// stay null until set.
/// </summary>
public class AppConfig {
    public string currentReleaseVersion = string.Empty; // anything over this number is optional update or force update

    public DefaultVideoSettings defaultVideoSettings; // default properties of the video shader that we can revert background videos to
    public DefaultSparkSettings defaultSparkSettings;

    // api key - for now assume we only have one of these
    public string apiKey = string.Empty;
    public string apiUser = string.Empty;
    public string apiVersionNumber = string.Empty;

    // vuforia keys
    public string vwsAccessKey = string.Empty;
    public string vwsSecretKey = string.Empty;

    // servers
    public string fileServerUrl = string.Empty;
    public string targetMetaDataUrl = string.Empty;

    public string mixPanelToken = string.Empty;

    // ui
    public string featurePointColor = string.Empty;
    public string scanlineColor= string.Empty;
	
	// Alerts
	public string connectionError;
    public string updateAppAlert;
    public string lowProcessorAlert;
	
	// Store
	public string offersUrl = string.Empty;
	
	// Analytics
	public string galdarixAnalyticsUrl = string.Empty;
	
	// Debug
	public bool verboseLogging = false;
	/// <summary>
	/// Separate from verboseLogging.
	/// </summary>
	public bool outputMyLog = false;
	public bool useConstructedPath = false;
	
	// File Downloading
	public string downloadError;
	public string downloadInProgressError;
	public string notAssetBundleError;
	public string packageNotFoundError;
	public string packageCannotLoad;
	public string serverInvalidResponse;
	public string serverReportedError;
	public string packageDecompressError;
	public string serverReportedPackageError;
}

// Stands in for the Android plugin's dialogs, web view and gallery: it keeps what is shown, and the host presses the alert button or closes the web view.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public static string AlertTitle, AlertMessage, AlertButton, ProgressMessage, WebViewUrl;
	public static readonly List<string> SavedImages = new List<string>();

	public static void showProgressDialog(string title, string message)
	{
		Debug.Log("[progress] " + title + ": " + message);
		ProgressMessage = message;
	}

	public static void hideProgressDialog()
	{
		ProgressMessage = null;
	}

	public static void showWebView(string title, string url)
	{
		Debug.Log("[web view] " + url);
		WebViewUrl = url;
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		// Shows no dialog: the alert is only logged and kept until the host calls
		// PressAlertButton, whereas on a device the user's tap on the native dialog raises the
		// event.
		Debug.Log("[alert] " + title + ": " + message + " [" + positiveButton + "]");
		AlertTitle = title;
		AlertMessage = message;
		AlertButton = positiveButton;
	}

	public static void saveImageToGallery(string pathToPhoto, string title)
	{
		Debug.Log("[gallery] " + title + ": " + pathToPhoto);
		SavedImages.Add(pathToPhoto);
	}

	public static void PressAlertButton()
	{
		string button = AlertButton;
		if (button == null)
			return;
		AlertTitle = AlertMessage = AlertButton = null;
		EtceteraAndroidManager.Raise(button);
	}

	public static void CloseWebView()
	{
		if (WebViewUrl == null)
			return;
		WebViewUrl = null;
		EtceteraAndroidManager.Raise(null);
	}

	public static void Reset()
	{
		AlertTitle = AlertMessage = AlertButton = ProgressMessage = WebViewUrl = null;
		SavedImages.Clear();
		DisplayMetricsAndroid.DensityDPI = 240;
		EtceteraAndroidManager.Clear();
	}
}

public static class EtceteraAndroidManager
{
	public static event Action webViewCancelledEvent;
	public static event Action<string> alertButtonClickedEvent;

	// A button text raises the alert event; null raises the web view's.
	internal static void Raise(string button)
	{
		if (button == null)
		{
			if (webViewCancelledEvent != null)
				webViewCancelledEvent();
		}
		else if (alertButtonClickedEvent != null)
			alertButtonClickedEvent(button);
	}

	internal static void Clear()
	{
		webViewCancelledEvent = null;
		alertButtonClickedEvent = null;
	}
}

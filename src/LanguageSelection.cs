using UnityEngine;

/// <summary>
/// Language selection screen can be used to let the user select the preferred language.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();
		// The list is filled and its selection set before the event receiver is wired.
		UpdateList();
		mList.eventReceiver = gameObject;
		mList.functionName = "OnLanguageSelection";
	}

	/// <summary>
	/// Rebuild the list of available languages.
	/// </summary>

	void UpdateList ()
	{
		// Without a Localization instance or a languages array, the list is left as it is.
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset asset = Localization.instance.languages[i];
				// Null entries are skipped; the items are asset names, and the same strings are
				// assigned back to currentLanguage.
				if (asset != null) mList.items.Add( asset.name );
			}
			mList.selection = Localization.instance.currentLanguage;
		}
	}

	/// <summary>
	/// Language selection triggers this event.
	/// </summary>

	void OnLanguageSelection (string language)
	{
		if (Localization.instance != null) Localization.instance.currentLanguage = language;
	}
}

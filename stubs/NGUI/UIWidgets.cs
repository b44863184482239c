// Replaces NGUI's widgets, panel, font, slider, popup list and localization: they keep the state the scripts set and read.
using System.Collections.Generic;
using UnityEngine;

// A widget's pixel size is its transform's localScale (NGUI 2.x); pivotOffset is its centre's offset from the pivot in sizes.
public abstract class UIWidget : MonoBehaviour
{
	public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	public Vector2 pivotOffset { get; set; }
}

public class UILabel : UIWidget
{
	public string text { get; set; }
	public int lineWidth { get; set; }
}

public class UISprite : UIWidget { }

public class UITexture : UIWidget
{
	public Material material { get; set; }
}

public class UIFont : MonoBehaviour
{
	public UIFont replacement { get; set; }
}

public class UIDrawCall
{
	public enum Clipping { None = 0, SoftClip = 3 }
}

public class UIPanel : MonoBehaviour
{
	public UIDrawCall.Clipping clipping { get; set; }
	// x, y: the clip centre; z, w: its width and height.
	public Vector4 clipRange { get; set; }
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
}

public class UIStretch : MonoBehaviour { }

public class UISlider : MonoBehaviour
{
	public Vector2 fullSize;
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	string mSelection;

	// Choosing another item sends functionName(item) to eventReceiver.
	public string selection
	{
		get { return mSelection; }
		set
		{
			if (mSelection == value) return;
			mSelection = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class Localization : MonoBehaviour
{
	static Localization mInstance;
	public static Localization instance { get { return mInstance; } }

	public TextAsset[] languages;
	public string currentLanguage { get; set; }

	void Awake () { if (mInstance == null) mInstance = this; }
	void OnDestroy () { if (mInstance == this) mInstance = null; }
}

/// <summary>
/// Plain data types that describe a trackable image and what it shows. A trackable_image carries
/// identity, size, update and error fields plus an array of page_element entries. Each page_element
/// holds the spark placement, video region and transform, playback flags and chroma-key settings,
/// and one page_element_content. That content carries marker file descriptors, the AR transform,
/// model names and video-ended behaviour. The only logic is page_element_content.setModel and
/// page_element.ToString.
/// </summary>
public class json_file_data {
	public string tid;
	public string file_id;
}

public class json_file_desc {
	public string tid;
	public string file_id;
	public ulong utime;
	public ulong size;
}

public class VideoEndedControls {
	public bool isExitButtonVisible;
	public bool isReplayButtonVisible;
	public string webLinkUrl;

}

public class page_element_content {
	public string type;
	public string video_url;
	public string url;

	public bool is_ar_video;
	public bool loop;

	// IR/RGB marker
	public json_file_desc start_image;
	public json_file_data ir_file_data;
	public ulong ir_file_utime;
	public ulong ir_file_size;
	public json_file_data ir_file_data_android;
	public ulong ir_file_utime_android;
	public ulong ir_file_size_android;

	// AR content
	public int version = -1;

	public bool uses_ar_video;

	public float a_rotation;
	public float b_rotation;
	public float c_rotation;
	
	public float x_position;
	public float y_position;
	public float z_position;
	
	/// <summary>
	/// Scales start at 1 rather than 0, so when no value is assigned the content keeps its unit
	/// size.
	/// </summary>
	public float x_scale = 1.0f;
	public float y_scale = 1.0f;
	public float z_scale = 1.0f;

	/// <summary>
	/// Model names start empty, not null, so setModel and other string checks see a defined value.
	/// </summary>
	public string model = string.Empty;
	public string model_ios = string.Empty;
	public string model_android = string.Empty;
	public string model_webview = string.Empty;

    //Video Ended behavior
	public string onVideoEnded;
	public string onVideoEndedUrl;

	public VideoEndedControls videoEndedControls;

    /// <summary>
    /// Copies model_android into model only when it is non-empty; otherwise model keeps its value,
    /// so model "a" with model_android "" stays "a". The iOS and webview names are not read here.
    /// </summary>
    public void setModel()
    {
        if (!string.IsNullOrEmpty(this.model_android)) this.model = this.model_android;
    }
}

public class page_element {
	public string name;

	//Spark Info
	public float spark_x_p;
	public float spark_y_p;
	public float sparkRotation;
	/// <summary>
	/// Spark scales default to 1, like the content scales.
	/// </summary>
	public float sparkScaleX = 1.0f;
	public float sparkScaleY = 1.0f;
	public float sparkScaleZ = 1.0f;

	//Video Info
	public float region_y_p;
	public float region_x_p;
	public float region_width_p;
	public float region_height_p;

	public float videoRotation;

	public float rotation_y;
	public float rotation_x;
	public float rotation_z;

	public float position_x;
	public float position_y;
	public float position_z;

	public float scale_x;
	public float scale_y;
	public float scale_z;

	public float videoBorderThickness;
	public string videoBorderColor;
	public bool auto_start;
	public float secondsToFadeIn;
	public float secondsToFadeOut;
	public bool isVideoPausedOnStart;
	public bool isExitButtonVisible;
	public bool isPlayButtonVisible;
    public bool isTapToPauseEnabled;

	//Chroma key video Info
	public string chromaKey = string.Empty;
	/// <summary>
	/// Chroma defaults are a threshold of 0.2, saturation and lightness of 0.5 through 1, and shade
	/// darkness of 0 through 1, since the minimum keeps the float default.
	/// </summary>
	public float chromaThreshold = 0.2f;
	public float chromaShadeDarknessMin;
	public float chromaShadeDarknessMax = 1.0f;
	public float chromaSaturationMin = 0.5f;
	public float chromaSaturationMax = 1.0f;
	public float chromaLightnessMin = 0.5f;
	public float chromaLightnessMax = 1.0f;
	public string keyFrameColor;

	public page_element_content content;

	/// <summary>
	/// Builds a multi-line text of name, spark and region percentages, rotation, position, scale,
	/// border, fade durations and key frame color. Chroma ranges, flags and content are left out,
	/// and a null string field prints as empty.
	/// </summary>
	public override string ToString ()
	{
		return "Json Info:\n\n" +
				"Name:  " + name + "\n" +
				"Spark X Percentage:  " + spark_x_p + "\n" +
				"Spark Y Percentage:  " + spark_y_p + "\n" +
				"Region Y Percentage:  " + region_y_p + "\n" +
				"Region X Percentage:  " + region_x_p + "\n" +
				"Region Width Percentage:  " + region_width_p + "\n" +
				"Region Height Percentage:  " + region_height_p + "\n" +
				"Rotation X:  " + rotation_x + "\n" +
				"Rotation Y:  " + rotation_y + "\n" +
				"Rotation Z:  " + rotation_z + "\n" +
				"Position X:  " + position_x + "\n" +
				"Position Y:  " + position_y + "\n" +
				"Position Z:  " + position_z + "\n" +
				"Scale X:  " + scale_x + "\n" +
				"Scale Y:  " + scale_y + "\n" +
				"Scale Z:  " + scale_z + "\n" +
				"Video Border Thickness:  " + videoBorderThickness + "\n" +
				"Video Border Color:  " + videoBorderColor + "\n" +
				"FadeIn Duration:  " + secondsToFadeIn + "\n" +
				"FadeOut Duration:  " + secondsToFadeOut + "\n" +
				"Key Frame Color:  " + keyFrameColor;
	}
}

public class trackable_image {
	public string tid;
	public string name;
	public string title;
	public string image_file_name;
	
	public string pid;
	public long updated;

	public float scale_fixup;
	public int size_x;
	public int size_y;

	public page_element[] json_data;

	// FOR getting Errors
	public int error;
	public string errormsg; 
	public string errorref;

	public string metadataUrl;
}

/// <summary>
/// Fades the alpha of this object's NGUI widgets from 0 up to 1 over duration, then removes
/// itself. MainMenu adds it to what it shows.
/// </summary>
public class FadeOut : FadeIn
{
	protected override float TargetAlpha
	{
		get { return 1f; }
	}
}

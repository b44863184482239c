/*
 * Scales the object evenly on all axes with a two-finger pinch, clamped between ScaleMin and
 * ScaleMax by the x component. A double tap restores the scale it had at Start. With SnapBack set,
 * the Start scale also returns whenever no finger is down.
 */
using UnityEngine;

public class PinchScale : MonoBehaviour {

    /// <summary>
    /// The pinch change is divided by this, so larger values scale more slowly.
    /// </summary>
    public float zoomModifier;
    public float ScaleMin; //the lower bound of scale
    public float ScaleMax; //the upper bound of scale
    public bool SnapBack; //this will snap back to the original size
    Vector3 ObjScale;
    Vector3 OrigScale;
    void Start()
    {
        OrigScale = gameObject.transform.localScale;
    }
    void Update()
    {
        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved)
            {
                // Previous positions are rebuilt from this frame's delta, so only movement within
                // one frame counts.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
                Vector2 prevTouchVector = (touchZeroPrevPos - touchOnePrevPos);
                Vector2 touchVector = (touchZero.position - touchOne.position);
                // Positive when the fingers close, so subtracting it shrinks. Example: distance
                // 110 to 100, zoomModifier 10, deltaTime 0.02 gives (10 / 10) * 0.02 = 0.02 off
                // each axis.
                float deltaMagDif = (prevTouchVector.magnitude - touchVector.magnitude) / zoomModifier * Time.deltaTime;
				ObjScale = new Vector3(deltaMagDif,deltaMagDif,deltaMagDif);
				gameObject.transform.localScale -= ObjScale;
				//clamps the size to stay within a min and max size
                if (gameObject.transform.localScale.x < ScaleMin)
                {
					// Only x is tested, and a clamp sets all three axes to the bound, so an uneven
					// start scale becomes even at a limit.
					gameObject.transform.localScale = new Vector3(ScaleMin,ScaleMin,ScaleMin);
                }
                if (gameObject.transform.localScale.x > ScaleMax)
                {
                    gameObject.transform.localScale = new Vector3(ScaleMax, ScaleMax, ScaleMax);
                }
				Debug.Log("Scale x " + ObjScale.x);
				Debug.Log("GO Scale x " + gameObject.transform.localScale.x);
            }
        }
        if (Input.touchCount == 1)
        {
            Touch touchZero = Input.GetTouch(0);
            // tapCount counts quick taps in a row, so a double tap restores the Start scale.
            if (touchZero.tapCount >= 2)
            {
                gameObject.transform.localScale = OrigScale;
            }
        }
        // With SnapBack, lifting all fingers undoes any pinch on the next frame.
        if (SnapBack == true)
        {
            if (Input.touchCount == 0)
            {
                gameObject.transform.localScale = OrigScale;
            }
        }

    }
	void OnDisable()
	{
	}
}

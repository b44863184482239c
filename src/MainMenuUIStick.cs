/*
 * Every frame, including in edit mode, places this panel inside a target area so it hugs the
 * chosen side or corner with the given padding. The area is the target resolution, with width and
 * height swapped when the MainMenu reports a rotation of 90 or 270. A clipped container panel or a
 * container transform replaces that area. GetContentPosition turns side, area and content size
 * into a local position, which Update either applies or adds to the clip range. MainMenu disables
 * this component during a drag and calls setCurrentPosition on release; that call snaps side to a
 * corner, mirrors the padding and re-enables the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MainMenuUIStick : MonoBehaviour
{
    public Transform container;
    public UIAnchor.Side side;
    public bool forceCenter;
    public bool alterSizeInsteadOfPosition = false;
    public RectOffset padding;
    public Transform ObjectwithUIScript;
    /// <summary>
    /// The MainMenu on ObjectwithUIScript; it supplies the rotation and the widget bounds that size
    /// the content.
    /// </summary>
    private MainMenu uiComponent = null;

    /// <summary>
    /// Content size used when this object has a UIPanel; computed in Start and again after each
    /// setCurrentPosition.
    /// </summary>
    Vector2 panelSize;

    public Vector2 targetResolution;
    public float adjustScaleWidth = 0.0f;
    public float adjustScaleHeight = 0.0f;

    #region General


    void Awake()
    {
        adjustScaleHeight = targetResolution.y / 2048.0f;
        adjustScaleWidth = targetResolution.x / 1536.0f;

        if (ObjectwithUIScript != null)
        {
            uiComponent = ObjectwithUIScript.GetComponent<MainMenu>();
        }
    }

    void computePanelSize()
    {
        if (uiComponent == null)
        {
            // Without a MainMenu, the content is treated as 20 by 20.
            panelSize = new Vector2(20, 20);
        }
        else
        {
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(uiComponent.gameObject.transform);
            // Uses the full size scaled by the local scale, so panelSize is the visible width and
            // height; GetContentPosition halves it.
            panelSize = new Vector2(bounds.size.x * (uiComponent.gameObject.transform).localScale.x, bounds.size.y * (uiComponent.gameObject.transform).localScale.y);
        }
    }

    void Start()
    {
        computePanelSize();
    }

    void Update()
    {
        Rect stickTo;

        float orionRotation = 0;
        if (uiComponent == null)
        {
            orionRotation = 0;
        }
        else
        {
            orionRotation = uiComponent.GetCurrentRotation();
        }
        // Only exactly 90 and 270 swap the axes; any other rotation value uses the unrotated area.
        if (orionRotation == 90 || orionRotation == 270)
        {
            stickTo = new Rect(padding.left, padding.top, targetResolution.y - padding.horizontal + padding.left, targetResolution.x - padding.vertical + padding.top);

        }
        else
        {
            // With a resolution of 800 by 600 and padding left 10, right 10, top 20 and bottom 20,
            // this gives (10, 20, 790, 580).
            stickTo = new Rect(padding.left, padding.top, targetResolution.x - padding.horizontal + padding.left, targetResolution.y - padding.vertical + padding.top);

        }

        Vector2 panelCenter = new Vector2(0.0f, 0.0f);
        if (container != null)
        {
            UIPanel panel = container.GetComponent<UIPanel>();

            if (panel != null)
            {
                // Without clipping the container panel has no usable size, so the position is left
                // untouched this frame.
                if (panel.clipping == UIDrawCall.Clipping.None)
                {
                    Debug.LogWarning("Container UIPanel has no clipping set. MainMenuUIStick is not used.");
                    return;
                }

                stickTo.x = padding.left;
                stickTo.y = padding.top;
                // clipRange z and w hold the clip width and height.
                stickTo.width = panel.clipRange[2] - padding.horizontal;
                stickTo.height = panel.clipRange[3] - padding.vertical;
            }
            else
            {
                UISprite sprite = container.GetComponent<UISprite>();

                if (sprite != null)
                {
                    // The sprite's pivot offset shifts the result in GetContentPosition.
                    panelCenter = sprite.pivotOffset;
                }

                stickTo.x = container.localPosition.x + padding.left;
                // y is an inset measured downward, so the container's upward y is negated.
                stickTo.y = -container.localPosition.y + padding.top;
                // The container's scale is used as its size.
                stickTo.width = container.localScale.x - padding.horizontal;
                stickTo.height = container.localScale.y - padding.vertical;
            }
        }

        UIPanel thisPanel = GetComponent<UIPanel>();
        Vector2 contentPosition;
        if (thisPanel != null)
        {
            Vector2 contentSize;
            Vector4 range = thisPanel.clipRange;
            Vector2 pivotOffset;
            pivotOffset.x = range.x;
            pivotOffset.y = range.y;
            contentSize = new Vector2(panelSize.x, panelSize.y);
            // The clip center in clipRange x and y is passed as the offset, and the content size
            // is the MainMenu widget bounds.
            contentPosition = GetContentPosition(stickTo, contentSize, pivotOffset);
        }
        else
        {
            // Without a UIPanel, this object's own scale stands in for the content size.
            contentPosition = GetContentPosition(stickTo, this.transform.localScale, panelCenter);
        }

        if (!forceCenter)
        {
            // For edge sides only one axis is anchored; the other keeps its current value unless
            // forceCenter is set.
            if (side == UIAnchor.Side.Top || side == UIAnchor.Side.Bottom)
            {
                contentPosition.x = base.transform.localPosition.x;
            }
            if (side == UIAnchor.Side.Left || side == UIAnchor.Side.Right)
            {
                contentPosition.y = base.transform.localPosition.y;
            }
        }
        if (!alterSizeInsteadOfPosition)
        {
            base.transform.localPosition = new Vector3(contentPosition.x, contentPosition.y, base.transform.localPosition.z);
        }
        else
        {
            // Grows the clip width and height by the distance the panel would have moved; this
            // path needs a UIPanel on this object.
            thisPanel.clipRange = new Vector4(thisPanel.clipRange[0], thisPanel.clipRange[1], thisPanel.clipRange[2] + (contentPosition.x - base.transform.localPosition.x), thisPanel.clipRange[3] + (contentPosition.y - base.transform.localPosition.y));
        }
    }
    #endregion General

    public void setCurrentPosition() {

        // Runs only while the component is disabled, as MainMenu leaves it during a drag;
        // otherwise the call is ignored.
        if (base.enabled)
            return;

        bool useleftside = false;
        bool usetop = false;
        float rotation;

        if (uiComponent != null)
        {
            rotation = uiComponent.GetCurrentRotation();
        }
        else
        {
            rotation = 0;
        }

            // Picks the corner from the signs of the world position, as seen after rotation. For
            // rotation 0 with x below 0 and y above 0, both flags become true and side becomes
            // TopLeft. A rotation other than 0, 90, 180 or 270 sets neither flag and gives
            // BottomRight.
            if (base.transform.position.x < 0)
            {
                if (rotation == 0)
                {
                    useleftside = true;
                }
                if (rotation == 90)
                {
                    usetop = true;
                }
                if (rotation == 180)
                {
                    useleftside = false;
                }
                if (rotation == 270)
                {
                    usetop = false;
                }
            }
            if (base.transform.position.x >= 0)
            {
                if (rotation == 0)
                {
                    useleftside = false;
                }
                if (rotation == 90)
                {
                    usetop = false;
                }
                if (rotation == 180)
                {
                    useleftside = true;
                }
                if (rotation == 270)
                {
                    usetop = true;
                }
            }
            if (base.transform.position.y > 0)
            {
                if (rotation == 0)
                {
                    usetop = true;
                }
                if (rotation == 90)
                {
                    useleftside = false;
                }
                if (rotation == 180)
                {
                    usetop = false;
                }
                if (rotation == 270)
                {
                    useleftside = true;
                }
            }
            if (base.transform.position.y <= 0)
            {
                if (rotation == 0)
                {
                    usetop = false;
                }
                if (rotation == 90)
                {
                    useleftside = true;
                }
                if (rotation == 180)
                {
                    usetop = true;
                }
                if (rotation == 270)
                {
                    useleftside = false;
                }
            }
        
        // Copy taken before the padding is cleared, so the switches below can read the old values.
        RectOffset tmppadding = new RectOffset(padding.left, padding.right, padding.top, padding.bottom);

        UIAnchor.Side prevside = side;
        padding.left = 0;
        padding.right = 0;
        padding.bottom = 0;
        padding.top = 0;

        if (useleftside && usetop)
        {
            side = UIAnchor.Side.TopLeft;
        }
        else if (useleftside && !usetop)
        {
            side = UIAnchor.Side.BottomLeft;
        }
        else if (!useleftside && usetop)
        {
            side = UIAnchor.Side.TopRight;
        }
        else if (!useleftside && !usetop)
        {
            side = UIAnchor.Side.BottomRight;
        }

        // Moving between the left and right families swaps left and right padding, so the same
        // inset follows the anchored edge. Example: left 30 and right 5, going from TopLeft to
        // TopRight, become left 5 and right 30.
        switch (prevside)
        {
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.Left:
            case UIAnchor.Side.TopLeft:
                switch (side)
                {
                    case UIAnchor.Side.Top:
                    case UIAnchor.Side.TopRight:
                    case UIAnchor.Side.Right:
                    case UIAnchor.Side.BottomRight:
                        padding.left = (tmppadding.right);
                        padding.right = (tmppadding.left);
                        break;

                    case UIAnchor.Side.BottomLeft:
                    case UIAnchor.Side.Left:
                    case UIAnchor.Side.TopLeft:
                    case UIAnchor.Side.Bottom:
                    case UIAnchor.Side.Center:
                    default:
                        padding.left = (tmppadding.left);
                        padding.right = (tmppadding.right);
                        break;
                }
                break;

            case UIAnchor.Side.TopRight:
            case UIAnchor.Side.Right:
            case UIAnchor.Side.BottomRight:
                switch (side)
                {
                    case UIAnchor.Side.BottomLeft:
                    case UIAnchor.Side.Left:
                    case UIAnchor.Side.TopLeft:
                    case UIAnchor.Side.Bottom:
                    case UIAnchor.Side.Center:
                        padding.left = (tmppadding.right);
                        padding.right = (tmppadding.left);
                        break;

                    case UIAnchor.Side.Top:
                    case UIAnchor.Side.TopRight:
                    case UIAnchor.Side.Right:
                    case UIAnchor.Side.BottomRight:
                    default:
                        padding.left = (tmppadding.left);
                        padding.right = (tmppadding.right);
                        break;
                }
                break;

            case UIAnchor.Side.Top:
            case UIAnchor.Side.Bottom:
            case UIAnchor.Side.Center:
            default:
                padding.left = (tmppadding.left);
                padding.right = (tmppadding.right);
                break;
        }
        // The same mirroring for top and bottom padding when moving between the top and bottom
        // families.
        switch (prevside)
        {
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                switch (side)
                {
                    case UIAnchor.Side.BottomLeft:
                    case UIAnchor.Side.BottomRight:
                    case UIAnchor.Side.Bottom:
                        padding.bottom = (tmppadding.bottom);
                        padding.top = (tmppadding.top);
                        break;

                    case UIAnchor.Side.TopLeft:
                    case UIAnchor.Side.Top:
                    case UIAnchor.Side.TopRight:
                        padding.bottom = (tmppadding.top);
                        padding.top = (tmppadding.bottom);
                        break;

                    case UIAnchor.Side.Left:
                    case UIAnchor.Side.Right:
                    case UIAnchor.Side.Center:
                    default:
                        padding.bottom = (tmppadding.bottom);
                        padding.top = (tmppadding.top);
                        break;
                }
                break;

            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                switch (side)
                {
                    case UIAnchor.Side.BottomLeft:
                    case UIAnchor.Side.BottomRight:
                    case UIAnchor.Side.Bottom:
                        padding.bottom = (tmppadding.top);
                        padding.top = (tmppadding.bottom);
                        break;

                    case UIAnchor.Side.TopLeft:
                    case UIAnchor.Side.Top:
                    case UIAnchor.Side.TopRight:
                        padding.bottom = (tmppadding.bottom);
                        padding.top = (tmppadding.top);
                        break;

                    case UIAnchor.Side.Left:
                    case UIAnchor.Side.Right:
                    case UIAnchor.Side.Center:
                    default:
                        padding.bottom = (tmppadding.bottom);
                        padding.top = (tmppadding.top);
                        break;
                }
                break;

            case UIAnchor.Side.Left:
            case UIAnchor.Side.Right:
            case UIAnchor.Side.Center:
            default:
                padding.bottom = (tmppadding.bottom);
                padding.top = (tmppadding.top);
                break;
        }
        // The content size is refreshed and the component re-enabled, so Update resumes anchoring
        // on the next frame.
        computePanelSize();
        base.enabled = true;
    }

    /// <summary>
    /// Returns the local position of the content's center. With stickTo (10, 20, 790, 580), content
    /// 100 by 50 and no offset, TopLeft gives (-335, 245), since x is 10 - 395 + 50 and y is 290 -
    /// 20 - 25.
    /// </summary>
    Vector2 GetContentPosition(Rect stickTo, Vector2 contentSize, Vector2 panelCenter)
    {
        Vector2 contentPosition = Vector2.zero;

        // Determine X-offset
        switch (side)
        {
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.Left:
            case UIAnchor.Side.TopLeft:
                contentPosition.x = stickTo.x - (stickTo.width / 2) + (contentSize.x / 2) + panelCenter.x;
                break;

            case UIAnchor.Side.Top:
            case UIAnchor.Side.Bottom:
                contentPosition.x = 0 + panelCenter.x;
                break;

            case UIAnchor.Side.TopRight:
            case UIAnchor.Side.Right:
            case UIAnchor.Side.BottomRight:
                // The same numbers for TopRight give x = (10 + 790) / 2 - 50 = 350.
                float x = (stickTo.x + stickTo.width) / 2;
                contentPosition.x = (x) - (contentSize.x / 2) - panelCenter.x;
                break;

            case UIAnchor.Side.Center:
                contentPosition.x = 0 + panelCenter.x;
                break;
        }

        // Determine y-offset
        float y;
        switch (side)
        {
            case UIAnchor.Side.TopLeft:
            case UIAnchor.Side.Top:
            case UIAnchor.Side.TopRight:
                // stickTo.y is an inset from the top, so it is subtracted from half the height.
                y = (stickTo.height / 2) - stickTo.y;
                contentPosition.y = (y) - (contentSize.y / 2) - panelCenter.y;
                break;

            case UIAnchor.Side.Left:
            case UIAnchor.Side.Right:
                y = -(stickTo.y + stickTo.height) / 2;
                contentPosition.y = (y) + (contentSize.y / 2) - panelCenter.y;
                break;

            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                // The same numbers for a bottom side give y = -(20 + 580) / 2 + 25 = -275.
                y = -(stickTo.y + stickTo.height) / 2;
                contentPosition.y = (y) + (contentSize.y / 2) - panelCenter.y;
                break;

            case UIAnchor.Side.Center:
                // Center ignores the area and uses only the offset.
                contentPosition.y = 0 - panelCenter.y;
                break;
        }
        return contentPosition;
    }
}

/*
 * Drives a pop-out menu: clicking this object opens or closes a list of button objects, each
 * animated by tweeners that SetupTweens configures by button index and animation style. Opening
 * activates and fades the buttons and sets MenuIsOpen at once. Closing fades them, and the label
 * and analytics update only when the last button's TweenPosition calls MenuAnimationFinished.
 * Dragging hands control to the MainMenuUIStick on panelObject; on release it re-anchors the panel
 * to a screen corner, and that corner picks the slide direction. SetupTweens does nothing while
 * the menu is open, and ToogleBusyState blocks toggling and button input.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Normal spins busySprite every frame and allows busy toggling; Debug skips both and reverses
    /// the closing fade stagger.
    /// </summary>
    public enum MenuType
    {
        Normal,
        Debug,
    }

    /// <summary>
    /// Selects the tween setup. Original tilts each button. Slip and SlipDown spin the buttons
    /// about z and stagger their durations by index, and SlipDown mirrors the vertical offsets so
    /// the buttons stack downward.
    /// </summary>
    public enum EMenuAnimationType
    {
        EMenuAnimation_Original = 0,
        EMenuAnimation_Slip,
        EMenuAnimation_SlipDown,
    }

    /// <summary>
    /// The label shows this text at start and after the menu finishes closing; the open state
    /// shows InactiveMenuText.
    /// </summary>
    private const string ActiveMenuText = "galdarix";
    private const string InactiveMenuText = "back";

    /// <summary>
    /// While true, SetupTweens records each button's current world position as its tween start
    /// point.
    /// </summary>
    private bool FirstPass = true;

    public MenuType type = MenuType.Normal;

    public UILabel label;
    public List<GameObject> buttons;

    public GameObject busySprite;
    public float busyRotationSpeed;

    public bool isBusy = false;

    private GameObject MenuClosed;
    private GameObject MenuOpen;
    /// <summary>
    /// Tween start positions, indexed like buttons; sized in Awake before the hide methods remove
    /// entries, so it stays at least as long as the list unless buttons are added later.
    /// </summary>
    private Vector3[] buttonstarts;

    public float rotation = 10f;

    public float animationDuration;
    public float offsetX = 0f;
    public float offsetY;
    public float stepy;
    public float stepx = 0;
    public bool AllowPortrait = true;
    public bool AllowPortraitUpsideDown = true;
    public bool AllowLandScapeRight = true;
    public bool AllowLandscapeLeft = true;
    public float ScreenRotation;

    public List<GameObject> ParentObjectsToRotate;
    /// <summary>
    /// Euler angles each rotated object had in Awake; SetRotation adds ScreenRotation to their z,
    /// so rotations are absolute rather than cumulative.
    /// </summary>
    private StartPosRot[] ParentObjectStarts;
    private StartPosRot[] WidgetStarts;

    /// <summary>
    /// Set in ActivateTweens as soon as a toggle starts, so it already holds the target state while
    /// the tweens play.
    /// </summary>
    private bool MenuIsOpen;

    public EMenuAnimationType MenuAnimationType = EMenuAnimationType.EMenuAnimation_Original;


    private bool isDragging = false;
    /// <summary>
    /// Set when a drag begins while the menu is open; Update consumes it by broadcasting OnClick,
    /// which closes the menu.
    /// </summary>
    private bool closeOnUpdate = false;
    /// <summary>
    /// Set by the hide methods so that SetupTweens runs again in the next Update after the buttons
    /// list shrinks.
    /// </summary>
    private bool resetTweens = false;


    /// <summary>
    /// Only loadedrot is filled in, for ParentObjectStarts.
    /// </summary>
    private struct StartPosRot
    {
        public Vector3 loadedpos;
        public bool yfromtop;
        public bool xfromleft;
        public Vector3 loadedrot;
        public Vector2 loadedsize;
    }

    public GameObject panelObject = null;
    private MainMenuUIStick uiStickComponent = null;
    public bool m_hideButtonTorch = true;
    
    public bool m_hideButtonOffers = false;
    public bool m_hideButtonInstructions = false;
    public bool m_hideButtonAbout = false;

    public Collider torchCollider = null;
    public Collider offersCollider = null;
    public Collider instructionsCollider = null;
    public Collider aboutCollider = null;

    public UISprite torchSlicedSprite = null;
    public UISprite offersSlicedSprite = null;
    public UISprite instructionsSlicedSprite = null;
    public UISprite aboutSlicedSprite = null;

    void Awake()
    {
        buttonstarts = new Vector3[buttons.Count];
        if(panelObject!=null)
        {
            uiStickComponent = panelObject.GetComponent<MainMenuUIStick>();
        }

        ParentObjectStarts = new StartPosRot[ParentObjectsToRotate.Count];



        // This also runs SetupTweens, so the buttons are laid out and deactivated before the first
        // frame.
        SetDuration(animationDuration);

        if (ParentObjectsToRotate.Count > 0)
        {
            for (int x = 0; x < ParentObjectsToRotate.Count; x++)
            {
                GameObject go = ParentObjectsToRotate[x];
                ParentObjectStarts[x].loadedrot = new Vector3(go.transform.eulerAngles.x, go.transform.eulerAngles.y, go.transform.eulerAngles.z);
            }
        }

        //Hack to hide the torch button if flag is set
        if (m_hideButtonTorch)
        {
            HideTorchButton();
        }
        
        if (m_hideButtonOffers)
        {
            HideOffersButton();
        }
        
        if (m_hideButtonAbout)
        {
            HideAboutButton();
        }
        
        if (m_hideButtonInstructions)
        {
            HideInstructionsButton();
        }
        
    }

    /// <summary>
    /// Unlike the other hide methods, this keeps the button in buttons and sets no resetTweens. The
    /// torch button still takes part in the layout; only its collider and sprite are disabled.
    /// </summary>
    public void HideTorchButton()
    {
        this.transform.parent.FindChild("Button4 (button_torch)");

        if (null != torchCollider)
        {
            torchCollider.enabled = false;
        }
        if (null != torchSlicedSprite)
        {
            torchSlicedSprite.enabled = false;
        }
    }
    
    public void HideOffersButton()
    {
        // Looks up the button by exact name among the children of this object's parent.
        GameObject offersButton = this.transform.parent.FindChild("Button2 (button_offers)").gameObject;
        if (null != offersCollider)
        {
            offersCollider.enabled = false;
        }
        if (null != offersSlicedSprite)
        {
            offersSlicedSprite.enabled = false;
        }
        if (offersButton != null)
            buttons.Remove(offersButton);
        
        resetTweens = true;
    }
    
    public void HideInstructionsButton()
    {
        GameObject instructionsButton = this.transform.parent.FindChild("Button3 (button_instructions)").gameObject;
        if (null != instructionsCollider)
        {
            instructionsCollider.enabled = false;
        }
        if (null != instructionsSlicedSprite)
        {
            instructionsSlicedSprite.enabled = false;
        }
        if (instructionsButton != null)
            buttons.Remove(instructionsButton);
        
        resetTweens = true;
    }
    
    public void HideAboutButton()
    {
        GameObject aboutButton = this.transform.parent.FindChild("Button1 (button_about)").gameObject;
        if (null != aboutCollider)
        {
            aboutCollider.enabled = false;
        }
        if (null != aboutSlicedSprite)
        {
            aboutSlicedSprite.enabled = false;
        }
        if (aboutButton != null)
            buttons.Remove(aboutButton);
        
        resetTweens = true;
    }


    void Start()
    {
        if (label != null)
        {
            label.text = ActiveMenuText;
        }

        SetupTweens();
    }

    void OnGUI()
    {
    }

    public EMenuAnimationType NextAnimationType()
    {
        // Enum arithmetic steps to the next value and wraps after SlipDown, so the order is
        // Original, Slip, SlipDown, Original.
        MenuAnimationType = MenuAnimationType + 1;

        if (MenuAnimationType > EMenuAnimationType.EMenuAnimation_SlipDown)
        {
            MenuAnimationType = EMenuAnimationType.EMenuAnimation_Original;
        }

        SetupTweens();

        return MenuAnimationType;
    }

    public void SetDuration(float time)
    {
        animationDuration = time;
        // Durations are copied into the tweeners, so a new time only takes effect through this
        // re-setup.
        SetupTweens();
    }

    public EMenuAnimationType GetAnimationType()
    {
        return MenuAnimationType;
    }

    void Update()
    {
        if(resetTweens)
        {
            resetTweens = false;
            SetupTweens();
        }

        if (type == MenuType.Normal)
        {
            // Spins the busy indicator about z at busyRotationSpeed degrees per second, whether or
            // not it is visible.
            busySprite.transform.eulerAngles += new Vector3(0.0f, 0.0f, busyRotationSpeed * Time.deltaTime);
        }
        //Drag message is fired before press, and we need to know how whether the menu was previously closed or not.
        if (closeOnUpdate && MenuIsOpen)
        {
            // OnClick reaches this object's own handler, so ActivateTweens(false) runs and the
            // menu closes.
            gameObject.BroadcastMessage("OnClick");
            closeOnUpdate = false;
        }

        float orionrot = 0;
        if(orionrot>=0&&orionrot!=ScreenRotation)
        {
            SetRotation(orionrot);
        }
    }

    void OnClick()
    {
        ActivateTweens(!MenuIsOpen);
    }

    void OnDrag(Vector2 delta)
    {
        if (uiStickComponent != null)
        {
            if (!isDragging)
            {
                // Captured only on the first drag event, so later drag frames don't overwrite it.
                closeOnUpdate = MenuIsOpen;
            }
            // Disabling the stick stops it from repositioning the panel each frame during the
            // drag; setCurrentPosition re-enables it.
            uiStickComponent.enabled = false;
            isDragging = true;
        }
    }

    void OnPress(bool status)
    {
        if (!status && isDragging)
        {
            if (uiStickComponent)
            {
                // This only acts because OnDrag disabled the stick. It picks a corner, mirrors the
                // padding and re-enables the stick.
                uiStickComponent.setCurrentPosition();

                // Top corners make the buttons slide downward and bottom corners upward; other
                // sides keep the current type.
                switch (uiStickComponent.side)
                {
                    case UIAnchor.Side.TopLeft:
                    case UIAnchor.Side.Top:
                    case UIAnchor.Side.TopRight:
                        MenuAnimationType = EMenuAnimationType.EMenuAnimation_SlipDown;
                        break;

                    case UIAnchor.Side.BottomLeft:
                    case UIAnchor.Side.BottomRight:
                    case UIAnchor.Side.Bottom:
                        MenuAnimationType = EMenuAnimationType.EMenuAnimation_Slip;
                        break;

                    case UIAnchor.Side.Left:
                    case UIAnchor.Side.Right:
                    case UIAnchor.Side.Center:
                        break;

                    default:
                        break;
                }
            }
            if (!MenuIsOpen)
            {
                // Re-layout happens only while closed, so the new direction applies to the next
                // opening.
                SetupTweens();
            }
            isDragging = false;
        }
    }

    void SetupTweens()
    {
        // Fixed to Portrait, so the Portrait case of the orientation switch below sets the
        // targets.
        ScreenOrientation currentorientation = ScreenOrientation.Portrait;

        float xstart = offsetX;
        float ystart = offsetY;
        float xstep = stepx;
        float ystep = stepy;
        if (MenuIsOpen)
        {
            return;
        }
        // Mirrors the offsets downward. With transform y 0, offsetY 100 and stepy 50, the first
        // three buttons get to.y 100, 150 and 200 normally, and -100, -150 and -200 for SlipDown.
        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_SlipDown)
        {
            ystart = -offsetY;
            ystep = -stepy;
        }
        float currentX = transform.position.x + xstart;
        float currentY = transform.position.y + ystart;
        if (this.buttons.Count > 0)
        {
            for (int i = 0; i < this.buttons.Count; i++)
            {
                GameObject go = buttons[i];
                    
                if (FirstPass)
                {
                    buttonstarts[i] = new Vector3(go.transform.position.x, go.transform.position.y, go.transform.position.z);
                }
                UITweener[] anims = go.GetComponents<UITweener>();
                foreach (var anim in anims)
                {
                    if (anim is TweenRotation)
                    {
                        (anim as TweenRotation).duration = animationDuration;
                        (anim as TweenRotation).method = global::UITweener.Method.EaseInOut;
                        (anim as TweenRotation).style = global::UITweener.Style.Once;
                        // Original tilts alternate buttons: with rotation 10, even indexes start
                        // at (10, 10, 0) and odd ones at (10, -10, 0).
                        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_Original)
                        {
                            (anim as TweenRotation).from.y = rotation * ((i % 2 == 0) ? 1 : -1);
                            (anim as TweenRotation).from.x = rotation;
                            (anim as TweenRotation).from.z = 0;
                        }
                        else
                            if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_Slip)
                        {
                            (anim as TweenRotation).from.y = 0;
                            (anim as TweenRotation).from.x = 0;
                            (anim as TweenRotation).from.z = rotation * 2;
                        }
                        else
                            if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_SlipDown)
                        {
                            (anim as TweenRotation).from.y = 0;
                            (anim as TweenRotation).from.x = 0;
                            (anim as TweenRotation).from.z = -rotation * 2;
                        }
                    }
                    else if (anim is TweenColor)
                    {
                        anim.method = global::UITweener.Method.EaseIn;
                        anim.style = global::UITweener.Style.Once;
                        anim.duration = animationDuration;
                        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_Slip)
                        {
                            // Staggers by index: with animationDuration 1 and 4 buttons, the
                            // durations are 0.25, 0.5, 0.75 and 1.
                            anim.duration = (animationDuration / buttons.Count) * (i + 1);
                        }
                        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_SlipDown)
                        {
                            anim.duration = (animationDuration / buttons.Count) * (i + 1);
                        }
                    }

                    else
                        if (anim is TweenPosition)
                    {
                        anim.duration = animationDuration;
                        anim.method = global::UITweener.Method.EaseOut;
                        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_Slip)
                        {
                            anim.method = global::UITweener.Method.Linear;
                            anim.duration = (animationDuration / buttons.Count) * (i + 1);
                        }
                        if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_SlipDown)
                        {
                            anim.method = global::UITweener.Method.Linear;
                            anim.duration = (animationDuration / buttons.Count) * (i + 1);
                        }
                        anim.style = global::UITweener.Style.Once;
                        (anim as TweenPosition).from.x = buttonstarts[i].x;
                        (anim as TweenPosition).from.y = buttonstarts[i].y;
                        (anim as TweenPosition).from.z = buttonstarts[i].z;

                        switch (currentorientation)
                        {
                            case ScreenOrientation.LandscapeLeft:
                                (anim as TweenPosition).to.x = 0;
                                (anim as TweenPosition).to.y = currentY;
                                (anim as TweenPosition).to.z = buttonstarts[i].z;
                                break;
                            case ScreenOrientation.Portrait:
                                (anim as TweenPosition).to.x = 0;
                                (anim as TweenPosition).to.y = currentY;
                                (anim as TweenPosition).to.z = buttonstarts[i].z;

                                break;
                        }
                        // Advances once per TweenPosition, so each button that has one gets the
                        // next slot in the stack.
                        currentX += xstep;
                        currentY += ystep;
                    }
                    
                    // Always true here, since SetupTweens returned early for an open menu; the
                    // buttons start hidden and ActivateTweens shows them.
                    if (!MenuIsOpen)
                    {
                        go.SetActiveRecursively(false);
                    }
                }
                // Only the last button reports completion, and it must have a TweenPosition
                // component.
                if (i == buttons.Count - 1)
                {
                    TweenPosition tween = buttons[i].GetComponent<TweenPosition>();
                    tween.eventReceiver = gameObject;
                    if (MenuAnimationType == EMenuAnimationType.EMenuAnimation_Original)
                    {
                        // In Original, 1.05 times the shared duration makes this tween end after
                        // every other tween SetupTweens configured, so MenuAnimationFinished fires
                        // once all have settled; 1 s becomes 1.05 s. In the slip styles the last
                        // index already gets the full duration.
                        tween.duration = animationDuration * 1.05f;
                    }
                    tween.callWhenFinished = "MenuAnimationFinished";
                }
            }
        }
    }

    /// <summary>
    /// Called by the last button's TweenPosition when it ends. MenuIsOpen already holds the new
    /// state, so the method logs and labels that state.
    /// </summary>
    public void MenuAnimationFinished()
    {
        if (MenuIsOpen)
        {
            GaldarixAnalytics.Instance.LogEvent("mainmenu_button", new Dictionary<string, string> { { "main", "opened" } }, true);

            if (label != null)
            {
                label.text = InactiveMenuText;
            }
        }
        else
        {
            GaldarixAnalytics.Instance.LogEvent("mainmenu_button", new Dictionary<string, string> { { "main", "closed" } }, true);

            if (label != null)
            {
                label.text = ActiveMenuText;
            }
        }

        // For an open menu this repeats the call ActivateTweens already made; for a closed one it
        // is the only call.
        SetMainMenuButton(MenuIsOpen);
    }

    void ActivateTweens(bool openmenu)
    {
        // While busy, clicks do nothing and MenuIsOpen is left unchanged.
        if (isBusy)
            return;

        if (openmenu)
        {
            for (int a = 0; a < buttons.Count; a++)
            {
                GameObject go = buttons[a];
                go.SetActiveRecursively(true);
                // Adds a fresh component on every opening; FadeOut is what plays when opening
                // here, over 0.4 seconds.
                FadeOut fade = go.AddComponent<FadeOut>();
                fade.duration = 0.4f;
            }

            SetMainMenuButton(openmenu);
        }
        else
        {
            for (int a = 0; a < buttons.Count; a++)
            {
                GameObject go = buttons[a];
                FadeIn fade = go.AddComponent<FadeIn>();
                if (type == MenuType.Debug)
                {
                    // In Debug mode the stagger runs the other way: with 4 buttons 0.4, 0.3, 0.2
                    // and 0.1 seconds.
                    fade.duration = 0.1f * (buttons.Count - a);
                }
                else if (type == MenuType.Normal)
                {
                    // With 4 buttons the durations are 0.1, 0.2, 0.3 and 0.4 seconds, so the first
                    // button finishes first.
                    fade.duration = 0.1f * (a + 1);
                }
            }
        }

        MenuIsOpen = openmenu;
    }

    void SetMainMenuButton(bool menustatus)
    {
        // Does nothing unless both MenuClosed and MenuOpen have been assigned.
        if (MenuClosed == null)
            return;
        if (MenuOpen == null)
            return;
        if (menustatus)
        {
            MenuClosed.SetActiveRecursively(false);
            MenuOpen.SetActiveRecursively(true);
        }
        else
        {
            MenuClosed.SetActiveRecursively(true);
            MenuOpen.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Example: a start z of 10 and a rotation of 90 give z 100; calling again with 0 restores 10.
    /// </summary>
    public void SetRotation(float rotation)
    {
        ScreenRotation = rotation;

        if (ParentObjectsToRotate.Count > 0)
        {
            for (int x = 0; x < ParentObjectsToRotate.Count; x++)
            {
                GameObject go = ParentObjectsToRotate[x];
                go.transform.eulerAngles = new Vector3(ParentObjectStarts[x].loadedrot.x, ParentObjectStarts[x].loadedrot.y, ParentObjectStarts[x].loadedrot.z + ScreenRotation);
            }
        }
    }

    public float GetCurrentRotation()
    {
        return ScreenRotation;
    }

    public void ToogleBusyState(bool busy)
    {
        if (type == MenuType.Debug)
            return;

        if (busy)
        {
            FadeOut fade = busySprite.AddComponent<FadeOut>();
            fade.duration = 0.6f;
        }
        else
        {
            FadeIn fade = busySprite.AddComponent<FadeIn>();
            fade.duration = 0.6f;
        }
        isBusy = busy;

        // This object must carry UIButtonScale, UIButtonOffset and UIButtonSound, or these lines
        // throw.
        GetComponent<UIButtonScale>().enabled = !busy;
        GetComponent<UIButtonOffset>().enabled = !busy;
        GetComponent<UIButtonSound>().enabled = !busy;

        foreach(GameObject go in buttons)
        {
            // Only active buttons are toggled; inactive ones, as in a closed menu, keep their
            // previous enabled state.
            if (go.active)
            {
                go.GetComponentInChildren<UIButtonScale>().enabled = !busy;
                go.GetComponentInChildren<UIButtonOffset>().enabled = !busy;
                go.GetComponentInChildren<UIButtonSound>().enabled = !busy;

                // Disabling SendBtnClickMsg stops its OnClick from forwarding the click.
                go.GetComponentInChildren<SendBtnClickMsg>().enabled = !busy;
            }
        }

        UIButtonTween[] anims = base.GetComponents<UIButtonTween>();
        foreach(UIButtonTween utween in anims)
        {
            utween.enabled = !busy;
        }
    }
}

/*
 * Builds and runs a conversation-style dialog page that is either modal, with a continue button,
 * or non-modal, as a bubble that may close itself on a timer. SetupData creates the node tree from
 * the modal flag, duration, avatar and title, and must run before LayoutPage, which dereferences
 * mDialog, mContainer, mBackground and mBodyLabel. Being added to the stage starts TransitionIn,
 * which slides the container in from an edge. Taps, keys and the timer all go through
 * HandleContinue, which is gated by mPressed and mTransitioningIn. It then starts TransitionOut,
 * which runs the close action and removes the page from the HUD.
 */
using System;
using UnityEngine;
using Tango;
using AndroidBackButtonType = FPageOkDialog.AndroidBackButtonType;

public class FPageConversationDialog : FUIPage
{
    public enum ConversationPlacements
    {
        None,
        Left,
        Center,
        Right,
        Teaching_Left,
        Teaching_Right
    }

    // Data properties
    public AndroidBackButtonType AndroidBackButton { get; set; }

    // Local properties
    protected Vector2 mAvatarSize = Vector2.zero;
    /// <summary>
    /// Only filled for framed avatars; the headmaster avatar is docked directly and leaves this at
    /// zero.
    /// </summary>
    protected Vector2 mAvatarFrameSize = Vector2.zero;
    /// <summary>
    /// Center by default; no edge matches in GetTransitionPosition, so the dialog fades in place
    /// without sliding.
    /// </summary>
    protected InnerDock mPlacement = InnerDock.Center;
    /// <summary>
    /// Offsets handed to the container docking in LayoutPage; SetupData may shift mOffX away from
    /// an iPhone X notch.
    /// </summary>
    protected float mOffX;
    protected float mOffY;
    protected FUICollider mScreenCollider;
    protected FNode mDialog;
    protected FNode mContainer;
    protected FSlicedSprite mBackground;
    protected FSlicedSprite mBackgroundBorder;
    protected FNode mAvatarHolder;
    protected FSprite mAvatar;
    protected FSlicedSprite mAvatarFrame;
    protected FLabel mTitleLabel;
    protected FLabel mBodyLabel;
    protected FUICollider mContinueCollider;
    protected FGameObjectNode mButtonContinueHighlight;
    protected FGameObjectNode mButtonSuckHighlight;
    protected FUIButton mButtonContinue;

    /// <summary>
    /// Replaced wholesale by SetupData and SetCloseAction, so only the last action set runs on
    /// close.
    /// </summary>
    protected event Action mTransitionOutAction;

    /// <summary>
    /// The container's settled screen rect, recorded before the slide-in and in UpdatePlacement;
    /// IsOverlapping uses it so overlap is known while the container is still offscreen. It is
    /// Rect.zero until one of those runs.
    /// </summary>
    private Rect mExtentDest = Rect.zero;
    /// <summary>
    /// A negative value makes a non-modal dialog ignore HandleContinue; zero or more is the
    /// auto-close time in seconds, measured with Time.deltaTime.
    /// </summary>
    protected float mDuration;
    protected float mDurationTimer;

    protected bool mTransitioningIn;
    /// <summary>
    /// One-shot latch: once set, HandleContinue and Flash return early and the duration timer stops
    /// counting.
    /// </summary>
    protected bool mPressed;

    public bool IsDynamicHint;

    // Public methods
    public FPageConversationDialog(string name) : base(name)
    {
        // These are defaults only; SetupData overwrites Modal and the close action.
        Modal = true;
        AndroidBackButton = AndroidBackButtonType.Button0;
        TransitionStyle = TransitionStyles.Top;
        mTransitioningIn = false;
        mTransitionOutAction = null;
        mPressed = false;
        mDurationTimer = 0;
    }

    public InnerDock Placement
    {
        get { return mPlacement; }
    }

    public bool TransitioningIn
    {
        get { return mTransitioningIn; }
    }

    public void SetupData(bool modal, float duration,
        string avatarSprite, string titleText, Color titleColor,
        string bodyText, InnerDock placement, string buttonText,

        float offX, float offY,
        Action continueAction = null)
    {
        bool hasAvatar = !string.IsNullOrEmpty(avatarSprite);
        bool hasTitle = !string.IsNullOrEmpty(titleText);

        Modal = modal;
        mDuration = duration;
        mPlacement = placement;
        mOffX = offX;
        mOffY = offY;

        // On iPhone X, west placements whose x offset is below the corner offset are pushed right
        // by the notch width, and east placements are mirrored. For example, a West offset of 0
        // becomes cIPhoneXNotchSize.x.
        if (FApp.OnIPhoneX())
        {
            if (mPlacement == InnerDock.West ||
                mPlacement == InnerDock.NorthWest ||
                mPlacement == InnerDock.SouthWest)
            {
                if (mOffX < FApp.GetIPhoneXCornerOffset())
                {
                    mOffX = mOffX + FApp.cIPhoneXNotchSize.x;
                }
            }
            if (mPlacement == InnerDock.East ||
                mPlacement == InnerDock.NorthEast ||
                mPlacement == InnerDock.SouthEast)
            {
                if (mOffX > -FApp.GetIPhoneXCornerOffset())
                {
                    mOffX = mOffX - FApp.cIPhoneXNotchSize.x;
                }
            }
        }

        if (Modal)
        {
            // A full-screen collider for modal dialogs; a press on it flashes the continue button
            // instead of closing.
            mScreenCollider = new FUICollider(Name + ".ScreenCollider");
            mScreenCollider.AddSignalPress(HandleScreenCollider);
            mScreenCollider.SetParent(this);
        }
        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);
        mContainer = new FNode(Name + ".Container");
        mContainer.SetParent(mDialog);
        // Modal dialogs and negative-duration bubbles get the rounded frame plus a border; timed
        // non-modal ones get the bubble texture and no border, which is why later code checks
        // mBackgroundBorder for null.
        if (Modal || duration < 0)
        {
            mBackground = new FSlicedSprite(Name + ".Background", "FrameRoundedCorners2.png");
            mBackgroundBorder = new FSlicedSprite(Name + ".BackgroundBorder", "OpenPackBorder2.png");
        }
        else
        {
            mBackground = new FSlicedSprite(Name + ".Background", "TextBubble01.png");
        }
        mBackground.SetParent(mContainer);
        mBackground.SetShouldSortByZ(true);
        if (mBackgroundBorder != null)
        {
            mBackgroundBorder.SetParent(mContainer);
            mBackgroundBorder.SetShouldSortByZ(true);
        }
        // A non-modal dialog with a negative duration gets no tap collider, so it can only be
        // closed from outside through TransitionOut.
        if (Modal || duration >= 0)
        {
            mContinueCollider = new FUICollider(Name + ".ContinueCollider", false);
            mContinueCollider.SetParent(mContainer);
            mContinueCollider.AddSignalRelease(HandleContinueColliderRelease);
        }
        if (hasTitle)
        {
            if (Modal)
            {
                mTitleLabel = new FLabel(Name + ".Title", "DefaultStyleLight", titleText, 36, true);
            }
            else
            {
                mTitleLabel = new FLabel(Name + ".Title", "DefaultStyleLightStroke", titleText, 36, true);
            }
            mTitleLabel.SetParent(mContainer);
            mTitleLabel.ClipAndWrap();
            mTitleLabel.Color = titleColor;
        }
        mBodyLabel = new FLabel(Name + ".Body", "DefaultStyleLight", bodyText, 36, true);
        mBodyLabel.SetParent(mContainer);
        // Only timed non-modal bubbles get black body text; every other case keeps the style's
        // colour.
        if (!Modal && duration >= 0)
        {
            mBodyLabel.Color = Color.black;
        }
        mBodyLabel.ClipAndWrap();
        if (hasAvatar)
        {
            // Headmaster sprites sit unframed at 170x256. Other avatars are 206 wide inside a
            // 176x176 holder that clips to its extents, so the sides of the sprite are cropped to
            // the frame.
            if (avatarSprite.Contains("HeadmasterTeach"))
            {
                mAvatar = new FSprite(Name + ".Avatar", avatarSprite);
                mAvatar.SetParent(mContainer);
                mAvatarSize = new Vector2(170, 256);
            }
            else
            {
                mAvatarHolder = new FNode(Name + ".AvatarHolder");
                mAvatarHolder.SetParent(mContainer);
                mAvatarHolder.ClipToExtents = true;
                mAvatar = new FSprite(Name + ".Avatar", avatarSprite);
                mAvatar.SetParent(mAvatarHolder);
                mAvatarFrame = new FSlicedSprite(Name + ".AvatarFrame", "FrameAvatar.png");
                mAvatarFrame.SetParent(mContainer);
                mAvatarFrameSize = new Vector2(176, 176);
                mAvatarSize = new Vector2(206, 176);
            }
        }

        // The continue button and its highlight exist only for modal dialogs. Flash,
        // TransitionInDone and SetUpCustomButtons rely on that.
        if (Modal)
        {
            mButtonContinueHighlight = new FGameObjectNode("Prefabs/UI/FXConversationNextHighlight");
            mButtonContinueHighlight.SetParent(mContainer);
            mButtonContinue = new FUIButton(Name + ".ContinueButton");
            mButtonContinue.SetParent(mContainer);
            mButtonContinue.SetBackground("SpindleButtonGreen.png");
            // An empty button text falls back to the localized NextButton string.
            string realText = string.IsNullOrEmpty(buttonText) ? FLoc.GetString("NextButton") : buttonText;
            mButtonContinue.SetText(realText, "DefaultStyleStroke");
            mButtonContinue.AddHandleRelease(HandleContinueButtonRelease);
        }
        mTransitionOutAction = continueAction;
    }

    public void SetCloseAction(Action a)
    {
        mTransitionOutAction = a;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // Fixed layout sizes: the text column is 706 wide, with a 48-high title row above a
        // 164-high body.
        Vector2 dialogSize = new Vector2(752, 256);
        Vector2 contentSize = new Vector2(706, 48);
        Vector2 continueButtonSize = new Vector2(240, 96);
        Vector2 bodySize = new Vector2(contentSize.x, 164);

        // The container starts at 752x256 and widens by the avatar width, for example 752+206=958
        // for a framed avatar or 752+170=922 for the headmaster.
        Vector2 contentSizeFull = dialogSize;
        float parentHeight = Futile.Screen.Size.y;
        float extxra = 0;
        float border = 32f;

        float offX = mOffX;
        float offY = mOffY;
        if (FApp.VisWorld != null && FApp.PageVisWorld != null)
        {
            // With a visible world page, non-North dialogs take their height and vertical offset
            // from its safe area. North keeps the full screen height and moves 10 units up.
            if (mPlacement != InnerDock.North)
            {
                FApp.PageVisWorld.GetDialogSafeArea(out parentHeight, out extxra);
            }
            else
            {
                extxra = -10; //nudge it off the top
            }
        }
        else
        {
            // No defined page
        }

        // mDialog spans the screen width and the chosen height. The container is then docked
        // inside it by placement, so parentHeight bounds where South placements land.
        mDialog.DockInside(this, InnerDock.NorthWest, Futile.Screen.Size.x, parentHeight, 0, extxra);

        if (mScreenCollider != null)
        {
            mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        }

        float xf = 1f;
        InnerDock avatarDock = InnerDock.West;
        InnerDock bodyDock = InnerDock.NorthEast;
        // East placements mirror the layout: xf of -1 flips the background and unframed avatar,
        // swaps the avatar and text sides, and negates the x offsets.
        if (mPlacement == InnerDock.East ||
            mPlacement == InnerDock.NorthEast ||
            mPlacement == InnerDock.SouthEast)
        {
            xf = -1f;
            avatarDock = InnerDock.East;
            bodyDock = InnerDock.NorthWest;
        }

        if (mAvatar != null)
        {
            contentSizeFull.x += mAvatarSize.x;
        }
        if (mContinueCollider != null)
        {
            // The tap area covers the whole container, avatar included.
            mContinueCollider.DockInside(mContainer, InnerDock.Center, contentSizeFull);
        }

        mContainer.DockInside(mDialog, mPlacement, contentSizeFull, offX, offY);
        mBackground.DockInside(mContainer, InnerDock.Center, contentSizeFull);
        mBackground.ScaleX = xf;
        if (mBackgroundBorder != null)
        {
            // The border is 32 larger than the background in each dimension, leaving a 16-unit rim
            // on every side.
            mBackgroundBorder.DockInside(mContainer, InnerDock.Center, contentSizeFull + new Vector2(32, 32));
            mBackgroundBorder.ScaleX = xf;
        }
        if (mAvatar != null)
        {
            if (mAvatarFrame != null && mAvatarHolder != null)
            {
                mAvatarHolder.DockInside(mContainer, avatarDock, mAvatarFrameSize, border * xf, 0);
                mAvatar.DockInside(mAvatarHolder, InnerDock.Center, mAvatarSize);
                mAvatarFrame.DockInside(mAvatarHolder, InnerDock.Center, mAvatarFrameSize);
            }
            else
            {
                mAvatar.DockInside(mContainer, avatarDock, mAvatarSize, border * xf, 0);
                mAvatar.ScaleX = xf;
            }
        }

        // contentX is -(752-706)/2 = -23 and contentY is -(256-48-164)/2 = -22. With xf of -1, the
        // text is offset 23 the other way.
        float contentX = -(dialogSize.x - contentSize.x) / 2;
        float contentY = -(dialogSize.y - contentSize.y - bodySize.y) / 2;
        if (mTitleLabel != null)
        {
            mTitleLabel.DockInside(mContainer, bodyDock, contentSize, contentX * xf, contentY);
            mBodyLabel.DockOutside(mTitleLabel, OuterDock.South, bodySize);
        }
        else
        {
            // Without a title, the body takes the title row as well, at 706x212.
            mBodyLabel.DockInside(mContainer, bodyDock, bodySize.x, bodySize.y + contentSize.y, contentX * xf, contentY);
        }
        if (mButtonContinue != null)
        {
            // For bottom placements the button goes above the container, which keeps it from being
            // pushed off the bottom edge; other placements put it below.
            if (mPlacement == InnerDock.SouthWest ||
                mPlacement == InnerDock.South ||
                mPlacement == InnerDock.SouthEast)
            {
                mButtonContinue.DockOutside(mContainer, OuterDock.North, continueButtonSize);
            }
            else
            {
                mButtonContinue.DockOutside(mContainer, OuterDock.South, continueButtonSize);
            }
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Returns an offscreen start point just past the matching edge. For example, with a West
    /// placement, a dialog width of 1024 and a container of 958, x is -512-958-1 = -1471. Center
    /// and any other dock return the current position, so those dialogs only fade.
    /// </summary>
    protected Vector2 GetTransitionPosition()
    {
        switch (mPlacement)
        {
            case InnerDock.West:
            case InnerDock.NorthWest:
            case InnerDock.SouthWest:
                return new Vector2(-mDialog.Extents.size.x / 2 - mContainer.Extents.size.x - 1, mContainer.Position.y);
            case InnerDock.East:
            case InnerDock.NorthEast:
            case InnerDock.SouthEast:
                return new Vector2(mDialog.Extents.size.x / 2 + mContainer.Extents.size.x + 1, mContainer.Position.y);
            case InnerDock.North:
                return new Vector2(mContainer.Position.x, mDialog.Extents.size.y / 2 + mContainer.Extents.size.y + 1);
            case InnerDock.South:
                return new Vector2(mContainer.Position.x, -mDialog.Extents.size.y / 2 - mContainer.Extents.size.y - 1);
        }
        return mContainer.Position;
    }

    public override void TransitionIn()
    {
        // The world page may move the dialog first; finalPos and mExtentDest are read afterwards,
        // so they reflect that adjustment.
        if (FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage)
        {
            FApp.PageVisWorld.AdjustDialog(this);
        }

        float t = cLetterboxAnimTime;

        Vector2 startPos = GetTransitionPosition();
        Vector2 finalPos = mContainer.Position;
        mExtentDest = GetRectInScreenSpace(mContainer);

        mContainer.Position = startPos;
        mContainer.Alpha = 0;

        mTransitioningIn = true;

        // The spawn holds the fade and move tweens, both lasting t. The sequence then calls
        // TransitionInDone, which lifts the block on continue and flash input.
        FEntityActionSequence seq = new FEntityActionSequence();
        {
            FEntityActionSpawn spawn = new FEntityActionSpawn();
            seq.AddAction(spawn);

            FEntityActionTweenPropertyToFloat alpha = new FEntityActionTweenPropertyToFloat(t, "Alpha", 1, GoEaseType.Linear);
            spawn.AddAction(alpha);

            FEntityActionTweenPropertyToVector2 pos = new FEntityActionTweenPropertyToVector2(t, "Position", finalPos, GoEaseType.Linear);
            spawn.AddAction(pos);
        }
        {
            Action action = TransitionInDone;
            seq.AddAction(new FEntityActionCallMethod(action));
        }
        mContainer.AddAction(seq);
    }

    protected void TransitionInDone()
    {
        mTransitioningIn = false;
        // The highlight needs the laid-out button extents, so it is placed only once the slide-in
        // ends.
        if (Modal && mButtonContinue != null)
        {
            DoHighlightFX();
        }
    }

    protected void DoHighlightFX()
    {
        mButtonContinueHighlight.DockInside(mButtonContinue, InnerDock.Center, mButtonContinue.Extents.size);
        // Reordered to the bottom of its parent's children, relative to the button it surrounds.
        mButtonContinueHighlight.MoveToBottom();
    }

    public override void TransitionOut()
    {
        // The slide-out uses a fixed 0.25 s, independent of the slide-in time.
        float t = 0.25f;

        Vector2 startPos = GetTransitionPosition();

        // Alpha is reset to 1 so the fade always runs from fully opaque.
        mContainer.Alpha = 1;

        TransitionOutInProgress = true;
        FEntityAction spawn = new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(t, "Alpha", 0, GoEaseType.Linear),
            new FEntityActionTweenPropertyToVector2(t, "Position", startPos, GoEaseType.Linear));

        FEntityActionSequence seq = null;

        // The close action, when present, runs after the slide-out and before the page leaves the
        // HUD, so it still sees the page in place.
        if (mTransitionOutAction == null)
        {
            seq = new FEntityActionSequence(spawn, new FEntityActionCallMethod(delegate()
            {
                FApp.HUD.RemovePage(this);
            }));
        }
        else
        {
            seq = new FEntityActionSequence(spawn, new FEntityActionCallMethod(mTransitionOutAction), new FEntityActionCallMethod(delegate()
            {
                FApp.HUD.RemovePage(this);
            }));
        }

        mContainer.AddAction(seq);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Entering the stage starts the slide-in, so layout must already be done when the page is
        // added.
        TransitionIn();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // The timer runs only for non-modal dialogs with a duration of zero or more. Once it
        // reaches mDuration HandleContinue is retried each update until it accepts, then the
        // check stops it; a duration of 0 closes on the first update after the slide-in finishes.
        if (Modal == false && mDuration >= 0 && !mPressed)
        {
            mDurationTimer += Time.deltaTime;
            if (mDurationTimer >= mDuration)
            {
                HandleContinue();
            }
        }
    }

    public override bool HandleInput()
    {
        // Return or Escape is consumed even when HandleContinue ignores it, for example during the
        // slide-in.
        if (Input.GetKeyDown(KeyCode.Return) ||
            Input.GetKeyDown(KeyCode.Escape))
        {
            HandleContinue();
            return true;
        }
        return false;
    }

    protected void HandleContinueButtonRelease(FUIButton button, FTouch touch)
    {
        HandleContinue();
    }

    protected void HandleContinueColliderRelease(FUICollider button, FTouch touch)
    {
        HandleContinue();
    }

    protected void HandleContinue()
    {
        // This stops double closes from repeated taps, keys and the timer, and ignores input while
        // sliding in.
        if ((mPressed) || (mTransitioningIn))
        {
            return;
        }

        if (Modal == false && mDuration < 0)
        {
            return;
        }

        // The latch is set before TransitionOut, so a second trigger in the same frame returns at
        // the first check.
        mPressed = true;
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (mButtonContinueHighlight != null)
        {
            mButtonContinueHighlight.Unparent();
        }
        TransitionOut();
    }

    public void HandleScreenCollider(FUICollider collider, FTouch touch)
    {
        Flash();
    }

    /// <summary>
    /// Briefly shows the suck effect on the continue button when the modal screen collider is
    /// pressed.
    /// </summary>
    protected void Flash()
    {
        if (mButtonContinue == null)
        {
            return;
        }

        if (mPressed ||
            mTransitioningIn)
        {
            return;
        }

        // Created once and reused on later flashes.
        if (mButtonSuckHighlight == null)
        {
            mButtonSuckHighlight = new FGameObjectNode("Prefabs/UI/FXConversationSuckHighlight");
        }

        // The effect is still on stage while its previous 0.5 s run is active, so flashes never
        // stack.
        if (mButtonSuckHighlight != null &&
            mButtonSuckHighlight.OnStage == true)
        {
            return;
        }

        if (mButtonSuckHighlight == null)
        {
            return;
        }

        // The effect is parented to the container but centred on the button at 96x96. It detaches
        // itself after 0.5 s, which lets the next flash through.
        mButtonSuckHighlight.SetParent(mContainer);
        mButtonSuckHighlight.DockInside(mButtonContinue, InnerDock.Center, new Vector2(96, 96));

        FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[]
        {
            new FEntityActionDelay(0.5f),
            new FEntityActionCallMethod(delegate() { mButtonSuckHighlight.Unparent(); })
        });
        mButtonSuckHighlight.AddAction(seq);
        mButtonContinue.MoveToTop();
    }

    /// <summary>
    /// Returns true if r overlaps the container now, the continue button, or the container's
    /// settled position. This covers the case where the container is mid-slide and offscreen.
    /// </summary>
    public bool IsOverlapping(Rect r)
    {
        if (mContainer != null)
        {
            Rect thisRect = GetRectInScreenSpace(mContainer);
            if (thisRect.Overlaps(r))
            {
                return true;
            }
        }

        if (mButtonContinue != null)
        {
            Rect thisRect = GetRectInScreenSpace(mButtonContinue);
            if (thisRect.Overlaps(r))
            {
                return true;
            }
        }

        if (mExtentDest.Overlaps(r))
        {
            return true;
        }

        return false;
    }

    public void UpdatePlacement(InnerDock dock)
    {
        mPlacement = dock;
        // Relays out with the new dock, then records the new settled rect for IsOverlapping.
        LayoutPage();
        mContainer.ClearPosition();

        mExtentDest = GetRectInScreenSpace(mContainer);
    }

    /// <summary>
    /// Replaces the continue button with two 300x96 buttons below the container, 200 either side of
    /// centre. Both members are set to null so TransitionInDone and Flash skip them. Because those
    /// members are only built for modal dialogs, this expects a modal setup.
    /// </summary>
    internal void SetUpCustomButtons(FTeachingDialogueCustomButtons dialog)
    {
        dialog.Button0.SetParent(mContainer);
        dialog.Button0.DockOutside(mContainer, OuterDock.South, new Vector2(300, 96), -200, 0);
        dialog.Button0.AddHandleRelease(dialog.Button0Press);

        dialog.Button1.SetParent(mContainer);
        dialog.Button1.DockOutside(mContainer, OuterDock.South, new Vector2(300, 96), 200, 0);
        dialog.Button1.AddHandleRelease(dialog.Button1Press);

        mButtonContinue.Unparent();
        mButtonContinueHighlight.Unparent();

        mButtonContinue = null;
        mButtonContinueHighlight = null;
    }

    protected Rect GetRectInScreenSpace(FNode node)
    {
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;

        // Converts the node's screen-space min and max corners into a Rect for overlap tests.
        node.CalculateExtentsInScreenSpace(ref min, ref max);

        Rect r = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        return r;
    }
}

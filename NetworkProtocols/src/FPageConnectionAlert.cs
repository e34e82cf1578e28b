using UnityEngine;

/// <summary>
/// The page that displays a warning if the player will become emancipated when going to a given server region based on IP address and Game Focus.
/// </summary>
public class FPageConnectionAlert : FUIPage
{
    protected static readonly Vector2 cAlertSize = new Vector2(77,63);
    protected FNode mDialog;
    protected FSprite mAlertSprite;

    /// <summary>
    /// Create a FPageConnectionAlert.
    /// </summary>
    /// <param name="name">The node name for this page, used to create child nodes within the page.</param>
    public FPageConnectionAlert(string name) : base(name)
    {
        // The alert is modal. SepiaUnder is turned off, so the pages beneath it are not tinted.
        Modal = true;
        SepiaUnder = false;

        mDialog = new FNode("AlertDialog");
        mDialog.SetParent(this);
        // This default icon matches the Concerned level.
        mAlertSprite = new FSprite("AlertSprite", "connectionAlert.png");
        mAlertSprite.SetParent(mDialog);

        TransitionStyle = TransitionStyles.Fade;
    }

    /// <summary>
    /// Set the alert icon based on the provided concern level.
    /// </summary>
    /// <param name="concernLevel">The concern level that should be displayed to the user.</param>
    public void SetAlertLevel(MetaConcernLevel concernLevel)
    {
        // Levels other than Concerned and Block leave the current icon unchanged.
        if(concernLevel == MetaConcernLevel.Concerned)
        {
            mAlertSprite.SetSprite("connectionAlert.png");
        }
        else if(concernLevel == MetaConcernLevel.Block)
        {
            mAlertSprite.SetSprite("connectionFail.png");
        }
    }

    /// <summary>
    /// Layout the page.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();

        // The dialog fills the whole screen, so the 77x63 icon is pinned 10 px from the screen's
        // top-left corner.
        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mAlertSprite.DockInside(mDialog, InnerDock.TopLeft, cAlertSize, 10.0f, 10.0f);

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Event listener for when the page is added to the stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Layout runs on every add to the stage, so the position follows screen size changes made
        // while the page was off stage.
        LayoutPage();
        TransitionIn(mDialog);
    }

    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
        TransitionOut(mDialog);
    }
}

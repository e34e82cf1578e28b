/*
 * Base class for a dialog page that shows one social player's avatar, social name and a details
 * line. The constructor builds the node tree once. LayoutPage positions the nodes and runs each
 * time the page is added to the stage, before the dialog transitions in. SetData fills the labels
 * and avatar, then calls the UpdateButtons hook so subclasses can add actions for the same entry.
 * A press on the full-screen background collider, or on the title bar's close button, plays the
 * close sound and transitions the dialog out.
 */
using Assets.Scripts;
using UnityEngine;

public abstract class FPageSocialPlayerDetails : FUIPage
{
    //----------------------------------------------------------------------
    public static readonly Vector2 cDefaultSize = new Vector2(800, 568);
    public static readonly Vector2 cMargin = new Vector2(64, 96);
    public static readonly Vector2 cDefaultButtonSize = new Vector2(224, 96);


    //----------------------------------------------------------------------
    protected FUICollider mBackgroundCollider;
    protected FUICollider mCollider;

    protected FNode mDialog;

    protected FSlicedSprite mBackground;
    protected FUIAvatar mAvatar;

    protected FUITitleBar mTitleBar; 
    protected FLabel mPlayerName;
    protected FLabel mPlayerDetails;

    protected SocialPlayerData mSocialEntry;
    protected Vector2 mSize = cDefaultSize;


    //----------------------------------------------------------------------
    public FPageSocialPlayerDetails( string name ) : base( name )
    {
        // LayoutPage sizes this collider to the whole screen, so a press anywhere outside the
        // dialog reaches HandleBackgroundCollider and closes the dialog.
        mBackgroundCollider = new FUICollider( Name + ".BackgroundCollider" );
        mBackgroundCollider.SetParent( this );
        mBackgroundCollider.AddSignalPress( HandleBackgroundCollider );

        // Covers only the dialog rectangle and gets no press handler.
        mCollider = new FUICollider( Name + ".DialogCollider" );
        mCollider.SetParent( this );

        mDialog = new FNode( "SocialPlayerDetailsDialog" );
        mDialog.SetParent( this );
        mDialog.SepiaUnder = true;

        mBackground = new FSlicedSprite( Name + ".Background", "DialogBackground004.png" ) ;
        mBackground.SetParent( mDialog );

        mTitleBar = new FUITitleBar( Name + ".TitleBar" );
        mTitleBar.SetCloseButton( CloseDialog );
        mTitleBar.SetParent( mDialog );

        // avatar
        mAvatar = new FUIAvatar( Name + ".Background" );
        mAvatar.SetParent( mDialog );

        // Data graphics
        mPlayerName = new FLabel( "DefaultStyle", string.Empty );
        // Both labels are children of the background sprite, but LayoutPage positions them
        // relative to the avatar.
        mPlayerName.SetParent( mBackground );
        mPlayerName.JustificationX = FNode.Sides.Left;

        mPlayerDetails = new FLabel( "DefaultStyleLight", "_details_" );
        mPlayerDetails.SetParent( mBackground );
        mPlayerDetails.JustificationX = FNode.Sides.Left;
        mPlayerDetails.Color = FColorNames.Get( "UIDetailGuild" );
    }


    //--------------------------------------------------------------------------------
    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 titleBarSize = new Vector2( mSize.x, FUITitleBar.cDefaultHeight );
        Vector2 avatarSize = new Vector2( 196.0f, 196.0f);
        Vector2 nameSize = new Vector2( 500.0f, 128.0f );
        Vector2 avatarOffset = new Vector2( -244.0f, -32.0f ); 
       
        // The dialog is centered on the page at mSize, which is 800 by 568 by default. The
        // background and the dialog collider take the same size from its top-left corner.
        mDialog.DockInside( this, InnerDock.Center, mSize );
        mBackground.DockInside( mDialog, InnerDock.TopLeft, mSize );
        mBackgroundCollider.DockInside( mDialog, InnerDock.Center, Futile.Screen.Size );
        mCollider.DockInside( mDialog, InnerDock.TopLeft, mSize );
        mTitleBar.Layout( titleBarSize );
        // The bar is first laid out at the full dialog width, then docked at the top-left and
        // shifted up by its exterior margin.
        mTitleBar.DockInside( mDialog, InnerDock.TopLeft, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin );

        mAvatar.DockOutside( mTitleBar, OuterDock.TopRight, avatarSize, avatarOffset);
        mAvatar.Layout( avatarSize );
        // Name and details are both docked to the avatar's center-right with the same 24 x offset.
        // They differ only in the y offset, +32 for the name and -32 for the details.
        mPlayerName.DockOutside( mAvatar, OuterDock.CenterRight, nameSize, 24.0f, 32.0f ); 
        mPlayerDetails.DockOutside( mAvatar, OuterDock.CenterRight, nameSize, 24.0f, -32.0f ); 
    }


    //--------------------------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();
        TransitionIn( mDialog );
    }

    protected virtual void UpdateButtons()
    {
    }

    //--------------------------------------------------------------------------------
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
        TransitionOut( mDialog );
    }

    public void HandleBackgroundCollider( FUICollider collider, FTouch touch )
    {
        CloseDialog();
    }

    public virtual void SetData( SocialPlayerData entry )
    {
        mSocialEntry = entry;

        // A null entry is stored but returns before any label is touched. The previous text and
        // avatar stay, and UpdateButtons is not called.
        if( mSocialEntry == null )
        {
            return;
        }

        // When the entry is the local account, the details line shows a localized self label
        // instead of the player name.
        if( mSocialEntry.AccountSUID == FApp.MetaConnection.GetAccountId() )
        {
            mPlayerDetails.Text = FLoc.GetString( "Guild.Member.Details.Me" );
        }
        else
        {
            mPlayerDetails.Text = mSocialEntry.PlayerName;
        }

        mPlayerName.Text = mSocialEntry.SocialName;
        mAvatar.SetData( mSocialEntry.AvatarName );
        UpdateButtons();
    }
}

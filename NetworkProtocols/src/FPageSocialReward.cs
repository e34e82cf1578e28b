/*
 * Modal dialog that announces a social reward earned through an invited friend and lets the player
 * claim it. SetSocialReward stores the reward id and type, and fills the title, friend name and
 * body text from localized keys built from the type. While the dialog is shown, HandleUpdate keeps
 * the claim button disabled during transitions or while player meta data is missing. It does so
 * only until a timeout set five seconds after the transition in finishes. Claiming closes this
 * dialog and sends the claim request; the callback hands the returned loot to the HUD rewards page
 * and pushes that page.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;
using NetworkProtocols;
using NetworkingShared;
using TangoMeta;

public class FPageSocialReward : FUIPage
{
    //----------------------------------------------------------------------
    protected FUICollider mBackground;
    protected FNode mDialog;
    
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;

    protected FLabel mDetail;
    protected FLabel mPlayerName;
    protected FUIButton mRewardsButton;


    private eSocialRewardType mRewardType;
    /// <summary>
    /// Reward identity set by SetSocialReward and sent unchanged with the claim request. It stays 0
    /// until then.
    /// </summary>
    private ulong mRewardID = 0;

    //----------------------------------------------------------------------
    protected Vector2 mSize = Vector2.zero;
    protected int mBorderMargin = 32;

    //--------------------------------------------------------------------------------
    protected DateTime mTimeoutTime = DateTime.MinValue;
    /// <summary>
    /// Replaced by the loot list from the claim result before it is passed to the rewards page.
    /// </summary>
    List<FMetaChange> mAwardedLoot = new List<FMetaChange>();

    //----------------------------------------------------------------------
    public FPageSocialReward( string name ) : base( name  )
    {
        TransitionDialogInEaseType     = GoEaseType.QuadOut;
        TransitionDialogOutEaseType    = GoEaseType.QuadIn;
        TransitionDialogInTime         = 0.15f;
        TransitionDialogOutTime        = 0.15f;
        TransitionFadeInTime           = 0.1f;
        TransitionFadeOutTime          = 0.1f;
        TransitionStyle                = TransitionStyles.ScalePosition;
        // The page is modal with sepia behind it. The full-screen collider below gets no press
        // handler, and in this class CloseDialog is only reached from the claim button.
        Modal                          = true;
        SepiaUnder                     = true;

        mBackground = new FUICollider( Name + ".Collider" );
        mBackground.SetParent( this );

        mDialog = new FNode( Name + ".Dialog" );
        mDialog.SetParent( this );

        mDialogBackground = new FSlicedSprite( Name + ".DialogBackground", "DialogBackground004.png" );
        mDialogBackground.SetParent( mDialog ); 

        mRewardsButton = FUI.Buttons.AllocateStandardButton2( Name + ".ButtonRewards", HandleNextButton );
        mRewardsButton.SetParent( mDialog );

        mTitleBar = new FUITitleBar( Name + ".TitleBar" );
        mTitleBar.SetParent( mDialog );

        mDetail =  new FLabel( "DefaultStyle", string.Empty );
        mDetail.Color = FColorNames.Get( "UIBody" );
        mDetail.SetParent( mDialog );

        mPlayerName = new FLabel( "DefaultStyle", string.Empty, 64.0f );
        mPlayerName.Color = FColorNames.Get( "UIEmphasis" );
        mPlayerName.SetParent( mDialog ); 
    }

    //--------------------------------------------------------------------------------
    public override void LayoutPage()
    {
        base.LayoutPage();

        // Every layout overwrites mSize with a fixed 900 by 650 size, so the zero initial value
        // only holds before the first layout.
        Vector2 fullsize = mSize = new Vector2( 900, 650 );
        Vector2 titleSize = new Vector2( fullsize.x, FUITitleBar.cDefaultHeight );

        mBackground.SetSize( Futile.Screen.Size );
        mBackground.DockInside( this, InnerDock.Center, Futile.Screen.Size );

        mDialog.DockInside( this, InnerDock.Center, fullsize );
        mDialogBackground.DockInside( mDialog, InnerDock.Center, fullsize );

        mTitleBar.Layout( titleSize );
        mTitleBar.DockInside( mDialog, InnerDock.TopLeft, titleSize, 0, -mTitleBar.ExteriorMargin );

        mPlayerName.DockOutside( mTitleBar, OuterDock.TopRight, new Vector2( mSize.x - mBorderMargin * 2 ,68.0f ), 0, -72.0f );
        // The width subtracts the title bar's x position and both border margins. With the bar at
        // x 0 that is 900 - 0 - 64 = 836, and the height is 650 * 0.66 = 429.
        mDetail.DockOutside( mPlayerName, OuterDock.TopRight, new Vector2( mSize.x - mTitleBar.x - mBorderMargin * 2, mSize.y * 0.66f ), 0, -120.0f );
  
        // A fixed 300 by 96 button at the bottom-center of the dialog, offset 50 units.
        mRewardsButton.DockInside( mDialog, InnerDock.South, new Vector2( 300.0f, 96.0f ), 0, 50 );
    }

    //--------------------------------------------------------------------------------
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // These buttons require the FPlayerData object from the "statistics" wrapper, so we'll
        // wait until that is valid before enabling the buttons.
        if( ( TransitionInInProgress || TransitionOutInProgress || FApp.PlayerMeta == null ) && DateTime.UtcNow < mTimeoutTime )
        {
            mRewardsButton.Enable( false, false );
        }
        else
        {
            mRewardsButton.Enable( true, false );
        }
    }

    //--------------------------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();
        TransitionIn( mDialog );
        MarkDirtyRecursive();
    }

    //----------------------------------------------------------------------
    protected override void OnCompleteTransitionIn( AbstractGoTween tween )
    {
        base.OnCompleteTransitionIn( tween );

        // Starts the five second window during which HandleUpdate may hold the button disabled.
        mTimeoutTime = DateTime.UtcNow.AddSeconds( 5.0 );
    }

    //----------------------------------------------------------------------
    protected void HandleNextButton( FUIButton button, FTouch touch )
    {
        // The dialog is closed before the claim is sent. ShowRewards runs later, from the meta
        // manager callback.
        CloseDialog();
        FApp.MetaManager.CallClaimSocialReward( mRewardID, mRewardType, ShowRewards );
    }

    private void ShowRewards( FMetaCommand command, FMetaCommandResult result )
    {
        // The result is cast to the claim-specific result type to read its loot list.
        mAwardedLoot = ( result as FMetaCommandClaimSocialRewardResult ).LootResults;

        FApp.HUD.PageRewards.AddRewards( mAwardedLoot );
        FApp.HUD.PageRewards.SetupDisplay( FLoc.Format( Name + ".SocialReward" ) , "Good" );
        FApp.HUD.PageRewards.ShowStats = false;
        FApp.HUD.PageRewards.IsSeasonReward = false;
        // The rewards page is fully configured before it is pushed.
        FApp.HUD.PushPage( FApp.HUD.PageRewards, true, false );
    }

    internal void SetSocialReward( NetworkProtocols.PlayerSocialReward nextReward )
    {
        mRewardID = nextReward.RewardID;
        mRewardType = nextReward.RewardType;
        mTitleBar.Title = FLoc.GetString( "Social.Rewards." + mRewardType.ToString( ) + ".Title" );
        string friendName = string.Empty;

        //Try to get the name of a friend or some placeholder text if we cannot find it.
        SocialPlayerData facebookData = FApp.SocialManager.GetFacebookData( nextReward.InvitedAccountSUID );
        if( facebookData != null )
        {
            friendName = facebookData.FacebookName;
        }
        else
        {
            FriendItem friend = FApp.SocialManager.GetFriends().Find(x => { return x.AccountSUID == nextReward.InvitedAccountSUID; } );

            if( friend != null )
            {
                friendName = friend.PlayerName;
            }
            else
            {
                friendName = "A new friend";
            }
        }
        // The resolved name is formatted into the type's friend name text. For a type named X, the
        // keys are Social.Rewards.X.Title, Social.Rewards.X.Details.FriendName and
        // Social.Rewards.X.Details.Body.
        mPlayerName.Text = FLoc.Format( "Social.Rewards." + mRewardType.ToString( ) + ".Details.FriendName", friendName );
        mDetail.Text = FLoc.GetString( "Social.Rewards." + mRewardType.ToString( ) + ".Details.Body" );
    }

    //----------------------------------------------------------------------
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
        TransitionOut( mDialog );
    }
}

/*
 * Shows a modal pre-battle intro page: a ready button that slides up from below the screen, and a
 * details panel with the localized map name and description. ShowIntro fills or detaches the
 * details panel and sets whether a countdown is shown. HandleAddedToStage lays the page out,
 * re-enables the button and plays the slide-in. While the sim is in pregame, HandleUpdate relabels
 * the button from the turn timer. Pressing the button, or the timer reaching zero, disables it
 * and, in server sim mode, marks the local player ready, plays the slide-out and starts the next
 * player turn.
 */
using System;
using System.Collections.Generic;
using FutileParticle;
using TangoSim;
using UnityEngine;

public class FPageVSIntro : FUIPage
{
	private const float cBackgroundAlpha = 0.25f;
	private const float cTransitionDurationIn = 0.4f;
	/// <summary>
	/// Besides timing the slide-out, this value also scales the details panel's extra height in
	/// LayoutPage and is the start scale of the panel's pop-in.
	/// </summary>
	private const float cTransitionDurationOut = 0.2f;

	private FNode mDialog;
	protected FNode mCenterNode;

	protected FNode mDetailsNode;
	protected FLabel mDetailsTitle;
	protected FLabel mDetailsLabel;
	protected FSlicedSprite mDetailsNodeBackground;
	protected FSlicedSprite mDetailsNodeBorder;

    private FPlayButton mReadyButton;

	/// <summary>
	/// Read by HandleUpdate each frame and set by ShowIntro; while false, the countdown never
	/// relabels the button.
	/// </summary>
	protected bool mUseTimer = true;

	public FPageVSIntro( string name ) : base( name )
	{
		Modal = true;

		mDialog = new FNode( "Dialog" );
		mDialog.SetParent( this );

		mCenterNode = new FNode( this.Name + ".CenterNode" );
		mCenterNode.SetParent( this );

		mDetailsNode = new FNode( this.Name + ".DetailsNode" );
		mDetailsNode.SetParent( this );

		mDetailsNodeBackground = new FSlicedSprite( this.Name + ".DetailsNode.Background", "FrameRoundedCorners.png", -1 );
		mDetailsNodeBackground.SetParent( mDetailsNode );

		mDetailsNodeBorder = new FSlicedSprite( this.Name + ".DetailsNode.Background", "OpenPackBorder2.png", -1 );
		mDetailsNodeBorder.SetParent( mDetailsNode );

		mDetailsTitle = new FLabel( this.Name + ".DetailsNode.MapTitle", "DefaultStyle", string.Empty, 48, true, true );
		mDetailsTitle.SetParent( mDetailsNode );
		mDetailsTitle.Color = FUI.Colors.SpindleText;

		mDetailsLabel = new FLabel( this.Name + ".DetailsNode.MapDetails", "DefaultStyleLight", string.Empty, 36, true, true );
		mDetailsLabel.SetParent( mDetailsNode );
		mDetailsLabel.Color = FColorNames.Get( "UIBody" );
		mDetailsLabel.Wrap = true;

        mReadyButton = new FPlayButton( this.Name + ".ReadyButton", true );
        mReadyButton.SetText( FLoc.GetString( "VSIntro.SkipIntro.NoTimer", false ) );
        mReadyButton.SetGlow( true );
        mReadyButton.AddHandleRelease( HandleReadyButton );
        // Parented to the center node so the button moves with the center node's slide-in and
        // slide-out tweens.
        mReadyButton.SetParent( mCenterNode );
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		mDialog.DockInside( this, InnerDock.Center, Futile.Screen.Size );

		// Half the height above a 1080 screen, e.g. 1440 gives 180, 1080 gives 0.
		float transitionOffset = ( Futile.Screen.Height - 1080f ) * 0.5f;

        // At 1440 this is 240 + 180 × 0.2 = 276; at 1080 it stays 240.
        float detailsNodeHeight = 240 + transitionOffset * cTransitionDurationOut;
        float detailsNodeWidth = 960;

		mCenterNode.DockInside( this, InnerDock.Center, new Vector2( 256, 256 ) );

        mReadyButton.Layout( new Vector2( 300, 300 ) );
        mReadyButton.DockInside( mCenterNode, InnerDock.Center, mReadyButton.Size, 0, -160.0f );

		// The panel sits 128 above center plus the offset, e.g. 308 at a height of 1440.
		mDetailsNode.DockInside( this, InnerDock.Center, new Vector2( detailsNodeWidth, detailsNodeHeight ), 0.0f, 128 + transitionOffset ); 
		mDetailsNodeBackground.ExpandToFill( mDetailsNode );
		mDetailsNodeBorder.DockInside( mDetailsNode, InnerDock.Center, new Vector2( detailsNodeWidth + 32, detailsNodeHeight + 32 ) );

		mDetailsTitle.DockInside( mDetailsNode, InnerDock.Top, new Vector2( detailsNodeWidth, 56 ), 0, -24 );
		// The label hangs below the title and takes the remaining height, e.g. 240 − 104 = 136 at
		// 1080.
		mDetailsLabel.DockOutside( mDetailsTitle, OuterDock.Bottom, new Vector2( detailsNodeWidth, detailsNodeHeight - 104 ), 0, 0 );
	}
    
    protected void HandleReadyButton( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        // Disabled so the press cannot repeat; HandleAddedToStage re-enables it the next time the
        // page is shown.
        mReadyButton.Enable( false );

        if( FApp.VisWorld.GameConnection != null )
        {
            FApp.VisWorld.GameConnection.SendBeginGameplayCommand();
		}

		// These are the same steps as the timer-expiry branch in HandleUpdate; keep the two in
		// step when changing either.
		if( FApp.VisWorld.SimWorld.SimMode == TangoSim.SimModes.Server )
		{
            // If we are an AI hosted Battle, we will set our player as ready and start the battle immediately
            // since we don't get any messages from the server
            if( FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage && FApp.VisWorld != null )
            {
                FApp.PageVisWorld.SetPlayerReady( FApp.VisWorld.ControlPlayerID, true );
            }

            TransitionOut();
			FApp.VisWorld.SimWorld.StartNextPlayerTurn();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// LayoutPage runs first so docking matches the current screen size before the tweens
		// start.
		LayoutPage();

        mReadyButton.Enable( true );

		TransitionIn();
	}

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        
        // Nothing runs before a sim world exists or once pregame has ended, so the countdown and
        // auto-start only apply during the intro phase.
        if( FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.IsPregame == false )
        {
            return;
        }

        if( mUseTimer == true )
        {
            Fix64 remaining = FApp.VisWorld.SimWorld.TurnTimeRemaining;
            // Above five seconds the plain skip text is shown; from five down, the label counts
            // whole seconds.
            if( remaining > 5 )
            {
                mReadyButton.SetText( FLoc.GetString( "VSIntro.SkipIntro.NoTimer", false ) );
            }
            else
            {
                // Rounded up, so 3.2 s left shows 4 and the label reaches 0 only when the time is
                // gone; values of −1 or less clamp to 0.
                int intRemaining = Fix64.CeilToInt( remaining );
                if( intRemaining < 0 )
                {
                    intRemaining = 0;
                }

                mReadyButton.SetText( FLoc.Format( "VSIntro.SkipIntro", intRemaining ) );
            }

            // On expiry the button is disabled, and in server mode the same ready, slide-out and
            // next-turn steps as a button press follow.
            if( remaining <= Fix64.Zero )
            {
                mReadyButton.Enable( false );

                // If we are an AI hosted Battle, we will set our player as ready and start the battle immediately
                // since we don't get any messages from the server
                if( FApp.VisWorld.SimWorld.SimMode == TangoSim.SimModes.Server )
                {
                    if( FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage && FApp.VisWorld != null )
                    {
                        FApp.PageVisWorld.SetPlayerReady( FApp.VisWorld.ControlPlayerID, true );
                    }

                    TransitionOut();
                    FApp.VisWorld.SimWorld.StartNextPlayerTurn();
                }
            }
        }
    }

	public override void TransitionIn()
	{
		base.TransitionIn();
        // Cleared first so a running slide-out cannot fight the new tween on y.
        mCenterNode.RemoveAllActions();
		// Starts one screen height below, then eases up to y 0 over 1.4 s with a back-out
		// overshoot.
		mCenterNode.y = -Screen.height;

		FEntityActionSpawn spawner = new FEntityActionSpawn
		(
			new FEntityActionTweenPropertyToFloat( 1.4f, "y", 0f, GoEaseType.BackOut )
		);

		mCenterNode.AddAction( spawner );

		// Hidden until the delayed pop-in. After 0.3 s (0.4 × 0.75), alpha rises from 0.3 to 1
		// over 0.1 s. Alongside it, scale goes 0.2→1.1 over 0.2 s, 1.1→0.95 over 0.05 s, then to 1
		// over 0.1 s.
		mDetailsNode.Alpha = 0;
		FEntityActionSequence detailsNodeTransition = new FEntityActionSequence
		(
			new FEntityActionDelay( cTransitionDurationIn * 0.75f ),
			new FEntityActionSpawn
			(
				new FEntityActionTweenPropertyToFloat( 0.1f, "Alpha", 0.3f, 1f, GoEaseType.Linear ),
				new FEntityActionSequence
				(
					new FEntityActionTweenPropertyToFloat( cTransitionDurationOut, "Scale", cTransitionDurationOut, 1.1f, GoEaseType.QuarticOut ),
					new FEntityActionTweenPropertyToFloat( cTransitionDurationOut * 0.25f, "Scale", 1.1f, 0.95f, GoEaseType.SineInOut ),
					new FEntityActionTweenPropertyToFloat( cTransitionDurationOut * 0.5f, "Scale", 1f, GoEaseType.BackOut )
				)
			)
		);

		mDetailsNode.AddAction( detailsNodeTransition );
	}

	public override void TransitionOut()
	{
		base.TransitionOut();
        // Stops any unfinished slide-in so the slide-out starts from wherever the node currently
        // is.
        mCenterNode.RemoveAllActions();
		// Slides down to one screen height below over 0.4 s; OnCompleteTransitionOut is called
		// only after that tween, as the last step of the sequence.
		FEntityActionSequence centerNodeTransition = new FEntityActionSequence
		(
			new FEntityActionTweenPropertyToFloat( cTransitionDurationIn, "y", -Screen.height, GoEaseType.Linear ),
			new FEntityActionCallMethod( OnCompleteTransitionOut, true )
		);

		mCenterNode.AddAction( centerNodeTransition );

		mDetailsNode.RemoveAllActions();
		// Fades from 1 to 0 over 0.3 s, finishing before the 0.4 s center slide.
		FEntityActionSequence detailsNodeTransition = new FEntityActionSequence
		(
			new FEntityActionTweenPropertyToFloat( cTransitionDurationOut * 1.5f, "Alpha", 1, 0, GoEaseType.Linear )
        );

        mDetailsNode.AddAction( detailsNodeTransition );

        if( FApp.PageVisWorld != null )
        {
            FApp.PageVisWorld.ShowPlayerStatus();
        }
    }

	public void GetMapDetails( out string mapName, out string mapDetails )
	{
		// Both outputs stay empty when there is no sim world, which makes ShowIntro detach the
		// details panel.
		mapName = string.Empty;
		mapDetails = string.Empty;
		if( FApp.VisWorld != null && FApp.VisWorld.SimWorld != null )
		{
			string mapBaseName = FApp.VisWorld.SimWorld.MapName;
		
			string locName = FLoc.GetString( mapBaseName + ".VisibleName", true );
			// Fallback lookups: e.g. MapDesertHard tries MapDesertHard, then DesertHard after
			// dropping the Map prefix, then Desert after dropping the Hard suffix. Each step runs
			// only if the earlier key gave no text.
			if( string.IsNullOrEmpty( locName ) && FApp.VisWorld.SimWorld.MapName.StartsWith( "Map" ) )
			{
				mapBaseName = mapBaseName.Remove( 0, 3 );
				locName = FLoc.GetString( mapBaseName + ".VisibleName", true );
			}
			if( string.IsNullOrEmpty( locName ) && FApp.VisWorld.SimWorld.MapName.EndsWith( "Hard" ) )
			{
				mapBaseName = mapBaseName.Remove( mapBaseName.Length - 4, 4 );
				locName = FLoc.GetString( mapBaseName + ".VisibleName", true );
			}
			
			mapName = locName;
			// The details key uses the last base name tried, so it follows whichever fallback was
			// reached, even when no visible name was found.
			mapDetails = FLoc.GetString( mapBaseName + ".Details", true );
		}
	}

	public void ShowIntro( string mapName, bool useTimer )
	{
        mUseTimer = useTimer;

        // With no timer, HandleUpdate never relabels the button, so the plain text is set here.
        if( useTimer == false && mReadyButton != null )
        {
            mReadyButton.SetText( FLoc.GetString( "VSIntro.SkipIntro.NoTimer", false ) );
        }

		string mapNameString;
		string mapDetailsString;
		GetMapDetails( out mapNameString, out mapDetailsString );
		// The panel is shown only when both strings are present; otherwise it is removed from the
		// page rather than shown half-empty.
		if( !string.IsNullOrEmpty( mapNameString ) && !string.IsNullOrEmpty( mapDetailsString ) )
		{
			mDetailsNode.SetParent( this );
			mDetailsTitle.Text = mapNameString;
			mDetailsLabel.Text = mapDetailsString;
		}
		else
		{
			mDetailsNode.Unparent();
		}
	}
}

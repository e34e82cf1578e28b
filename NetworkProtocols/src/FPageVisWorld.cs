using TangoSim;
using FutileParticle;
using UnityPropertyAndTrigger;


// We're using the Mode enum
using Modes = FPageVisWorld.Modes;


/// <summary>
/// This class defines the VisWorld UI Page, which is used as the screen background in normal gameplay.  All of this class is created dynamically.
/// </summary>
public partial class FPageVisWorld : FUIPage
{
	#region Enums
	/// <summary>
	/// Selects how the VisWorld page interprets input.
	/// </summary>
	public enum Modes
	{
		Normal,
		Summon,
		DragUnit
	}
	#endregion
	// Button handlers
	protected void ConfirmTurnButton()
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );

		// Cleared first so the end-turn confirmation is treated as closed even though the rest of
		// this handler runs.
		mConfirmEndTurnDialogOpen = false;

		if( mSelfPlayerHand != null )
		{
			mSelfPlayerHand.UnselectCard();
		}

		// Calculate TangoClientBattleEventEndTurn
		Fix64 timerValue = Fix64.Zero;
		// Wait time stays zero when no VisPlayer exists for the controlling player, so both the
		// analytics fact and the command then report zero.
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer( FApp.VisWorld.ControlPlayerID );
		if( visPlayer != null )
		{
			timerValue = visPlayer.WaitTime;
		}

		// Send Analytics
		if( FApp.MetaManager != null && FApp.VisWorld != null &&FApp.VisWorld.SimWorld != null )
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(
				FApp.MetaManager,
				FApp.VisWorld.SimWorld.GameGuid,
				FApp.VisWorld.ControlPlayerID, 
				timerValue );
		}

		// Send the command
		FSimCommand cmd = new FSimCommandEndTurn( FApp.VisWorld.ControlPlayerID, timerValue );
		// The same timer value goes to analytics and to the end-turn command, so both record the
		// same wait.
		FApp.VisWorld.SendSimCommand( cmd );

		TurnOffNotifyText();

		mTurnButton.ConfirmTurnButton();
		// Clears any running tween before the scale is reset, or a pending action could overwrite
		// the 1.0 scale.
		mTurnButton.RemoveAllActions();
		mTurnButton.Scale = 1.0f;

		// Remove the turn timer
		if( mTurnTimer.OnStage )
		{
			mTurnTimer.Unparent();
		}
	}

	/// <summary>
	/// Saves at most once per request: the flag is cleared only after Save returns, so a throwing
	/// save leaves it set for the next call.
	/// </summary>
	protected void CheckSavePlayerData()
	{
		if( mNeedSavePlayerData )
		{
			FApp.PlayerData.Save();
			mNeedSavePlayerData = false;
		}
	}
}

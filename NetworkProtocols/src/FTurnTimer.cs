/// <summary>
/// Shows a turn countdown bar during the last ten seconds of a turn when the turn timer is enabled.
/// It uses a blue prefab when the controlled player has the turn and a red one otherwise. Update
/// has to run every frame. It detaches both bars outside that window and attaches the right one.
/// Once per elapsed whole second it raises the bar's _Fill material value and plays a countdown
/// sound.
/// </summary>
public class FTurnTimer : FNode {
	/// <summary>
	/// Seconds left at which the bar appears; also the denominator of the fill fraction.
	/// </summary>
	public static readonly Fix64 cTurnTimerForceTime = (Fix64)10L;

	protected FGameObjectNode mTimerSelf;
	protected FGameObjectNode mTimerEnemy;
	protected UnityEngine.Vector2 mSize = UnityEngine.Vector2.zero;

	/// <summary>
	/// Whole-second mark of the last tick, and -1 before the bar first appears.
	/// </summary>
	protected int mLastTurnTimerThrob = -1;

	public FTurnTimer(string name) : base(name) {
		mTimerSelf = new FGameObjectNode("Prefabs/UI/FXHUDTurnTimerBlue");
		mTimerSelf.SetParent(this);

		mTimerEnemy = new FGameObjectNode("Prefabs/UI/FXHUDTurnTimerRed");
		mTimerEnemy.SetParent(this);
	}

	public UnityEngine.Vector2 Size { get { return mSize; } }

	public void Layout() {
		// 48 units wide and half the screen tall.
		mSize = new UnityEngine.Vector2(48f, Futile.Screen.Height/2f);
		mTimerSelf.DockInside(this, InnerDock.CenterTop, mSize, 0f, 0f);
		mTimerEnemy.DockInside(this, InnerDock.CenterTop, mSize, 0f, 0f);
	}

	public void SetFaction(int visFactionID) {
	}

	public void SetControlPlayer(FVisPlayer newPlayer, FVisPlayer oldPlayer) {
	}
 	
 	public void StartTurn(FVisPlayer oldTurnPlayer, FVisPlayer newTurnPlayer) {
 	}

	public void Show(bool v) {
		Visible = v;
	}

	public void Update() {
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) return;

		// Countdown timer
		Fix64 turnTimeRemaining = FPageVisWorld.GetTurnTimeRemaining();
		bool shouldShow = false;
		if (FApp.VisWorld.SimWorld.TurnTimerEnabled && turnTimeRemaining <= cTurnTimerForceTime) {
			shouldShow = true;
		}
		
		if (shouldShow == false) {
			if (mTimerSelf.OnStage) mTimerSelf.Unparent();
			if (mTimerEnemy.OnStage) mTimerEnemy.Unparent();
			return;
		}

		FGameObjectNode countdownNode = mTimerSelf;
		if (FApp.VisWorld.TurnPlayerID != FApp.VisWorld.ControlPlayerID) {
			countdownNode = mTimerEnemy;
		}

		if (!countdownNode.OnStage) {
			countdownNode.SetParent(this);
			
			// This starts the timer at the bottom (unfilled), and is correct when you fist get into a game with 10 sec
			// left on your clock. However, if you get here late in a game, fill the timer initially so it doesn't
			// exactly drain as you watch it down to 0.
			if (mLastTurnTimerThrob < turnTimeRemaining) {
				// When the bar is first attached with 7.3 s left, the mark becomes 8. The tick
				// test then waits until the floor of the remaining time drops below 7.
				mLastTurnTimerThrob = Fix64.CeilToInt(turnTimeRemaining);
			}
			SetFillAmount(0);
		}

		// Every 1 second...
		if (Fix64.FloorToInt(turnTimeRemaining) < mLastTurnTimerThrob - 1) {
			Fix64 nextFillFraction = Fix64.Ceiling(turnTimeRemaining)/cTurnTimerForceTime;
			if (nextFillFraction < Fix64.Zero) nextFillFraction = Fix64.Zero;
			float fillAmount = UnityEngine.Mathf.Min(1f, (float)(Fix64.One - nextFillFraction));

			SetFillAmount(fillAmount);
			
			mLastTurnTimerThrob = Fix64.CeilToInt(turnTimeRemaining);

			FApp.SoundManager.PlaySoundSet("UI.YourTurnCountdown");
		}
	}
	
	protected void SetFillAmount(float v) {
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) return;

		// Uses the same turn test as Update, so the fill goes to the bar that is currently
		// attached.
		if (FApp.VisWorld.TurnPlayerID == FApp.VisWorld.ControlPlayerID) {
			mTimerSelf.GameObj.SetMaterialFloatRecursive("_Fill", v);
		} else {
			mTimerEnemy.GameObj.SetMaterialFloatRecursive("_Fill", v);
		}
	}
} // End FTurnTimer

/*
 * Shows the player's ranked progress after a match as an avatar icon with a rank progress bar
 * beside it, and animates the bar from the rank and points held before the score change to those
 * held after. Setup must run first: it derives both rank states from FApp.PlayerMeta.RankedScore,
 * lays out the children and sets AnimationDuration. StartAnimation then reads the stored before
 * and after values to pick a tween sequence. When the points pass the top of the bar, it calls
 * CelebrateRankedUp partway through to show effects.
 */
#region

using TangoMeta;
using UnityEngine;

#endregion

public class FRewardRankedUpNode : FNode {
    /// <summary>
    /// Seconds that Setup adds to AnimationDuration for the bar tween; the tweens in StartAnimation
    /// use their own literal times.
    /// </summary>
    protected const float cProgressBarDuration = 1f;

    protected FSprite mIcon;
    protected FLabel mRankLabel;
    protected FLabel mSeasonHighRankLabel;
    protected FLabel mRankScoreLabel;
    protected FUIProgressBar mRankProgress;
    protected FGameObjectNode mRankUpFX;
    protected FSlicedSprite mAvatarBorder;

    protected int mBonus;

    /// <summary>
    /// Rank state before the change, taken from the current score minus mScoreDelta; points are
    /// treated as 0 to 100 and divided by 100 to fill the bar.
    /// </summary>
    protected int mBeforePoints;
    protected int mBeforeRank;
    protected bool mBeforeChampion;

    /// <summary>
    /// Rank state at the current ranked score.
    /// </summary>
    protected int mAfterPoints;
    protected int mAfterRank;
    protected bool mAfterChampion;

    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// Delta plus bonus, the whole change the animation shows.
    /// </summary>
    protected int mScoreDelta;

    protected int mNextPlayerRank;

    public FRewardRankedUpNode(string name) : base(name) {
        // Background
        mIcon = new FSprite(Name + ".Icon", "BlackSquare.png");
        mIcon.SetParent(this);

        mAvatarBorder = new FSlicedSprite(Name + ".BodyIconFrame", "FrameAvatar.png");
        mAvatarBorder.ExpandToFill(mIcon);
        mAvatarBorder.SetParent(mIcon);

        // Progress
        mRankProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mRankProgress.SetParent(this);
        mRankProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mRankProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");

        // Labels
        mRankLabel = new FLabel(Name + ".RankLabel", "DefaultStyle", string.Empty, 64f, true);
        mRankLabel.JustificationX = FNode.Sides.Right;
        mRankLabel.SetParent(this);

        // Not parented here; CelebrateRankedUp attaches it only when a season high rank is
        // reached.
        mSeasonHighRankLabel = new FLabel(Name + ".ScoreLabel", "DefaultStyleStroke", FLoc.GetString("RankedScore.SeasonHighRank"));
        mSeasonHighRankLabel.Color = FColorNames.Get("UIBody");

        mRankScoreLabel = new FLabel(Name + ".RankUpLabel", "DefaultStyleStroke", string.Empty);
        mRankScoreLabel.Color = FColorNames.Get("UITitle");

        // FX
        mRankUpFX = new FGameObjectNode("Prefabs/UI/FXPostGameLevelUp");
    }

    public Vector2 Size {
        get { return mSize; }
    }

    public Vector2 Position1 { get; set; }

    public Vector2 Position2 { get; set; }

    public float AnimationDuration { get; protected set; }

    /// <summary>
    /// Returns false and leaves every field untouched when there is no player meta.
    /// </summary>
    public bool Setup(Vector2 size, int delta, int bonus) {
        if (FApp.PlayerMeta == null) {
            return false;
        }

        mSize = size;

        mScoreDelta = delta + bonus;
        mBonus = bonus;

        mBeforePoints = 0;
        mBeforeRank = 0;
        mBeforeChampion = false;
        // The before state removes the whole delta, bonus included, from the current score.
        FMeta.GetRank(FApp.PlayerMeta.RankedScore - mScoreDelta, out mBeforeRank, out mBeforePoints, out mBeforeChampion);

        mAfterPoints = 0;
        mAfterRank = 0;
        mAfterChampion = false;
        FMeta.GetRank(FApp.PlayerMeta.RankedScore, out mAfterRank, out mAfterPoints, out mAfterChampion);

        FMetaProtoAvatar avatar = FMeta.AvatarManager.GetProtoAvatar(FApp.PlayerMeta.CurrentAvatar);
        // Falls back to the first avatar's icon when the current avatar has no proto.
        string pic = avatar != null ? avatar.Icon : FMeta.AvatarManager.AvatarList[0].Icon;

        AnimationDuration = 0f;
        mRankProgress.RemoveAllActions();

        var avatarSize = new Vector2(FRewardRevealNode.cResourceIconSize, FRewardRevealNode.cResourceIconSize);
        // The bar keeps a 136:30 shape, so a width of 272 gives a height of 60.
        var barSize = new Vector2(mSize.x, (mSize.x*30f)/136f);

        mIcon.SetSprite(pic);
        mIcon.DockInside(this, InnerDock.Left, avatarSize);

        mRankProgress.DockOutside(mIcon, OuterDock.Right, barSize);

        mRankLabel.DockInside(mRankProgress, InnerDock.Center, barSize);
        // Starts on the old rank; StartAnimation switches the label to mAfterRank.
        mRankLabel.Text = FLoc.Format("RankedScore.Rank", mBeforeRank);

        mRankScoreLabel.Text = FLoc.Format("RankedScore.RankDelta", mScoreDelta);

        float percentage = FMeta.GetRankProgress(mBeforePoints);
        float fastTime = cProgressBarDuration;

        AnimationDuration += fastTime;

        mRankProgress.SetPercentage(percentage, true);

        // A rank change adds one more second to the reported duration.
        if (mAfterRank != mBeforeRank) {
            AnimationDuration += 1f;
        }

        return true;
    }

    public void StartAnimation() {
        float percentage = FMeta.GetRankProgress(mBeforePoints);

        var seq = new FEntityActionSequence();
        // A score still at zero with no gain just shows an empty bar; the empty sequence is still
        // added below.
        if (mScoreDelta <= 0 && FApp.PlayerMeta.RankedScore == 0) {
            mRankProgress.SetPercentage(0f, true);
        } else if ((mBeforePoints + mScoreDelta) >= 100) {
            seq = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", mBeforePoints/100f, 1f),
                new FEntityActionCallMethod(
                    () => {
                        mRankLabel.Text = FLoc.Format("RankedScore.Rank", mAfterRank);
                        var tween = new FEntityActionSequence(
                            new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1f, 1.2f),
                            new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.2f, 1f));
                        mRankLabel.AddAction(tween);

                        CelebrateRankedUp();
                    }),
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", 0f, mAfterPoints/100f));
        } else if ((mBeforePoints + mScoreDelta) < 0) {
            seq = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", mBeforePoints/100f, 0f),
                new FEntityActionCallMethod(
                    () => { mRankLabel.Text = FLoc.Format("RankedScore.Rank", mAfterRank); }),
                new FEntityActionTweenPropertyToFloat(0.5f, "Percentage", 1f, mAfterPoints/100f));
        } else {
            // Within the same rank, a single 1 s tween goes straight from the before fill to the
            // after fill.
            seq = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(1f, "Percentage", mBeforePoints/100f, mAfterPoints/100f));
        }

        // Resets the bar to the before fill so the sequence starts from there.
        mRankProgress.SetPercentage(percentage, true);
        mRankProgress.AddAction(seq);
    }

    /// <summary>
    /// Reached only from the branch of StartAnimation that passes the top of the bar.
    /// </summary>
    protected void CelebrateRankedUp() {
        if (FApp.PlayerMeta == null) {
            return;
        }

        if (mScoreDelta > 0) {
            // Check to see if we've reached season highest rank
            int before = FMeta.GetRank(FApp.PlayerMeta.RankedScore - mScoreDelta);
            int after = FMeta.GetRank(FApp.PlayerMeta.RankedScore);
            bool isRankHighest = FApp.PlayerMeta.RankedScore == FApp.PlayerMeta.PeakScore;
            bool isRankUp = before != after;
            if (isRankHighest && isRankUp) {
                mSeasonHighRankLabel.SetParent(this);
                mSeasonHighRankLabel.DockOutside(
                    mRankScoreLabel, OuterDock.Right, new Vector2(mSize.x, 96f));
                // Starts hidden and fades in over 0.1 s; clearing actions first stops any earlier
                // fade.
                mSeasonHighRankLabel.Alpha = 0f;
                mSeasonHighRankLabel.RemoveAllActions();
                mSeasonHighRankLabel.AddAction(new FEntityActionSequence(
                    new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1f)));
            }
        }

        // The level-up effect plays at the bar's center whether or not a season high was reached.
        mRankUpFX.SetParent(this);
        mRankUpFX.DockInside(mRankProgress, InnerDock.Center, new Vector2(1, 1));
        mRankUpFX.MoveToBottom();
    }
}

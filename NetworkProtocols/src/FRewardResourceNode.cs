/*
 * Shows a gold or gems reward as a labelled pile icon that can spin, play an effect prefab and
 * move between stored positions, then drains the reward into the HUD counters. Setup picks the
 * icon and label text for the resource. StartDrain sets mDraining, which HandleUpdate reads every
 * frame to refresh the label and both HUD resource displays and to launch icons toward the HUD
 * label. HandleUpdate is hooked to Futile's update signal only while the node is on stage. A timed
 * action on the label ends the drain after 2 s, and 0.5 s later it removes the effect and runs the
 * completion callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class FRewardResourceNode : FNode {
    /// <summary>
    /// Icons launch only during the first cProjectileTime seconds of a drain, at most one per frame
    /// and never within cMinProjectileInterval of the previous one.
    /// </summary>
    protected const float cMinProjectileInterval = 0.1f; // Don't send too many at once
    protected const float cProjectileTime = 1.5f;
    /// <summary>
    /// Positions for MoveToPosition, created on the first AddPosition call.
    /// </summary>
    protected List<Vector2> Positions;

    protected FNode mResourceIconHolder;
    protected FLabel mResourceLabel;
    protected FSprite mResourceIcon;
    protected FGameObjectNode mFX;
    protected bool mDraining;
    /// <summary>
    /// The resource total read from the player when the drain starts; the HUD shows this minus
    /// RewardQuantity.
    /// </summary>
    protected int mEndQuantity;
    protected float mLastProjectileSpawn;
    protected float mProjectileStartTime;

    protected Vector2 mSize = Vector2.zero;
    protected string mResourceName = string.Empty;

    public FRewardResourceNode(string name) : base(name) {
        // we are an empty node
        mResourceLabel = new FLabel(Name + ".GoldLabel", "DefaultStyleStroke", "[Resource]", 72f, false);
        mResourceLabel.Color = FColorNames.Get("UIEmphasis");
        mResourceLabel.SetParent(this);

        mResourceIconHolder = new FNode(Name + ".ResourceIconHolder");
        mResourceIconHolder.ExpandToFill(this);
        mResourceIconHolder.SetParent(this);

        // Clipping keeps the pile icon inside the holder's bounds.
        mResourceIconHolder.ClipToExtents = true;
    }

    public Vector2 Size {
        get { return mSize; }
    }

    public int RewardQuantity { get; set; }

    /// <summary>
    /// Returns false when there is no player meta or the resource is neither Gold nor Gems; in
    /// either case nothing is laid out. Each successful call builds a new icon sprite.
    /// </summary>
    public bool Setup(Vector2 size, string resourceName, int quantity) {
        if (FApp.PlayerMeta == null) {
            return false;
        }

        mSize = size;
        mResourceName = resourceName;

        if (mResourceName == "Gold") {
            mResourceIcon = new FSprite(Name + ".ResourceIcon", "StoreGoldPile.png");
        } else if (mResourceName == "Gems") {
            mResourceIcon = new FSprite(Name + ".ResourceIcon", "StoreGemsPile3.png");
        } else {
            return false;
        }

        // Clears stored positions so a reused node starts with none.
        if (Positions != null) {
            Positions.Clear();
        }

        // The icon area is centered and is the node size less 60 in height; the label sits in a
        // top band half the node's width tall.
        mResourceIconHolder.DockInside(this, InnerDock.Center, mSize - new Vector2(0, 60));
        mResourceIconHolder.MoveToBottom();

        mResourceIcon.SetParent(mResourceIconHolder);
        mResourceIcon.ExpandToFill(this);

        mResourceLabel.DockInside(this, InnerDock.Top, new Vector2(mSize.x, mSize.x/2));
        mResourceLabel.MoveToTop();

        if (mResourceName == "Gold") {
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gold", quantity);
        } else if (mResourceName == "Gems") {
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gems", quantity);
        }

        RewardQuantity = quantity;
        return true;
    }

    /// <summary>
    /// Without player meta, the callback runs at once and nothing drains.
    /// </summary>
    public void StartDrain(System.Action drainCompleteAction) {
        if (FApp.PlayerMeta == null) {
            if (drainCompleteAction != null) {
                drainCompleteAction();
            }

            return;
        }

        if (mResourceName == "Gold") {
            mEndQuantity = FApp.PlayerMeta.Gold;
        } else if (mResourceName == "Gems") {
            mEndQuantity = FApp.PlayerMeta.Gems;
        }

        mDraining = true;

        // Drain frames run for 2 s; after 0.5 s more, the effect is cleaned up and the callback
        // runs, 2.5 s after this call.
        FEntityActionSequence seq = new FEntityActionSequence(
            new FEntityActionDelay(2f),
            new FEntityActionCallMethod(() => { mDraining = false; }),
            new FEntityActionDelay(0.5f),
            new FEntityActionCallMethod(
                () => {
                    FNode.Cleanup(mFX);
                    if (drainCompleteAction != null) {
                        drainCompleteAction();
                    }
                }));
        mResourceLabel.AddAction(seq);

        // A last-spawn time of zero lets the interval check pass on the first drain frame once
        // game time exceeds 0.1 s.
        mLastProjectileSpawn = 0;
        mProjectileStartTime = Time.time;
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // The update callback is registered here and removed in HandleRemovedFromStage, so
        // HandleUpdate runs only while on stage.
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if (!mDraining) {
            return;
        }

        // RewardQuantity is read every frame, so the HUD counters show mEndQuantity minus what is
        // left: an end total of 500 with 120 left shows 380. With nothing left, the label shows
        // the resource name instead of an amount.
        if (mResourceName == "Gold") {
            mResourceLabel.Text = RewardQuantity > 0
                ? FLoc.Format("RewardReveal.Gold", RewardQuantity)
                : FLoc.GetString("Resource.Gold.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
        } else if (mResourceName == "Gems") {
            mResourceLabel.Text = RewardQuantity > 0
                ? FLoc.Format("RewardReveal.Gems", RewardQuantity)
                : FLoc.GetString("Resource.Gems.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
        } else if (mResourceName == "Ink") {
            mResourceLabel.Text = RewardQuantity > 0
                ? FLoc.Format("RewardReveal.Ink", RewardQuantity)
                : FLoc.GetString("Resource.Ink.VisibleName");
            FApp.HUD.PageRewards.ResourceNode.SetDisplayInks(mEndQuantity - RewardQuantity);
            FApp.HUD.PageBlade.ResourceNode.SetDisplayInks(mEndQuantity - RewardQuantity);
        }

        // Within the first 1.5 s of the drain and more than 0.1 s after the last spawn, a coin
        // flip decides each frame whether to launch one icon.
        if ((Time.time - mProjectileStartTime < cProjectileTime) &&
            (Time.time - mLastProjectileSpawn > cMinProjectileInterval) && FRandom.Generic.RandBool()) {
            SpawnProjectile();
        }
    }

    protected void SpawnProjectile() {
        string spriteName = string.Empty;
        Vector2 target = Vector2.zero;

        if (mResourceName == "Gold") {
            spriteName = "IconGold.64.png";
            var goldlabel = FApp.HUD.PageRewards.ResourceNode.GoldLabel;
            // The target is the HUD label's position in global space.
            target = goldlabel.Parent.LocalToGlobal(goldlabel.Position);
        } else if (mResourceName == "Gems") {
            spriteName = "IconGems.64.png";
            var gemslabel = FApp.HUD.PageRewards.ResourceNode.GemsLabel;
            target = gemslabel.Parent.LocalToGlobal(gemslabel.Position);
        }

        var proj = new FSprite(spriteName);
        // Parented to the rewards page rather than this node. It is placed at this node's center
        // with a random offset of up to half the width across and 20 units up or down.
        proj.SetParent(FApp.HUD.PageRewards);
        proj.DockInside(this, InnerDock.Center, 64f, 64f,
            FRandom.Generic.RangeFloat(-mSize.x/2f, mSize.x/2f), FRandom.Generic.RangeFloat(-20f, 20f));

        // Rises 150 units over 0.15 s, then tweens x and y toward the target over 0.3 s, with a
        // vertical ease picked at random.
        FEntityActionSequence seq = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.15f, "y", proj.Position.y + 150f, GoEaseType.QuadOut),
            new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.3f, "y", target.y,
                    FRandom.Generic.RandBool() ? GoEaseType.SineIn : GoEaseType.SineOut),
                new FEntityActionTweenPropertyToFloat(0.3f, "x", target.x, GoEaseType.QuadIn)));
        proj.AddAction(seq);

        // The 0.45 s delay equals the 0.15 s rise plus the 0.3 s flight, so the icon is removed as
        // it arrives.
        FGameUtil.DelayExecute(0.45f, () => FNode.Cleanup(proj));

        mLastProjectileSpawn = Time.time;
    }

    public void StartSpin(bool randomizeStart) {
        if (randomizeStart) {
            mResourceIcon.Rotation = FRandom.Generic.RangeFloat(0f, 360f);
        }
        // A count of -1 repeats without end: one full turn every 0.4 s until StopSpin.
        mResourceIcon.AddAction(new FEntityActionRepeat(-1, new FEntityActionTweenPropertyByFloat(0.4f, "Rotation", 360f)));
    }

    public void StopSpin() {
        // Removes every action on the icon, so the rotation stops wherever it is.
        mResourceIcon.RemoveAllActions();
    }

    public void StartFX(string prefabName) {
        // Any previous effect is cleaned up before a new one is made, so the node holds at most
        // one.
        if (mFX != null) {
            FNode.Cleanup(mFX);
            mFX = null;
        }

        mFX = new FGameObjectNode(prefabName);
        mFX.SetParent(this);
        mFX.ExpandToFill(this);
    }

    public void AddPosition(Vector2 pos) {
        if (Positions == null) {
            Positions = new List<Vector2>(4);
        }

        Positions.Add(pos);
    }

    public Vector2 GetPosition(int index) {
        // With no list or an index past the end, this returns the zero vector, so MoveToPosition
        // tweens the node to the origin.
        if (Positions == null || index >= Positions.Count) {
            return default(Vector2);
        }

        return Positions[index];
    }

    public void MoveToPosition(int index, float time = .3f) {
        var pos = GetPosition(index);

        // Tweens to the stored position over the given time, 0.3 s by default.
        AddAction(new FEntityActionTweenPropertyToVector2(time, "Position", pos));
    }
}

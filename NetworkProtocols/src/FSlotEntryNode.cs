/*
 * Builds a card slot from a black square sprite sized to the slot and centered in this node.
 * Optional effect nodes can be switched on beneath and above it.
 */
using UnityEngine;

public class FSlotEntryNode : FNode
{
    protected Vector2 mSlotSize = Vector2.zero;
    protected string mUnderFX = string.Empty;
    protected string mOverFX = string.Empty;

    /// <summary>
    /// Null until ShowFXUnder or ShowFXOver creates them, using the effect names passed to the
    /// constructor.
    /// </summary>
    public FGameObjectNode mCardSlotFXUnder;
    public FSprite mCardSlot;
    public FGameObjectNode mCardSlotFXOver;

    public FSlotEntryNode(Vector2 slotSize, string underFX, string overFX)
        : base()
    {
        mSlotSize = slotSize;
        mUnderFX = underFX;
        mOverFX = overFX;

        mCardSlot = new FSprite(Name + ".CardSlot", "BlackSquare.png");
        mCardSlot.SetParent(this);
        mCardSlot.DockInside(this, InnerDock.Center, slotSize);
    }

    public void SetSprite(string sprite)
    {
        if (mCardSlot != null)
        {
            mCardSlot.SetSprite(sprite);
        }
    }

    /// <summary>
    /// Showing always rebuilds: any existing effect node is cleaned up and a new one is made from
    /// mUnderFX. Calling this twice with true therefore leaves one fresh effect, not two. Hiding
    /// cleans up and leaves the field null.
    /// </summary>
    public void ShowFXUnder(bool visible)
    {
        if (mCardSlotFXUnder != null || !visible)
        {
            Cleanup(mCardSlotFXUnder);
            mCardSlotFXUnder = null;
            if (!visible) return;
        }

        mCardSlotFXUnder = new FGameObjectNode(mUnderFX);
        if (visible)
            mCardSlotFXUnder.SetParent(this);
        mCardSlotFXUnder.DockInside(this, InnerDock.Center, 1, 1, 0f);
        // Moved to the bottom so it is ordered beneath the card slot sprite.
        mCardSlotFXUnder.MoveToBottom();
    }

    /// <summary>
    /// Follows the same rebuild-on-show rule as ShowFXUnder, but builds from mOverFX and moves the
    /// node to the top, above the card slot.
    /// </summary>
    public void ShowFXOver(bool visible)
    {
        if (mCardSlotFXOver != null || !visible)
        {
            Cleanup(mCardSlotFXOver);
            mCardSlotFXOver = null;
            if (!visible) return;
        }

        mCardSlotFXOver = new FGameObjectNode(mOverFX);
        if (visible)
            mCardSlotFXOver.SetParent(this);
        mCardSlotFXOver.DockInside(this, InnerDock.Center, 1, 1, 0f);
        mCardSlotFXOver.MoveToTop();
    }
}

/*
 * Builds a deck-builder entry node for one prototype card, made of a collider, the card icon
 * clipped by a mask chosen from the card type, and a border whose sprite follows the card's tag
 * and whose tint follows its rarity. All the work happens in the constructor. The size drives the
 * extents, each child's fill and the icon scale. A null card still yields a node, with the default
 * icon, no mask and the Spell border.
 */
using System;
using System.Linq;
using UnityEngine;
using Galdatro.Core;
using TangoSim;

public class FDeckBuilderDeckEntryFake : FNode
{
    #region Local Members 

    // Simulator
    protected FSimProtoCard mSimProtoCard;

    // Sub Controls and nodes
    protected FUICollider mCollider;

    protected FMaskedSprite mCardIcon;
    protected FSprite mCardIconBorder;

    protected Vector2 mSize = Vector2.zero;

    #endregion
    #region Public Methods

    public FDeckBuilderDeckEntryFake(FNode parentNode, FSimProtoCard simProtoCard, Vector2 size)
    {
        mSize = size;
        mSimProtoCard = simProtoCard;

        SetParent(parentNode);
        // Extents are centered on the node's origin, so a size of (100, 202) spans x from -50 to
        // 50 and y from -101 to 101.
        SetExtents(-size.x / 2.0f, -size.y / 2.0f, size.x, size.y);

        mCollider = new FUICollider("DeckBuilderCardEntryFake.", false);
        mCollider.SetParent(this);
        mCollider.ExpandToFill(this, 0.0f, 0.0f);

        // Card Icon
        string iconImage = "Crate.png";
        // Crate.png is kept when the card is null or its icon fails FCoreUtil.Valid.
        if (mSimProtoCard != null && FCoreUtil.Valid(simProtoCard.Icon))
        {
            iconImage = simProtoCard.Icon;
        }
        
        mCardIcon = new FMaskedSprite(Name + ".CardIcon", iconImage);
        mCardIcon.SetParent(this);
        mCardIcon.ExpandToFill(this, 0.0f, 0.0f);

        // Set the mask for it
        if (mSimProtoCard != null)
        {
            string strMaskIcon = mSimProtoCard.GetCardTypeString() + "Mask.png";
            // Only a gear mask name is swapped for its skinny variant, so GearMask.png becomes
            // GearMaskSkinny.png.
            strMaskIcon = strMaskIcon.Replace("GearMask", "GearMaskSkinny");
            mCardIcon.SetMask(strMaskIcon);
        }

        // Card Icon border
        mCardIconBorder = new FSprite(Name + ".CardIconBorder", "BlackSquare.png");
        mCardIconBorder.SetParent(this);
        mCardIconBorder.ExpandToFill(this, 0.0f, 0.0f);

        string typeKind = string.Empty;
        // SummonCard is checked before GearCard, so a card with both tags gets the Hero border,
        // and any other card gets Spell.
        if (mSimProtoCard != null && mSimProtoCard.IsTag("SummonCard"))
        {
            typeKind = "Hero";
        }
        else if (mSimProtoCard != null && mSimProtoCard.IsTag("GearCard"))
        {
            typeKind = "Gear";
        }
        else
        {
            typeKind = "Spell";
        }

        mCardIconBorder.SetSprite("Rarity_Border_" + typeKind + ".png");

        // Rarity 0 or any value outside 1 to 4 sets the border white, while a negative rarity or a
        // null card leaves the border color unchanged.
        if (mSimProtoCard != null && mSimProtoCard.Rarity >= 0)
        {
            Color colorCardRarity = Color.white;

            switch (mSimProtoCard.Rarity)
            {
                // Uncommon
                case 1:
                    colorCardRarity = new Color(0x4F / 255.0f, 0xD9 / 255.0f, 0x29 / 255.0f);
                    break;
                // Rare
                case 2:
                    colorCardRarity = new Color(0 / 255.0f, 209 / 255.0f, 255 / 255.0f);
                    break;
                // Epic
                case 3:
                    colorCardRarity = new Color(183 / 255.0f, 59 / 255.0f, 253 / 255.0f);
                    break;
                // Legendary
                case 4:
                    colorCardRarity = new Color(255 / 255.0f, 0xD8 / 255.0f, 0 / 255.0f);
                    break;

            }

            mCardIconBorder.Color = colorCardRarity;
        }

        // Scales the measured 206x176 icon to the entry height, so a 101-high entry gives a 103x88
        // icon.
        Vector2 maxIconSize = new Vector2(206, 176) * (size.y / 202.0f); //This is measured from the Icon graphic assuming the card size is 202(given in designers sketches)
        mCardIcon.DockInside(this, InnerDock.Center, maxIconSize, 0.0f, -4.0f);

    }

    #endregion
}

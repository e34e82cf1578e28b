/*
 * Builds one row of a social player list: a sliced background, a presence dot, an avatar, the
 * player's name, a level star, a rank icon, an info label and a details button, all parented to
 * the row. The constructor only creates the child widgets with empty text. Layout places them, and
 * SetSocialPlayerData fills them from one SocialPlayerData entry. The details button calls
 * HandleButtonDetails, which does nothing here and is left for subclasses to override.
 */
using UnityEngine;

public class FSocialPlayerListItem : FUIScrollListItem
{
    public FSocialPlayerListItem(string name) : base()
    {
        Name = name;
        mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle.png");
        mBackground.ExpandToFill(this);
        mBackground.SetParent(this);
        mBackground.MoveToBottom();

        mSocialRank = new FLabel(Name + ".SocialRank", "DefaultStyle", string.Empty, 40.0f, false, false, false);
        mSocialRank.SetParent(this);

        mPresence = new FSprite(Name + ".Presence", "ButtonOn.png");
        mPresence.SetParent(this);

        mAvatar = new Assets.Scripts.FUIAvatar(Name + ".Avatar");
        mAvatar.SetParent(this);

        mDisplayName = new FLabel(Name + ".DisplayName", "DefaultStyle", string.Empty, 40.0f, false, false, true);
        mDisplayName.SetParent(this);
        mDisplayName.Justify(FNode.Sides.Left, FNode.Sides.Top);

        mMemberLevelIcon = new FSprite(Name + ".LevelIcon", "IconStar.96.png");
        mMemberLevelIcon.SetParent(this);

        mMemberLevel = new FLabel(Name + ".Level", "DefaultStyleStroke", string.Empty, 48.0f, false, false, false);
        mMemberLevel.SetParent(this);

        mMemberRankIcon = new FSprite(Name + ".RankIcon", "IconRank.96.png");
        mMemberRankIcon.SetParent(this);

        mMemberRank = new FLabel(Name + ".Rank", "DefaultStyleStroke", string.Empty, 48.0f, false, false, false);
        mMemberRank.SetParent(this);

        mDisplayInfo = new FLabel(Name + ".DisplayInfo", "DefaultStyle", string.Empty, 40.0f, false, false, true);
        mDisplayInfo.SetParent(this);
		mDisplayInfo.Justify(FNode.Sides.Right, FNode.Sides.Top);

        // The button's click is routed to the virtual HandleButtonDetails, so a subclass changes
        // the action by overriding that method rather than by rewiring the button.
        mDetailsButton = FUI.Buttons.AllocateStandardButton2("Social.PlayerItem.ButtonDetails", HandleButtonDetails);
        mDetailsButton.SetBackground("SpindleButtonBlue.png");
        mDetailsButton.SetParent(this);
    }

    /// <summary>
    /// The body is empty and does not call the base implementation, so the parent collider passed
    /// in is ignored by this row.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }

    /// <summary>
    /// Every size except the fixed label, icon and button sizes comes from ItemSize.y, so the row
    /// height must be set before this runs. For example, with a height of 100 the avatar is 92x92,
    /// the presence dot is 50x50 and the level icon is 100x96.
    /// </summary>
    public override void Layout()
    {
        float internalSpacing = 8.0f;
        float avatarSize = ItemSize.y - internalSpacing;
        float spacingPlusAvatar = (internalSpacing * 2);

        Vector2 avatarSizeV2 = new Vector2(avatarSize, avatarSize);
        Vector2 presenceSize = new Vector2(ItemSize.y / 2, ItemSize.y / 2);
        Vector2 levelSize = new Vector2(ItemSize.y, ItemSize.y - 4.0f);
        Vector2 smallIconSize = new Vector2(96, 96);
        Vector2 labelSize = new Vector2(360, 80);

        // Each DockOutside call places a widget relative to the one docked just before it, so this
        // order matters: moving or removing a widget in the chain shifts everything to its right.
        mSocialRank.DockInside(this, InnerDock.Left, smallIconSize);
        mPresence.DockOutside(mSocialRank, OuterDock.Right, presenceSize, -16);
        mAvatar.DockOutside(mPresence, OuterDock.Right, avatarSizeV2, spacingPlusAvatar);
        // The avatar is given the same size it was docked with, so that its own contents are laid
        // out to fill that space.
        mAvatar.Layout(avatarSizeV2);
        mDisplayName.DockOutside(mAvatar, OuterDock.Right, labelSize, spacingPlusAvatar);

        mMemberLevelIcon.DockOutside(mDisplayName, OuterDock.Right, levelSize, internalSpacing * 2.0f, -1.0f);
        mMemberLevel.DockInside(mMemberLevelIcon, InnerDock.Center, levelSize, 0.0f, 1.0f);

        mMemberRankIcon.DockOutside(mMemberLevelIcon, OuterDock.Right, smallIconSize, internalSpacing * 4.0f, -1.0f);
        mMemberRank.DockInside(mMemberRankIcon, InnerDock.Center, smallIconSize, 0.0f, 1.0f);
        // The info label follows the rank icon, but the details button is docked separately
        // against the right edge of the row, so a long info label can overlap it.
        mDisplayInfo.DockOutside(mMemberRankIcon, OuterDock.Right, labelSize, 50.0f);

		mDetailsButton.DockInside(this, InnerDock.Right, cButtonSize, -20.0f);
    }

    /// <summary>
    /// The entry is stored in mSocialEntry, so a subclass can read it later, for example when the
    /// details button is pressed.
    /// </summary>
    public void SetSocialPlayerData(SocialPlayerData entry)
    {
        mSocialEntry = entry;

        // Only the offline and online states set a colour. Any other presence value keeps whatever
        // colour the dot already had, which can be left over from an earlier entry if the row is
        // reused.
        switch (entry.Presence)
        {
            case NetworkProtocols.ePlayerPresence.PlayerPresence_Offline:
                mPresence.Color = Color.grey;
                break;

            case NetworkProtocols.ePlayerPresence.PlayerPresence_Online:
                mPresence.Color = Color.green;
                break;
        }

        mDisplayName.Text = mSocialEntry.SocialName;

        if (mSocialEntry.IsMe)
        {
            mDisplayName.Color = FColorNames.Get("UIEmphasis");
        }
        else
        {
            mDisplayName.Color = Color.white;
        }

        // For the local player, the level is read live from FApp.PlayerMeta when it exists, so it
        // can differ from the level stored in the entry.
        if (mSocialEntry.IsMe && FApp.PlayerMeta != null)
        {
            mMemberLevel.Text = FApp.PlayerMeta.PlayerLevel.ToString();
        }
        else
        {
            mMemberLevel.Text = entry.Level.ToString();
        }

        mAvatar.SetData(entry.AvatarName);

        int tier;
		// One call turns the ranked score into both the rank icon's sprite name and, through the
		// out parameter, the tier number shown on top of the icon.
		string iconName = TangoMeta.FMeta.GetPregameRankIconForRankedScore(entry.RankedScore, out tier);
        mMemberRankIcon.SetSprite(iconName);
        mMemberRank.Text = tier.ToString();
    }

    public virtual void HandleButtonDetails(FUIButton button, FTouch touch)
    {
        // subclasses to handle it
    }

    protected FSlicedSprite mBackground;
    protected FLabel mSocialRank;
    protected FSprite mPresence;
    protected Assets.Scripts.FUIAvatar mAvatar;
    protected FLabel mDisplayName;
    protected FSprite mMemberLevelIcon;
    protected FLabel mMemberLevel;
    protected FSprite mMemberRankIcon;
    protected FLabel mMemberRank;
    protected FLabel mDisplayInfo;
    protected FUIButton mDetailsButton;

    protected SocialPlayerData mSocialEntry;

    protected static readonly Vector2 cButtonSize = new Vector2(200.0f, 80.0f);
}

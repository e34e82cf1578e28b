/*
 * A scroll-list row for an incoming friend request. The constructor builds the label, avatar,
 * name, guild, rank and accept/reject buttons. Layout chains these left to right from the "NEW"
 * label, with the buttons docked from the right edge. SetData fills the row from a
 * FriendRequestItem and keeps that entry. The button handlers send accept or deny for the entry's
 * account, so SetData must run before either button is pressed.
 */
using System.Collections.Generic;
using NetworkProtocols;
using TangoMeta;
using UnityEngine;

public class FFriendsFriendRequestItem : FUIScrollListItem
{
    protected FLabel mItemLabel;
    protected FSprite mBottomBorderSprite;

    protected FUIButton mAcceptButton;
    protected FUIButton mRejectButton;

    protected FSprite mAvatar;
    protected FSlicedSprite mAvatarFrame;

    protected FLabel mName;

    protected FLabel mGuildFullName;
    protected FLabel mSeasonRank;
    protected FSprite mSeasonRankIcon;

    protected FriendRequestItem mFriendRequestItem;
    /// <summary>
    /// Both buttons use this 200×100 size.
    /// </summary>
    private Vector2 mButtonSize = new Vector2(200, 100);

    public FFriendsFriendRequestItem(string name)
    {
        Name = name;

        mItemLabel = new FLabel(Name + ".Label", "DefaultStyle", " NEW ", 48, true, false, false);
        mItemLabel.SetParent(this);
        mItemLabel.Color = FUI.Colors.UIEmphasis;
        mBottomBorderSprite = new FSprite(Name + ".BottomBorderSprite", "LeaderBoardDivider.png");
        mBottomBorderSprite.SetParent(this);

        mAcceptButton = FUI.Buttons.AllocateStandardButton2("Friends.FriendRequest.AcceptButton", HandleAcceptFriendRequest);
        mAcceptButton.SetBackground("SpindleButtonGreen.png");
        mAcceptButton.SetParent(this);

        mRejectButton = FUI.Buttons.AllocateStandardButton2("Friends.FriendRequest.RejectButton", HandleDenyFriendRequest);
        mRejectButton.SetBackground("SpindleButtonRed.png");
        mRejectButton.SetParent(this);

        mAvatar = new FSprite(Name + ".Avatar", "Centurion.png");
        mAvatar.SetParent(this);

        mAvatarFrame = new FSlicedSprite(Name + ".AvatarFrame", "FrameAvatar.png");
        mAvatarFrame.SetParent(this);

        mName = new FLabel(Name + ".Name", "DefaultStyleLight", string.Empty, 48, true, false, false);
        mName.SetParent(this);
        mName.Justify(FNode.Sides.Left, FNode.Sides.Bottom);

        mGuildFullName = new FLabel(Name + ".Rank", "DefaultStyleLight", string.Empty, 48, true, false, false);
        mGuildFullName.SetParent(this);

        mSeasonRankIcon = new FSprite(Name + ".RankIcon", "IconRank.96.png");
        mSeasonRankIcon.SetParent(this);

        mSeasonRank = new FLabel(Name + ".Rank", "DefaultStyleStroke", string.Empty, 48, true, false, false);
        mSeasonRank.SetParent(this);
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }

    public override void Layout()
    {
        int offset = 8;
        Vector2 offsetVec = new Vector2(offset, offset);
        // Both components equal half the row height; only x is used, as extra gap after the
        // avatar.
        Vector2 avatarPos = new Vector2(ItemSize.y / 2, ItemSize.y / 2);
        Vector2 socialPresenceSize = new Vector2(92f, 92f);
        Vector2 nameAndGuildSize = new Vector2(300, 80f);
        // Example: a 120-high row gives a 120×102 avatar and, with the 8 offset, a 128×110 frame.
        Vector2 avatarSize = new Vector2(ItemSize.y, ItemSize.y * 0.85f);

        // Each element docks against the one placed before it, so this order has to be kept for
        // the positions to chain correctly.
        mItemLabel.DockInside(this, InnerDock.MiddleLeft, socialPresenceSize, 0f, 0f);
        mAvatarFrame.DockOutside(mItemLabel, OuterDock.RightMiddle, new Vector2(avatarSize.x + offset, avatarSize.y + offset), 20, 2);
        mAvatar.DockInside(mAvatarFrame, InnerDock.Center, avatarSize, 0f, -2);
        // The name's gap is the offset plus half the row height, so a 120-high row gives 68.
        mName.DockOutside(mAvatar, OuterDock.RightMiddle, nameAndGuildSize, offset + avatarPos.x, 2);
        mGuildFullName.DockOutside(mName, OuterDock.RightMiddle, nameAndGuildSize, 20, 0f);
        mSeasonRankIcon.DockOutside(mGuildFullName, OuterDock.RightMiddle, socialPresenceSize, 32, -1);
        mSeasonRank.DockInside(mSeasonRankIcon, InnerDock.Center, socialPresenceSize);
        // Reject sits at the right edge and accept docks to its left, so moving reject moves both.
        mRejectButton.DockInside(this, InnerDock.MiddleRight, mButtonSize, 0f, 5);
        mAcceptButton.DockOutside(mRejectButton, OuterDock.LeftBottom, mButtonSize, 0f, 0);
        // A full-width, 5-high divider under the row.
        mBottomBorderSprite.DockOutside(this, OuterDock.Bottom, new Vector2(ItemSize.x, 5), 0, 0);
    }

    public void SetData(FriendRequestItem entry)
    {
        mFriendRequestItem = entry;

        // When no icon is returned the sprite is left unchanged, so a reused row keeps its
        // previous image.
        string avatarIcon = FMeta.AvatarManager.GetAvatarIcon(mFriendRequestItem.AvatarDBID);
        if (!string.IsNullOrEmpty(avatarIcon))
        {
            mAvatar.SetSprite(avatarIcon);
        }

        // The stored player name is XML-unescaped before conversion to its display form.
        mName.Text = FPlayerMeta.GetUserFriendlyName(FCoreUtil.UnEscapeXML(mFriendRequestItem.PlayerName));
        mName.Color = Color.white;

        if (!string.IsNullOrEmpty(mFriendRequestItem.GuildName) && !string.IsNullOrEmpty(mFriendRequestItem.GuildTag))
        {
            mGuildFullName.Text = FLoc.Format("Guild.List.Name", mFriendRequestItem.GuildTag, mFriendRequestItem.GuildName);
        }
        else
        {
            // Cleared explicitly so a reused row does not keep a previous request's guild.
            mGuildFullName.Text = string.Empty;
        }
        int RankLevel;
        // One call returns both the icon and the rank level for the ranked score, and the level is
        // shown over the icon.
        string temp = FMeta.GetPregameRankIconForRankedScore(this.mFriendRequestItem.RankedScore, out RankLevel);
        mSeasonRankIcon.SetSprite(temp);
        mSeasonRank.Text = RankLevel.ToString();
    }

    private void HandleDenyFriendRequest(FUIButton arg1, FTouch arg2)
    {
        // Sends the stored entry's account id.
        FApp.SocialManager.SendDenyFriendRequest(mFriendRequestItem.AccountSUID);
    }

    private void HandleAcceptFriendRequest(FUIButton arg1, FTouch arg2)
    {
        FApp.SocialManager.SendAcceptFriendRequest(mFriendRequestItem.AccountSUID);
    }
}

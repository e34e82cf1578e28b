/*
 * A friend-list row that adds a small corner icon to the base social player row. It fills itself
 * from a friend entry combined with optional matching social-platform data, and opens a details
 * page when its details button is pressed.
 */
using System.Collections.Generic;
using Assets.Scripts;
using NetworkProtocols;

public class FFriendsFriendItem : FSocialPlayerListItem
{
    protected FSprite mFacebookSocialIcon;
    public FFriendsFriendItem(string name) : base(name)
    {
        mFacebookSocialIcon = new FSprite(Name + ".FacebookSocialIcon", "FacebookSocialIcon.png");
        mFacebookSocialIcon.SetParent(this);
    }

    public override void Layout()
    {
        base.Layout();
        // Runs after base.Layout so the avatar is already placed before the 36×36 icon docks into
        // its bottom-right corner.
        mFacebookSocialIcon.DockInside(mAvatar, InnerDock.BottomRight, 36f, 36f, 6, 0f);
    }

    public void SetData(int friendRank, FriendItem entry, SocialPlayerData facebookFriend)
    {
        SocialPlayerData data = SocialPlayerData.Create(entry, facebookFriend);
        SetSocialPlayerData(data);
        mSocialRank.Text = friendRank.ToString();
        // Guild text replaces the display info only when both name and tag are present; otherwise
        // the value from SetSocialPlayerData stays.
        if (!string.IsNullOrEmpty(mSocialEntry.GuildName) && !string.IsNullOrEmpty(mSocialEntry.GuildTag))
        {
            mDisplayInfo.Text = FLoc.Format("Guild.List.Name", mSocialEntry.GuildTag, mSocialEntry.GuildName);
            mDisplayInfo.Color = FColorNames.Get("UIDetailGuild");
        }
        // The icon is hidden on the row for the player's own entry.
        mFacebookSocialIcon.Visible = !mSocialEntry.IsMe;
    }

    public override void HandleButtonDetails(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageFriendDetails page = new FPageFriendDetails();
        page.SetData(mSocialEntry);
        FApp.HUD.PushPage(page, true, false);
    }

    internal ulong GetAccountSUID() {
        return mSocialEntry.AccountSUID;
    }
}

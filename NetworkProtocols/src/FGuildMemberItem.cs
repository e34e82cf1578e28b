/*
 * Shows a guild member as a social-player row. SetData turns a GuildMemberEntry into
 * SocialPlayerData for the base row and then replaces the info line with the member's localized
 * rank. Layout hides the social rank, and the details button opens a member-details page for the
 * stored entry.
 */
using NetworkProtocols;

using UnityEngine;

using TangoMeta;

public class FGuildMemberItem : FSocialPlayerListItem
{
    public ulong AccountSUID
    {
        get{ return mSocialEntry.AccountSUID;}
    }
    public FGuildMemberItem(string name)
        : base(name)
    {
    }

    public override void Layout()
    {
        base.Layout();
        // The rank is hidden after the base layout runs, so this setting is applied last.
        mSocialRank.Visible = false;
    }

    public void SetData(GuildMemberEntry entry)
    {
        // The avatar ID is resolved to an icon name, and the level and ranked score are cast to
        // int.
        SocialPlayerData playerData = new SocialPlayerData()
        {
            AccountSUID = entry.AccountSUID,
            PlayerName = entry.Name,
            AvatarName = FMeta.AvatarManager.GetAvatarIcon(entry.AvatarDBID),
            GuildID = entry.GuildID,
            GuildTag = entry.GuildTag,
            GuildName = entry.GuildName,
            MemberRank = entry.MemberRank,
            Presence = entry.Presence,
            Level = (int)entry.PlayerLevel,
            RankedScore = (int)entry.RankedScore
        };
        SetSocialPlayerData(playerData);

        // The localization key ends with the rank's string form, so each rank value needs its own
        // "Guild.Member.Rank." entry.
        mDisplayInfo.Text = FLoc.GetString("Guild.Member.Rank."+playerData.MemberRank);
        mDisplayInfo.Color = FColorNames.Get("UIBody");
    }
    
    public override void HandleButtonDetails(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        var page = new FPageGuildMemberDetails();
        page.SetData(mSocialEntry);
        FApp.HUD.PushPage(page);
    }
}

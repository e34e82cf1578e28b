/// <summary>
/// Holds one player's social profile: account ID, in-game and Facebook names, avatar, guild,
/// presence, level, rank and ranked score. SocialName returns the Facebook name, or the player name
/// when that is null or empty. IsMe compares the account ID with the meta connection's account on
/// each read. Create merges a server friend entry with an optional Facebook friend and leaves
/// GuildID and MemberRank at their defaults. Without a Facebook friend, the Facebook ID stays 0 and
/// the name stays empty. With one, the Facebook ID is taken, and an atlas named after that ID
/// replaces the avatar icon. Clear resets only the Facebook fields.
/// </summary>
public class SocialPlayerData
{
    public SocialPlayerData()
    {
    }

    public bool IsMe
    {
        get
        {
            return FApp.MetaConnection.GetAccountId() == this.AccountSUID;
        }
    }

    public string SocialName
    {
        get
        {
            return string.IsNullOrEmpty(FacebookName) ? PlayerName : FacebookName;
        }
    }

    public ulong AccountSUID
    {
        get;
        set;
    }

    public string PlayerName
    {
        get;
        set;
    }

    public ulong FacebookID
    {
        get;
        set;
    }

    public string FacebookName
    {
        get;
        set;
    }

    public string AvatarName
    {
        get;
        set;
    }

    public ulong GuildID
    {
        get;
        set;
    }

    public string GuildTag
    {
        get;
        set;
    }

    public string GuildName
    {
        get;
        set;
    }

    internal static SocialPlayerData Create(NetworkProtocols.FriendItem entry, SocialPlayerData facebookFriend)
    {
        string avatarName = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(entry.AvatarDBID);
        ulong facebookID = 0;
        string facebookName = string.Empty;

        if(facebookFriend != null)
        {
            facebookID = facebookFriend.FacebookID;
            facebookName = facebookFriend.SocialName;

            if(Futile.AtlasManager.DoesContainAtlas(facebookFriend.FacebookID.ToString()))
            {
                avatarName = facebookFriend.FacebookID.ToString();
            }
        }

        SocialPlayerData playerData = new SocialPlayerData();

        playerData.AccountSUID = entry.AccountSUID;
        playerData.PlayerName = entry.PlayerName;
        playerData.FacebookName = facebookName;
        playerData.FacebookID = facebookID;
        playerData.AvatarName = avatarName;

        playerData.GuildTag = entry.GuildTag;
        playerData.GuildName = entry.GuildName;

        playerData.Presence = entry.Presence;
        playerData.Level = entry.Level;

        playerData.RankedScore = entry.RankedScore;

        return playerData;
    }

    public NetworkProtocols.ePlayerPresence Presence
    {
        get;
        set;
    }

    public int Level
    {
        get;
        set;
    }

    public NetworkProtocols.eGuildMemberRank MemberRank
    {
        get;
        set;
    }

    public int RankedScore
    {
        get;
        set;
    }

    internal void Clear()
    {
        FacebookID = 0;
        FacebookName = string.Empty;
    }
}

using System.Text;

#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine;
#else
using CoreImports;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;
#endif

public class FPageFriendDetails : FPageSocialPlayerDetails
{
    protected FUIButton mRemoveFriendButton;

    public FPageFriendDetails()
        : base("FriendDetails")
    {
        mTitleBar.Title = FLoc.GetString("FriendDetails.Title");

        mRemoveFriendButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.RemoveFriendButton", HandleRemoveFriendButton);
        mRemoveFriendButton.SetParent(mDialog);
        mRemoveFriendButton.SetBackground("SpindleButtonRed.png");
    }

    public override void SetData(SocialPlayerData entry)
    {
        // Facebook info is not stored in the friend list data base. If the player is a Facebook friend, this dialog displays that information as well
        SocialPlayerData facebookEntry = FApp.SocialManager.GetFacebookData(entry.AccountSUID);
        if (facebookEntry != null)
        {
            entry.FacebookName = facebookEntry.FacebookName;

            if (Futile.AtlasManager.DoesContainAtlas(facebookEntry.FacebookID.ToString()))
            {
                entry.AvatarName = facebookEntry.FacebookID.ToString();
            }
        }

        base.SetData(entry);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mRemoveFriendButton.DockInside(mBackground, InnerDock.SouthCenter, FPageSocialPlayerDetails.cDefaultButtonSize, 0, 32);
    }

    protected override void UpdateButtons()
    {
        if (mSocialEntry == null)
            return;

        mRemoveFriendButton.Visible = (mSocialEntry.FacebookID == 0) && (mSocialEntry.AccountSUID != FApp.MetaConnection.GetAccountId()); // Can only remove if NOT a facebook friend and NOT self
    }

    private void HandleRemoveFriendButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.SocialManager.SendRemoveFriend(mSocialEntry.AccountSUID);
    }
}

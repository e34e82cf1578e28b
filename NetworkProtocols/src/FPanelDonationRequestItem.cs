/*
 * A guild chat item for a card donation request, with a donate button. UpdatePanel takes a request
 * and returns false if it is null, its requester is no longer a guild member, or its card is
 * unknown. Otherwise it writes fulfilled, own or other-member text and hides the button for the
 * player's own request. For other requests it greys the button when donating isn't allowed.
 * Pressing donate re-checks the request and, on success, opens a picker of the player's eligible
 * shards; choosing one contributes a single shard. mIsMyRequest is only set by UpdatePanel, so the
 * press handler depends on it having run.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using NetworkProtocols;
using TangoMeta;
using TangoSim;

/// <summary>
/// A sub panel belonging to the guild chat panel
/// Something shows up when a member of the guild asks for a donation
/// </summary>
public class FPanelDonationRequestItem : FPanelChatItem
{
	protected FUIButton mDonateButton;
	/// <summary>
	/// False until UpdatePanel finds that the requester is this player.
	/// </summary>
	protected bool mIsMyRequest;
	
	public FPanelDonationRequestItem(DonationRequest request, string text, DateTime timeStamp) : base(text, timeStamp)
	{
		TheDonationRequest = request;
		
		// Use the root button class with these custom settings
		mDonateButton = new FUIButton("DonationButton");
		mDonateButton.SetBackground("SpindleButtonGreen.png");
		mDonateButton.SetText(FLoc.GetString("DonateButton"), "DefaultStyleLight", 48f, 0f);
		mDonateButton.AddHandleRelease(HandleButtonDonate);
		mDonateButton.SetParent(this);
		if (mTextLabel != null)
		{
			mTextLabel.JustificationY = Sides.Top;
		}
	}

	public DonationRequest TheDonationRequest { get; protected set; }
	
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}
	
	
	public override void Layout()
	{
		// The base sizes the label to its text; this then redocks it 64 in from the left and
		// applies a minimum height of 128. For example, text 90 high gives 128 and text 200 high
		// gives 200.
		base.Layout();
		mTextLabel.DockInside(this, InnerDock.Left, ItemSize, 64f, 0f);
		float height = 128f;
		if (!String.IsNullOrEmpty(mTextLabel.Text))
		{
			if (mTextLabel.TextHeight > height)
			{
				height = mTextLabel.TextHeight;
			}
		}
		ItemSize = new Vector2(ItemSize.x, height);
	}
	
	public bool UpdatePanel(DonationRequest request)
	{
		// This may not have the latest game potentially due to race conditions, but it doesn't matter. We allow it to come in late.
		TheDonationRequest = request;
		// The request is stored even when null, so a later donate press reports the no-request
		// error.
		if (request == null)
		{
			return false;
		}

		// If the guild member left, there's no way to clear out the chat history, so don't allow this letter to persist
		GuildMemberEntry initiator = FApp.GuildManager.GetGuildMember(request.PlayerID);
		if (initiator == null)
		{
			return false;
		}
		// Compares against this player's own member entry.
		mIsMyRequest = (initiator == FApp.GuildManager.MyMemberInfo);

		// What card are we requesting?
		FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(request.ItemID);
		if (card == null)
		{
			return false;
		}
		FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
		int donationsEarnedCap = rarity.DonationsEarnedCap;
		int count = request.CurrentCount;
		
		string panelText = String.Empty;
		
		// Fulfilment is checked before ownership: with a cap of 3 and a count of 3, even the
		// player's own request shows the fulfilled text.
		if (count >= donationsEarnedCap)
		{
			panelText = FLoc.Format("DonationPanel.Fulfilled", FLocUtil.VisibleName(card));
		}
		else if (mIsMyRequest)
		{
			panelText = FLoc.Format("DonationPanel.MyInfo", FLocUtil.VisibleName(card), count, donationsEarnedCap);
		}
		else
		{
			panelText = FLoc.Format("DonationPanel.OtherInfo", FPlayerMeta.GetUserFriendlyName(initiator.Name), FLocUtil.VisibleName(card), count, donationsEarnedCap);
		}
		
		this.SetText(panelText);

		if (mIsMyRequest)
		{
			// The player can't donate to their own request, so the button is detached and the text
			// is tinted instead.
			mDonateButton.Unparent();
			if (mTextLabel != null) // Tint the button text to match other header texts
			{
				mTextLabel.Color = FColorNames.Get("UIEmphasis");
			}
		}
		else
		{
			if (mTextLabel != null)
			{
				mTextLabel.Color = Color.white;
			}
			mDonateButton.DockInside(this, InnerDock.Right, 200f, 96f, -64f, 0f);
			mDonateButton.SetParent(this); // Could have been taken away by player removed
			
			// Is this request still valid
			eGuildOperationStatus donateStatus = FApp.GuildManager.CanDonate(TheDonationRequest);
			
			// Only Success shows the button white; other statuses grey it but leave it pressable,
			// and the press handler then reports the reason.
			if (donateStatus == eGuildOperationStatus.Success)
			{
				mDonateButton.Color = Color.white;
			}
			else
			{
				mDonateButton.Color = Color.grey;
			}
		}
		
		return true;
	}

	public void HandleButtonDonate(FUIButton button, FTouch touch)
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}

		if (mIsMyRequest)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DonationPanel.Error.Self"), true);
			return;
		}

		// Make sure the donation request has info
		if (TheDonationRequest == null)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DonationPanel.Error.NoRequest"), true);
			return;
		}

		FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(TheDonationRequest.ItemID);
		if (card == null)
		{
			return;
		}

		// Is this request still valid
		eGuildOperationStatus donateStatus = FApp.GuildManager.CanDonate(TheDonationRequest);
		
		switch (donateStatus)
		{
		case eGuildOperationStatus.Donation_AlreadyDonated:
		case eGuildOperationStatus.Donation_DonationFailed:
		case eGuildOperationStatus.Donation_IncongruentTypes:
		case eGuildOperationStatus.Donation_AtRollingCap:
		case eGuildOperationStatus.Donation_RequestAlreadyFulfilled:
			// Each of these statuses has its own localized key, built from the enum name.
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DonationPanel.Error." + donateStatus), true);
			break;
		// The default label shares this branch, so any status not listed here also shows the
		// generic unknown error.
		default:
		case eGuildOperationStatus.NotInGuild:
		case eGuildOperationStatus.Donation_BadAccount:
		case eGuildOperationStatus.Donation_BadGuild:
		case eGuildOperationStatus.Donation_BadItem:
		case eGuildOperationStatus.Donation_InvalidID:
		case eGuildOperationStatus.Donation_InvalidItem:
		case eGuildOperationStatus.Donation_NoItem:
		case eGuildOperationStatus.Donation_NotYourRequest:
		case eGuildOperationStatus.Donation_NotGuildDonationCard:
		case eGuildOperationStatus.Donation_NoRequest:
		case eGuildOperationStatus.Donation_NotCopyable:
		case eGuildOperationStatus.Donation_RequestPending:
		case eGuildOperationStatus.Donation_ServerCooldown:
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DonationPanel.Error.Unknown"), true);
			break;
		case eGuildOperationStatus.Success:
			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
			int donationsEarnedCap = rarity.DonationsEarnedCap;
			int count = TheDonationRequest.CurrentCount;
			
			// The count is checked again because the request may have filled since the panel last
			// updated.
			if (count >= donationsEarnedCap)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DonationPanel.Error.AlreadyFilled"), true);
				return;
			}
			else
			{
				FPageStringPicker picker = FApp.HUD.StartStringPicker();
				picker.AddChoiceChangedEvent(SelectedShardToDonate);
				picker.SetTitle(FLoc.GetString("Hub.ButtonRecordGame", true));
				picker.AddRandomChoice = false;
				
				picker.ClearChoices();
				
				GuildMemberEntry member = FApp.GuildManager.GetGuildMember(TheDonationRequest.PlayerID);
				// This fallback name is used when the requester is no longer in the guild.
				string memberName = FLoc.GetString("DonationPanel.DefaultMember");
				if (member != null)
				{
					memberName = FPlayerMeta.GetUserFriendlyName(member.Name);
				}
				
				int countAdded = 0;
				
				#region Accounting for shards
				// Add shard options
				foreach (KeyValuePair<string, int> shard in FApp.PlayerMeta.Shards)
				{
					FSimProtoCard shardCard = FSimProtoCardManager.GetProtoCard(shard.Key);
					// Shard keys that don't resolve to a card are skipped.
					if (shardCard == null)
					{
						continue;
					}
					// Only shards that pass the type check against the requested card are offered;
					// each choice's key is the shard's key.
					if (TangoMeta.FMeta.CanDonateShardTypes(shardCard, card))
					{
                        string donateText = FLoc.Format("DonationPanel.Donate.Select", FLocUtil.VisibleName(shardCard), memberName, FLocUtil.VisibleName(card));
                        picker.AddChoice(shard.Key, FLocUtil.VisibleName(shardCard), donateText);
						++countAdded;
					}
				}
				#endregion
				
				FApp.HUD.FinishStringPicker(picker);
				// The empty-state label is added after FinishStringPicker, and only when no shard
				// qualified.
				if (countAdded <= 0)
				{
					picker.AddEmptyLabel(FLoc.Format("DonationPanel.Donate.NoShardsToDonate", FLocUtil.VisibleName(card)));
				}
				break;
			}
		}
	}
	
	protected void SelectedShardToDonate(string name)
	{
		// The picker passes back a shard key, which is resolved to a card; one shard of that
		// card's DBID is sent toward this request's DonationID.
		FSimProtoCard shardCard = FSimProtoCardManager.GetProtoCard(name);
		if (shardCard != null)
		{
			FApp.GuildManager.SendContributeToDonationRequest(TheDonationRequest.DonationID, shardCard.DBID, 1);
		}
	}
}

/*
 * Redeems a game code on the master and grants the pack tied to the code's campaign.
 * ExecuteInternal checks the code and the managers, then asks the server platform manager to
 * validate the redemption and maps each failure status to its own validity. It then resolves the
 * campaign and pack and applies the pack's purchase and level limits. Only when both the pack
 * grant and the server-side redemption succeed is the player saved, an analytics event sent and
 * the delta returned. Serialization carries only the code string, after a uint version.
 */
using TangoSim;
using TangoMeta;



public class FMetaCommandRedeemGameCode : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string GameCode { get; set; }

    public FMetaCommandRedeemGameCode()
    {
        // The code starts as an empty string, which ExecuteInternal rejects as GameCodeInvalid.
        GameCode = "";
    }

    public FMetaCommandRedeemGameCode(string code)
    {
        GameCode = code;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.Unknown;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        if (string.IsNullOrEmpty(GameCode))
        {
            return Result(FMetaCommandValidity.GameCodeInvalid, "Game code is not valid.");
        }

        var metaManager = GetMetaManager();
        if (metaManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FMetaManager");
        }

        var statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FStatsManager");
        }

        var session = metaManager.GetSession();
        var serverPlatformManager = metaManager.GetServerPlatformManager();
        var playerMeta = metaManager.GetPlayerMeta();

        if (session == null || serverPlatformManager == null || playerMeta == null)
        {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FTangoSession, FServerPlatformManager, and FPlayerMeta");
        }

        // The status is checked against each known failure in turn; any status other than Success
        // that is not listed maps to GameCodeInvalid.
        var redemption = serverPlatformManager.ValidateCodeRedemption(session.AccountId, GameCode);
        if (redemption.Status == eGameCodeRedemptionStatus.UserAlreadyRedeemed)
        {
            return Result(FMetaCommandValidity.GameCodeAlreadyRedeemed, "User has already redeemed game code '{0}'", GameCode);
        }

        if (redemption.Status == eGameCodeRedemptionStatus.CampaignOver)
        {
            return Result(FMetaCommandValidity.GameCodeExpired, "Expired game code '{0}'", GameCode);
        }

        if (redemption.Status == eGameCodeRedemptionStatus.CampaignNotStarted)
        {
            return Result(FMetaCommandValidity.GameCodeInactive, "Inactive game code '{0}'", GameCode);
        }

        if (redemption.Status == eGameCodeRedemptionStatus.ExceededMaxRedemptions)
        {
            return Result(FMetaCommandValidity.GameCodeLimitReached, "Redemption limit reached for game code '{0}'", GameCode);
        }

        if (redemption.Status != eGameCodeRedemptionStatus.Success)
        {
            return Result(FMetaCommandValidity.GameCodeInvalid, "Invalid game code '{0}'", GameCode);
        }

        // A code validated as Success still fails here if its campaign cannot be loaded.
        var campaign = serverPlatformManager.GetGameCodeCampaign(redemption.CampaignID);
        if (campaign == null)
        {
            return Result(FMetaCommandValidity.GameCodeInvalid, "Error claiming game code '{0}'", GameCode);
        }

        var pack = FMetaProtoPackManager.GetProtoPack(campaign.PackDBID);
        if (pack == null)
        {
            return Result(FMetaCommandValidity.InvalidPack, "Pack with DBID '{0}' does not exist", campaign.PackDBID);
        }

        var playerPurchases = playerMeta.GetNumberPackPurchases(pack.Name);
        // Blocks a single-purchase pack already bought once, or a pack whose positive limit is
        // reached. With PurchaseLimit 3, a player with 2 purchases may redeem and one with 3 may
        // not. A limit of 0 adds no count limit here.
        if ((pack.SinglePurchase && playerPurchases > 0) || (pack.PurchaseLimit > 0 && playerPurchases >= pack.PurchaseLimit))
        {
            return Result(FMetaCommandValidity.GameCodePackLimitReached, "Pack with DBID '{0}' has already been purchased", campaign.PackDBID);
        }

        // A player below the pack's unlock level gets GameCodePackLocked, for example level 4
        // against UnlockedAtLevel 5.
        if (playerMeta.PlayerLevel < pack.UnlockedAtLevel)
        {
            return Result(FMetaCommandValidity.GameCodePackLocked, "Pack with DBID '{0}' is locked", campaign.PackDBID);
        }

        // The game code source and the pack DBID are set on the award context before AddPack runs.
        var awardSource = FAwardSource.CreateGeneric(AwardSource.GameCode);
        var awardContext = GetAwardContext();
        awardContext.PushSource(awardSource);
        awardContext.SetPackDBID(pack.DBID);

        var success = true;
        var delta = new FMetaCommandDelta();
        // AddPack gets a fresh random int from the generic generator. When it returns true, the
        // last entry in Packs is taken as the pack just added and put into the delta.
        if (playerMeta.AddPack(pack.Name, FRandom.Generic.NextInt()))
        {
            delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
            statsManager.Increment("CardPacksBought", pack.Name, 1);
        }
        else
        {
            success = false;
        }

        // The code is marked redeemed on the server only after the pack was added, so a failed add
        // leaves the code unclaimed.
        if (success)
        {
            success = serverPlatformManager.RedeemGameCode(session.AccountId, redemption.CodeID);
        }

        // The player is saved only when both the pack grant and the server redemption succeed.
        if (success)
        {
            playerMeta.Save(true);

            // send analytics event 
            AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoGameCodeRedemption(session.AccountId, session.SessionToken, redemption.CampaignID, redemption.BatchID, redemption.CodeID);

            return Success(delta);
        }

        return Result(FMetaCommandValidity.InternalError, "Error claiming game code '{0}'", GameCode);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();

        // Uses ReadString rather than the nullable variant, matching the plain Write in
        // ChildBinWrite.
        GameCode = reader.ReadString();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(this.GameCode);
    }
}
